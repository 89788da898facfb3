/*
 * Looks up the Google Play advertising id through Android Java interop and keeps it in a static
 * cache. A non-empty cached id is returned at once. Otherwise each call asks AdvertisingIdClient
 * for info using UnityPlayer's current activity, logs any failure and returns whatever is cached,
 * which stays null until a lookup succeeds.
 */
using UnityEngine;

namespace Talrora.Utils
{
	public static class AndroidUtils
	{
		private static string cachedGooglePlayAdvertiserId = null;

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger("Talrora.Utils.AndroidUtils");

		public static string GetGooglePlayAdvertiserId()
		{
			// Already cached
			if (!string.IsNullOrEmpty(cachedGooglePlayAdvertiserId))
			{
				return cachedGooglePlayAdvertiserId;
			}
			try
			{
				AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");

				if (UnityPlayer != null) {
					AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

					AndroidJavaClass AdvertisingIdClient = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");

					if (AdvertisingIdClient != null) {
						AndroidJavaObject AdvertisingIdInfo = AdvertisingIdClient.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);
						if (AdvertisingIdInfo != null) {
							// A null id leaves the cache unset, so the next call tries again.
							if(AdvertisingIdInfo.Call<string>("getId") != null)
							{
								cachedGooglePlayAdvertiserId = AdvertisingIdInfo.Call<string>("getId");
							}
						}
				    	else {
							logger.Error("Retrieving advertising id, getAdvertisingIdInfo returns null");
			    		}
					}
					else {
						logger.Error("Retrieving advertising id, com.google.android.gms.ads.identifier.AdvertisingIdClient is null");
					}
				}
				else {
					logger.Error("Retrieving advertising id, com.unity3d.player.UnityPlayer is null");
				}				
			}
			catch (System.Exception ex)
			{
				// Java-side failures surface here as exceptions and are logged, not rethrown.
				logger.Error("Failed to get advertiser id: {0}", ex.Message);
			}
			logger.Info("Advertiser id found: {0}", cachedGooglePlayAdvertiserId);
			return cachedGooglePlayAdvertiserId;
		}
	}
}
