// Stand-in for Unity's engine API (UnityEngine): the rendering assets: Shader, Material, Texture,
// Texture2D, RenderTexture and Sprite. Nothing is drawn: materials keep their properties in dictionaries,
// textures keep their size and a real pixel array (blank until written), sprites their rect and pivot.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Default = 7
	}

	public class Shader : Object
	{
	}

	public class Material : Object
	{
		private Dictionary<string, Color> colors = new Dictionary<string, Color>();
		private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		private Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();

		[SerializeField] private Shader m_Shader;
		[SerializeField] private int m_CustomRenderQueue = -1;

		// this material, unless it is a field-for-field copy (Instantiate) still sharing its source's tables
		private Material owner;

		private Material() : this((Shader)null)
		{
		}

		public Material(Shader shader)
		{
			owner = this;
			m_Shader = shader;
			// the main colour and texture every default shader has
			colors["_Color"] = Color.white;
			textures["_MainTex"] = null;
		}

		public Material(Material source)
		{
			owner = this;
			if (source == null)
			{
				return;
			}
			name = source.name;
			m_Shader = source.m_Shader;
			m_CustomRenderQueue = source.m_CustomRenderQueue;
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
		}

		public int renderQueue
		{
			get { return m_CustomRenderQueue >= 0 ? m_CustomRenderQueue : 2000; }
			set { m_CustomRenderQueue = value; }
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		// A copy made by Instantiate gets its own property tables before its first change.
		private void Own()
		{
			if (owner != this)
			{
				owner = this;
				colors = new Dictionary<string, Color>(colors);
				textures = new Dictionary<string, Texture>(textures);
				offsets = new Dictionary<string, Vector2>(offsets);
			}
		}

		public bool HasProperty(string name)
		{
			return colors.ContainsKey(name) || textures.ContainsKey(name);
		}

		public void SetColor(string name, Color value) { Own(); colors[name] = value; }

		public Color GetColor(string name)
		{
			Color value;
			return colors.TryGetValue(name, out value) ? value : new Color(0f, 0f, 0f, 0f);
		}

		public void SetTexture(string name, Texture value) { Own(); textures[name] = value; }

		public Texture GetTexture(string name)
		{
			Texture value;
			return textures.TryGetValue(name, out value) ? value : null;
		}

		public void SetTextureOffset(string name, Vector2 value) { Own(); offsets[name] = value; }
	}

	public class Texture : Object
	{
		[SerializeField] protected int m_Width;
		[SerializeField] protected int m_Height;

		public virtual int width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public virtual int height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}
	}

	public class Texture2D : Texture
	{
		private Color[] pixels;
		private Color[] uploaded;
		// this texture, unless it is a field-for-field copy (Instantiate) still sharing its source's pixels
		private Texture2D owner;

		public Texture2D(int width, int height)
		{
			owner = this;
			m_Width = width;
			m_Height = height;
		}

		private Color[] Pixels
		{
			get
			{
				if (owner != this)
				{
					owner = this;
					pixels = pixels != null ? (Color[])pixels.Clone() : null;
				}
				if (pixels == null || pixels.Length != m_Width * m_Height)
				{
					pixels = new Color[Mathf.Max(0, m_Width * m_Height)];
				}
				return pixels;
			}
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
			{
				Pixels[y * m_Width + x] = color;
			}
		}

		// Copies the screen into the texture: nothing is rendered here, so the screen is blank (black).
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					SetPixel(destX + x, destY + y, Color.black);
				}
			}
		}

		// Uploads the pixels: the uploaded copy is what a renderer would show.
		public void Apply()
		{
			uploaded = (Color[])Pixels.Clone();
		}
	}

	public class RenderTexture : Texture
	{
		private bool created;

		public int depth;
		public RenderTextureFormat format;
		public int antiAliasing = 1;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
		}

		public bool Create()
		{
			created = true;
			return true;
		}

		public void Release()
		{
			created = false;
		}
	}

	public class Sprite : Object
	{
		[SerializeField] private Texture2D m_Texture;
		[SerializeField] private Rect m_Rect;
		[SerializeField] private Vector2 m_Pivot;
		[SerializeField] private float m_PixelsToUnits = 100f;

		public Texture2D texture { get { return m_Texture; } }

		// Local bounds in world units, around the pivot.
		public Bounds bounds
		{
			get
			{
				float ppu = m_PixelsToUnits > 0f ? m_PixelsToUnits : 100f;
				Vector3 size = new Vector3(m_Rect.width / ppu, m_Rect.height / ppu, 0f);
				Vector3 center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / ppu, (m_Rect.height * 0.5f - m_Pivot.y) / ppu, 0f);
				return new Bounds(center, size);
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f);
		}

		// pivot is given relative to the rect (0..1), as Unity takes it.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite sprite = new Sprite();
			sprite.m_Texture = texture;
			sprite.m_Rect = rect;
			sprite.m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			sprite.m_PixelsToUnits = pixelsPerUnit;
			sprite.name = texture != null ? texture.name : string.Empty;
			return sprite;
		}
	}
}
