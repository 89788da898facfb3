// Stand-in for TextMesh Pro (namespace TMPro): the 3D text component TextMeshPro keeps its text and every text
// setting the game reads or restores (font, style, colour, gradient, sizes, spacing, alignment, wrapping, overflow,
// mapping, sorting, curve...), nothing is drawn; its bounds are estimated from the text and font size.
// TextContainer keeps its rectangle; TMP_InputFieldNGUI is the NGUI text field with a default (prompt) text, which
// a tap gives the keyboard (UnityEngine.Keyboard: the characters the host types).
// The enums and structs of the first commit (src/Runtime/TextComponent) are used as they are.
using System;
using UnityEngine;

namespace TMPro
{
	[Flags]
	public enum FontStyles
	{
		Normal = 0x0,
		Bold = 0x1,
		Italic = 0x2,
		Underline = 0x4,
		LowerCase = 0x8,
		UpperCase = 0x10,
		SmallCaps = 0x20,
		Strikethrough = 0x40,
		Superscript = 0x80,
		Subscript = 0x100,
	}

	public enum TextAlignmentOptions
	{
		TopLeft = 0,
		Top = 1,
		TopRight = 2,
		TopJustified = 3,
		Left = 4,
		Center = 5,
		Right = 6,
		Justified = 7,
		BottomLeft = 8,
		Bottom = 9,
		BottomRight = 10,
		BottomJustified = 11,
		BaselineLeft = 12,
		Baseline = 13,
		BaselineRight = 14,
		BaselineJustified = 15,
		MidlineLeft = 16,
		Midline = 17,
		MidlineRight = 18,
		MidlineJustified = 19,
	}

	public enum TextContainerAnchors
	{
		TopLeft = 0,
		Top = 1,
		TopRight = 2,
		Left = 3,
		Middle = 4,
		Right = 5,
		BottomLeft = 6,
		Bottom = 7,
		BottomRight = 8,
		Custom = 9,
	}

	/// <summary>The four corner colours of a text gradient.</summary>
	[Serializable]
	public struct VertexGradient
	{
		public Color topLeft;
		public Color topRight;
		public Color bottomLeft;
		public Color bottomRight;

		public VertexGradient(Color color)
		{
			topLeft = topRight = bottomLeft = bottomRight = color;
		}
	}

	/// <summary>A font asset (glyph data is not loaded here).</summary>
	public class TMP_FontAsset : ScriptableObject
	{
	}

	public class TextMeshPro : MonoBehaviour
	{
		[SerializeField] string m_text = string.Empty;

		public TMP_FontAsset font;
		public Material fontSharedMaterial;
		public FontStyles fontStyle = FontStyles.Normal;
		public Color color = Color.white;
		public bool enableVertexGradient;
		public bool overrideColorTags;
		public VertexGradient colorGradient = new VertexGradient(Color.white);
		public float fontSize = 36f;
		public bool enableAutoSizing;
		public float fontSizeMin = 18f;
		public float fontSizeMax = 72f;
		public float characterWidthAdjustment;
		public float characterSpacing;
		public float lineSpacing;
		public float paragraphSpacing;
		public TextAlignmentOptions alignment = TextAlignmentOptions.TopLeft;
		public bool enableWordWrapping = true;
		public TextOverflowModes OverflowMode = TextOverflowModes.Overflow;
		public TextureMappingOptions horizontalMapping = TextureMappingOptions.Character;
		public TextureMappingOptions verticalMapping = TextureMappingOptions.Character;
		public bool enableKerning = true;
		public bool extraPadding;
		public int sortingLayerID;
		public int sortingOrder;
		public bool isOrthographic;
		public bool richText = true;
		public bool parseCtrlCharacters = true;
		public bool useMaxVisibleDescender = true;
		public bool enableCurve;
		public float curveHeight;
		public float curveAmount;
		public float curveOffset;

		public string text
		{
			get { return m_text; }
			set { m_text = value ?? string.Empty; }
		}

		/// <summary>
		/// World bounds of the text, estimated (no glyphs here): half an em per character of the longest line,
		/// one em per line, scaled by 1/10 as TextMeshPro's font units are, around the object's position.
		/// </summary>
		public Bounds bounds
		{
			get
			{
				string[] lines = StripTags(m_text).Split('\n');
				int longest = 0;
				foreach (string line in lines)
				{
					longest = Math.Max(longest, line.Length);
				}
				float em = fontSize * 0.1f;
				Vector3 size = new Vector3(longest * em * 0.5f, lines.Length * em, 0f);
				size = Vector3.Scale(size, transform.lossyScale);
				return new Bounds(transform.position, size);
			}
		}

		static string StripTags(string s)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(s.Length);
			bool inTag = false;
			foreach (char c in s)
			{
				if (c == '<')
				{
					inTag = true;
				}
				else if (c == '>' && inTag)
				{
					inTag = false;
				}
				else if (!inTag)
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}
	}

	/// <summary>The rectangle a TextMeshPro lays its text out in.</summary>
	public class TextContainer : MonoBehaviour
	{
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public TextContainerAnchors anchorPosition = TextContainerAnchors.Middle;
		public Rect rect = new Rect(0f, 0f, 20f, 5f);
		public Vector4 margins = Vector4.zero;
	}

	/// <summary>
	/// An NGUI text field showing its text through a TextMeshPro. The text the game puts in before ResetTextField()
	/// is the default (prompt) text: IsDefaultText stays true until the player types something else.
	/// </summary>
	public class TMP_InputFieldNGUI : MonoBehaviour
	{
		public TextMeshPro textComponent;

		[SerializeField] string m_text = string.Empty;
		string defaultText = string.Empty;

		public string text
		{
			get { return m_text; }
			set
			{
				m_text = value ?? string.Empty;
				if (textComponent != null)
				{
					textComponent.text = m_text;
				}
			}
		}

		public bool IsDefaultText
		{
			get { return m_text == defaultText; }
		}

		/// <summary>Makes the current text the default text again (nothing typed yet).</summary>
		public void ResetTextField()
		{
			defaultText = m_text;
		}

		// the host's tap on the field gives it the keyboard, its text selected
		void OnClick()
		{
			Keyboard.Focus(this, null);
		}

		// While focused, the characters typed this frame edit the text; Enter ends the edit.
		void LateUpdate()
		{
			Keyboard.Type(this, m_text, typed => text = typed);
		}

		/// <summary>Cuts typed text to the limit (the default text is left as it is).</summary>
		public void ClampToCharLimit(int limit)
		{
			if (!IsDefaultText && limit > 0 && m_text.Length > limit)
			{
				text = m_text.Substring(0, limit);
			}
		}
	}
}
