using System.IO;
using UnityEngine;

namespace Talrora.MVCC
{
	public static class MvccConsts
	{
		/// <summary>
		/// Marker file written when the player deliberately disconnects the social account (FacebookLogoutRequest),
		/// so that the next start does not restore the last social id kept in the state (mvcc.lsid).
		/// </summary>
		public static string SOCIAL_DISCONNECTING_FILE_PATH
		{
			get { return Path.Combine(Application.persistentDataPath, "social-disconnecting"); }
		}
	}
}
