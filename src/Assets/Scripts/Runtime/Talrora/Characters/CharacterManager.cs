using gs;
using gs.log;
using gs.data;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Utils;
using Talrora.Managers;
using Talrora.Tracking;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

namespace Talrora.Characters
{
	/// <summary>
	/// Static registry of live characters keyed by def id. Begin rebuilds both maps, End empties
	/// them, and stateData holds each character's persisted dictionary.
	/// </summary>
	public static class CharacterManager
	{
		public const string CHARACTER_KEY = "characters";
		
		private static gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

		public const string CHARACTER_ROOT_TRANSFORM = "Characters";
		public const string CHARACTER_PREFAB_PATH = "Runtime/Characters/CharacterContainer";
		public const string UI_CHARACTER_PREFAB_PATH = "Runtime/Characters/UICharacterContainer";

		private static Dictionary<string, CharacterModel> characterModelMap = new Dictionary<string, CharacterModel>();
		private static Dictionary<string, Character> characterMap = new Dictionary<string, Character>();

		private static IDictionary<string, object> stateData;

		//These are templates and aren't in the scene
		private static GameObject characterPrefabGO = null;
		private static GameObject uiCharacterPrefabGO = null;

		public static void Begin(IDictionary<string, object> stateData)
		{
			// This reference is kept so that CreateCharacter writes the state of characters
			// created later into the same dictionary.
			CharacterManager.stateData = stateData;

			List<string> createdCharacters = new List<string>();

			//Create state based characters first
			foreach (string id in stateData.Keys)
			{
				// Every id here already has state data, so CreateCharacter reads it instead of
				// adding to stateData while it is being enumerated.
				CreateCharacter(id);
				createdCharacters.Add(id);
			}

			//Create immediate characters
			foreach (CharacterDef def in ItemManager.GetItemDefs(ItemDef.ItemType.Character))
			{
				// Skips defs not flagged CreateImmediately, ids already restored from state, and
				// characters that were ever destroyed, so a destroyed character is not spawned
				// again.
				if (!ShouldCreateCharacterImmediately(def, createdCharacters))
				{
					continue;
				}

				CreateCharacter(def.Id);
			}
		}

		/// <summary>
		/// End destroys the instances but leaves stateData and the prefab templates alone. Dispose
		/// also releases the character template.
		/// </summary>
		public static void End()
		{
			//Clean up our lists so this information won't be read next time we call begin.  CreateCharacter will re-recreate these lists entirely
			foreach (Character character in characterMap.Values)
			{
				// A Unity object that was already destroyed compares equal to null, so such stale
				// entries are skipped.
				if (character != null)
				{
					UnityEngine.Object.Destroy(character.gameObject);
				}
			}

			characterModelMap.Clear();
			characterMap.Clear();
		}

		public static void Dispose()
		{
			End();
			
			UnityEngine.Object.Destroy(characterPrefabGO);
			characterPrefabGO = null;
		}

		/// <summary>
		/// DestroyCharacter records the count at this path, and any nonzero count blocks automatic
		/// recreation.
		/// </summary>
		public static bool ShouldCreateCharacterImmediately(CharacterDef def, List<string> createdCharacters)
		{
			string deletedPath = ActionTracker.ConstructPath("characterdestroyed", def.Id);
			return def.CreateImmediately && !createdCharacters.Contains(def.Id) && ActionTracker.GetTrackCount(deletedPath) == 0;
		}

