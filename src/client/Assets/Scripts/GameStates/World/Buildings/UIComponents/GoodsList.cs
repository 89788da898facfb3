using System.Collections.Generic;
using System.Linq;
using Talrora.Analytics;
using Talrora.DataModel;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.GameStates.World.Doobers;
using Talrora.Managers;
using Talrora.UI.State;
using TMPro;
using UnityEngine;

namespace Talrora.GameStates.World
{
public class GoodsList : MonoBehaviour
{
    public const int DOOBER_DEPTH = 10;
    public const int DOOBER_DEPTH_INTERVAL = 5;
    private const string BASE_STATE_NAME = "Goods{0}";

    [Tooltip("The state controller.")]
    [SerializeField]
    private UIStateController stateController;
    
    [Tooltip("The nodes that the doobers use for positioning.")]
    [SerializeField]
    private Transform[] dooberDestinations;
    
    [Tooltip("Where the instantiated doobers will live.")]
    [SerializeField]
    private Transform childContainer;

    [SerializeField]
    private bool updatePositionAtRuntime;

    [SerializeField] private Vector3 offset = new Vector3(0, 20, 0);
    [SerializeField] private Vector3 scale = new Vector3(0.005f, 0.005f, 0.005f);
    [SerializeField] private float tweenTime = 0.3f;

    private Talrora.GameStates.World.Buildings.ProductionBuilding owner;
    private Transform cachedTransform;
    
    private readonly LinkedList<Doober> dooberList = new LinkedList<Doober>();
    private readonly Queue<string> hiddenQueuedGoods = new Queue<string>();

    public event System.EventHandler GoodsIconClicked = delegate { };

    /// <summary>
    /// Must be done by an external agent.
    /// </summary>
    /// <param name="owner">Owner.</param>
    public void Init (ProductionBuilding owner)
    {
        this.owner = owner;
        cachedTransform = transform;
        cachedTransform.SetParent(owner.transform, false);
        // This emulates a "SetWorldPosition local to camera" functionality that is necessary to place this in world space
        // but orthogonal to camera.
        cachedTransform.position = owner.transform.position + (Quaternion.AngleAxis(45, Vector3.up) * offset);
        cachedTransform.localScale = scale;
    }
    
    public void Dispose()
    {
        ClearAllGoods();
    }

    public void AddGood(string good, float dooberIdleTimeOffset = 0)
    {
        // Once every destination slot holds a doober, further goods wait here in arrival order.
        // Collect brings them out one at a time, so the list never grows past
        // dooberDestinations.Length and the index into dooberDestinations in UpdateDooberTargets
        // stays in range.
        if (dooberList.Count >= dooberDestinations.Length)
        {
            // Queue the good so that when we run out of dooberDestinations the queued up goods can appear one by one when the collect button is hit.
            hiddenQueuedGoods.Enqueue(good);
        }
        else
        {
            CreateGoodsDoober(good, dooberIdleTimeOffset);
        }
    }
    
    public void ClearAllGoods()
    {
        // Each doober is disposed before its objects are destroyed. Queued goods are dropped as
        // well, not shown later.
        foreach (var doober in dooberList)
        {
            doober.Dispose();
        }
        NGUITools.DestroyChildren(childContainer);
        dooberList.Clear();
        hiddenQueuedGoods.Clear();
    }

    /// <summary>
    /// Returns true if the next item in the list can be collected by the player
    /// </summary>
    public bool CanCollectGoods()
    {
        if (dooberList.Count == 0)
        {
            return false;
        }

        var goodsDef = GetDooberGoods(dooberList.First.Value);
        if (goodsDef == null)
        {
            return false;
        }

        int storageCapacity;
        if (goodsDef.StorageType == "goods")
        {
            storageCapacity = (int) PlayerModel.Instance.GoodsStorageCapacity;
        }
        else
        {
            storageCapacity = (int)PlayerModel.Instance.BuildingMaterialsStorageCapacity;
        }

        // The new items must fit, not just the current stock. With 95 stored, 5 granted and
        // capacity 100, 95 + 5 <= 100 is allowed. Any StorageType other than "goods" is checked
        // against the building-materials capacity.
        return InventoryManager.GetStorageInventoryCount(goodsDef.StorageType) +
               goodsDef.ProducedItemsGranted <= storageCapacity;
    }
    
