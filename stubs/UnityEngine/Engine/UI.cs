// Stand-in for Unity's engine API (UnityEngine.UI, UnityEngine.Events): the few uGUI components the debug
// console uses (Text, InputField, Toggle, ToggleGroup, CanvasUpdate) and UnityEvent. Nothing is drawn:
// the components keep their values; UnityEvent calls its listeners.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
		public void RemoveAllListeners() { listeners.Clear(); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in listeners.ToArray())
			{
				call(arg0);
			}
		}
	}
}

namespace UnityEngine.UI
{
	public enum CanvasUpdate
	{
		Prelayout = 0,
		Layout = 1,
		PostLayout = 2,
		PreRender = 3,
		LatePreRender = 4,
		MaxUpdateValue = 5
	}

	public class Text : MonoBehaviour
	{
		[SerializeField] protected string m_Text = string.Empty;

		public virtual string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}

	public class InputField : MonoBehaviour
	{
		[SerializeField] private string m_Text = string.Empty;

		[System.NonSerialized] private bool focused;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}

		public bool isFocused
		{
			get { return focused; }
		}

		public void ActivateInputField()
		{
			focused = true;
		}

		// Ends editing: the field loses the focus (the on-screen keyboard closes).
		public void DeactivateInputField()
		{
			focused = false;
		}
	}

	public class Toggle : MonoBehaviour
	{
		[SerializeField] private bool m_IsOn;
		[SerializeField] private ToggleGroup m_Group;

		public ToggleGroup group
		{
			get { return m_Group; }
			set
			{
				if (m_Group != null)
				{
					m_Group.UnregisterToggle(this);
				}
				m_Group = value;
				if (value != null)
				{
					value.RegisterToggle(this);
					if (m_IsOn)
					{
						value.NotifyToggleOn(this);
					}
				}
			}
		}

		public bool isOn
		{
			get { return m_IsOn; }
			set { Set(value, true); }
		}

		internal void Set(bool value, bool notifyGroup)
		{
			if (m_IsOn == value)
			{
				return;
			}
			if (!value && notifyGroup && m_Group != null && !m_Group.allowSwitchOff && !m_Group.AnyTogglesOnBut(this))
			{
				// the last toggle on in a group that must keep one on stays on
				return;
			}
			m_IsOn = value;
			if (value && notifyGroup && m_Group != null)
			{
				m_Group.NotifyToggleOn(this);
			}
		}
	}

	public class ToggleGroup : MonoBehaviour
	{
		[SerializeField] private bool m_AllowSwitchOff;

		private readonly List<Toggle> toggles = new List<Toggle>();

		public bool allowSwitchOff
		{
			get { return m_AllowSwitchOff; }
			set { m_AllowSwitchOff = value; }
		}

		public void RegisterToggle(Toggle toggle)
		{
			if (toggle != null && !toggles.Contains(toggle))
			{
				toggles.Add(toggle);
			}
		}

		public void UnregisterToggle(Toggle toggle)
		{
			toggles.Remove(toggle);
		}

		// The given toggle is on: every other toggle of the group goes off.
		public void NotifyToggleOn(Toggle toggle)
		{
			RegisterToggle(toggle);
			toggle.Set(true, false);
			foreach (Toggle t in toggles.ToArray())
			{
				if (t != toggle && t != null)
				{
					t.Set(false, false);
				}
			}
		}

		internal bool AnyTogglesOnBut(Toggle toggle)
		{
			foreach (Toggle t in toggles)
			{
				if (t != toggle && t != null && t.isOn)
				{
					return true;
				}
			}
			return false;
		}
	}
}
