using UnityEngine;
using System;
using Core.Pool;
using Talrora.UI;
using Talrora.UI.State;
using Talrora.Managers;
using Talrora.Utils;
using TMPro;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// A menu item within the Production Building Menu. Flips between a Locked and Unlocked state.
	/// </summary>
	public class ProductionBuildingMenuSlot : MonoBehaviour
	{
		#region Constants
		
		/// <summary>
		/// These names must match the states set up on the matching UIStateController.
		/// </summary>
		private const string LOCKED_STATE_NAME_LOCKED = "Locked";
		private const string LOCKED_STATE_NAME_UNLOCKED = "Unlocked";
		private const string LOCKED_STATE_NAME_UNLOCKED_PENDING = "UnlockedPending";
		
		private const string IN_PRODUCTION_STATE_NAME_IDLE = "Idle";
		private const string IN_PRODUCTION_STATE_NAME_IN_PRODUCTION = "InProduction";
		
		private const string NEXT_SLOT_STATE_NAME_NEXT = "Next";
		private const string NEXT_SLOT_STATE_NAME_NOT_NEXT = "NotNext";
		
		#endregion
		
		#region Members
		
		/// <summary>
		/// Bounce-on-tap animation
		/// </summary>
		[SerializeField]
		[Tooltip("Bounce-on-tap animation")]
		[Header("UI Variables")]
		private Animation bounceAnimation;

		/// <summary>
		/// Box Collider
		/// </summary>
		[Tooltip("Box Collider")]
		[SerializeField]
		private BoxCollider boxCollider;
		
		/// <summary>
		/// Texture that is replaced with the good icon
		/// </summary>
		[SerializeField]
        [Tooltip("Texture that is replaced with the good icon")]
		private UIAsyncTexture texture;
		
		/// <summary>
		/// UI controller for the locked state
		/// </summary>
		[SerializeField]
        [Tooltip("UI controller for the locked state")]
		private UIStateController lockedStateController;
		
		/// <summary>
		/// UI controller for the in-production state
		/// </summary>
        [Tooltip("UI controller for the in-production state")]
		[SerializeField]
		private UIStateController inProductionStateController;
		
		/// <summary>
		/// UI controller for the if next slot
		/// </summary>
        [Tooltip("UI controller for the if next slot")]
		[SerializeField]
		private UIStateController nextSlotStateController;
		
		/// <summary>
		/// Tweener to play on selected
		/// </summary>
		[SerializeField]
        [Tooltip("Tweener to play on selected")]
		private TweenScale selectedTweenScale;
		
		/// <summary>
		/// Text replaced with the remaining time
		/// </summary>
		[SerializeField]
        [Tooltip("Text replaced with the remaining time")]
		private TextMeshPro timerText;
		
		/// <summary>
		/// Text replaced with the rush cost
		/// </summary>
        [Tooltip("Text replaced with the rush cost")]
		[SerializeField]
		private TextMeshPro rushCostText;
		
		private string rushCostTextFormat;
		
		/// <summary>
		/// Text replaced with the unlock cost
		/// </summary>
        [Tooltip("Text replaced with the unlock cost")]
		[SerializeField]
		private TextMeshPro unlockCostText;
		
		private string unlockCostTextFormat;
		
		/// <summary>
		/// Event Handler when the player rushes the menu item.
		/// </summary>
		public event EventHandler Rushed = delegate {};
		#endregion
		
		#region Properties
		
		/// <summary>
		/// Returns the texture that the good icon is replaced with
		/// </summary>
		/// <value>The texture to replace the good icon with</value>
		public UIAsyncTexture Texture
		{
			get
			{
				return this.texture;
			}
		}
		
		/// <summary>
		/// Sets if the good is in production
		/// </summary>
		/// <value><c>true</c> if in production; otherwise, <c>false</c>.</value>
		public bool InProduction
		{
			set 
			{
                string inProductionStateName;
                // Left null unless production has just stopped; when null, the locked controller
                // is not touched.
                string unlockedStateName = null;
                if (value)
                {
                    inProductionStateName = IN_PRODUCTION_STATE_NAME_IN_PRODUCTION;
                }
                else
                {
                    inProductionStateName = IN_PRODUCTION_STATE_NAME_IDLE;
                    // When production stops, a slot whose locked controller has a state (not -1)
                    // other than Locked moves to UnlockedPending.
                    if (lockedStateController.CurrentState != -1 && lockedStateController.CurrentStateName != LOCKED_STATE_NAME_LOCKED)
                    {
                        unlockedStateName = LOCKED_STATE_NAME_UNLOCKED_PENDING;
                    }
                }
                
                // The production state changes before the locked state.
                inProductionStateController.ChangeState(inProductionStateName);
                if (!string.IsNullOrEmpty(unlockedStateName))
                {
                    lockedStateController.ChangeState(unlockedStateName);
                }
			}
		}
		
		/// <summary>
		/// Sets if this menu item is the next one to produce.
		/// </summary>
		/// <value><c>true</c> if next to produce; otherwise, <c>false</c>.</value>
		public bool NextToProduce
		{
			set 
			{
                string stateName = value ? NEXT_SLOT_STATE_NAME_NEXT : NEXT_SLOT_STATE_NAME_NOT_NEXT;
				nextSlotStateController.ChangeState(stateName);
			}
		}
		
		/// <summary>
		/// Sets whether the slot is locked or not.
		/// </summary>
		/// <value><c>true</c> if locked; otherwise, <c>false</c>.</value>
		public bool Locked
		{
			get
			{
				// Anything other than Unlocked counts as locked, including UnlockedPending and
				// having no state.
				return lockedStateController.CurrentStateName != LOCKED_STATE_NAME_UNLOCKED;
			}
			set
			{
                string stateName = value ? LOCKED_STATE_NAME_LOCKED : LOCKED_STATE_NAME_UNLOCKED;
				lockedStateController.ChangeState(stateName);
			}
		}

		/// <summary>
		/// Set the slot as highlighted.
		/// </summary>
		public bool Highlighted
		{
			set
			{
				// Has no effect when no tweener is assigned.
				if(selectedTweenScale != null)
				{
					if (value)
					{
						selectedTweenScale.PlayForward();
					}
					else
					{
						selectedTweenScale.PlayReverse();
					}
				}
			}
		}
		
		/// <summary>
		/// Sets the amount of time remaining.
		/// </summary>
		/// <value>The amount of time remaining in seconds.</value>
		public TimeSpan TimeRemaining
		{
			set
			{
				timerText.text = LocalizationUtils.Get("(countdown_timer_dynamic_2fig)", value);
			}
		}

		/// <summary>
		/// Sets the rush cost.
		/// </summary>
		/// <value>The rush cost in premium currency.</value>
		public int RushCost
		{
			set
			{
				// The format is read from the label's own text on the first set, before that text
				// is overwritten. It is expected to hold a {0} placeholder.
				if (rushCostTextFormat == null)
				{
					rushCostTextFormat = rushCostText.text;
				}
				
				// A zero cost shows the localized free text instead of a number.
				if(value == 0)
				{
					rushCostText.text = LocalizationUtils.Get("cost-free");
				}
				else
				{
				    rushCostText.text = string.Format(rushCostTextFormat, value.ToString());
				}
			}
		}
		
		/// <summary>
		/// Sets the unlock cost.
		/// </summary>
		/// <value>The unlock cost.</value>
		public void SetUnlockData(string currencyType, int cost)
		{
			// As with the rush cost, the format is read from the label once. Here {0} receives the
			// cost and {1} the icon id.
			if (unlockCostTextFormat == null)
			{
				unlockCostTextFormat = unlockCostText.text;
			}
			
			// Any currency type other than "premium" gets the soft currency icon.
			string iconId = (currencyType == "premium") ? "hard-currency-icon" : "soft-currency-icon";
			unlockCostText.text = string.Format(unlockCostTextFormat, cost, iconId);
		}
		#endregion
		
		#region UI Event Handlers
		
		/// <summary>
		/// Triggered when the menu item has been clicked on.
		/// </summary>
		private void OnClick()
		{
			if (bounceAnimation != null)
			{
				// The bounce plays on every click, but a rush happens only while the slot is in
				// production.
				bounceAnimation.Play ();
			}
			
			if (inProductionStateController.CurrentStateName == IN_PRODUCTION_STATE_NAME_IN_PRODUCTION)
			{
				Rush ();
			}
		}

		/// <summary>
		/// Executes rushing the production menu item.
		/// </summary>
		public void Rush()
		{
			// Rushed starts as an empty delegate, so it can be invoked without a null check.
			Rushed(this, EventArgs.Empty);
		}
		#endregion

		#region Accessors

		public BoxCollider BoxCollider
		{
			get
			{
				return boxCollider;
			}
			set
			{
				boxCollider = value;
			}
		}

		#endregion
	}
}
