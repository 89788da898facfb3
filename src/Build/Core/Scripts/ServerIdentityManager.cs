/*
 * Returns the social id when one is set, otherwise the client id, both read from GS.Api.
 */
using UnityEngine;
using gs;

namespace Talrora.Managers
{
    public static class ServerIdentityManager
    {
        public static string ClientIdentity
        {
            get
            {
                if (string.IsNullOrEmpty(GS.Api.SocialId))
                    return GS.Api.ClientId;
                return GS.Api.SocialId;
            }
        }
    }
}
