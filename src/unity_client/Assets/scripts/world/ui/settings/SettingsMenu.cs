/*
 * The settings menu. Its audio toggles write straight to AudioManager, its link buttons open
 * configured URLs in a web view, and the Facebook button logs in or out. Init syncs the toggles
 * with AudioManager, sets the Facebook button state, disables the language button and records the
 * child buttons and toggles. While a Facebook request runs, those controls and veil-click closing
 * are disabled. Each success and failure handler refreshes the button state and re-enables them,
 * restoring the veil setting captured at init.
 */
using Core.AsyncTasks;
using Facebook.Unity;
using Talrora.Analytics;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;
using UnityEngine;
using Talrora.Social.Facebook;

namespace Talrora.GameStates.World {
  public class SettingsMenu : BaseMenu, System.IDisposable {
    public static readonly string ASSET_ID = "SettingsUI";

    [SerializeField]
    [Header("UI Variables")]
    [Tooltip("The UI state controller to state of the facebook button.")]
    private UIStateController facebookButtonUIStateController;
    [Tooltip("The language selector button")]
    [SerializeField]
    private VelvoVikUIButton languageButton;
    [Tooltip("The UI Toggle for the music button.")]
    [SerializeField]
    private UIToggle musicUIToggle;
    [Tooltip("The UI Toggle for the sfx button.")]
    [SerializeField]
    private UIToggle sfxUIToggle;
    /// <summary>
    /// Fallback used when GlobalsManager has no value for a link key.
    /// </summary>
    private const string DEFAULT_URL = "http://www.studio.example";

    /// <summary>
    /// The disconnect state shows while logged in to Facebook, and the standard state otherwise.
    /// </summary>
    private const string STATE_STANDARD = "Standard";
    private const string STATE_DISCONNECT = "Disconnect";

    /// <summary>
    /// Veil-click setting saved by StoreInteractivityState and restored after a Facebook request.
    /// </summary>
    private bool closeOnVeilClickState;
    private UIButton[] uiButtons;
    private UIToggle[] uiToggles;

    public override void Init(System.Action onClosedCallback) {
      base.Init(onClosedCallback);
      this.musicUIToggle.value = AudioManager.MusicOn;
      this.sfxUIToggle.value = AudioManager.SoundOn;
      this.UpdateFacebookButtonView();

      // NOTE: Should be revised if you want to add more languages
      this.languageButton.isEnabled = false;
      this.StoreInteractivityState();
    }

    /// <summary>
    /// Collects every child UIButton and UIToggle, including inactive ones. DisableInteraction and
    /// EnableInteraction use these arrays, so this must run before a Facebook click and again if
    /// controls are added.
    /// </summary>
    public void StoreInteractivityState() {
      this.uiButtons = this.GetComponentsInChildren<UIButton>(true);
      this.uiToggles = this.GetComponentsInChildren<UIToggle>(true);
      this.closeOnVeilClickState = this.closeOnVeilClick;
    }

    public void OnMusicToggleButtonClicked() {
      // UIToggle.current is the toggle that raised this callback.
      AudioManager.MusicOn = UIToggle.current.value;
    }

    public void OnSFXToggleButtonClicked() {
      AudioManager.SoundOn = UIToggle.current.value;
    }

    public void OnLanguageButtonClicked() {
      WorldUI.Instance.ShowLanguageSelectorMenu();
    }

    public void OnAdditionalSettingsButtonClicked() {
      WorldUI.Instance.ShowAdditionalSettingsMenu();
    }

