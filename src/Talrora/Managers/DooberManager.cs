using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using Talrora.DataModel;
using Talrora.GameStates;
using Talrora.GameStates.World.Doobers;
using Talrora.GameStates.World;
using Talrora.Analytics;

namespace Talrora.Managers
{
    /// <summary>
    /// Scene singleton that hands out pooled Doober instances and tweens them to HUD counters or
    /// storage targets. Awake must run and Init must be called before any doober is created, since
    /// the pool is built in Init.
    /// </summary>
    public class DooberManager : MonoBehaviour, IDisposable 
    {
		public const string DOOBER_ITEM_ID = "itemid"; //The itemId string key for the doober data dictionary. Needed to set the icon when the Doober is created.
		public const string DOOBER_ITEM_QUANTITY = "itemquantity"; //The quantity string key for the doober data dictionary. Needed to determine how many dooebrs should be created for the item.
		public const string DOOBER_PREFAB_PATH = "GameStates/World/Doober/Doober"; //The path to the Doober prefab in the GameStates folder.

		public const int DEFAULT_POOL_SIZE = 10;

		/// <summary>
		/// Radius range of the random start offset used by RandomizeUIStartPoint.
		/// </summary>
		public const float MIN_RANDOM_DIST = 0.1f;
		public const float MAX_RANDOM_DIST = 0.15f;

		private static DooberManager instance;

		private DooberPool pool;

        #region Properties 

        public Transform DooberParent { get { return TalroraGameStateController.Instance.OverlayContainer; } }
		public static DooberManager Instance { get { return instance; } }

		#endregion

		#region Lifecycle

		public void Awake ()
		{
			// The most recent Awake wins, and Instance stays null until some Awake has run.
			instance = this;
		}

        public void Init() 
        {
			InputManager.InputEvent += OnInputEvent;
			// If no prefab exists at DOOBER_PREFAB_PATH, Resources.Load returns null and this line
			// throws.
			this.pool = new DooberPool(Resources.Load<GameObject>(DOOBER_PREFAB_PATH).GetComponent<Doober>(), this.transform, DEFAULT_POOL_SIZE);
		}

        /// <summary>
        /// The pool reference is nulled, so a second call skips pool disposal.
        /// </summary>
        public void Dispose()
        {
			InputManager.InputEvent -= OnInputEvent;
			if (this.pool != null)
			{
				this.pool.Dispose();
				this.pool = null;
			}
		}

		#endregion

		#region Event Handling

		public void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo eventInfo)
        {
           
        }

		#endregion

		#region Instantiation

		/// <summary>
		/// Instantiates a new Doober from the pool. 
		/// The Doober starts at Vector3.zero and is added as a child to the doober parent, with no transform scaling.
		/// You should set its center anchor point and transform scale when you manually add it.
		/// I strongly recomment you use AddTweeningDoober() to instantiate a pre-setup Doober, and only use this if you need a Doober that doesn't exist.
		/// </summary>
		/// <param name="data">Data input to the Doober.</param>
		/// <param name="target"> A target monobehaviour the Doober is specific to. Defaults to null.</param>
		/// <param name="depth">The UI depth.</param>
		public Doober CreateDoober(Dictionary<string, object> data, System.Object target, int depth = -1)
		{
			//Get it from the pool
			Doober doober = this.pool.Retrieve();

			//Init
			doober.Init(data, target, depth);

			//Add it to the doober parent and reset it's local scale to 1
			doober.transform.SetParent(this.DooberParent, false);
			// SetParent with false keeps the pooled object's local transform, so its scale is
			// forced back to 1 here.
			doober.transform.localScale = Vector3.one;
			return doober;
		}

