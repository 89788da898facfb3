// Stand-in for Unity's engine API (UnityEngine): ParticleSystem. No particles are simulated or drawn; the
// system keeps its settings and its play state: a played system emits for its duration (for ever when it
// loops) until it is stopped. Play/Stop with children reach the particle systems below it.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		[SerializeField] private float m_Duration = 5f;
		[SerializeField] private bool m_Looping = true;
		[SerializeField] private bool m_PlayOnAwake = true;
		[SerializeField] private Color m_StartColor = Color.white;

		[System.NonSerialized] private bool playing;
		[System.NonSerialized] private float playStart;

		public bool loop
		{
			get { return m_Looping; }
			set { m_Looping = value; }
		}

		public bool playOnAwake
		{
			get { return m_PlayOnAwake; }
			set { m_PlayOnAwake = value; }
		}

		public Color startColor
		{
			get { return m_StartColor; }
			set { m_StartColor = value; }
		}

		public float time
		{
			get { return playing ? Mathf.Min(Time.time - playStart, m_Looping ? float.MaxValue : m_Duration) : 0f; }
			set { playStart = Time.time - value; }
		}

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (ps.Emitting())
				{
					continue;
				}
				ps.playStart = Time.time;
				ps.playing = true;
			}
		}

		public void Stop() { Stop(true); }

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				ps.playing = false;
			}
		}

		private bool Emitting()
		{
			if (!playing)
			{
				return false;
			}
			if (m_Looping || Time.time - playStart < m_Duration)
			{
				return true;
			}
			playing = false;
			return false;
		}

		private ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new ParticleSystem[] { this };
		}
	}
}
