/*
 * Manages placeable spawners in three static maps keyed by id: definitions from the config section
 * "placeablespawners", models from saved state under the same key, and live PlaceableSpawner
 * objects. LoadDefs must run before LoadModels, because building a spawner looks up its definition
 * and skips that spawner with an error when the definition is missing. Creating a spawner by
 * definition id either returns the existing live spawner, or writes fresh state, registers a model
 * and builds the spawner. DestroySpawner undoes all three, including the state entry. Marker
 * selection picks a random marker that no live spawner has taken.
 */
using Core;
using gs;
using gs.data;
using gs.log;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.Managers
{
    public class PlaceableSpawnerManager
    {
        private static gs.log.Logger logger = LoggerFactory.GetLogger<DefaultLogger>();

        private static Dictionary<string, PlaceableSpawnerDef> placeableSpawnerDefMap = new Dictionary<string, PlaceableSpawnerDef>();
        private static Dictionary<string, PlaceableSpawnerModel> placeableSpawnerModelMap = new Dictionary<string, PlaceableSpawnerModel>();
        /// <summary>
        /// The model map and this live map use the same spawner id as key, and DestroySpawner
        /// removes the id from both.
        /// </summary>
        private static Dictionary<string, PlaceableSpawner> placeableSpawnerMap = new Dictionary<string, PlaceableSpawner>();

        //----------------------------------------------------------------------

        public static void LoadDefs()
        {
            placeableSpawnerDefMap.Clear();

            var spawnerData = Data.Get<System.Collections.Generic.Dictionary<string, object>>(TalroraDataManager.Config, "placeablespawners");

            foreach (var spawnerId in spawnerData.Keys)
            {
                var placeableSpawner = new PlaceableSpawnerDef(spawnerId);
                placeableSpawnerDefMap.Add(placeableSpawner.Id, placeableSpawner);
            }
        }

        public static void LoadModels()
        {
            // When saved state has no spawner section, the model map is left as it was rather than
            // cleared, and any models already in it are still turned into spawners below.
            if (Data.Has(TalroraDataManager.State, "placeablespawners"))
            {
                placeableSpawnerModelMap.Clear();
                var spawnerData = Data.Get<System.Collections.Generic.Dictionary<string, object>>(TalroraDataManager.State, "placeablespawners");
                foreach (var spawner in spawnerData)
                {
                    // A value that is not a dictionary is passed to the model as null, because of
                    // the as cast.
                    var placeableSpawner = new PlaceableSpawnerModel(spawner.Key, spawner.Value as System.Collections.Generic.Dictionary<string, object>);
                    placeableSpawnerModelMap.Add(spawner.Key, placeableSpawner);
                }
            }
            // LoadModels expects placeableSpawnerMap to be empty. Adding a spawner whose id is
            // already present throws from Dictionary.Add.
            foreach(var placeableSpawnerModel2 in placeableSpawnerModelMap.Values)
            {
                CreateSpawner(placeableSpawnerModel2);
            }
        }

        /// <summary>
        /// Clean this object up
        /// </summary>
        public static void Dispose()
        {
            placeableSpawnerDefMap.Clear();
            placeableSpawnerModelMap.Clear();
            // Each live spawner is disposed before the map is cleared.
            foreach (var placeableSpawner in placeableSpawnerMap.Values)
            {
                placeableSpawner.Dispose();
            }
            placeableSpawnerMap.Clear();
        }       

        private static PlaceableSpawner CreateSpawner(PlaceableSpawnerModel placeableSpawnerModel)
        {
            var placeableSpawnerDef = GetSpawnerDef(placeableSpawnerModel.SpawnerDefId);
            // When the definition is missing, the model stays in placeableSpawnerModelMap but no
            // spawner is built or registered.
            if (placeableSpawnerDef == null)
            {
                logger.Error("Invalid PlaceableSpawnerDef {0}", placeableSpawnerModel.SpawnerDefId);
                return null;
            }
            PlaceableSpawner placeableSpawner = new PlaceableSpawner();
            placeableSpawner.Init(placeableSpawnerModel);
            placeableSpawnerMap.Add(placeableSpawnerModel.Id, placeableSpawner);

            return placeableSpawner;
        }

        public static PlaceableSpawner CreateSpawner(string spawnerDefId, string spawnerId)
        {
            // An existing spawner is returned as it is, even when spawnerDefId differs from the
            // one it was built with.
            if(placeableSpawnerMap.ContainsKey(spawnerId))
            {
                return placeableSpawnerMap[spawnerId];
            }
            var placeableSpawnerDef = GetSpawnerDef(spawnerDefId);
            if (placeableSpawnerDef == null)
            {
                logger.Error("Invalid PlaceableSpawnerDef {0}", spawnerDefId);
                return null;
            }
            Dictionary<string, object> jsonData = new Dictionary<string, object>();
            jsonData.Add("spawnerDefId", spawnerDefId);

            // Both lookups pass a fresh empty object as the fallback for an absent section or an
            // absent spawner entry.
            var masterStateData = Data.GetOSD<IDictionary<string, object>>(TalroraDataManager.State, "placeablespawners", (Dictionary<string, object>)Data.Obj());
            var placeableSpawnerData = Data.GetOSD<IDictionary<string, object>>(masterStateData, spawnerId, (Dictionary<string, object>)Data.Obj());
            var placeableSpawner = new PlaceableSpawnerModel(spawnerId, placeableSpawnerData);

            // The new model's state is seeded with its definition id.
            placeableSpawner.CreateStateData(jsonData);

            placeableSpawnerModelMap.Add(spawnerId, placeableSpawner);

            return CreateSpawner(placeableSpawner);
        }

        public static void DestroySpawner(string spawnerId)
        {
            if (!placeableSpawnerMap.ContainsKey(spawnerId))
            {
                return;
            }
            var placeableSpawner = placeableSpawnerMap[spawnerId];
            // The spawner is removed from both maps before its active placeables are destroyed and
            // it is disposed. Its entry is then deleted from the saved state section.
            placeableSpawnerMap.Remove(spawnerId);
            placeableSpawnerModelMap.Remove(spawnerId);
            placeableSpawner.DestroyActivePlaceables();
            placeableSpawner.Dispose();
            placeableSpawner = null;
            
            var masterStateData = Data.Get<System.Collections.Generic.Dictionary<string, object>>(TalroraDataManager.State, "placeablespawners");
            // Remove the object from the master structure
            Data.Del(masterStateData, spawnerId);
        }

        public static string GetSpawnMarkerId(PlaceableSpawner spawner)
        {
            // The marker ids are copied so that rejected ids can be removed without changing the
            // definition.
            List<string> possibilties = spawner.SpawnerDef.MarkerIds.ToNewList<string>();
            List<string> allTakenIds = AllTakenMarkerIds();
            int pickIndex;
            // Draws are random and without replacement: a taken id is removed and the next draw
            // uses the shorter list. For example, with markers [m1, m2, m3] and m2 taken, drawing
            // m2 removes it, and the next draw picks from [m1, m3].
            while (possibilties.Count > 0)
            {
                pickIndex = UnityEngine.Random.Range(0, possibilties.Count);
                string possibility = possibilties[pickIndex];
                if(!allTakenIds.Contains(possibility))
                {
                    return possibility;
                }
                else
                {
                    possibilties.RemoveAt(pickIndex);
                }
            }
            // When every marker is taken, any marker is returned at random, so the result may be
            // one that is already in use.
            pickIndex = UnityEngine.Random.Range(0, spawner.SpawnerDef.MarkerIds.Length);
            return spawner.SpawnerDef.MarkerIds[pickIndex];
        }

        private static List<string> AllTakenMarkerIds()
        {
            List<string> ids = new List<string>();
            foreach(var potentialSpawner in placeableSpawnerMap.Values)
            {
                // This includes the markers of every live spawner, the asking spawner among them.
                ids.AddRange(potentialSpawner.TakenMarkerIds());
            }
            return ids;
        }

        //----------------------------------------------------------------------

        public static PlaceableSpawnerDef GetSpawnerDef(String spawnerDefId)
        {
            // A null or unknown id returns null rather than throwing.
            if (spawnerDefId == null || !placeableSpawnerDefMap.ContainsKey(spawnerDefId))
            {
                return null;
            }
            return placeableSpawnerDefMap[spawnerDefId];
        }

        public static PlaceableSpawner GetSpawner(String spawnerId)
        {
            if (!placeableSpawnerMap.ContainsKey(spawnerId))
            {
                return null;
            }
            return placeableSpawnerMap[spawnerId];
        }
    }
}
