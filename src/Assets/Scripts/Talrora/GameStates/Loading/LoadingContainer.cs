/*
 * Container for the Loading state that adds nothing to its base class; the startup loading work is
 * driven by LoadingState.
 */
using Core;
using Core.AssetManager;
using Core.AsyncTasks;
using Talrora.AsyncTasks;
using Talrora.DataModel;
using Talrora.Connection;
using Talrora.Managers;
using Talrora.Misc;
using Talrora.UI;
using Talrora.Utils;
using UnityEngine;
using gs;

namespace Talrora.GameStates.Loading {
	public class LoadingContainer : BaseGameStateContainer {
	}
}
