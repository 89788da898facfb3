// Stand-in for Unity's engine API (UnityEngine): the legacy Animation component, AnimationClip and
// AnimationEvent. Nothing is drawn: a played clip counts as playing for its length in game time (for ever
// when it loops), then stops. Of a clip's curves only those of objects' active state (Unity's "m_IsActive")
// are kept: their keys show or hide the objects as the clip plays.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Once = 1,
		Loop = 2,
		PingPong = 4,
		Default = 0,
		ClampForever = 8,
		Clamp = 1
	}

	[Serializable]
	public class AnimationEvent
	{
		public string functionName = string.Empty;
		public float time;
		public string stringParameter = string.Empty;
		public float floatParameter;
		public int intParameter;
		public Object objectReferenceParameter;
	}

	// A key of a clip's curve on the active state of the object at a path under the animated one ("" is itself).
	[Serializable]
	public class AnimationActiveKey
	{
		public string path = string.Empty;
		public float time;
		public bool active;
	}

	public class AnimationClip : Object
	{
		/// <summary>
		/// length is a plain settable field here; in Unity, AnimationClip.length is read-only and
		/// comes from the clip's curves.
		/// </summary>
		public float length = 1f;
		public WrapMode wrapMode = WrapMode.Default;
		public AnimationEvent[] events = new AnimationEvent[0];
		public AnimationActiveKey[] activeKeys = new AnimationActiveKey[0];

		public bool isLooping
		{
			get { return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong; }
		}

		// Poses the object at the given time: there is no curve data here, so the pose stays as it is; the
		// events at that exact time fire.
		public void SampleAnimation(GameObject go, float time)
		{
			FireEvents(go, time - 0.0001f, time);
		}

		// Sends the events and sets the active keys whose time lies in (from, to] (clip time, wrapped when the clip loops).
		internal void FireEvents(GameObject go, float from, float to)
		{
			if (go == null || to <= from)
			{
				return;
			}
			float len = length > 0f ? length : 0f;
			if (isLooping && len > 0f)
			{
				float cycle = Mathf.Floor(from / len) * len;
				from -= cycle;
				to -= cycle;
			}
			for (float offset = 0f; ; offset += len)
			{
				foreach (AnimationActiveKey key in activeKeys ?? new AnimationActiveKey[0])
				{
					Transform target = key != null && key.time + offset > from && key.time + offset <= to ? go.transform.Find(key.path) : null;
					if (target != null)
					{
						target.gameObject.SetActive(key.active);
					}
				}
				foreach (AnimationEvent e in events ?? new AnimationEvent[0])
				{
					if (e != null && e.time + offset > from && e.time + offset <= to && !string.IsNullOrEmpty(e.functionName))
					{
						go.SendMessage(e.functionName, e, SendMessageOptions.DontRequireReceiver);
					}
				}
				if (!isLooping || len <= 0f || offset + len > to)
				{
					break;
				}
			}
		}
	}

	public class Animation : Behaviour
	{
		[Serializable]
		private class Entry
		{
			public string name;
			public AnimationClip clip;
		}

		[SerializeField] private AnimationClip m_Animation;
		[SerializeField] private AnimationClip[] m_Animations = new AnimationClip[0];
		[SerializeField] private bool m_PlayAutomatically = true;
		[SerializeField] private WrapMode m_WrapMode = WrapMode.Default;

		[System.NonSerialized] private List<Entry> added = new List<Entry>();
		[System.NonSerialized] private string playingName;
		[System.NonSerialized] private AnimationClip playingClip;
		[System.NonSerialized] private float playStart;
		[System.NonSerialized] private float eventTime;

		public bool playAutomatically
		{
			get { return m_PlayAutomatically; }
			set { m_PlayAutomatically = value; }
		}

		public bool isPlaying
		{
			get
			{
				if (playingClip == null)
				{
					return false;
				}
				bool loops = playingClip.isLooping || m_WrapMode == WrapMode.Loop || m_WrapMode == WrapMode.PingPong;
				if (loops || Time.time - playStart < playingClip.length)
				{
					return true;
				}
				Finish();
				return false;
			}
		}

		public AnimationClip GetClip(string name)
		{
			for (int i = added.Count - 1; i >= 0; i--)
			{
				if (added[i].name == name && added[i].clip != null)
				{
					return added[i].clip;
				}
			}
			if (m_Animations != null)
			{
				foreach (AnimationClip c in m_Animations)
				{
					if (c != null && c.name == name)
					{
						return c;
					}
				}
			}
			return m_Animation != null && m_Animation.name == name ? m_Animation : null;
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null)
			{
				return;
			}
			added.RemoveAll(e => e.name == newName);
			Entry entry = new Entry();
			entry.name = newName;
			entry.clip = clip;
			added.Add(entry);
		}

		public bool Play()
		{
			return m_Animation != null && Play(m_Animation.name);
		}

		public bool Play(string animation)
		{
			AnimationClip c = GetClip(animation);
			if (c == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
				return false;
			}
			playingName = animation;
			playingClip = c;
			playStart = Time.time;
			eventTime = -0.0001f;
			AnimatorDriver.Register(this);
			return true;
		}

		public void Stop()
		{
			playingClip = null;
			playingName = null;
		}

		public void Rewind()
		{
			if (playingClip != null)
			{
				playStart = Time.time;
			}
		}

		// Each frame: sends the events of the playing clip passed since the last frame; a played-out clip stops.
		internal void Tick()
		{
			AnimationClip playing = playingClip;
			if (playing == null || !isActiveAndEnabled)
			{
				return;
			}
			float from = eventTime;
			eventTime = Time.time - playStart;
			playing.FireEvents(gameObject, from, playing.isLooping ? eventTime : Mathf.Min(eventTime, playing.length));
			bool stillPlaying = isPlaying;
		}

		private void Finish()
		{
			playingClip = null;
			playingName = null;
		}
	}
}
