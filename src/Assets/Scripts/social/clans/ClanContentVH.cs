/*
 * Drives the clan tab's view. A UIStateController switches between named content sections, and
 * UpdateClanView fills the info, join-button and competition widgets from a ClanProxy's clan. The
 * On...Pressed methods forward UI presses to Action properties that an owning class assigns. The
 * search list button can be moved under another transform and later returned and hidden.
 * ShowClanError queues a one-button popup for an API error.
 */
using System;
using Core;
using gs;
using gs.clan;
using Talrora.DataModel.Clans;
using Talrora.Managers;
using Talrora.Social.Clans;
using Talrora.Social.Competitions;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;
using TMPro;
using UnityEngine;

namespace Talrora.Social {
  public class ClanContentVH : MonoBehaviour {
    /// <summary>
    /// Asset id of this view's prefab, also listed first in AssetIds.
    /// </summary>
    public const string ASSET_ID = "ClanTabContents";

    /// <summary>
    /// State names in clanContentUC, passed to SetContentState. UpdateClanView compares the current
    /// state against MY_CLAN.
    /// </summary>
    public const string CLAN_INFO = "ClanInfo";
    public const string NO_CLAN = "NoClan";
    public const string FIND_CLAN = "FindClan";
    public const string CLAN_REQUEST = "ClanRequest";
    public const string NO_CLAN_REQUEST = "NoClanRequest";
    public const string MY_CLAN = "MyClan";

    /// <summary>
    /// Asset ids this view uses. A new array is built on every read, so callers may change it
    /// freely.
    /// </summary>
    public static string[] AssetIds {
      get {
        return new string[7] {
          ASSET_ID,
          "CreateEditClanUI",
          "ClanSearchItem",
          "ClanMemberInsert",
          "ClanRequestItem",
          "ClanPromotionUI",
          ClanJoinRequest.ASSET_ID,
        };
      }
    }

    #region UIStates
    /// <summary>
    /// Switches which content section is showing. GetContentState reports its current state name.
    /// </summary>
    [SerializeField]
    private UIStateController clanContentUC;
    #endregion

    #region ClanInfo
    /// <summary>
    /// Labels and the badge filled by UpdateClanView.
    /// </summary>
    [SerializeField]
    [Header("Clan Info")]
    private TextMeshPro clanNameLabel;
    [SerializeField]
    private TextMeshPro clanDescLabel;
    [SerializeField]
    private TextMeshPro clanMemberCountLabel;
    [SerializeField]
    private ClanBadgeRenderer clanBadgeRenderer;
    [SerializeField]
    private TextMeshPro clanLanguageLabel;
    [SerializeField]
    private TextMeshPro clanMinLevelLabel;
    #endregion

    #region Search
    /// <summary>
    /// Search widgets exposed through the getters at the end of the class.
    /// </summary>
    [SerializeField]
    [Header("Search")]
    private GameObject recommendedGuildsLabelGO;
    [SerializeField]
    private GameObject noResultsLabelGO;
    [SerializeField]
    private TMP_InputFieldNGUI searchTermLabel;
    [SerializeField]
    private UIWidget searchListButtonParent;
    [SerializeField]
    private UIButton searchListButton;
    [SerializeField]
    private TextMeshPro searchListButtonText;
    #endregion

    #region Buttons
    [Header("Buttons")]
    [SerializeField]
    private TextMeshPro createClanButtonText;
    [SerializeField]
    private TextMeshPro joinClanButtonText;
    [SerializeField]
    private UIButton joinClanButton;
    [SerializeField]
    private UIButton leaveClanButton;
    [SerializeField]
    private UIButton editClanButton;
    #endregion

    #region Clan Competition
    /// <summary>
    /// Widgets filled from the clan's league and previous competition results.
    /// </summary>
    [SerializeField]
    [Header("Competition")]
    private TextMeshPro currentLeagueLabel;
    [SerializeField]
    private UIAsyncTexture leagueTexture;
    [SerializeField]
    private TextMeshPro previousPlaceLabel;
    [SerializeField]
    private TextMeshPro previousPointsLabel;
    #endregion
    #region Button Callbacks

    /// <summary>
    /// Each action is assigned by the owner and invoked by the matching On...Pressed method. A null
    /// action makes that press do nothing.
    /// </summary>
    public Action FindClanPressed { get; set; }
    public Action CreateClanPressed { get; set; }
    public Action RequestToJoinPressed { get; set; }
    public Action ReportPressed { get; set; }
    public Action SearchPressed { get; set; }
    public Action LeavePressed { get; set; }
    public Action EditPressed { get; set; }
    public Action ViewMembersPressed { get; set; }
    public Action GetMorePressed { get; set; }
    #endregion

