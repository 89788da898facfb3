using System;
using Core;
using gs.data;
using Talrora.Managers;
using UnityEngine.UI;

namespace Talrora.DebugConsole
{
	/// <summary>
	/// Edits a value by name: a console property (kept in the console's properties file) or, with "use-state",
	/// a value of the player's state (e.g. "inventory.&lt;id&gt;.count"), whose path is then reported as changed.
	/// </summary>
	public class PropertyValueEditor : BaseValueEditor
	{
		private InputField inputField;
		private Text placeholderText;
		private string propertyName;
		private string defaultValue;
		private bool useState;
		private string stateType;

		/// <param name="configJson">
		/// "property-name": name of the console property or state path; "property-default-value": its default;
		/// "use-state": edit the player's state; "state-type": "integer", "float", "bool" or "string" (state values).
		/// </param>
		public override void Init(JSONObject configJson, Action<string> stateChangedCallback)
		{
			base.Init(configJson, stateChangedCallback);

			inputField = transform.FindChildComponent<InputField>("InputField");
			placeholderText = transform.FindChildComponent<Text>("InputField/Placeholder");

			propertyName = JSONUtils.String(configJson, "property-name", string.Empty);
			defaultValue = JSONUtils.String(configJson, "property-default-value", string.Empty);
			useState = JSONUtils.Boolean(configJson, "use-state", false);
			stateType = JSONUtils.String(configJson, "state-type", "string");

			if (!useState)
			{
				DebugConsole.Instance.AddProperty(propertyName, defaultValue);
			}

			Reset();
		}

		public string Value
		{
			get
			{
				if (useState)
				{
					object value = Data.Opt<object>(TalroraDataManager.State, propertyName, null);
					return value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : defaultValue;
				}
				return DebugConsole.Instance.GetPropertyValue(propertyName);
			}
		}

		/// <summary>Wired to the input field's end of edit: stores the typed value.</summary>
		public void OnUpdateValue()
		{
			SetValue(inputField.text);
			inputField.DeactivateInputField();
		}

		public void SetValue(string text)
		{
			if (!useState)
			{
				DebugConsole.Instance.SetConsoleProperty(propertyName, text);
			}
			else
			{
				var culture = System.Globalization.CultureInfo.InvariantCulture;
				switch (stateType)
				{
				case "integer":
					long l;
					if (!long.TryParse(text, System.Globalization.NumberStyles.Integer, culture, out l)) { return; }
					Data.Set(TalroraDataManager.State, propertyName, l);
					break;
				case "float":
					double d;
					if (!double.TryParse(text, System.Globalization.NumberStyles.Float, culture, out d)) { return; }
					Data.Set(TalroraDataManager.State, propertyName, d);
					break;
				case "bool":
					bool b;
					if (!bool.TryParse(text, out b)) { return; }
					Data.Set(TalroraDataManager.State, propertyName, b);
					break;
				default:
					Data.Set(TalroraDataManager.State, propertyName, text);
					break;
				}
				DispatchStateChangedEvent(propertyName);
			}
			Reset();
		}

		public override void Reset()
		{
			inputField.text = string.Empty;
			inputField.DeactivateInputField();
			placeholderText.text = Value;
		}
	}
}
