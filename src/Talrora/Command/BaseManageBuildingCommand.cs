/*
 * Base for commands that put specific buildings, listed in the "building-ids" data value, under
 * player management. Start runs the camera setup, reads focus settings that default to the generic
 * duration and distance, and disables all colliders on the owning action. A missing id list fails
 * the command. FocusOnBuildings moves the camera to the buildings' centroid and switches to the
 * "world" camera once the focus duration has passed.
 */
namespace Talrora.Command
{
    using System;
    using System.Collections.Generic;

    using Talrora.Managers;
    using UnityEngine;
    using Core;

    using gs;
    using gs.data;

    public class BaseManageBuildingCommand : BaseCameraModifierCommand
    {
        public const string ALLOW_EXIT_KEY = "allow-exit";
        public const string FOCUS_DURATION_KEY = "focus-duration";
        public const string FOCUS_DISTANCE_KEY = "focus-distance";

        protected string[] buildingIds;
        protected bool allowExitingManagement;
        protected float focusDistance = -1f;
        protected float focusDuration = -1f;

        public override void Start()
        {
            base.Start();

            // Both values fall back to the duration and distance read by base.Start, which are -1
            // when absent.
            this.focusDuration = this.data.Opt<float>(FOCUS_DURATION_KEY, duration);
            this.focusDistance = this.data.Opt<float>(FOCUS_DISTANCE_KEY, distance);

            // Colliders are disabled before the id check. FailedComplete then restores them on the
            // error path.
            action.DisableAllColliders();

            this.buildingIds = SplitParamOnCommas(BUILDING_IDS_KEY);
            if (this.buildingIds == null || this.buildingIds.Length == 0)
            {
                logger.Error("Missing building ids");
                this.FailedComplete();
                return;
            }

            allowExitingManagement = this.data.Opt<bool>(ALLOW_EXIT_KEY, false);
        }

        /// <summary>
        /// Replaces the default AutoRun, so it only parses the ids and does not complete.
        /// Subclasses must call Complete themselves.
        /// </summary>
        public override void AutoRun()
        {
            this.buildingIds = SplitParamOnCommas(BUILDING_IDS_KEY);
            if (this.buildingIds == null || this.buildingIds.Length == 0)
            {
                logger.Error("Missing building ids");
                return;
            }
        }

        protected void FocusOnBuildings()
        {
            List<GameObject> targets = GetBuildingTargets(this.buildingIds);

            bool foundTargets = TryFocusOnTargets(targets, this.focusDistance, this.focusDuration);
            // With no resolvable buildings there is nothing to focus on, so the command completes.
            if (!foundTargets)
            {
                Complete();
                return;
            }

            DelayedCallController.DelayCall(this.focusDuration, new Action(this.OnFocusComplete));
        }

        void OnFocusComplete()
        {
            CameraManager.SwitchActiveCamera("world");
        }

        /// <summary>
        /// True while at least one listed id still resolves to a building, which is how subclasses
        /// notice buildings being removed.
        /// </summary>
        protected bool BuildingsExist()
        {
            return BuildingManager.GetBuildings(this.buildingIds).Count > 0;
        }

        /// <summary>
        /// Restores the action's colliders first, then completes, which also undoes the camera and
        /// quest log changes.
        /// </summary>
        protected virtual void FailedComplete()
        {
            this.action.ReturnCollidersToPreviousState();

            this.Complete();
        }
    }

}
