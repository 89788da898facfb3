using Core;
using Core.AssetManager;
using Core.AsyncTasks;
using Core.Network.RESTfulServices;
using Core.NotificationSystem;
using Talrora.AsyncTasks;
using Talrora.DataModel;
using Talrora.Connection;
using Talrora.GS2JSON;
using Talrora.Managers;
using Talrora.Misc;
using Talrora.Misc.Localization;
using Talrora.UI;
using Talrora.Utils;
using Stores;
using UnityEngine;
using Core.UI;
using Talrora.Time;
using gs;

namespace Talrora.GameStates.Loading {
	public class LoadingContainer : BaseGameStateContainer {
	}
}
