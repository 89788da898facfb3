/*
 * Holds two serialized weight lists for fidget animations, one for idle and one for active idle.
 * The properties return the lists themselves, so callers can change the stored data.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Talrora.Misc
{
	public class FidgetAnimationWeights : MonoBehaviour
	{
		public const int DEFAULT_FIDGET_ANIMATION_WEIGHT = 100;

		/// <summary>
		/// The defaults put all weight on the first of four entries: 100, 0, 0, 0.
		/// </summary>
		[SerializeField] private List<float> idleFidgetAnimationWeights = new List<float>() { DEFAULT_FIDGET_ANIMATION_WEIGHT, 0, 0, 0 };
		[SerializeField] private List<float> idleActiveFidgetAnimationWeights = new List<float>() { DEFAULT_FIDGET_ANIMATION_WEIGHT, 0, 0, 0 };

		public List<float> IdleFidgetAnimationWeights
		{
			get { return idleFidgetAnimationWeights; }
		}

		public List<float> IdleActiveFidgetAnimationWeights
		{
			get { return idleActiveFidgetAnimationWeights; }
		}
	}
}
