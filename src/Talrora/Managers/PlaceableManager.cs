/*
 * Keeps two static registries for world placeables: definitions read from the config section
 * "world.placeables", and live Placeable instances keyed by their Id. LoadDefs fills the
 * definition map. CreatePlaceable builds a PlaceableModel and instantiates its asset, but it does
 * not put the result in the instance map; only AddPlaceable does that. DestroyPlaceable runs
 * RemovePlaceable, which also removes any linked building from BuildingManager, then detaches the
 * placeable from its grid, disposes it and destroys its GameObject. PlaceableAvailable passes a
 * definition only when its asset is both in the manifest and loaded.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Talrora.GameStates.World;
using gs.log;
using Talrora.Utils;
using Talrora.DataModel;
using Core.AssetManager;
using System.Linq;
using Talrora.Tracking;

namespace Talrora.Managers
{
	public static class PlaceableManager
	{
		#region Instance Vars
		private static Logger logger = gs.LoggerFactory.GetLogger<DefaultLogger> ();

		/// <summary>
		/// Live placeables keyed by Placeable.Id. CreatePlaceable reads this map to pick an unused
		/// id, and AddPlaceable is the only method that adds entries.
		/// </summary>
		private static Dictionary<string, Placeable> placeableMap = new Dictionary<string, Placeable>();
		/// <summary>
		/// Definitions keyed by their id, filled only by LoadDefs.
		/// </summary>
		private static Dictionary<string, PlaceableDef> placeableDefMap = new Dictionary<string, PlaceableDef>();
		#endregion
		#region Defintions

		public static void LoadDefs()
		{
			// The map is cleared first because Dictionary.Add throws on a duplicate key, so a
			// second LoadDefs call would otherwise fail.
			placeableDefMap.Clear();

			var placeablesOSD = gs.data.Data.Get<System.Collections.Generic.Dictionary<string, object>> (TalroraDataManager.Config, "world.placeables");

			// Only the keys of the config section are read here, and each PlaceableDef is built
			// from its id alone.
			foreach (var placeableId in placeablesOSD.Keys)
			{
				var placeable = new PlaceableDef (placeableId);
				placeableDefMap.Add (placeable.Id, placeable);
			}
		}

		#endregion

		#region Managed Class Methods
		public static void LoadModels()
		{
		}
		/// <summary>
		/// Clean this object up
		/// </summary>
		public static void Dispose ()
		{
			placeableMap.Clear();
			placeableDefMap.Clear();
		}

		/// <summary>
		/// Creates the placeable instance and its model. If
		///  an overrideId is provided, it will be used instead of generating a new one.
		/// </summary>
		public static void CreatePlaceable( PlaceableDef placeableDef, out Placeable placeable, out PlaceableModel placeableModel, string overrideId = null )
		{
			// Both outs are nulled up front so that every early return leaves them null. Callers
			// should therefore check placeable for null before using either value.
			placeable = null;
			placeableModel = null;	

			if(null == placeableDef)
			{
				return;
			}
            
			var data = gs.data.Data.Get<System.Collections.Generic.IDictionary<string, object>> (TalroraDataManager.Config, "world.placeables");

			// pData is this definition's own entry. The whole section is also passed to the model
			// as its last argument.
			var pData = gs.data.Data.Get<System.Collections.Generic.IDictionary<string, object>> (data, placeableDef.Id);
            
            
            
			// Init the json data to begin with something, just add the placeable id.
			var placeableJsonData = new Dictionary<string, object>
			{
				{ "placeableid", placeableDef.Id }
			};

			// Get the next empty id to use
			var availableBuildingIds = placeableDef.BuildingIds;
			// A non-empty overrideId wins. Otherwise the first BuildingId not yet in placeableMap
			// is used, falling back to a new GUID when all are taken or BuildingIds is null. For
			// example, with BuildingIds [a, b] and a registered, the result is b; with both
			// registered, it is a GUID.
			var nextId = String.IsNullOrEmpty(overrideId) ? (availableBuildingIds?.FirstOrDefault(id => !placeableMap.ContainsKey(id)) ?? Guid.NewGuid().ToString()) : overrideId;

			// Create new placeable instance
			placeableModel = new PlaceableModel( nextId, pData, placeableJsonData, data);

            

			// The asset comes from the model's AssetId, not from the definition's.
			var placeableGameObject = AssetManager.Instance.Instantiate<GameObject>(placeableModel.AssetId);
            if (placeableGameObject == null)
            {
                logger.Error("Unable to load placeable. AssetId: " + placeableModel.AssetId);
                placeableModel = null;
                return;
            }

			placeable = placeableGameObject.GetComponent<Placeable>();
			// When the prefab lacks a Placeable component, the fresh GameObject is destroyed so
			// none is left in the scene, and placeableModel is reset so both outs are null.
			if (placeable == null)
			{
                UnityEngine.Object.Destroy(placeableGameObject);
				logger.Error("Placeable missing Placeable component. AssetId: " + placeableModel.AssetId);
				placeableModel = null;
				return;
			}
		}

        public static void AddPlaceable(Placeable placeable)
        {
            // An id that is already present is ignored without a warning, and the first instance
            // stays registered.
            if(!placeableMap.ContainsKey(placeable.Id))
            {
                placeableMap.Add(placeable.Id, placeable);
            }
        }

		/// <summary>
		/// Destroys the placeable.
		/// </summary>
		/// <param name="id">Placeable id.</param>
		public static void DestroyPlaceable( string id )
		{
			if( string.IsNullOrEmpty(id) )
			{
				logger.Warn ("Attempting to destroy a placeable with a null id.");
				return;
			}

			if (placeableMap.ContainsKey (id)) 
			{
				// The instance is read before RemovePlaceable drops it from the map, because it
				// can no longer be looked up afterwards.
				var placeable = placeableMap [id];                
				RemovePlaceable( id );
				// If this placeable exists on the grid, remove it.
				if (placeable.ParentGrid != null)
				{
					placeable.ParentGrid.RemovePlaceable( placeable );
				}
				// Grid removal and Dispose run before the GameObject is destroyed. Tracking
				// records 1 per destroyed id, and an unknown id does nothing and is not tracked.
				placeable.Dispose ();
				UnityEngine.Object.Destroy (placeable.gameObject);

                ActionTracker.Track(ActionTracker.ConstructPath("placeabledestroyed", id), 1L);
            }
		}

		/// <summary>
		/// Removes the placeable from the placeableMap. 
		///  !!!! Note: this does not destroy the instance !!!
		///  DestroyPlaceable() should be used to destroy it.
		/// 
		/// </summary>
		/// <param name="id">Placeable id.</param>
		public static void RemovePlaceable( string id )
		{
			if (placeableMap.ContainsKey (id)) 
			{
				var placeable = placeableMap [id];
                // Unregistering a placeable also removes its building from BuildingManager.
                if (placeable.Building != null)
                {
                    BuildingManager.RemoveBuilding(placeable.Building.Id);
                }          
				placeableMap.Remove(id);
			}
		}
			
		public static Placeable GetPlaceable(string id)
		{
			Placeable placeable;
			if ( placeableMap.TryGetValue(id, out placeable) )
			{
				return placeable;
			}
			return null;
		}

		public static Dictionary<string, Placeable> GetPlaceables()
		{
			// This returns the live dictionary itself, so changes made by a caller alter the
			// registry directly.
			return placeableMap;
		}

		public static List<PlaceableDef> GetPlaceableDefs()
		{
			// A new list is built on every call, so callers may change it freely.
			var placeableDefs = new List<PlaceableDef> ();
			foreach (var placeableDef in placeableDefMap.Values) 
			{
				placeableDefs.Add (placeableDef);
			}
			return placeableDefs;
		}

		public static PlaceableDef GetPlaceableDef( string placeableId )
		{
            if (String.IsNullOrEmpty(placeableId)) return null;
			PlaceableDef placeableDef;
			if ( placeableDefMap.TryGetValue(placeableId, out placeableDef) )
			{
				return placeableDef;
			}
			return null;
		}

		public static PlaceableDef GetPlaceableDefFromBuildingId( string buildingId )
		{
            foreach (var placeableDef in placeableDefMap.Values)
            {
                // The first definition whose BuildingIds holds the id is returned, in dictionary
                // enumeration order.
                if (placeableDef.BuildingIds.Contains(buildingId))
                {
                    return placeableDef;
                }
            }
            return null;
		}

        /// <summary>
        /// Returns whether or not new Placeables were unlocked
        /// </summary>
        public static bool TryRegisterUnlockedPlaceables()
        {
            var newlyUnlockedPlaceable = false;
            // This local shadows the static field but refers to the same dictionary.
            Dictionary<string, Placeable> placeableMap = GetPlaceables();
            foreach (Placeable placeable in placeableMap.Values)
            {
                RegionDef regionDef;
                // A placeable is registered when its parent grid holds no state for it yet and it
                // lies outside any locked region. The method returns true if at least one
                // placeable qualified.
                if (!placeable.ParentGridContainsState() && !placeable.IsInLockedRegion(out regionDef))
                {
                    placeable.RegisterWithParentGrid();
                    newlyUnlockedPlaceable = true;
                }
            }
            return newlyUnlockedPlaceable;
        }

		public static bool PlaceableAvailable( string placeableId )
        {
            if (String.IsNullOrEmpty(placeableId))
            {
                logger.Error("Placeable Id was null or empty!");
                return false;
            }

            PlaceableDef placeableDef = GetPlaceableDef(placeableId);
            if (placeableDef == null)
            {
                logger.Error("Could not find a PlaceableDef with Id '{0}'!", placeableId);
                return false;
            }

            return PlaceableAvailable(placeableDef);
        }

        public static bool PlaceableAvailable(PlaceableDef placeableDef)
        {
            if (placeableDef == null)
            {
                logger.Error("PlaceableDef is null!");
                return false;
            }

            // The checks run in order: a non-empty AssetId, an entry in the manifest, and the
            // asset already loaded. Each failed check logs an error and returns false.
            if (String.IsNullOrEmpty(placeableDef.AssetId) || !AssetManager.Instance.ManifestHasKey(placeableDef.AssetId))
            {
                logger.Error("The AssetManifest does not contain the AssetId '{0}' for Placeable with Id '{1}'!", placeableDef.AssetId, placeableDef.Id);
                return false;
            }

            if (!AssetManager.Instance.HasAsset(placeableDef.AssetId))
            {
                logger.Error( "The AssetManager doesn't have an Asset with Id '{0}' loaded for Placeable with Id '{1}'!", placeableDef.AssetId, placeableDef.Id);
                return false;
            }

            return true;
        }

        #endregion
	}
}
