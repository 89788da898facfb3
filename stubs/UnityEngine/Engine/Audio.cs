// Stand-in for Unity's engine API (UnityEngine): AudioSource and AudioClip. No sound is made: a source
// counts as playing its clip for the clip's length in game time (for ever when it loops).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length = 1f;
	}

	public class AudioSource : Behaviour
	{
		[SerializeField] private AudioClip m_audioClip;
		[SerializeField] private float m_Volume = 1f;
		[SerializeField] private float m_Pitch = 1f;
		[SerializeField] private bool m_Loop;
		[SerializeField] private bool m_Mute;

		[System.NonSerialized] private AudioClip playingClip;
		[System.NonSerialized] private float playStart;
		[System.NonSerialized] private float oneShotEnd;

		public AudioClip clip
		{
			get { return m_audioClip; }
			set { m_audioClip = value; }
		}

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = Mathf.Clamp01(value); }
		}

		public bool loop
		{
			get { return m_Loop; }
			set { m_Loop = value; }
		}

		public bool mute
		{
			get { return m_Mute; }
			set { m_Mute = value; }
		}

		public bool isPlaying
		{
			get
			{
				if (Time.time < oneShotEnd)
				{
					return true;
				}
				if (playingClip == null)
				{
					return false;
				}
				if (m_Loop || (Time.time - playStart) * Mathf.Abs(m_Pitch) < playingClip.length)
				{
					return true;
				}
				playingClip = null;
				return false;
			}
		}

		public void Play()
		{
			playingClip = m_audioClip;
			playStart = Time.time;
		}

		public void PlayOneShot(AudioClip clip)
		{
			if (clip != null)
			{
				oneShotEnd = Mathf.Max(oneShotEnd, Time.time + clip.length);
			}
		}

		public void Stop()
		{
			playingClip = null;
			oneShotEnd = 0f;
		}
	}
}
