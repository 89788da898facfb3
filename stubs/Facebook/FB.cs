// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB, AccessToken, results and delegates.
// No network. The player is logged out until a local login (FB.LocalLogin, for tests and the host);
// Graph calls answer "offline" while logged out, and from the local profile once logged in.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public static class FB
	{
		private const string OFFLINE = "offline";

		private static Dictionary<string, object> localProfile;
		private static List<Dictionary<string, object>> localAppRequests = new List<Dictionary<string, object>>();

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		/// <summary>Sets the local account (for tests and the host) and logs it in with the given permissions.</summary>
		public static void LocalLogin(string userId, string name, params string[] permissions)
		{
			localProfile = new Dictionary<string, object> { { "id", userId }, { "name", name } };
			Login(permissions.Length > 0 ? permissions : new[] { "public_profile" });
		}

		/// <summary>Adds a field (email, gender, birthday...) to the local account's profile.</summary>
		public static void SetLocalProfileField(string field, string value)
		{
			if (localProfile == null)
			{
				throw new InvalidOperationException("No local Facebook account: call FB.LocalLogin first");
			}
			localProfile[field] = value;
		}

		/// <summary>Adds an app request received by the local account (answered by /me/apprequests).</summary>
		public static void AddLocalAppRequest(string id, string fromName, DateTime createdTime)
		{
			localAppRequests.Add(new Dictionary<string, object>
			{
				{ "id", id },
				{ "from", new Dictionary<string, object> { { "name", fromName } } },
				{ "created_time", createdTime.ToString("o") }
			});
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
			ActivationCount++;
		}

		/// <summary>How many times the app has been activated (counted locally).</summary>
		public static int ActivationCount { get; private set; }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, IDictionary<string, string> formData)
		{
			GraphResult result = new GraphResult();
			if (!IsLoggedIn)
			{
				result.Error = OFFLINE;
			}
			else
			{
				AnswerGraph(query, method, formData, result);
			}
			if (callback != null)
			{
				callback(result);
			}
		}

		private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LoginResult result = new LoginResult();
			if (!IsInitialized)
			{
				result.Error = "FB.Init has not been called";
			}
			else if (localProfile == null)
			{
				result.Error = OFFLINE;
			}
			else
			{
				result.AccessToken = Login(permissions ?? new string[0]);
			}
			if (callback != null)
			{
				callback(result);
			}
		}

		private static AccessToken Login(IEnumerable<string> permissions)
		{
			AccessToken.CurrentAccessToken = new AccessToken(Guid.NewGuid().ToString("N"), (string)localProfile["id"],
				DateTime.UtcNow.AddDays(60), permissions.Distinct().ToList());
			return AccessToken.CurrentAccessToken;
		}

		private static void AnswerGraph(string query, HttpMethod method, IDictionary<string, string> formData, GraphResult result)
		{
			string path = query ?? string.Empty;
			string fields = null;
			int q = path.IndexOf('?');
			if (q >= 0)
			{
				foreach (string pair in path.Substring(q + 1).Split('&'))
				{
					if (pair.StartsWith("fields="))
					{
						fields = Uri.UnescapeDataString(pair.Substring(7));
					}
				}
				path = path.Substring(0, q);
			}
			if (formData != null && formData.ContainsKey("fields"))
			{
				fields = formData["fields"];
			}
			path = "/" + path.Trim('/');

			if (method != HttpMethod.GET)
			{
				result.Error = "unsupported: " + method + " " + path;
			}
			else if (path == "/me")
			{
				Dictionary<string, object> answer = new Dictionary<string, object> { { "id", localProfile["id"] } };
				IEnumerable<string> wanted = string.IsNullOrEmpty(fields) ? new[] { "name" } : fields.Split(',').Select(f => f.Trim());
				foreach (string field in wanted)
				{
					if (localProfile.ContainsKey(field))
					{
						answer[field] = localProfile[field];
					}
				}
				result.SetResult(answer);
			}
			else if (path == "/me/apprequests")
			{
				result.SetResult(new Dictionary<string, object> { { "data", localAppRequests.Cast<object>().ToList() } });
			}
			else
			{
				result.Error = "unknown graph path: " + path;
			}
		}
	}

	public class AccessToken
	{
		public AccessToken(string tokenString, string userId, DateTime expirationTime, IEnumerable<string> permissions)
		{
			TokenString = tokenString;
			UserId = userId;
			ExpirationTime = expirationTime;
			Permissions = permissions;
		}

		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }

		public string UserId { get; private set; }

		public DateTime ExpirationTime { get; private set; }

		public IEnumerable<string> Permissions { get; private set; }
	}
}
