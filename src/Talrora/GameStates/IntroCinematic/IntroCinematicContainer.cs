using CinemaDirector;
using Core;
using UnityEngine;

namespace Talrora.GameStates.IntroCinematic
{
	/// <summary>
	/// Container of the IntroCinematic state (prefab "IntroCinematicContainer"): holds the intro cutscene.
	/// </summary>
	public class IntroCinematicContainer : BaseGameStateContainer
	{
		[SerializeField] Cutscene cutscene;

		public Cutscene Cutscene
		{
			get { return cutscene; }
		}
	}
}
