/*
 * Abstract component base; every subclass must implement Scrub, returning a bool.
 */
using UnityEngine;

namespace Talrora.Misc
{
	public abstract class GameObjectProxy : MonoBehaviour
	{
		public abstract bool Scrub();
	}
}
