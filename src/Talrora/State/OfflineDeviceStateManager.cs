using System.Collections.Generic;
using System.IO;
using gs;

namespace Talrora.State
{
	/// <summary>
	/// The state manager of offline mode (empty server URL): the file
	/// persistentDataPath/Talrora.State.OfflineDeviceStateManager.dat is the player's only save (StateBackup copies it).
	/// A first start begins from state0; later starts load the save.
	/// </summary>
	public class OfflineDeviceStateManager : TalroraDeviceStateManager
	{
		public override void Init(Client api, IDictionary<string, object> state0)
		{
			bool hasSave = File.Exists(FilePath) || File.Exists(FilePath + ".bck");
			base.Init(api, state0);
			UnityEngine.Debug.Log(hasSave ? "Offline state loaded from " + FilePath : "Offline state started from state0; saving to " + FilePath);
		}
	}
}
