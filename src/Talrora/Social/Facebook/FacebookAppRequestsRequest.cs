using System.Collections.Generic;
using Facebook.Unity;

namespace Talrora.Social.Facebook
{
	/// <summary>Request to fetch the app requests (invites) the current user has received.</summary>
	public class FacebookAppRequestsRequest : FacebookGraphRequest
	{
		/// <summary>The app requests received, each as the Graph API gives it (id, created_time, from...).</summary>
		public List<IDictionary<string, object>> Results { get; private set; }

		public FacebookAppRequestsRequest()
		{
			Results = new List<IDictionary<string, object>>();
		}

		protected override string Endpoint
		{
			get { return "/me/apprequests"; }
		}

		protected override string HandleResult(IGraphResult result)
		{
			object data;
			if (result.ResultDictionary == null || !result.ResultDictionary.TryGetValue("data", out data))
			{
				return "No app request data in the result";
			}

			Results.Clear();
			var list = data as IEnumerable<object>;
			if (list != null)
			{
				foreach (object entry in list)
				{
					var request = entry as IDictionary<string, object>;
					if (request != null)
					{
						Results.Add(request);
					}
				}
			}
			return null;
		}
	}
}
