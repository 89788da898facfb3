/*
 * Shows one order's required good, its inventory count against the required count, and the XP and
 * coin rewards, then places itself above or below a given point. Init must run first: it stores
 * the requirements, snapshots the inventory count and registers the panel with PanelManager, which
 * Dispose undoes. Clicking load either confirms at once or first routes through
 * UIUtil.TrySpendResources, which gets ConfirmLoadItems as its callback. Confirming tracks the
 * coin reward, grants XP and coins with doobers, removes the goods from inventory and invokes the
 * order's filled callback.
 */
using UnityEngine;
using Talrora.Analytics;
using Talrora.DataModel;
using static Talrora.DataModel.TrainModel;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;
using System;
using System.Collections.Generic;
using TMPro;

namespace Talrora.GameStates.World
{
  public class OrderSystemLoadingPanel : MonoBehaviour
  {
    public const string ON_TOP_STATE = "OnTop";
    public const string ON_BOTTOM_STATE = "OnBottom";
    public const string AFFORDABLE_STATE = "Affordable";
    public const string UNAFFORDABLE_STATE = "Unaffordable";

    public static readonly string ASSET_ID = "OrderSystemLoadingPanel";
    
    /// <summary>
    /// Rich-text sprite tag appended to the load label only when the player already holds enough of
    /// the required good.
    /// </summary>
    private const string LOAD_BUTTON_CHECKMARK_RICH_TEXT = "<sprite=\"TextInLine\" name=\"checkmark\">";

    [Header("UI Variables")]
    
    [SerializeField]
    private GameObject container;

    [SerializeField]
    private GameObject panelTail;
    
    [SerializeField]
    private UIAsyncTexture requiredItemTexture;

    [SerializeField]
    private TextMeshPro requiredItemValueLabel;

    [SerializeField]
    private TextMeshPro rewardValueLabel;

    [SerializeField]
    private TextMeshPro loadButtonLabel;

    [SerializeField]
    private UIStateController tailStateController;

    [SerializeField]
    private UIStateController requirementsTextStateController;

    private OrderRequirements orderRequirements;
    /// <summary>
    /// Set only in Init, so the affordability checks in SetLoadButtonText and OnLoadButtonClicked
    /// use the count taken when the panel opened.
    /// </summary>
    private int numRequiredGoodsInInventory;

    public System.Action ClickedOutsidePanelEvent;

    private OrderBoardCoinsEarnedTracking queuedCoinRewardTracking;


    public void Init(OrderRequirements orderRequirements)
    {
      this.orderRequirements = orderRequirements;
      GoodsDef requiredItemDef = ItemManager.GetItemDef<GoodsDef>(orderRequirements.RequiredGoodId);
      requiredItemTexture.SetTextureAssetId (requiredItemDef.IconAssetId);
      numRequiredGoodsInInventory = (int) InventoryManager.InventoryItemCount(orderRequirements.RequiredGoodId);
      // Affordable means at least the required count is held; for example, 3 held and 3 required
      // gives the Affordable state and the label "3/3", while 2 held gives Unaffordable and "2/3".
      if (numRequiredGoodsInInventory >= orderRequirements.RequiredGoodCount)
      {
        requirementsTextStateController.ChangeState(AFFORDABLE_STATE);
      }
      else
      {
        requirementsTextStateController.ChangeState(UNAFFORDABLE_STATE);
      }
      requiredItemValueLabel.text = string.Format("{0}/{1}", numRequiredGoodsInInventory, orderRequirements.RequiredGoodCount);
      
      SetLoadButtonText();
      SetRewardsText();

      // Actual Transform Positioning
      transform.SetParent(orderRequirements.ParentTransform, false);
      // The placement is given in world space, then read back as a local position so the
      // half-height shift below is applied in the parent's space.
      container.transform.position = orderRequirements.PlacementPosition;

      Vector3 localPosition = container.transform.localPosition;
      if (orderRequirements.PositionSide == PositionSide.BOTTOM)
      {
        // Moves the container by half the panel height; with a 100-unit container and a 20-unit
        // tail, PanelHeight is 120 and the shift is 60 units down here, or 60 up for the top side.
        localPosition.y -= PanelHeight / 2f;
        tailStateController.ChangeState(ON_BOTTOM_STATE);
      }
      else 
      {
        localPosition.y += PanelHeight / 2f;
        tailStateController.ChangeState(ON_TOP_STATE);
      }
      container.transform.localPosition = localPosition;
      
      PanelManager.AddPanel(GetComponent<UIPanel>(), true, false);
    }

    public void Dispose()
    {
      PanelManager.RemovePanel(GetComponent<UIPanel>());
    }

    private void SetLoadButtonText()
    {
      loadButtonLabel.text = LocalizationUtils.Get("load");
      if (numRequiredGoodsInInventory >= orderRequirements.RequiredGoodCount)
      {
        loadButtonLabel.text += "  ";
        loadButtonLabel.text += LOAD_BUTTON_CHECKMARK_RICH_TEXT;
      }
    }

