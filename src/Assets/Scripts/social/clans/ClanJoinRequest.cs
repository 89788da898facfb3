/*
 * A popup for writing the message sent with a clan join request. Init stores the
 * ClanInfoContentController and hides the popup. Show and Hide register or remove its UIPanel with
 * PanelManager only when the active state actually changes. Each frame, Update truncates the
 * message to the configured limit and refreshes the count label, and OnSendPressed passes the text
 * to the controller.
 */
using Talrora.Managers;
using Talrora.UI;
using Talrora.Utils;
using TMPro;
using UnityEngine;

namespace Talrora.Social {
  public class ClanJoinRequest : MonoBehaviour {
    public const string ASSET_ID = "RequestToJoinClanUI";

    [SerializeField]
    private TMP_InputFieldNGUI requestMessage;
    [SerializeField]
    private TextMeshPro characterLimitLabel;

    private ClanInfoContentController clanInfoController;

    public void Init(ClanInfoContentController clanInfoController) {
      this.clanInfoController = clanInfoController;
      this.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides before dropping the controller so the panel is removed from PanelManager.
    /// </summary>
    public void Dispose() {
      this.Hide();
      this.clanInfoController = null;
    }

    public void Show() {
      if (!this.gameObject.activeSelf) {
        this.gameObject.SetActive(true);
        PanelManager.AddPanel(this.GetComponent<UIPanel>(), true, false);
      }
    }

    private void Update() {
      int charCount = 0;
      // While the placeholder text shows, the count stays 0.
      if (!this.requestMessage.IsDefaultText) {
        charCount = this.requestMessage.text.Length;
      }

      // With a limit of 100 and 105 characters typed, only the first 100 are kept and the label
      // shows 100 of 100.
      if (charCount >= ClanDataManager.ClanSettings.JoinRequestCharacterLimit) {
        this.requestMessage.text = this.requestMessage.text.Substring(0, ClanDataManager.ClanSettings.JoinRequestCharacterLimit);
        charCount = ClanDataManager.ClanSettings.JoinRequestCharacterLimit;
      }

      this.characterLimitLabel.text = LocalizationUtils.Get("n-of-m",
          new System.Collections.Generic.Dictionary<string, string>() {
            { "{NUMERATOR}", charCount.ToString() },
            { "{DENOMINATOR}", ClanDataManager.ClanSettings.JoinRequestCharacterLimit.ToString() },
          });
    }

    public void Hide() {
      if (this.gameObject.activeSelf) {
        PanelManager.RemovePanel(this.GetComponent<UIPanel>());
        this.gameObject.SetActive(false);
      }
    }

    public void OnClosePressed() {
      this.Hide();
    }

    public void OnSendPressed() {
      this.clanInfoController.SendJoinRequest(this.requestMessage.text);
    }
  }
}
