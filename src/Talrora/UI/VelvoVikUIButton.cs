using UnityEngine;

namespace Talrora.UI
{
	/// <summary>The game's NGUI button: a UIButton whose tap animations are run by its VelvoVikUIButtonStateMachine.</summary>
	public class VelvoVikUIButton : UIButton
	{
		private VelvoVikUIButtonStateMachine stateMachine;

		public VelvoVikUIButtonStateMachine VelvoVikUIButtonStateMachine
		{
			get
			{
				if (stateMachine == null)
				{
					stateMachine = GetComponent<VelvoVikUIButtonStateMachine>();
					if (stateMachine == null)
					{
						stateMachine = gameObject.AddComponent<VelvoVikUIButtonStateMachine>();
					}
				}
				return stateMachine;
			}
		}
	}
}
