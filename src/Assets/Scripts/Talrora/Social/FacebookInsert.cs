/*
 * Facebook panel that shows a connect or an invite state, depending on whether the player is
 * connected. Its button presses run the callbacks passed to Show.
 */
namespace Talrora.Social {
  using System;
  using UnityEngine;
  using Talrora.UI.State;

  public class FacebookInsert : MonoBehaviour {
    private const string CONNECT = "Connect";
    private const string INVITE  = "Invite";

    [SerializeField] private UIStateController  facebookSC;

    public void Show(bool connectedToFB, Action onConnectPressed, Action onInvitedPressed) {
      // A connected player sees the invite state; otherwise the connect state is shown.
      this.facebookSC.ChangeState(connectedToFB ? INVITE : CONNECT);
      this.onConnectPressed = onConnectPressed;
      this.onInvitedPressed = onInvitedPressed;
    }

    public void Hide() {
      this.onConnectPressed = null;
    }

    public void OnConnectPressed() {
      // The null check makes a press before any Show do nothing.
      if(this.onConnectPressed != null) {
        this.onConnectPressed();
      }
    }

    public void OnInvitePressed() {
      if(this.onInvitedPressed != null) {
        this.onInvitedPressed();
      }
    }

    Action  onConnectPressed;
    Action  onInvitedPressed;
  }
}
