/*
 * Drives the camera's zoom from one value t, where 0 means the near setup and 1 the far one. Each
 * zoom curve maps t to a blend between near and far values for the local position, the pitch and
 * the field of view. SetT and SnapToScroll only change t, possibly through a LeanTween, and
 * dispatch CAMERA_ZOOM_CHANGED. UpdateDistance then applies t to the transform, bending it to
 * follow vertical moves of the parent. Scroll limits and pinch elasticity can be overridden from
 * the debug console while the active WorldCamera uses debug settings.
 */
using UnityEngine;
using Core;
using System;
using Talrora.DebugConsole;

namespace Talrora.GameStates.World
{
    [RequireComponent(typeof(Camera))]
    [ExecuteInEditMode]
    public class CameraZoomController : MonoBehaviour
    {
        /// <summary>
        /// Largest change to t that one UpdateTransform call may make when following a parent's
        /// vertical move.
        /// </summary>
        public const float MAX_T_DIFF = .05f;
        /// <summary>
        /// Number of samples ReverseEvaluate takes over [0, 1), and the length of its cached height
        /// array.
        /// </summary>
        public const int MAX_STEPS = 8000;
        /// <summary>
        /// ReverseEvaluateFromTargetWorldPosition splits the scroll range into this many steps.
        /// </summary>
        public const int POSITION_EVAL_CURVE_SAMPLES = 1000;

        // Debug Console entries to override settings
        public const string DEBUG_SCROLL_MIN = "scrollMin";
        public const string DEBUG_SCROLL_MAX = "scrollMax";
        public const string DEBUG_MIN_PINCH_ELASTICITY = "minPinchElasticity";
        public const string DEBUG_MAX_PINCH_ELASTICITY = "maxPinchElasticity";
        public const string DEBUG_ELASTIC_SNAP_TIME = "pinchElasticSnapTime";

        [SerializeField]
        Camera cam;

        [SerializeField]
        float t;

        [SerializeField, Space]
        float scrollMin;

        [SerializeField]
        float scrollMax;

        [SerializeField, Space]
        Vector3 nearZoom;

        [SerializeField]
        Vector3 farZoom;

        [SerializeField]
        AnimationCurve zoomCurve;

        [SerializeField, Space]
        float nearPitch;

        [SerializeField]
        float farPitch;

        [SerializeField]
        AnimationCurve pitchCurve;

        [SerializeField, Space]
        float nearFOV;

        [SerializeField]
        float farFOV;

        [SerializeField]
        AnimationCurve fovCurve;


        [SerializeField, Tooltip("How to convert the current 'T' value to a global jiggle scale")]
        private Core.MathNS.LinearFunction tToJiggleFunc;

        /// <summary>
        /// The t last applied in play mode, used to skip work when t has not changed.
        /// </summary>
        float localT;
        /// <summary>
        /// Camera heights cached per sample index; an entry of 0 counts as not yet computed, so
        /// such entries are evaluated again on every call.
        /// </summary>
        float[] yArray;

        /// <summary>
        /// Parent height this call, parent height last call, and the difference between them.
        /// </summary>
        float curParentY, prevParentY, delta;

        [Header("Zoom Elasticity"), SerializeField, Tooltip("How much further the zoom will go IN on a pinch")]
        float minPinchElasticity = .1f;

        [SerializeField, Tooltip("How much further the zoom will go OUT on a pinch")]
        float maxPinchElasticity = .1f;

        [SerializeField, Tooltip("How long the snap will take")]
        float pinchElasticSnapTime = .1f;

        public float T { get { return t; } }
        /// <summary>
        /// Uses the configured function when one is assigned, otherwise returns t unchanged.
        /// </summary>
        public float JiggleAmount { get { return tToJiggleFunc != null ? tToJiggleFunc.Evaluate(t) : t; } }