		/// <summary>
		/// Create a character GameObject and initialize it
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static Character CreateCharacter(string id, Action<string> onCharacterLoaded = null)
		{
			//If we already have a character with that id, return it
			if (characterMap.ContainsKey(id))
			{
				// A repeated call returns the existing instance. The callback fires at once if the
				// model has loaded, or attaches to the load event if it is still loading.
				logger.Warn("Character {0} has already been created", id);

				Character existingCharacter = characterMap[id];

				// If the entry's GameObject was destroyed elsewhere, both maps drop the stale id
				// and a fresh instance is built below.
				if (existingCharacter != null)
				{
					if (onCharacterLoaded != null)
					{
						if (existingCharacter.IsLoading)
						{
							existingCharacter.CharacterModelLoadedEvent += onCharacterLoaded;
						}
						else
						{
							onCharacterLoaded(id);
						}
					}

					return characterMap[id];
				}

				characterMap.Remove(id);
				characterModelMap.Remove(id);
			}
			
			//Get the def we will create the character from
			CharacterDef def = GetDef(id);

			if (def == null)
			{
				logger.Error("Unable to create character " + id);
				return null;
			}

			//See if we have existing data on the character, it not we create it
			IDictionary<string, object> characterDict = null;

			// On the first creation, state is seeded from the def's initial marker and state and
			// stored in stateData so it persists. Later runs read it back.
			if (!stateData.ContainsKey(id)) //This character doesn't have state data, populate it
			{
				characterDict = new Dictionary<string, object>();
				characterDict["marker"] = def.InitialMarkerId;
				characterDict["state"] = def.InitialState;
				Data.Set(stateData, id, characterDict);
			}
			else	//read the state data
			{
				characterDict = Data.Get<IDictionary<string, object>>(stateData, id);
			}

			Character character = CreateCharacterInstance(id, characterDict, onCharacterLoaded);
			// Add throws on a duplicate key. The early return and the removals above ensure the id
			// is absent here.
			characterModelMap.Add(id, character.CharacterModel);
			characterMap.Add(id, character);
			return character;
		}

		/// <summary>
		/// Create a in world game object
		/// </summary>
		/// <param name="id"></param>
		/// <param name="state"></param>
		/// <returns></returns>
		public static Character CreateCharacterInstance(string id, IDictionary<string, object> state, Action<string> onCharacterLoaded = null)
		{
			//Just load the character prefab template if we don't have it yet
			if (characterPrefabGO == null)
			{
				characterPrefabGO = Resources.Load<GameObject>(CHARACTER_PREFAB_PATH);

				if (characterPrefabGO == null)
				{
					logger.Error("Unable to load character template gameobject at " + CHARACTER_PREFAB_PATH);
					return null;
				}
			}

			//Set up the model
			CharacterModel characterModel = new CharacterModel(id, state as IDictionary<string, object>);
			
			//Set up the game object
			GameObject characterGO = (GameObject)UnityEngine.Object.Instantiate(characterPrefabGO);
			// The callback is subscribed before Init so it is not missed if Init raises the load
			// event.
			Character character = characterGO.GetComponent<Character>();
			character.CharacterModelLoadedEvent += onCharacterLoaded;
			character.Init(characterModel);
			// The world must be loaded, because the instance is parented under the current world's
			// character container.
			character.transform.parent = WorldManager.CurrentWorld.CharacterContainer;
			return character;
		}

		/// <summary>
		/// UI characters are not stored in the maps or in stateData, so End never destroys them.
		/// </summary>
		public static UICharacter CreateUICharacter(string id, Action onCharacterLoaded = null)
		{
			CharacterDef def = GetDef(id);

			if (def == null)
			{
				logger.Error("Unable to create character " + id);
				return null;
			}

			//Just load the character prefab template if we don't have it yet
			if (uiCharacterPrefabGO == null)
			{
				uiCharacterPrefabGO = Resources.Load<GameObject>(UI_CHARACTER_PREFAB_PATH);

				if (uiCharacterPrefabGO == null)
				{
					logger.Error("Unable to load UI character template gameobject at " + UI_CHARACTER_PREFAB_PATH);
					return null;
				}
			}

			//Set up the game object
			GameObject characterGO = (GameObject)UnityEngine.Object.Instantiate(uiCharacterPrefabGO);
			UICharacter uiCharacter = characterGO.GetComponent<UICharacter>();
			uiCharacter.CharacterModelLoadedEvent += onCharacterLoaded;
			uiCharacter.Init(def);
			// With worldPositionStays false and the local transform zeroed, the UI character sits
			// exactly at the container origin.
			uiCharacter.transform.SetParent(WorldManager.CurrentWorld.CharacterContainer, false);
			uiCharacter.transform.localPosition = Vector3.zero;
			uiCharacter.transform.localRotation = Quaternion.identity;
			return uiCharacter;
		}

