/*
 * Runs the debug console: a singleton that builds tabs and editor rows from the Data/DebugConsole
 * resource and keeps a JSON property store saved under the persistent data path. Init reloads
 * properties, replaces previously built rows and tabs, selects the first tab and saves. Editors
 * report changed state paths through OnStateChanged, and HideConsole forwards them to the data
 * manager after bringing back the game UI and input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core;
using Talrora.GameStates;
using Talrora.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Talrora.DebugConsole
{
	public class DebugConsole : MonoBehaviour
	{
		[Header("UI Variables")]
		[SerializeField]
		[Tooltip("Default Tab object")]
		RectTransform defaultTabItem;

		[SerializeField]
		[Tooltip("Default debug value object")]
		RectTransform defaultValueItem;

		[Tooltip("Tab toggle group object")]
		[SerializeField]
		ToggleGroup toggleGroup;

		public delegate void PropertyUpdatedHandler(string propertyName, string propertyValue);
		/// <summary>
		/// Raised by both SetConsoleProperty overloads before the new value is stored; bool values
		/// arrive as "True" or "False".
		/// </summary>
		public static event PropertyUpdatedHandler PropertyUpdated;

		public const string PROPERTIES_PATH = "/DebugConsole/ConsoleProperties.json";

		private static DebugConsole instance;
		private List<ConsoleItem> consoleItems = new List<ConsoleItem>();
		private List<TabItem> tabItems = new List<TabItem>();
		private JSONObject consolePropertiesJson;
		private Dictionary<string, Action<string, List<JSONObject>>> tabInitCallbacks = new Dictionary<string, Action<string, List<JSONObject>>>();
		/// <summary>
		/// State paths reported by editors since the last Init; duplicates are kept.
		/// </summary>
		private List<string> changedStatePaths = new List<string>();

		/// <summary>
		/// Keeps the first instance that starts; the Instance getter also assigns it when it
		/// creates the console from the prefab.
		/// </summary>
		void Start()
		{
			if (instance == null)
			{
				instance = this;
			}
		}

		public void Init()
		{
			changedStatePaths.Clear();

			ObjectIdManager.RegisterObjects(transform);

			// The empty store is the fallback when no saved properties file exists; LoadProperties
			// replaces it otherwise.
			consolePropertiesJson = new JSONObject("{}", -2, false, false);

			LoadProperties();

			defaultTabItem.gameObject.SetActive(false);
			defaultValueItem.gameObject.SetActive(false);

			// Rows and tabs from the previous Init are destroyed and the lists replaced; the
			// hidden templates are never destroyed.
			foreach(var tabItem in tabItems)
			{
				if (tabItem.gameObject == defaultTabItem.gameObject)
				{
					continue;
				}

				Destroy(tabItem.gameObject);
			}

			foreach (var valueItem in consoleItems)
			{
				if (valueItem.gameObject == defaultValueItem.gameObject)
				{
					continue;
				}

				Destroy(valueItem.gameObject);
			}

			consoleItems = new List<ConsoleItem>();
			tabItems = new List<TabItem>();

			TextAsset debugConsoleTextAsset = Resources.Load<TextAsset>("Data/DebugConsole");
			var data = new JSONObject(debugConsoleTextAsset.text, -2, false, false);

			var tabs = data["tabs"].list;
			foreach (var tab in tabs)
			{
				var tabName = JSONUtils.String(tab, "name", string.Empty);
				var tabItem = AddTab(tabName);
				var items = JSONUtils.Json(tab, "items");
				if (items == null)
				{
					items = new JSONObject(new JSONObject[] {});
				}
				else
				{
					// A registered callback receives the tab's item list before rows are built,
					// and because the same list is iterated next, entries it adds or removes
					// change which rows appear.
					if (tabInitCallbacks.ContainsKey(tabName))
					{
						tabInitCallbacks[tabName](tabName, items.list);
					}

					foreach (var item in items.list)
					{
						AddConsoleItem(tabItem, item);
					}
				}
			}

			if (tabItems.Count > 0)
			{
				SelectTab(tabItems[0]);
			}

			// Writes the store back, so defaults added through AddProperty while rows were
			// initialised are persisted.
			SaveProperties();
		}

		/// <summary>
		/// Replaces any earlier callback for the tab; it takes effect on the next Init.
		/// </summary>
		public void RegisterTabInitCallback(string tabName, Action<string, List<JSONObject>> callback)
		{
			if (tabInitCallbacks.ContainsKey(tabName))
			{
				tabInitCallbacks[tabName] = callback;
			}
			else
			{
				tabInitCallbacks.Add(tabName, callback);
			}
		}

		public void OnClose()
		{
			gameObject.SetActive(false);
		}

		private TabItem AddTab(string tabCategory)
		{
			var newTab = GameObject.Instantiate(defaultTabItem.gameObject) as GameObject;
			newTab.transform.SetParent(defaultTabItem.parent, false);
			newTab.name = "Tab-" + tabCategory;
			newTab.SetActive(true);
			newTab.transform.FindChildComponent<Text>("NameText").text = tabCategory;

			toggleGroup.RegisterToggle(newTab.GetComponent<Toggle>());

			var tabItem = newTab.GetComponent<TabItem>();
			tabItems.Add(tabItem);
			toggleGroup.allowSwitchOff = false;

			return tabItem;
		}

		private ConsoleItem AddConsoleItem(TabItem tabItem, JSONObject consoleItemJson)
		{
			var newValueItem = GameObject.Instantiate(defaultValueItem.gameObject) as GameObject;
			// Every row shares the template's parent regardless of tab; SelectTab hides the rows
			// of other tabs.
			newValueItem.transform.SetParent(defaultValueItem.parent, false);
			newValueItem.gameObject.SetActive(true);
			var consoleItem = newValueItem.GetComponent<ConsoleItem>();
			consoleItem.Init(tabItem, consoleItemJson, OnStateChanged);
			consoleItems.Add(consoleItem);
			return consoleItem;
		}

		private void OnStateChanged(string path)
		{
			changedStatePaths.Add(path);
		}

		/// <summary>
		/// Returns the stored value when the property exists, so a saved value wins over the
		/// default. Only missing properties get the default, and nothing is written to disk here.
		/// </summary>
		public JSONObject AddProperty(string propertyName, string defaultValue)
		{
			var propertyValueJson = JSONUtils.Json(consolePropertiesJson, propertyName);
			if (propertyValueJson != null)
			{
				return propertyValueJson;
			}

			return JSONUtils.Set(consolePropertiesJson, propertyName, defaultValue);
		}

		public JSONObject AddProperty(string propertyName, bool defaultValue)
		{
			var propertyValueJson = JSONUtils.Json(consolePropertiesJson, propertyName);
			if (propertyValueJson != null)
			{
				return propertyValueJson;
			}

			return JSONUtils.Set(consolePropertiesJson, propertyName, defaultValue);
		}

		/// <summary>
		/// Listeners run before the store changes, so reading the property inside a handler still
		/// yields the old value; each call saves the whole store to disk.
		/// </summary>
		public JSONObject SetConsoleProperty(string propertyName, string propertyValue)
		{
			if (PropertyUpdated != null)
			{
				PropertyUpdated(propertyName, propertyValue);
			}

			var json = JSONUtils.Set(consolePropertiesJson, propertyName, propertyValue);
			SaveProperties();
			return json;
		}

		public JSONObject SetConsoleProperty(string propertyName, bool propertyValue)
		{
			if (PropertyUpdated != null)
			{
				PropertyUpdated(propertyName, propertyValue.ToString());
			}

			var json = JSONUtils.Set(consolePropertiesJson, propertyName, propertyValue);
			SaveProperties();
			return json;
		}

		/// <summary>
		/// Missing properties yield an empty string; the typed getters below return the given
		/// default instead.
		/// </summary>
		public string GetPropertyValue(string propertyName)
		{
			var propertyValue = JSONUtils.String(consolePropertiesJson, propertyName, string.Empty);
			return propertyValue;
		}

		public bool GetConsoleBool(string propertyName, bool defaultValue)
		{
			var propertyValue = JSONUtils.Boolean(consolePropertiesJson, propertyName, defaultValue);
			return propertyValue;
		}

		public float GetConsoleFloat(string propertyName, float defaultValue)
		{
			var propertyValue = JSONUtils.Float(consolePropertiesJson, propertyName, defaultValue);
			return propertyValue;
		}

		public int GetConsoleInt(string propertyName, int defaultValue)
		{
			var propertyValue = JSONUtils.Integer(consolePropertiesJson, propertyName, defaultValue);
			return propertyValue;
		}

		public void SaveProperties()
		{
			string path = Application.persistentDataPath + PROPERTIES_PATH;
			string directoryPath = Path.GetDirectoryName(path);
			if(!Directory.Exists(directoryPath))
			{
				Directory.CreateDirectory(directoryPath);
			}

			string jsonStr = consolePropertiesJson.ToString();
			if (!string.IsNullOrEmpty(jsonStr))
			{
				File.WriteAllText(path, consolePropertiesJson.ToString());
			}
		}

		public void LoadProperties()
		{
			string path = Application.persistentDataPath + PROPERTIES_PATH;
			if (!File.Exists(path))
			{
				return;
			}
			
			string jsonStr = File.ReadAllText(path);
			consolePropertiesJson = new JSONObject(jsonStr, -2, false, false);
		}

		/// <summary>
		/// Overwrites the saved file with an empty object and rebuilds, so every property falls
		/// back to the defaults supplied during the rebuild.
		/// </summary>
		public void ResetProperties()
		{
			string path = Application.persistentDataPath + PROPERTIES_PATH;
			File.WriteAllText(path, "{}");
			Init();
		}

		/// <summary>
		/// Shows only rows owned by the selected tab and resets every row's editor, including
		/// hidden ones.
		/// </summary>
		public void SelectTab(TabItem selectedItem)
		{
			toggleGroup.NotifyToggleOn(selectedItem.GetComponent<Toggle>());
			foreach(var valueItem in consoleItems)
			{
				valueItem.gameObject.SetActive(valueItem.Owner == selectedItem);
				valueItem.BaseValueEditor.Reset();
			}
		}

		/// <summary>
		/// Created on first access from the Debug/DebugConsole prefab, left inactive and
		/// initialised; ShowConsole activates it.
		/// </summary>
		public static DebugConsole Instance
		{
			get
			{
				if (instance == null)
				{
					var instanceObject = GameObject.Instantiate(Resources.Load<GameObject>("Debug/DebugConsole")) as GameObject;
					instance = instanceObject.GetComponent<DebugConsole>();
					instanceObject.SetActive(false);
					instance.Init();
				}

				return instance;
			}
		}

		/// <summary>
		/// Init runs on every show, so rows are rebuilt and the changed-path list starts empty.
		/// </summary>
		public void ShowConsole()
		{
			TalroraGameStateController.Instance.UIRootTransform.gameObject.SetActive(false);
			InputManager.Instance.gameObject.SetActive(false);
			gameObject.SetActive(true);
			Init();
		}

		public void HideConsole()
		{
			gameObject.SetActive(false);
			// The game UI and input come back 0.1 seconds later, and changed paths go to the data
			// manager at the end of the frame; the list is not cleared here but on the next Init.
			DelayedCallController.DelayCall(0.1f, delegate()
				{
					TalroraGameStateController.Instance.UIRootTransform.gameObject.SetActive(true);
					InputManager.Instance.gameObject.SetActive(true);
				});

			if (changedStatePaths.Count > 0)
			{
				DelayedCallController.WaitForEndOfFrame(delegate()
					{
						TalroraDataManager.OnStateChangeForced(changedStatePaths);
					});
			}
		}
	}
}
