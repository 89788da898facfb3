/*
 * Queues toaster requests and shows them one at a time, in request order, under the world UI.
 * Requests wait in the queue when they arrive before Init, while a toaster is up, or while the
 * world UI is missing. Each toaster's completion event destroys it and shows the next one.
 */
using System.Collections.Generic;
using Core;
using Core.AssetManager;
using Talrora.GameStates.World;
using Talrora.UI.Toaster;
using UnityEngine;

namespace Talrora.Managers
{
	/// <summary>
	/// Shows toasters (quest, achievement) over the world UI one at a time, in the order they were asked for.
	/// </summary>
	public class ToasterManager
	{
		private static ToasterManager instance;

		public static ToasterManager Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new ToasterManager();
				}
				return instance;
			}
		}

		private readonly Queue<KeyValuePair<string, PropertyContainer>> queue = new Queue<KeyValuePair<string, PropertyContainer>>();
		private BaseToaster activeToaster;
		private bool initialized;

		public void Init()
		{
			initialized = true;
			ShowNext();
		}

		public void Dispose()
		{
			initialized = false;
			queue.Clear();
			if (activeToaster != null)
			{
				activeToaster.OnToasterComplete -= OnToasterComplete;
				activeToaster.Dispose();
				Object.Destroy(activeToaster.gameObject);
			}
			activeToaster = null;
		}

		public void ShowToaster(string toasterType, PropertyContainer data)
		{
			queue.Enqueue(new KeyValuePair<string, PropertyContainer>(toasterType, data));
			ShowNext();
		}

		private void ShowNext()
		{
			// Once the world UI is missing, the queue waits until a later ShowToaster, Init or
			// completion calls ShowNext again.
			if (!initialized || activeToaster != null || queue.Count == 0 || WorldUI.Instance == null)
			{
				return;
			}
			KeyValuePair<string, PropertyContainer> next = queue.Dequeue();
			// Any type other than ACHIEVEMENT is shown with the quest toaster asset.
			string assetId = next.Key == ToasterTypes.ACHIEVEMENT ? AchievementToaster.ASSET_ID : QuestToaster.ASSET_ID;
			GameObject toasterObj = AssetManager.Instance.Instantiate<GameObject>(assetId);
			activeToaster = toasterObj != null ? toasterObj.GetComponent<BaseToaster>() : null;
			// A request whose asset yields no BaseToaster is dropped and the next one is tried,
			// until one shows or the queue is empty.
			if (activeToaster == null)
			{
				ShowNext();
				return;
			}
			toasterObj.transform.SetParent(WorldUI.Instance.transform, false);
			activeToaster.OnToasterComplete += OnToasterComplete;
			activeToaster.Init(next.Value);
			activeToaster.Show();
		}

		private void OnToasterComplete(BaseToaster toaster)
		{
			toaster.OnToasterComplete -= OnToasterComplete;
			toaster.Dispose();
			Object.Destroy(toaster.gameObject);
			// Clearing activeToaster before ShowNext lets the next queued request pass the guard.
			activeToaster = null;
			ShowNext();
		}
	}
}
