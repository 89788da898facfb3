/*
 * Static helpers that delete locally cached data files, set, randomise or remove the device
 * identifier kept in PlayerPrefs, and quit the application outside the editor.
 */
using System;
using System.IO;
using Core;
using Core.AssetManager;
using Core.Logging;
using Talrora.Cutscenes;
using Talrora.GameStates.World;
using Talrora.Managers;
using UnityEngine;
using Environment = Talrora.Utils.Environment;

namespace Talrora.Utils
{
    public static class GameUtils
    {
        /// <summary>
        /// This will delete any cached data.
        /// </summary>
        public static void KillGSCache()
        {
            // Fixed file names under Application.persistentDataPath; each is deleted only if
            // present, so a missing file raises no error.
            string backupFileName = Application.persistentDataPath + "/" + "gsFileStore.bck";
            string jsonFileName = Application.persistentDataPath + "/" + "gsFileStore.json";
            string newFileName = Application.persistentDataPath + "/" + "gsFileStore.new";

            //first check it is there.
            if (File.Exists(backupFileName))
            {
                File.Delete(backupFileName);
            }

            if (File.Exists(jsonFileName))
            {
                File.Delete(jsonFileName);
            }

            if (File.Exists(newFileName))
            {
                File.Delete(newFileName);
            }

            // Directory.GetFiles with a search pattern looks only in the top directory, so .dat
            // files in subfolders remain.
            string[] files = Directory.GetFiles(Application.persistentDataPath, "*.dat");
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// A null or empty id removes the deviceIdentifier key instead of storing an empty string;
        /// ClearDeviceIdentifier relies on this.
        /// </summary>
        public static void SetDeviceIdentifier(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                PlayerPrefs.DeleteKey("deviceIdentifier");
            }
            else
            {
                PlayerPrefs.SetString("deviceIdentifier", id);
            }
        }

        public static void ScrambleDeviceIdentifier()
        {
            SetDeviceIdentifier(Guid.NewGuid().ToString());
        }

        public static void ClearDeviceIdentifier()
        {
            SetDeviceIdentifier(null);
        }

        public static void KillApp()
        {
            // Application.Quit is ignored in the editor, so the call is skipped there.
            if (Application.isEditor)
            {
                return;
            }

            Application.Quit();
        }
    }
}
