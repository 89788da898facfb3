/*
 * Ends the intro by optionally switching the active camera and showing the HUD, then completes at
 * once. A separate static helper runs before content replay: it aims the world camera at the
 * character or building named in the first entry of the quest's chain data, and copies that view
 * into the narrative camera.
 */
using System.Collections.Generic;
using Core;
using gs.data;
using Talrora.Characters;
using Talrora.GameStates.World;
using Talrora.GameStates.World.Buildings;
using Talrora.Managers;
using UnityEngine;

namespace Talrora.Command
{
    public class SkipIntroCommand : BaseCommand
    {
        /// <inheritdoc cref="BaseCommand.Start"/>
        public override void Start()
        {
            // Optionally switch to a new camera
            string switchToCameraName = gs.data.Data.Opt(data, "switch-to-camera", (string)null);
            if (!string.IsNullOrEmpty(switchToCameraName))
            {
                CameraManager.SwitchActiveCamera(switchToCameraName);
            }

            WorldUI.Instance.ShowHud(true, true);

            Complete();
        }
        
        /// <summary>
        ///     <para>This is a static method that should be called at the start of the content replay to ensure the
        ///     camera is aimed at the expected object <see cref="WorldCamera"/></para>
        /// </summary>
        /// <param name="data">Quest data structure</param>
        public static void TryPrePositionCamera(PropertyContainer data)
        {
            // Only the first chain entry is read, and a missing or empty list leaves the camera
            // unchanged.
            List<object> dataKeys = data.Get<List<object>>("chaindatakey");
            if (dataKeys == null || dataKeys.Count == 0)
            {
                return;
            }

            Transform trackingTransform = null;
            string characterId = gs.data.Data.Opt(dataKeys[0], CHARACTER_ID_KEY, (string)null);
            if (!string.IsNullOrEmpty(characterId))
            {
                Character character = CharacterManager.GetCharacter(characterId);
                if (character != null)
                {
                    trackingTransform = character.TrackingNode;
                }
            }
            // The character takes priority. The building id is used only when no character
            // tracking node was found, for example when a character id is set but that character
            // does not exist.
            string buildingId = gs.data.Data.Opt(dataKeys[0], BUILDING_ID_KEY, (string)null);
            if (trackingTransform == null && !string.IsNullOrEmpty(buildingId))
            {
                BaseBuilding building = BuildingManager.GetBuilding(buildingId);
                if (building != null)
                {
                    trackingTransform = building.transform;
                }
            }

            if (trackingTransform != null)
            {
                // The look-at and distance calls are both given 0 as their second argument. The
                // narrative camera then copies the world camera, so both start from the same view.
                WorldCamera.ActiveInstance.SetLookAtPosition(trackingTransform.position, 0f);
                WorldCamera.ActiveInstance.SetCameraDistance(WorldCamera.ActiveInstance.IntroStartDist, 0f);
                NarrativeCamera.ActiveInstance.CopyFrom(WorldCamera.ActiveInstance, null);
            }
        }

    }
}
