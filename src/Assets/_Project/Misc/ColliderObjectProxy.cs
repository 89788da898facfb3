/*
 * Component that only holds a public reference to another GameObject.
 */
using UnityEngine;

namespace Talrora.Misc
{
	public class ColliderObjectProxy : MonoBehaviour
	{
		[SerializeField] public GameObject ColliderObject;
	}
}
