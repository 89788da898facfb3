using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;

namespace Talrora.Social.Facebook {
  /// <summary> Request to fetch information about the current user from Facebook.</summary>
  public partial class FacebookUserInfoRequest : FacebookGraphRequest {
    /// <summary> Construct a new FacebookUserInfoRequest.</summary>
    /// <param name="fields"> The fields to fetch.</param>
    public FacebookUserInfoRequest(IEnumerable<UserField> fields) {
      // Prepare results container
      Results = fields.ToDictionary(field => field, field => (string) null);

      // Construct request string
      if (FB.IsLoggedIn) {
        // Granted permissions are read once, at construction. Fields needing a permission that was
        // not granted are left out of the query, and their Results entry stays null.
        string[] grantedPermissions = AccessToken.CurrentAccessToken.Permissions.ToArray();
        // Gives a comma-joined list such as "id,name". When nothing matches, the result is an
        // empty string rather than null, so a "fields" entry is still sent.
        formFields = string.Join(",", Results.Keys
            .Where(field => grantedPermissions.Contains(field.Permission))
            .Select(field => field.Name).ToArray());
      }
    }

    /// <summary>
    /// Stays null when no user was logged in at construction.
    /// </summary>
    private string formFields;

    /// <summary> Gets the results.</summary>
    /// <value> The results.</value>
    public Dictionary<UserField, string> Results { get; private set; }

    /// <summary> Gets the endpoint.</summary>
    /// <value> The endpoint.</value>
    protected override string Endpoint {
      get { return "/me"; }
    }

    /// <summary> Gets the form data.</summary>
    /// <value> The form data to be passed to FB as part of the request.</value>
    protected override IDictionary<string, string> FormData {
      // Sends no form data at all when formFields was never set.
      get { return formFields != null ? new Dictionary<string, string>() { { "fields", this.formFields } } : null; }
    }
  }
}