        public void SetT(float newT, float duration, bool clampToScroll, bool rubberbandOnComplete)
        {
            // Cancelling first lets a new request override any zoom tween still running on this
            // object.
            LeanTween.cancel(gameObject);

            if (clampToScroll)
            {
                // The allowed range reaches past the scroll limits by the elasticities, e.g.
                // ScrollMin 0.2 with MinPinchElasticity 0.1 gives a lower bound of 0.1.
                newT = Mathf.Clamp(newT, ScrollMin - MinPinchElasticity, ScrollMax + MaxPinchElasticity);
            }

            if (duration <= 0)
            {
                // An immediate set dispatches no CAMERA_ZOOM_CHANGED event.
                t = newT;
            }
            else
            {
                LeanTween.value(gameObject, t, newT, duration)
                     .setOnUpdate((float x) =>
                     {
                         t = x;
                         GlobalEventDispatcher.DispatchEvent("CAMERA_ZOOM_CHANGED", null);
                     })
                     .setOnComplete((object x) =>
                     {
                         if (rubberbandOnComplete)
                         {
                             // Pulls an overshoot from an elastic pinch back inside the scroll
                             // range.
                             SnapToScroll();
                             GlobalEventDispatcher.DispatchEvent("CAMERA_ZOOM_CHANGED", null);
                         }
                     })
                     .setEase(LeanTweenType.easeOutQuad);
            }
        }

        public void SnapToScroll()
        {
            float clampedT = Mathf.Clamp(t, ScrollMin, ScrollMax);

            if (clampedT != t)
            {
                // Passes false for both flags, so the snap cannot overshoot again or start another
                // snap on completion; a snap time of 0 or less sets t at once.
                SetT(clampedT, PinchElasticSnapTime, false, false);
            }
        }


        public void UpdateDistance()
        {
            curParentY = transform.parent.position.y;
            // Change in the parent's height since the previous call, passed on so the zoom can
            // follow vertical moves.
            delta = curParentY - prevParentY;
            prevParentY = curParentY;
            // Keeps t within the curves' [0, 1] domain even after an elastic set pushed it
            // outside.
            t = Mathf.Clamp01(t);

            if (Application.isPlaying)
            {
                // In play mode nothing is applied while t is unchanged, even if the parent moved;
                // in edit mode the transform is always refreshed.
                if (Mathf.Approximately(t, localT))
                {
                    return;
                }
            }

            localT = t;
            UpdateTransform(localT, delta);
        }



		/// <summary>
		/// Inverts the zoom height by brute force: it samples t = i / MAX_STEPS and returns the
		/// sample whose height is closest to targetY, the earliest one on ties.
		/// </summary>
		public float ReverseEvaluate (float targetY, AnimationCurve curve, float tolerance = .0001f)
		{
			if (yArray == null)
			{
				// Allocated on first use only; cached heights reflect nearZoom, farZoom and
				// zoomCurve as they were when each entry was computed.
				yArray = new float[MAX_STEPS];
			}

			float result = 0;
			float minY = float.MaxValue;

            for (int i = 0; i < MAX_STEPS; i++)
            {
                float curT = i * (1f / MAX_STEPS);

                if (yArray[i] == 0)
                {
                    Vector3 pos = Vector3.Lerp(nearZoom, farZoom, zoomCurve.Evaluate(curT));
                    yArray[i] = pos.y;
                }

                if (Mathf.Abs(targetY - yArray[i]) < minY)
                {
                    minY = Mathf.Abs(targetY - yArray[i]);
                    result = curT;
                }
            }

			return result;
		}

        /// <summary>
        /// Walks t upward from ScrollMin and stops at the first sample that moves farther from the
        /// target, so it finds the first local minimum of the distance. With ScrollMin 0 and
        /// ScrollMax 1 the step is 0.001. If ScrollMax is not above ScrollMin, the loop does not
        /// run and ScrollMin is returned.
        /// </summary>
        public float ReverseEvaluateFromTargetWorldPosition(Vector3 lookAtPosition, Vector3 targetWorldPosition)
        {
            float sMin = ScrollMin;
            float sMax = ScrollMax;
            float step = (sMax - sMin) / POSITION_EVAL_CURVE_SAMPLES;
            float lastMag = float.MaxValue;
            float result = sMin;

            for (float t = sMin; t < sMax; t+=step)
            {
                Vector3 offset = Vector3.Lerp(nearZoom, farZoom, zoomCurve.Evaluate(t));
                Vector3 dest = lookAtPosition + offset;

                var mag = (dest - targetWorldPosition).sqrMagnitude;


                if (mag < lastMag)
                {
                    result = t;
                    lastMag = mag;
                }
                else
                {
                    break;
                }
            }

            return Mathf.Clamp(result, ScrollMin, ScrollMax);
        }

