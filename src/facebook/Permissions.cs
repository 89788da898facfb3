using System.Collections.Generic;
using System.Linq;
using gs;
using gs.data;

namespace Talrora.Social.Facebook
{
    /// <summary>   Global constants related to Facebook user account management. </summary>
    public static class Permissions
    {
        /// <summary>   The path within GlobalSettings where login permissions should be specified. </summary>
        private const string LOGIN_PERMISSIONS_CONFIG_PATH = "facebook.permissions";
        /// <summary>   The fall back for login permissions; if the right side setting is not present. </summary>
        private static readonly string[] DEFAULT_PERMISSIONS = { "public_profile" };

        /// <summary>   Gets the login permissions. </summary>
        /// <value> The login permissions. </value>
        public static IEnumerable<string> LoginPermissions
        {
            // Read from config on every access, so changes to the config show up on the next read.
            get
            {
                // The string[] default passes as IList<object> through array covariance.
                // Cast<string> is lazy, so a non-string entry throws only during enumeration.
                return Data.Opt<IList<object>>(GS.Api.Config, LOGIN_PERMISSIONS_CONFIG_PATH, DEFAULT_PERMISSIONS)
                    .Cast<string>();
            }
        }
    }
}
