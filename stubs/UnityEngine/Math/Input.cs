// Stand-in for Unity's engine API (UnityEngine): Screen, Input, Touch, TouchPhase and KeyCode.
// The device is the host: it feeds the mouse, keys and typed characters (nothing by default);
// Input.EndFrame() is called by the frame loop after each frame to clear the per-frame Down/Up flags and age the touches.
// Keyboard (internal) is the on-screen keyboard the text fields share (uGUI's InputField, TextMeshPro's NGUI field).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		S = 115,
		W = 119,
		LeftShift = 304,
		Mouse0 = 323
	}

	public static class Input
	{
		static readonly List<Touch> s_Touches = new List<Touch>();
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		static Vector3 s_MousePosition;
		static Vector3 s_LastMousePosition;

		// the device's gravity reading: lying flat, screen up, by default
		public static Vector3 acceleration { get; set; } = new Vector3(0f, 0f, -1f);

		public static Touch[] touches { get { return s_Touches.ToArray(); } }
		public static int touchCount { get { return s_Touches.Count; } }
		public static Vector3 mousePosition { get { return s_MousePosition; } }

		// the characters typed this frame ('\n' or '\r' for Enter), fed by the host
		public static string inputString { get; set; } = string.Empty;

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }

		public static bool GetMouseButtonDown(int button) { return s_Down.Contains(MouseKey(button)); }
		public static bool GetMouseButtonUp(int button) { return s_Up.Contains(MouseKey(button)); }

		// "Mouse X"/"Mouse Y" follow the mouse movement of this frame.
		public static float GetAxis(string axisName)
		{
			switch (axisName)
			{
				case "Mouse X": return (s_MousePosition.x - s_LastMousePosition.x) * 0.1f;
				case "Mouse Y": return (s_MousePosition.y - s_LastMousePosition.y) * 0.1f;
				default: return 0f;
			}
		}

		static KeyCode MouseKey(int button) { return (KeyCode)((int)KeyCode.Mouse0 + button); }

		// ---- feeding, for the host and tests ----

		public static void SetKey(KeyCode key, bool held)
		{
			if (held)
			{
				if (s_Held.Add(key)) s_Down.Add(key);
			}
			else if (s_Held.Remove(key))
			{
				s_Up.Add(key);
			}
		}

		public static void SetMouse(Vector3 position) { s_MousePosition = position; }

		// End of a frame: Down/Up flags go, ended touches go, began/moved touches become stationary.
		public static void EndFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
			inputString = string.Empty;
			s_LastMousePosition = s_MousePosition;
			for (int i = s_Touches.Count - 1; i >= 0; i--)
			{
				Touch t = s_Touches[i];
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
				{
					s_Touches.RemoveAt(i);
					continue;
				}
				t.phase = TouchPhase.Stationary;
				t.deltaPosition = Vector2.zero;
				s_Touches[i] = t;
			}
		}
	}

	/// <summary>
	/// The on-screen keyboard: the text field a tap focused (one at a time; a field focused takes it from the one
	/// before, whose edit ends) types the host's characters (Input.inputString) into its text. Focusing selects the
	/// field's text, so the first key replaces it (a backspace clears it); then a backspace removes the last
	/// character and Enter ('\n' or '\r') ends the edit.
	/// </summary>
	internal static class Keyboard
	{
		static Object field;
		static Action endEdit;
		static bool selected;

		internal static void Focus(Object textField, Action onEndEdit)
		{
			if (field == textField)
			{
				return;
			}
			Release(field);
			field = textField;
			endEdit = onEndEdit;
			selected = true;
		}

		internal static bool Focused(Object textField)
		{
			return textField != null && field == textField;
		}

		/// <summary>The field's edit ends: it loses the keyboard and its end-of-edit call runs.</summary>
		internal static void Release(Object textField)
		{
			if (!Focused(textField))
			{
				return;
			}
			Action end = endEdit;
			field = null;
			endEdit = null;
			if (end != null)
			{
				end();
			}
		}

		/// <summary>While the field has the keyboard: its text with the characters typed this frame goes to 'setText'; Enter then ends the edit.</summary>
		internal static void Type(Object textField, string text, Action<string> setText)
		{
			if (!Focused(textField))
			{
				return;
			}
			bool enter = false;
			foreach (char c in Input.inputString)
			{
				if (c == '\n' || c == '\r')
				{
					enter = true;
					break;
				}
				if (selected)
				{
					selected = false;
					text = string.Empty;
					if (c == '\b')
					{
						continue;
					}
				}
				if (c == '\b')
				{
					text = text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
				}
				else
				{
					text += c;
				}
			}
			setText(text);
			if (enter)
			{
				Release(textField);
			}
		}
	}
}
