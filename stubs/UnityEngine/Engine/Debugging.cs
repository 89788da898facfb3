// Stand-in for Unity's engine API (UnityEngine): immediate-mode drawing (Gizmos, GUI, GUIStyle, TextAnchor),
// RenderSettings and ColorUtility. Nothing is drawn: gizmo shapes and GUI labels of the current frame are
// kept in lists a host or test can read; GUI buttons are never pressed (there is no pointer on them).
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public static class Gizmos
	{
		// A drawn shape: kind ("Line", "Cube", "Ray"), two points (from/to, or centre/size) and colour.
		public struct Shape
		{
			public string kind;
			public Vector3 a;
			public Vector3 b;
			public Color color;
			public int frame;
		}

		private static readonly List<Shape> shapes = new List<Shape>();

		public static Color color = Color.white;

		// The shapes drawn in the current frame.
		public static List<Shape> Drawn
		{
			get
			{
				shapes.RemoveAll(s => s.frame != Time.frameCount);
				return shapes;
			}
		}

		public static void DrawLine(Vector3 from, Vector3 to) { Add("Line", from, to); }
		public static void DrawCube(Vector3 center, Vector3 size) { Add("Cube", center, size); }
		public static void DrawRay(Vector3 from, Vector3 direction) { Add("Ray", from, from + direction); }

		private static void Add(string kind, Vector3 a, Vector3 b)
		{
			Shape s = new Shape();
			s.kind = kind;
			s.a = a;
			s.b = b;
			s.color = color;
			s.frame = Time.frameCount;
			Drawn.Add(s);
		}
	}

	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	public static class GUI
	{
		// The texts put on screen in the current frame (boxes and labels), with their rects.
		public static readonly List<KeyValuePair<Rect, string>> Texts = new List<KeyValuePair<Rect, string>>();
		private static int textsFrame = -1;

		public static void Box(Rect position, string text) { Put(position, text); }
		public static void Label(Rect position, string text, GUIStyle style) { Put(position, text); }

		// Shown, never pressed: no pointer reaches immediate-mode GUI here.
		public static bool Button(Rect position, string text, GUIStyle style)
		{
			Put(position, text);
			return false;
		}

		private static void Put(Rect position, string text)
		{
			if (textsFrame != Time.frameCount)
			{
				Texts.Clear();
				textsFrame = Time.frameCount;
			}
			Texts.Add(new KeyValuePair<Rect, string>(position, text));
		}
	}

	public static class RenderSettings
	{
		public static bool fog;
	}

	public static class ColorUtility
	{
		// Parses "#RGB", "#RRGGBB", "#RGBA", "#RRGGBBAA" (the '#' may be left out) or a colour name.
		public static bool TryParseHtmlString(string htmlString, out Color color)
		{
			color = new Color(0f, 0f, 0f, 1f);
			if (string.IsNullOrEmpty(htmlString))
			{
				return false;
			}
			string s = htmlString.Trim();
			if (!s.StartsWith("#"))
			{
				switch (s.ToLowerInvariant())
				{
					case "red": color = Color.red; return true;
					case "green": color = Color.green; return true;
					case "blue": color = Color.blue; return true;
					case "white": color = Color.white; return true;
					case "black": color = Color.black; return true;
					case "yellow": color = Color.yellow; return true;
					case "gray": case "grey": color = Color.gray; return true;
				}
			}
			else
			{
				s = s.Substring(1);
			}
			if (s.Length == 3 || s.Length == 4)
			{
				string wide = string.Empty;
				foreach (char c in s)
				{
					wide += new string(c, 2);
				}
				s = wide;
			}
			uint value;
			if ((s.Length != 6 && s.Length != 8) || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
			{
				return false;
			}
			if (s.Length == 6)
			{
				value = (value << 8) | 0xFF;
			}
			color = new Color(((value >> 24) & 0xFF) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
			return true;
		}
	}
}