		/// <summary>
		/// Instantiates a new Doober from the pool.
		/// It is set up to tween to the destination. It's idle, and the movement, xp gain, and other animations are then played.
		/// And finally, based on it's data it's added to it's corresponding resource pools at the end of the tween.
		/// It's the preferred way to create doobers.
		/// </summary>
		/// <param name="itemId">Item id.</param>
		/// <param name="context">Context.</param>
		/// <param name="dooberData">Doober data.</param>
		/// <param name="dooberIcon">Doober icon.</param>
		/// <param name="startPosUIWorldSpace">Start position.</param>
		/// <param name="destination">Destination.</param>
		/// <param name="tweenCompleteCallback">Tween complete callback.</param>
		/// <param name="depth">The UI depth.</param>
		public Doober AddTweeningDoober(string itemId, IDeltaContext context, Dictionary<string, object> dooberData, string dooberIcon, Vector3 startPosUIWorldSpace, Transform destination, Action<Doober> tweenCompleteCallback = null, int depth = -1)
		{
			// ItemType.None returns null, so callers must handle a null doober. XP, premium and
			// soft doobers ignore destination and fly to their HUD icon. Other currency ids and
			// unmatched types fall through to a plain tween toward destination.
			ItemDef.ItemType itemType = ItemManager.GetItemType(itemId);
			if (itemType == ItemDef.ItemType.None)
			{
				return null;
			}

			switch (itemType)
			{
				case ItemDef.ItemType.XP:
					return AddXPDoober(context, dooberData, dooberIcon, startPosUIWorldSpace, tweenCompleteCallback, depth);
				case ItemDef.ItemType.Currency:
					if (itemId == "premium")
					{
						return AddPremiumCurrencyDoober(context, dooberData, dooberIcon, startPosUIWorldSpace, tweenCompleteCallback, depth);
					}

					if (itemId == "soft")
					{
						return AddSoftCurrencyDoober(context, dooberData, dooberIcon, startPosUIWorldSpace, tweenCompleteCallback, depth);
					}
					break;
				case ItemDef.ItemType.Goods:
					return AddGoodsDoober(itemId, context, dooberData, dooberIcon, startPosUIWorldSpace, destination, tweenCompleteCallback, depth);
			}
			
			return AddTweeningDoober(context, dooberData, dooberIcon, startPosUIWorldSpace, destination, tweenCompleteCallback, depth);
		}

		/// <summary>
		/// Instantiates a new Doober from the pool.
		/// It is set up to tween to the destination. It's idle, and the movement, xp gain, and other animations are then played.
		/// The provided context can apply the data, so that any storage is automatically updated.
		/// tweenCompleteCallback and depth are optional.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="dooberData">Doober data.</param>
		/// <param name="dooberIcon">Doober icon.</param>
		/// <param name="startPosUIWorldSpace">Start position.</param>
		/// <param name="destination">Destination.</param>
		/// <param name="tweenCompleteCallback">Tween complete callback.</param>
		/// <param name="depth">The UI depth.</param>
		private Doober AddTweeningDoober(IDeltaContext context, Dictionary<string, object> dooberData, string dooberIcon, Vector3 startPosUIWorldSpace, Transform destination, Action<Doober> tweenCompleteCallback = null, int depth = -1)
		{
			//Get the destination position
			Vector3 destPos = this.DooberParent.InverseTransformPoint(destination.position);

			//Make sure we have doober data
			if (dooberData == null)
			{
				// A caller-supplied dictionary is not copied, so the quantity written below lands
				// in the caller's own data.
				dooberData = new Dictionary<string, object>();
			}

			if (context != null && context is ItemDeltaContext)
			{
				// Only item deltas set the quantity, truncated to int: a DeltaValue of 3.0 gives
				// 3.
				dooberData[DOOBER_ITEM_QUANTITY] = (int)context.DeltaValue;
			}

			//Set it up
			Doober doober = this.CreateDoober(dooberData, null, depth);
			// Both start and destination are converted into DooberParent local space, so
			// startPosUIWorldSpace must be a world-space point in the UI.
			doober.transform.localPosition = this.DooberParent.InverseTransformPoint(startPosUIWorldSpace);
			doober.TweenPosition(destPos, true);
			doober.ScaleUp();

			if (context != null)
			{
				// The context is applied only when the tween completes, not at creation. It is
				// registered ahead of tweenCompleteCallback.
				doober.TweenCompleteCallback += _ =>
				{
					context.Apply();
				};
			}

			if (tweenCompleteCallback != null)
			{
				doober.TweenCompleteCallback += tweenCompleteCallback;
			}

			doober.SetIcon(dooberIcon);
			return doober;
		}

