namespace Talrora.Connection
{
	/// <summary>
	/// How far the device can reach, in order: nothing, the internet, the game server
	/// (ConnectionMonitor compares them with &lt; and &gt;).
	/// </summary>
	public enum ConnectionStatus
	{
		None = 0,
		Internet = 1,
		GameServer = 2
	}
}
