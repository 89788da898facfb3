using UnityEngine;
using UnityEngine.UI;

namespace Talrora.DebugConsole
{
	/// <summary>
	/// A tab of the debug console (a clone of the console's default tab item, with a Toggle in the tab toggle
	/// group and a "NameText" label). Clicking it shows the console items of its tab.
	/// </summary>
	public class TabItem : MonoBehaviour
	{
		public string TabName
		{
			get { return transform.FindChild("NameText").GetComponent<Text>().text; }
		}

		/// <summary>Wired to the tab's toggle/button: selects this tab.</summary>
		public void OnTabClicked()
		{
			DebugConsole.Instance.SelectTab(this);
		}
	}
}
