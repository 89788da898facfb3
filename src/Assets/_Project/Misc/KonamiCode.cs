using UnityEngine;
using Talrora.UI.Views;

namespace Talrora.Misc
{
	public class KonamiCode : MonoBehaviour 
	{	
	}
}
