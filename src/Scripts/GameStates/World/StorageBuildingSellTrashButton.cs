/*
 * A button that switches between selling and trashing items. Its labels show the quantity and the
 * sell value. On press it raises SellClicked or TrashClicked, depending on CurrentState.
 */
namespace Talrora.GameStates.World
{
	using System;
	using UnityEngine;
	using Talrora.UI.State;
	using Talrora.Utils;

	public class StorageBuildingSellTrashButton : MonoBehaviour
	{
		/// <summary>
		/// Rich-text prefix (currency sprite, then size and vertical offset) placed before the sell
		/// value.
		/// </summary>
		public const String SELL_RICH_TEXT = "<size=100%><sprite=\"TextInLine\" name=\"soft-currency-icon\"> <size=150%><voffset=-.1em>";

		public enum State
		{
			Sell,
			Trash,
		}

		public event Action<StorageBuildingSellTrashButton> SellClicked;
		public event Action<StorageBuildingSellTrashButton> TrashClicked;

		[Tooltip("The button object itself.")]
		[Header("UI Variables")]
		[SerializeField]
		private UIButton buttonObject;
		[Tooltip("Label that will be updated with the quantity of items sold when in the \"Sell\" state.")]
		[SerializeField]
		private TMPro.TextMeshPro sellQuantityLabel;
		[Tooltip("Label that will be updated with the total value of items sold when in the \"Sell\" state.")]
		[SerializeField]
		private TMPro.TextMeshPro sellValueLabel;
		[Tooltip("Label that will be updated with the quantity of items sold when in the \"Trash\" state.")]
		[SerializeField]
		private TMPro.TextMeshPro trashQuantityLabel;
		[SerializeField]
		private UIStateController stateController;

		private bool interactable;
		private State currentState;
		private long quantity;
		private long sellValue;

		/// <summary>
		/// Enables or disables the UIButton found on this GameObject.
		/// </summary>
		public bool Interactable
		{
			get { return interactable; }
			set
			{
				interactable = value;
				GetComponent<UIButton>().isEnabled = value;
			}
		}

		/// <summary>
		/// The enum name ("Sell" or "Trash") is passed to the state controller, so it needs states
		/// with exactly those names.
		/// </summary>
		public State CurrentState
		{
			get { return currentState; }
			set
			{
				currentState = value;
				stateController.ChangeState(currentState.ToString());
			}
		}

		/// <summary>
		/// A negative quantity means "all": for example, -1 shows the sell-all and trash-all texts,
		/// while 3 fills both labels with 3.
		/// </summary>
		public long Quantity
		{
			get { return quantity; }
			set
			{
				quantity = value;

				if (value >= 0)
				{
					sellQuantityLabel.text = LocalizationUtils.Get(
						"sell-x",
						new System.Collections.Generic.Dictionary<string, string> { { "{QUANTITY}", value.ToString() } });

					trashQuantityLabel.text = LocalizationUtils.Get(
						"trash-x",
						new System.Collections.Generic.Dictionary<string, string> { { "{QUANTITY}", value.ToString() } });
				}
				else
				{
					sellQuantityLabel.text = LocalizationUtils.Get("sell-all");
					trashQuantityLabel.text = LocalizationUtils.Get("trash-all");
				}
			}
		}

		public long SellValue
		{
			get { return sellValue; }
			set
			{
				sellValue = value; 
				sellValueLabel.text = $"{SELL_RICH_TEXT}{sellValue}";
			}
		}

		/// <summary>
		/// Nothing happens when the handler for the current state has no subscribers.
		/// </summary>
		public void PressButton()
		{
			if (currentState == State.Sell && SellClicked != null)
				SellClicked(this);
			else if (currentState == State.Trash && TrashClicked != null)
				TrashClicked(this);
		}
	}
}