    private void SetRewardsText()
    {
      // The label's existing text acts as the format string, taking the XP reward as {0} and the
      // coin reward as {1}.
      rewardValueLabel.text = string.Format(rewardValueLabel.text, orderRequirements.XpReward.ToString(), orderRequirements.CoinReward.ToString());
    }


    public void OnLoadButtonClicked()
    {
      // If buy button path, attempt sale
      var trackingCategory = GetTrackingCategory();
      var trackingSource = GetTrackingSource();
      // Built before branching so ConfirmLoadItems can send it whether it runs right away or later
      // as the TrySpendResources callback.
      queuedCoinRewardTracking = new OrderBoardCoinsEarnedTracking(trackingSource, 1, "Coins", orderRequirements.CoinReward, trackingCategory, null);
      if (numRequiredGoodsInInventory < orderRequirements.RequiredGoodCount)
      {
        // Passes the full required count of the good, keyed by its id, with the intention to buy
        // what is missing.
        var itemsToBuy = new Dictionary<string, long>()
        {
          { orderRequirements.RequiredGoodId, orderRequirements.RequiredGoodCount}
        };
        UIUtil.TrySpendResources (0, 0, itemsToBuy, UIUtil.MissingResourceIntention.BUY_MISSING, trackingCategory, trackingSource, orderRequirements.RequiredGoodId, ConfirmLoadItems, null);
      }
      else
      {
        ConfirmLoadItems();
      }
    }

    public string GetTrackingCategory()
    {
      // The category comes from the building that owns the order type; any other model type yields
      // "unknown".
      if (orderRequirements.OrderModel is TrainCarModel)
      {
        return BuildingManager.TrainStationBuilding.Model.BuildingDef.GroupId;
      }
      else if (orderRequirements.OrderModel is TimedOrdersCargoModel)
      {
        return BuildingManager.TimedOrdersBuilding.Model.BuildingDef.GroupId;
      }
      return "unknown";
    }

    public string GetTrackingSource()
    {
      if (orderRequirements.OrderModel is TrainCarModel)
      {
        return (orderRequirements.OrderModel as TrainCarModel).GetTrackingSource();
      }
      else if (orderRequirements.OrderModel is TimedOrdersCargoModel)
      {
        return (orderRequirements.OrderModel as TimedOrdersCargoModel).GetTrackingSource();
      }
      return "unknown";
    }

    void ConfirmLoadItems()
    {
      // Stays null only if ConfirmLoadItems runs without OnLoadButtonClicked having set the
      // tracking first.
      if (queuedCoinRewardTracking != null)
      {
        AnalyticsManager.TrackEvent(queuedCoinRewardTracking);
      }
      DooberManager.Instance.AddXPDoober(PlayerModel.Instance.AddXp((uint) orderRequirements.XpReward), null, 
        "xp-icon", DooberManager.RandomizeUIStartPoint (orderRequirements.PlacementPosition));
      // Coins fly to the order's own destination if one was given, otherwise to the soft currency
      // icon in the world UI.
      var dooberDestination = (orderRequirements.CoinDooberTweenDesintation != null) ? orderRequirements.CoinDooberTweenDesintation : WorldUI.Instance.GetSoftCurrencyIconTransform();
      DooberManager.Instance.AddSoftCurrencyDoober(PlayerModel.Instance.CurrencyAdd ("soft", orderRequirements.CoinReward, "soft", true, null), 
        null,
        "soft-currency-icon",
        DooberManager.RandomizeUIStartPoint (orderRequirements.PlacementPosition),
        dooberDestination);
      InventoryManager.RemoveConsumedItem(orderRequirements.RequiredGoodId, orderRequirements.RequiredGoodCount, GetTrackingCategory(), GetTrackingSource(), null);
      if (orderRequirements.OrderFilledCallback != null)
      {
        orderRequirements.OrderFilledCallback(orderRequirements.OrderModel);
      }
    }

    public GameObject Container
    {
      get
      {
        return container;
      }
    }

    public float PanelHeight
    {
      get
      {
        // Total height is the container widget plus the tail widget, used to offset the panel away
        // from its placement point.
        return container.GetComponent<UIWidget>().height + panelTail.GetComponent<UIWidget>().height;
      }
    }
    
    public enum PositionSide
    {
      TOP, BOTTOM
    }

    /// <summary>
    /// Held by value, so Init keeps its own copy of the requirements passed in.
    /// </summary>
    public struct OrderRequirements
    {
      public BaseModel OrderModel { get; set; }
      public string RequiredGoodId;
      public int RequiredGoodCount;
      public int CoinReward;
      public int XpReward;

      public Action<BaseModel> OrderFilledCallback { get; set; }
      public Transform CoinDooberTweenDesintation { get; set; }

      public Transform  ParentTransform { get; set; }
      public Vector3 PlacementPosition { get; set; }
      public PositionSide PositionSide { get; set; }

    }
  }
}
