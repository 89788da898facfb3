/*
 * Debug editor that sets a player currency balance to a typed amount. Init reads "currency-type"
 * and shows the current balance as placeholder text. OnUpdateValue turns the typed number into a
 * consume or an add on the player model, then reports the currency type as a changed path.
 */
using System;
using Core;
using Talrora.Managers;
using UnityEngine;
using UnityEngine.UI;
using Talrora.DataModel;

namespace Talrora.DebugConsole
{
	public class CurrencyEditor : BaseValueEditor
	{
		public enum States { Unknown, Default, Editing }

		private InputField inputField;
		private Text placeholderText;
		private Text inputFieldText;
		private string currencyType;
		/// <summary>
		/// Starts at Unknown, so the first SetState(Default) in Init is not skipped by the equality
		/// check.
		/// </summary>
		private States state;

		public override void Init(JSONObject configJson, Action<string> stateChangedCallback)
		{
			base.Init(configJson, stateChangedCallback);

			inputField = transform.FindChildComponent<InputField>("InputField");
			inputFieldText = transform.FindChildComponent<Text>("InputField/Text");
			placeholderText = transform.FindChildComponent<Text>("InputField/Placeholder");

			currencyType = JSONUtils.String(configJson, "currency-type", string.Empty);

			SetState(States.Default);
		}

		/// <summary>
		/// Example: with a balance of 100, typing 70 gives a diff of -30, so 30 is consumed; typing
		/// 150 gives 50, so 50 is added. Empty, non-integer or unchanged input returns without
		/// touching the balance.
		/// </summary>
		public void OnUpdateValue()
		{
			if (string.IsNullOrEmpty(inputFieldText.text))
			{
				return;
			}

			int amount;
			if (!int.TryParse(inputFieldText.text, out amount))
			{
				return;
			}

			int currentAmount = PlayerModel.Instance.CurrencyBalance(currencyType);
			int diff = amount - currentAmount;
			if (diff == 0)
			{
				return;
			}

			if (diff < 0)
			{
				PlayerModel.Instance.CurrencyConsume(currencyType, Mathf.Abs(diff)).Apply();
			}
			else
			{
				PlayerModel.Instance.CurrencyAdd(currencyType, diff, "soft", false, null).Apply();
			}

			DispatchStateChangedEvent(currencyType);

			inputField.DeactivateInputField();
		}

		private void SetState(States newState)
		{
			if (state == newState)
			{
				return;
			}

			state = newState;

			switch (newState)
			{
			case States.Default:
				placeholderText.text = PlayerModel.Instance.IsCurrency(currencyType) ? PlayerModel.Instance.CurrencyBalance(currencyType).ToString() : "Missing Data";
				break;
			case States.Editing:
				break;
			}
		}

		public override void Reset()
		{
			inputField.DeactivateInputField();
		}
	}
}
