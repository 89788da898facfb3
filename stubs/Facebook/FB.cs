// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB, AccessToken, results and delegates.
// Facebook is a sign-in service that can't be reached here: no network and no account, so the player stays
// logged out; a login answers its error and a Graph call answers that no one is logged in.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET
	}

	public static class FB
	{
		private const string NO_SIGN_IN = "Facebook sign-in is not available here";

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete)
		{
			IsInitialized = true;
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void ActivateApp()
		{
			if (!IsInitialized)
			{
				throw new InvalidOperationException("FB.ActivateApp called before FB.Init");
			}
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(callback);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData)
		{
			if (callback != null)
			{
				callback(new GraphResult { Error = "No Facebook user is logged in" });
			}
		}

		private static void LogIn(FacebookDelegate<ILoginResult> callback)
		{
			LoginResult result = new LoginResult { Error = IsInitialized ? NO_SIGN_IN : "FB.Init has not been called" };
			if (callback != null)
			{
				callback(result);
			}
		}
	}

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string UserId { get; private set; }

		public IEnumerable<string> Permissions { get; private set; }
	}
}
