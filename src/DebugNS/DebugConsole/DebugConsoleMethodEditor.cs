using System;
using UnityEngine;
using System.Reflection;
using UnityEngine.UI;
using Core;

namespace Talrora.DebugConsole
{
	/// <summary>
	/// Used to call stub methods, using Reflection to call any method that has a 'DebugConsoleMethod' attribute
	/// where the string value in the atribute is the same as the DebugConsoleMethod value in the config file.
	/// </summary>
	public class DebugConsoleMethodEditor : BaseValueEditor
	{
		string actionName;
		private object[] actionParams;

		/// <summary>
		/// Initializes the value editor.
		/// </summary>
		/// <param name="configJson">
		///	"action": ""  - The name of the method to call
		///	"param": []   - (Optional) The data for the param(s) of the method to query
		///	"text": ""    - (Optional) Text for the button
		/// </param>
		/// <param name="stateChangedCallback">Fired when the value state changes.</param>
		public override void Init(JSONObject configJson, Action<string> stateChangedCallback)
		{
			base.Init(configJson, stateChangedCallback);

			actionName = JSONUtils.String(configJson, "action", string.Empty);
			if (configJson.HasField("param"))
			{
				// The target gets exactly one string argument from "param"; without "param",
				// actionParams stays null, which only fits a method taking no parameters.
				actionParams = new object[] { JSONUtils.String(configJson, "param", string.Empty) };
			}

			string displayText = JSONUtils.String(configJson, "text", "OK");
			transform.FindChildComponent<Text>("Button/Text").text = displayText;
		}


		/// <summary>
		/// Fired when we'd like to perform the action.
		/// </summary>
		public void OnAction()
		{
			// Only public static methods in types of the assembly containing DebugConsoleMethods
			// are searched; the first matching attribute on a method is used.
			var assembly = typeof(DebugConsoleMethods).Assembly;
			var types = assembly.GetTypes();
			foreach (var type in types)
			{
				var methods = type.GetMethods (BindingFlags.Public | BindingFlags.Static);

				foreach (var method in methods)
				{
					var attributes = method.GetCustomAttributes (typeof(DebugConsoleMethodAttribute), true);
					if (attributes.Length == 0)
					{
						continue;
					}

					var debugAttribute = attributes[0] as DebugConsoleMethodAttribute;

					if (actionName != debugAttribute.DebugConsoleMethod)
					{
						continue;
					}

					// The search continues after a match, so every method with this name is
					// invoked.
					method.Invoke (null, actionParams);
				}
			}
		}

		public override void Reset()
		{
		}
	}
}
