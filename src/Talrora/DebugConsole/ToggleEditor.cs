/*
 * Binds a Unity Toggle to a boolean debug-console property. Init registers the property with its
 * default and shows the stored value. User changes write the toggle's state back, and SetValue
 * moves the toggle and stores the value at once.
 */
using System;
using Core;
using UnityEngine.UI;

namespace Talrora.DebugConsole
{
	/// <summary>A boolean console property ("property-name", "property-default-value") shown as a toggle.</summary>
	public class ToggleEditor : BaseValueEditor
	{
		private Toggle toggle;
		private string propertyName;
		private bool defaultValue;

		public override void Init(JSONObject configJson, Action<string> stateChangedCallback)
		{
			base.Init(configJson, stateChangedCallback);

			toggle = transform.FindChildComponent<Toggle>("Toggle");
			propertyName = JSONUtils.String(configJson, "property-name", string.Empty);
			defaultValue = JSONUtils.Boolean(configJson, "property-default-value", false);

			// Reset reads Value, which falls back to defaultValue when the console has no stored
			// value.
			DebugConsole.Instance.AddProperty(propertyName, defaultValue);
			Reset();
		}

		public bool Value
		{
			get { return DebugConsole.Instance.GetConsoleBool(propertyName, defaultValue); }
		}

		/// <summary>Wired to the toggle's value change: stores the toggle's state.</summary>
		public void OnValueChanged()
		{
			DebugConsole.Instance.SetConsoleProperty(propertyName, toggle.isOn);
		}

		public void SetValue(bool value)
		{
			toggle.isOn = value;
			// The property is written directly here rather than relying on the toggle's own
			// listeners.
			OnValueChanged();
		}

		public override void Reset()
		{
			toggle.isOn = Value;
		}
	}
}