    #region Public Methods
    /// <summary>
    /// Starts hidden, so Show must be called for the view to appear.
    /// </summary>
    public void Init() {
      this.Hide();
    }

    public void Dispose() {
    }

    /// <summary>
    /// Show and Hide change the active state only when it differs, so repeated calls do nothing.
    /// </summary>
    public void Show() {
      if (!this.gameObject.activeSelf) {
        this.gameObject.SetActive(true);
      }
    }

    public void Hide() {
      if (this.gameObject.activeSelf) {
        this.gameObject.SetActive(false);
      }
    }

    public void OnFindClanPressed() {
      if (this.FindClanPressed != null) {
        this.FindClanPressed();
      }
    }

    public void OnCreateClanPressed() {
      if (this.CreateClanPressed != null) {
        this.CreateClanPressed();
      }
    }

    public void OnRequestToJoinPressed() {
      if (this.RequestToJoinPressed != null) {
        this.RequestToJoinPressed();
      }
    }

    public void OnReportPressed() {
      if (this.ReportPressed != null) {
        this.ReportPressed();
      }
    }

    public void OnSearchPressed() {
      if (this.SearchPressed != null) {
        this.SearchPressed();
      }
    }

    public void OnLeavePressed() {
      if (this.LeavePressed != null) {
        this.LeavePressed();
      }
    }

    public void OnEditPressed() {
      if (this.EditPressed != null) {
        this.EditPressed();
      }
    }

    public void OnViewMembersPressed() {
      if (this.ViewMembersPressed != null) {
        this.ViewMembersPressed();
      }
    }

    public void OnGetMorePressed() {
      if (this.GetMorePressed != null) {
        this.GetMorePressed();
      }
    }

    /// <summary>
    /// The state name must exist in clanContentUC, for example one of the constants above.
    /// </summary>
    public void SetContentState(string state) {
      this.clanContentUC.ChangeState(state);
    }

    public string GetContentState() {
      return this.clanContentUC.CurrentStateName;
    }

    /// <summary>
    /// Fills the create button with the creation cost from clan settings by substituting {VALUE}
    /// and {ICON} in the value_icon string.
    /// </summary>
    public void UpdateForNoClan() {
      this.createClanButtonText.text = LocalizationUtils.Get("value_icon", new System.Collections.Generic.Dictionary<string, string>() {
        { "{VALUE}", ClanDataManager.ClanSettings.CostToCreate.ToString() },
        { "{ICON}", "hard-currency-icon" },
      });
    }

    public void UpdateClanView(ClanProxy clanProxy) {
      // The proxy and its Clan must be non-null, since clan fields are read directly.
      Clan clan = clanProxy.Clan;
      this.clanNameLabel.text = clan.displayName;
      // The clan id goes on its own line above the description, so id 42 shows "#42".
      this.clanDescLabel.text = "#" + clan.id + "\n" + clan.description;
      // {N} counts the clan's player entries and {M} is the configured maximum. For example, 12
      // players and a maximum of 50 give N=12 and M=50.
      this.clanMemberCountLabel.text = LocalizationUtils.Get("clan-member-n-of-m",
          new System.Collections.Generic.Dictionary<string, string>() {
              { "{N}", clan.players.Keys.Count.ToString() },
              { "{M}", ClanDataManager.ClanSettings.MaxMemberCount.ToString() }
          });
      this.clanLanguageLabel.text = LocalizationUtils.Get("clan-language-value",
          new System.Collections.Generic.Dictionary<string, string>() {
              { "{VALUE}", clan.language },
          });
      // The badge renderer subscribes to this proxy and redraws itself on later updates.
      this.clanBadgeRenderer.ClanProxy = clanProxy;
      int minLevel;
      // The lookup's result is not checked, and a minLevel of 0 shows the localized none text
      // instead of a number.
      ClanDataManager.TryGetClanProperty<int>(clan, "minLevel", out minLevel);
      string minLevelString = minLevel == 0
          ? LocalizationUtils.Get("clan-min-level-none")
          : minLevel.ToString();
      this.clanMinLevelLabel.text = LocalizationUtils.Get("clan-min-level-value",
          new System.Collections.Generic.Dictionary<string, string>() {
              { "{VALUE}", minLevelString },
          });

      // The join request counts as already made if the local player has a pending request to this
      // clan or a join cooldown for it.
      bool hasPending = clan.pending.ContainsKey(ServerIdentityManager.ClientIdentity);
      if (!hasPending) {
        hasPending = ClanDataManager.HasCooldownToJoin(clan.id);
      }

      // The join button is hidden for invite-only clans. Otherwise it is disabled while a request
      // is pending, and its text comes from the join-permission definition.
      this.joinClanButton.gameObject.SetActive(clan.joinPermission != JoinPermission.INVITE);
      this.joinClanButton.enabled = !hasPending;
      if (hasPending) {
        this.joinClanButtonText.text = "Already Requested";
      } else {
        ClanPermissionDef def = ClanDataManager.GetClanPermissionDef(clan.joinPermission);
        this.joinClanButtonText.text = def.JoinButtonText;
      }

      // Edit button visibility changes only in the MY_CLAN state, depending on whether the player
      // can manage clan details.
      if (this.clanContentUC.CurrentStateName == ClanContentVH.MY_CLAN) {
        this.editClanButton.gameObject.SetActive(ClanDataManager.CanManageDetails());
      }

      // The league definition is looked up by the clan's league key. Previous results are read
      // only when a previous competition id is set.
      ClanCompetitionsData data = new ClanCompetitionsData(clan);
      LeagueDef leagueDef = null;
      CompetitionInstanceClanData previousCompData = null;
      if (data != null) {
        leagueDef = ClanDataManager.LeagueDefs[data.League];
        if (!string.IsNullOrEmpty(data.PreviousCompetition)) {
          previousCompData = data.Competitions[data.PreviousCompetition];
        }
      }

      // With no league, the label shows the localized n/a text and the league icon is cleared.
      if (leagueDef == null) {
        this.currentLeagueLabel.text = LocalizationUtils.Get("n-a");
        this.leagueTexture.SetTextureAssetId(null);
      } else {
        this.currentLeagueLabel.text = LocalizationUtils.Get(leagueDef.LeagueNameId);
        this.leagueTexture.SetTextureAssetId(leagueDef.LeagueIconId);
      }

      // Without previous results, points show 0 and the place shows n/a. With results that are not
      // yet finalized, points show but the place stays n/a.
      if (previousCompData == null) {
        this.previousPointsLabel.text = "0";
        this.previousPlaceLabel.text = LocalizationUtils.Get("n-a");
      } else {
        this.previousPointsLabel.text = previousCompData.CurrentScore.ToString();
        FinalizationResult result = previousCompData.FinalizationResult;
        if (result == null) {
          this.previousPlaceLabel.text = LocalizationUtils.Get("n-a");
        } else {
          this.previousPlaceLabel.text = result.DisplayRank;
        }
      }
    }

