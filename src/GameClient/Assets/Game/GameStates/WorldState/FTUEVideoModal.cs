/*
 * Plays one named video state inside a modal panel. Init fails and hides the modal if the state
 * controller does not have that state. Skipping reveals buttons whose tweens have not yet scaled
 * them in. The back button first tries to skip, and continues only when there is nothing left to
 * reveal.
 */
using System;
using Talrora.Managers;
using Talrora.UI.State;
using UnityEngine;

namespace Talrora.GameStates.World.UI
{
	public class FTUEVideoModal : MonoBehaviour
	{		
		public const string ASSET_ID = "FTUEVideoPopup";
		
		[SerializeField]
		private UIPanel panel;

		[SerializeField]
		private UIStateController videoSC;

		[SerializeField]
		private UITweener[] buttonTweens;
		
		private Action onContinuePressed;

		/// <summary>
		/// Returns false and deactivates the object when the state is unknown; in that case it
		/// subscribes to nothing and adds no panel.
		/// </summary>
		public bool Init(string videoState, Action onContinuePressed)
		{
			if (!videoSC.HasState(videoState))
			{
				gameObject.SetActive(false);
				return false;
			}

			videoSC.ChangeState(videoState);

			this.onContinuePressed = onContinuePressed;
			Core.InputManager.Instance.BackButtonPressed += OnBackButtonPressed;
			PanelManager.AddPanel(panel, true, false);

			return true;
		}

		public void Dispose()
		{
			Core.InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;
			PanelManager.RemovePanel(panel);

			onContinuePressed = null;
		}
		
		///<summary>
		/// This is attatched to a button and called from the inspector.
		///</summary>
		public void OnSkipPressed()
		{
			TrySkip();
		}
		
		///<summary>
		/// This is attatched to a button and called from the inspector.
		///</summary>
		public void OnContinuePressed()
		{
			// Unsubscribes first so a later back press cannot continue a second time. Removing the
			// same handler again in Dispose has no effect, as with any C# event.
			Core.InputManager.Instance.BackButtonPressed -= OnBackButtonPressed;

			if (onContinuePressed != null)
			{
				onContinuePressed();
			}
		}

		/// <summary>
		/// A button at zero scale counts as not yet revealed. Its tween is restarted with no delay,
		/// and the method returns true if it revealed at least one button.
		/// </summary>
		private bool TrySkip()
		{
			bool result = false;
			foreach (UITweener buttonTween in buttonTweens)
			{
				if (buttonTween.isActiveAndEnabled && buttonTween.transform.localScale == Vector3.zero)
				{
					buttonTween.ResetToBeginning();
					buttonTween.delay = 0.0f;
					buttonTween.PlayForward();
					result = true;
				}
			}

			return result;
		}

		/// <summary>
		/// The first back press reveals any hidden buttons; a press made once no button is at zero
		/// scale runs the continue callback.
		/// </summary>
		private void OnBackButtonPressed(object sender, EventArgs e)
		{
			if (!TrySkip())
			{
				OnContinuePressed();
			}
		}
	}

	
}
