/*
 * Persists the sound and music switches in the shared state under "audiosettings". The constructor
 * creates an empty dictionary there when none exists, so the setters have somewhere to write. Each
 * getter returns true until its key has been set.
 */
using gs.data;
using gs.log;

using Talrora.Managers;

namespace Talrora.DataModel
{
	public class AudioSettingsModel : BaseModel
	{
		public const string STATE_PATH = "audiosettings";
		public const string SOUND_ON_KEY = "soundon";
		public const string MUSIC_ON_KEY = "musicon";

		public AudioSettingsModel()
		{
			fullStatePath = STATE_PATH;
			
			if(State == null)
			{
				Data.Set(TalroraDataManager.State, STATE_PATH, new System.Collections.Generic.Dictionary<string, object>());
			}
		}

		public bool SoundOn
		{
			get
			{
				return Data.Opt(State, SOUND_ON_KEY, true);
			}
			set
			{
				Data.Set(State, SOUND_ON_KEY, value);
			}
		}
		
		public bool MusicOn
		{
			get
			{
				return Data.Opt(State, MUSIC_ON_KEY, true);
			}
			set
			{
				Data.Set(State, MUSIC_ON_KEY, value);
			}
		}
	}
}
