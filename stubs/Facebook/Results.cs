// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the result interfaces handed to callbacks.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }

		bool Cancelled { get; }

		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	/// <summary>
	/// Cancelled stays false and ResultDictionary null in this stub, as nothing sets them; the
	/// Facebook SDK fills both from the platform's response.
	/// </summary>
	internal class ResultBase : IResult
	{
		public string Error { get; set; }

		public bool Cancelled { get; private set; }

		public IDictionary<string, object> ResultDictionary { get; private set; }
	}

	internal class LoginResult : ResultBase, ILoginResult
	{
		public AccessToken AccessToken { get; private set; }
	}

	internal class GraphResult : ResultBase, IGraphResult
	{
	}
}
