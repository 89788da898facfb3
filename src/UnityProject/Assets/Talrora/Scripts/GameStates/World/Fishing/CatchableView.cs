/*
 * Presents one fish spot in a fishing chunk, starting as an outline and reacting to fishing tools
 * through UseTool. Lure and Net ask the FishingController to resolve the catch, then fly the
 * fish's icon as a doober from the fish's on-screen position toward the 2D fishing view, finishing
 * through OnCatchComplete. Radar asks the controller to reveal the fish. FISH_CREATE_MARKER and
 * FISH_DESTROY_MARKER are dispatched globally with this view as payload as a fish becomes known,
 * is caught, flees or the view is disposed.
 */
using Core;
using Talrora.DataModel;
using Talrora.DataModel.Fishing;
using Talrora.GameStates.World.Doobers;
using Talrora.Managers;
using Talrora.UI;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.GameStates.World.Fishing
{
	public class CatchableView : ChunkObjectView
	{
		private const string FISHING_BUCKET_NAME = "fishingpondcat:attach_fish";

		[SerializeField] private GameObject outlineGO = null;
		[SerializeField] private Animator fishMeshAnimator = null;
		[SerializeField] private Animator fishOutlineAnimator = null;
		[SerializeField] private Utils.AnimatorProxy animatorProxy = null;
		[SerializeField] private SpriteRenderer outlineSpriteRenderer = null;
		[SerializeField] private Color defaultOutlineSpriteColor;
		[SerializeField] private string definitionType;

		[Header("Catch Animations")]
		[SerializeField] private float initialCatchYOffset = 0f;
		[SerializeField] private float initialCatchTime;
		[SerializeField] private float fishCurveT;
		[SerializeField] private float fishCurveHeight;
		[SerializeField] private float fishCurveTweenTime;
		[SerializeField] private Vector3 finalScale;

		private CatchableVO catchableVO;
		private System.Action onCatchCompleteCallback;

		public CatchableVO CatchableVO { get { return catchableVO; } }
		public virtual string DefinitionType { get { return definitionType; } }

		public void Init(int chunkIndex, string catchableGuid, System.Action<string> removeObject, CatchableVO catchableVO, CatchableDef def)
		{
			// The mesh rotation is captured before the base Init and restored afterwards, so the
			// mesh keeps its prior orientation; a VO that already names a fish is then revealed
			// without animation.
			Quaternion originRotation = fishMeshAnimator.transform.rotation;
			Init(chunkIndex, catchableGuid, removeObject, def);
			this.catchableVO = catchableVO;
			outlineGO.SetActive(true);
			fishMeshAnimator.gameObject.SetActive(false);
			fishMeshAnimator.transform.rotation = originRotation;
			SetSelection(ChunkObjectSelection.None);

			if (!string.IsNullOrEmpty(this.CatchableVO.FishId))
			{
				Reveal(catchableVO, false);
			}
		}

		public override void Dispose()
		{
			base.Dispose();
			// Cancels LeanTweens on this object and resets the VO's fields in place before
			// dropping the reference.
			LeanTween.cancel(gameObject);
			GlobalEventDispatcher.DispatchEvent("FISH_DESTROY_MARKER", this);
			catchableVO.Dispose();
			catchableVO = null;
			onCatchCompleteCallback = null;
		}

		public void Flee()
		{
			// Plays the ripple and the outline's flee animation and removes the marker; the view
			// itself is not disposed here.
			PlayFleeAnimation();
			GlobalEventDispatcher.DispatchEvent("FISH_DESTROY_MARKER", this);
		}

		public void Reveal(CatchableVO catchableVO, bool playAnim = true, System.Action animationComplete = null)
		{
			this.catchableVO = catchableVO;
			// Only a non-empty FishId dispatches the create-marker event, runs animationComplete
			// and renames the object after the fish.
			if (!string.IsNullOrEmpty(catchableVO.FishId))
			{
				GlobalEventDispatcher.DispatchEvent("FISH_CREATE_MARKER", this);
				if (animationComplete != null) animationComplete();
				transform.name = catchableVO.FishId;
			}
		}

		public void Catch(CatchableVO catchableVO, System.Action catchComplete, FishingController controller)
		{
			this.catchableVO = catchableVO;
			onCatchCompleteCallback = catchComplete;
			GlobalEventDispatcher.DispatchEvent("FISH_CREATE_MARKER", this);
			HideOutline();
			FishingFXContainer.Instance.PlayBigSploosh(transform.position, transform);
			Vector3 fishWorldPosition = new Vector3(transform.position.x, transform.position.y, transform.position.z);
			// The fish position goes from the fishing camera to screen coordinates and then into
			// NGUI world space, so the doober starts over the fish on screen.
			Vector3 fishScreenPosition = controller.FishingAction.FishingView3D.FishingCamera.WorldToScreenPoint(fishWorldPosition);
			// z is zeroed before ScreenToWorldPoint, so the point is taken at distance 0 from the
			// UI camera.
			fishScreenPosition.z = 0;
			Vector3 fishNGUIWorldPosition = UICamera.mainCamera.ScreenToWorldPoint(fishScreenPosition);
			FishItemDef def = ItemManager.GetItemDef<FishItemDef>(catchableVO.FishId);
			DooberManager.Instance.AddTweeningDoober(def.Id, null, null, def.IconAssetId, fishNGUIWorldPosition, controller.FishingAction.FishingView2D.TweenItemToTranform, OnCatchComplete);
		}

		/// <summary>
		/// Handed to DooberManager as the final argument; when invoked, it removes the marker, runs
		/// the stored catchComplete and then OnComplete.
		/// </summary>
		private void OnCatchComplete(Doober doober)
		{
			GlobalEventDispatcher.DispatchEvent("FISH_DESTROY_MARKER", this);
			if (onCatchCompleteCallback != null) onCatchCompleteCallback();
			OnComplete();
		}

		private void PlayFleeAnimation()
		{
			FishingFXContainer.Instance.PlayRipple(transform.position, transform); 
			fishOutlineAnimator.Play("flee");
		}

		private void PlayFishAnimation(string animationName, bool returnToOutline, System.Action animationComplete)
		{
			ShowMesh();
			FishingFXContainer.Instance.PlayBigSploosh(transform.position, transform);
			var fishDef = (FishItemDef)ItemManager.GetItemDef(catchableVO.FishId);

			foreach (Transform child in fishMeshAnimator.transform)
			{
				child.gameObject.SetActive(child.name == fishDef.MeshId);
			}

			animatorProxy.ClearAllEvents();
			animatorProxy.AnimationComplete += (animation) =>
			{
				if (returnToOutline) ShowOutline();
				animationComplete();
			};

			fishMeshAnimator.Play(animationName);
		}

		private void HideOutline()
		{
			outlineGO.SetActive(false);
		}

		private void ShowOutline()
		{
			outlineGO.SetActive(true);
			fishMeshAnimator.gameObject.SetActive(false);
		}

		private void ShowMesh()
		{
			outlineGO.SetActive(false);
			fishMeshAnimator.gameObject.SetActive(true);
		}

		public override bool CanBeTargeted(FishingToolDef.ToolAction toolAction)
		{
			// DestroyObstacle never applies; Radar targets the spot only while its fish is unknown
			// (empty FishId), so a revealed fish cannot be scanned again; every other tool can
			// target it.
			switch (toolAction)
			{
				case FishingToolDef.ToolAction.DestroyObstacle: return false;
				case FishingToolDef.ToolAction.Radar: return string.IsNullOrEmpty(catchableVO.FishId);
				default: return true;
			}
		}

		public override bool IsValidTarget(FishingToolDef.ToolAction toolAction)
		{
			// Unlike CanBeTargeted, a revealed fish remains a valid Radar target here; only
			// DestroyObstacle is rejected.
			switch (toolAction)
			{
				case FishingToolDef.ToolAction.DestroyObstacle: return false;
				default: return true;
			}
		}

		public override void UseTool(FishingToolDef fishingToolDef, FishingController controller, System.Action actionComplete)
		{
			// Catching tools replace the stored VO with the one the controller returns; unhandled
			// tools call actionComplete at once so the caller is not left waiting.
			switch(fishingToolDef.ActionType)
			{
				case FishingToolDef.ToolAction.Lure:
				case FishingToolDef.ToolAction.Net:
					catchableVO = controller.CatchCatchable(ChunkIndex, Guid, fishingToolDef);
					Catch(catchableVO, actionComplete, controller);
					break;
				case FishingToolDef.ToolAction.Radar:
					catchableVO = controller.RevealFish(ChunkIndex, Guid, fishingToolDef);
					Reveal(catchableVO, true, actionComplete);
					break;
				default:
					actionComplete();
					break;
			}
		}

		public Bounds GetBounds()
		{
			// The bounds are centred on the first BoxCollider under the outline and sized by
			// BoxCollider.size, which is in that collider's local space.
			var boxCollider = outlineGO.GetComponentInChildren<BoxCollider>();
			return new Bounds(boxCollider.transform.position, boxCollider.size);
		}

		public override void SetSelection(ChunkObjectSelection selection)
		{
			// Tints each inherited highlight renderer; None restores the outline's default colour,
			// and any other value leaves the colour unchanged.
			for (int i = 0; i < renderersToHighlight.Length; i++)
			{
				switch (selection)
				{
					case ChunkObjectSelection.None:
						renderersToHighlight[i].material.color = defaultOutlineSpriteColor; break;
					case ChunkObjectSelection.Valid:
						renderersToHighlight[i].material.color = validSelectColor; break;
					case ChunkObjectSelection.Invalid:
						renderersToHighlight[i].material.color = invalidSelectColor; break;
				}
			}
		}
	}
}
