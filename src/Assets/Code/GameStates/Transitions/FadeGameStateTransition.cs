/*
 * Fades from a still of the last frame into the new state. OnLoad loads the container asset;
 * OnPrefabLoaded instantiates it with its texture hidden and grabs the screen at end of frame
 * before calling OnLoaded. OnInit assigns the screenshot, OnEnter shows it over the hidden
 * previous state, OnUpdate lowers its alpha to zero over 0.3 seconds, and OnExit frees the texture
 * and the container.
 */
using Core;
using Core.AssetManager;
using gs;
using UnityEngine;

namespace Talrora.GameStates.Transitions
{
	public class FadeGameStateTransition : Core.BaseGameStateTransition
	{
		private const float TRANSITION_TIME_SECONDS = 0.3f;
		
		private float transitionTime;
		private GameObject go;
		private UITexture uiTexture;
		private Texture2D screenshotTexture;
		
		public override void OnLoad()
		{
			base.OnLoad();
			AssetManager.Instance.LoadAssetsAsync(new System.Collections.Generic.List<string> { "fadetransitioncontainer" }, OnPrefabLoaded);
		}
		
		private void OnPrefabLoaded(AssetLoadProxy loadProxy)
		{
			go = AssetManager.Instance.Instantiate<GameObject>("fadetransitioncontainer");
			go.transform.SetParent(TalroraGameStateController.Instance.UIRootTransform, false);
			uiTexture = GameObjectUtils.FindChildComponent<UITexture>(go.transform, "Texture");
			uiTexture.enabled = false;
			// The screen is read at end of frame, once rendering has finished.
			DelayedCallController.WaitForEndOfFrame(CreateScreenshot);
		}
		
		public override void OnInit()
		{
			base.OnInit();
			uiTexture.mainTexture = screenshotTexture;
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			uiTexture.enabled = true;
			lastState.Container.gameObject.SetActive(false);
		}
		
		public override void OnUpdate(float elapsed)
		{
			base.OnUpdate(elapsed);
			
			transitionTime += elapsed;
			// Alpha falls linearly: after 0.15 s of summed elapsed time it is 1 - 0.5 = 0.5, and
			// from 0.3 s on it is clamped to 0.
			uiTexture.alpha = 1f - Mathf.Clamp01(transitionTime / TRANSITION_TIME_SECONDS);
			
			if (transitionTime >= TRANSITION_TIME_SECONDS)
			{
				OnComplete();
			}
		}
		
		public override void OnExit()
		{
			base.OnExit();
			
			if (uiTexture != null)
			{
				// The texture is detached before the screenshot behind it is destroyed.
				uiTexture.mainTexture = null;
			}
			if (screenshotTexture != null)
			{
				Object.Destroy(screenshotTexture);
			}
			if (go != null)
			{
				Object.Destroy(go);
			}
		}
		
		private void CreateScreenshot()
		{
			// Sized to the full screen so ReadPixels copies the whole frame at origin 0,0.
			screenshotTexture = new Texture2D(Screen.width, Screen.height);
			screenshotTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			screenshotTexture.Apply();
			OnLoaded();
		}
	}
}
