/*
 * Shows a localized bark tooltip above a tapped character and ends when the player taps again or
 * an auto-close delay elapses. OnEnter reads the character from stateData, builds the tooltip over
 * the character's eyes, schedules a delayed auto-complete, and jiggles the live characters tied to
 * the same building. OnExit cancels that delayed call and destroys the tooltip.
 */
using System;
using System.Collections.Generic;
using Core;
using Core.AssetManager;
using Talrora.Characters;
using Talrora.DataModel;
using Talrora.GameStates.World.Actions;
using Talrora.Managers;
using Talrora.Utils;
using UnityEngine;

namespace Talrora.GameStates.World.Actions
{
	/// Handles character tap behavior
	public class CharacterTappedAction : BaseAction
	{
		/// <summary>
		/// Added to the tooltip's world Y after it is overlaid on the eyes, which lifts it above
		/// the head.
		/// </summary>
		const float TOOLTIP_WORLD_OFFSET = 0.4f;

		private Character character;
		private BarkTechTooltip tooltip;

		public CharacterTappedAction()
		{
		}

		#region State Overrides

		public override void OnEnter()
		{
			base.OnEnter();

			character = stateData.Get<Character>("character");
			
			CreateTooltip();

            List<CharacterDef> nearbyCharacters = CharacterManager.GetAssociatedCharactersDefsByBuildingId(character.CharacterDef.AssociatedBuildingId);
            foreach( CharacterDef charDef in nearbyCharacters )
            {
                // A def with no live Character returns null and is skipped.
                Character char2 = CharacterManager.GetCharacter(charDef.Id);
                if(char2 != null)
                {
                    char2.Jiggle(null);
                }
            }
		}

		public override void OnExit()
		{
			base.OnExit();

			DelayedCallController.CancelCall(OnAutoComplete);

			if (tooltip != null)
			{
				tooltip.Dispose();
				
				UnityEngine.Object.Destroy(tooltip.gameObject);
				tooltip = null;
			}
		}

		public override void OnInputEvent(InputEvents inputEvent, InputManager.InputEventInfo inputEventInfo)
		{
			Complete();
		}

		#endregion

		#region Helper Methods

		private void CreateTooltip()
		{
			// Keeps an existing tooltip and does not schedule a second auto-close.
			if (tooltip != null)
			{
				return;
			}

			bool characterIsLocked = !CharacterManager.IsCharacterUnlocked(character);

			string mainLocKey = CharacterBarkManager.GetCharacterLocString(character, characterIsLocked);
			// Locked characters get a subtitle asking for more quests; unlocked ones pass a null
			// subtitle.
			string subtitleLocKey = characterIsLocked ? LocalizationUtils.Get("bark-tech-complete-more-quests") : null;
			
			tooltip = AssetManager.Instance.Instantiate<GameObject>("BarkTechToolTip").GetComponent<BarkTechTooltip>();
			tooltip.Init(mainLocKey, subtitleLocKey);
			
			tooltip.CachedTransform.SetParent(TalroraGameStateController.Instance.OverlayContainer, false);
			
			NGUIMath.OverlayPosition(tooltip.CachedTransform, character.EyesTransform.position, WorldCamera.ActiveInstance.Camera, TalroraUICamera.ActiveInstance);
			Vector3 tooltipLocalPos = tooltip.CachedTransform.position;
			tooltipLocalPos.y += TOOLTIP_WORLD_OFFSET;
			// Z is zeroed so the tooltip sits on the UI plane after the overlay conversion.
			tooltipLocalPos.z = 0;
			tooltip.CachedTransform.position = tooltipLocalPos;

			DelayedCallController.DelayCall(tooltip.AutoCloseDelay, OnAutoComplete);
		}

		private void OnAutoComplete()
		{
			// With a tooltip, completion waits for its hidden callback so the hide can play out;
			// without one, the action completes at once.
			if (tooltip != null)
			{
				tooltip.callbacksToCallOnHidden += Complete;
				tooltip.Hide( false );
			}
			else
			{
				Complete();
			}
		}

		#endregion
	}
}
