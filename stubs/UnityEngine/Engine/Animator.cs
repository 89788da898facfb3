// Stand-in for Unity's engine API (UnityEngine): the Mecanim Animator, its controller, state info and
// state machine behaviours. Nothing is drawn; the animator keeps its parameters and the current state of
// each layer. Play/CrossFade enter a state; a trigger or bool named by one of the controller's transitions
// enters that transition's state; a non-looping state whose clip has run its length returns to the
// controller's default state. Entering and leaving states calls the controller's behaviours.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AnimatorControllerParameterType
	{
		Float = 1,
		Int = 3,
		Bool = 4,
		Trigger = 9
	}

	[Serializable]
	public class AnimatorControllerParameter
	{
		public string name;
		public AnimatorControllerParameterType type;
		public float defaultFloat;
		public int defaultInt;
		public bool defaultBool;

		public int nameHash { get { return Animator.StringToHash(name); } }
	}

	// One entry of the stand-in controller's state graph: setting this parameter (trigger, or bool to true)
	// enters this state.
	[Serializable]
	public class AnimatorControllerTransition
	{
		public string parameter;
		public string state;
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
		// State names of the controller; a state plays the clip of the same name (if any).
		public string[] states = new string[0];
		public string defaultState;
		public int layerCount = 1;
		public AnimatorControllerParameter[] parameters = new AnimatorControllerParameter[0];
		public AnimatorControllerTransition[] transitions = new AnimatorControllerTransition[0];
		public StateMachineBehaviour[] behaviours = new StateMachineBehaviour[0];

		internal AnimationClip FindClip(string stateName)
		{
			if (animationClips == null || stateName == null)
			{
				return null;
			}
			foreach (AnimationClip clip in animationClips)
			{
				if (clip != null && (clip.name == stateName || clip.name == stateName + "_loop"))
				{
					return clip;
				}
			}
			return null;
		}

		internal string FindState(int hash)
		{
			if (states != null)
			{
				foreach (string s in states)
				{
					if (Animator.StringToHash(s) == hash)
					{
						return s;
					}
				}
			}
			if (animationClips != null)
			{
				foreach (AnimationClip clip in animationClips)
				{
					if (clip != null && Animator.StringToHash(clip.name) == hash)
					{
						return clip.name;
					}
				}
			}
			return null;
		}
	}

	public class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}

		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
		}
	}

	public struct AnimatorStateInfo
	{
		internal int m_FullPath;
		internal int m_Name;

		public int fullPathHash { get { return m_FullPath; } }

		public bool IsName(string name)
		{
			int hash = Animator.StringToHash(name);
			return hash == m_FullPath || hash == m_Name;
		}
	}

	public class Animator : Behaviour
	{
		// A state entered on a layer, with the animator time it was entered at.
		private class LayerState
		{
			public string name;
			public int hash;
			public float enterTime;
			public float length;
			public bool loop;
			public AnimationClip clip;
		}

		private static readonly Dictionary<int, string> hashNames = new Dictionary<int, string>();

		[SerializeField] private RuntimeAnimatorController m_Controller;
		[SerializeField] private float m_Speed = 1f;

		[System.NonSerialized] private Dictionary<int, float> floats = new Dictionary<int, float>();
		[System.NonSerialized] private Dictionary<int, bool> bools = new Dictionary<int, bool>();
		[System.NonSerialized] private HashSet<int> triggers = new HashSet<int>();
		[System.NonSerialized] private List<LayerState> layers = new List<LayerState>();
		[System.NonSerialized] private List<StateMachineBehaviour> instanceBehaviours;
		[System.NonSerialized] private float localTime;
		[System.NonSerialized] private bool stopped;

		public static int StringToHash(string name)
		{
			if (name == null)
			{
				return 0;
			}
			// FNV-1a, stable across runs.
			uint h = 2166136261;
			for (int i = 0; i < name.Length; i++)
			{
				h = (h ^ name[i]) * 16777619;
			}
			int hash = (int)h;
			lock (hashNames)
			{
				hashNames[hash] = name;
			}
			return hash;
		}

		public RuntimeAnimatorController runtimeAnimatorController
		{
			get { return m_Controller; }
			set
			{
				m_Controller = value;
				instanceBehaviours = null;
				layers.Clear();
				EnterDefaultStates();
			}
		}

		public float speed
		{
			get { return m_Speed; }
			set { m_Speed = value; }
		}

		public int layerCount
		{
			get { return m_Controller != null ? Mathf.Max(1, m_Controller.layerCount) : 0; }
		}

		public AnimatorControllerParameter[] parameters
		{
			get { return m_Controller != null && m_Controller.parameters != null ? m_Controller.parameters : new AnimatorControllerParameter[0]; }
		}

		#region Parameters

		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		/// <summary>
		/// Unity warns and ignores a parameter the controller does not have. Here any id is stored
		/// and read back.
		/// </summary>
		public void SetFloat(int id, float value) { floats[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }

		public float GetFloat(int id)
		{
			float value;
			return floats.TryGetValue(id, out value) ? value : (float)DefaultParameter(id, 0f);
		}

		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }

		/// <summary>
		/// Unity checks transition conditions during the animator's update, and only from states
		/// that have such a transition. Here setting true a bool named by a transition enters that
		/// state at once on layer 0, from any state. Setting it false changes no state.
		/// </summary>
		public void SetBool(int id, bool value)
		{
			bools[id] = value;
			if (value)
			{
				FollowTransition(id);
			}
		}

		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }

		/// <summary>
		/// Unity keeps a trigger set until a transition consumes it during an update. Here a
		/// trigger named by a transition switches state at once and is not stored; a trigger with
		/// no transition is only stored.
		/// </summary>
		public void SetTrigger(int id)
		{
			if (!FollowTransition(id))
			{
				triggers.Add(id);
			}
		}

		public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { triggers.Remove(id); }

		private object DefaultParameter(int id, object fallback)
		{
			foreach (AnimatorControllerParameter p in parameters)
			{
				if (p != null && p.nameHash == id)
				{
					if (fallback is float) return p.defaultFloat;
					if (fallback is int) return p.defaultInt;
					if (fallback is bool) return p.defaultBool;
				}
			}
			return fallback;
		}

		private bool FollowTransition(int id)
		{
			if (m_Controller == null || m_Controller.transitions == null)
			{
				return false;
			}
			foreach (AnimatorControllerTransition t in m_Controller.transitions)
			{
				if (t != null && StringToHash(t.parameter) == id && !string.IsNullOrEmpty(t.state))
				{
					Play(t.state, 0, 0f);
					return true;
				}
			}
			return false;
		}

		#endregion

		#region States

		public bool HasState(int layerIndex, int stateID)
		{
			return m_Controller != null && layerIndex >= 0 && layerIndex < layerCount && m_Controller.FindState(stateID) != null;
		}

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
		public void Play(string stateName, int layer, float normalizedTime) { Play(StringToHash(stateName), layer, normalizedTime); }

		public void Play(int stateNameHash, int layer, float normalizedTime)
		{
			string name = m_Controller != null ? m_Controller.FindState(stateNameHash) : null;
			// Unity logs a warning and leaves the state as it is when no state has this hash. Here
			// the layer still enters a state with no clip, named by any string hashed earlier, or
			// null.
			if (name == null)
			{
				lock (hashNames)
				{
					hashNames.TryGetValue(stateNameHash, out name);
				}
			}
			// In Unity, layer -1 plays the first state with this name on any layer; here it always
			// means layer 0.
			EnterState(layer < 0 ? 0 : layer, name, stateNameHash, float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
		}

		// Stops playback: every layer leaves its state (and stays out of it until played again).
		public void Stop()
		{
			stopped = true;
			for (int i = 0; i < layers.Count; i++)
			{
				LayerState previous = layers[i];
				layers[i] = null;
				if (previous != null)
				{
					AnimatorStateInfo info = MakeInfo(i, previous);
					foreach (StateMachineBehaviour b in Behaviours())
					{
						b.OnStateExit(this, info, i);
					}
				}
			}
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			LayerState state = layerIndex >= 0 && layerIndex < layers.Count ? layers[layerIndex] : null;
			return MakeInfo(layerIndex, state);
		}

		public T[] GetBehaviours<T>() where T : StateMachineBehaviour
		{
			List<T> result = new List<T>();
			foreach (StateMachineBehaviour b in Behaviours())
			{
				T t = b as T;
				if (t != null)
				{
					result.Add(t);
				}
			}
			return result.ToArray();
		}

		// Advances the animator by deltaTime seconds (scaled by speed), as Unity's Animator.Update does.
		public void Update(float deltaTime)
		{
			if (m_Controller == null || stopped)
			{
				return;
			}
			EnterDefaultStates();
			float previousTime = localTime;
			localTime += deltaTime * m_Speed;
			for (int i = 0; i < layers.Count; i++)
			{
				LayerState state = layers[i];
				if (state != null && state.clip != null)
				{
					state.clip.FireEvents(gameObject, previousTime - state.enterTime, localTime - state.enterTime);
				}
				if (state == null || layers[i] != state || state.loop || state.length <= 0f || localTime - state.enterTime < state.length)
				{
					continue;
				}
				// In Unity a finished non-looping state stays on its last frame unless a
				// transition leaves it. Here it falls back to the controller's default state.
				string next = m_Controller.defaultState;
				if (!string.IsNullOrEmpty(next) && next != state.name)
				{
					EnterState(i, next, StringToHash(next), 0f);
				}
			}
		}

		internal void Tick()
		{
			if (isActiveAndEnabled)
			{
				Update(Time.deltaTime);
			}
		}

		private void EnterDefaultStates()
		{
			if (m_Controller == null || string.IsNullOrEmpty(m_Controller.defaultState))
			{
				return;
			}
			for (int i = 0; i < layerCount; i++)
			{
				if (i >= layers.Count || layers[i] == null)
				{
					EnterState(i, m_Controller.defaultState, StringToHash(m_Controller.defaultState), 0f);
				}
			}
		}

		private void EnterState(int layer, string name, int hash, float normalizedTime)
		{
			while (layers.Count <= layer)
			{
				layers.Add(null);
			}
			stopped = false;
			LayerState previous = layers[layer];
			AnimationClip clip = m_Controller != null ? m_Controller.FindClip(name) : null;
			LayerState state = new LayerState();
			state.name = name;
			state.hash = hash;
			state.clip = clip;
			state.length = clip != null ? clip.length : 0f;
			state.loop = clip != null && (clip.wrapMode == WrapMode.Loop || clip.wrapMode == WrapMode.PingPong || (name != null && clip.name == name + "_loop"));
			state.enterTime = localTime - normalizedTime * state.length;
			layers[layer] = state;
			AnimatorDriver.Register(this);

			// Unity calls only the behaviours attached to the state being entered or left. Here
			// every behaviour of the controller is called for every state.
			List<StateMachineBehaviour> behaviours = Behaviours();
			if (previous != null)
			{
				AnimatorStateInfo previousInfo = MakeInfo(layer, previous);
				foreach (StateMachineBehaviour b in behaviours)
				{
					b.OnStateExit(this, previousInfo, layer);
				}
			}
			AnimatorStateInfo info = MakeInfo(layer, state);
			foreach (StateMachineBehaviour b in behaviours)
			{
				b.OnStateEnter(this, info, layer);
			}
		}

		private AnimatorStateInfo MakeInfo(int layer, LayerState state)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			if (state == null)
			{
				return info;
			}
			info.m_Name = state.hash;
			// Unity builds the full path from each layer's own name. Here every layer after the
			// first is named "Layer n".
			info.m_FullPath = state.name != null ? StringToHash((layer == 0 ? "Base Layer" : "Layer " + layer) + "." + state.name) : state.hash;
			return info;
		}

		// Behaviours marked SharedBetweenAnimators are used as they are; the others get one copy per animator.
		private List<StateMachineBehaviour> Behaviours()
		{
			if (instanceBehaviours == null)
			{
				instanceBehaviours = new List<StateMachineBehaviour>();
				if (m_Controller != null && m_Controller.behaviours != null)
				{
					foreach (StateMachineBehaviour b in m_Controller.behaviours)
					{
						if (b == null)
						{
							continue;
						}
						bool shared = b.GetType().IsDefined(typeof(SharedBetweenAnimatorsAttribute), true);
						instanceBehaviours.Add(shared ? b : Object.Instantiate(b));
					}
				}
			}
			return instanceBehaviours;
		}

		#endregion
	}

	// Ticks the animators and legacy animations that have a state, once per frame, on the engine's frame loop.
	internal class AnimatorDriver : MonoBehaviour
	{
		private static AnimatorDriver instance;
		private static readonly List<Animator> animators = new List<Animator>();
		private static readonly List<Animation> animations = new List<Animation>();

		internal static void Register(Animation animation)
		{
			if (!animations.Contains(animation))
			{
				animations.Add(animation);
			}
			Register((Animator)null);
		}

		internal static void Register(Animator animator)
		{
			if (animator != null && !animators.Contains(animator))
			{
				animators.Add(animator);
			}
			if (instance == null)
			{
				GameObject go = new GameObject("~AnimatorDriver");
				Object.DontDestroyOnLoad(go);
				instance = go.AddComponent<AnimatorDriver>();
			}
		}

		private void Update()
		{
			for (int i = animators.Count - 1; i >= 0; i--)
			{
				Animator animator = animators[i];
				if (animator == null)
				{
					animators.RemoveAt(i);
					continue;
				}
				animator.Tick();
			}
			for (int i = animations.Count - 1; i >= 0; i--)
			{
				if (animations[i] == null)
				{
					animations.RemoveAt(i);
					continue;
				}
				animations[i].Tick();
			}
		}
	}
}