    public void OnFacebookButtonClicked() {
      // Interaction stays disabled until one of the four Facebook completion handlers runs.
      this.DisableInteraction();
      // When logged out, starts a login with the login permissions; otherwise starts a logout.
      if (!FB.IsLoggedIn) {
        SocialConnectUtils.TrackConnectStart("settings_menu");
        FacebookLoginRequest request = new FacebookLoginRequest();
        request.Permissions = Permissions.LoginPermissions;
        request.TaskCompleted += OnFacebookConnectSuccess;
        request.TaskError += OnFacebookConnectFailure;
        request.StartTask();
        return;
      } else {
        FacebookLogoutRequest request = new FacebookLogoutRequest();
        request.TaskCompleted += OnFacebookDisconnectSuccess;
        request.TaskError += OnFacebookDisconnectFailure;
        request.StartTask();
      }
    }

    public void OnForumButtonClicked() {
      this.OpenExternalURL(GlobalsManager.Opt("url-settings-forum", DEFAULT_URL));
    }

    public void OnSupportButtonClicked() {
      UrlUtils.OpenSupportPage();
    }

    public void OnHowToPlayButtonClicked() {
      this.OpenExternalURL(GlobalsManager.Opt("url-settings-howtoplay", DEFAULT_URL));
    }

    public void OnPrivacyButtonClicked() {
      this.OpenExternalURL(GlobalsManager.Opt("url-settings-privacy", DEFAULT_URL));
    }

    public void OnTermsOfServiceButtonClicked() {
      this.OpenExternalURL(GlobalsManager.Opt("url-settings-termsofservice", DEFAULT_URL));
    }

    #region Helpers
    private void DisableInteraction() {
      // Veil-click closing is turned off as well, so the menu cannot close mid-request.
      this.EnableCloseOnVeilClick(false);

      for (int idx = 0; idx < this.uiButtons.Length; ++idx) {
        this.uiButtons[idx].enabled = false;
      }
      for (int idx = 0; idx < this.uiToggles.Length; ++idx) {
        this.uiToggles[idx].enabled = false;
      }
    }
    
    private void EnableInteraction() {
      // Restores the stored veil setting rather than forcing it on.
      this.EnableCloseOnVeilClick(this.closeOnVeilClickState);

      for (int idx = 0; idx < this.uiButtons.Length; ++idx) {
        this.uiButtons[idx].enabled = true;
      }
      for (int idx = 0; idx < this.uiToggles.Length; ++idx) {
        this.uiToggles[idx].enabled = true;
      }
    }

    private void OpenExternalURL(string url) {
      Talrora.Utils.UrlUtils.OpenLinkInWebView(url);
    }

    private void UpdateFacebookButtonView() {
      // Null-checked, so the menu works without this controller assigned.
      if (this.facebookButtonUIStateController != null) {
        this.facebookButtonUIStateController.ChangeState(FB.IsLoggedIn 
                ? STATE_DISCONNECT 
                : STATE_STANDARD);
      }
    }

    private void OnFacebookConnectSuccess(IAsyncTask task) {
      this.UpdateFacebookButtonView();
      SocialConnectUtils.TrackFBConnect("settings_menu");
      // After a connect, also reports the social event to Adjust using its event token.
      com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent(AdjustEvents.GetAdjustEventToken("adjust_event_social"));
      com.adjust.sdk.Adjust.trackEvent(adjustEvent);
      this.EnableInteraction();
    }

    private void OnFacebookConnectFailure(IAsyncTask task) {
      this.UpdateFacebookButtonView();
      // The error popup text comes from this localization key.
      UIUtil.ShowFacebookErrorPopup("facebook-error-connect");
      this.EnableInteraction();
    }

    private void OnFacebookDisconnectSuccess(IAsyncTask task) {
      this.UpdateFacebookButtonView();
      this.EnableInteraction();
    }

    private void OnFacebookDisconnectFailure(IAsyncTask task) {
      this.UpdateFacebookButtonView();
      UIUtil.ShowFacebookErrorPopup("facebook-error-disconnect");
      this.EnableInteraction();
    }

    private void ReinitializeGame() {
      // Resets the whole game through the game state controller.
      TalroraGameStateController.Instance.Reset();
    }
    #endregion
  }
}
