/*
 * Creates and tracks kitten objects and their models, taking data from a state dictionary keyed by
 * kitten id. Begin stores that dictionary and spawns one kitten per key. CreateKitten instantiates
 * a prefab that is loaded once from Resources and parents it under the current world's character
 * container. It records the model and the component in two maps keyed by id. End destroys the
 * spawned objects and clears the maps, and Dispose also releases the cached prefab. Begin must run
 * before CreateKitten, because new kittens write their starting data into the stored dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Talrora.DataModel;
using gs;
using UnityEngine;
using Talrora.GameStates.World;
using Talrora.Utils;
using Talrora.GameStates;
using Core.AssetManager;

namespace Talrora.Managers {

    public static class KittenManager {

        public const string KITTEN_KEY = "kittens";
        public const string KITTEN_PREFAB_PATH = "Runtime/Characters/KittenContainer";

        /// <summary>
        /// The dictionary passed to Begin; entries for new kittens are written into it.
        /// </summary>
        private static IDictionary<string, object> stateData;
        private static GameObject kittenPrefabGO;
        private static Dictionary<string, KittenModel> kittenModelMap = new Dictionary<string, KittenModel>();
        private static Dictionary<string, Kitten> kittenMap = new Dictionary<string, Kitten>();
        private static gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>();     // default logger

        public static void Begin(IDictionary<string, object> stateData) {
            KittenManager.stateData = stateData;
            foreach (var key in stateData.Keys) {
                CreateKitten(key);
            }
        }

        public static void End() {
            foreach (var kitten in kittenMap.Values) {
                kitten.Dispose();
                GameObject.Destroy(kitten.gameObject);
            }
            kittenModelMap.Clear();
            kittenMap.Clear();
        }

        public static void Dispose() {
            End();
            GameObject.Destroy(kittenPrefabGO);
            kittenPrefabGO = null;
        }

        public static Kitten CreateKitten(String id, Action<string> onKittenLoaded = null) {

            // Creating an id that already exists raises its level by one and returns the existing
            // kitten instead, so a repeated creation acts as a level-up.
            if (kittenMap.ContainsKey(id))
            {
                kittenMap[id].KittenModel.CurrentLevel++;
                return kittenMap[id];
            }

            var def = GetCharacterDef(id);
            if (def == null) {
                logger.Error("No character definition found for kitten {0}.", id);
                return null;
            }
            
            if (kittenPrefabGO == null) {
                // The prefab is loaded on the first creation and kept until Dispose.
                kittenPrefabGO = Resources.Load<GameObject>(KITTEN_PREFAB_PATH);
                if (kittenPrefabGO == null) {
                    logger.Error("Unable to load kitten template gameobject at {0}.", KITTEN_PREFAB_PATH);
                    return null;
                }
            }

            IDictionary<string, object> modelData = null;
            // New kittens start at level 1 with a creation timestamp; existing ones reuse their
            // saved data.
            if (!stateData.ContainsKey(id)) {
                modelData = new Dictionary<string, object>{
                    { "creationtimestamp", ServerTimestampManager.NowTimestamp },
                    { "level", 1 }
                };
                Data.Set<IDictionary<string, object>>(stateData, id, modelData);
            }
            else {
                modelData = Data.Get<IDictionary<string, object>>(stateData, id);;
            }

            var model = new KittenModel(id, modelData);

            var kitten = GameObject.Instantiate(kittenPrefabGO).GetComponent<Kitten>();
            // Subscribes the callback before Init, so a load event raised during Init reaches it.
            kitten.KittenModelLoadedEvent += onKittenLoaded;
            kitten.Init(model);
            kitten.transform.parent = WorldManager.CurrentWorld.CharacterContainer;

            // The maps are filled only after setup succeeds; failed creations return null earlier
            // and leave no entry.
            kittenModelMap.Add(id, model);
            kittenMap.Add(id, kitten);

            return kitten;
        }

        public static CharacterDef GetCharacterDef(string id) {
            return ItemManager.GetItemDef<CharacterDef>(id);
        }

        public static CharacterDef GetCharacterDefByBonusId(string id)
        {
            // Returns the first character definition with the given BonusDefId, or null.
            return ItemManager.GetItemDefs<CharacterDef>().FirstOrDefault(characterDef => characterDef.BonusDefId == id);
        }

        public static KittenModel GetKittenModel(string id) {
            KittenModel model = null;
            // TryGetValue leaves null for unknown ids, so both getters return null instead of
            // throwing.
            kittenModelMap.TryGetValue(id, out model);
            return model;
        }

        public static Kitten GetKitten(string id) {
            Kitten kitten = null;
            kittenMap.TryGetValue(id, out kitten);
            return kitten;
        }
    }
}
