using System.Collections.Generic;
using System.IO;
using gs;

namespace Talrora.State
{
	/// <summary>
	/// The state manager of offline mode (empty server URL, TalroraDataManager.OfflineMode): the file
	/// persistentDataPath/Talrora.State.OfflineDeviceStateManager.dat is the player's only save (StateBackup copies it).
	/// A first start begins from state0; later starts load the save. The live state tree is the game's own state0
	/// dictionary (TalroraDataManager.State0, handed over in the descriptor) filled with the save, so that
	/// TalroraDataManager.State in offline mode and GS.Api.State are one and the same tree.
	/// </summary>
	public class OfflineDeviceStateManager : TalroraDeviceStateManager
	{
		public override void Init(Client api, IDictionary<string, object> state0)
		{
			bool hasSave = File.Exists(FilePath) || File.Exists(FilePath + ".bck");
			base.Init(api, state0);
			if (state0 != null && !state0.IsReadOnly && !ReferenceEquals(State, state0))
			{
				IDictionary<string, object> live = State;
				state0.Clear();
				foreach (KeyValuePair<string, object> pair in live)
				{
					state0[pair.Key] = pair.Value;
				}
				State = state0;
			}
			UnityEngine.Debug.Log(hasSave ? "Offline state loaded from " + FilePath : "Offline state started from state0; saved to " + FilePath);
		}
	}
}