		/// <summary>
		/// Instantiates a new XP Doober from the pool.
		/// It is set up to tween to the experience counter. It's idle, and the movement, xp gain, and other animations are then played.
		/// The provided context can apply the data, so that any storage is automatically updated.
		/// tweenCompleteCallback and depth are optional.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="dooberData">Doober data.</param>
		/// <param name="dooberIcon">Doober icon.</param>
		/// <param name="startPosUIWorldSpace">Start pos.</param>
		/// <param name="tweenCompleteCallback">Tween complete callback.</param>
		/// <param name="depth">Depth.</param>
		public Doober AddXPDoober(IDeltaContext context, Dictionary<string, object> dooberData, string dooberIcon, Vector3 startPosUIWorldSpace, Action<Doober> tweenCompleteCallback = null, int depth = -1)
		{
			Transform xpTransform = WorldUI.Instance.GetXpIconTransform();
			// The HUD hit effect is played before the caller's callback.
			Action<Doober> xpTweenCompleteCallback = (Doober d) =>
			{
				LootManager.PlayCurrencyHit("xp");
				if (tweenCompleteCallback != null)
				{
					tweenCompleteCallback(d);
				}
			};
			var doober = this.AddTweeningDoober(context, dooberData, dooberIcon, startPosUIWorldSpace, xpTransform, xpTweenCompleteCallback, depth);
			return doober;
		}

		/// <summary>
		/// Instantiates a new Goods Doober from the pool.
		/// The specified destination is the target of the animation.
		/// The provided context can apply the data, so that any storage is automatically updated.
		/// tweenCompleteCallback and depth are optional.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="dooberData">Doober data.</param>
		/// <param name="dooberIcon">Doober icon.</param>
		/// <param name="startPosUIWorldSpace">Start pos.</param>
		/// <param name="tweenCompleteCallback">Tween complete callback.</param>
		/// <param name="depth">Depth.</param>
		public Doober AddGoodsDoober(string itemId, IDeltaContext context, Dictionary<string, object> dooberData, string dooberIcon, Vector3 startPosUIWorldSpace, Transform destination, Action<Doober> tweenCompleteCallback = null, int depth = -1)
		{
			// The storage icon and sound start at creation, before the doober arrives. The storage
			// hit plays on arrival.
			LootManager.ShowStorageIcon(itemId);
			AudioManager.PlayAudio("sfx_item_to_storage", 1.4f);
			Action<Doober> itemTweenCompleteCallback = (Doober d) =>
			{
				LootManager.PlayStorageHit(itemId);

				if (tweenCompleteCallback != null)
				{
					tweenCompleteCallback(d);
				}

			};
			var doober = this.AddTweeningDoober(context, dooberData, dooberIcon, startPosUIWorldSpace, destination, itemTweenCompleteCallback, depth);
			return doober;
		}

		/// <summary>
		/// Add a soft currency doober to be consumed.
		/// </summary>
		/// <returns>The soft currency doober.</returns>
		/// <param name="context">Context.</param>
		/// <param name="dooberData">Doober data.</param>
		/// <param name="dooberIcon">Doober icon.</param>
		/// <param name="startPosUIWorldSpace">Start positionin UI world space.</param>
		/// <param name="tweenCompleteCallback">Tween complete callback.</param>
		/// <param name="depth">Depth.</param>
		public Doober AddSoftCurrencyDoober(IDeltaContext context, Dictionary<string, object> dooberData, string dooberIcon, Vector3 startPosUIWorldSpace, Action<Doober> tweenCompleteCallback = null, int depth = -1)
		{
			Transform tweenTransform = WorldUI.Instance.GetSoftCurrencyIconTransform();
			// Uses the HUD soft currency icon as the destination.
			return this.AddSoftCurrencyDoober(context, dooberData, dooberIcon, startPosUIWorldSpace, tweenTransform, tweenCompleteCallback, depth);
		}

