/*
 * Shows the menu for a harvestable tree building and lets the player drag a collector icon over
 * the tree's collectibles in the 3D world. Enabling the menu clones one collector from a hidden
 * template and listens for its drag start. Each drag then attaches move and release handlers.
 * Every move casts a ray from the mouse through the world camera against each collectible's box
 * collider. A hit asks the building to collect that good, and a refused collection ends the drag.
 */
using UnityEngine;

using Talrora.DataModel;
using Talrora.DataModel.Buildings;
using Talrora.GameStates.World.Buildings;
using Talrora.NGUI;
using Talrora.Utils;

namespace Talrora.GameStates.World
{
    public class HarvestableTreeBuildingMenu : BaseBuildingMenu
    {
        public const string ASSET_ID = "HarvestableTreeBuildingUI";

        /// <summary>
        /// Prefab kept inactive; each call to CreateHarvestableCollector clones it into the same
        /// parent.
        /// </summary>
        [UnityEngine.SerializeField] [UnityEngine.HeaderAttribute("UI Variables for Harvestable Tree Building Menu")]
        private HarvestableTreeBuildingCollector collectorTemplate = null;

        [UnityEngine.SerializeField]
        private UIGrid grid = null;

        [UnityEngine.SerializeField]
        private GameObject collectorContainer = null;

        /// <summary>
        /// Set only between a drag start and its release, while the move and release handlers are
        /// attached.
        /// </summary>
        private SGNUIDragDropItem currentDragItem = null;

        /// <summary>
        /// At most one live clone; the null check in CreateHarvestableCollector keeps repeated
        /// enables from stacking copies.
        /// </summary>
        private HarvestableTreeBuildingCollector collector = null;

        /// <summary>
        /// The cast yields null when the base building is another type, which OnDragDropMoved
        /// checks before touching collectibles.
        /// </summary>
        public HarvestableTreeBuilding Building
        {
            get
            {
                return building as HarvestableTreeBuilding;
            }
            set
            {
                building = value;
            }
        }


        public override void Init()
        {
            base.Init();

            // The template is hidden so only the clone shows in the grid.
            collectorTemplate.gameObject.SetActive(false);

            // The menu starts disabled; EnableMenu later builds the collector and activates the
            // object.
            DisableMenu(true);
        }

        public override void Dispose()
        {
            base.Dispose();

            DestroyHarvestableCollector();
        }

        public override void EnableMenu(BaseBuilding building, Transform placeableTransform)
        {
            base.EnableMenu(building, placeableTransform);

            CreateHarvestableCollector();
            gameObject.SetActive(true);
        }

        protected override void OnMenuDisabled()
        {
            base.OnMenuDisabled();

            DestroyHarvestableCollector();
            gameObject.SetActive(false);
        }

        private void CreateHarvestableCollector()
        {
            if (collector != null)
                return;

            // The clone is activated and parented beside the template, with false keeping its
            // local layout, and the grid is flagged to lay its children out again.
            collector = Core.GameObjectUtils.InstantiateByComponent<HarvestableTreeBuildingCollector>(collectorTemplate);
            collector.gameObject.SetActive(true);
            collector.transform.SetParent(collectorTemplate.transform.parent, false);
            collector.Init();
            grid.repositionNow = true;

            // Unsubscribed in DestroyHarvestableCollector before the clone is destroyed, so no
            // handler outlives it.
            collector.DragDropItem.DragDropStartedEvent += OnDragDropStarted;
        }

        private void DestroyHarvestableCollector()
        {
            if (collector != null)
            {
                collector.DragDropItem.DragDropStartedEvent -= OnDragDropStarted;
                Destroy(collector.gameObject);
                collector = null;
            }
        }

        private void OnDragDropStarted(GameObject target)
        {
            // The dragged object is reset to unit scale and moved under collectorContainer for the
            // length of the drag.
            target.transform.localScale = Vector3.one;
            currentDragItem = target.GetComponent<SGNUIDragDropItem>();
            // Attached per drag and detached in OnDragDropReleased, so each drag has exactly one
            // set of handlers.
            currentDragItem.DragDropMovedEvent += OnDragDropMoved;
            currentDragItem.DragDropReleasedEvent += OnDragDropReleased;
            currentDragItem.transform.SetParent(collectorContainer.transform);
        }

        private void OnDragDropMoved(Vector2 delta)
        {
            if (Building == null)
            {
                return;
            }

            Ray ray = WorldCamera.ActiveInstance.Camera.ScreenPointToRay(Input.mousePosition);
            foreach (HarvestableTreeCollectible currentCollectible in Building.Collectibles)
            {
                // Null entries, entries without a collider, and goods marked NOT_COLLECTIBLE are
                // skipped before any raycast.
                if (currentCollectible == null || currentCollectible.BoxCollider == null || currentCollectible.CollectibleModel.CollectibleState == HarvestableTreeCollectibleModel.CollectibleStates.NOT_COLLECTIBLE)
                {
                    continue;
                }

                RaycastHit hit;
                // Only hits within 100 world units of the camera count.
                if (currentCollectible.BoxCollider.Raycast(ray, out hit, 100))
                {
                    // When the building refuses the collection, the drag item is told to stop
                    // dragging.
                    if (Building.TryCollectGood(currentCollectible) == false)
                    {
                        DestroyDragDropItem();
                    }
                }
            }
        }

        private void OnDragDropReleased(GameObject surface)
        {
            currentDragItem.DragDropMovedEvent -= OnDragDropMoved;
            currentDragItem.DragDropReleasedEvent -= OnDragDropReleased;
            currentDragItem = null;
        }

        private void DestroyDragDropItem()
        {
            if (currentDragItem != null)
            {
                currentDragItem.StopDragging(currentDragItem.gameObject);
            }
        }
    }
}
