using System.Linq;
using Facebook.Unity;

namespace Talrora.Social.Facebook
{
	public partial class FacebookUserInfoRequest
	{
		/// <summary>Takes the requested fields from the /me answer; fields Facebook did not give stay null.</summary>
		protected override string HandleResult(IGraphResult result)
		{
			if (result.ResultDictionary == null)
			{
				return "No user info in the result";
			}

			foreach (var field in Results.Keys.ToArray())
			{
				object value;
				Results[field] = result.ResultDictionary.TryGetValue(field.Name, out value) && value != null ? value.ToString() : null;
			}

			return null;
		}
	}
}
