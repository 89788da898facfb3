using UnityEngine;

namespace Talrora.GameStates.World.Jiggle {
	/// <summary>
	/// This component takes one or more other JiggleableMonoBehaviours as part of its context and forwards all Jiggle
	/// actions to these behaviours. This allows a single object to be able to react in multiple ways to a single jiggle.
	/// </summary>
	public class JiggleableMultiBehaviourProxy : JiggleableMonoBehaviour {
		
		[Tooltip("List of components that react to a jiggle")]
		[SerializeField]
		private JiggleableMonoBehaviour[] responders = new JiggleableMonoBehaviour[0];

		public override void Jiggle(RaycastHit? hit)
		{
			// Forwards to each responder in array order. An empty array makes a jiggle do nothing.
			foreach (JiggleableMonoBehaviour responder in responders) {
				responder.Jiggle (hit);
			}
		}
	}
}
