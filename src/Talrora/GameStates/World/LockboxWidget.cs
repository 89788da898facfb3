/*
 * Shows a lockbox as two layered textures: a base chosen by the lockbox's quality and an icon
 * chosen by its theme, both looked up through LockboxManager in Init. ChangeState plays the
 * animation mapped to COLLECTABLE or UNCOLLECTABLE and enables the tooltip only while
 * uncollectable. The tooltip shows a fixed header id and the lockbox's description id, on the side
 * set through TooltipShowSide. Dispose clears both displayed textures and the tooltip receiver.
 */
using gs;
using Talrora.DataModel;
using Talrora.Events;
using Talrora.Managers;
using Talrora.UI;
using Talrora.UI.Tooltips;
using Talrora.Utils;
using System;
using System.Collections.Generic;
using UnityEngine;
using Core;
using TMPro;

namespace Talrora.GameStates.World
{
    public class LockboxWidget : MonoBehaviour, IDisposable
    {
        public static readonly string ASSET_ID = "LockboxWidget";

        public const string STATE_COLLECTABLE = "COLLECTABLE";
        public const string STATE_UNCOLLECTABLE = "UNCOLLECTABLE";

        private const string ANIM_STATE_COLLECTABLE = "UI_Lockbox_Widget_Collectable";
        private const string ANIM_STATE_UNCOLLECTABLE = "UI_Lockbox_Widget_Uncollectable";

        [Tooltip("The texture that will hold base lockbox icon representing the quality level.")]
        [SerializeField]
        [Header("UI Variables")]
        UIAsyncTexture lockboxBaseTexture;

        [Tooltip("The texture that will hold the theme icon for the lockbox.")]
        [SerializeField]
        UIAsyncTexture lockboxThemeIconTexture;

        [Tooltip("A container used to scale the widget to the appropriate size for the UI it fits in.")]
        [SerializeField]
        UIWidget lockboxScaleContainer;

        [Tooltip("An animation object used to switch visual states.")]
        [SerializeField]
        Animation lockboxAnimation;
        /// <summary>
        /// ChangeState accepts only these two states; any other value leaves state and animation
        /// unchanged.
        /// </summary>
        static Dictionary<string, string> stateToAnimStateMap = new Dictionary<string, string>()
        {
            { STATE_COLLECTABLE, ANIM_STATE_COLLECTABLE },
            { STATE_UNCOLLECTABLE, ANIM_STATE_UNCOLLECTABLE }
        };

        [Tooltip("An animation proxy used to drive/monitor animations.")]
        [SerializeField]
        AnimatorProxy lockboxAnimatorProxy;

        [Tooltip("A tooltipe receiver used to display a lockbox description.")]
        [SerializeField]
        TooltipReceiver tooltipReceiver;

        private Transform cachedTransform;

        private string lockboxId;
        private LockboxDef lockboxDef;
        private LockboxThemeDef lockboxThemeDef;
        private LockboxQualityDef lockboxQualityDef;

        private string currentState;

        /// <summary>
        /// Side used by OnShowTooltip; it holds the enum's default until set through
        /// TooltipShowSide.
        /// </summary>
        private TooltipManager.TooltipShowSide tooltipShowSide;

        /// <summary>
        /// When no def is found for the id, both textures keep their current assets and the tooltip
        /// shows nothing, but the state animation still plays.
        /// </summary>
        public void Init(string lockboxId, string state = STATE_UNCOLLECTABLE)
        {
            this.lockboxId = lockboxId;
            this.currentState = state;
            this.cachedTransform = this.transform;

            lockboxDef = LockboxManager.GetLockboxDef(lockboxId);

            if (lockboxDef != null)
            {
                // The quality and theme defs are used without a null check, so both must exist
                // whenever the lockbox def does.
                lockboxQualityDef = LockboxManager.GetLockboxQualityDef(lockboxDef.QualityId);
                lockboxBaseTexture.TextureAssetId = lockboxQualityDef.SpriteAssetId;
            }


            if (lockboxDef != null)
            {
                lockboxThemeDef = LockboxManager.GetLockboxThemeDef(lockboxDef.ThemeId);
                lockboxThemeIconTexture.TextureAssetId = lockboxThemeDef.SpriteAssetId;
            }

            if (tooltipReceiver != null)
            {
                tooltipReceiver.Init();
                tooltipReceiver.ShowTooltipEvent = this.OnShowTooltip;
            }

            // The initial state is applied through ChangeState, so an unknown state leaves
            // currentState set but plays no animation.
            this.ChangeState(currentState);
        }

        /// <summary>
        /// Clears the displayed textures directly rather than their asset ids. The receiver is
        /// nulled so a second Dispose skips it.
        /// </summary>
        public void Dispose()
        {
            this.lockboxBaseTexture.mainTexture = null;
            this.lockboxThemeIconTexture.mainTexture = null;

            if (tooltipReceiver != null)
            {
                tooltipReceiver.Dispose();
                tooltipReceiver = null;
            }
        }

        public void ChangeState(string state)
        {
            if (stateToAnimStateMap.ContainsKey(state))
            {
                currentState = state;
                lockboxAnimation.Play(stateToAnimStateMap[state]);

                if (tooltipReceiver != null)
                {
                    // The tooltip is on only while uncollectable; a collectable lockbox shows
                    // none.
                    tooltipReceiver.enabled = currentState == STATE_UNCOLLECTABLE;
                }
            }
        }

        private void OnShowTooltip(GameObject tooltipTarget)
        {
            if (lockboxDef == null) {
                return;
            }

            // The header uses the fixed id "lockbox", and the body uses the def's description id.
            PropertyContainer tooltipData = new PropertyContainer();
            tooltipData.Add(new PropertyContainer.Property("header_loc_id", "lockbox"));
            tooltipData.Add(new PropertyContainer.Property("body_loc_id", lockboxDef.DescriptionStringId));

            TooltipManager.ShowTooltip(
                TooltipManager.TooltipType.HEADER_BODY,
                tooltipShowSide,
                this.transform,
                tooltipData
            );
        }

        public Transform CachedTransform { get { return cachedTransform; } }
        public string LockboxId { get { return lockboxId; } }
        public TooltipManager.TooltipShowSide TooltipShowSide
        {
            get { return tooltipShowSide; }
            set { tooltipShowSide = value; }
        }
    }
}