    public void ForceCollectGood(Transform startTransform)
    {
        Collect(startTransform);
    }
    
    private void CreateGoodsDoober(string goodId, float idleTimeOffset = 0)
    {
        var iconAssetId = GoodsManager.GetGoodsDef(goodId).IconAssetId;
        var doober = DooberManager.Instance.CreateDoober(
            (Dictionary<string, object>) gs.data.Data.Obj(new object[] { "itemid", goodId }), owner);
        
        doober.transform.SetParent(transform, false);
        doober.transform.localPosition = Vector3.zero;
        
        // Set layer so that the hitboxes for this are the same as the cached transform
        doober.gameObject.layer = gameObject.layer;
        NGUITools.SetChildLayer(doober.transform, gameObject.layer);
        
        // forcing the doober to disable and enable creates the job to set everything to active. Currently the only reason we need this is to ensure that the child image alpha is reset when we reuse an existing doober.
        doober.gameObject.SetActive(false);
        doober.gameObject.SetActive(true);
        doober.IdleTimeOffset = idleTimeOffset;
        doober.SetIcon(iconAssetId);
        doober.ScaleUp();
        
        // This is to OnClick register the Goods doobers in case of hitting storage storage space.
        doober.ClickCallback += _doober =>
        {
            OnGoodsIconClicked();
        };
        
        dooberList.AddLast(doober);

        UpdateDooberTargets(true);
    }

    private void UpdateDooberTargets(bool updatePosition = false)
    {
        // Stays -1 when every doober is a direct child of this transform, so the +1 below gives 0.
        // The last doober found under another parent sets it. For example, a destination at
        // sibling index 2 gives a base of 3, and with two doobers listed the state becomes Goods3
        // instead of Goods2.
        int baseIndex = -1;
        foreach (var doober in dooberList)
        {
            // Note: the assumption is that only the first doober could be mid animation
            // start looking for the base sibling index when found numbers won't change
            if (doober.transform.parent != transform)
            {
                baseIndex = doober.transform.parent.GetSiblingIndex();
            }
            
            if (updatePosition)
            {
                // Reparenting with worldPositionStays keeps each doober where it is on screen, so
                // the moveLocal tween below starts from its current spot.
                doober.transform.SetParent(transform, true);
            }
        }

        // +1 because we don't have an animation column for 0
        baseIndex += 1;
       
        // Set the base state name
        int stateIndex = dooberList.Count;
        // Only change base if the first doober is mid animation
        if (baseIndex > stateIndex)
        {
            stateIndex = baseIndex;
        }
        stateController.ChangeState(string.Format(BASE_STATE_NAME, stateIndex));

        // Update Doober States
        var index = 0;
        foreach (var doober in dooberList)
        {
            // Only the head of the list can be collected; CanCollectGoods and Collect always read
            // First.
            bool goodListNext = index == 0;
            doober.DooberSC.ChangeState(goodListNext ? "GoodListNext" : "GoodListNotNext");

            if (updatePosition)
            {
                // Keeps the world position, then tweens to the slot origin, so the doober slides
                // into its slot instead of jumping.
                doober.transform.SetParent(dooberDestinations[index], true);
                doober.SetDepth(dooberDestinations[index].GetComponent<UIWidget>().depth);
                LeanTween.moveLocal(doober.gameObject, Vector3.zero, tweenTime);
            }

            ++index;
        }
    }
    
    private static GoodsDef GetDooberGoods(Doober doober)
    {
        // A doober without "itemid" data yields null, which makes CanCollectGoods false and
        // Collect a no-op.
        return !doober.TryGetData("itemid", out string goodsId) ? null : GoodsManager.GetGoodsDef(goodsId);
    }
    
    private void OnGoodsIconClicked()
    {
        GoodsIconClicked(this, System.EventArgs.Empty);
    }

