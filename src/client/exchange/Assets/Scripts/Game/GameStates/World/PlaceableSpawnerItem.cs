/*
 * Tracks one spawn slot of a placeable spawner through a timer cycle and raises events when that
 * cycle advances. While the model has no PlaceableId, a spawn-delay timer runs and
 * SpawnTimeUpEvent fires when it ends. While a placeable is present, a TTL timer runs and
 * SpawnItemTTLTimeUpEvent fires when it ends. Clearing or collecting the placeable starts the
 * respawn delay and fires SpawnItemCollectedEvent. The timer id is stored in the shared model so a
 * later Init can resume the same timer. Init must run before any event handling, and Dispose must
 * run to stop receiving dispatcher events.
 */
using Core;
using Talrora.DataModel;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using System;
using UnityEngine;
namespace Talrora.GameStates.World
{
	public class PlaceableSpawnerItem : IEventHandler
	{
		/// <summary>
		/// Shared model holding PlaceableId, MarkerId and TimerId; this class writes all three.
		/// </summary>
		private PlaceableSpawnerModel.SpawnItemModel spawnerItemModel;

		/// <summary>
		/// Timer currently running for this slot, or null between a time-up and the next
		/// CreateTimer.
		/// </summary>
		private WorldTimerManager.WorldTimer timer;

		public Action<PlaceableSpawnerItem> SpawnItemTTLTimeUpEvent;

		public Action<PlaceableSpawnerItem> SpawnTimeUpEvent;

		public Action<PlaceableSpawnerItem> SpawnItemCollectedEvent;

		public PlaceableSpawnerItem(PlaceableSpawnerModel.SpawnItemModel spawnerItemModel)
		{
			this.spawnerItemModel = spawnerItemModel;
		}

		/// <summary>
		/// Subscribes first so menu and collection events are heard for the rest of the item's
		/// life. An existing TimerId is resumed through WorldTimerManager.StartTimer instead of
		/// creating a fresh timer. An empty slot resumes or starts the spawn delay, and an occupied
		/// slot resumes or starts the TTL.
		/// </summary>
		public void Init()
		{
			GlobalEventDispatcher.Subscribe("DEBRIS_CLEARED_EVENT", this, true);
			GlobalEventDispatcher.Subscribe("DEBRIS_BUILDING_MENU_OPENED", this, true);
			GlobalEventDispatcher.Subscribe("DEBRIS_BUILDING_MENU_CLOSED", this, true);
			GlobalEventDispatcher.Subscribe("LOCKBOX_BUILDING_COLLECTED", this, true);
			if (string.IsNullOrEmpty(this.spawnerItemModel.PlaceableId))
			{
				if (!string.IsNullOrEmpty(this.spawnerItemModel.TimerId))
				{
					this.timer = WorldTimerManager.StartTimer(this.spawnerItemModel.TimerId, false, new Action<string>(this.OnSpawnDelayTimeUp));
				}
				else
				{
					this.CreateTimer(this.SpawnerDef.SpawnDelay, new Action<string>(this.OnSpawnDelayTimeUp));
				}
			}
			else if (string.IsNullOrEmpty(this.spawnerItemModel.TimerId))
			{
				this.StartTTLTimer();
			}
			else
			{
				this.timer = WorldTimerManager.StartTimer(this.spawnerItemModel.TimerId, false, new Action<string>(this.OnTTLTimeUp));
			}
		}

		/// <summary>
		/// Only unsubscribes; the timer and the model's TimerId are left as they are.
		/// </summary>
		public void Dispose()
		{
			GlobalEventDispatcher.Unsubscribe("DEBRIS_CLEARED_EVENT", this);
			GlobalEventDispatcher.Unsubscribe("DEBRIS_BUILDING_MENU_OPENED", this);
			GlobalEventDispatcher.Unsubscribe("DEBRIS_BUILDING_MENU_CLOSED", this);
			GlobalEventDispatcher.Unsubscribe("LOCKBOX_BUILDING_COLLECTED", this);
		}

