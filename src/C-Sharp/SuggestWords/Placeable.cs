namespace Talrora.GameStates.World
{
    using System.Collections.Generic;
    using System.Linq;

    using gs;


    using Talrora.DataModel;
    using Talrora.DataModel.Buildings;
    using Talrora.GameStates.World.Buildings;
    using Talrora.GameStates.World.Jiggle;
    using Talrora.GameStates.World.Shadows;
    using Talrora.Managers;
    using Talrora.Misc;
    using Talrora.Utils;

    using LostPolygon.SwiftShadows;

    using UnityEngine;

    using gs.data;

    using Core;
    using Core.AssetManager;

    using Talrora;
    using Talrora.GameStates;

    /// <summary>
    /// A type of <see cref="Talrora.GameStates.World.IPlaceable"/> that rests on a <see cref="Talrora.GameStates.World.Grid"/> in <see cref="Talrora.GameStates.World.World"/> state.
    /// </summary>
    [SelectionBase]
    public class Placeable : MonoBehaviour, IJiggleable, IMarkerLookup, IPlaceable
    {
        /// <summary>
        /// Binds this object to its model and parent grid, caches components, sets up the child
        /// grid, markers and animation hooks. Later steps read this.placeableModel without a null
        /// check, so a null model is only logged here.
        /// </summary>
        public void Init(PlaceableModel placeableModel, Grid parentGrid)
        {
            this.placeableModel = placeableModel;
            this.parentGrid = parentGrid;
            this.cachedTransform = this.transform;

            if (null == placeableModel)
            {
                logger.Error("placeableModel is null for placeable '{0}'", this.name);
            }

            this.GetRenderers();

            if (null != this.Animator)
            {
                // Handlers are kept so Dispose can unsubscribe the same instances.
                this.animatorStateEventHandlers = this.Animator.GetBehaviours<AnimatorStateEventHandler>();
                if (this.animatorStateEventHandlers != null)
                {
                    foreach (AnimatorStateEventHandler animatorStateEventHandler in this.animatorStateEventHandlers)
                    {
                        animatorStateEventHandler.StateExitEvent += this.OnAnimatorStateExit;
                    }
                }
            }

            // cache embedded particle effects for proxy initialization                 
            this.embeddedParticleSystems = this.GetComponentsInChildren<ParticleSystem>();

            // get proxies for frequently used particle systems
            this.particleSystemProxies = this.GetComponentsInChildren<ParticleSystemProxy>();

            // force all billboards to update so they known where they are in the scene
            BillboardedWorldSprite[] spriteScripts = this.GetComponentsInChildren<BillboardedWorldSprite>(true);
            foreach (BillboardedWorldSprite billboardedWorldSprite in spriteScripts)
            {
                billboardedWorldSprite.ForceUpdateTransform();
            }

            PlaceableManager.AddPlaceable(this);
            
            // If we have a parent grid, add this placeable to it...
            if (null != parentGrid && null != parentGrid.ParentSector && null != parentGrid.ParentSector.ParentWorld &&  parentGrid.ParentSector.ParentWorld.Initialized)
            {
                this.RegisterWithParentGrid();
            }

            this.grid = this.transform.GetComponentInChildren<Grid>();

            if (null == this.grid)
            {
                logger.Error("Grid component is missing.");
            }
            else
            {
                this.grid.Init(this.PlaceableModel.GridModel, false, this);
            }
            this.meshesContainer = cachedTransform.FindChild("Meshes");

            if (this.meshesContainer == null)
            {
                logger.Error("meshesContainer is missing in Placeable '{0}'", this.name);
            }
            var meshParent = this.meshesContainer != null ?  this.meshesContainer.FindChild("Mesh"): null;
            // Only the y angle is replaced; x and z keep whatever the prefab had.
            if (this.placeableModel.YMeshRotation != 0 && meshParent != null)
            {
                var meshRot = meshParent.eulerAngles;
                meshRot.y = placeableModel.YMeshRotation;
                meshParent.eulerAngles = meshRot;
            }
            if (this.meshesContainer != null)
            {
                // cache our meshes for destruction (kill pixel effect)
                // the wrapped "Meshes" gameobject is the root parent of all child extension meshes
                for (int i = 0; i < this.meshesContainer.childCount; ++i)
                {
                    MeshRenderer meshRenderer = this.meshesContainer.GetChild(i).GetComponent<MeshRenderer>();

                    if (meshRenderer != null)
                    {
                        this.meshRenderers.Add(meshRenderer);
                    }
                }

                // cache our local mesh position
                this.origMeshLocalPosition = this.meshesContainer.transform.localPosition;
            }

            // Runs while Editing is false, so the prev and edit fields start equal to the model's
            // committed anchor, orientation and parent grid.
            this.ResetEditState();

            this.UpdateOrientation();

            if (this.ParentGrid != null)
            {
                // Snapping happens before the building is created, so the building starts from the
                // anchored position.
                this.ParentGrid.SnapPlaceableToAnchorCellPosition(this);

                this.CreateBuilding(false, 1);

                // Unity's overloaded equality reports a destroyed object as null, so this stops
                // Init if the placeable or its grid was destroyed while the building was created.
                if (this == null || this.grid == null)
                {
                    logger.Warn("Placeable and grid are null aftercreating building {0}.", placeableModel.BuildingId);
                    return;
                }
            }

            Transform markerParent = Core.GameObjectUtils.FindChildComponent<Transform>(this.grid.transform, "Markers");

            // Each adopted marker is moved from the parent grid into this placeable: a holder is
            // made under this grid's "Markers" at the marker's world pose, the grid's entry is
            // replaced by an ImportedMarker, and the old marker component is destroyed.
            foreach (string markerId in placeableModel.AdoptedMarkers)
            {
                // Without a parent grid there is nothing to adopt from, so adopted markers are
                // skipped silently.
                if (null != this.parentGrid)
                {
                    IMarker marker = this.parentGrid.Markers.ContainsKey(markerId) ? this.parentGrid.Markers[markerId] : null;
                    MonoBehaviour markerScript = marker as MonoBehaviour;

                    if (null != marker && null != markerScript)
                    {                        
                        if (markerParent == null)
                        {
                            markerParent = new GameObject("Markers").GetComponent<Transform>();
                            markerParent.SetParent(this.grid.transform, false);
                        }
                        Transform adoptedMarkerParent = new GameObject(markerId).GetComponent<Transform>();
                        adoptedMarkerParent.SetParent(markerParent, false);
                        adoptedMarkerParent.position = markerScript.transform.position;
                        adoptedMarkerParent.rotation = markerScript.transform.rotation;                        
                        ImportedMarker importedMarker = ImportedMarker.Create(markerId, adoptedMarkerParent);
                        importedMarker.transform.SetParent(markerScript.transform);
                        this.parentGrid.Markers[markerId] = importedMarker;
                        // Only the marker component is destroyed, not its GameObject; the
                        // ImportedMarker was parented under that object just above.
                        Object.Destroy(markerScript);
                    }
                    else
                    {
                        logger.Error("Failed to find marker with ID {0} for placeable {1}", markerId, this.placeableModel.Id);
                    }
                }
            }

            this.CalculateMeshBounds();            

            if (meshParent != null)
            {                
                animatorProxy = meshParent.gameObject.GetComponent<AnimatorProxy>();
                if (animatorProxy != null)
                {
                    animatorProxy.AnimationCompleteCallback += this.OnAnimationComplete;
                }

                // particle system proxy controller create and initialized
                this.psProxyController = NGUITools.AddMissingComponent<ParticleSystemProxyController>(meshParent.gameObject);
                this.psProxyController.Init(this.embeddedParticleSystems, this.particleSystemProxies);
            }
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose()
        {
            // The building and child grid are disposed and released first; the animator and proxy
            // hooks are then unsubscribed from the same instances Init subscribed to.
            if (null != this.building)
            {
                this.building.Dispose();
                this.building = null;
            }

            if (null != this.grid)
            {
                this.grid.Dispose();
                this.grid = null;
            }

            if (animatorStateEventHandlers != null)
            {
                foreach (AnimatorStateEventHandler animatorStateEventHandler in this.animatorStateEventHandlers)
                {
                    animatorStateEventHandler.StateExitEvent -= this.OnAnimatorStateExit;
                }
            }

            if (this.animatorProxy != null)
            {
                animatorProxy.AnimationCompleteCallback -= this.OnAnimationComplete;
            }

            if (this.psProxyController != null)
            {
                this.psProxyController.Dispose();
            }
        }
        
        /// <summary>
        /// Adds this Placeable to the parent grid.
        /// </summary>
        public void RegisterWithParentGrid()
        {
            if (null != this.ParentGrid)
            {
                this.ParentGrid.AddPlaceable(this);
            }            
        }

        /// <summary>
        /// Returns true if this placeable's model was loaded from the game state.
        /// </summary>
        /// <returns>True if placeable's model was loaded from the state</returns>
        public bool ParentGridContainsState()
        {
            if (null != this.ParentGrid)
            {
                // determine if we are loading placeables from state
                var placeableData = Data.Opt<IDictionary<string, object>> (this.ParentGrid.GridModel.State, "placeables", null);
                if (null != placeableData)
                {
                    return Data.Has(placeableData, this.Id);                    
                }
            }
            return false;
        }
        
        /// <summary>
        /// Called when this <see cref="Talrora.GameStates.World.Placeable"/> is selected by the <see cref="Talrora.GameStates.World.WorldCamera"/>.
        /// </summary>
        public void Selected()
        {

        }
        
        /// <summary>
        /// Updates the placeable's <see cref="Talrora.Utils.PlaceableUtils.Orientation"/>.
        /// </summary>
        public void UpdateOrientation()
        {
            // set our cached transform's rotation based on the orientation...
            this.CachedTransform.rotation = Quaternion.Euler(Vector3.up * 90 * (int)this.Orientation);

            // EAST: "horizontal" support (flip meshes along the X-axis)
            this.HandleMirroring();
        }

        /// <summary>
        /// Handles the mirroring for when the orientation is EAST (flip along X-axis).
        /// </summary>
        private void HandleMirroring()
        {
            float mirrorValue = Orientation == PlaceableUtils.Orientation.EAST ? -1f : 1f;
            Vector3 localScale = this.CachedTransform.localScale;
            // The x scale is set to exactly 1 or -1, so any other x scale on the root or the child
            // grid is replaced.
            localScale.x = mirrorValue; 
            this.CachedTransform.localScale = localScale;
            
            localScale = this.grid.CachedTransform.localScale;
            localScale.x = mirrorValue;
            this.grid.CachedTransform.localScale = localScale;

            // update child box colliders so they are mirrored correctly
            BoxCollider[] boxColliders = this.CachedTransform.GetComponentsInChildren<BoxCollider>();
            foreach (BoxCollider childBoxCollider in boxColliders)
            {
                // The grid's collider is skipped because the grid transform itself was mirrored
                // just above.
                if (childBoxCollider.transform == this.grid.CachedTransform)
                {
                    // skip grid collider 
                    continue;
                }

                Vector3 boxColliderSize = childBoxCollider.size;                
                // Taking the absolute value first makes this repeatable: calling it twice for EAST
                // still gives a negative size, not a positive one.
                boxColliderSize.x = Mathf.Abs(boxColliderSize.x) * mirrorValue;
                childBoxCollider.size = boxColliderSize;
            }

            // mirror any BlobShadow objects that exist
            BlobShadowInstantiator[] blobShadows = this.GetComponentsInChildren<BlobShadowInstantiator>();
            foreach (BlobShadowInstantiator blobShadow in blobShadows)
            {
                // Shadows take the placeable's world rotation as their local rotation.
                blobShadow.transform.localRotation = this.CachedTransform.rotation;
            }
        }

        /// <summary>
        /// Determines whether this instance contains the specified 2D grid-space point.
        /// </summary>
        /// <param name="point">Grid-space point</param>
        /// <returns><c>true</c> if this instance contains the specified 2D grid-space point; otherwise, <c>false</c>.</returns>
        public bool ContainsGridSpacePoint(Vector2 point)
        {
            return this.CellBounds.ContainsInclusive(point, true);
        }
        
        /// <summary>
        /// Determines whether this instance contains the specified world-space point in 3D.
        /// </summary>
        /// <param name="point">World-space point</param>
        /// <returns><c>true</c> if this instance contains the specified point; otherwise, <c>false</c>.</returns>
        public bool ContainsWorldSpacePoint(Vector3 point)
        {
            // The 2D world bounds lie on the ground plane, so world x and z map to rect x and y.
            Vector3 point_ = new Vector3(point.x, point.z, 0);
            return this.WorldBounds.Contains(point_, true);
        }

        /// <summary>
        /// Creates, if neccessary, the building on this placeable.
        /// </summary>
        /// <param name="isNewBuilding">True of the building is completely new, not from saved state or previous building</param>
        /// <param name="tier">Tier of the building</param>
        /// <param name="previousModel"> building model that needs to be migrated to a new model if tier transition occursd</param>
        public void CreateBuilding(bool isNewBuilding, int tier = 1, BaseBuildingModel previousModel = null)
        {
            // A building is only made when the prefab carries a BaseBuilding component and its def
            // lists a building type and at least one building id.
            this.building = this.transform.GetComponent<BaseBuilding>();

            if (null != this.building)
            {
                PlaceableDef placeableDef = PlaceableManager.GetPlaceableDef(this.placeableModel.PlaceableId);
                if (placeableDef != null && !string.IsNullOrEmpty(placeableDef.BuildingType) && placeableDef.BuildingIds.Count > 0)
                {                    
                    IDictionary<string, object> buildingState = Data.Opt<IDictionary<string, object>> (this.placeableModel.State, Placeable.BUILDING_STATE_KEY, null);
                    // Saved building state wins; the tier argument is used only to create default
                    // state when none is saved.
                    if (buildingState == null)
                    {
                        // pick the first tier'ed building equal to "targetBuildingTierIndex"
                        BuildingDef buildingDef = placeableDef.BuildingIds.Select(BuildingManager.GetBuildingDef).FirstOrDefault(def => def != null && def.Tier == tier);
                        if (buildingDef == null)
                        {
                            logger.Error("Error creating building. No tier '" + tier + "' exists for the building.");
                            return;
                        }

                        buildingState = BaseBuildingModel.CreateDefaultState(buildingDef.Id);
                        // The default state is written into the placeable's state so it is saved
                        // with the placeable.
                        Data.Set(this.placeableModel.State, Placeable.BUILDING_STATE_KEY, buildingState);
                    }

                    BaseBuildingModel buildingModel = BuildingManager.CreateBuildingModelFromTypeId(placeableDef.BuildingType, this.placeableModel.Id, buildingState);
                    // On a tier change, stateful data from the old model is carried into the new
                    // one.
                    if (previousModel != null)
                    {
                        buildingModel.CopyStatefulData(previousModel);
                    }

                    this.building.Init(buildingModel, placeableDef.BuildingType, isNewBuilding);
                }
            }
        }

        /// <summary>
        /// Determines whether any cell underneath this placeable is in a locked region.
        /// </summary>
        /// <returns>True if any cell underneath this placeable is in a locked region</returns>
        public bool IsInLockedRegion(out RegionDef regionDef)
        {
            regionDef = null;
            Grid grid = this.ParentGrid;
            if (grid != null && !grid.CanPlaceableBePlacedInRegion(this))
            {
                List<Cell> cells = grid.GetCellsUnderPlaceable(this);
                if (grid != null || cells.Count == 0) 
                {
                    for (int i = 0; i < cells.Count; i++)
                    {
                        string regionId = RegionManager.GetRegionFromCell(cells[i]);
                        // The first cell found in a locked region sets regionDef; the others are
                        // not checked.
                        if (!RegionManager.IsRegionUnlocked(regionId))
                        {
                            regionDef = RegionManager.GetRegionDef(regionId);
                            return true;
                        }
                    }
                }
            }

            return false;
        }


        public List<string> GetRegionIds()
        {
            List<string> regionIds = new List<string>();

            if (this.ParentGrid != null)
            {
                List<Cell> cells = this.ParentGrid.GetCellsUnderPlaceable(this);
                foreach (Cell cell in cells)
                {
                    string regionId = RegionManager.GetRegionFromCell(cell);
                    // Duplicates are dropped and first-seen order is kept. With no parent grid the
                    // list is empty.
                    if (!regionIds.Contains(regionId))
                    {
                        regionIds.Add(regionId);
                    }
                }
            }

            return regionIds;
        }

        public string GetAnchorCellRegionId()
        {
            if (this.ParentGrid == null)
            {
                // An empty string stands for "no parent grid", not for a region.
                return string.Empty;
            }

            Cell cell = this.ParentGrid.GetCellAtIndex(this.AnchorCellIndex);
            return RegionManager.GetRegionFromCell(cell);
        }
        
        /// <summary>
        /// Jiggle the instance with the specified raycast hit.
        /// </summary>
        /// <param name="hit">Raycast hit</param>
        public void Jiggle(RaycastHit? hit)
        {
            if (this.Animator != null)
            {
                // JiggleAmount is set only if the animator defines it; the action parameter is set
                // either way.
                if (this.Animator.HasFloatParameter("JiggleAmount"))
                {
                    this.Animator.SetFloat("JiggleAmount", WorldCamera.ActiveInstance.JiggleAmount);
                }
                this.SetAnimatorPlaceableAction(Placeable.PLACEABLE_ACTION_JIGGLE);
            }
        }

        /// <summary>
        /// Reveals the placeable.
        /// </summary>
        public void Reveal()
        {
            // start up the jitter animation fading in
            this.SetAnimatorPlaceableAction(Placeable.PLACEABLE_ACTION_REVEAL);

            if (this.Animator != null)
            {
                // update the animator immediately to fade in a placeable properly
                this.Animator.Update(0);
            }
        }

        /// <summary>
        /// Ensures that all of the placeables grid cells are inside the parent grid.
        /// </summary>
        /// <returns>True if all placeable grid cells are contained in the parent grid; False if its a property and all of the grid cells could not be placed into the parent</returns>
        public bool ClampToParentGrid()
        {
            if ((this.ParentGrid == null) || (this.Grid.Cells.Count == 0))
            {
                 // bail out, invalid grid and parent grid
                return false;
            }

            // Just return if we're not dealing with odd dimensions, as those would be used for multiple buildings, not a problem.
            if (this.CellWidth == this.CellHeight)
            {
                return true;
            }

            // snap grid to center of cells
            Rect cellBounds = this.CellBounds;
            Vector3 placeablePosition = this.transform.position;

            // Exactly one odd side means the footprint centre falls between cells, so the position
            // shifts half a cell: a 4x3 footprint moves by -0.5 on x and +0.5 on z, while 3x5 does
            // not move.
            if (((cellBounds.width % 2 == 0) && (cellBounds.height % 2 != 0)) ||
                ((cellBounds.width % 2 != 0) && (cellBounds.height % 2 == 0)))
            {
                placeablePosition.x -= 0.5f;
                placeablePosition.z += 0.5f;
            }

            // Go ahead and set our new position, as it won't change after all of this.
            this.transform.position = placeablePosition;

            Rect worldBounds = this.ParentGrid.GetWorldSpaceBounds();
            Vector3 parentGridPosition = this.ParentGrid.transform.position;

            // Find our "union" cell (cell in the placeable that is positioned the furthest from the grid origin)
            var unionDistance = 0f;
            Talrora.GameStates.World.Cell unionCell = (Talrora.GameStates.World.Cell)this.ParentGrid.Cells[0];

            // The chosen cell is the one farthest from the parent grid's origin; ties go to the
            // later cell because of the >= comparison.
            foreach (Talrora.GameStates.World.Cell cell in this.Grid.Cells)
            {
                var distance = Vector3.Distance(parentGridPosition, cell.Position);

                if (distance >= unionDistance)
                {
                    unionDistance = distance;
                    unionCell = cell;
                }
            }

            Vector3 unionPosition = unionCell.Position;

            // Only one side is corrected per call because of the else-if chain. For example, with
            // union x = -2, xMin = 0 and width 4, the new x is -2 + 2 + 2 = 2.
            if (unionPosition.x < worldBounds.xMin)
            {
                unionPosition.x += (worldBounds.xMin - unionPosition.x) + cellBounds.width / 2.0f;

                this.transform.position = new Vector3(unionPosition.x, this.transform.position.y, this.transform.position.z);
            }
            else if (unionPosition.x > worldBounds.xMax)
            {
                unionPosition.x = unionPosition.x - (unionPosition.x - worldBounds.xMax);
                unionPosition.x = unionPosition.x - cellBounds.width / 2.0f;

                this.transform.position = new Vector3(unionPosition.x, this.transform.position.y, this.transform.position.z);
            }
            else if (unionPosition.z > worldBounds.yMin)
            {
                unionPosition.z -= unionPosition.z - worldBounds.yMin;
                unionPosition.z -= cellBounds.height / 2.0f;

                this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, unionPosition.z);
            }
            else if (unionPosition.z < worldBounds.yMax)
            {
                unionPosition.z += worldBounds.yMax - unionPosition.z;
                unionPosition.z += cellBounds.height / 2.0f;

                this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y, unionPosition.z);
            }

            Talrora.GameStates.World.Cell topLeftCell = (Talrora.GameStates.World.Cell)this.Grid.GetTopLeftCell();
            
            // The final placement is decided by the parent grid from the top-left cell; a refusal
            // there makes the whole clamp fail.
            if (!this.ParentGrid.PositionPlaceableAtWorldPosition(topLeftCell.Position, this))
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Gets the identifier of this placeable.
        /// </summary>
        /// <value>The identifier</value>
        public string Id
        {
            get
            {
                return this.PlaceableModel != null ? this.PlaceableModel.Id : string.Empty;
            }
        }

        /// <summary>
        /// Gets the identifier of the type of this placeable.
        /// </summary>
        /// <value>The identifier of the type of this placeable</value>
        public string PlaceableTypeId
        {
            get
            {
                return this.PlaceableModel != null ? this.PlaceableModel.PlaceableTypeId : string.Empty;
            }
        }

        /// <summary>
        /// Width of this instance's <see cref="Talrora.GameStates.World.Grid"/> in the number of <see cref="Talrora.GameStates.World.Cell"/>s.
        /// </summary>
        /// <value>The width</value>
        public int CellWidth
        {
            get
            {
                // EAST and WEST swap the model's width and height, so a 3x5 model facing EAST
                // covers 5 by 3 cells.
                if (this.Orientation == PlaceableUtils.Orientation.NORTH ||
                    this.Orientation == PlaceableUtils.Orientation.SOUTH)
                {
                    return this.PlaceableModel.Width;
                }
                else
                {
                    return this.PlaceableModel.Height;
                }
            }
        }
        
        /// <summary>
        /// Height of this instance's <see cref="Talrora.GameStates.World.Grid"/> in the number of <see cref="Talrora.GameStates.World.Cell"/>s.
        /// </summary>
        /// <value>The height</value>
        public int CellHeight
        {
            get
            {
                if (this.Orientation == PlaceableUtils.Orientation.NORTH ||
                    this.Orientation == PlaceableUtils.Orientation.SOUTH)
                {
                    return this.PlaceableModel.Height;
                }
                else
                {
                    return this.PlaceableModel.Width;
                }
            }
        }

        /// <summary>
        /// Gets or sets the index of the anchor <see cref="Talrora.GameStates.World.Cell"/> in this instance's parent <see cref="Talrora.GameStates.World.Grid"/>.
        /// </summary>
        /// <value>The index of the anchor cell</value>
        public int AnchorCellIndex
        {
            get
            {
                if (this.Editing)
                {
                    return this.editingAnchorCellIndex;
                }
                else
                {
                    return this.PlaceableModel != null ? this.PlaceableModel.AnchorCellIndex : 0;
                }
            }
            set
            {
                // Outside edit mode the committed anchor lives in the model and is changed only
                // through ConfirmEdit, so this assignment is ignored.
                if (this.Editing)
                {
                    this.editingAnchorCellIndex = value;
                }
                else
                {
                    Debug.LogWarning(string.Format("Trying to set AnchorCellIndex for Placeable '{0}' while not Editing!", this.Id));
                }
            }
        }

        /// <summary>
        /// Gets the child grid of this instance.
        /// </summary>
        /// <value>The child grid</value>
        public IGrid ChildGrid
        {
            get
            {
                return this.grid;
            }
        }

        /// <summary>
        /// Gets or sets the current <see cref="Talrora.Utils.PlaceableUtils.Orientation"/> of this <see cref="Talrora.GameStates.World.Placeable"/> when it is being edited.
        /// </summary>
        /// <value>The current orientation</value>
        public PlaceableUtils.Orientation Orientation
        {
            get
            {
                if (this.Editing)
                {
                    return this.editingOrientation;
                }
                else
                {
                    // Unlike Id, this reads the model without a null check, so it needs a bound
                    // model.
                    return this.PlaceableModel.Orientation;
                }
            }
            set
            {
                if (this.Editing)
                {
                    // Outside edit mode the assignment is ignored and only a warning is logged.
                    this.editingOrientation = value;
                }
                else
                {
                    Debug.LogWarning(string.Format("Trying to set Orientation for Placeable '{0}' while not Editing!", this.Id));
                }
            }
        }
        
        /// <summary>
        /// Gets the cell bounds of this instance.
        /// </summary>
        /// <value>The cell bounds</value>
        public Rect CellBounds
        {
            get
            {
                // An anchor of -1 means unplaced, and the rect then starts at (-1, -1) but keeps
                // the footprint size.
                if (this.ParentGrid == null || this.AnchorCellIndex == -1)
                {
                    // just return a null rect
                    return new Rect(-1, -1, this.CellWidth, this.CellHeight);
                }

                // The anchor index is row-major: with a parent width of 10, index 23 gives column
                // 3, row 2.
                return new Rect(this.AnchorCellIndex % this.ParentGrid.Width, this.AnchorCellIndex / this.ParentGrid.Width, this.CellWidth, this.CellHeight);
            }
        }
        
        /// <summary>
        /// Gets the world bounds of this instance.
        /// </summary>
        /// <value>The world bounds</value>
        public Rect WorldBounds
        {
            get
            {
                return this.Grid.GetWorldSpaceBounds();
            }
        }

        public Rect ExpandedWorldBounds
        {
            get
            {
                return this.Grid.GetExpandedWorldSpaceBounds();
            }
        }

        /// <summary>
        /// Gets the previous mesh bounds of this instance in world-space.
        /// </summary>
        /// <value>The previous mesh bounds</value>
        public Bounds PrevMeshBounds
        {
            get
            {
                return this.prevMeshBounds;
            }
        }
        
        /// <summary>
        /// Gets the mesh bounds of this instance in world-space.
        /// </summary>
        /// <value>The mesh bounds</value>
        public Bounds MeshBounds
        {
            get
            {
                return this.meshBounds;
            }
        }

        /// <summary>
        /// Gets the <see cref="Talrora.DataModel.PlaceableModel"/> of this instance.
        /// </summary>
        /// <value>The placeable model</value>
        public PlaceableModel PlaceableModel
        {
            get
            {
                return this.placeableModel;
            }
        }
        
        /// <summary>
        /// Gets or sets the <see cref="Talrora.GameStates.World.Grid"/> that owns this instance (when not <c>Editing</c>).
        /// </summary>
        /// <value>The parent grid</value>
        public Grid ParentGrid 
        { 
            get
            {
                if (this.Editing)
                {
                    return this.editingParentGrid;
                }
                else
                {
                    return this.parentGrid;
                }
            }
            set
            {
                // While editing, assignments go to the edit copy, which ConfirmEdit later commits.
                if (this.Editing)
                {
                    this.editingParentGrid = value;
                }
                else
                {
                    this.parentGrid = value;
                }
            }
        }

        /// <summary>
        /// Gets the <see cref="Talrora.GameStates.World.Grid"/> of this instance.
        /// </summary>
        /// <value>The grid</value>
        public Grid Grid
        {
            get
            {
                return this.grid;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Talrora.GameStates.World.Placeable"/> is being edited.
        /// </summary>
        /// <value><c>true</c> if editing; otherwise, <c>false</c></value>
        public bool Editing
        {
            get
            {
                return this.editing;
            }

            set
            {
                this.editing = value;
            }
        }
        
        /// <summary>
        /// Gets the previous <see cref="Talrora.GameStates.World.Placeable"/>'s anchor <see cref="Talrora.GameStates.World.Cell"/> index.
        /// </summary>
        /// <value>The previous placeable's anchor cell index</value>
        public int PrevAnchorCellIndex
        {
            get
            {
                return this.prevAnchorCellIndex;
            }
        }
        
        /// <summary>
        /// Gets the previous <see cref="Talrora.GameStates.World.Placeable"/>'s <see cref="Talrora.Utils.PlaceableUtils.Orientation"/>.
        /// </summary>
        /// <value>The previous placeable's orientation</value>
        public PlaceableUtils.Orientation PrevOrientation
        {
            get
            {
                return this.prevOrientation;
            }
        }
                
        /// <summary>
        /// Gets the previous <see cref="Talrora.GameStates.World.Placeable"/>'s parent <see cref="Talrora.GameStates.World.Grid"/>.
        /// </summary>
        /// <value>The previous placeable's parent grid</value>
        public Grid PrevParentGrid
        {
            get
            {
                return this.prevParentGrid;
            }
        }
        
        /// <summary>
        /// Gets the previous width of this <see cref="Talrora.GameStates.World.Placeable"/>'s <see cref="Talrora.GameStates.World.Grid"/> in the number of <see cref="Talrora.GameStates.World.Cell"/>s.
        /// </summary>
        /// <value>The previous grid's width</value>
        public int PrevCellWidth
        {
            get
            {
                // These use the orientation from before the edit, so the old footprint can be
                // cleared even after a rotation.
                if (this.PrevOrientation == PlaceableUtils.Orientation.NORTH ||
                    this.PrevOrientation == PlaceableUtils.Orientation.SOUTH)
                {
                    return this.PlaceableModel.Width;
                }
                else
                {
                    return this.PlaceableModel.Height;
                }
            }
        }
        
        /// <summary>
        /// Gets the previous height of this <see cref="Talrora.GameStates.World.Placeable"/>'s <see cref="Talrora.GameStates.World.Grid"/> in the number of <see cref="Talrora.GameStates.World.Cell"/>s.
        /// </summary>
        /// <value>The previous grid's height</value>
        public int PrevCellHeight
        {
            get
            {
                if (this.PrevOrientation == PlaceableUtils.Orientation.NORTH ||
                    this.PrevOrientation == PlaceableUtils.Orientation.SOUTH)
                {
                    return this.PlaceableModel.Height;
                }
                else
                {
                    return this.PlaceableModel.Width;
                }
            }
        }
        
        /// <summary>
        /// Gets the previous <see cref="Talrora.GameStates.World.Placeable"/>'s <see cref="Talrora.GameStates.World.Cell"/> bounds, including occupied cells.
        /// </summary>
        /// <value>The previous placeable's cell bounds</value>
        public Rect PrevCellBounds
        {
            get
            {
                if (this.PrevParentGrid == null || this.PrevAnchorCellIndex == -1)
                {
                    // just return a null rect
                    return new Rect(-1, -1, this.PrevCellWidth, this.PrevCellHeight);
                }
                
                return new Rect(this.PrevAnchorCellIndex % this.PrevParentGrid.Width, this.PrevAnchorCellIndex / this.PrevParentGrid.Width, this.PrevCellWidth, this.PrevCellHeight);
            }
        }

        /// <summary>
        /// Determines whether this <see cref="Placeable"/> conforms to the conditions set forth by the given <see cref="PlaceableValidityFlags"/>.
        /// </summary>
        public bool IsValid
        {
            get { return this.IsConditionallyValid(PlaceableValidityFlags.Default); }
        }

        public bool IsConditionallyValid(PlaceableValidityFlags flags = default(PlaceableValidityFlags))
        {
            // A placeable with no parent grid is never valid.
            if (this.ParentGrid != null && this.ParentGrid.CanPlaceableBePlaced(this, flags))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets or sets a value indicating whether markers are enabled on this Placeable.
        /// </summary>
        public bool MarkersEnabled
        {
            get
            {
                return this.markersEnabled;
            }
            set
            {
                this.markersEnabled = value;
                // Only markers already fetched through GetMarker are toggled; markers fetched
                // later pick up markersEnabled at lookup.
                foreach (GameObject markerGameObject in this.cachedMarkers.Values.Select(x => x.Transform.gameObject))
                {
                    markerGameObject.SetActive(value);
                }

                // We need to update the initialized animator to be in the initialized state and play any state dependent
                // animations. We need to first update the animator
                // state bool which will make it sit at idle 
                if (value)
                {
                    foreach (var animator in AllAnimators)
                    {
                        animator.Update(0);
                    }

                    // Characters will be eager to perform actions and the placeables need to update second to catch the character's actions correctly.
                    foreach (var animator in this.CharacterAnimators)
                    {
                        if (animator.HasTriggerParameter("Initialized"))
                        {
                            animator.SetTrigger("Initialized");
                            animator.Update(0);

                            // Because we are manually updating this within a frame we will need to reset the trigger back
                            animator.ResetTrigger("Initialized");
                        }
                    }

                    // Need to update the native animator state here too
                    if (this.Animator != null)
                    {
                        // Setting CharacterLoaded, updating with zero time and clearing it again
                        // lets the animator see it for exactly one evaluation, so it does not fire
                        // again on the next frame.
                        this.TriggerCharacterLoadedParameter(true);

                        this.Animator.Update(0);

                        this.TriggerCharacterLoadedParameter(false);
                    }
                }
            }
        }

        /// <summary>
        /// Toggles the <see cref="Placeable"/> between the NORTH orientation and the other one.
        /// </summary>
        public void Rotate()
        {
            int orientationInt = (int)this.Orientation;
            
            // This toggles only between NORTH and SOUTH; any other orientation goes to NORTH.
            if (orientationInt == (int)PlaceableUtils.Orientation.NORTH)
            {
                orientationInt = (int)PlaceableUtils.Orientation.SOUTH;
            }
            else
            {
                orientationInt = (int)PlaceableUtils.Orientation.NORTH;
            }

            this.Orientation = (PlaceableUtils.Orientation)orientationInt;
            this.UpdateOrientation();

            this.grid.Rotate(true);
            
            // Moving to the current position with the anchor kept re-evaluates validity and marker
            // colours for the new footprint.
            this.MoveTo(this.CachedTransform.position, true, true);            
            this.UpdateCellMarkers();
            GlobalEventDispatcher.DispatchEvent("PLACEABLE_ROTATED_EVENT", this);
        }

        /// <summary>
        /// Calls rotate on the grid and placeable
        /// </summary>
        public void RotateClockwise()
        {
            int orientationInt = (int)this.Orientation;
            // update our placeable and grid
            orientationInt++;

            // wrap around if neccessary 
            if (orientationInt > (int)PlaceableUtils.Orientation.WEST)
            {
                orientationInt = (int)PlaceableUtils.Orientation.NORTH;
            }

            this.Orientation = (PlaceableUtils.Orientation)orientationInt;
            this.UpdateOrientation();

            this.grid.Rotate(this.Orientation != PlaceableUtils.Orientation.WEST);

            this.MoveTo(this.CachedTransform.position, true, true);
            this.UpdateCellMarkers();
        }

        /// <summary>
        /// Calls rotate on the grid and placeable
        /// </summary>
        public void RotateCounterClockwise()
        {
            int orientationInt = (int)this.Orientation;

            // update our placeable and grid
            orientationInt--;

            // wrap around if neccessary 
            if (orientationInt < (int)PlaceableUtils.Orientation.NORTH)
            {
                orientationInt = (int)PlaceableUtils.Orientation.WEST;
            }

            this.Orientation = (PlaceableUtils.Orientation)orientationInt;
            this.UpdateOrientation();

            this.grid.Rotate(this.Orientation != PlaceableUtils.Orientation.WEST);

            this.MoveTo(this.CachedTransform.position, true, true);
            this.UpdateCellMarkers();
        }

        /// <summary>
        /// Sets the animator placeable state.
        /// </summary>
        /// <param name="stateName">State name.</param>
        public void SetAnimatorPlaceableState(string stateName)
        {
			this.SetAnimatorParameters(Placeable.ANIMATOR_STATE_PARAMETER_PREFIX, stateName);
        }
		
		public void SetAnimatorPlaceableAction(string actionName)
        {
			this.SetAnimatorParameters(Placeable.ANIMATOR_ACTION_PARAMETER_PREFIX, actionName);
		}

        /// <summary>
        /// Sets the animator view state.
        /// </summary>
        /// <param name="viewStateName">View state name.</param>
        public void SetAnimatorViewState(string viewStateName, bool value = true)
        {
            this.SetSingleAnimatorParameter(viewStateName, value, CHARACTER_ANIMATOR_PARAMETER_PREFIX);
        }

        /// <summary>
        /// Plays an animation on the animator
        /// </summary>
        /// <param name="animationName">Name of animation to play</param>
        /// <param name="playImmediate">Whether we play immediately, clearing out the queue or wait for current animations to finish first</param>
        /// <param name="forceStopLoopingAnimation">Whether we force stop any looping animations before we start (needed for any 1 frame pose animation or else it will never play</param>
        /// <param name="animationEndCallback">OPTIONAL - callback to trigger when animation ends</param>
        public void PlayAnimation(string animationName, bool playImmediate = true, bool forceStopLoopingAnimation = false, System.Action<string> animationEndCallback = null)
        {
            if (this.Animator == null)
            {
                return;
            }

            AnimationUtils.AnimationInfo animationInfo = new AnimationUtils.AnimationInfo(animationName, animationEndCallback);
            if (playImmediate)
            {
                queuedAnimations.Clear();
                currentAnimation = animationInfo;
                // Playing immediately drops everything queued; the new animation becomes current
                // without calling the callback of the one it replaces.
                PlayAnimationInternal(animationName);
                return;
            }

            // A queued call plays at once only when nothing is playing or waiting; otherwise it
            // waits for OnAnimationComplete.
            if (queuedAnimations.Count == 0 && currentAnimation == null)
            {
                currentAnimation = animationInfo;
                PlayAnimationInternal(animationName);
            }
            else
            {
                queuedAnimations.Enqueue(animationInfo);
            }
        }

        /// <summary>
        /// Triggered from animator event from our animation queue AnimationClip that play all queed animations after the first one is complete
        /// </summary>
        /// <param name="animationName">Name of current animation from animator event</param>
        public void OnAnimationComplete(string animationName)
        {
            if (this.Animator == null)
            {
                return;
            }

            // fire callback for completed animation
            if (currentAnimation != null)
            {
                // The finished animation's callback runs before the next queued one starts, so a
                // callback can still queue more.
                if (currentAnimation.AnimationEndCallback != null)
                {
                    currentAnimation.AnimationEndCallback(currentAnimation.AnimationName);
                }
                // we just finished the current animation
                currentAnimation = null;
            }

            // look to play next animation if not empty
            AnimationUtils.AnimationInfo newAnimationInfo = null;
            if (queuedAnimations.Count > 0)
            {
                newAnimationInfo = queuedAnimations.Dequeue();

                PlayAnimationInternal(newAnimationInfo.AnimationName);

                this.currentAnimation = newAnimationInfo;
            }
        }

        /// <summary>
        /// Plays the animation internal
        /// </summary>
        /// <param name="animationName">Name of animation to play.</param>
        private void PlayAnimationInternal(string animationName)
        {
            if (this.Animator == null)
            {
                return;
            }

            // convert string to int hash once
            int hashInt = Animator.StringToHash(animationName);
                
            // loop through all layers and check for the animation state in that layer
            for (int i = 0; i < this.Animator.layerCount; ++i)
            {
                // check if that animator has state on the current layer
                if (this.Animator.HasState(i, hashInt))
                {
                    // play this animation plz
                    this.Animator.Play(animationName, i, 0f);
                }
            }
        }

        /// <summary>
        /// Trigger called when state has exited
        /// </summary>
        /// <param name="stateName">Name of state that just exited.</param>
        public void OnAnimatorStateExit(string stateName)
        {
        }

        /// <summary>
        /// Runs a trigger on the animator telling it that the character is now loaded
        /// </summary>
        public void TriggerCharacterLoadedParameter(bool set)
        {
            this.SetSingleAnimatorParameter(CHARACTER_LOADED_ANIMATOR_TRIGGER, set, string.Empty);
        }

        /// <summary>
        /// Determines whether all children characters are in the named state
        /// </summary>
        /// <param name="animationName">animation name to check on all child characters</param>
        private bool AreCharactersPlayingAnimation(string animationName)
        {
            foreach (Animator animator in this.CharacterAnimators)
            {
                // Only layer 0 is checked. With no character animators this returns true.
                AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);

                // if just one animator is not playing the animation, we are not playing it
                if (!stateInfo.IsName(animationName))
                {
                    return false;
                }
            }

            // reached the end, all animations in this placeable are playing animationName
            return true;
        }

        /// <summary>
        /// Checks the state of the animation with the current animator, not any of the children's to see if the target animaiton state in question has motion.
        /// </summary>
        /// <returns><c>true</c>, if state has motion was animationStateHased, <c>false</c> otherwise.</returns>
        /// <param name="animatorToCheck">Animator to check for the animation state name.</param>
        /// <param name="stateName">State name.</param>
        private bool AnimationStateHasMotion(Animator animatorToCheck, string stateName)
        {
            // Iterate over all the animation clips the controller on the native animator is using
            foreach (AnimationClip animationClip in animatorToCheck.runtimeAnimatorController.animationClips)
            {
                // Replace any names with "_loop" extension then do a comparison to the state name
                string clipName = animationClip.name.Replace("_loop", string.Empty);

                // If the state name matches the clip name we need to check the length to see if the animation clip it represents
                // has any motion.
                if (stateName == clipName && animationClip.length > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves the placeable to the given world-space position.
        /// </summary>
        /// <param name="position">World-space position</param>
        /// <param name="snapMesh">Indicates whether the mesh should snap using a tween, e.g. for dragging</param>
        public void MoveTo(Vector3 position, bool snapMesh = false, bool preserveAnchorCellIndex = false)
        {
            // Outside edit mode this method does nothing, so every Rotate variant only repositions
            // while Editing.
            if (this.Editing)
            {
                // move the transform
                this.CachedTransform.position = position;
                Vector3 snappedPosition = position;

                bool validPosition = false;

                // determine if ANY cell is in an unlocked region                                        
                bool[] cellShouldBeColored = new bool[this.Grid.Cells.Count];
                for (int i = 0; i < cellShouldBeColored.Length; i++)
                {
                    cellShouldBeColored[i] = true;
                }

                // Now take the world bounds and determine if we have any available grid to put it in (another sector may be equally close as this sector and we need to check others)
                Rect worldBounds = this.WorldBounds;

                Cell topLeftCell = (Cell)this.Grid.GetTopLeftCell();
                List<Grid> sortedGrids = Talrora.Managers.WorldManager.CurrentWorld.GetAllGridsSortedClosestToPosition(this.CachedTransform.position);
                for (int iterations = 0; iterations < sortedGrids.Count; iterations++)
                {
                    Grid grid = sortedGrids[iterations];
                    var gridBounds = grid.GetWorldSpaceBounds();
                    bool contains = gridBounds.ContainsInclusive(worldBounds, true);

                    // add the placeable to the grid model
                    if (contains)
                    {
                        // The anchor is recomputed from the top-left cell on a plain move, when no
                        // anchor is set yet, or when the placeable has crossed to another grid; a
                        // rotation passes preserveAnchorCellIndex so the anchor stays put on the
                        // same grid.
                        if (!preserveAnchorCellIndex || preserveAnchorCellIndex && this.AnchorCellIndex == -1 || preserveAnchorCellIndex && this.ParentGrid != grid)
                        {
                            Cell anchorCell = (Cell)grid.GetCellAtWorldPosition(topLeftCell.Position);
                            this.AnchorCellIndex = anchorCell.Index;
                        }

                        this.ParentGrid = grid;
                        this.CachedTransform.position = grid.GetSnappedPlaceablePosition(this);

                        if (grid.CanPlaceableBePlacedInRegion(this) && !grid.IsWorldSpaceBoundsOccupied(worldBounds, this) && grid.IsPlaceableTypeCompatible(this))
                        {
                            validPosition = true;
                            break;
                        }
                    }
                    else
                    {
                        // A grid that does not contain the footprint clears the anchor and parent,
                        // so if no grid contains it the placeable ends with no parent grid and an
                        // anchor of -1.
                        this.AnchorCellIndex = -1;
                        this.ParentGrid = null;
                    }

                    for (int i = 0; i < this.Grid.Cells.Count; i++)
                    {
                        if (!cellShouldBeColored[i])
                        {
                            continue;
                        }

                        Cell cell = this.Grid.GetCellAtIndex(this.Grid.Cells[i].Index);
                        Rect bounds = cell.GetWorldBounds();

                        Cell gridCell = (Cell)grid.GetCellAtWorldPosition(cell.Position);
                        if (gridBounds.ContainsInclusive(bounds, true) && RegionManager.IsCellInUnlockedRegion(gridCell) && grid.IsPlaceableTypeCompatibleWithCellType(this.PlaceableModel.PlaceableTypeId, gridCell.CellTypeId) && !grid.IsWorldSpaceBoundsOccupied(bounds, this))
                        {
                            // determine this cell is in an unlocked region
                            cellShouldBeColored[i] = false;
                        }
                    }

                    // The search stops at the first grid that fully contains the footprint, even
                    // if that grid rejects it, so a farther grid is only tried when a nearer one
                    // does not contain the footprint at all.
                    if (contains && !validPosition)
                    {
                        break;
                    }
                }

                // update our cell markers to be green if we can place here (or red if we can't)
                for (int i = 0; i < this.cellMarkers.Count; ++i)
                {
                    MeshRenderer meshRenderer = this.cellMarkers[i].GetComponent<MeshRenderer>();
                    for (int j = 0; j < meshRenderer.materials.Length; ++j)
                    {
                        // Red needs both an invalid overall position and a cell no grid could
                        // host, so once any valid spot is found every marker turns green; the
                        // marker at index i is assumed to match Grid.Cells[i], the same order
                        // UpdateCellMarkers uses.
                        meshRenderer.materials[j].color = !validPosition && cellShouldBeColored[i] ? Color.red : Color.green;
                    }
                }

                // Snap the parentGrid's position
                if (snapMesh)
                {
                    snappedPosition = this.CachedTransform.position;
                    // The mesh container tweens to the snapped x/z over MESH_SNAP_TWEEN_TIME
                    // seconds and keeps its own height; CancelEdit cancels this tween before
                    // restoring the view.
                    LeanTween.move(this.meshesContainer.gameObject, new Vector3(snappedPosition.x, this.meshesContainer.transform.position.y, snappedPosition.z), MESH_SNAP_TWEEN_TIME).setEase(LeanTweenType.easeOutCirc);
                }
                else
                {
                    // Without snapping, the meshes follow the raw pointer position while the
                    // transform itself snaps to the grid; only the mesh's y is kept.
                    this.meshesContainer.transform.position = new Vector3(snappedPosition.x, this.meshesContainer.transform.position.y, snappedPosition.z);
                }
            }
        }
        
        /// <summary>
        /// Updates the positions of this instance's cell markers.
        /// </summary>
        public void UpdateCellMarkers()
        {
            for (int i = 0; i < this.Grid.Cells.Count; i++)
            {
                Cell cell = this.Grid.GetCellAtIndex(this.Grid.Cells[i].Index);

                GameObject cellMarker = null;

                // Markers are created lazily and reused on later calls; extra markers beyond the
                // cell count are kept.
                if (i >= this.cellMarkers.Count)
                {
                    cellMarker = AssetManager.Instance.Instantiate<GameObject>("CellMarker");
                    this.cellMarkers.Add(cellMarker);

                    cellMarker.transform.SetParent(this.Grid.transform);

                    // set the layer of the marker to the same as this placeable for proper layer-based culling
                    cellMarker.layer = this.gameObject.layer;

                    // color it (initially green)        
                    cellMarker.GetComponent<MeshRenderer>().material.color = Color.green;
                }
                else
                {
                    cellMarker = this.cellMarkers[i];
                }

                Vector3 position = cell.Position;
                // The offset lifts the marker 0.1 above the cell so it draws over the ground.
                cellMarker.transform.position = new Vector3(position.x, position.y + this.cellMarkerHeightOffset, position.z);
            }
        }

        /// <summary>
        /// Clears the cell markers.
        /// </summary>
        public void ClearCellMarkers()
        {
            for (int i = 0; i < this.cellMarkers.Count; ++i)
            {
                // Destroy is deferred to the end of the frame, so the objects still exist until
                // then.
                Object.Destroy(this.cellMarkers[i]);
            }
            this.cellMarkers.Clear();

            if (this.cellMarkerContainer != null)
            {
                Object.Destroy(this.cellMarkerContainer);
                this.cellMarkerContainer = null;
            }
        }

        /// <summary>
        /// Called to start editing the <see cref="Talrora.GameStates.World.Placeable"/>'s location via the <see cref="Talrora.GameStates.World.WorldEditorGui"/> automatically when a new Placeable is created. This will put the instance into "edit mode" mode.
        /// 
        /// Here, we clear out any previous edit state and cache the "edit mode" properties.
        /// </summary>
        public void BeginEditing()
        {
            ShadowUtils.Show(this.transform, true);
            ShadowUtils.SetStatic(this.transform, false);

            int movingLayer = LayerMask.NameToLayer("MovingPlaceable");
            // The original layers are recorded so ReturnLayerState can restore them. This must be
            // paired with ReturnLayerState, because a second pass would record the moving layer as
            // the original.
            this.ChangeLayerRecursive(this.gameObject, movingLayer);

            // Need to update the static shadows
            SwiftShadow[] swiftShadows = this.gameObject.GetComponentsInChildren<SwiftShadow>();

            foreach (SwiftShadow swiftShadow in swiftShadows)
            {
                swiftShadow.gameObject.layer = movingLayer;
            }

            if (swiftShadows.Length > 0)
            {
                ShadowManager.Instance.UpdateStaticShadows();
            }

            // The committed values are copied into the edit and prev fields before Editing is
            // switched on, since once it is on the properties return the edit copies.
            this.ResetEditState();

            // put us into edit mode
            this.editing = true;
            
            // update our cell markers and display
            this.UpdateCellMarkers();
        }

        /// <summary>
        /// Creates a 'replacement' Placeable by building a new one from the provided placeableDef and placing it on the current Placeable's parent grid.
        /// </summary>
        /// <param name="placeableDef">The def used to build the new placeable.</param>
        /// <returns>The newly created placeable object</returns>
        public Placeable CreateReplacementPlaceable(PlaceableDef placeableDef, string buildingId = null, BaseBuildingModel previousModel = null)
        {
            if(placeableDef == null)
                return null;

            Placeable newPlaceable;
            PlaceableModel newPlaceableModel;
            PlaceableManager.CreatePlaceable(placeableDef, out newPlaceable, out newPlaceableModel);

            if(newPlaceable == null)
                return null;

            // The replacement takes the current anchor and orientation, which are the edit values
            // if this placeable is being edited.
            newPlaceableModel.CreateStateData(this.AnchorCellIndex, this.Orientation);

            // Init gets a null grid so the new placeable does not register itself; its parent grid
            // is set right after and it is added to the grid below.
            newPlaceable.Init(newPlaceableModel, null);
            newPlaceable.ParentGrid = this.parentGrid;

            // This needs a parent grid on the current placeable.
            this.ParentGrid.SnapPlaceableToAnchorCellPosition(newPlaceable);

            if(!string.IsNullOrEmpty(buildingId))
            {
                BuildingDef buildingDef = BuildingManager.GetBuildingDef(buildingId);

                if(buildingDef != null)
                {
                    newPlaceable.CreateBuilding(false, (int)buildingDef.Tier, previousModel);
                }
            }

            WorldManager.CurrentWorldModel.TryAddPlaceableModel(newPlaceableModel);

            newPlaceableModel.ParentGridModel = this.placeableModel.ParentGridModel;

            if(newPlaceable.Building != null)
            {
                newPlaceable.PlaceableModel.BuildingId = newPlaceable.Building.Model.BuildingDefId;
            }

            this.ParentGrid.AddPlaceable(newPlaceable);
            this.ParentGrid.UpdateGridGraph(newPlaceable);

            PlaceableManager.AddPlaceable(newPlaceable);

            return newPlaceable;
        }

        /// <summary>
        /// Update this Placeable's Parent Grid, adding this Placeable to it if need be and updating its Grid Graph.
        /// </summary>
        public void UpdateParentGridGraph()
        {
            // This needs a parent grid; a null parent throws here.
            this.ParentGrid.AddPlaceable(this);
            this.ParentGrid.UpdateGridGraph(this);
        }

        /// <summary>
        /// Confirms the current edit and exits "edit mode," preserving the instance's properties and location as model properties, updating the grid's graph and more.
        /// </summary>
        /// <returns>True if this Placeable can be placed properly in the game (including multi-grid elements).</returns>
        /// <param name="data">Optional placeable edit data</param>
        public bool ConfirmEdit(PropertyContainer data = null)
        {
            PlaceableValidityFlags validityFlags = PlaceableValidityFlags.Default;

            if (data != null)
            {
                // When data is passed but has no "validityFlags" entry the flags become 0, not
                // Default; a stored value must be a boxed int for the cast to succeed.
                validityFlags = (PlaceableValidityFlags)(data.ContainsKey("validityFlags") ? (int)data["validityFlags"] : 0);
            }

            if (this.IsConditionallyValid(validityFlags))
            {
                if (this.PrevParentGrid == null)
                {
                    Talrora.Managers.PlaceableManager.AddPlaceable(this);
                }

                this.PlaceableModel.CreateStateData(this.editingAnchorCellIndex, this.editingOrientation);

                // The building is created only the first time the model is registered with the
                // target grid's model, so moving a placed placeable keeps its existing building.
                if (!this.editingParentGrid.GridModel.IsPlaceableRegistered(this.placeableModel))
                {
                    // Add the building to the world manager so we can save it out. The building is very important to keep track of!!!
                    Talrora.Managers.WorldManager.CurrentWorldModel.TryAddPlaceableModel(this.PlaceableModel);

                    int tier = 1;

                    if (data != null && data.ContainsKey("buildingTierToCreate"))
                    {
                        tier = (int)data["buildingTierToCreate"];
                    }
                    
                    this.CreateBuilding(true, tier);
                    this.editingParentGrid.GridModel.RegisterPlaceable(this.placeableModel);
                }

                // store building id in placeable model so when we save out state we can use that to build the building back up
                // the placeable model should also have the state for that building which will be handled in the world manager's code
                if (null != this.building)
                {
                    this.placeableModel.BuildingId = this.building.Model.BuildingDefId;
                }
                this.PlaceableModel.ParentGridModel = this.editingParentGrid.GridModel;
                // The committed parent grid is taken from the edit copy before the remove/add
                // below. Prev* fields are not reset here, so PrevParentGrid still holds the
                // pre-edit grid when the graph is updated.
                this.parentGrid = this.editingParentGrid;

                if (this.PrevParentGrid != null)
                {
                    this.PrevParentGrid.RemovePlaceable(this);
                }

                if (this.ParentGrid != null)
                {
                    this.ParentGrid.AddPlaceable(this);
                }

                this.CalculateMeshBounds();
                
                // make sure grid graph mappings are correct
                if (this.PrevParentGrid == this.ParentGrid)
                {
                    if (this.ParentGrid != null)
                    {
                        this.ParentGrid.UpdateGridGraph(this);
                    }
                }
                else
                {
                    if (this.PrevParentGrid != null)
                    {
                        this.PrevParentGrid.UpdateGridGraph(this, true);
                    }

                    if (this.ParentGrid != null)
                    {
                        this.ParentGrid.UpdateGridGraph(this, true);
                    }
                }

                // Editing is cleared only after the grids are updated; by then ParentGrid returns
                // the same grid either way.
                this.editing = false;

                this.ResetEditView();

                GlobalEventDispatcher.DispatchEvent("PLACEABLE_POSITION_CHANGED", this);
                return true;
            }

            // On failure edit mode stays active and nothing is committed.
            return false;
        }
        
        /// <summary>
        /// Cancels the current edit and exits "edit mode," reverting the instance's properties and location to the last committed location (via <code>ConfirmEdit</code> method).
        /// </summary>
        public void CancelEdit()
        {
            // Editing must be false before ResetEditState so that the edit and prev fields are
            // reloaded from the committed model and parent grid, which undoes the edit.
            this.editing = false;

            // With neither a previous nor a current parent grid the placeable was never placed, so
            // cancelling destroys it.
            if (this.PrevParentGrid == null && this.ParentGrid == null)
            {
                Talrora.Managers.PlaceableManager.DestroyPlaceable(this.placeableModel.Id);
            }
            else
            {
                // cancel any in-flight-move tweens
                LeanTween.cancel(this.meshesContainer.gameObject);

                this.ResetEditState();

                this.ResetEditView();
                this.UpdateOrientation();

                this.ParentGrid.SnapPlaceableToAnchorCellPosition(this);
            }
        }
        
        /// <summary>
        /// Resets the structures associated with the Placeable's edit state.
        /// </summary>
        private void ResetEditState()
        {
            // Reads go through the properties, so while not Editing these copy the committed model
            // values; calling this in edit mode would copy the edit values instead.
            this.prevAnchorCellIndex = this.editingAnchorCellIndex = this.AnchorCellIndex;
            this.prevOrientation = this.editingOrientation = this.Orientation;
            this.prevParentGrid = this.editingParentGrid = this.ParentGrid;
        }

        /// <summary>
        /// Resets the graphical pieces of the placeable associated with the edit state.
        /// </summary>
        private void ResetEditView()
        {
            this.ReturnLayerState();

            // With a building, the Deploy action drives the mesh back into place instead of
            // resetting its position directly.
            if (this.building != null)
            {
                this.SetAnimatorPlaceableAction(PLACEABLE_ACTION_DEPLOY);
            }
            else
            {
                this.meshesContainer.localPosition = this.origMeshLocalPosition;
            }

            this.ClearCellMarkers();
        }

        /// <summary>
        /// Changes the layer recursively.
        /// </summary>
        /// <param name="gameObject">Game object.</param>
        /// <param name="layer">Layer.</param>
        private void ChangeLayerRecursive(GameObject gameObject, int layer)
        {
            // apply exceptions if not in ignored lists
            if (!LayerState.IgnoreLayers.Contains(gameObject.layer))
            {
                LayerState layerState = new LayerState(gameObject);
                this.layerStates.Add(layerState);
                layerState.Layer = layer;
            }

            foreach (Transform child in gameObject.transform)
            {
                // Iterating a Transform visits inactive children too, so the whole hierarchy is
                // switched.
                this.ChangeLayerRecursive(child.gameObject, layer);
            }
        }

        /// <summary>
        /// Returns the game objects to their original layer states.
        /// </summary>
        private void ReturnLayerState()
        {
            foreach (LayerState layerState in this.layerStates)
            {
                layerState.ReturnToState();
            }
            
            this.layerStates.Clear();

            // Need to trigger shadows and then update the static shadows
            int placeableLayer = LayerMask.NameToLayer("Placeable");
            SwiftShadow[] swiftShadows = this.gameObject.GetComponentsInChildren<SwiftShadow>();

            foreach (SwiftShadow swiftShadow in swiftShadows)
            {
                // Each shadow is unregistered before its layer changes and registered again
                // afterwards. Shadow objects always end on the "Placeable" layer, whatever layer
                // they had before.
                swiftShadow.UnregisterShadow();
                swiftShadow.gameObject.layer = placeableLayer;
                swiftShadow.RegisterShadow();
            }

            if (swiftShadows.Length > 0)
            {
                ShadowManager.Instance.UpdateStaticShadows();
            }
        }

        /// <summary>
        /// Gets the renderers.
        /// </summary>
        private void GetRenderers()
        {
            Renderer[] renderers = this.transform.GetComponentsInChildren<Renderer>(true);

            for (int i = 0; i < renderers.Length; ++i)
            {
                // Inactive renderers are included. Entries are appended, so a second call adds
                // them again.
                this.placeableRenderers.Add(renderers[i]);
            }
        }

        /// <summary>
        /// Recalculates this instance's mesh bounds.
        /// </summary>
        private void CalculateMeshBounds()
        {
            // The old bounds are kept so callers can compare the previous footprint with the new
            // one; with no mesh renderers the bounds stay at their default.
            this.prevMeshBounds = this.meshBounds;
            this.meshBounds = new Bounds();
            for (int i = 0; i < this.meshRenderers.Count; ++i)
            {
                this.meshBounds.Encapsulate(this.meshRenderers[i].bounds);
            }
        }

        private void SetAnimatorParameters(string paramType, string paramName)
        {
            if (this.Animator != null)
            {
                // There are issues with iOS and multi-method lambda functions
                // So build our named parameters here
                string matchingParameterName = paramName != null ? paramType + paramName : null;

                // Every parameter that starts with the prefix is written, and only the one equal
                // to prefix + name gets true, so one action or state is exclusive within its
                // group; for example "Action_" with "Jiggle" sets Action_Jiggle and clears
                // Action_Reveal. A null name clears the whole group.
                bool setAnyTrigger = this.Animator.SetTriggerParameters(
                    p => p.name.StartsWith(paramType),
                    p => p.name == matchingParameterName);

                bool setAnyBool = this.Animator.SetBoolParameters(
                    p => p.name.StartsWith(paramType),
                    p => p.name == matchingParameterName);

                if (!setAnyTrigger && !setAnyBool && paramName != null)
                {
                    logger.Info("No parameter with name {0} found on animator for building {1}", matchingParameterName, this.placeableModel == null ? "null" : this.placeableModel.Id);
                }
            }

            // Do the same for our character's animators
            // Once again our placeables can have many characters each with their own animators that need to read state values that we control
            string characterPrefix = Placeable.CHARACTER_ANIMATOR_PARAMETER_PREFIX + paramType;

            // There are issues with iOS and multi-method lambda functions
            // So build our named parameters here
            string characterMatchingParameterName = paramName != null ? characterPrefix + paramName : null;

            foreach (Animator animator in this.CharacterAnimators)
            {
                animator.SetTriggerParameters(
                    p => p.name.StartsWith(characterPrefix),
                    p => p.name == characterMatchingParameterName);

                animator.SetBoolParameters(
                    p => p.name.StartsWith(characterPrefix),
                    p => p.name == characterMatchingParameterName);
            }
        }

        /// <summary>
        /// Sets the single animator parameter.
        /// </summary>
        /// <param name="paramName">Trigger name</param>
        /// <param name="characterPrefix">Character trigger prefix</param>
        private void SetSingleAnimatorParameter(string paramName, bool value, string characterPrefix = Placeable.CHARACTER_ANIMATOR_PARAMETER_PREFIX)
        {
            if (paramName == null)
            {
                logger.Error("Tried to set null parameter name on placeable {0}", this.placeableModel == null ? "null" : this.placeableModel.Id);
                return;
            }

            if (this.Animator != null)
            {                
                bool setAnyTrigger = this.Animator.SetTriggerParameters(p => p.name == paramName, p => value);
                bool setAnyBool = this.Animator.SetBoolParameters(p => p.name == paramName, p => value);

                // A missing parameter is only logged when setting true, so clearing a parameter
                // that an animator lacks stays silent.
                if (!setAnyTrigger && !setAnyBool && value)
                {
                    logger.Info("No parameter with name {0} found on animator for building {1}", paramName, this.placeableModel == null ? "null" : this.placeableModel.Id);
                }
            }

            // TriggerCharacterLoadedParameter passes an empty prefix, so characters see
            // "CharacterLoaded" unprefixed, while view states reach them as "Placeable_" plus the
            // name.
            string childParameterName = (characterPrefix ?? string.Empty) + paramName;

            foreach (Animator animator in this.CharacterAnimators)
            {
                animator.SetTriggerParameters(p => p.name == childParameterName, p => value);
                animator.SetBoolParameters(p => p.name == childParameterName, p => value);
            }
        }
        
        /// <summary>
        /// Determines whether this instance has neither a previous nor a current parent grid.
        /// </summary>
        /// <returns><c>true</c> if this instance has no previous and no current parent grid, otherwise false</returns>
        public bool IsNewlyCreated()
        {
            // True only when the placeable has neither a previous nor a current parent grid;
            // CancelEdit destroys it in that case.
            return this.PrevParentGrid == null && this.ParentGrid == null;
        }

        #region IMarkerLookup Implementation
        private class LayerState
        {
            public static List<int> IgnoreLayers = new List<int>()
            {
                LayerMask.NameToLayer("ShadowReceiver"),
            };

            public GameObject GameObject;
            private int layer;
            
            /// <summary>
            /// Initializes a new instance of the <see cref="Talrora.GameStates.World.Placeable+LayerState"/> class.
            /// </summary>
            /// <param name="gameObject">Game object</param>
            public LayerState(GameObject gameObject)
            {
                this.GameObject = gameObject;
                this.layer = gameObject.layer;
            }
            
            /// <summary>
            /// Gets the layer.
            /// </summary>
            public int Layer
            {
                get
                {
                    return this.layer;
                }
                // Only the GameObject changes; the stored layer keeps the original value that
                // ReturnToState writes back.
                set
                {
                    if (this.GameObject == null)
                    {
                        return;                        
                    }

                    if (value == this.GameObject.layer)
                    {
                        // already that layer, bail out
                        return;
                    }
                    
                    this.GameObject.layer = value;                    
                }
            }
            
            /// <summary>
            /// Returns the <see cref="GameObject"/> to the <see cref="LayerState"/>.
            /// </summary>
            public void ReturnToState()
            {
                if (this.GameObject == null)
                {
					return;                        
                }
                
                // An object that has since moved onto an ignored layer is left where it is.
                if (!LayerState.IgnoreLayers.Contains(this.GameObject.layer))
                {
                    this.GameObject.layer = this.Layer;
                }
            }
        }

        /// <summary>
        /// IMarkerLookup implementation methods
        /// </summary>
        public IMarker GetMarker(string id)
        {
            IMarker marker;
            // Misses are looked up once and cached; a null result is not cached, so it is looked
            // up again on the next call.
            if (!this.cachedMarkers.TryGetValue(id, out marker))
            {
                if (id == ORIGIN_MARKER_ID)
                {
                    // The origin holder is created once, under "Mesh" if present and otherwise
                    // under the meshes container.
                    if (this.markerParent == null)
                    {
                        Transform origin = this.meshesContainer.FindChild("Mesh");
                        if (origin == null)
                        {
                            origin = this.meshesContainer;
                        }
                        this.markerParent = new GameObject("markers").transform;
                        this.markerParent.SetParent(origin, false);
                    }

                    marker = new RuntimeMarker() { Id = ORIGIN_MARKER_ID, Transform = this.markerParent };
                }
                else
                {
                    marker = this.grid.GetMarker(id);
                }

                if (marker != null)
                {
                    // A new marker takes the current markersEnabled state when it enters the
                    // cache.
                    marker.Transform.gameObject.SetActive(this.markersEnabled);
                    this.cachedMarkers[id] = marker;
                }
            }

            return marker;
        }
        #endregion

        /// <summary>
        /// Find cutscene of a specified name on this placeable.
        /// </summary>
        /// <param name="cutsceneName">The name of the cutscene to search for.</param>
        /// <returns>The cutscene found, or null if none with the specified name was found.</returns>
        public CinemaDirector.Cutscene FindCutscene(string cutsceneName)
        {
            // Only active cutscenes are searched, and the first one whose name matches is
            // returned.
            CinemaDirector.Cutscene[] cutscenes = this.gameObject.GetComponentsInChildren<CinemaDirector.Cutscene>();
            foreach (CinemaDirector.Cutscene cutscene in cutscenes)
            {
                if (cutscene.name == cutsceneName)
                {
                    return cutscene;
                }
            }

            return null;
        }
        #region Debug

        /// <summary>
        /// Gets our cached transform.
        /// </summary>
        /// <value>The transform</value>
        public Transform CachedTransform
        {
            get
            {
                return this.cachedTransform;
            }
        }

        /// <summary>
        /// The building on this instance, if present.
        /// </summary>
        public BaseBuilding Building
        {
            get { return this.building; }
        }

        public Animator Animator
        {
            get
            {
                // Unity's null check also treats a destroyed animator as missing, so the lookup
                // runs again then; "Meshes/Mesh" is preferred over "Meshes/MeshContainer".
                if (this.animator == null)
                {
                    // first try the native mesh animator
                    this.animator = this.transform.FindChildComponent<Animator>("Meshes/Mesh") ?? this.transform.FindChildComponent<Animator>("Meshes/MeshContainer");
                }

                return this.animator;
            }
        }

        public IEnumerable<Animator> CharacterAnimators
        {
            get
            {
				// Each enumeration searches the hierarchy again, including inactive characters, so
				// the result always reflects the current children.
				foreach (CharacterVisual character in this.transform.GetComponentsInChildren<CharacterVisual>(true))
				{
					// first try to get the animator directly on the CharacterVisual
					Animator animator = character.GetComponent<Animator>();

					// if we can't find the animator on the character fall back to checking inside its children
					if (animator == null)
					{
						animator = character.GetComponentInChildren<Animator>();
					}
					if (animator != null)
					{
						yield return animator;
					}
				}
            }
        }

        public IEnumerable<Animator> AllAnimators
        {
            get
            {
                if (this.Animator != null)
                {
                    // The placeable's own animator comes first, then the character animators.
                    yield return this.Animator;
                }

                foreach (Animator child in this.CharacterAnimators)
                {
                    yield return child;
                }
            }
        }

        private Transform cachedTransform = null;
        private Grid parentGrid = null;
        private Grid grid = null;
        private PlaceableModel placeableModel = null;

        private Animator animator = null;

        // NOTE we need to have a reference to a BaseBuilding object as well as an associated BaseBuildingModel here because
        // the placeable and its building are tightly coupled and when a building is removed, we need to call dispose on it
        private string buildingId = null;
        private BaseBuilding building = null;

        private bool editing = false;
        private int prevAnchorCellIndex = -1;
        private PlaceableUtils.Orientation prevOrientation = PlaceableUtils.Orientation.NORTH;
        private Grid prevParentGrid = null;

        // NOTE basically we're just using the previously-mentioned variables above to do and undo-type of thing without
        // affecting the existing state objects. So when we enter a sort of "edit" state, these are the things
        // we need to revert to when going back or we can edit. On the level editor, this is predominantly done
        // on object mouse down on the Placeable object while dragging it around.
        private int editingAnchorCellIndex = -1;
        private PlaceableUtils.Orientation editingOrientation = PlaceableUtils.Orientation.NORTH;
        private Grid editingParentGrid = null;

        // Meshes container associated with this GameObject, but right now we animate the child wrapped GameObject 
        // named "Meshes" using a tween (check the code, it gets our child with name "Meshes" as a target for the tween)
        // Alternatively, we could animate a parentless GameObject, but then we'd have to do extra work to keep it spatially
        // anchored to this one.
        private Transform meshesContainer = null;
        private Vector3 origMeshLocalPosition = new Vector3();

        // our cell marker display container object
        private GameObject cellMarkerContainer = null;

        // Transform of the placeable mesh to store markers under.
        private Transform markerParent = null;

        // list of Renderers used to dynamically color placeables while placing
        private List<Renderer> placeableRenderers = new List<Renderer>();
        private List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
        private List<GameObject> cellMarkers = new List<GameObject>();
        private float cellMarkerHeightOffset = 0.1f;
        private bool markersEnabled = true;

        // used to save-restore the Layer of this instance and all its children. 
        // NOTE we use this to ignore rendering it with a special Camera when it is "Editing" so that
        // a ghost version of it doesn't appear over itself
        private List<LayerState> layerStates = new List<LayerState>();

        private AnimatorStateEventHandler[] animatorStateEventHandlers = null;
        private Bounds meshBounds = new Bounds();
        private Bounds prevMeshBounds = new Bounds();

        private const string CHARACTER_LOADED_ANIMATOR_TRIGGER = "CharacterLoaded";

        private Queue<AnimationUtils.AnimationInfo> queuedAnimations = new Queue<AnimationUtils.AnimationInfo>();
        private AnimationUtils.AnimationInfo currentAnimation = null;
        private AnimatorProxy animatorProxy = null;

        private ParticleSystemProxyController psProxyController = null;
        private ParticleSystem[] embeddedParticleSystems = null;
        private ParticleSystemProxy[] particleSystemProxies = null;

        private readonly Dictionary<string, IMarker> cachedMarkers = new Dictionary<string, IMarker>();

        // public members
        public const string BUILDING_STATE_KEY = "building";

        /// <summary>
        /// Default display icon from GridElement
        /// </summary>
        public const string DEFAULT_ICON_NAME = "default_icon.png";

        /// <summary>
        /// Minimum placeable dimension
        /// </summary>
        public const int CURRENT_PLACEABLE_MIN_DIMENSION = 3;

        /// <summary>
        /// Maximum placeable dimension
        /// </summary>
        public const int CURRENT_PLACEABLE_MAX_DIMENSION = 5;

        /// <summary>
        /// Logger.
        /// </summary>
        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<Placeable>();

        // Transition to the new snap position for the mesh when it's a new position.
        public const float MESH_SNAP_TWEEN_TIME = 0.25f;

        /// <summary>
        /// Common names for syncing animations with the placeable actions from xml
        /// </summary>
        public const string PLACEABLE_ACTION_PICK_UP = "PickUp";
        public const string PLACEABLE_ACTION_UP = "Up";
        public const string PLACEABLE_ACTION_DEPLOY = "Deploy";
        public const string PLACEABLE_ACTION_COLLECTIBLE = "Collectible";
        public const string PLACEABLE_ACTION_CELEBRATE = "Celebrate";
        public const string PLACEABLE_ACTION_DESTROY = "Destroy";
        public const string PLACEABLE_ACTION_JIGGLE = "Jiggle";
        public const string PLACEABLE_ACTION_REVEAL = "Reveal";
        public const string PLACEABLE_VIEWSTATE_CLEARABLE = "ViewState_Clearable";

        /// <summary>
        /// The name of the group for bools set on the states
        /// </summary>
		public const string ANIMATOR_STATE_PARAMETER_PREFIX = "State_";
		
		public const string ANIMATOR_ACTION_PARAMETER_PREFIX = "Action_";

        /// <summary>
        /// The character prefix that is added when loading
        /// </summary>
        public const string CHARACTER_ANIMATOR_PARAMETER_PREFIX = "Placeable_";

        /// <summary>
        /// Penalty applied to weight matrix for cells with no pathways
        /// </summary>
        public const uint PERIMETER_WALK_PENALTY = 500u;

		
		/// <summary>
		/// The name of the origin transform used for adding placeable markers.
		/// </summary>
		public const string ORIGIN_MARKER_ID = "origin";

        /// <summary>
        /// The directory for where we put placeable prefabs.
        /// </summary>
        public static string PrefabSourceOutputPath = "Assets/Resources/Runtime/Placeables/";

        #endregion
    }
}