        public float ScrollMin
        {
            get
            {
                // While the active WorldCamera uses debug settings, the console value for the key
                // is read, with the serialized value passed along.
                if (WorldCamera.ActiveInstance && WorldCamera.ActiveInstance.UseDebugSettings)
                    return DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_SCROLL_MIN, scrollMin);
                else
                    return scrollMin;
            }
        }
        public float ScrollMax
        {
            get
            {
                if (WorldCamera.ActiveInstance && WorldCamera.ActiveInstance.UseDebugSettings)
                    return DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_SCROLL_MAX, scrollMax);
                else
                    return scrollMax;
            }
        }

        #region Transform calc
        public void UpdateTransform(float value, float delta = 0)
        {
            // The t actually applied; it is not written back to the t field.
            float diffedT = value;

            // Ok so, we have a new pos coming in,
            // are we going to change anything because of the N pixels we moved?
            //
            // We need to map back to which T we need to set in order to get this pos.

            if (delta != 0)
            {
                // We'll take our current value.
                // Lerp it,
                // Plus delta.
                // Which give us the T to move the camera.
                Vector3 curCamPos = Vector3.Lerp(nearZoom, farZoom, zoomCurve.Evaluate(value));

                // Height the camera would need to keep the same world height after the parent
                // moved by delta.
                float curPosYMinusDeltaY = curCamPos.y - delta;

                // Now, we have a curve, we want Y.
                // I.e eval = T
                // We want (T)=Y.
                float re = ReverseEvaluate(curPosYMinusDeltaY, zoomCurve);

                // re can be whatever
                // we are unsure if the actual re is what we want
                // so, we'll go within a range of plus or minus
                if (!Mathf.Approximately(diffedT, re))
                {
                    // Limits the correction to MAX_T_DIFF per call, e.g. value 0.5 with re 0.7
                    // applies 0.55.
                    diffedT = Mathf.Clamp(re, diffedT - MAX_T_DIFF, diffedT + MAX_T_DIFF);
                }
            }

            // Position
            if (zoomCurve != null)
            {
                transform.localPosition = Vector3.Lerp(nearZoom, farZoom, zoomCurve.Evaluate(diffedT));
            }

            // Pitch
            if (pitchCurve != null)
            {
                float curT = pitchCurve.Evaluate(diffedT);
                float angle = Mathf.Lerp(nearPitch, farPitch, curT);

                // Only the x angle changes; the other rotation axes are kept as they are.
                Vector3 euler = transform.localEulerAngles;
                euler.x = angle;

                transform.localEulerAngles = euler;
            }

            // FOV
            if (fovCurve != null)
            {
                float fovAngle = Mathf.Lerp(nearFOV, farFOV, fovCurve.Evaluate(diffedT));

                cam.fieldOfView = fovAngle;
            }
        }
        #endregion

        #region Misc utility

        public float NearPitch { get { return nearPitch; } }
        public float FarPitch { get { return farPitch; } }
        public AnimationCurve PitchCurve { get { return pitchCurve; } }

        #endregion

        #region PinchElasticity

        /// <summary>
        /// Added below ScrollMin in the range SetT allows when clamping to scroll.
        /// </summary>
        private float MinPinchElasticity
        {
            get
            {
                if (WorldCamera.ActiveInstance && WorldCamera.ActiveInstance.UseDebugSettings)
                    return DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_MIN_PINCH_ELASTICITY, minPinchElasticity);
                else
                    return minPinchElasticity;
            }
        }

        private float MaxPinchElasticity
        {
            get
            {
                if (WorldCamera.ActiveInstance && WorldCamera.ActiveInstance.UseDebugSettings)
                    return DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_MAX_PINCH_ELASTICITY, maxPinchElasticity);
                else
                    return maxPinchElasticity;
            }
        }

        private float PinchElasticSnapTime
        {
            get
            {
                if (WorldCamera.ActiveInstance && WorldCamera.ActiveInstance.UseDebugSettings)
                    return DebugConsole.DebugConsole.Instance.GetConsoleFloat(DEBUG_ELASTIC_SNAP_TIME, pinchElasticSnapTime);
                else
                    return pinchElasticSnapTime;
            }
        }

        #endregion
    }
}
