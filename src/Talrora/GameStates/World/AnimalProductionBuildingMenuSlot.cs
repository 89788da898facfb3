using System;
using Talrora.UI.State;
using UnityEngine;

namespace Talrora.GameStates.World
{
	/// <summary>
	/// A queue slot of the animal production menu, in one of the states "Locked", "Unfilled", "Ready", "Filled"
	/// or "InProduction" (shown through its UI state controller); a tap on a slot in production asks to rush it.
	/// </summary>
	public class AnimalProductionBuildingMenuSlot : MonoBehaviour
	{
		[SerializeField]
		private UIStateController stateController;
		[SerializeField]
		private BoxCollider boxCollider;
		[SerializeField]
		private TMPro.TextMeshPro rewardQuantityLabel;
		[SerializeField]
		private TMPro.TextMeshPro timeRemainingLabel;
		[SerializeField]
		private TMPro.TextMeshPro costLabel;

		private Transform cachedTransform;
		private int rewardQuantity;
		private int rushCost;
		private TimeSpan timeRemaining;

		public event EventHandler Rushed = delegate { };

		public string CurrentState { get; private set; }
		public string UnlockCurrencyType { get; private set; }
		public int UnlockCost { get; private set; }

		public Transform CachedTransform
		{
			get
			{
				if (cachedTransform == null)
				{
					cachedTransform = transform;
				}
				return cachedTransform;
			}
		}

		public BoxCollider BoxCollider
		{
			get
			{
				if (boxCollider == null)
				{
					boxCollider = GetComponent<BoxCollider>();
				}
				return boxCollider;
			}
		}

		public int RewardQuantity
		{
			get { return rewardQuantity; }
			set
			{
				rewardQuantity = value;
				SetLabel(rewardQuantityLabel, "x" + value);
			}
		}

		public int RushCost
		{
			get { return rushCost; }
			set
			{
				rushCost = value;
				SetLabel(costLabel, value.ToString());
			}
		}

		public TimeSpan TimeRemaining
		{
			get { return timeRemaining; }
			set
			{
				timeRemaining = value;
				SetLabel(timeRemainingLabel, Utils.RichTextUtils.TimerString(value));
			}
		}

		public void SetState(string state)
		{
			CurrentState = state;
			if (stateController != null)
			{
				stateController.ChangeState(state);
			}
		}

		public void SetUnlockData(string currencyType, int cost)
		{
			UnlockCurrencyType = currencyType;
			UnlockCost = cost;
			SetLabel(costLabel, cost.ToString());
		}

		/// <summary>Whether the world point lies within the slot's collider (a dragged ingredient over it).</summary>
		public bool ContainsPoint(Vector3 worldPoint)
		{
			if (BoxCollider == null)
			{
				return false;
			}
			Bounds bounds = BoxCollider.bounds;
			worldPoint.z = bounds.center.z;
			return bounds.Contains(worldPoint);
		}

		void OnClick()
		{
			if (CurrentState == "InProduction")
			{
				Rushed(this, EventArgs.Empty);
			}
		}

		private static void SetLabel(TMPro.TextMeshPro label, string text)
		{
			if (label != null)
			{
				label.text = text;
			}
		}
	}
}