    /// <summary>
    /// The standard collect callback executed after tapping worldspace icon
    /// </summary>
    private void Collect(Transform startTransform = null)
    {
        if (dooberList.Count == 0)
        {
            return;
        }

        var doober = dooberList.First.Value;
        var goodsDef = GetDooberGoods(doober);
        if (goodsDef == null)
        {
            return;
        }

        // Goods Storage Full? Show the storage full widget
        if (!CanCollectGoods())
        {
            var storageBuilding = BuildingManager.GetStorageBuildingByStorageType(goodsDef.StorageType);
            StorageBuildingUpgradeManager.ShowStorageFullWidget(doober.transform.position, storageBuilding);
            return;
        }

        var building = doober.Target as ProductionBuilding;

        // Removing before refilling below drops the count under the slot count, so a queued good
        // can take the freed slot.
        dooberList.Remove(doober);
        Vector3 startPosition;
        if (startTransform == null)
        {
            startPosition = DooberManager.WorldSpaceToUISpace(doober.transform.position);
        }
        else
        {
            startPosition = startTransform.position;
        }
        
        // The bonus value is truncated to a whole number by the long cast.
        var progressionXpBonus =
            BuildingBonusManager.GetBonusModifiedValue(building.Id, "production-increased-xp", goodsDef.ProductionXPGranted);
        
        DooberManager.Instance.AddXPDoober(PlayerModel.Instance.AddXp((long) progressionXpBonus), null,
                "xp-icon",
                DooberManager.RandomizeUIStartPoint(startPosition), depth: DOOBER_DEPTH);

        var context = building.CollectGood(goodsDef.Id);
        System.Action showStorageAction;
        System.Action playStorageHitReactAction;
        UnityEngine.Transform tweenTargetTransform;
        if (goodsDef.StorageType == "goods")
        {
            showStorageAction = WorldUI.Instance.ShowGoodsStorageIcon;
            playStorageHitReactAction = WorldUI.Instance.GoodsStorageDeltaWidget.PlayHitReact;
            tweenTargetTransform = WorldUI.Instance.GoodsStorageIcon;
        }
        else
        {
            showStorageAction = WorldUI.Instance.ShowBuildingMaterialsStorageIcon;
            playStorageHitReactAction = WorldUI.Instance.BuildingMaterialsStorageWidget.PlayHitReact;
            tweenTargetTransform = WorldUI.Instance.BuildingMaterialsStorageIcon;
        }
        showStorageAction();

        // Stops any slot tween from UpdateDooberTargets so it cannot move the doober while it
        // flies to storage.
        LeanTween.cancel(doober.gameObject);
        
        // Set layer so that the hitboxes for this are the same as the cached transform
        doober.gameObject.layer = DooberManager.Instance.DooberParent.gameObject.layer;
        NGUITools.SetChildLayer(doober.transform, DooberManager.Instance.DooberParent.gameObject.layer);
        
        // Parenting with identity local values comes first; the start position is assigned
        // afterwards so it is not altered by the reparent.
        doober.transform.SetParent(DooberManager.Instance.DooberParent, false);
        doober.transform.localScale = Vector3.one;
        doober.transform.localRotation = Quaternion.identity;
        doober.transform.position = startPosition;
        // forcing the doober to disable and enable creates the job to set everything to active. Currently the only reason we need this is to ensure that the child image alpha is reset when we reuse an existing doober.
        doober.gameObject.SetActive(false);
        doober.gameObject.SetActive(true);

        doober.DooberSC.ChangeState("Collecting");
        // The collect context is applied only when the doober reaches the storage icon, so the
        // storage change lands with the hit react.
        doober.TweenCompleteCallback += _doober =>
        {
            if (context != null)
            {
                context.Apply();
            }

            playStorageHitReactAction();
        };
        doober.TweenPosition(tweenTargetTransform, true);

        // CreateGoodsDoober already calls UpdateDooberTargets(true). The else branch only
        // refreshes states and does not move the remaining doobers.
        if (hiddenQueuedGoods.Any())
        {
            CreateGoodsDoober(hiddenQueuedGoods.Dequeue());
        }
        else
        {
            UpdateDooberTargets();
        }
    }

    private void OnTweenGoodsIconFinished(Doober doober)
    {
        doober.TweenCompleteCallback = null;
    }
    
    /// <summary>
    /// Does nothing until Init sets cachedTransform. Matching the camera's forward vector keeps the
    /// list facing the camera every frame.
    /// </summary>
    void LateUpdate()
    {
        if (cachedTransform != null)
        {
            if (updatePositionAtRuntime)
            {
                cachedTransform.position = owner.transform.position + (Quaternion.AngleAxis(45, Vector3.up) * offset);
            }

            if (CameraManager.ActiveCamera != null && CameraManager.ActiveCamera.Camera != null)
            {
                cachedTransform.forward = CameraManager.ActiveCamera.Camera.transform.forward;
            }
        }
    }
}
}
