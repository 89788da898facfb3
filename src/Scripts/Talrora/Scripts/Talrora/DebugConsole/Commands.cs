/*
 * Debug console commands, each bound to a console name by DebugConsoleMethod, that act on game
 * state directly. They clear gs caches, stored configuration, asset caches and player prefs, grant
 * inventory items, and force quest and region progress. Others clear debris along with its loot,
 * switch language, label mangling and audio, and give placeables separate material copies. Several
 * finish by calling Application.Quit or GameUtils.KillApp, which ends the running session.
 */
using Core;






using gs;


using gs.data;

using Newtonsoft.Json;

using Talrora.Audio;

using Talrora.Characters;

using Talrora.DataModel;


using Talrora.GameStates.World;

using Talrora.GameStates.World.Buildings;


using Talrora.Managers;

using Talrora.Misc;


using Talrora.Utils;

using System;


using System.Collections.Generic;

using System.IO;

using System.Linq;


using UnityEngine;

 

namespace Talrora.DebugConsole

{
	public static class DebugConsoleMethods

	{

		[DebugConsoleMethod("reset-debug-properties")]

		public static void ResetDebugProperties()

		{

			DebugConsole.Instance.ResetProperties();

			DebugConsole.Instance.HideConsole();

		}

 

		[DebugConsoleMethod("test-commands1")]

		public static void RunCommandTest1()

		{

			TestCommands("testspeechbubble");

		}

 

		[DebugConsoleMethod("test-commands2")]

		public static void RunCommandTest2()

		{

			TestCommands("test2");

		}

 

		public static void RunCommandTest3()

		{

			TestCommands("testworlspacecharacterdialog");

		}

 

		private static void TestCommands(string id)

		{

		}

 

		[DebugConsoleMethod("add-character")]

		public static void AddCharacter()

		{

			// The marker id is set on the new character's model right after CreateCharacter
			// returns.
			Character character = CharacterManager.CreateCharacter("franny", null);

			character.CharacterModel.MarkerId = "frannysfarm:franny_anchor";

		}

 

		[DebugConsoleMethod("reset-gs-cache")]

		public static void ResetAndRestart()

		{

			// SkipQuests is set before the gs cache is killed and the app quits; the skip-ftue
			// command below sets it to true instead and calls KillGSCache without quitting.
			PlayerModel.SkipQuests = false;

			GameUtils.KillGSCache();

			Application.Quit();

		}

 

		[DebugConsoleMethod("reset-gs-cache-skip-ftue")]

		public static void ResetAndRestartSkipFtue()

		{

			PlayerModel.SkipQuests = true;

			GameUtils.KillGSCache();

		}

 

		[DebugConsoleMethod("reset-gs-config-cache")]

		public static void ResetConfigAndRestart()

		{

			// Each existing copy of the gs file store is parsed as a JSON object, stripped of the
			// DefaultConfiguration entry and written back without indentation, so all other cached
			// keys are kept.
			List<string> filesToCheck = new List<string>

			{

				Application.persistentDataPath + "/gsFileStore.bck",

				Application.persistentDataPath + "/gsFileStore.json",

				Application.persistentDataPath + "/gsFileStore.new"

			};

 

			foreach(string file in filesToCheck)

			{

				if (File.Exists(file))

				{

					string fileContents = File.ReadAllText(file);

					if (fileContents != null)

					{

						Dictionary<string, object> fileDictionary = JSON.Parse<Dictionary<string, object>>(fileContents);

						// The file is rewritten even when the key was absent, with only that one
						// key removed.
						if (fileDictionary.ContainsKey("gs.configuration.DefaultConfiguration")) fileDictionary.Remove("gs.configuration.DefaultConfiguration");

						File.WriteAllText(file, JSON.Stringify(fileDictionary, Formatting.None));

					}

				}

			}

 

			// The configuration's separate .dat file is deleted outright rather than edited.
			string configData = Application.persistentDataPath + "/gs.configuration.DefaultConfiguration.dat";

			if (File.Exists(configData))

			{

				File.Delete(configData);

			}

 

			// Application.Quit is ignored in the Unity Editor, so it is only called in a player
			// build.
			if (!Application.isEditor)

			{

				Application.Quit();

			}

		}

 

		[DebugConsoleMethod("skip-all-quests")]

		public static void SkipAllQuests()

		{

			// The delegate given to ForceCompleteAllQuests updates the gs API and forces a disk
			// commit. It then waits 300 frames before pushing storage buildings under capacity and
			// killing the app, so the capacity pass and the kill both follow the commit request.
			TalroraQuestManager.ForceCompleteAllQuests(delegate

			{

				GS.Api.Update();

				TalroraDataManager.ForceDiskCommit();

				DelayedCallController.WaitForEndOfNFrames(300, delegate

				{

					StorageBuildingUpgradeManager.TryForceAllStorageBuildingsUnderCapacity();

					GameUtils.KillApp();

				});

			});

		}

 

		[DebugConsoleMethod("clear-all-debris")]

		public static void ClearAllDebris()

