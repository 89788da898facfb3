/*
 * Base for commands that steer the camera from command data. Start reads camera names, offsets,
 * duration, distance and field of view, and may switch to another camera. Subclasses then call the
 * focus or follow helpers. These helpers branch on whether the active camera is a WorldCamera
 * (distance-based) or a NarrativeCamera (offset, rotation and fov). Complete switches back to the
 * return camera and restores the quest log colliders before running the base completion.
 */
namespace Talrora.Command
{

    using System;
    using System.Collections.Generic;

    using Talrora.Managers;
    using Talrora.GameStates.World;
    using Talrora.GameStates.World.Buildings;

    using UnityEngine;

    using gs;
    using gs.data;

    /// <summary>
    /// Disables quest log colliders for the command's lifetime. Complete restores them.
    /// </summary>
    public class BaseCameraModifierCommand : BaseCommand
    {

        public const string SWITCH_TO_CAMERA_KEY = "switch-to-camera";
        public const string RETURN_TO_CAMERA_KEY = "return-to-camera";
        public const string POSITION_OFFSET_KEY = "position-offset";
        public const string ROTATION_OFFSET_KEY = "rotation-offset";
        public const string FOV_KEY = "fov";

        protected string switchToCamera;
        protected string returnToCamera;
        protected Vector3 positionOffset;
        protected Vector3 rotationOffset;
        /// <summary>
        /// -1 marks duration, distance and fov as not supplied by the data.
        /// </summary>
        protected float duration = -1f;
        protected float distance = -1f;
        protected float fov = -1f;

        public override void Start()
        {

            WorldUI.Instance.QuestLogView.DisableColliders();

            // The current field values act as defaults, so a subclass that presets a camera name
            // keeps it when the data omits the key.
            this.switchToCamera = this.data.Opt<string>(SWITCH_TO_CAMERA_KEY, this.switchToCamera);
            this.returnToCamera = this.data.Opt<string>(RETURN_TO_CAMERA_KEY, this.returnToCamera);

            duration = this.data.Opt<float>(DURATION_KEY, -1f);
            distance = this.data.Opt<float>(DISTANCE, -1f);

            // Without an explicit fov, the active camera's current field of view is kept.
            fov = this.data.Opt<float>(FOV_KEY, CameraManager.ActiveCamera.Camera.fieldOfView);

            string positionOffsetValue = this.data.Opt<string>(POSITION_OFFSET_KEY);
            // A malformed vector string only logs a warning and the command carries on.
            if (!string.IsNullOrEmpty(positionOffsetValue) && !Core.MathUtils.TryParseVector(positionOffsetValue, out positionOffset))
            {
                logger.Warn("Could not parse value for key '{0}', data: {1}", POSITION_OFFSET_KEY, this.data.Stringify());
            }

            string rotationOffsetValue = this.data.Opt<string>(ROTATION_OFFSET_KEY);
            if (!string.IsNullOrEmpty(rotationOffsetValue) && !Core.MathUtils.TryParseVector(rotationOffsetValue, out rotationOffset))
            {
                logger.Warn("Could not parse value for key '{0}', data: {1}", ROTATION_OFFSET_KEY, this.data.Stringify());
            }

            if (!string.IsNullOrEmpty(this.switchToCamera))
            {
                CameraManager.SwitchActiveCamera(this.switchToCamera, this.returnToCamera);

                // For the narrative camera with no explicit distance, the offset's length is used:
                // an offset of (3, 4, 0) gives a distance of 5.
                if (this.switchToCamera == "narrative" && distance == -1f)
                {
                    distance = this.positionOffset.magnitude;
                }
            }
        }

        /// <summary>
        /// When the narrative camera will hand back to "world", ClampValuesToBounds overwrites the
        /// positionOffset, rotationOffset and fov fields. Later focus calls on this command then
        /// use the clamped values.
        /// </summary>
        protected void FocusOnTarget(GameObject target)
        {

            if (CameraManager.ActiveCamera is WorldCamera)
            {
                CameraManager.ActiveCamera.FocusOnTarget(target, this.distance, this.duration);
            }
            else if (CameraManager.ActiveCamera is NarrativeCamera)
            {
                if (returnToCamera == "world")
                {
                    WorldCamera.ActiveInstance.ClampValuesToBounds(target.transform.position, this.positionOffset, out this.positionOffset, out this.rotationOffset, out this.fov);
                }

                CameraManager.ActiveCamera.FocusOnTarget(target, this.positionOffset, this.rotationOffset, this.fov, this.duration);
            }
            else
            {
                logger.Error("CameraManager.ActiveCamera is null or the type is unsupported by this Command.");
            }
        }

