/*
 * Builds one row of the debug console from a JSON item. Init hides all four editor panels under
 * ValuePanel, writes the item's name into the label, then uses the "type" field to activate one
 * editor and hand it the item's "config" object and the change callback. The owning tab and the
 * chosen editor are kept so the console can show rows per tab and reset their editors.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Core;

namespace Talrora.DebugConsole
{
	public class ConsoleItem : MonoBehaviour
	{
		private string type;
		private TabItem owner;
		private BaseValueEditor baseValueEditor;

		public void Init(TabItem owner, JSONObject consoleItemJson, Action<string> stateChangedCallback)
		{
			this.owner = owner;

			// All panels start hidden so only the one matching the type is visible; an
			// unrecognised type leaves every panel hidden and no editor set.
			transform.FindChild("ValuePanel/PropertyValueEditor").gameObject.SetActive(false);
			transform.FindChild("ValuePanel/ToggleEditor").gameObject.SetActive(false);
			transform.FindChild("ValuePanel/DebugConsoleMethodEditor").gameObject.SetActive(false);
			transform.FindChild("ValuePanel/CurrencyEditor").gameObject.SetActive(false);

			type = JSONUtils.String(consoleItemJson, "type", string.Empty);

			transform.FindChildComponent<Text>("NamePanel/NameText").text = JSONUtils.String(consoleItemJson, "name", string.Empty);

			switch (type)
			{
			case "property":
				var propertyValueEditor = transform.FindChildComponent<PropertyValueEditor>("ValuePanel/PropertyValueEditor");
				propertyValueEditor.Init(JSONUtils.Json(consoleItemJson, "config"), stateChangedCallback);
				propertyValueEditor.gameObject.SetActive(true);
				baseValueEditor = propertyValueEditor;
				break;
			case "toggle":
				var toggleEditor = transform.FindChildComponent<ToggleEditor>("ValuePanel/ToggleEditor");
				toggleEditor.Init(JSONUtils.Json(consoleItemJson, "config"), stateChangedCallback);
				toggleEditor.gameObject.SetActive(true);
				baseValueEditor = toggleEditor;
				break;
			case "action":
				var debugConsoleMethodEditor = transform.FindChildComponent<DebugConsoleMethodEditor>("ValuePanel/DebugConsoleMethodEditor");
				debugConsoleMethodEditor.Init(JSONUtils.Json(consoleItemJson, "config"), stateChangedCallback);
				debugConsoleMethodEditor.gameObject.SetActive(true);
				baseValueEditor = debugConsoleMethodEditor;
				break;
			case "currency":
				var currencyEditor = transform.FindChildComponent<CurrencyEditor>("ValuePanel/CurrencyEditor");
				currencyEditor.Init(JSONUtils.Json(consoleItemJson, "config"), stateChangedCallback);
				currencyEditor.gameObject.SetActive(true);
				baseValueEditor = currencyEditor;
				break;
			}
		}

		private void UpdateProperty()
		{
		}

		/// <summary>
		/// Tab this row belongs to; the console compares it with the selected tab to decide whether
		/// the row is visible.
		/// </summary>
		public TabItem Owner 
		{
			get
			{
				return owner;
			}
		}

		public BaseValueEditor BaseValueEditor 
		{
			get
			{
				return baseValueEditor;
			}
		}
	}
}
