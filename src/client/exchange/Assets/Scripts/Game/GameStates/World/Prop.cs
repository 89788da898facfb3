/*
 * Empty MonoBehaviour component with no behaviour of its own.
 */
using gs;
using Talrora.DataModel;
using Talrora.GameStates.World.Buildings;
using UnityEngine;

namespace Talrora.GameStates.World
{
	public class Prop : MonoBehaviour
	{
	}
}
