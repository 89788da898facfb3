// Stand-in for Unity's engine API (UnityEngine.UI, UnityEngine.Events): the few uGUI components the debug
// console uses (Text, InputField, Button, Toggle, ToggleGroup, CanvasUpdate) and UnityEvent. Nothing is drawn:
// the components keep their values; UnityEvent calls the calls a prefab wires to it, then its listeners.
// The host's tap (UICamera.Tap sends OnClick by name to the tapped object's components) stands for the
// EventSystem's pointer click: a tapped InputField takes the keyboard (UnityEngine.Keyboard: the characters the host
// types, Input.inputString), a tapped Toggle flips.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>A call wired to an event in a prefab: its target's method of that name, without parameters.</summary>
	[Serializable]
	public class PersistentCall
	{
		[SerializeField] private Object m_Target;
		[SerializeField] private string m_MethodName;

		internal void Invoke()
		{
			MethodInfo method = m_Target.GetType().GetMethod(m_MethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			method.Invoke(m_Target, null);
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		[SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

		protected void InvokePersistentCalls()
		{
			foreach (PersistentCall call in m_PersistentCalls)
			{
				call.Invoke();
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void Invoke()
		{
			InvokePersistentCalls();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
		public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }

		public void Invoke(T0 arg0)
		{
			InvokePersistentCalls();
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
		[Serializable]
		public class SubmitEvent : UnityEvent<string> { }

		[SerializeField] private Text m_TextComponent;
		[SerializeField] private string m_Text = string.Empty;
		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

		// the text shows in the field's text component
		public string text
		{
			get { return m_Text; }
			set
			{
				m_Text = value ?? string.Empty;
				m_TextComponent.text = m_Text;
			}
		}

		// the host's tap on the field gives it the keyboard (the on-screen keyboard opens), its text selected
		void OnClick()
		{
			Keyboard.Focus(this, EndEdit);
		}

		// While focused, the characters typed this frame edit the text; Enter ends the edit.
		void LateUpdate()
		{
			Keyboard.Type(this, m_Text, typed => text = typed);
		}

		// Ends editing: the field loses the focus (the on-screen keyboard closes) and its end-of-edit event fires.
		public void DeactivateInputField()
		{
			Keyboard.Release(this);
		}

		void EndEdit()
		{
			m_OnEndEdit.Invoke(m_Text);
		}
	}

	// A tap on the button runs its onClick.
	public class Button : MonoBehaviour
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		void OnClick()
		{
			m_OnClick.Invoke();
		}
	}

	// A tap flips the toggle; a change of its value raises onValueChanged.
	public class Toggle : MonoBehaviour
	{
		[Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] private bool m_IsOn;
		[SerializeField] private ToggleGroup m_Group;
		[SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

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
			m_OnValueChanged.Invoke(m_IsOn);
		}

		void OnClick()
		{
			isOn = !isOn;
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
