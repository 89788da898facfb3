/*
 * Provides the shared machinery for forced farm tutorial steps that guide the player with an
 * animated hand. CacheData extends base caching: it finds the farm menu, reads the animation
 * duration, the hand alpha and the start-on-click flag, and builds the ordered list of plot ids
 * for the hand to visit. Subclasses create the hand widget and call CreateSplineAnimation, which
 * takes its points from GetSplinePoints. Spline callbacks move the hand, and
 * Start/StopSplineAnimation switch the hand's visibility together with the animation. Both normal
 * and failed completion remove any narrative speech bubble.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.AssetManager;
using gs;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using Talrora.UI;

namespace Talrora.Command
{
	public class FtueFarmForceActionBaseCommand : FtueFarmBaseCommand
	{
		public const string ANIMATION_DURATION_KEY = "animation-duration";
		public const string ANIMATION_PLOT_ID_ORDER_KEY = "animation-plot-id-order";
		public const string ANIMATION_TOOL_ALPHA_KEY = "animation-tool-alpha";
		public const string START_FTUE_ON_BUILDING_CLICK = "start-ftue-on-building-click";
		
		private const float DEFAULT_ANIMATION_DURATION = 3.0F;
		private const float DEFAULT_TOOL_ALPHA = 0.5f;
		private const char PLOT_ID_ORDER_DELIMITER = ';';

		protected float animationDuration;
		protected float animationToolAlpha;
		protected bool startFtueOnBuildingClick;
		protected FarmBuildingMenu farmBuildingMenu;
		protected FTUEHandWidget handWidget;
		protected Managers.SplineAnimationManager.SplineAnimation splineAnimation;
		protected NarrativeSpeechBubble speechBubble;
		/// <summary>
		/// Plot ids the hand visits, in order; CacheData fills this list, and the spline path is
		/// built from it.
		/// </summary>
		protected List<string> plotOrderIds = new List<string>();

		private static readonly gs.log.Logger logger = LoggerFactory.GetLogger<FtueFarmForceActionBaseCommand>();

		public FtueFarmForceActionBaseCommand() : base() {}

		public override void Start()
		{
			base.Start ();
		}

		public override void Complete()
		{
			base.Complete();
			
			DestroyNarrativeDialog();
		}

		/// <summary>
		/// base.FailedComplete sets failedToInit and then reaches this class's Complete, so the
		/// bubble is destroyed there as well before the owner's current action state is completed.
		/// </summary>
		public override void FailedComplete()
		{
			base.FailedComplete ();
			
			DestroyNarrativeDialog();
			
			// NOTE: Complete the state so that the next action can run.
			action.Owner.ActionStateMachine.CurrentState.Complete();
		}

		protected override void CacheData()
		{
			base.CacheData();

			// Stops here when the building lookup failed, since every step below reads
			// farmBuilding.
			if (failedToInit)
			{
				return;
			}
			
			CacheFarmBuildingMenu();

			// Missing keys fall back to a 3-second duration and a hand alpha of 0.5.
			animationDuration = gs.data.Data.Opt<float>(Data, ANIMATION_DURATION_KEY, DEFAULT_ANIMATION_DURATION);
			animationToolAlpha = gs.data.Data.Opt<float>(Data, ANIMATION_TOOL_ALPHA_KEY, DEFAULT_TOOL_ALPHA);
			startFtueOnBuildingClick = gs.data.Data.Opt<bool>(Data, START_FTUE_ON_BUILDING_CLICK);
			
			string[] tutorialPlotIds = SplitParams(ANIMATION_PLOT_ID_ORDER_KEY, PLOT_ID_ORDER_DELIMITER);

			// With no explicit order, every plot of the farm is visited in array order. Otherwise
			// only the listed ids the farm can resolve are kept, so an order 'p1;x;p2' where x is
			// unknown yields p1, p2.
			if (tutorialPlotIds == null || tutorialPlotIds.Length == 0)
			{
				// NOTE: We need to animation to all the plots one at a time.
				for (int i = 0; i < farmBuilding.FarmPlots.Length; ++i)
				{
					plotOrderIds.Add(farmBuilding.FarmPlots[i].PlotId);
				}
			}
			else
			{
				for (int i = 0; i < tutorialPlotIds.Length; ++i)
				{
					string plotId = tutorialPlotIds[i];

					if (farmBuilding.GetPlotById(plotId) != null)
					{
						plotOrderIds.Add(plotId);
					}
				}
			}

			// Fails the step when no usable plot remains, for example a farm with no plots or an
			// order that names only unknown ids.
			if (plotOrderIds == null || plotOrderIds.Count == 0)
			{
				logger.Error("The plot id order is null or empty for farm '{0}'!", this.farmId);
				FailedComplete();
				return;
			}
		}
		
		protected void CacheFarmBuildingMenu()
		{
			// Searches the world UI hierarchy for the first FarmBuildingMenu component.
			farmBuildingMenu = WorldUI.Instance.GetComponentInChildren<FarmBuildingMenu>();

			if (farmBuildingMenu == null)
			{
				logger.Error("The FarmBuildingMenu for farm '{0}' is null or couldn't be found!", this.farmId);
				FailedComplete();
				return;
			}
		}
		
		/// <summary>
		/// Instantiates the hand prefab under the given parent at its local origin and applies the
		/// configured alpha; the overloads below build on this one.
		/// </summary>
		protected FTUEHandWidget CreateFTUEHandWidget(UnityEngine.Transform parentTransform, int baseDepth)
		{
			FTUEHandWidget widget = AssetManager.Instance.Instantiate<UnityEngine.GameObject>("FTUEHandWidget").GetComponent<FTUEHandWidget>();
			widget.transform.SetParent(parentTransform, false);
			widget.transform.localPosition = UnityEngine.Vector3.zero;
			widget.BaseDepth = baseDepth;
			widget.Alpha = animationToolAlpha;
			return widget;
		}

		/// <summary>
		/// Negative sizes, such as the default -1, leave the icon container size unchanged; an
		/// empty icon id keeps the prefab's own icon.
		/// </summary>
		protected FTUEHandWidget CreateFTUEHandWidget(UnityEngine.Transform parentTransform, int baseDepth, string iconAssetId, int iconWidth = -1, int iconHeight = -1)
		{
			FTUEHandWidget widget = CreateFTUEHandWidget(parentTransform, baseDepth);

			if (!string.IsNullOrEmpty(iconAssetId))
			{
				widget.SetIcon(iconAssetId);
			}

			if (iconWidth >= 0)
			{
				widget.IconContainer.width = iconWidth;
			}

			if (iconHeight >= 0)
			{
				widget.IconContainer.height = iconHeight;
			}
			
			widget.BaseDepth = baseDepth;
			return widget;
		}

		/// <summary>
		/// Embeds an existing widget in the hand instead of setting an icon by asset id; a null
		/// widget leaves the plain hand.
		/// </summary>
		protected FTUEHandWidget CreateFTUEHandWidget(UnityEngine.Transform parentTransform, int baseDepth, UIWidget childUIWidget, int widgetWidth = -1, int widgetHeight = -1)
		{
			FTUEHandWidget widget = CreateFTUEHandWidget(parentTransform, baseDepth);

			if (childUIWidget != null)
			{
				widget.InsertChildWidget(childUIWidget, widgetWidth, widgetHeight);
			}
			
			widget.BaseDepth = baseDepth;
			return widget;
		}

		/// <summary>
		/// Wraps the texture in a sprite on a new GameObject named after it, using the whole
		/// texture rect and a centred pivot, and sizes the widget to the texture's pixel size.
		/// </summary>
		protected UI2DSprite CreateUI2DSprite(UnityEngine.Texture texture)
		{
			UI2DSprite spriteWidget = new UnityEngine.GameObject(texture.name).AddComponent<UI2DSprite>();
			spriteWidget.sprite2D = UnityEngine.Sprite.Create(
				texture as UnityEngine.Texture2D,
				new UnityEngine.Rect(0.0F, 0.0F, texture.width, texture.height),
				new UnityEngine.Vector2(0.5F, 0.5F));
			spriteWidget.width = texture.width;
			spriteWidget.height = texture.height;
			return spriteWidget;
		}

		/// <summary>
		/// World-space points are projected through the active world camera and UI points through
		/// the UI camera; the result is expressed in relativeToTransform's local space.
		/// </summary>
		protected UnityEngine.Vector3 GetRelativeUIPoint(UnityEngine.Transform relativeToTransform, UnityEngine.Vector3 point, bool pointInWorldSpace)
		{
			UnityEngine.Vector3 uiPoint = NGUIMath.WorldToLocalPoint(point, (pointInWorldSpace ? CameraManager.ActiveCamera.Camera : (UnityEngine.Camera)TalroraUICamera.ActiveInstance), TalroraUICamera.ActiveInstance, relativeToTransform);
			uiPoint.z = 0.0F; // NOTE: To make sure that the sorting depth and other relative properties are preserved.
			return uiPoint;
		}

		/// <summary>
		/// Needs farmBuildingMenu and plotOrderIds to be cached first: the menu's GameObject hosts
		/// the animation, and GetSplinePoints reads the plot order.
		/// </summary>
		protected SplineAnimationManager.SplineAnimation CreateSplineAnimation(string id)
		{
			SplineAnimationManager.SplineAnimation sA = SplineAnimationManager.CreateSplineAnimation(id, farmBuildingMenu.gameObject, GetSplinePoints(), this.animationDuration, OnSplineAnimationUpdate, OnSplineAnimationPointReached, OnSplineAnimationComplete);
			return sA;
		}
		
		protected virtual UnityEngine.Transform GetSplineRelativeTransform()
		{
			return farmBuildingMenu.transform;
		}

		protected virtual SplineAnimationManager.SplineAnimationPoint GetStartingSplinePoint()
		{
			return null;
		}

		/// <summary>
		/// Builds the path from an optional starting point plus one point per resolvable plot, each
		/// converted into the space of GetSplineRelativeTransform. The first and last points are
		/// then duplicated, so [S,P1,P2] becomes [S,S,P1,P2,P2].
		/// </summary>
		protected virtual List<SplineAnimationManager.SplineAnimationPoint> GetSplinePoints()
		{
			List<SplineAnimationManager.SplineAnimationPoint> splinePoints = new List<SplineAnimationManager.SplineAnimationPoint>(this.plotOrderIds.Count);
			SplineAnimationManager.SplineAnimationPoint startingPoint = GetStartingSplinePoint();

			if (startingPoint != null)
			{
				splinePoints.Add(startingPoint);
			}

			UnityEngine.Transform splineRelativeTransform = GetSplineRelativeTransform();
			
			for (int i = 0; i < plotOrderIds.Count; ++i)
			{
				string id = plotOrderIds[i];
				FarmPlot plot = farmBuilding.GetPlotById(id);

				if (plot != null)
				{
					UnityEngine.Vector3 refPoint = GetRelativeUIPoint(splineRelativeTransform, plot.transform.position, true);
					SplineAnimationManager.SplineAnimationPoint splinePoint = new SplineAnimationManager.SplineAnimationPoint(plot.PlotId, refPoint);
					splinePoints.Add(splinePoint);
				}
			}

			splinePoints.Insert(0, splinePoints[0]);
			splinePoints.Add(splinePoints[splinePoints.Count - 1]);

			return splinePoints;
		}

		/// <summary>
		/// Shows the hand and starts the animation; subclasses call this again each time the player
		/// releases a dragged item.
		/// </summary>
		protected virtual void StartSplineAnimation()
		{
			if (handWidget != null)
			{
				handWidget.gameObject.SetActive(true);
			}

			if (splineAnimation != null)
			{
				splineAnimation.Start(true);
			}
		}

		protected virtual void StopSplineAnimation()
		{
			if (handWidget != null)
			{
				handWidget.gameObject.SetActive(false);
			}

			if (splineAnimation != null)
			{
				splineAnimation.Stop();
			}
		}

		/// <summary>
		/// On each animation tick, places the hand at the interpolated position, which is already
		/// in the relative transform's local space.
		/// </summary>
		protected virtual void OnSplineAnimationUpdate(UnityEngine.Vector3 position)
		{
			if (handWidget != null)
			{
				handWidget.transform.localPosition = position;
			}
		}

		protected virtual void OnSplineAnimationPointReached(SplineAnimationManager.SplineAnimationPoint splinePoint) {}
		protected virtual void OnSplineAnimationComplete() {}
		
		/// <summary>
		/// Does nothing without a dialog id. Anchoring defaults to NE and must be one of
		/// NarrativeSpeechBubble.ANCHOR_TYPES; otherwise an error is logged and no bubble is
		/// created.
		/// </summary>
		protected void CreateNarrativeDialog()
		{
			string dialogId = gs.data.Data.Opt<string>(Data, DIALOG_ID_KEY);

			if (string.IsNullOrEmpty(dialogId))
			{
				return;
			}

			string anchoring = gs.data.Data.Opt<string>(Data, DIALOG_ANCHORING_KEY);

			if (string.IsNullOrEmpty(anchoring))
			{
				anchoring = "NE";
			}
			else if (System.Array.IndexOf(NarrativeSpeechBubble.ANCHOR_TYPES, anchoring) == -1)
			{
				logger.Error("Invalid dialog anchoring.");
				return;
			}

			speechBubble = NarrativeSpeechBubbleManager.Create(dialogId, string.Empty, anchoring, false);
		}

		/// <summary>
		/// Does nothing when no bubble was created.
		/// </summary>
		protected void DestroyNarrativeDialog()
		{
			if (speechBubble != null) {
				NarrativeSpeechBubbleManager.DestroySpeechBubble(speechBubble, true);
			}
		}
	}
}
