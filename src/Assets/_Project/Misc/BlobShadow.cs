/*
 * Moves a shadow object each frame to follow a target's position on selected axes only. By default
 * these are X and Z, so the shadow slides along the ground at its own height. Nothing moves until
 * SetTrackingTransform supplies a target.
 */
using UnityEngine;
using System;

namespace Talrora.Misc
{
	public class BlobShadow : MonoBehaviour
	{
		[Flags]
		public enum TrackingFlags
		{
			X = 1,
			Y = 2,
			Z = 4,
		};

		private TrackingFlags trackingFlags;
		private Transform trackingTransform;

		public void SetTrackingTransform(Transform trackingTransform, TrackingFlags trackingFlags = TrackingFlags.X | TrackingFlags.Z)
		{
			this.trackingTransform = trackingTransform;
			this.trackingFlags = trackingFlags;
		}

		public void Update()
		{
			if (trackingTransform == null)
			{
				return;
			}

			Vector3 trackingPosition = trackingTransform.position;
			Vector3 position = this.transform.position;

			// Each flag is tested on its own; untracked axes keep the shadow's current coordinate.
			if ((trackingFlags & TrackingFlags.X) == TrackingFlags.X)
			{
				position.x = trackingPosition.x;
			}
			if ((trackingFlags & TrackingFlags.Y) == TrackingFlags.Y)
			{
				position.y = trackingPosition.y;
			}
			if ((trackingFlags & TrackingFlags.Z) == TrackingFlags.Z)
			{
				position.z = trackingPosition.z;
			}

			this.transform.position = position;
		}

		public void ResetLayer()
		{
			gameObject.layer = LayerMask.NameToLayer("BlobShadow");
		}
	}
}