        protected void FocusOnTarget(Vector3 target)
        {
            if (CameraManager.ActiveCamera is WorldCamera)
            {
                CameraManager.ActiveCamera.FocusOnTarget(target, this.distance, this.duration);
            }
            else if (CameraManager.ActiveCamera is NarrativeCamera)
            {
                if (returnToCamera == "world")
                {
                    WorldCamera.ActiveInstance.ClampValuesToBounds(target, this.positionOffset, out this.positionOffset, out this.rotationOffset, out this.fov);
                }

                CameraManager.ActiveCamera.FocusOnTarget(target, this.positionOffset, this.rotationOffset, this.fov, this.duration);
            }
            else
            {
                logger.Error("CameraManager.ActiveCamera is null or the type is unsupported by this Command.");
            }
        }

        /// <summary>
        /// Returns false only when no centroid can be found. An unsupported camera type logs an
        /// error but still returns true. Uses the passed distance and duration instead of the
        /// fields for both camera kinds.
        /// </summary>
        protected bool TryFocusOnTargets(List<GameObject> targets, float focusDistance, float focusDuration)
        {
            Vector3 target;
            if (!TryFindCentroidOfTargets(targets, out target))
            {
                return false;
            }

            if (CameraManager.ActiveCamera is WorldCamera)
            {
                CameraManager.ActiveCamera.FocusOnTarget(target, focusDistance, focusDuration);
            }
            else if (CameraManager.ActiveCamera is NarrativeCamera)
            {
                if (returnToCamera == "world")
                {
                    WorldCamera.ActiveInstance.ClampValuesToBounds(target, this.positionOffset, out this.positionOffset, out this.rotationOffset, out this.fov);
                }

                CameraManager.ActiveCamera.FocusOnTarget(target, this.positionOffset, this.rotationOffset, fov, focusDuration);
            }
            else
            {
                logger.Error("CameraManager.ActiveCamera is null or the type is unsupported by this Command.");
            }

            return true;
        }

        /// <summary>
        /// Averages the targets' world positions. Targets at (0,0,0) and (4,0,2) give (2,0,1). A
        /// null or empty list returns false with the centroid at zero.
        /// </summary>
        protected bool TryFindCentroidOfTargets(List<GameObject> targets, out Vector3 centroid)
        {
            centroid = Vector3.zero;

            if (targets == null)
            {
                return false;
            }

            int targetCount = 0;
            for(int index = 0; index < targets.Count; index++)
            {
                targetCount++;
                centroid += targets[index].transform.position;
            }

            if(targetCount > 0)
            {
                centroid = centroid / (float)targetCount;
            }

            return (targetCount > 0);
        }

        /// <summary>
        /// Strips whitespace inside the caller's array in place and skips ids with no building.
        /// Returns null, not an empty list, when nothing resolves or no ids are given.
        /// </summary>
        public List<GameObject> GetBuildingTargets(string[] buildingIds)
        {
            List<GameObject> targets = null;

            if (buildingIds == null || buildingIds.Length == 0)
            {
                logger.Error("Missing building ids.");
                return null;
            }

            for(int buildingIndex = 0; buildingIndex < buildingIds.Length; buildingIndex++)
            {
                // strip any whitespaces
                buildingIds[buildingIndex] = System.Text.RegularExpressions.Regex.Replace(buildingIds[buildingIndex], @"\s+", string.Empty); 

                BaseBuilding target = BuildingManager.GetBuilding(buildingIds[buildingIndex]);
                if (target == null)
                {
                    continue;
                }

                if (targets == null)
                {
                    targets = new List<GameObject>();
                }

                targets.Add(target.gameObject);
            }

            return targets;
        }

        protected void FollowTarget(GameObject target)
        {
            // A null target is ignored without logging. Unlike the focus helpers, the narrative
            // branch does no bounds clamping.
            if (target != null)
            {
                if (CameraManager.ActiveCamera is WorldCamera)
                {
                    CameraManager.ActiveCamera.FollowTarget(target, this.distance, this.duration);
                }
                else if (CameraManager.ActiveCamera is NarrativeCamera)
                {
                    CameraManager.ActiveCamera.FollowTarget(target, this.positionOffset, this.rotationOffset, fov, duration);
                }
                else
                {
                    logger.Error("CameraManager.ActiveCamera is null or the type is unsupported by this Command.");
                }
            }
        }

        public override void Complete()
        {
            // The camera switch happens before base.Complete, so the completion callback runs with
            // the return camera already active.
            if (!string.IsNullOrEmpty(this.returnToCamera))
            {
                CameraManager.SwitchActiveCamera(this.returnToCamera);
            }

            if (WorldUI.Instance != null && WorldUI.Instance.QuestLogView != null)
            {
                WorldUI.Instance.QuestLogView.ReturnCollidersToPreviousState();
            }

            base.Complete();
        }
    }
}
