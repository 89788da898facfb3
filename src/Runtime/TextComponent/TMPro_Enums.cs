using System;
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// Enumeration of the distance transform computation event types.
    /// </summary>
    public enum Compute_DistanceTransform_EventTypes { Processing,  Completed  };


    /// <summary>
    /// Enumeration containing the various Masking Types.
    /// </summary>
    public enum MaskingTypes { MaskOff = 0, MaskHard = 1, MaskSoft = 2 }


    /// <summary>
    /// Enumeration which defines the caret positioning style.
    /// </summary>
    public enum CaretPosition { None, Left, Right }


    /// <summary>
    /// Type of Masking Coordinates.
    /// </summary>
    public enum MaskingOffsetMode { Percentage, Pixel }


    /// <summary>
    /// Mapping options when applying texture to text.
    /// </summary>
    public enum TextureMappingOptions { Character, Line, Paragraph, MatchAspect };


    /// <summary>
    /// Sorting Options for the Linked Text Rendering.
    /// </summary>
    public enum VertexSortingOrder { Normal = 0, Reverse = 1, Depth = 2 }


    /// <summary>
    /// Flags that determine whether a character is to be rendered or not.
    /// </summary>
    public enum TextRenderFlags { DontRender = 0x0, Render = 0xFF }


    /// <summary>
    /// Enumeration which determines the text element type for individual character structure.
    /// </summary>
    public enum TMP_TextElementType { Character, Sprite }
}
