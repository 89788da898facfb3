/*
 * Base game state that builds a world from config and saved state, loads its assets, starts the
 * world's managers and stops them on exit. OnLoad registers the world under a fresh GUID and
 * collects its asset ids. The AssetKeysToLoad getter merges those ids with placeable, cell-type,
 * effect, audio, terrain and region assets, and OnLoaded loads terrain sets. OnEnter looks the
 * registered model up by that same id and starts the managers in a fixed order, and OnExit ends
 * them and unloads the world. Subclasses supply State, the saved data the world is registered
 * with.
 */
using gs.data;
using gs.log;
using gs.util;
using System;
using System.Collections.Generic;
using Core;
using Core.Profiling;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.DataModel;
using Talrora.Managers;

namespace Talrora.GameStates
{
    public abstract class WorldViewerState<T> : GameState<T> where T : BaseGameStateContainer
    {
        /// <summary>
        /// Set anew, from a new GUID, by each RegisterWorld call; InitializeWorld uses it to find
        /// the model, so RegisterWorld must run first.
        /// </summary>
        protected string worldInstanceId;

        protected WorldViewerState() : base()
        {}

        public virtual IDictionary<string, System.Object> RootConfig { get { return Data.Get<IDictionary<string, System.Object>>(TalroraDataManager.Config, "world"); } }

        /// <summary>
        /// Reads worlds.&lt;name&gt; under RootConfig; for example, a worldName of "Home" reads
        /// worlds.home, because WorldName is lowercased.
        /// </summary>
        public virtual IDictionary<string, System.Object> Config { get { return Data.Get<IDictionary<string, System.Object>>(RootConfig, string.Format("worlds.{0}", WorldName)); } }

        public virtual string WorldName { get { return ((string)stateData["worldName"]).ToLower(); } }

        public Talrora.GameStates.World.World World { get; private set; }

        public List<string> WorldAssetIds { get; private set; }

        public abstract IDictionary<string, System.Object> State { get; }

        public virtual WorldModel RegisterWorld()
        {
            worldInstanceId = System.Guid.NewGuid().ToString();

            return WorldManager.RegisterWorld(worldInstanceId, Config, State, RootConfig);
        }

        public override void OnLoad()
        {
            SessionProfiler.RecordSample();

            WorldModel worldModel = RegisterWorld();

            // Set here so AssetKeysToLoad can add the world's ids; AddRange would throw while this
            // is still null.
            WorldAssetIds = worldModel.GetAssetIds();

            base.OnLoad();
        }

        public override void OnEnter()
        {
            SessionProfiler.RecordSample();

            InitializeWorld();

            base.OnEnter();
        }

        public override void OnExit()
        {
            base.OnExit();

            // Characters, kittens and regions are ended before the order models and the current
            // world are unloaded.
            Talrora.Characters.CharacterManager.End();
            KittenManager.End();
            RegionManager.End();
            UntimedOrdersManager.End();
            UntimedOrdersManager.UnloadModels();
            WorldManager.UnloadCurrentWorld();
            TimedOrdersManager.Instance.UnloadModels();
        }

        protected gs.log.Logger logger = gs.LoggerFactory.GetLogger<WorldViewerState<T>>();

        public override List<string> AssetKeysToLoad
        {
            get
            {
                // The base list is extended in place, and duplicate keys are not removed.
                var keys = base.AssetKeysToLoad;

                keys.AddRange(WorldAssetIds);

                List<PlaceableDef> placeableDefs = PlaceableManager.GetPlaceableDefs();
                foreach (PlaceableDef placeableDef in placeableDefs)
                {
                    // Placeables without an asset id are logged and left out instead of adding an
                    // empty key.
                    if (string.IsNullOrEmpty(placeableDef.AssetId))
                    {
                        logger.Warn("Placeable {0} missing asset id.", placeableDef.Id);
                    }
                    else
                    {
                        keys.Add(placeableDef.AssetId);
                    }
                }

                IEnumerator<CellTypePrefabDef> cellTypeDefEnumerator = CellTypeManager.GetCellTypePrefabs().GetEnumerator();
                while (cellTypeDefEnumerator.MoveNext())
                {
                    keys.Add(cellTypeDefEnumerator.Current.AssetId);
                    keys.Add(cellTypeDefEnumerator.Current.IconAssetId);
                }

                // Adds DustPoofParticleSystem3, 4 and 5.
                for (int i = 3; i <= 5; i++)
                {
                    keys.Add(string.Format("DustPoofParticleSystem{0}", i));
                }

                keys.AddRange(BuildingConstructionState.GetAssetIds());

                keys.Add("BuildingConstructedPresent");
                keys.Add("WorldTrain");

                keys.AddRange(AudioManager.GetAssetsToLoad("onstartup"));

                keys.AddRange(TerrainManager.AssetIdsToLoad);
                keys.AddRange(RegionManager.AssetIdsToLoad);

                return keys;
            }
        }

        protected override void OnLoaded()
        {
            SessionProfiler.RecordSample();

            TerrainManager.LoadTerrainSets();

            base.OnLoaded();
        }

        protected virtual void InitializeWorld()
        {
            SessionProfiler.RecordSample();

            // Uses the id from RegisterWorld, so OnLoad must have run for this state.
            WorldModel worldModel = WorldManager.GetRegisteredWorld(worldInstanceId);

            UntimedOrdersManager.LoadModels(worldModel.State);
            UntimedOrdersManager.Begin();

            TimedOrdersManager.Instance.LoadModels(worldModel.State);

            // Needs a scene object named WorldContainer; the world is built under its transform.
            World = WorldManager.LoadWorld(worldInstanceId, UnityEngine.GameObject.Find("WorldContainer").transform);

            CityPropertiesManager.Instance.State = World.Model.State;

            RegionManager.Begin(World.Model.State);
            PlaceableManager.TryRegisterUnlockedPlaceables();
            // Rescans the pathfinding graphs after regions and placeables are set up, so paths
            // match the new world.
            AstarPath.active.Scan();

            // A missing characters section is created empty and stored into the world state before
            // CharacterManager starts with it.
            IDictionary<string, System.Object> characters = Data.Opt<IDictionary<string, System.Object>>(World.Model.State, "characters", null);

            if (characters == null)
            {
                characters = new Dictionary<string, System.Object>();
                Data.Set<IDictionary<string, System.Object>>(World.Model.State, "characters", characters);
            }

            Talrora.Characters.CharacterManager.Begin(characters);

            // Kittens follow the same pattern under the kittens key.
            IDictionary<string, System.Object> characterData = Data.Opt<IDictionary<string, System.Object>>(World.Model.State, "kittens", null);

            if (characterData == null)
            {
                characterData = new Dictionary<string, System.Object>();
                Data.Set<IDictionary<string, System.Object>>(World.Model.State, "kittens", characterData);
            }

            KittenManager.Begin(characterData);

            BuildingManager.Begin();

            SessionProfiler.RecordSample();
        }
    }
}