		/// <summary>
		/// Adds a soft currency doober to be consumed. Receiving currency triggered by animated goods commonly use this pattern.
		/// </summary>
		/// <returns>The soft currency doober.</returns>
		/// <param name="context">Context.</param>
		/// <param name="dooberData">Doober data.</param>
		/// <param name="dooberIcon">Doober icon.</param>
		/// <param name="startPosUIWorldSpace">Start positionin UI world space.</param>
		/// <param name="destination">Destination where the Doober will be sent to.</param>
		/// <param name="tweenCompleteCallback">Tween complete callback.</param>
		/// <param name="depth">Depth.</param>
		public Doober AddSoftCurrencyDoober(IDeltaContext context, Dictionary<string, object> dooberData, string dooberIcon, Vector3 startPosUIWorldSpace, Transform destination, Action<Doober> tweenCompleteCallback = null, int depth = -1)
		{
			Action<Doober> dooberTweenComplete = (Doober d) =>
			{
				LootManager.PlayCurrencyHit("soft");
				if (tweenCompleteCallback != null)
				{
					tweenCompleteCallback(d);
				}
			};
			var doober = this.AddTweeningDoober(context, dooberData, dooberIcon, startPosUIWorldSpace, destination, dooberTweenComplete, depth);
			return doober;
		}

		/// <summary>
		/// Instantiates and returns a premium currency Doober.
		/// Also calls LootManager.PlayCurrencyHit() when it reaches the counter.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="dooberData">Doober data.</param>
		/// <param name="dooberIcon">Doober icon.</param>
		/// <param name="startPosUIWorldSpace">Start position in UI world space.</param>
		/// <param name="tweenCompleteCallback">Tween complete callback.</param>
		/// <param name="depth">Depth.</param>
		public Doober AddPremiumCurrencyDoober(IDeltaContext context, Dictionary<string, object> dooberData, string dooberIcon, Vector3 startPosUIWorldSpace, Action<Doober> tweenCompleteCallback = null, int depth = -1)
		{
			Transform tweenTransform = WorldUI.Instance.GetPremiumCurrencyIconTransform();
			Action<Doober> dooberTweenComplete = (Doober d) =>
			{
				LootManager.PlayCurrencyHit("premium");
				if (tweenCompleteCallback != null)
				{
					tweenCompleteCallback(d);
				}
			};
			var doober = this.AddTweeningDoober(context, dooberData, dooberIcon, startPosUIWorldSpace, tweenTransform, dooberTweenComplete, depth);
			return doober;
		}

		#endregion

		#region Utility
		/// <summary>
		/// Maps a point seen by the active game camera into UI root local space. z is zeroed so the
		/// doober sits on the UI plane.
		/// </summary>
		public static Vector3 WorldSpaceToUISpace(Vector3 worldSpacePoint)
		{
			UIRoot uiRoot = TalroraGameStateController.Instance.UIRootTransform.GetComponent<UIRoot>();
			Vector3 localPoint =  NGUIMath.WorldToLocalPoint(worldSpacePoint, CameraManager.ActiveCamera.Camera, UICamera.mainCamera, uiRoot.transform);
			localPoint.z = 0;
			return localPoint;
		}

		/// <summary>
		/// The direction is normalized, so the offset length is always between MIN_RANDOM_DIST and
		/// MAX_RANDOM_DIST. Example: 0.12 at 45 degrees adds about 0.085 to both x and y. z is left
		/// unchanged. If the sample lands at the origin, Normalize yields zero and the point is
		/// returned unchanged.
		/// </summary>
		public static Vector3 RandomizeUIStartPoint(Vector3 uiPoint)
		{
			Vector2 randomPoint = UnityEngine.Random.insideUnitCircle;
			randomPoint.Normalize();
			randomPoint *= UnityEngine.Random.Range(MIN_RANDOM_DIST, MAX_RANDOM_DIST);
			uiPoint.x += randomPoint.x;
			uiPoint.y += randomPoint.y;
			return uiPoint;
		}

		#endregion
	}
}
