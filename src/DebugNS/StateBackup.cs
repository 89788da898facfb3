#region Namespace Imports
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using UnityEngine;
using gs;
#endregion

namespace Talrora.DebugNS
{
	public static class StateBackup
	{
		#region Properties
		private const string STASH_DIR_NAME = "stash";
		private const string STATE_FILE_NAME = "Talrora.State.OfflineDeviceStateManager.dat";
		#endregion

		#region Public Methods
		/// <summary>
		/// Backup the device state (both local and shared) to the "stash" directory, inside the persistant data
		/// path.
		/// </summary>
		public static void StashDeviceState()
		{
			// Outside play mode the file is copied straight away, without the forced update.
			if (Application.isPlaying)
			{
				MonoBehaviourProxy.Instance.StartCoroutine(ForceSaveAndStashOnNextFrame());
			}
			else
			{
				StashDeviceStateNow();
			}
		}
		#endregion

		#region Private Methods
		private static IEnumerator ForceSaveAndStashOnNextFrame()
		{
			try
			{
				// We force an adapter update to ensure that local changes on the device are written to 
				// the local cache before we snapshot the local cache file.
				gs.GS.Api.Update();
			}
			catch (gs.APIError)
			{
				// This *should* never happen--but it might because the GS API might not be initialized
				// if we stash very early in the game load.
				Debug.Log("GS API not initialized; skipping forced save.");
			}
			// Waits one frame after the forced update before copying the file.
			yield return 0;

			StashDeviceStateNow();
		}

		private static void StashDeviceStateNow()
		{
			if (File.Exists(StateFilePath))
			{
				EnsureStashDirExists();
				var now = DateTime.Now;
				// File names are the local time's tick count plus ".stash"; GetTimeFromStashPath
				// parses that number back, so any other name ending in ".stash" in the folder
				// makes it throw.
				var destFile = Path.Combine(StashDir, GetStashPathFromTime(now));
				File.Copy(StateFilePath, destFile);
				Debug.Log("Stashed device state as " + destFile + " at " + now);
			}
			else
			{
				Debug.LogError("No state to stash.");
			}
		}

		/// <summary>
		/// Apply the most recent device stash and leave it there.
		/// </summary>
		public static void ApplyDeviceStateStash()
		{
			Apply(path =>
			{
				Debug.Log("Applied device state stash " + path + " from " + GetTimeFromStashPath(path));
			});
		}

		/// <summary>
		/// Apply the most recent device stash and remove it from the list.
		/// </summary>
		public static void PopDeviceStateStash()
		{
			Apply(path =>
			{
				File.Delete(path);
				Debug.Log("Popped device state stash " + path + " from " + GetTimeFromStashPath(path));
			});
		}

		/// <summary>
		/// Remove the last device state stash from the list.
		/// </summary>
		public static void DropDeviceStateStash()
		{
			// Deletes the newest stash without touching the state file.
			var topStash = GetTopStash();

			if (topStash != null)
			{
				File.Delete(topStash);
				Debug.Log("Dropped device state stash " + topStash + " from " + GetTimeFromStashPath(topStash));
			}
			else
			{
				Debug.LogError("No stash found.");
			}
		}

		public static void ListDeviceStateStashes()
		{
			// Stashes are listed newest first, shown as their local times.
			var allStashed = GetAllStashes().Select(x => GetTimeFromStashPath(x).ToString()).ToArray();

			if (allStashed.Length > 0)
			{
				Debug.Log(string.Format("{0} stash{1} found: {2}", 
					allStashed.Length, 
					allStashed.Length > 1 ? "es" : string.Empty, 
					string.Join(", ", allStashed)));
			}
			else
			{
				Debug.Log("No stashes found.");
			}
		}

		private static void EnsureStashDirExists()
		{
			if (!Directory.Exists(StashDir))
			{
				Directory.CreateDirectory(StashDir);
			}
		}

		private static string GetStashPathFromTime(DateTime time)
		{
			return string.Format("{0}.stash", time.Ticks);
		}

		private static DateTime GetTimeFromStashPath(string stashPath)
		{
			return new DateTime(long.Parse(Path.GetFileNameWithoutExtension(stashPath)));
		}

		private static string GetTopStash()
		{
			return GetAllStashes().FirstOrDefault();
		}

		private static IEnumerable<string> GetAllStashes()
		{
			// Descending name order gives newest first, as long as every tick count has the same
			// number of digits.
			return Directory.Exists(StashDir)
				? Directory.GetFiles(StashDir, "*.stash").OrderByDescending(x => x)
				: Enumerable.Empty<string>();
		}

		private static string StashDir
		{
			get
			{
				return Path.Combine(Application.persistentDataPath, STASH_DIR_NAME);
			}
		}

		private static string StateFilePath
		{
			get
			{
				return Path.Combine(Application.persistentDataPath, STATE_FILE_NAME);
			}
		}

		private static void Apply(Action<string> onApply)
		{
			var topStash = GetTopStash();
			if (!string.IsNullOrEmpty(topStash))
			{
				// Overwrites the live state file; the stash itself is deleted only by the pop
				// callback.
				File.Copy(topStash, StateFilePath, true);
				onApply(topStash);
				// In a built player the app quits right after the copy; in the editor, and outside
				// play mode, nothing stops the game.
				KillApp();
			}
			else
			{
				Debug.LogError("No stash found.");
			}
		}

		private static void KillApp()
		{
			if (Application.isPlaying)
			{
				if (Application.isEditor)
				{
					// No way to restart the game in a new process. Leave the player to do that manually.
				}
				else
				{
					// Fail noisily outside the editor so we don't accidentally deploy stashing code.
					Application.Quit();
				}
			}
		}
		#endregion
	}
}
