/*
 * Builds the landing screen and turns a Play click into a state-machine event. Awake fills the
 * WorldSelect popup with every name in WorldManager.WorldNames and writes the bundle and build
 * labels. OnPlayClicked later reads the popup's current value and sends it as worldName with
 * ENTER_WORLD_EVENT, which LandingState handles.
 */
using Core;
using Talrora.GameStates.World;
using Talrora.Managers;
using Talrora.Misc;
using Talrora.Utils;
using UnityEngine;
using GameObjectUtils = Core.GameObjectUtils;

namespace Talrora.GameStates.Landing {
	public class LandingContainer : BaseGameStateContainer {

		// Cached reference to the transform
		Transform cachedTransform;
		
		// Popup list for selecting a test world
		UIPopupList worldSelectPopupList;
		
		private void Awake() {
			// Cache reference to transform
			cachedTransform = transform;
			
			// Init display
			worldSelectPopupList = GameObjectUtils.FindChildComponent<UIPopupList>(this.cachedTransform, "WorldSelect");
			
			var worldNames = WorldManager.WorldNames;
			foreach (string worldName in worldNames) {
				worldSelectPopupList.AddItem(worldName);
			}

			// Starts the selection on "default", the same world name LoadingState uses when it
			// goes straight to the World state.
			worldSelectPopupList.Set("default", true);
			
			// With no Environment instance both labels read Missing rather than a version or build
			// number.
			if (Environment.Instance == null) {
				GameObjectUtils.FindChildComponent<UILabel>(transform, "BundleLabel").text = string.Format( "Bundle Version: Missing" );
				GameObjectUtils.FindChildComponent<UILabel>(transform, "BuildNumberLabel").text = string.Format( "Build Number: Missing" );
			}
			else {
				GameObjectUtils.FindChildComponent<UILabel>(transform, "BundleLabel").text = string.Format( "Bundle Version: {0}", Environment.Instance.BundleVersion );
				GameObjectUtils.FindChildComponent<UILabel>(transform, "BuildNumberLabel").text = string.Format( "Build Number: {0}", Environment.Instance.BuildNumber );
			}
		}
		
		public void OnPlayClicked() {
			// Whatever entry the popup shows at click time becomes the world to enter; nothing
			// here checks it against WorldNames.
			var selectedWorldName = worldSelectPopupList.value;
			PropertyContainer parameters = new PropertyContainer("worldName", selectedWorldName);
			DispatchEvent(LandingState.ENTER_WORLD_EVENT, parameters);
		}
	}
}