		/// <summary>
		/// An unknown id is a no-op. Otherwise this removes the instance, its maps entries and its
		/// state, and records the destruction so Begin will not recreate it.
		/// </summary>
		public static void DestroyCharacter(string id)
		{
			Character character = GetCharacter(id);

			if (character == null)
			{
				return;
			}

			character.Dispose();

			characterModelMap.Remove(id);

			characterMap.Remove(id);

			UnityEngine.Object.Destroy(character.gameObject);

			if (stateData.ContainsKey(id))
			{
				Data.Del(stateData, id);
			}

			ActionTracker.Track(ActionTracker.ConstructPath("characterdestroyed", id), 1);
		}

		/// <summary>
		/// Utility method to grab a character def
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static CharacterDef GetDef(string id)
		{
			return ItemManager.GetItemDef<CharacterDef>(id);
		}

		/// <summary>
		/// Utility method to grab the character model for a given id
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static CharacterModel GetCharacterModel(string id)
		{
			CharacterModel result = null;
			characterModelMap.TryGetValue(id, out result);
			return result;
		}

		/// <summary>
		/// Utility method to grab a character from its id
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		public static Character GetCharacter(string id)
		{
			Character result = null;
			characterMap.TryGetValue(id, out result);
			return result;
		}

		/// <summary>
		/// Utility method to get all characters associated with a building
		/// </summary>
		/// <param name="buildingId"></param>
		/// <returns></returns>
		public static List<CharacterDef> GetAssociatedCharactersDefsByBuildingId(string buildingId)
		{
			// Scans every character def on each call.
			IEnumerable<CharacterDef> query = ItemManager.GetItemDefs<CharacterDef>().Where((def) => { return def.AssociatedBuildingId == buildingId; });
			return query.ToList();
		}

		/// <summary>
		/// Utility method to get all of the characters for a given building
		/// </summary>
		/// <param name="building"></param>
		/// <returns></returns>
		public static List<Character> GetCharactersAtBuilding(BaseBuilding building)
		{
			List<Character> characters = new List<Character>();

            // Walking up the parent chain counts characters nested at any depth under the
            // building. The cost is the number of characters times the hierarchy depth.
            foreach(Character character in characterMap.Values)
			{
				//Check to see if the character is parented at the building position.  This might not be the most performant, but there won't be a ton of characters per building
				for(Transform parent = character.transform; parent != null; parent = parent.parent)
				{
					if(parent == building.transform)
					{
						characters.Add(character);
						break;
					}
				}
			}

			return characters;
		}

		/// <summary>
		/// Utility method to grab the character def of the character that's primary for a building
		/// </summary>
		/// <param name="buildingId"></param>
		/// <returns></returns>
		public static CharacterDef GetPrimaryCharacterDefAtBuilding(string buildingId)
		{
			// The first matching def is returned. If several are flagged Primary, the def
			// enumeration order decides which one.
			foreach (CharacterDef def in ItemManager.GetItemDefs(ItemDef.ItemType.Character))
			{
				if (def.AssociatedBuildingId == buildingId && def.Primary)
				{
					return def;
				}
			}

			return null;
		}

		/// <summary>
		/// Helper method to get a character and not just a characterdef
		/// </summary>
		/// <param name="buildingId"></param>
		/// <returns></returns>
		public static Character GetPrimaryCharacterAtBuilding(string buildingId)
		{
			CharacterDef def = GetPrimaryCharacterDefAtBuilding(buildingId);

			if (def == null)
			{
				return null;
			}

			// Returns null when a primary def exists but no live instance of it has been created.
			return GetCharacter(def.Id);
		}

		public static bool IsCharactersBuildingInWorld(Character character)
		{
			return BuildingManager.GetBuilding(character.CharacterDef.AssociatedBuildingId) != null;
        }

		public static bool IsCharacterUnlocked(Character character)
		{
			// A character with no unlock quest is always unlocked.
			if (string.IsNullOrEmpty(character.CharacterDef.UnlockQuestId))
			{
				return true;
			}
			
			return TalroraQuestManager.IsQuestCompleted(character.CharacterDef.UnlockQuestId);
		}
	}
}
