/*
 * Keeps a registry of scene cameras keyed by string id and tracks which one is active, so only one
 * camera is enabled at a time. Init looks up each type listed in CameraTypeMap in the scene,
 * registers what it finds and then activates the world camera. Switching hands the old camera's
 * view to the new one through CopyFrom. It also points the follow camera and the sprite draw-order
 * root at the new Unity camera. Dispose empties the registry and the active camera, so Init must
 * run again before cameras can be found.
 */
using gs;
using gs.log;
using Talrora.GameStates.World;
using Talrora.Misc;
using Talrora.Rendering.Sprites;
using Talrora.Utils;
using System.Collections.Generic;

using System;
namespace Talrora.Managers
{
	public static class CameraManager
	{
		private static Logger logger = LoggerFactory.GetLogger<Talrora.Utils.DefaultLogger>();

		public const string CAMERA_ID_WORLD = "world";
		public const string CAMERA_ID_NARRATIVE = "narrative";

		/// <summary>
		/// Maps unique camera id's to BaseCamera types
		/// </summary>
		public static Dictionary<string, Type> CameraTypeMap = new Dictionary<string, Type>()
		{
			{ CAMERA_ID_WORLD, typeof(WorldCamera) },
			{ CAMERA_ID_NARRATIVE, typeof(NarrativeCamera) }
		};

		private static Dictionary<string, BaseCamera> cameraMap = new Dictionary<string, BaseCamera>();

		private static BaseCamera activeCamera = null;
		public static BaseCamera ActiveCamera
		{
			get
			{
				// Falls back to the world camera when nothing is active yet. Before Init has
				// registered it, GetCamera logs an error and this returns null.
				if (activeCamera == null)
				{
					activeCamera = GetCamera(CAMERA_ID_WORLD);
				}

				return activeCamera;
			}
		}

		private static CameraFollowCamera followCamera = null;
		
		public static void Init()
		{
			foreach (string id in CameraTypeMap.Keys)
			{
				// Takes the first object of the mapped type found in the scene. A missing one is
				// logged and left out of the registry, so later lookups of its id fail.
				UnityEngine.Object result = UnityEngine.Object.FindObjectOfType(CameraTypeMap[id]);

				if (result != null && result is BaseCamera)
				{
					RegisterCamera(id, result as BaseCamera);
				}
				else
				{
					logger.Error("Could not find a BaseCamera in the scene of type '{0}'!", CameraTypeMap[id]);
				}
			}

			followCamera = UnityEngine.Object.FindObjectOfType<CameraFollowCamera>();

			SwitchActiveCamera(CAMERA_ID_WORLD);
		}

		public static void Dispose()
		{
			if (cameraMap != null)
			{
				cameraMap.Clear();
			}

			activeCamera = null;
		}
		
		public static void RegisterCamera(string cameraId, BaseCamera baseCamera)
		{
			if (cameraMap.ContainsKey(cameraId))
			{
				logger.Warn("The camera map already contains a camera stored with cameraId '{0}'. It will be overriden with the new camera.", cameraId);
			}

			cameraMap[cameraId] = baseCamera;
		}

		public static void SwitchActiveCamera(string cameraId, string stayWithinBoundsCameraId = null)
		{
			BaseCamera newCamera = null;

			if (!cameraMap.TryGetValue(cameraId, out newCamera))
			{
				logger.Error("Couldn't find camera with id '{0}'!", cameraId);
				return;
			}

			BaseCamera stayWithinBoundsCamera = null;

			// A bounds id that is given but unknown stops the switch entirely rather than
			// switching without bounds. A null or empty id just passes a null bounds camera.
			if (!String.IsNullOrEmpty(stayWithinBoundsCameraId) && !cameraMap.TryGetValue(stayWithinBoundsCameraId, out stayWithinBoundsCamera))
			{
				logger.Error("Couldn't find bounds camera with id '{0}'!", stayWithinBoundsCameraId);
				return;
			}

			SwitchActiveCamera(newCamera, stayWithinBoundsCamera);
		}

		public static void SwitchActiveCamera(BaseCamera newCamera, BaseCamera stayWithinBoundsCamera = null)
		{
			if (newCamera == null)
			{
				logger.Error("Trying to switch the active camera to null!");
				return;
			}

			if (activeCamera == newCamera)
			{
				return;
			}

			BaseCamera oldCamera = activeCamera;

			activeCamera = newCamera;
			// The new camera is enabled before the old one is disabled. State is copied only when
			// there was a previous camera, so the first switch after Init or Dispose copies
			// nothing.
			activeCamera.Camera.enabled = true;
			
			if (oldCamera != null)
			{
				oldCamera.Camera.enabled = false;
	
				newCamera.CopyFrom(oldCamera, stayWithinBoundsCamera);
			}

			if (followCamera != null)
			{
				followCamera.TargetCamera = newCamera.Camera;
			}

			if (SpriteDrawOrderRoot.Instance != null)
			{
				SpriteDrawOrderRoot.Instance.Camera = newCamera.Camera;
			}
		}

		public static BaseCamera GetCamera(string cameraId)
		{
			BaseCamera result = null;

			if (!cameraMap.TryGetValue(cameraId, out result))
			{
				logger.Error("Could not find camera with id '{0}'!", cameraId);
				return null;
			}

			return result;
		}

		public static void UnFollowAllTargets()
		{
			foreach (BaseCamera baseCamera in cameraMap.Values)
			{
				baseCamera.UnFollowTarget();
			}
		}
	}
}
