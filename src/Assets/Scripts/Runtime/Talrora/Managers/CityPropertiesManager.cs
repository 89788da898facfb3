/*
 * Holds the city's name in a state dictionary on a single static instance, which Init creates and
 * subscribes to the CITY_NAME_CHANGED event. The name is written only when that event arrives.
 * Name length limits come from globals, falling back to 4 and 16.
 */
using Core;
using System.Collections.Generic;
using System;
using gs;
using gs.data;

namespace Talrora.Managers
{
	public class CityPropertiesManager : IEventHandler
	{
		private const string CITY_NAME_STATE_PATH = "name";

		private const string CITY_NAME_MIN_LENGTH_GLOBALS_PATH = "min-city-name-length";
		private const string CITY_NAME_MAX_LENGTH_GLOBALS_PATH = "max-city-name-length";

		private const int DEFAULT_CITY_NAME_MIN_LENGTH = 4;
		private const int DEFAULT_CITY_NAME_MAX_LENGTH = 16;

		public static CityPropertiesManager Instance { get; set; }

		public IDictionary<string, object> State { get; set; }

		public CityPropertiesManager()
		{

		}

		public static string CityName
		{
			get
			{
				// Reading needs Instance to have been set by Init. With no State assigned, the
				// name reads as null and writes are dropped.
				return Instance.State != null ? Data.Opt<string>(Instance.State, CITY_NAME_STATE_PATH, null) : null;
			}

			private set
			{
				if (Instance.State != null)
				{
					Data.Set<string>(Instance.State, CITY_NAME_STATE_PATH, value);
				}
			}
		}

		public static int MinCityNameLength
		{
			get
			{
				return GlobalsManager.Opt(CITY_NAME_MIN_LENGTH_GLOBALS_PATH, DEFAULT_CITY_NAME_MIN_LENGTH);
			}
		}

		public static int MaxCityNameLength
		{
			get
			{
				return GlobalsManager.Opt(CITY_NAME_MAX_LENGTH_GLOBALS_PATH, DEFAULT_CITY_NAME_MAX_LENGTH);
			}
		}

		public static void Init()
		{
			Instance = new CityPropertiesManager();

			GlobalEventDispatcher.Subscribe("CITY_NAME_CHANGED", Instance, true);
		}

		public static void Dispose()
		{
			if (Instance != null)
			{
				GlobalEventDispatcher.Unsubscribe("CITY_NAME_CHANGED", Instance);

				Instance = null;
			}
		}

		public void HandleEvent(string eventType, object eventData)
		{
			if (eventType == "CITY_NAME_CHANGED")
			{
				// The event data is cast to string, so any other non-null payload throws here.
				CityName = (string)eventData;
			}
		}
	}
}
