/*
 * Snapshots and restores most visible settings of a TextMeshPro component, so a state can change
 * them together: text, font and material, color and gradient, sizing and spacing, paragraph
 * layout, texture mapping, sorting and a few flags. Store and Apply copy the same fields one to
 * one. Only the TextMeshPro type matches, so a TextMeshProUGUI on a canvas is not captured by this
 * class.
 */
using System;
using UnityEngine;

namespace Talrora.UI.State
{
    /// <summary>
    /// UIStateDataMembers creates a new instance of this on every store, so all fields below hold
    /// the values from the latest store only.
    /// </summary>
    [Serializable]
    public class UIStateDataTMP : UIStateData
    {
        // Text Input
        [SerializeField] private string text;

        // Font Settings
        [SerializeField] private Material fontSharedMaterial;
        /// <summary>
        /// The font asset and its shared material are stored as references. Restoring them points
        /// the text back at the same assets, and editing that shared material affects every text
        /// that uses it.
        /// </summary>
        [SerializeField] private TMPro.TMP_FontAsset font;
        [SerializeField] private TMPro.FontStyles fontStyle;

        [SerializeField] private Color color;
        /// <summary>
        /// useGradient maps to enableVertexGradient and overrideTags to overrideColorTags on the
        /// component.
        /// </summary>
        [SerializeField] private bool useGradient;
        [SerializeField] private bool overrideTags;
        [SerializeField] private TMPro.VertexGradient colorGradient;

        [SerializeField] private float fontSize;
        /// <summary>
        /// autoSize maps to enableAutoSizing; the min and max sizes are copied whatever the flag's
        /// value, so they return even for states that do not auto-size.
        /// </summary>
        [SerializeField] private bool autoSize;
        [SerializeField] private float fontSizeMin;
        [SerializeField] private float fontSizeMax;
        /// <summary>
        /// charWidthAdj maps to characterWidthAdjustment.
        /// </summary>
        [SerializeField] private float charWidthAdj;
        [SerializeField] private float characterSpacing;
        [SerializeField] private float lineSpacing;
        [SerializeField] private float paragraphSpacing;


        // Paragraph Settings
        [SerializeField] private TMPro.TextAlignmentOptions alignment;

        [SerializeField] private bool enableWordWrapping;
        /// <summary>
        /// overfowMode holds the component's OverflowMode.
        /// </summary>
        [SerializeField] private TMPro.TextOverflowModes overfowMode;

        [SerializeField] private TMPro.TextureMappingOptions horizontalMapping;
        [SerializeField] private TMPro.TextureMappingOptions verticalMapping;
        [SerializeField] private bool enableKerning;
        [SerializeField] private bool extraPadding;

        // Rendering
        [SerializeField] private int sortingLayerID;
        /// <summary>
        /// sortingLayerID above is an id rather than a name, so it refers to the sorting layer
        /// carrying that id in the project.
        /// </summary>
        [SerializeField] private int sortingOrder;

        [SerializeField] private bool isOrthographic;

        // Other
        [SerializeField] private bool richText;
        /// <summary>
        /// richText and parseCtrlCharacters decide how the stored text string is parsed, so
        /// restoring the text without them could display it differently.
        /// </summary>
        [SerializeField] private bool parseCtrlCharacters;

        [SerializeField] private bool useMaxVisibleDescender;

        /// <summary>
        /// The curve settings and flags here are read from and written to same-named members of the
        /// component without change.
        /// </summary>
        [SerializeField] private bool enableCurve;
        [SerializeField] private float curveHeight;
        [SerializeField] private float curveAmount;
        [SerializeField] private float curveOffset;

        public override Type ComponentType
        {
            get
            {
                return typeof(TMPro.TextMeshPro);
            }
        }

        public override void StoreStateData(GameObject targetObject)
        {
            // Values come from the component's properties, so they are what the component reports
            // at the moment of storing.
            TMPro.TextMeshPro target = targetObject.GetComponent<TMPro.TextMeshPro>();

            text                        = target.text;

            fontSharedMaterial          = target.fontSharedMaterial;
            font                        = target.font;
            fontStyle                   = target.fontStyle;
            color                       = target.color;
            useGradient                 = target.enableVertexGradient;
            overrideTags                = target.overrideColorTags;
            colorGradient               = target.colorGradient;
            fontSize                    = target.fontSize;
            autoSize                    = target.enableAutoSizing;
            fontSizeMin                 = target.fontSizeMin;
            fontSizeMax                 = target.fontSizeMax;
            charWidthAdj                = target.characterWidthAdjustment;
            characterSpacing            = target.characterSpacing;
            lineSpacing                 = target.lineSpacing;
            paragraphSpacing            = target.paragraphSpacing;

            alignment                   = target.alignment;
            enableWordWrapping          = target.enableWordWrapping;
            overfowMode                 = target.OverflowMode;

            horizontalMapping           = target.horizontalMapping;
            verticalMapping             = target.verticalMapping;
            enableKerning               = target.enableKerning;
            extraPadding                = target.extraPadding;

            sortingLayerID              = target.sortingLayerID;
            sortingOrder                = target.sortingOrder;

            isOrthographic              = target.isOrthographic;

            // Other
            richText                    = target.richText;
            parseCtrlCharacters         = target.parseCtrlCharacters;

            useMaxVisibleDescender      = target.useMaxVisibleDescender;
            enableCurve                 = target.enableCurve;
            curveHeight                 = target.curveHeight;
            curveAmount                 = target.curveAmount;
            curveOffset                 = target.curveOffset;
        }

        public override void ApplyStateData(GameObject targetObject)
        {
            TMPro.TextMeshPro target    = targetObject.GetComponent<TMPro.TextMeshPro>();

            // Each stored field is written back to the property it was read from. A field added
            // here needs the matching line in StoreStateData, or the field's default value will be
            // applied.
            target.text                     = text;

            target.fontSharedMaterial       = fontSharedMaterial;
            target.font                     = font;
            target.fontStyle                = fontStyle;
            target.color                    = color;
            target.enableVertexGradient     = useGradient;
            target.overrideColorTags        = overrideTags;
            target.colorGradient            = colorGradient;
            target.fontSize                 = fontSize;
            target.enableAutoSizing         = autoSize;
            target.fontSizeMin              = fontSizeMin;
            target.fontSizeMax              = fontSizeMax;
            target.characterWidthAdjustment = charWidthAdj;
            target.characterSpacing         = characterSpacing;
            target.lineSpacing              = lineSpacing;
            target.paragraphSpacing         = paragraphSpacing;

            target.alignment                = alignment;
            target.enableWordWrapping       = enableWordWrapping;
            target.OverflowMode             = overfowMode;

            target.horizontalMapping        = horizontalMapping;
            target.verticalMapping          = verticalMapping;
            target.enableKerning            = enableKerning;
            target.extraPadding             = extraPadding;

            target.sortingLayerID           = sortingLayerID;
            target.sortingOrder             = sortingOrder;

            target.isOrthographic           = isOrthographic;

            target.richText                 = richText;
            target.parseCtrlCharacters      = parseCtrlCharacters;

            target.useMaxVisibleDescender   = useMaxVisibleDescender;
            target.enableCurve              = enableCurve;
            target.curveHeight              = curveHeight;
            target.curveAmount              = curveAmount;
            target.curveOffset              = curveOffset;
        }
    }
}
