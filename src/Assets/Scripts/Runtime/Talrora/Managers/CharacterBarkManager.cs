/*
 * Loads bark definitions, one per character id under the characterbark config key. It then decides
 * whether a character may show a bark and which localized line and animation it uses. The line is
 * a weighted random loc id, and the animation is a uniformly random name. Both are drawn from the
 * locked or unlocked set of the character's def.
 */
using Core;
using gs;
using gs.data;
using Talrora.Characters;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.Managers
{
	public static class CharacterBarkManager
	{
		public const string CHARACTER_BARK_KEY = "characterbark";
		private static Dictionary<string, CharacterBarkDef> characterBarkDefs = new Dictionary<string, CharacterBarkDef>();

		private static WeightedRandomizer<string> locStringsRandomizer = new WeightedRandomizer<string>();

		public static void LoadDefs()
		{
			characterBarkDefs.Clear();
			Dictionary<string, object> characterBarkTable = Data.Get<Dictionary<string, object>>(TalroraDataManager.Config, CHARACTER_BARK_KEY);

			foreach (string characterId in characterBarkTable.Keys)
			{
				characterBarkDefs.Add(characterId, new CharacterBarkDef(characterId));
			}
		}

		public static void Dispose()
		{
			characterBarkDefs.Clear();
		}

		public static CharacterBarkDef GetCharacterBarkDef(string characterId)
		{
			CharacterBarkDef result;
			characterBarkDefs.TryGetValue(characterId, out result);
			return result;
		}

		public static Dictionary<string, CharacterBarkDef> GetCharacterBarkDefs()
		{
			return characterBarkDefs;
		}

		public static bool CanShowCharacterBark(Character character)
		{
			if (character == null) { return false; }

			// A character that is both unlocked and has its associated building in the world gets
			// no bark. Barks show only when one of these two conditions is missing.
			if (CharacterManager.IsCharacterUnlocked(character) && CharacterManager.IsCharactersBuildingInWorld(character))
			{
				return false;
			}

			CharacterBarkDef characterBarkDef = GetCharacterBarkDef(character.CharacterModel.CharacterId);

			if (characterBarkDef == null) { return false; }

			// A level bound of zero or less is not applied. For example, MinLevel 5 with the
			// player at level 3 hides the bark, while MinLevel 0 never does.
			if (characterBarkDef.MinLevel > 0 && PlayerModel.Instance.Level < characterBarkDef.MinLevel)
			{
				return false;
			}

			if (characterBarkDef.MaxLevel > 0 && PlayerModel.Instance.Level > characterBarkDef.MaxLevel)
			{
				return false;
			}

			//Quest started
			if (!string.IsNullOrEmpty(characterBarkDef.QuestStartRequirement) && !TalroraQuestManager.IsQuestCompleted(characterBarkDef.QuestStartRequirement))
			{
				return false;
			}

			//Quest ended
			if (!string.IsNullOrEmpty(characterBarkDef.QuestEndRequirement) && TalroraQuestManager.IsQuestCompleted(characterBarkDef.QuestEndRequirement))
			{
				return false;
			}

			return true;
		}

		public static string GetCharacterLocString(Character character, bool locked)
		{
			CharacterBarkDef barkDef = GetCharacterBarkDef(character.CharacterModel.CharacterId);

			if (barkDef == null) { return null; }

			// The randomizer is shared across calls, so it is emptied and refilled from the chosen
			// map each time. Without this, entries from a previous character would stay in the
			// draw.
			locStringsRandomizer.ClearEntries();

			Dictionary<string, float> locMap = locked ? barkDef.LockedLocIds : barkDef.UnlockedLocIds;

			foreach (var locEntry in locMap)
			{
				locStringsRandomizer.AddEntry(locEntry.Key, locEntry.Value);
			}

			return LocalizationUtils.Get(locStringsRandomizer.GetRandomEntry());
		}

		public static string GetCharacterAnimation(Character character, bool locked)
		{
			CharacterBarkDef barkDef = GetCharacterBarkDef(character.CharacterModel.CharacterId);

			if (barkDef == null) { return null; }

			List<string> animationNames = locked ? barkDef.LockedAnimationNames : barkDef.UnlockedAnimationNames;
			if (animationNames.Count == 0) { return null; }

			// Unity's integer Range excludes the upper bound, so with three names the index is 0,
			// 1 or 2.
			int index = UnityEngine.Random.Range(0, animationNames.Count);
			return animationNames[index];
		}
	}
}
