/*
 * Shows a UI container asset under the UI root while the world state loads, then finishes on a
 * timer instead of waiting for the player. GetPreloadTask can load the asset ahead of time and
 * leaves its proxy in a static field, so OnLoad reuses it rather than loading again. Control runs
 * from OnLoad through OnPrefabLoaded and two frame waits to OnLoaded. OnEnter then hides the
 * previous state and schedules CompleteTransition, which dispatches TRANSITION_FINISHED_EVENT at
 * end of frame and disposes the UI and the asset.
 */
using System;
using Core;
using Core.AssetManager;
using Core.AsyncTasks;
using Core.Profiling;
using Talrora.GameStates.World;

namespace Talrora.GameStates.Transitions
{
	public class EnterWorldStateTransition : Core.BaseGameStateTransition
	{
		public const string TRANSITION_FINISHED_EVENT = "EnterWorldStateTransition.TRANSITION_FINISHED_EVENT";
		
		private const string ASSET_ID = "enterworldtransitioncontainer";
		
		private UIButton playButton;
		private UnityEngine.Transform transform;
		/// <summary>
		/// Static, so a preload done before any instance exists reaches OnLoad; Dispose clears it,
		/// so a later transition loads afresh.
		/// </summary>
		private static AssetLoadProxy assetLoadProxy;
		private EventDelegate playButtonClickedEventDelegate;
		
		public static IAsyncTask GetPreloadTask()
		{
			PreloadTask task = new PreloadTask();
			// The proxy is stored only when the task completes, so a failed preload leaves the
			// field null and OnLoad loads the asset itself.
			task.TaskCompleted += (obj) =>
			{
				assetLoadProxy = task.AssetLoadProxy;
			};
			return task;
		}
		
		public override void OnLoad()
		{
			base.OnLoad();
			
			// Null means no preload result is waiting; the async load then calls OnPrefabLoaded
			// once done.
			if (assetLoadProxy == null)
			{
				assetLoadProxy = AssetManager.Instance.LoadAssetAsync(ASSET_ID, OnPrefabLoaded);
			}
			else
			{
				OnPrefabLoaded(assetLoadProxy);
			}
		}
		
		private void OnPrefabLoaded(AssetLoadProxy loadProxy)
		{
			// Instantiating by ASSET_ID depends on the asset behind the proxy already being
			// loaded.
			transform = AssetManager.Instance.Instantiate<UnityEngine.GameObject>(ASSET_ID).transform;
			transform.SetParent(TalroraGameStateController.Instance.UIRootTransform, false);
			
			playButton = GameObjectUtils.FindChildComponent<UIButton>(transform, "Button");
			// Hidden at once, so the play path only runs through CompleteTransition.
			playButton.gameObject.SetActive(false);
			playButtonClickedEventDelegate = new EventDelegate(OnClickedPlay);
			playButton.onClick.Add(playButtonClickedEventDelegate);
			
			// OnUIInstantiated waits one more frame, so OnLoaded is signalled two frames after
			// instantiation.
			DelayedCallController.WaitForNextFrame(OnUIInstantiated);
		}
		
		private void OnUIInstantiated()
		{
			DelayedCallController.WaitForNextFrame(OnLoaded);
		}
		
		private void OnClickedPlay()
		{
			// Detaching here and again in Dispose leaves the button holding no handler after the
			// transition ends.
			playButton.onClick.Remove(playButtonClickedEventDelegate);
			DelayedCallController.WaitForEndOfFrame(OnOutroComplete);
		}
		
		private void OnOutroComplete()
		{
			controller.DispatchEvent(TRANSITION_FINISHED_EVENT);
			// Dispose runs after the event is sent, so the UI is still in place while listeners
			// react.
			Dispose();
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			lastState.Container.gameObject.SetActive(false);
			
			// Since we can't seem to close the loading screen if we're just punching through from City to Visit.
			// This is because of an incredibly long load.  So we just complete the transition after 1 second so that the player can "see" what's going on.
			DelayedCallController.DelayCall(1, CompleteTransition);
		}
		
		public void CompleteTransition()
		{
			// OnComplete runs first; the finished event and cleanup follow at end of frame through
			// OnClickedPlay.
			OnComplete();
			OnClickedPlay();
		}
		
		public void Dispose()
		{
			if (transform != null)
			{
				UnityEngine.Object.Destroy(transform.gameObject);
				transform = null;
			}
			// Unloading also resets the shared static proxy.
			if (assetLoadProxy != null)
			{
				AssetManager.Instance.UnloadAssets(assetLoadProxy.LoadId);
				assetLoadProxy = null;
			}
			if (playButton != null)
			{
				playButton.onClick.Remove(playButtonClickedEventDelegate);
			}
		}
		
		private class PreloadTask : AsyncTask
		{
			public AssetLoadProxy AssetLoadProxy { get; private set; }
			
			public PreloadTask() : base(null)
			{
				
			}
			
			public override void StartTask()
			{
				SessionProfiler.RecordSample(string.Empty);
				AssetLoadProxy = AssetManager.Instance.LoadAssetsAsync(new System.Collections.Generic.List<string>{ASSET_ID}, OnAssetsLoadSuccess, OnAssetsLoadFailure);
			}
			
			public override void StopTask()
			{
				// Once started, the preload can only finish through success or error.
				throw new System.InvalidOperationException("Cannot stop a EnterWorldStateTransition.PreloadTask");
			}
			
			private void OnAssetsLoadSuccess(AssetLoadProxy proxy)
			{
				SessionProfiler.RecordSample(string.Empty);
				Complete();
			}
			
			private void OnAssetsLoadFailure(AssetLoadError error)
			{
				// The asset manager's message is wrapped into the task's error before Error()
				// reports failure.
				AsyncTaskError = new AsyncTaskError(error.Message, 5, "error-missing-required-assets");
				Error();
			}
		}
	}
}
