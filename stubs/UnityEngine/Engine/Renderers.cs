// Stand-in for Unity's engine API (UnityEngine): Renderer and its kinds (SpriteRenderer, MeshRenderer,
// SkinnedMeshRenderer). Nothing is drawn: renderers keep their materials, sorting and colour, and their
// bounds follow the transform (a unit box, or the sprite's size, scaled and placed by the transform).
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private Material[] m_Materials = new Material[0];
		[SerializeField] private int m_SortingOrder;
		[SerializeField] private string m_SortingLayerName = "Default";

		// false for the shared materials handed out as they are; true once .material(s) has made copies
		[System.NonSerialized] private bool instanced;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		// Seen by a camera: enabled on an active object (no culling here).
		public bool isVisible
		{
			get { return m_Enabled && gameObject.activeInHierarchy; }
		}

		public int sortingOrder
		{
			get { return m_SortingOrder; }
			set { m_SortingOrder = value; }
		}

		public string sortingLayerName
		{
			get { return m_SortingLayerName; }
			set { m_SortingLayerName = value ?? "Default"; }
		}

		public Material sharedMaterial
		{
			get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { SetFirst(value); }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])(m_Materials ?? new Material[0]).Clone(); }
			set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; instanced = false; }
		}

		// The renderer's own copy of its first material, made on first use as Unity does.
		public Material material
		{
			get
			{
				Instance();
				return sharedMaterial;
			}
			set { SetFirst(value); instanced = true; }
		}

		public Material[] materials
		{
			get
			{
				Instance();
				return sharedMaterials;
			}
			set { sharedMaterials = value; instanced = true; }
		}

		public Bounds bounds
		{
			get
			{
				Vector3 size = LocalSize();
				Vector3 scale = transform.lossyScale;
				return new Bounds(transform.position + Vector3.Scale(LocalCenter(), scale),
					new Vector3(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y), Mathf.Abs(size.z * scale.z)));
			}
		}

		protected virtual Vector3 LocalSize()
		{
			return Vector3.one;
		}

		protected virtual Vector3 LocalCenter()
		{
			return Vector3.zero;
		}

		private void SetFirst(Material value)
		{
			if (m_Materials == null || m_Materials.Length == 0)
			{
				m_Materials = new Material[1];
			}
			else
			{
				m_Materials = (Material[])m_Materials.Clone();
			}
			m_Materials[0] = value;
		}

		private void Instance()
		{
			if (instanced || m_Materials == null)
			{
				return;
			}
			Material[] copies = new Material[m_Materials.Length];
			for (int i = 0; i < copies.Length; i++)
			{
				copies[i] = m_Materials[i] != null ? new Material(m_Materials[i]) : null;
				if (copies[i] != null)
				{
					copies[i].name = m_Materials[i].name + " (Instance)";
				}
			}
			m_Materials = copies;
			instanced = true;
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] private Sprite m_Sprite;
		[SerializeField] private Color m_Color = Color.white;
		[SerializeField] private bool m_FlipX;
		[SerializeField] private bool m_FlipY;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public bool flipX
		{
			get { return m_FlipX; }
			set { m_FlipX = value; }
		}

		public bool flipY
		{
			get { return m_FlipY; }
			set { m_FlipY = value; }
		}

		protected override Vector3 LocalSize()
		{
			return m_Sprite != null ? m_Sprite.bounds.size : Vector3.zero;
		}

		protected override Vector3 LocalCenter()
		{
			return m_Sprite != null ? m_Sprite.bounds.center : Vector3.zero;
		}
	}
}
