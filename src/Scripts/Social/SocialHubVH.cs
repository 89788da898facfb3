/*
 * Hosts the social and clan views in a single panel whose content is driven by a swappable
 * ISocialContentController. CreateSocialHub instantiates the prefab, parents it and runs Init
 * while it is inactive, and Show later activates it. Show stores the caller's data and callbacks,
 * picks a controller and tab layout for the requested state, and registers UI panels, the back
 * button and badge notifications; Hide removes those in reverse order and fires onHide. Each
 * controller receives this hub in InitContent, drives it through the public list and toggle
 * methods, and is ticked from Update while the hub is active.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Core;
using Core.AssetManager;
using Core.AsyncTasks;
using Talrora.Analytics;
using Talrora.DataModel;
using Talrora.Managers;
using Talrora.Social.Clans;
using Talrora.Social.Facebook;
using Talrora.Social.Contacts;
using Talrora.UI.State;
using Talrora.Utils;
using gs.clan;


namespace Talrora.Social
{
public class SocialHubVH : MonoBehaviour, ISocialNotificationListener {


	/// <summary>
	/// Prefab id that CreateSocialHub instantiates.
	/// </summary>
	public const string ASSET_ID = "SocialHubContainer";

	/// <summary>
	/// Badge state names: ACTIVE is used when a notification count is above zero, INACTIVE
	/// otherwise.
	/// </summary>
	private const string ACTIVE = "Active";
	private const string INACTIVE = "Inactive";


	[Header("Tabs")]
	[SerializeField] private SocialHubTabCoordinator topTabCoordinator;
	[SerializeField] private GameObject clanSideTab;  
	[SerializeField] private UIStateController clanBadgeSC;
	[SerializeField] private TMPro.TextMeshPro clanBadgeLabel;
	[SerializeField] private GameObject socialSideTab;
	[SerializeField] private UIStateController socialBadgeSC;
	[SerializeField] private TMPro.TextMeshPro socialBadgeLabel;

	[Header("List")]
	[SerializeField] private GameObject longListContainer;
	[SerializeField] private UILayout longList;
	[SerializeField] private UIScrollView longListScrollView;
	[SerializeField] private GameObject shortListContainer;
	[SerializeField] private UILayout shortList;
	[SerializeField] private UIScrollView shortListScrollView;

	[Header("Misc")]
	[SerializeField] private GameObject makeFriendsInsert; 
	[SerializeField] private GameObject joinClanInsert;
	[SerializeField] private GameObject fbConnectGO;
	[SerializeField] Transform clanContentTarget;

	public UILayout LongList { get { return longList; } }
	public UILayout ShortList { get { return shortList; } }
	public SocialHubTabContainer TabContainer { get { return tabContainer; } }
	public Action<string>  OnVisit { get { return onVisit; } }
	public ClanContentVH ClanVH { get { return clanVH; } }
	public PropertyContainer Data { get { return data; } }

	
	//member vars
	private ISocialContentController contentController;
	private SocialHubTabContainer tabContainer;
	private ClanContentVH clanVH;
	private PropertyContainer data; //extra params nec. for opening clan posting page directly
	/// <summary>
	/// Set on every Show and invoked at most once by Hide, which clears it afterwards.
	/// </summary>
	private Action onHide;
	private Action<string> onVisit;
	ClanPromoteUI clanPromoteUI;

	private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<SocialHubVH>();


	/// <summary>
	/// Builds the clan contents under clanContentTarget and then calls Hide. Through
	/// CreateSocialHub the object is already inactive, so that Hide call does nothing and the hub
	/// simply starts hidden.
	/// </summary>
	public void Init() {
		topTabCoordinator.Init ();

		clanVH = AssetManager.Instance.Instantiate<GameObject>("ClanTabContents").GetComponent<ClanContentVH>();
		clanVH.transform.SetParent(clanContentTarget, false);
		clanVH.Init();

		Hide ();
	}

	/// <summary>
	/// The back-button handler is also removed here, for the case where Dispose runs while the hub
	/// is still shown.
	/// </summary>
	public void Dispose() {

		InputManager.Instance.BackButtonPressed -= new EventHandler (OnBackButtonPressed);


		topTabCoordinator.Dispose ();

		if(contentController != null)
		{
			contentController.DisposeContent();
			contentController = null;
		}

		if(clanPromoteUI != null){
			clanPromoteUI.Dispose(); 
			clanPromoteUI = null; 
		}

		if(clanVH != null) {
			clanVH.Dispose();
			clanVH = null;
		}
	}
	public enum SocialHubStates
	{
		Social,
		Clan,
		ClanInfo
	}

	/// <summary>
	/// If a Clan state is requested while the clan feature is locked, ChangeContentController
	/// returns early, but the panels and listeners below are registered anyway.
	/// </summary>
	public void Show(SocialHubStates initialState, int targetTab = 0, Core.PropertyContainer data = null, Action onHide = null, Action<string> onVisit = null)
	{
		// Always clear out the data, 
		// We only want point ones when we intend them.
		this.data = data;  // NOTE: This needs to happen before ChangeContentController
		this.onHide = onHide;
		this.onVisit = onVisit;

		gameObject.SetActive (true);

		ChangeContentController (initialState, targetTab);

		// The root panel is added with both flags true and the two scroll panels with both flags
		// false; Hide removes these three in reverse order.
		PanelManager.AddPanel (GetComponent<UIPanel>(), true, true);
		PanelManager.AddPanel (shortListScrollView.GetComponent<UIPanel>(), false, false);
		PanelManager.AddPanel (longListScrollView.GetComponent<UIPanel>(), false, false);

		InputManager.Instance.BackButtonPressed += new EventHandler (OnBackButtonPressed);

		SocialNotificationCenter.Instance.Register(SocialNotificationType.SocialHub, this, true);
		SocialNotificationCenter.Instance.Register(SocialNotificationType.ClanHub, this, true);
	}

	public void Hide()
	{
		// The activeSelf guard makes repeated Hide calls harmless. Deregistration and the onHide
		// callback happen only once for each time the hub is shown.
		if (gameObject.activeSelf == true) {

			SocialNotificationCenter.Instance.Deregister(SocialNotificationType.SocialHub, this);
			SocialNotificationCenter.Instance.Deregister(SocialNotificationType.ClanHub, this);

			InputManager.Instance.BackButtonPressed -= new EventHandler (OnBackButtonPressed);

			PanelManager.RemovePanel (longListScrollView.GetComponent<UIPanel>());
			PanelManager.RemovePanel (shortListScrollView.GetComponent<UIPanel>());
			PanelManager.RemovePanel (GetComponent<UIPanel>());

			gameObject.SetActive(false);

			if(onHide != null){
				onHide();
				// Clearing the callback stops a later Show that passes no onHide from firing a
				// stale one.
				onHide = null; 
			}
		}
	}

	#region Update

	/// <summary>
	/// Unity calls Update only while the object is active, so the controller is ticked only while
	/// the hub is shown.
	/// </summary>
	void Update()
	{
		if(contentController != null)
		{
			contentController.Update();
		}
	}

	private void UpdateView()
	{
		clanBadgeSC.ChangeState(INACTIVE);
		socialBadgeSC.ChangeState(INACTIVE);

		if(contentController != null)
		{
			contentController.UpdateContent();
		}
	}

	#endregion Update

	#region Adding/Removing from overall list

	/// <summary>
	/// Only Clan is gated on ClanFeatureUnlocked; ClanInfo is not. The old controller is disposed
	/// first. The tab layout is reset and targetTab is selected before InitContent, so the new
	/// controller starts with that tab already chosen. If the factory returns null, the tabs still
	/// update and no content is built.
	/// </summary>
	public void ChangeContentController(SocialHubStates newState, int targetTab = 0)
	{
		if (newState == SocialHubStates.Clan && !ClientClanManager.ClanFeatureUnlocked) {
			return;
		}

		if(contentController != null)
		{
			contentController.DisposeContent();
			contentController = null;
		}

		contentController = ContentControllerFactory(newState);

		tabContainer = topTabCoordinator.UpdateTabLayout(newState);
		tabContainer.Reset();
		tabContainer.SelectTab(targetTab, true);

		if(contentController != null)
		{
			contentController.InitContent(this);
			contentController.UpdateContent();
		}
	}

	/// <summary>
	/// SetParent with worldPositionStays false keeps the insert's local layout. Passing false for
	/// repositionLayout lets callers add several inserts and reposition once.
	/// </summary>
	public void AddToList(Transform listInsert, UILayout list, bool repositionLayout)
	{
		listInsert.SetParent(list.transform, false);
		if(repositionLayout)
		{
			list.Reposition();
		}
	}
	
	private void RemoveFromList(Transform listInsert, UILayout list, bool repositionLayout)
	{
		Destroy(listInsert.gameObject);

		if(repositionLayout)
		{
			list.Reposition();
		}
	}

	/// <summary>
	/// Passing either list shows that list and hides the other; any other layout hides both.
	/// </summary>
	public void SetActiveList(UILayout list)
	{
		SetShortListActive(list == shortList);
		SetLongListActive(list == longList);
	}

	public void SetListsInactive()
	{
		SetShortListActive(false);
		SetLongListActive(false);
	}

	/// <summary>
	/// Any layout that is not shortList is treated as longList.
	/// </summary>
	public void RepositionList(UILayout targetList, bool resetScrollView = true)
	{
		if(targetList == shortList)
		{
			shortList.Reposition();
			if(resetScrollView)
			{
				shortListScrollView.ResetPosition();
			}
		}
		else
		{
			longList.Reposition();
			if(resetScrollView)
			{
				longListScrollView.ResetPosition();
			}
		}
	}

	#endregion Adding/Removing from overall list

	#region Show/Hide Lists

	/// <summary>
	/// Switches off every optional section, including the clan view, so a controller can then
	/// enable only what it needs.
	/// </summary>
	public void HideAllContent()
	{
		SetShortListActive(false);
		SetLongListActive(false);
		SetSocialTabActive(false);
		SetClanTabActive(false);
		SetMakeFriendsActive(false);
		SetJoinClanActive(false);
		SetFacebookWidgetActive(false);

		ClanVH.Hide();
	}

	/// <summary>
	/// Each Set*Active method calls SetActive only when the state actually changes.
	/// </summary>
	public void SetShortListActive(bool active)
	{
		if(shortListContainer.activeSelf != active)
		{
			shortListContainer.SetActive(active);
		}
	}
	public void SetLongListActive(bool active)
	{
		if(longListContainer.activeSelf != active)
		{
			longListContainer.SetActive(active);
		}
	}

	public void SetSocialTabActive(bool active)
	{
		if(socialSideTab.activeSelf != active)
		{
			socialSideTab.SetActive(active);
		}
	}

	public void SetClanTabActive(bool active)
	{
		if(clanSideTab.activeSelf != active)
		{
			clanSideTab.SetActive(active);
		}
	}	
	
	public void SetMakeFriendsActive(bool active)
	{
		if(makeFriendsInsert.activeSelf != active)
		{
			makeFriendsInsert.SetActive(active);
		}
	}
	
	public void SetJoinClanActive(bool active)
	{
		if(joinClanInsert.activeSelf != active)
		{
			joinClanInsert.SetActive(active);
		}
	}

	public void SetFacebookWidgetActive(bool active)
	{
		if(fbConnectGO.activeSelf != active)
		{
			fbConnectGO.SetActive(active);
		}
	}

	#endregion Show/Hide Lists

	#region Button Clicks

	public void OnCloseClicked()
	{
		Hide();
	}

	public void OnGotoSocialClicked()
	{
		ChangeContentController(SocialHubStates.Social);
	}

	public void OnGoToClansClicked()
	{
		ChangeContentController(SocialHubStates.Clan);
	}
	
	/// <summary>
	/// The success and error handlers are attached before StartTask, so a completion raised during
	/// StartTask is not missed.
	/// </summary>
	public void OnFBConnectClicked()
	{
		SocialConnectUtils.TrackConnectStart ("social_hub");
		FacebookLoginRequest request = new FacebookLoginRequest();
		request.Permissions = Permissions.LoginPermissions;
		request.TaskCompleted += delegate(IAsyncTask _) {
			SocialConnectUtils.TrackFBConnect ("social_hub", null);
		};
		request.TaskError += delegate(IAsyncTask _) {
			UIUtil.ShowFacebookErrorPopup("facebook-error-connect");
		};
		request.StartTask();
	}

	/// <summary>
	/// Forwards to the onVisit callback passed to Show; does nothing if none was given.
	/// </summary>
	public void OnVisitPlayerClicked(string userId)
	{
		if(onVisit!=null)
		{
			onVisit(userId);
		}
	}

	/// <summary>
	/// The promotion UI is instantiated once and reused. Each call re-runs Init with the new player
	/// and clan, and Dispose releases it.
	/// </summary>
	public void OpenClanPromotion(Contact player, Clan clan)
	{
		if(clanPromoteUI == null)
		{
			clanPromoteUI = AssetManager.Instance.Instantiate<GameObject>("ClanPromotionUI").GetComponent<ClanPromoteUI>();
			clanPromoteUI.transform.SetParent(clanContentTarget, false);
		} 
		
		clanPromoteUI.Init(player, clan);
	}

	#endregion Button Clicks

	/// <summary>
	/// The hub is deactivated before parenting and Init, so it stays hidden until Show is called.
	/// </summary>
	public static SocialHubVH CreateSocialHub(Transform parent)
	{
		var hubVH = AssetManager.Instance.Instantiate<GameObject>(ASSET_ID).GetComponent<SocialHubVH>();

		hubVH.gameObject.SetActive(false);
		hubVH.transform.SetParent(parent, false);
		hubVH.Init();

		return hubVH;
	}

	/// <summary>
	/// Returns null for an unmapped state after logging an error; callers check for null.
	/// </summary>
	private ISocialContentController ContentControllerFactory(SocialHubStates contentState)
	{
		switch(contentState)
		{
		case SocialHubStates.Social:
			return new SocialContentController();
		case SocialHubStates.Clan:
			return new ClanContentController();
		case SocialHubStates.ClanInfo:
			return new ClanInfoContentController();
		default:
			logger.Error("{0} is not a valid content state", contentState); 
			return null;
		}
	}


	/// <summary>
	/// The hardware back button behaves exactly like the close button.
	/// </summary>
	private void OnBackButtonPressed (object sender, EventArgs e)
	{
		OnCloseClicked ();
	}

	#region ISocialNotificationListener Methods

	/// <summary>
	/// Any type other than SocialHub updates the clan badge; the hub registers only for SocialHub
	/// and ClanHub. For example, a value of 3 sets Active with the label "3", and a value of 0 sets
	/// Inactive with the label "0".
	/// </summary>
	public void OnNotificationUpdate(SocialNotificationType type, int value)
	{
		if(type == SocialNotificationType.SocialHub)
		{
			socialBadgeSC.ChangeState(value > 0 ? ACTIVE : INACTIVE);
			socialBadgeLabel.text = value.ToString();
		}
		else
		{
			clanBadgeSC.ChangeState(value > 0 ? ACTIVE : INACTIVE);
			clanBadgeLabel.text = value.ToString();
		}


	}

	#endregion ISocialNotificationListener Methods
}
}