		{

			// For each debris building, one clearer item is consumed if the definition names one
			// and the player holds any, the clear loot is granted, and the placeable is destroyed.
			// The as-cast relies on GetBuildingsOfType returning only DebrisBuilding instances;
			// any other type would give null and a NullReferenceException.
			List<BaseBuilding> buildingsOfType = BuildingManager.GetBuildingsOfType(typeof(DebrisBuilding));

			foreach (BaseBuilding item in buildingsOfType)

			{

				DebrisBuilding debrisBuilding = item as DebrisBuilding;

				// A missing clearer id or a zero inventory count skips only the removal; loot and
				// destruction still happen.
				if (!string.IsNullOrEmpty(debrisBuilding.Model.BuildingDef.DebrisClearerId) && InventoryManager.InventoryItemCount(debrisBuilding.Model.BuildingDef.DebrisClearerId) > 0)

				{

					InventoryManager.RemoveDebrisClearerItem(debrisBuilding.Model.BuildingDef.DebrisClearerId, 1L, debrisBuilding.Model.BuildingDef);

				}

				string debrisClearLootId = debrisBuilding.DebrisClearLootId;

				if (!string.IsNullOrEmpty(debrisClearLootId))

				{

					// GetLoot is called with 1, and each resulting entry is added with its own
					// item id and count; a null delta context is skipped, otherwise it is applied
					// at once.
					LootContainerModel loot = LootManager.GetLoot(debrisClearLootId, 1);

					foreach (LootModel lootItem in loot)

					{

						IDeltaContext deltaContext = InventoryManager.AddDebugConsoleInventoryItem(lootItem.ItemId, lootItem.Count);

						if (deltaContext != null)

						{

							deltaContext.Apply();

						}

					}

				}

				PlaceableManager.DestroyPlaceable(debrisBuilding.Placeable.Id);

			}

		}

 

		[DebugConsoleMethod("clear-ota-cache")]

		public static void ClearOTACache()

		{

			// Caching.CleanCache empties Unity's downloaded asset bundle cache; the manifests
			// folder under persistent data is then deleted along with everything inside it.
			Caching.CleanCache();

			string path = Path.Combine(Application.persistentDataPath, "manifests/");

			if (Directory.Exists(path))

			{

				Directory.Delete(path, recursive: true);

			}

		}

 

		[DebugConsoleMethod("auto-complete-quests")]

		public static void AutoCompleteQuests(string param)

		{

			// The raw console argument is passed straight to the quest selector, which is shown
			// rather than completing quests here.
			DebugQuestSelector.Instance.Show(param);

		}

 

		[DebugConsoleMethod("add-kitten")]

		public static void AddKitten(string param)

		{

			KittenManager.CreateKitten(param, null);

		}

 

		[DebugConsoleMethod("test-crash-logging")]

		public static void TestCrashLogging(string crashMethodStr)

		{

			CrasherGameObject.CrasherMethod crashMethod = EnumUtils.StringToEnum(crashMethodStr, CrasherGameObject.CrasherMethod.IndexOutOfRange);

			CrasherGameObject.TriggerCrashBy(crashMethod);

		}

 

		[DebugConsoleMethod("add-one-of-each-good-to-inventory")]

		public static void AddOneOfEachGoodToInventory()

		{

			// Adds one unit (1L) of every goods definition and applies each returned change
			// immediately; the four commands below repeat this for other item definition types.
			foreach (GoodsDef goodsDef in GoodsManager.GetGoodsDefs())

			{

				InventoryManager.AddInventoryItem(goodsDef.Id, 1L).Apply();

			}

		}

 

		[DebugConsoleMethod("add-one-of-each-debris-clearer-to-inventory")]

		public static void AddOneOfEachDebrisClearerToInventory()

		{

			foreach (DebrisClearerDef debrisClearer in BuildingManager.GetDebrisClearers())

			{

				InventoryManager.AddInventoryItem(debrisClearer.Id, 1L).Apply();

			}

		}

 

		[DebugConsoleMethod("add-one-of-each-building-material-to-inventory")]

		public static void AddOneOfEachBuildingMaterialToInventory()

		{

			foreach (BuildingMaterialDef itemDef in ItemManager.GetItemDefs<BuildingMaterialDef>())

			{

				InventoryManager.AddInventoryItem(itemDef.Id, 1L).Apply();

			}

		}

 

		[DebugConsoleMethod("add-one-of-each-building-upgrade-material-to-inventory")]

		public static void AddOneOfEachBuildingUpgradeMaterialToInventory()

		{

			foreach (BuildingUpgradeMaterialDef itemDef in ItemManager.GetItemDefs<BuildingUpgradeMaterialDef>())

			{

				InventoryManager.AddInventoryItem(itemDef.Id, 1L).Apply();

			}

		}

 

		[DebugConsoleMethod("add-one-of-each-fishing-tool-to-inventory")]

		public static void AddOneOfEachFishingToolToInventory()

