/*
 * Drives one collectable reward icon in the NGUI layer. It is initialised with a data dictionary
 * and a target, then shown with a ready sparkle and an optional quantity label. It is then flown
 * either along a random local-space curve or by a world-space position tween. A curve flight first
 * plays the collect animation and starts moving only when the animator proxy reports that
 * animation finished. World-space flights are re-projected every LateUpdate from the game camera
 * onto the UI camera. Each flight ends in OnTweenComplete, which reports completion and, unless
 * told otherwise, fades out; the end of the fade calls SelfDestruct, whose DestroyedCallback is
 * how an owner such as DooberPool reclaims the object before Dispose clears its callbacks.
 */
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Talrora.GameStates.World.Doobers
{
	public class Doober : MonoBehaviour
	{
		/// <summary>
		/// Chooses how TweenWorldPosition moves the doober: Basic and Shoot run a TweenPosition on
		/// world coordinates, while Curve converts the target to local UI space and uses the random
		/// spline flight.
		/// </summary>
		public enum WorldTweenType
		{
			Basic,
			Curve,
			Shoot,
		}
		
		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<Doober>();

		/// <summary>
		/// State names for dooberSC; of these, only STATE_COLLECTING is set in this class, when a
		/// collection flight starts.
		/// </summary>
		public const string STATE_COLLECTING = "Collecting";
		public const string STATE_GOOD_LIST_NEXT = "GoodListNext";
		public const string STATE_GOOD_LIST_NOT_NEXT = "GoodListNotNext";
		/// <summary>
		/// Default widget depth, used when SetDepth receives -1.
		/// </summary>
		private const int DOOBER_DEPTH = 10001;
		private const string DOOBER_COLLECT_ANIM = "DooberCollect";
		/// <summary>
		/// Arbitrary payload read through TryGetData; a null dictionary is treated as having no
		/// keys.
		/// </summary>
		public Dictionary<string, object> Data;
		private UIWidget dooberWidget;
		/// <summary>
		/// Caller-supplied object stored by Init and cleared by SelfDestruct; this class never
		/// reads it.
		/// </summary>
		public object Target;
		public System.Action<Doober> ClickCallback;
		public System.Action<Doober> TweenCompleteCallback;
		/// <summary>
		/// Invoked by SelfDestruct; DooberPool subscribes here to take the instance back.
		/// </summary>
		public System.Action<Doober> DestroyedCallback;
		private int depth;

		[SerializeField] private UIAsyncTexture texture = null;
		[SerializeField] private GameObject backgroundSprite = null;
		[SerializeField] private GameObject quantityBacking = null;
		[SerializeField] private TMPro.TextMeshPro quantityLabel = null;
		[SerializeField] private UIButton button = null;

		/// <summary>
		/// NGUI tween currently flying the doober in world space. LateUpdate reads its value as a
		/// world point. It is null during curve flights and after any flight completes.
		/// </summary>
		private TweenPosition activePositionTween;
		[Header("Tweens")]
		[SerializeField] private TweenPosition basicTweenPosition = null;
		[SerializeField] private TweenPosition shootTweenPostion = null;
		[SerializeField] private TweenPosition shootHeightTweenPosition = null;
		[SerializeField] private TweenScale tweenScale = null;
		[SerializeField] private TweenAlpha tweenAlpha = null;
		[SerializeField] private Collider dooberCollider = null;

		[Header("Animations")]
		[SerializeField] private Animation dooberAnimation = null;
		[SerializeField] private Utils.AnimatorProxy animatorProxy = null;

		[Header("FX")]
		[SerializeField] private ParticleSystem trailParticle = null;
		[SerializeField] private ParticleSystem readySparkle = null;

		[Header("States")]
		[SerializeField] private UIStateController dooberSC = null;

		[Header("Curve")]
		[SerializeField] private float curveSpeed = 500;
		[SerializeField] private float minCurveTime = 0.5f;
		[SerializeField] private float maxCurveTime = 0.8f;
		[SerializeField] private float minCurveTarget = 0.55f;
		[SerializeField] private float maxCurveTarget = 0.65f;
		[SerializeField] private float minCurveAmount = 150;
		[SerializeField] private float maxCurveAmount = 300;

		public UIStateController DooberSC { get { return dooberSC; } }
		public float IdleTimeOffset { get; set; }
		/// <summary>
		/// True while the doober must be placed from a world-space point each LateUpdate; set by
		/// TweenWorldPosition and cleared by the local TweenPosition.
		/// </summary>
		private bool InWorldSpace;
		private Vector3 targetWorldPosition; 
		/// <summary>
		/// Pending LeanTween delayed call from SetAutoClickTimer; cancelled when a newer timer is
		/// set or when a click happens.
		/// </summary>
		private LTDescr autoClickDesc;
		/// <summary>
		/// Whether OnTweenComplete should fade out and self-destruct; set again at the start of
		/// each flight.
		/// </summary>
		private bool destroyOnTweenComplete = true;

		/// <summary>
		/// Kept so Dispose and OnTweenComplete can detach exactly the handlers that were added to
		/// the NGUI tweens.
		/// </summary>
		private EventDelegate positionCompleteDel;
		private EventDelegate onFadeoutDel;

		/// <summary>
		/// Readies a fresh or reused instance: resets rotation, hides the background and disables
		/// clicks until SetColliderEnabled(true). It rewinds the fade to its opaque start and the
		/// scale tween to its beginning, and shows the ready sparkle instead of the trail. A depth
		/// of -1 selects DOOBER_DEPTH.
		/// </summary>
		public void Init(Dictionary<string, object> data, object target, int depth = -1)
		{
			name = "Doober";
			Data = data;
			Target = target;
			transform.rotation = Quaternion.identity;
			backgroundSprite.gameObject.SetActive(false);
			dooberWidget = transform.GetComponent<UIWidget>();
			SetDepth(depth);
			dooberCollider.enabled = false;
			tweenAlpha.enabled = false;
			tweenAlpha.from = 1;
			tweenAlpha.to = 0;
			tweenAlpha.ResetToBeginning();
			tweenScale.ResetToBeginning();

			SetTrailParticleActive(false);
			SetReadySparkleActive(true);
			TryShowQuantity();
		}

		/// <summary>
		/// Breaks the links the instance holds, so a reused doober carries no callbacks, tween
		/// handlers or icon into its next use; DooberPool calls this when reclaiming it.
		/// </summary>
		public void Dispose()
		{
			activePositionTween = null;
			ClickCallback = null;
			TweenCompleteCallback = null;
			logger.Debug("Disposing doober {0}", this.gameObject.GetInstanceID());
			DestroyedCallback = null;

			if (onFadeoutDel != null)
			{
				tweenAlpha.RemoveOnFinished(onFadeoutDel);
			}

			if (positionCompleteDel != null)
			{
				basicTweenPosition.RemoveOnFinished(positionCompleteDel);
				shootTweenPostion.RemoveOnFinished(positionCompleteDel);
			}

			if (!string.IsNullOrEmpty(texture.TextureAssetId))
			{
				texture.TextureAssetId = null;
			}
		}

		/// <summary>
		/// Moves the root widget to the new depth and shifts every child widget by the same delta,
		/// so their relative order is kept. Example: previous depth 10001, new depth 500, a child
		/// at 10003 becomes 10003 - 10001 + 500 = 502.
		/// </summary>
		public void SetDepth(int depth)
		{
			int prevDepth = dooberWidget.depth;
			dooberWidget.depth = depth == -1 ? DOOBER_DEPTH : depth;

			foreach (UIWidget childWidget in GetComponentsInChildren<UIWidget>())
			{
				if (childWidget != dooberWidget)
				{
					childWidget.depth -= prevDepth;
					childWidget.depth += dooberWidget.depth;
				}
			}
		}

		public void SetColliderEnabled(bool enabled)
		{
			dooberCollider.enabled = enabled;
		}

		public void SetIcon(string assetKey) 
		{
			texture.SetTextureAssetId(assetKey);
		}

		/// <summary>
		/// Shows the backing only for an int itemquantity above 1; e.g. 3 fills {QUANTITY} in the
		/// localized text with "3". A missing key or a value of 1 hides it.
		/// </summary>
		private void TryShowQuantity()
		{
			int quantity; 
			if (TryGetData<int>("itemquantity", out quantity) && quantity > 1)
			{
				quantityBacking.SetActive(true);
				quantityLabel.text = LocalizationUtils.Get("quantity-required",
					new Dictionary<string, string>() { { "{QUANTITY}", quantity.ToString() } });
			}
			else
			{
				quantityBacking.SetActive(false);
			}
		}

		public void SetBackgroundActive(bool active)
		{
			backgroundSprite.gameObject.SetActive(active);
		}

		/// <summary>
		/// Returns false with default(T) when Data is null or lacks the key. Otherwise it casts the
		/// stored object, which throws InvalidCastException if the object is not a T.
		/// </summary>
		public bool TryGetData<T>(string dataId, out T data)
		{
			data = default(T);
			if (Data == null || !Data.ContainsKey(dataId))
			{
				return false;
			}

			data = (T)Data[dataId];
			return true;
		}

		/// <summary>
		/// Shared by taps and the auto-click timer: disabling the collider and cancelling the timer
		/// keep a tap and the timer from both triggering the click callback.
		/// </summary>
		public void OnClick()
		{
			// prevent multi-clicking
			SetColliderEnabled(false);
			if (autoClickDesc != null)
			{
				LeanTween.cancel(autoClickDesc.uniqueId);
			}

			AudioManager.PlayAudio("sfx_collect_doober");
			 
			if (ClickCallback != null)
			{
				ClickCallback(this);
			}
		}

		private void OnClickAnimationComplete(string animName)
		{
			if (animName == DOOBER_COLLECT_ANIM)
			{
				animatorProxy.AnimationComplete -= OnClickAnimationComplete;
				if (ClickCallback != null)
				{
					ClickCallback(this);
				}
			}
		}

		/// <summary>
		/// Plays alpha from 1 to 0; with setCompleteCallback, the end of the fade reaches
		/// OnFadeOutFinished and thus SelfDestruct.
		/// </summary>
		public void FadeOut(bool setCompleteCallback)
		{
			tweenAlpha.from = 1;
			tweenAlpha.to = 0;
			tweenAlpha.ResetToBeginning();
			if (setCompleteCallback)
			{
				onFadeoutDel = new EventDelegate(OnFadeOutFinished);
				tweenAlpha.AddOnFinished(onFadeoutDel);
			}
			tweenAlpha.PlayForward();
		}

		public void ScaleUp()
		{
			tweenScale.ResetToBeginning();
			tweenScale.enabled = true;
			tweenScale.PlayForward();
 		}

		/// <summary>
		/// Schedules OnClick after time seconds, replacing any earlier timer.
		/// </summary>
		public void SetAutoClickTimer(float time)
		{
			if (autoClickDesc != null)
			{
				LeanTween.cancel(autoClickDesc.uniqueId);
			}

			autoClickDesc = LeanTween.delayedCall(time, OnClick);
		}

		/// <summary>
		/// Detaches itself from the alpha tween first, so the handler does not stay registered when
		/// the doober is reused and faded again.
		/// </summary>
		private void OnFadeOutFinished()
		{
			if (onFadeoutDel != null)
			{
				tweenAlpha.RemoveOnFinished(onFadeoutDel);
			}
			SelfDestruct();
		}

		/// <summary>
		/// Does not destroy the GameObject: it drops Target and hands the doober to
		/// DestroyedCallback, which for pooled doobers deactivates and recycles it.
		/// </summary>
		public void SelfDestruct()
		{
			logger.Debug("Destroying doober {0}", this.gameObject.GetInstanceID());
			Target = null;
			if (DestroyedCallback != null)
			{
				DestroyedCallback(this);
			}
		}

		/// <summary>
		/// Maps the world point through the active game camera into this transform's local space
		/// under the UI camera, so the doober appears over that point.
		/// </summary>
		public void SetWorldPosition(Vector3 worldPosition)
		{
			// Call the function to find the matched position between cameras
			transform.localPosition = NGUIMath.WorldToLocalPoint(worldPosition, CameraManager.ActiveCamera.Camera,
				UICamera.mainCamera, transform);
		}

		public void TweenPosition(Transform target, bool destroyOnComplete = true)
		{
			TweenPosition(target.localPosition, destroyOnComplete);
		}

		/// <summary>
		/// Local-space flight: z is flattened to 0, and movement starts only after the collect
		/// animation, through BeginCollectionTween.
		/// </summary>
		public void TweenPosition(Vector3 position, bool destroyOnComplete = true)
		{
			InWorldSpace = false;
			BeginCollectionTween(transform.localPosition, new Vector3(position.x, position.y, 0), destroyOnComplete);
		}

		public void TweenWorldPosition(Vector3 worldPosition, WorldTweenType tweenType = WorldTweenType.Basic, bool destroyOnComplete = true)
		{
			// The start is the doober's current UI position converted back to a world position, so
			// the tween begins where the doober appears.
			Vector3 startPos = CameraManager.ActiveCamera.UISpaceToWorldPosition(transform.position);
			targetWorldPosition = worldPosition;
			InWorldSpace = true;
			switch(tweenType)
			{
				case WorldTweenType.Shoot:
					// Shoot also restarts the separate height tween alongside the main
					// world-position tween.
					shootHeightTweenPosition.ResetToBeginning();
					shootHeightTweenPosition.PlayForward();
					TweenPositionInternal(startPos, targetWorldPosition, destroyOnComplete, shootTweenPostion);
					break;
				case WorldTweenType.Basic:
					TweenPositionInternal(startPos, targetWorldPosition, destroyOnComplete, basicTweenPosition);
					break;
				case WorldTweenType.Curve:
					// Curve maps the world target into local UI space once and then takes the
					// local path, which sets InWorldSpace back to false.
					TweenPosition(NGUIMath.WorldToLocalPoint(targetWorldPosition, CameraManager.ActiveCamera.Camera,
						UICamera.mainCamera, transform), destroyOnComplete);
					break;
			}
		}

		private void BeginCollectionTween(Vector3 from, Vector3 to, bool destroyOnComplete)
		{
			SetReadySparkleActive(false);
			dooberSC.ChangeState(STATE_COLLECTING);
			transform.localPosition = from;
			animatorProxy.ClearAllEvents();
			animatorProxy.AnimationComplete += (animation) =>
			{
				if (animation == DOOBER_COLLECT_ANIM)
				{
					animatorProxy.ClearAllEvents();
					TweenPositionCurve(from, to, destroyOnComplete);
				}
			};
			dooberAnimation.Play(DOOBER_COLLECT_ANIM);
		}

		private void TweenPositionCurve(Vector3 from, Vector3 to, bool destroyOnComplete)
		{
			destroyOnTweenComplete = destroyOnComplete;
			SetTrailParticleActive(true);

			// Make Curve
			List<Vector3> spline = new List<Vector3>() { from, from };
			float distance = Vector3.Distance(from, to);
			Vector3 normal = Vector3.Normalize(to - from);
			normal = new Vector3(normal.y, normal.x);

			float curveTarget = UnityEngine.Random.Range(minCurveTarget, maxCurveTarget);
			float curveAmount = UnityEngine.Random.Range(minCurveAmount, maxCurveAmount);
			curveAmount *= (from.x < to.x) ? 1 : -1;
			// With default fields, the bend point lies 55 to 65% of the way to the target and is
			// shifted on x by 150 to 300 units: positive when moving right, negative otherwise.
			Vector3 curvePointStart = Vector3.MoveTowards(from, to, distance * curveTarget);
			curvePointStart.x += curveAmount;
			spline.Add(curvePointStart);
			spline.Add(to);
			spline.Add(to);
			// Example with defaults: a 300-unit flight takes 300 / 500 = 0.6 s; 100 units gives
			// 0.2, clamped up to 0.5 s; 1000 units gives 2, clamped down to 0.8 s.
			float newTime = distance / curveSpeed;
			newTime = Mathf.Clamp(newTime, minCurveTime, maxCurveTime);

			// The doober shrinks to zero with the same time and easing as the move, so it vanishes
			// as it arrives.
			LeanTween.scale(gameObject, Vector3.zero, newTime).setEase(LeanTweenType.easeInCubic);
			LeanTween.moveSplineLocal(gameObject, spline.ToArray(), newTime).setEase(LeanTweenType.easeInCubic).setOnComplete(OnTweenComplete);
		}

		private void TweenPositionInternal(Vector3 from, Vector3 to, bool destroyOnComplete, TweenPosition tweenPosition)
		{
			destroyOnTweenComplete = destroyOnComplete;
			tweenPosition.from = from;
			tweenPosition.to = to;
			tweenPosition.enabled = true;

			// Removing the previous delegate before adding a fresh one keeps OnTweenComplete to
			// one call per flight.
			if (positionCompleteDel != null)
			{
				tweenPosition.RemoveOnFinished(positionCompleteDel);
			}

			positionCompleteDel = new EventDelegate(OnTweenComplete);
			tweenPosition.AddOnFinished(positionCompleteDel);
			tweenPosition.ResetToBeginning();
			tweenPosition.PlayForward();
			// Recorded so LateUpdate can follow the tween's value and OnTweenComplete can detach
			// the delegate.
			activePositionTween = tweenPosition;
		}

		// Works best in Late Update as it is changing the reference position
		private void LateUpdate()
		{
			// During a world flight, the tween's current value, or the fixed target once no tween
			// is active, is treated as a world point. It is projected to viewport space by the
			// game camera and back out through the UI camera, so the doober keeps tracking that
			// point as the game camera moves.
			if (InWorldSpace)
			{
				Vector3 worldTargetPosition;;
				if (activePositionTween != null)
				{
					worldTargetPosition = activePositionTween.value;
				}
				else
				{
					worldTargetPosition = targetWorldPosition;
				}
				Vector3 posViewport = CameraManager.ActiveCamera.Camera.WorldToViewportPoint(worldTargetPosition);
				Vector3 pos = TalroraUICamera.ActiveInstance.ViewportToWorldPoint(posViewport);
				// z is zeroed so the doober stays at depth 0 in UI world space.
				pos.z = 0;
				transform.position = pos;
			}
		}

		public void SetTrailParticleActive(bool active)
		{
			trailParticle.gameObject.SetActive(active);
		}

		public void SetReadySparkleActive(bool active)
		{
			readySparkle.gameObject.SetActive(active);
		}

		/// <summary>
		/// Shared end point of every flight: detaches the NGUI delegate, reports completion and,
		/// unless the flight asked to keep the doober, fades out and self-destructs.
		/// </summary>
		public void OnTweenComplete()
		{
			if (positionCompleteDel != null)
			{
				activePositionTween.RemoveOnFinished(positionCompleteDel);
				positionCompleteDel = null;
			}
			activePositionTween = null;
			if (TweenCompleteCallback != null)
			{
				TweenCompleteCallback(this);
			}

			if (!destroyOnTweenComplete)
			{
				return;
			}

			FadeOut(true);
		}
	}
}
