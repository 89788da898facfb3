/*
 * A UI marker that follows one fish's 3D position on screen. Init looks up the fish's item
 * definition, sets the fish-type state and icon (none for wildcards) and the great-catch state,
 * hooks the tooltip, moves the marker into place and plays the intro. Each Update re-projects the
 * marker while the fish is uncaught. Once caught, the marker stops moving and only switches
 * great-catch on if it has become true. PlayAnimOutro runs a callback when the outro ends, and
 * Dispose unhooks the tooltip and clears the target and camera, which makes Update stop.
 */
using UnityEngine;
using Talrora.Utils;
using Talrora.DataModel.Fishing;
using Talrora.Managers;
using Core;
using Talrora.UI.Tooltips;
using Talrora.DataModel;
using Talrora.UI;
using System;
using Talrora.UI.State;

namespace Talrora.GameStates.World.Fishing
{
	public class RevealedFishMarker : MonoBehaviour
	{
        private const string STATE_1_1_FISH = "1:1fish";
        private const string STATE_1_MANYBONUS = "1:manybonus";
        private const string STATE_1_MANYFISH = "1:manyfish";
        private const string STATE_ON = "On";
        private const string STATE_OFF = "Off";

        private const string ANIMATION_INTRO = "UI_Anim_FishMarker_Intro";
		private const string ANIMATION_OUTRO = "UI_Anim_FishMarker_Outro";

		public CatchableView TrackedTarget { get; private set; }

        //-------------------------------------------
        // Inspector fields
        //--------------------------------------------
        #pragma warning disable 0649

		[SerializeField] private UIAsyncTexture icon;
        [SerializeField] private UIStateController fishTypeSC;
        [SerializeField] private UIStateController greatCatchSC;
        [SerializeField] private TooltipReceiver tooltipReceiver;

		[SerializeField] private Animation markerAnimation;
		[SerializeField] private Utils.AnimatorProxy markerAnimatorProxy;

		[SerializeField] private Animation greatCatchAnimation;

		/// <summary>
		/// Added to the local y after projection, so it is measured in the marker parent's local
		/// units.
		/// </summary>
		[SerializeField] private float yOffset;

        private Camera fishCamera;
		private FishItemDef fishItemDef;

		#pragma warning restore 0649



	    public void Init(CatchableView target, Camera fishCamera)
		{
			this.TrackedTarget = target;
		    this.fishCamera = fishCamera;

			// The definition fetched by the fish's FishId drives the state, icon and tooltip text,
			// and is kept for OnShowTooltip.
			fishItemDef = ItemManager.GetItemDef<FishItemDef>(TrackedTarget.CatchableVO.FishId);
            fishTypeSC.ChangeState(GetFishTypeState(fishItemDef));
            // Wildcard fish get no character icon, so the icon texture is not set for them.
            if (!fishItemDef.Wildcard)
            {
				string iconPath = FishingManager.GetCharacterIconAssociatedWithFish(target.CatchableVO.FishId);
				icon.SetTextureAssetId(iconPath);
            }
		    SetGreatCatchState(TrackedTarget.CatchableVO.GreatCatch);

            if (tooltipReceiver != null)
            {
                tooltipReceiver.ShowTooltipEvent += OnShowTooltip;
            }
            gameObject.SetActive(true);
            UpdatePosition();
            PlayAnimIntro();
        }
        public void Update()
		{
			// After Dispose TrackedTarget is null, so a disposed marker does nothing here.
			if(TrackedTarget == null || TrackedTarget.CatchableVO == null) return;

			if(!TrackedTarget.CatchableVO.Caught)
			{
				UpdatePosition();
			}
            else if (TrackedTarget.CatchableVO.GreatCatch && greatCatchSC.CurrentStateName == STATE_OFF)
            {
                SetGreatCatchState(TrackedTarget.CatchableVO.GreatCatch);
            }
        }