		{

			foreach (Talrora.DataModel.Fishing.FishingToolDef itemDef in ItemManager.GetItemDefs<Talrora.DataModel.Fishing.FishingToolDef>())

			{

				InventoryManager.AddInventoryItem(itemDef.Id, 1L).Apply();

			}

		}

 

		[DebugConsoleMethod("add-one-of-each-fish-to-inventory")]

		public static void AddOneOfEachFishToInventory()

		{

			foreach (Talrora.DataModel.Fishing.FishItemDef itemDef in ItemManager.GetItemDefs<Talrora.DataModel.Fishing.FishItemDef>())

			{

				InventoryManager.AddInventoryItem(itemDef.Id, 1L).Apply();

			}

		}

 

		[DebugConsoleMethod("show-localized-labels")]

		public static void ShowLocalizedLabels()

		{

			// Turns on label mangling in I2 Localization; reset-show-localized-labels turns it
			// back off.
			I2.Loc.LocalizationManager.MangleLocalizedLabels = true;

		}

 

		[DebugConsoleMethod("reset-show-localized-labels")]

		public static void ResetLocalizedLabels()

		{

			I2.Loc.LocalizationManager.MangleLocalizedLabels = false;

		}

 

		[DebugConsoleMethod("set-lang-english")]

		public static void SetLanguageToEnglish()

		{

			// The string must match a language name set up in I2 Localization; the three commands
			// below do the same for other languages.
			I2.Loc.LocalizationManager.CurrentLanguage = "English";

		}

 

		[DebugConsoleMethod("set-lang-spanish")]

		public static void SetLanguageToSpanish()

		{

			I2.Loc.LocalizationManager.CurrentLanguage = "Spanish";

		}

 

		[DebugConsoleMethod("set-lang-french")]

		public static void SetLanguageToFrench()

		{

			I2.Loc.LocalizationManager.CurrentLanguage = "French";

		}

 

		[DebugConsoleMethod("set-lang-german")]

		public static void SetLanguageToGerman()

		{

			I2.Loc.LocalizationManager.CurrentLanguage = "German";

		}

 

		[DebugConsoleMethod("clear-player-prefs")]

		public static void ClearPlayerPrefs()

		{

			// Deletes every PlayerPrefs key and value, not only those used by the debug console.
			PlayerPrefs.DeleteAll();

		}

 

		[DebugConsoleMethod("make-unique-building-materials")]

		public static void MakeUniqueBuildingMaterials()

		{

			// The source is the material and _MainTex texture of the first placeable's first mesh
			// renderer under WorldContainer. Every mesh renderer of every other placeable then
			// gets its own copy of that material, holding its own copy of that texture.
			GameObject gameObject = GameObject.Find("WorldContainer");

			if (gameObject == null)

			{

				Debug.LogError("Unable to locate world container");

				return;

			}

			Placeable[] componentsInChildren = gameObject.GetComponentsInChildren<Placeable>();

			if (componentsInChildren.Length == 0)

			{

				Debug.LogError("No placeables located");

				return;

			}

			MeshRenderer componentInChildren = componentsInChildren[0].GetComponentInChildren<MeshRenderer>();

			if (componentInChildren == null)

			{

				Debug.LogError("Unable to locate a root mesh renderer for placeables");

				return;

			}

			Texture2D texture2D = componentInChildren.material.GetTexture("_MainTex") as Texture2D;

			// Index 0 is the source and is skipped; with three placeables of two renderers each,
			// placeables 1 and 2 get four new materials and four new textures while placeable 0
			// stays as it is.
			for (int i = 1; i < componentsInChildren.Length; i++)

			{

				MeshRenderer[] childMeshRenderers = componentsInChildren[i].GetComponentsInChildren<MeshRenderer>();

				if (childMeshRenderers.Length == 0)

				{

					continue;

				}

				foreach (MeshRenderer meshRenderer in childMeshRenderers)

				{

					// Both copies are made per renderer, so no two of these renderers share a
					// material or texture.
					Texture2D textureCopy = UnityEngine.Object.Instantiate(texture2D);

					Material material = UnityEngine.Object.Instantiate(componentInChildren.material);

					material.SetTexture("_MainTex", textureCopy);

					meshRenderer.material = material;

				}

			}

		}

 

		[DebugConsoleMethod("toggle-sound")]

		public static void ToggleSound()

		{

			// Flips the current sound flag; toggle-music below does the same for music.
			AudioManager.SoundOn = !AudioManager.SoundOn;

		}

 

		[DebugConsoleMethod("toggle-music")]

		public static void ToggleMusic()

		{

			AudioManager.MusicOn = !AudioManager.MusicOn;

		}

 

		[DebugConsoleMethod("unlock-all-regions")]

		public static void UnlockAllRegions()

		{

			// Only regions still locked are unlocked, and FlushRegionStateChanges is called once
			// after the loop so all the unlocks are flushed together.
			foreach (RegionDef item in RegionManager.GetAllRegions())

			{

				if (!RegionManager.IsRegionUnlocked(item.RegionId))

				{

					RegionManager.UnlockRegion(item.RegionId);

				}

			}

			RegionManager.FlushRegionStateChanges();

		}

	}
}
