/*
 * Holds one character's configuration, read from the "characters.<id>" entry. The constructor sets
 * that path and calls CacheGSData, which first runs the base caching and then copies each key into
 * a private field. After that, every property just returns a field, so config changes made after
 * construction are not seen. The type string becomes CharacterType.None when empty, Primary is
 * false when absent, and the three offset vectors are Vector3.zero when missing or unparsable.
 * PrefabId is the only property that looks outside the instance: it borrows the prefab of the
 * character named by the "default" key through ItemManager.
 */
using Core;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.DataModel
{
   public class CharacterDef : ItemDef
   {
      public const string CONFIG_PATH = "characters";
      public const string NAME_PATH = "displaynameid";
      public const string PREFAB_PATH = "prefabid";
      public const string DEFAULT_PATH = "default";
      public const string ASSOCIATED_BUILDING_ID = "associatedbuildingid";
      public const string INITIAL_MARKER_PATH = "initialmarker";
      public const string INITIAL_STATE_PATH = "initialstate";
      public const string CREATE_IMMEDIATELY_PATH = "createimmediately";
      public const string CHARACTER_TYPE_PATH = "type";
      public const string PRIMARY_PATH = "primary";
      public const string BONUS_DEF_ID = "bonusdefid";
      public const string UNLOCK_QUEST_ID = "unlockquestid";
      public const string FEEDING_OFFSET_POSITION = "feedingoffsetposition";
      public const string FEEDING_OFFSET_ROTATION = "feedingoffsetrotation";
      public const string UI_DIALOG_CAMERA_OFFSET = "uidialogcameraoffset";

      public CharacterDef(string id)
      : base(id)
      {
         // The path is assigned before CacheGSData runs, and both happen in the constructor, so
         // every cached field is filled at construction and no property goes back to the config.
         fullConfigPath = CONFIG_PATH + "." + id;
         CacheGSData();
      }

      private string cachedNameId;
      private string cachedPrefabId;
      private string cachedAssociatedBuildingId;
      private string cachedInitialMarkerId;
      private string cachedInitialState;
      private bool cachedCreateImmediately;
      private CharacterType cachedCharacterType;
      private string cachedDefault;
      private bool cachedPrimary;
      private string cachedBonusDefId;
      private string cachedUnlockQuestId;
      private Vector3 cachedFeedingOffsetRotation;
      private Vector3 cachedFeedingOffsetPosition;
      private Vector3 cachedUIDialogCameraOffset;

      protected override void CacheGSData()
      {
         base.CacheGSData();

         TryGetConfigProperty(NAME_PATH, out cachedNameId);
         TryGetConfigProperty(PREFAB_PATH, out cachedPrefabId);
         TryGetConfigProperty(ASSOCIATED_BUILDING_ID, out cachedAssociatedBuildingId);
         TryGetConfigProperty(INITIAL_MARKER_PATH, out cachedInitialMarkerId);
         TryGetConfigProperty(INITIAL_STATE_PATH, out cachedInitialState);
         TryGetConfigProperty(CREATE_IMMEDIATELY_PATH, out cachedCreateImmediately);
         string typeString;
         TryGetConfigProperty(CHARACTER_TYPE_PATH, out typeString);
         // An empty or missing type maps to CharacterType.None without calling the parser. Any
         // other string is handed to EnumUtils.Parse with true as its second argument: "" yields
         // None, while "x" reaches the parser.
         cachedCharacterType = string.IsNullOrEmpty(typeString) ? CharacterType.None : EnumUtils.Parse<CharacterType>(typeString, true);
         TryGetConfigProperty(DEFAULT_PATH, out cachedDefault);
         // This is read with Opt rather than TryGetConfigProperty, so an absent "primary" key
         // gives false.
         cachedPrimary = gs.data.Data.Opt<bool>(Config, PRIMARY_PATH, false);
         TryGetConfigProperty(BONUS_DEF_ID, out cachedBonusDefId);
         TryGetConfigProperty(UNLOCK_QUEST_ID, out cachedUnlockQuestId);

         // A missing or empty string skips parsing and leaves the field at its default of
         // Vector3.zero. A present string that TryParseVector rejects is reset to zero explicitly,
         // so a failed parse leaves no partial value. The rotation and camera offsets below follow
         // the same rule.
         string positionString = gs.data.Data.Opt<string>(Config, FEEDING_OFFSET_POSITION, null);
         if (!string.IsNullOrEmpty(positionString) && !MathUtils.TryParseVector(positionString, out cachedFeedingOffsetPosition))
         {
            cachedFeedingOffsetPosition = Vector3.zero;
         }

         string rotationString = gs.data.Data.Opt<string>(Config, FEEDING_OFFSET_ROTATION, null);
         if (!string.IsNullOrEmpty(rotationString) && !MathUtils.TryParseVector(rotationString, out cachedFeedingOffsetRotation))
         {
            cachedFeedingOffsetRotation = Vector3.zero;
         }

         string cameraOffsetString = gs.data.Data.Opt<string>(Config, UI_DIALOG_CAMERA_OFFSET, null);
         if (!string.IsNullOrEmpty(cameraOffsetString) && !MathUtils.TryParseVector(cameraOffsetString, out cachedUIDialogCameraOffset))
         {
            cachedUIDialogCameraOffset = Vector3.zero;
         }
      }

      public string NameId
      {
         get { return cachedNameId; }
      }

      public string PrefabId
      {
         get
         {
            // When this character has no prefab, it falls back to the default character's
            // PrefabId. Example: with prefabid absent and default "a", it returns
            // ItemManager.GetItemDef<CharacterDef>("a").PrefabId, which may fall back again if "a"
            // also lacks a prefab. With neither key set, the null or empty cachedPrefabId is
            // returned. The lookup runs on every read, not at caching time.
            if (string.IsNullOrEmpty(cachedPrefabId) && !string.IsNullOrEmpty(cachedDefault))
            {
               return ItemManager.GetItemDef<CharacterDef>(cachedDefault).PrefabId;
            }
            return cachedPrefabId;
         }
      }

      public string AssociatedBuildingId
      {
         get { return cachedAssociatedBuildingId; }
      }

      public string InitialMarkerId
      {
         get { return cachedInitialMarkerId; }
      }

      public string InitialState
      {
         get { return cachedInitialState; }
      }

      public bool CreateImmediately
      {
         get { return cachedCreateImmediately; }
      }

      public CharacterType CharacterType
      {
         get { return cachedCharacterType; }
      }

      public string Default
      {
         get { return cachedDefault; }
      }

      public bool Primary
      {
         get { return cachedPrimary; }
      }

      public string BonusDefId
      {
         get { return cachedBonusDefId; }
      }

      public string UnlockQuestId
      {
         get { return cachedUnlockQuestId; }
      }

      public Vector3 FeedingOffsetPosition
      {
         get { return cachedFeedingOffsetPosition; }
      }

      public Vector3 FeedingOffsetRotation
      {
         get { return cachedFeedingOffsetRotation; }
      }

      public Vector3 UIDialogCameraOffset
      {
         get { return cachedUIDialogCameraOffset; }
      }

      /// <summary>
      /// Characters override the base premium-currency cost validation and always report false.
      /// </summary>
      protected override bool ValidatePremiumCurrencyCost()
      {
         return false;
      }
   }
}
