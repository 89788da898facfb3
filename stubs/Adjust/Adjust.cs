// Stand-in for the Adjust SDK for Unity (com.adjust.sdk): Adjust, AdjustConfig, AdjustEvent and the callback
// payloads. Sends nothing: it keeps the configuration it was started with and records every tracked event
// (Adjust.TrackedEvents) and session parameter, for tests. AdjustEnvironment is the first commit's own copy.
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
	public static class Adjust
	{
		/// <summary>Every event given to trackEvent, in order.</summary>
		public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

		/// <summary>The session callback parameters added so far.</summary>
		public static readonly Dictionary<string, string> SessionCallbackParameters = new Dictionary<string, string>();

		/// <summary>The configuration given to start, or null before start.</summary>
		public static AdjustConfig StartedConfig { get; private set; }

		public static void start(AdjustConfig config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}
			StartedConfig = config;
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			if (adjustEvent == null)
			{
				throw new ArgumentNullException("adjustEvent");
			}
			TrackedEvents.Add(adjustEvent);
		}

		public static void addSessionCallbackParameter(string key, string value)
		{
			SessionCallbackParameters[key] = value;
		}
	}

	public class AdjustConfig
	{
		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			AppToken = appToken;
			Environment = environment;
		}

		public string AppToken { get; private set; }
		public AdjustEnvironment Environment { get; private set; }
		public bool SendInBackground { get; private set; }
		public bool LaunchDeferredDeeplink { get; private set; }
		public Action<AdjustAttribution> AttributionChangedDelegate { get; private set; }
		public Action<AdjustEventSuccess> EventSuccessDelegate { get; private set; }
		public Action<AdjustEventFailure> EventFailureDelegate { get; private set; }
		public Action<AdjustSessionSuccess> SessionSuccessDelegate { get; private set; }
		public Action<AdjustSessionFailure> SessionFailureDelegate { get; private set; }
		public Action<string> DeferredDeeplinkDelegate { get; private set; }

		public void setSendInBackground(bool sendInBackground)
		{
			SendInBackground = sendInBackground;
		}

		public void setLaunchDeferredDeeplink(bool launchDeferredDeeplink)
		{
			LaunchDeferredDeeplink = launchDeferredDeeplink;
		}

		public void setAttributionChangedDelegate(Action<AdjustAttribution> callback, string sceneObjectName)
		{
			AttributionChangedDelegate = callback;
		}

		public void setEventSuccessDelegate(Action<AdjustEventSuccess> callback, string sceneObjectName)
		{
			EventSuccessDelegate = callback;
		}

		public void setEventFailureDelegate(Action<AdjustEventFailure> callback, string sceneObjectName)
		{
			EventFailureDelegate = callback;
		}

		public void setSessionSuccessDelegate(Action<AdjustSessionSuccess> callback, string sceneObjectName)
		{
			SessionSuccessDelegate = callback;
		}

		public void setSessionFailureDelegate(Action<AdjustSessionFailure> callback, string sceneObjectName)
		{
			SessionFailureDelegate = callback;
		}

		public void setDeferredDeeplinkDelegate(Action<string> callback, string sceneObjectName)
		{
			DeferredDeeplinkDelegate = callback;
		}
	}

	public class AdjustEvent
	{
		public AdjustEvent(string eventToken)
		{
			EventToken = eventToken;
		}

		public string EventToken { get; private set; }
	}

	/// <summary>Payloads of the Adjust callbacks (never raised here: nothing is sent).</summary>
	public class AdjustAttribution
	{
	}

	public class AdjustEventSuccess
	{
	}

	public class AdjustEventFailure
	{
	}

	public class AdjustSessionSuccess
	{
	}

	public class AdjustSessionFailure
	{
	}
}
