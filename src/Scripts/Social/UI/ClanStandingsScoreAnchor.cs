/*
 * Each LateUpdate, places this object at the rider container's world x plus riderOffset, but never
 * left of leftAnchor.
 */
using UnityEngine;

namespace Talrora.Social
{
	public class ClanStandingsScoreAnchor : MonoBehaviour
	{
		[SerializeField]
		private UIWidget riderContainer;

		[SerializeField]
		private float riderOffset;

		[SerializeField]
		private float leftAnchor;

		void LateUpdate()
		{
			SetX(riderContainer.transform.position.x + this.riderOffset);
			// The clamp runs after following, so the minimum takes precedence.
			if (this.transform.position.x < leftAnchor)
			{
				SetX(leftAnchor);
			}
		}

		private void SetX(float x)
		{
			Vector3 position = this.transform.position;
			position.x = x;
			this.transform.position = position;
		}
	}
}
