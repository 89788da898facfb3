/*
 * Declares a component type with no fields or methods.
 */
using UnityEngine;

namespace Talrora.Misc
{
	public class KonamiCode : MonoBehaviour 
	{	
	}
}
