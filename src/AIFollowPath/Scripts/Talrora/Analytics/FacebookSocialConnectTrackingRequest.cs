/*
 * Gathers Facebook profile fields and the player's app requests, then turns them into a
 * SocialConnectTracking payload. StartTask launches both requests together as one AsyncTaskGroup.
 * On success the profile values are renamed to payload keys and joined with the network id, the
 * social reference, the Facebook user id and the id of the newest app request; on failure the
 * errors of the failed requests become ErrorResult and Error is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Core.AsyncTasks;
using Core.Exceptions;

using Facebook.Unity;

using gs;

using Talrora.Social;
using Talrora.Social.Facebook;

namespace Talrora.Analytics
{
	public class FacebookSocialConnectTrackingRequest : AsyncTask
	{
		private const string NETWORK_ID = "fb";

		/// <summary>
		/// Maps each requested Facebook field, paired with a permission name, to its key in the
		/// payload; the keys of this map are also the field list handed to FacebookUserInfoRequest.
		/// </summary>
		private static readonly Dictionary<UserField, string> USER_INFO_FIELDS = new Dictionary<UserField, string>
		{
			{ new UserField("name", "public_profile"), "user_name" },
			{ new UserField("birthday", "user_birthday"), "user_birth_date" },
			{ new UserField("gender", "public_profile"), "user_gender" },
			{ new UserField("email", "email"), "user_email" }
		};

		private string socialRef;
		private FacebookUserInfoRequest userInfoRequest;
		private FacebookAppRequestsRequest appRequestsRequest;

		private AsyncTaskGroup infoGroup;

		public SocialConnectTracking Result { get; private set; }
		public APIError ErrorResult { get; private set; }

		public FacebookSocialConnectTrackingRequest(string socialRef) : base(null)
		{
			this.socialRef = socialRef;
		}

		public override void StartTask()
		{
			// A restart stops the previous group and detaches its handlers first, so an earlier
			// request cannot complete this task.
			if (infoGroup != null) { StopTask(); }

			userInfoRequest = new FacebookUserInfoRequest(USER_INFO_FIELDS.Keys);
			appRequestsRequest = new FacebookAppRequestsRequest();
			infoGroup = new AsyncTaskGroup(new IAsyncTask[] { userInfoRequest, appRequestsRequest });
			infoGroup.TaskCompleted += OnInfoGroupCompleted;
			infoGroup.TaskError += OnInfoGroupError;
			infoGroup.StartTask();
		}

		public override void StopTask()
		{
			base.StopTask();

			if (infoGroup != null)
			{
				infoGroup.StopTask();
				infoGroup.TaskCompleted -= OnInfoGroupCompleted;
				infoGroup.TaskError -= OnInfoGroupError;
				infoGroup = null;
			}
		}

		private void OnInfoGroupCompleted(IAsyncTask task)
		{
			// Fields that came back null are dropped instead of being sent as null values.
			Dictionary<string, object> data = userInfoRequest.Results
				.Where(result => result.Value != null)
				.ToDictionary(result => USER_INFO_FIELDS[result.Key], result => result.Value as object);

			data.Add("network_id", NETWORK_ID);
			data.Add("social_ref", socialRef);

			string userId = AccessToken.CurrentAccessToken.UserId;
			data.Add("facebook_id", userId);

			// last_invite_request_id
			IDictionary<string, object> gsAppRequest = appRequestsRequest.Results
				.Where(x => x != null && x.ContainsKey("created_time"))
				.OrderByDescending(x => DateTime.Parse((string)x["created_time"]))
				.FirstOrDefault();
			// The request with the latest created_time wins; when no dated request exists the key
			// is still added, with a null value.
			data.Add("last_invite_request_id", gsAppRequest != null ? gsAppRequest["id"] : null);

			Result = new SocialConnectTracking(data);
			Complete();
		}

		private void OnInfoGroupError(IAsyncTask task)
		{
			List<APIError> errors = new List<APIError>();

			if (infoGroup.FailedTasks.Contains(userInfoRequest))
			{
				errors.Add(userInfoRequest.ErrorResult);
			}

			if (infoGroup.FailedTasks.Contains(appRequestsRequest))
			{
				errors.Add(appRequestsRequest.ErrorResult);
			}

			// With one failed request its error is reported as is; when both failed, the two are
			// wrapped together in a MultiAPIError.
			ErrorResult = errors.Count == 1 ? errors[0] : new MultiAPIError(errors.Cast<Exception>().ToArray());
			Error();
		}
	}
}