		public void UpdatePosition()
		{
			if(TrackedTarget != null)
			{
				// The fish's world position is projected to screen space with the fishing camera,
				// its depth dropped, and converted back through the UI camera so the marker sits
				// over the fish.
				Vector3 screenPos = fishCamera.WorldToScreenPoint(TrackedTarget.transform.position);
				screenPos.z = 0;
				transform.position = UICamera.mainCamera.ScreenToWorldPoint(screenPos);
				transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y + yOffset, transform.localPosition.z);
			}
		}

        public void Dispose()
        {
            if (tooltipReceiver != null)
            {
                tooltipReceiver.ShowTooltipEvent -= OnShowTooltip;
            }
		    fishCamera = null;
            TrackedTarget = null;
			// This removes every AnimationComplete handler, including a callback added by
			// PlayAnimOutro.
			markerAnimatorProxy.ClearAllEvents();
		}

        public string GetFishTypeState(FishItemDef fishItemDef)
        {
            // Wildcard fish with FeedingValue above 1 get the bonus state, other wildcards the
            // many-fish state, and non-wildcards the one-to-one state; FeedingValue 3 gives
            // "1:manybonus" and FeedingValue 1 gives "1:manyfish".
            if (fishItemDef.Wildcard)
            {
                if (fishItemDef.FeedingValue > 1)
                {
                    return STATE_1_MANYBONUS;
                }
                return STATE_1_MANYFISH;
            }
            return STATE_1_1_FISH;
        }

        public void SetGreatCatchState(bool isGreatCatch)
        {
            greatCatchSC.ChangeState(isGreatCatch ? STATE_ON : STATE_OFF);
        }

		public void PlayAnimIntro()
		{
			markerAnimation.Play(ANIMATION_INTRO);
		}

		public void PlayAnimOutro(Action onComplete = null)
		{
			// Clearing first means repeated outro calls leave only the newest callback attached.
			markerAnimatorProxy.ClearAllEvents();
			markerAnimatorProxy.AnimationComplete += (animation)=>
			{
				if(onComplete != null) onComplete();
			};
			markerAnimation.Play(ANIMATION_OUTRO);
		}

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            if (tooltipReceiver == null) return;

            TooltipManager.TooltipShowSide tooltipShowSide = GetTooltipShowSideFromUICameraX(transform.position.x);
            PropertyContainer tooltipInfo = new PropertyContainer();
            tooltipInfo.Add("header_loc_id", LocalizationUtils.Get(fishItemDef.DisplayNameId));
            // The body text key is the fish Id followed by "-tooltip".
            tooltipInfo.Add("body_loc_id", LocalizationUtils.Get(string.Format("{0}-{1}", fishItemDef.Id, "tooltip")));

            TooltipManager.ShowTooltip(TooltipManager.TooltipType.HEADER_BODY, tooltipShowSide, tooltipTarget.transform, tooltipInfo);
        }

        private TooltipManager.TooltipShowSide GetTooltipShowSideFromUICameraX(float xPos)
        {
            TooltipManager.TooltipShowSide tooltipShowSide = TooltipManager.TooltipShowSide.RIGHT;

            Vector3[] corners = NGUITools.GetWorldCorners(UICamera.mainCamera);
            Vector3 bottomLeftCornerWorldPos = corners[0];
            Vector3 topRightCornerWorldPos = corners[2];
            float cameraUnits = topRightCornerWorldPos.x - bottomLeftCornerWorldPos.x;

            // With camera corners at x = -2 and x = 2, the midpoint is 0. A marker at x = 0.5
            // shows its tooltip on the left; one at exactly 0 stays on the right because the test
            // is strict.
            if(xPos > (bottomLeftCornerWorldPos.x + (cameraUnits * 0.5f)))
            {
                tooltipShowSide = TooltipManager.TooltipShowSide.LEFT;
            }

            return tooltipShowSide;
        }
    }
}