    private void UpdateCompetitionData(LeagueDef leagueDef, FinalizationResult previousCompResults) {
    }

    /// <summary>
    /// Static, so callers can use it without a view. onComplete, if given, runs from the popup's
    /// result callback.
    /// </summary>
    public static void ShowClanError(APIError clanError, Action onComplete = null) {
      PopupManager.Queue.Push(
          "generic",
          (obj) => {
                if (onComplete != null) {
                  onComplete();
                }
          },
          null,
          new PropertyContainer(new object[] {
              "numButtons", 1,
              "titleText", "Clan Error",
              "bodyText",  clanError.Message,
              "button1Text", LocalizationUtils.Get("cta-ok"),
          }),
          string.Empty);
    }

    /// <summary>
    /// SetParent with false keeps local position, so the button sits relative to target. It is then
    /// shown.
    /// </summary>
    public void ReparentSearchListButton(Transform target) {
      this.searchListButtonParent.transform.SetParent(target, false);
      this.searchListButtonParent.gameObject.SetActive(true);
    }

    /// <summary>
    /// Reverses ReparentSearchListButton. This SetParent keeps the button's world position, and it
    /// is hidden only if active.
    /// </summary>
    public void ReturnSearchListButton() {
      if (this.searchListButtonParent.transform.parent != this.transform) {
        this.searchListButtonParent.transform.SetParent(this.transform);
      }

      if (this.searchListButtonParent.gameObject.activeSelf) {
        this.searchListButtonParent.gameObject.SetActive(false);
      }
    }

    public void SetSearchListButtonText(string text) {
      this.searchListButtonText.text = text;
    }
    #endregion

    #region getter/setter
    public TMP_InputFieldNGUI SearchTermLabel {
      get { return this.searchTermLabel; }
    }

    /// <summary>
    /// Returns the live text of the search input field.
    /// </summary>
    public string CurrentSearchTerm {
      get { return this.searchTermLabel.text; }
    }

    public GameObject RecommenedGuildLabelGO {
      get { return this.recommendedGuildsLabelGO; }
    }

    public GameObject NoResultsLabelGO {
      get { return this.noResultsLabelGO; }
    }

    public UIButton JoinClanButton {
      get { return this.joinClanButton; }
    }

    public UIButton LeaveClanButton {
      get { return this.leaveClanButton; }
    }

    public UIWidget SearchListButtonParent {
      get { return this.searchListButtonParent; }
    }

    public UIButton SearchListButton {
      get { return this.searchListButton; }
    }
    #endregion

  }
}
