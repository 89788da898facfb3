/*
 * Drives one panel used both to create a new clan and to edit the client's existing one, picked by
 * the state string passed to Init. Init loads the option lists from ClanDataManager, sets the
 * starting index for language, minimum level and join permission, and registers the panel. Dispose
 * removes it again. The arrow handlers cycle those indices, and UpdateOptions redraws the labels.
 * Creating first runs CreateClanOp and, on success, reuses SaveChanges to apply the badge,
 * description, permission, language and level as a chain of operations. Both paths end through
 * OnClose, which calls the callback given to Init.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core.AsyncTasks;
using gs;
using gs.clan;
using Talrora.AsyncTasks;
using Talrora.DataModel;
using Talrora.DataModel.Clans;
using Talrora.Managers;
using Talrora.UI.State;
using Talrora.Utils;
using Talrora.Analytics;
using TMPro;
using Core;
using Talrora.Social;
using Talrora.Social.Clans;
using Talrora.Social.Clans.Ops;
using Talrora.GameStates.World;

namespace Talrora.Social
{
	public class CreateEditClanUI : MonoBehaviour
	{
		public const string ASSET_ID = "CreateEditClanUI";

		public const string CREATE = "Create";
		public const string EDIT = "Edit";

		[SerializeField]
		private UIStateController createEditUC;

		[SerializeField]
		private UILayout backgroundLayout;

		[SerializeField]
		private TextMeshPro headerLabel;

		[SerializeField]
		private ClanBadgeRenderer clanBadgeRenderer;

		[SerializeField]
		private TMP_InputFieldNGUI enterNameLabel;

		[SerializeField]
		private TMP_InputFieldNGUI descLabel;

		[SerializeField]
		private TextMeshPro descMaxCharLabel;

		[SerializeField]
		private TextMeshPro createGuildBtnLabel;

		[SerializeField]
		private TextMeshPro languageLabel;

		[SerializeField]
		private TextMeshPro minLevelLabel;

		[SerializeField]
		private TextMeshPro permissionLabel;

		/// <summary>
		/// Invoked by OnClose after a successful save or after an error message.
		/// </summary>
		private Action onComplete;

		/// <summary>
		/// Each index points into the list loaded in Init, and UpdateOptions and SaveChanges read
		/// the entry it selects.
		/// </summary>
		private int languageIndex;
		private List<string> languages;

		private int levelReqIndex;
		private List<int> levelReqs;

		private int permissionIndex;
		private List<ClanPermissionDef> clanPermissions;

		public void Init(string state, Action onComplete)
		{
			this.onComplete = onComplete;

			languages = ClanDataManager.ClanSettings.Languages;
			clanPermissions = ClanDataManager.ClanPermissions;
			levelReqs = ClanDataManager.ClanSettings.LevelReqs;

			if (state == CREATE)
			{
				createEditUC.ChangeState(state);
				headerLabel.text = LocalizationUtils.Get("clan-create-header");
				enterNameLabel.text = LocalizationUtils.Get("clan-enter-name-default");
				descLabel.text = LocalizationUtils.Get("clan-enter-desc-default");
				createGuildBtnLabel.text = LocalizationUtils.Get("clan-finish-create", new Dictionary<string, string>
				{
					{ "{VALUE}", ClanDataManager.ClanSettings.CostToCreate.ToString() }
				});
				clanBadgeRenderer.SetRandomBadge();

				languageIndex = 0;

				// Falls back to the first level entry when the default minimum level is not among
				// the offered choices.
				levelReqIndex = levelReqs.IndexOf(ClanDataManager.ClanDefaults.MinLevel);
				if (levelReqIndex == -1)
				{
					levelReqIndex = 0;
				}

				// Single requires exactly one permission with the default Id; zero or several
				// matches throw.
				permissionIndex = clanPermissions.IndexOf(clanPermissions.Single(x => x.Id == ClanDataManager.ClanDefaults.Permission));
			}
			else if (state == EDIT)
			{
				createEditUC.ChangeState(state);

				ClanProxy proxy = ClientClanManager.ClientClanProxy();
				Clan clan = proxy.Clan;
				headerLabel.text = clan.displayName;
				descLabel.text = clan.description;
				clanBadgeRenderer.ClanProxy = proxy;

				// An unknown clan language selects index 1, not 0 as in create mode.
				languageIndex = languages.IndexOf(clan.language);
				if (languageIndex == -1)
				{
					languageIndex = 1;
				}

				int minLevel;
				ClanDataManager.TryGetClanProperty(clan, "minLevel", out minLevel);
				// If the stored level is not in the list, levelReqIndex keeps whatever value the
				// field already held.
				if (levelReqs.Contains(minLevel))
				{
					levelReqIndex = levelReqs.IndexOf(minLevel);
				}

				permissionIndex = clanPermissions.IndexOf(clanPermissions.Single(x => x.GSPermission == clan.joinPermission));
			}

			enterNameLabel.ResetTextField();
			descLabel.ResetTextField();
			UpdateOptions();

			backgroundLayout.Reposition();
			
			// Registered here and removed in Dispose, so each Init should be paired with a
			// Dispose.
			PanelManager.AddPanel(GetComponent<UIPanel>(), true, true, string.Empty, false);
		}

		void Update()
		{
			// Runs every frame, trimming both inputs to their limits. The counter shows 0 while
			// the description still holds its placeholder.
			enterNameLabel.ClampToCharLimit(ClanDataManager.ClanSettings.NameCharacterLimit);

			int limit = ClanDataManager.ClanSettings.DescriptionCharacterLimit;
			descLabel.ClampToCharLimit(limit);
			descMaxCharLabel.text = LocalizationUtils.Get("n-of-m", new Dictionary<string, string>
			{
				{ "{NUMERATOR}", descLabel.IsDefaultText ? "0" : descLabel.text.Length.ToString() },
				{ "{DENOMINATOR}", limit.ToString() }
			});
		}

		public void Dispose()
		{
			PanelManager.RemovePanel(GetComponent<UIPanel>());
		}

		private void UpdateOptions()
		{
			languageLabel.text = languages[languageIndex];

			int levelReq = levelReqs[levelReqIndex];
			// A requirement of 0 means no minimum and is shown with a localized label instead of
			// the number.
			if (levelReq == 0)
			{
				minLevelLabel.text = LocalizationUtils.Get("clan-no-min");
			}
			else
			{
				minLevelLabel.text = levelReq.ToString();
			}

			permissionLabel.text = clanPermissions[permissionIndex].DisplayId;
		}

		public void OnSave()
		{
			SaveChanges();
		}

		public void OnCreate()
		{
			if (!TestInput())
			{
				return;
			}

			// When the premium cost cannot be covered, nothing further happens in this method.
			if (UIUtil.PremiumCurrencyAvailable(ClanDataManager.ClanSettings.CostToCreate))
			{
				CreateClanOp createClanOp = new CreateClanOp(enterNameLabel.text);
				// Currency is consumed only after the server reports success. SaveChanges(false)
				// then applies the remaining settings without logging a separate edit event.
				createClanOp.OperationSucceeded += delegate (IDictionary<string, object> obj)
				{
					PlayerModel.Instance.CurrencyConsume("premium", ClanDataManager.ClanSettings.CostToCreate, null).Apply();
					CompetitionDataManager.Instance.Reset();
					AnalyticsManager.TrackEvent(new TeamEventHook(CreateEditClanUI.CREATE));
					SaveChanges(false);
				};
				createClanOp.OperationFailed += delegate (APIError error)
				{
					ClanContentVH.ShowClanError(error, new Action(this.OnClose));
				};
				createClanOp.StartTask();
			}
		}
		/// <summary>
		/// Reads the API's current clan, so after creation it targets the newly created clan. The
		/// five changes run as one chain.
		/// </summary>
		private void SaveChanges(bool trackEdit = true)
		{
			if (!TestInput())
			{
				return;
			}
			Clan currentClan = GS.Api.ClanManager.currentClan;
			AsyncTaskChain asyncTaskChain = new AsyncTaskChain();
			asyncTaskChain.AddTask(new ChangeImageClanOp(currentClan, this.clanBadgeRenderer.SeralizeCurrentBadge()));
			asyncTaskChain.AddTask(new ChangeDescriptionClanOp(currentClan, this.descLabel.text));
			asyncTaskChain.AddTask(new ChangeJoinPermissionClanOp(currentClan, this.clanPermissions[this.permissionIndex].GSPermission));
			asyncTaskChain.AddTask(new ChangeLanguageClanOp(currentClan, this.languages[this.languageIndex]));
			asyncTaskChain.AddTask(new ChangeMinLevelClanOp(currentClan, this.levelReqs[this.levelReqIndex]));
			asyncTaskChain.TaskCompleted += delegate(IAsyncTask obj)
			{
				if (trackEdit)
				{
					AnalyticsManager.TrackEvent(new TeamEventHook(CreateEditClanUI.EDIT));
				}
				this.OnClose();
			};
			asyncTaskChain.TaskError += delegate(IAsyncTask obj)
			{
				// Only the first failed operation's error is shown, and the panel then closes
				// through OnClose.
				AsyncOpTask asyncOpTask = (AsyncOpTask)asyncTaskChain.FirstFailedTask;
				ClanContentVH.ShowClanError(asyncOpTask.ErrorResponse, new Action(this.OnClose));
			};
			asyncTaskChain.StartTask();
		}

		private bool TestInput()
		{
			// Inputs hidden by the current state are skipped, so the name is only checked where
			// its field is active.
			if (enterNameLabel.gameObject.activeInHierarchy && enterNameLabel.IsDefaultText)
			{
				var param = new InvalidActionParams();
				param.FloatingText = "Clan Name is Invalid";
				param.UIPosition = createGuildBtnLabel.transform.position;
				WorldUI.Instance.InvalidActionManager.ShowInvalidAction(param);
				return false;
			}
			// The description must be non-empty when its field is active, and the message is
			// placed at the button label.
			if (descLabel.gameObject.activeInHierarchy && string.IsNullOrEmpty(descLabel.text))
			{
				var param = new InvalidActionParams();
				param.FloatingText = "Clan Description is Invalid";
				param.UIPosition = createGuildBtnLabel.transform.position;
				WorldUI.Instance.InvalidActionManager.ShowInvalidAction(param);
				return false;
			}
			return true;
		}

		public void OnClose()
		{
			if (onComplete != null)
			{
				onComplete();
			}
		}

		public void OnEditBanner()
		{
			clanBadgeRenderer.SetRandomBadge();
		}
		public void OnLanguageLeft()
		{
			// Adding Count - 1 before the modulo steps back one place without going negative. With
			// 4 languages, index 0 becomes 3. An empty list makes the modulo throw.
			languageIndex += languages.Count - 1;
			languageIndex %= languages.Count;

			UpdateOptions();
		}
		public void OnLanguageRight()
		{
			// Wraps forward: with 4 entries, index 3 becomes 4 and then 0.
			languageIndex += 1;
			languageIndex %= languages.Count;

			UpdateOptions();
		}

		public void OnMinLevelLeft()
		{
			// Same backward wrap as the language selector, applied to the level list.
			levelReqIndex += levelReqs.Count - 1;
			levelReqIndex %= levelReqs.Count;

			UpdateOptions();
		}
		public void OnMinLevelRight()
		{
			levelReqIndex += 1;
			levelReqIndex %= levelReqs.Count;

			UpdateOptions();
		}

		public void OnPermissionLeft()
		{
			// Same backward wrap, applied to the permission list, so the first entry steps to the
			// last.
			permissionIndex += clanPermissions.Count - 1;
			permissionIndex %= clanPermissions.Count;

			UpdateOptions();
		}
		public void OnPermissionRight()
		{
			permissionIndex += 1;
			permissionIndex %= clanPermissions.Count;

			UpdateOptions();
		}
	}
}
