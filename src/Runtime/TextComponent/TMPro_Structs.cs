using System;

using UnityEngine;
using UnityEngine.UI;


namespace TMPro
{
    /// <summary>
    /// Structure which contains attributes about a given page of text.
    /// </summary>
    public struct TMP_PageInfo
    {
        /// <summary>
        /// Character range covered by this page, as indices into the parsed text.
        /// </summary>
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float ascender;
        public float baseLine;
        public float descender;
    }


    /// <summary>
    /// These indices tie the sprite to its slot in the character and vertex data.
    /// </summary>
    public struct TMP_SpriteInfo
    {
        public int spriteIndex;
        public int characterIndex;
        public int vertexIndex;
    }


    //Used For Parsing, to know what type of attribute tag we are dealing with.
    public enum TagType { None = 0x0, NumericalValue = 0x1, StringValue = 0x2, ColorValue = 0x4 }
    /// <summary>
    /// Pixels is zero, so a unit left unset is read as pixels.
    /// </summary>
    public enum TagUnits { Pixels = 0x0, FontUnits = 0x1, Percentage = 0x2 }


    /// <summary>
    /// Attribute tags the parser deals with.
    /// </summary>
    public struct TagAttribute
    {
        /// <summary>
        /// Start index and length locate the tag within the source text.
        /// </summary>
        public int startIndex;
        public int length;
        public int hashCode;
    }


    /// <summary>
    /// Attributes used by the XmlParsing
    /// </summary>
    public struct XML_TagAttribute
    {
        public int nameHashCode;
        /// <summary>
        /// valueType tells which kind of value the start, length and hash fields describe.
        /// </summary>
        public TagType valueType;
        public int valueStartIndex;
        public int valueDecimalIndex;
        public int valueLength;
        public int valueHashCode;
    }

    /// <summary>
    /// Explicit values keep stored overflow settings stable if members are reordered.
    /// </summary>
    public enum TextOverflowModes { Overflow = 0, Ellipsis = 1, Masking = 2, Truncate = 3, ScrollRect = 4, Page = 5 }


    /// <summary>
    /// Serializable structure used to store the regular and italic typefaces of a font weight
    /// </summary>
	[Serializable]
	public struct TMP_FontWeights
	{
		/// <summary>
		/// Serializable, so Unity can save this typeface pair inside the owning asset or component.
		/// </summary>
		public TMP_FontAsset regularTypeface;
		public TMP_FontAsset italicTypeface;
	}
}