		/// <summary>
		/// Each case acts only when eventData is a BaseBuilding whose placeable id equals this
		/// slot's PlaceableId. Any other event, payload or building is ignored.
		/// </summary>
		public void HandleEvent(string eventType, object eventData)
		{
			string text = eventType;
			switch (text)
			{
			case "DEBRIS_CLEARED_EVENT":
			case "LOCKBOX_BUILDING_COLLECTED":
			{
				BaseBuilding baseBuilding;
				if ((baseBuilding = (eventData as BaseBuilding)) != null && this.spawnerItemModel.PlaceableId == baseBuilding.Placeable.Id)
				{
					// The ids are cleared before the respawn timer starts, so the model reads as
					// empty while that delay runs.
					this.SetPlaceableId(null);
					this.SetMarkerId(null);
					this.StartRespawnTimer();
					if (this.SpawnItemCollectedEvent != null)
					{
						this.SpawnItemCollectedEvent(this);
					}
				}
				return;
			}
			case "DEBRIS_BUILDING_MENU_OPENED":
			{
				BaseBuilding baseBuilding2;
				// Opening the debris menu freezes the running timer so the item cannot expire
				// while the player is looking at it.
				if ((baseBuilding2 = (eventData as BaseBuilding)) != null && this.spawnerItemModel.PlaceableId == baseBuilding2.Placeable.Id && this.timer != null)
				{
					this.timer.Paused = true;
				}
				return;
			}
			case "DEBRIS_BUILDING_MENU_CLOSED":
			{
				BaseBuilding baseBuilding3;
				if ((baseBuilding3 = (eventData as BaseBuilding)) != null && this.spawnerItemModel.PlaceableId == baseBuilding3.Placeable.Id)
				{
					// Closing the menu resumes the paused timer. If no timer exists, it starts a
					// new TTL.
					if (this.timer != null)
					{
						this.timer.Paused = false;
					}
					else
					{
						this.StartTTLTimer();
					}
				}
				return;
			}
			default:
				return;
			}
		}

		public void StartRespawnTimer()
		{
			this.CreateTimer(this.SpawnerDef.RespawnDelay, new Action<string>(this.OnSpawnDelayTimeUp));
		}

		public void StartTTLTimer()
		{
			this.CreateTimer(this.SpawnerDef.TTL, new Action<string>(this.OnTTLTimeUp));
		}

		/// <summary>
		/// Destroys any previous timer first, so at most one timer per item exists. The new id is
		/// then written to the model for later resumption.
		/// </summary>
		public void CreateTimer(long interval, Action<string> completeCallback)
		{
			this.DestroyTimer();
			this.timer = WorldTimerManager.CreateTimer(interval, completeCallback);
			this.spawnerItemModel.TimerId = this.timer.Id;
		}

		/// <summary>
		/// Does nothing when no timer exists. Otherwise it also clears the model's TimerId so a
		/// later Init does not try to resume a dead timer.
		/// </summary>
		public void DestroyTimer()
		{
			if (this.timer != null)
			{
				WorldTimerManager.DestroyTimer(this.timer.Id);
				this.timer = null;
				this.spawnerItemModel.TimerId = null;
			}
		}

		public void SetPlaceableId(string placeableId)
		{
			this.spawnerItemModel.PlaceableId = placeableId;
		}

		public void SetMarkerId(string markerId)
		{
			this.spawnerItemModel.MarkerId = markerId;
		}

		/// <summary>
		/// The timer is destroyed before the event is raised, so handlers may start a new timer or
		/// set ids without clashing with the finished one.
		/// </summary>
		private void OnSpawnDelayTimeUp(string timerId)
		{
			this.DestroyTimer();
			if (this.SpawnTimeUpEvent != null)
			{
				this.SpawnTimeUpEvent(this);
			}
		}

		private void OnTTLTimeUp(string timerId)
		{
			this.DestroyTimer();
			if (this.SpawnItemTTLTimeUpEvent != null)
			{
				this.SpawnItemTTLTimeUpEvent(this);
			}
		}

		public PlaceableSpawnerModel.SpawnItemModel SpawnerItemModel
		{
			get
			{
				return this.spawnerItemModel;
			}
		}

		/// <summary>
		/// Spawn delay, respawn delay and TTL are all read from the definition reached through the
		/// model's owning spawner.
		/// </summary>
		private PlaceableSpawnerDef SpawnerDef
		{
			get
			{
				return this.spawnerItemModel.SpawnerModel.SpawnerDef;
			}
		}
	}
}
