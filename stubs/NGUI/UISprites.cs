// Stand-in for NGUI's image and text widgets (UIBasicSprite, UISprite, UI2DSprite, UITexture, UIAtlas, UILabel,
// NGUIText): they keep what the game sets (sprite name, atlas, texture, fill, flip, text, font size, alignment,
// gradient...); nothing is drawn.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	public enum Type
	{
		Simple,
		Sliced,
		Tiled,
		Filled,
		Advanced,
	}

	public enum FillDirection
	{
		Horizontal,
		Vertical,
		Radial90,
		Radial180,
		Radial360,
	}

	public enum AdvancedType
	{
		Invisible,
		Sliced,
		Tiled,
	}

	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
		Both,
	}

	public Type type = Type.Simple;
	public Flip flip = Flip.Nothing;
	public FillDirection fillDirection = FillDirection.Radial360;
	[Range(0f, 1f)] public float fillAmount = 1f;
	public bool invert;
	public AdvancedType centerType = AdvancedType.Sliced;
	public AdvancedType leftType = AdvancedType.Sliced;
	public AdvancedType rightType = AdvancedType.Sliced;
	public AdvancedType bottomType = AdvancedType.Sliced;
	public AdvancedType topType = AdvancedType.Sliced;
	public bool applyGradient;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);
}

/// <summary>An atlas of named sprites (art is not loaded here).</summary>
public class UIAtlas : MonoBehaviour
{
}

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	public UIAtlas atlas
	{
		get { return mAtlas; }
		// Only stores the atlas. NGUI's setter also drops the cached sprite data and marks the
		// widget changed so that it is rebuilt.
		set { mAtlas = value; }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		// Likewise only stored. NGUI's setter also looks the sprite up again and marks the widget
		// changed.
		set { mSpriteName = value; }
	}
}

public class UI2DSprite : UIBasicSprite
{
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D
	{
		get { return mSprite; }
		set { mSprite = value; }
	}
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;

	public virtual Texture mainTexture
	{
		get { return mTexture; }
		set { mTexture = value; }
	}
}

public static class NGUIText
{
	public enum Alignment
	{
		Automatic,
		Left,
		Center,
		Right,
		Justified,
	}
}

public class UILabel : UIWidget
{
	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeFreely,
		ResizeHeight,
	}

	[SerializeField] string mText = string.Empty;
	public int fontSize = 16;
	public Overflow overflowMethod = Overflow.ShrinkContent;
	public NGUIText.Alignment alignment = NGUIText.Alignment.Automatic;
	public bool applyGradient;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);

	public string text
	{
		get { return mText; }
		set { mText = value ?? string.Empty; }
	}
}
