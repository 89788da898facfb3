// Stand-in for Unity's engine API (UnityEngine): LayerMask, RaycastHit, Physics queries and the Collider components.
// Queries are real geometry: rays and spheres are tested against the boxes of the enabled colliders of active GameObjects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2
	}

	[Serializable]
	public struct LayerMask
	{
		int m_Mask;

		// Unity's built-in layers, then the game project's own layers (its tag manager), from 8 up.
		static readonly string[] s_Names = BuildNames();

		static string[] BuildNames()
		{
			string[] n = new string[32];
			n[0] = "Default";
			n[1] = "TransparentFX";
			n[2] = "Ignore Raycast";
			n[4] = "Water";
			n[5] = "UI";
			string[] game = { "Grid", "Placeable", "MovingPlaceable", "Character", "Kitten", "TimedOrdersBuilding", "TrainStation",
				"Fishing", "Jiggleable", "BlobShadow", "ShadowReceiver", "UIDialogCharacter", "CloudPunchout" };
			for (int i = 0; i < game.Length; i++) n[8 + i] = game[i];
			return n;
		}

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m = new LayerMask(); m.m_Mask = intVal; return m; }

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < 32; i++)
			{
				if (s_Names[i] != null && s_Names[i] == layerName) return i;
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			if (layerNames == null) return mask;
			foreach (string name in layerNames)
			{
				int layer = NameToLayer(name);
				if (layer != -1) mask |= 1 << layer;
			}
			return mask;
		}
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;

		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static bool queriesHitTriggers = true;

		static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction q)
		{
			if (c == null || !c.enabled || !c.gameObject.activeInHierarchy) return false;
			if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
			if (c.isTrigger)
			{
				if (q == QueryTriggerInteraction.Ignore) return false;
				if (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers) return false;
			}
			return true;
		}

		static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (!Accepts(c, layerMask, q)) continue;
				RaycastHit hit;
				if (c.RaycastShape(ray, out hit, maxDistance)) hits.Add(hit);
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<RaycastHit> hits = Cast(ray, maxDistance, layerMask, queryTriggerInteraction);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (!Accepts(c, layerMask, queryTriggerInteraction)) continue;
				// Unlike Unity, which tests the sphere against the collider's real shape, this
				// stub measures the distance to the collider's world axis-aligned bounds. A
				// rotated box can therefore be returned when the sphere reaches only a corner of
				// those bounds and not the box itself.
				if (c.SqrDistanceTo(position) <= radius * radius) result.Add(c);
			}
			return result.ToArray();
		}

	}

	// A collider is a box in its transform's space (position, rotation, lossy scale); subclasses give the box.
	public abstract class Collider : Component
	{
		bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger { get; set; }
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBox;
				Vector3 c = local.center, e = local.extents;
				Bounds b = new Bounds(ToWorld(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					b.Encapsulate(ToWorld(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				}
				return b;
			}
		}

		/// <summary>
		/// Raycasts and overlap tests here use only this box, so every subclass is tested as a box.
		/// In Unity, each collider type is tested with its own shape.
		/// </summary>
		internal abstract Bounds LocalBox { get; }

		Vector3 ToWorld(Vector3 local)
		{
			Transform t = transform;
			return t.position + t.rotation * Vector3.Scale(local, t.lossyScale);
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			if (!enabled || !gameObject.activeInHierarchy) { hitInfo = new RaycastHit(); return false; }
			return RaycastShape(ray, out hitInfo, maxDistance);
		}

		// Exact ray test against the oriented box: the ray is taken into the collider's local space.
		internal bool RaycastShape(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Transform t = transform;
			Vector3 s = t.lossyScale;
			if (Math.Abs(s.x) < 1e-9f || Math.Abs(s.y) < 1e-9f || Math.Abs(s.z) < 1e-9f) return false;
			Quaternion inv = Quaternion.Inverse(t.rotation);
			Vector3 o = inv * (ray.origin - t.position);
			Vector3 d = inv * ray.direction;
			o = new Vector3(o.x / s.x, o.y / s.y, o.z / s.z);
			d = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
			Bounds box = LocalBox;
			Vector3 lo = box.min, hi = box.max;
			float tmin = 0f, tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < lo[i] || o[i] > hi[i]) return false;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				float sg = -1f;
				if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; sg = 1f; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = sg; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			// parameter t is the same in local and world space (the world direction has unit length)
			if (axis < 0 || tmin > maxDistance) return false; // a ray starting inside hits nothing, as in Unity
			Vector3 n = Vector3.zero;
			n[axis] = sign;
			n = (t.rotation * new Vector3(n.x / s.x, n.y / s.y, n.z / s.z)).normalized;
			hitInfo.m_Collider = this;
			hitInfo.distance = tmin;
			hitInfo.point = ray.GetPoint(tmin);
			hitInfo.normal = n;
			return true;
		}

		internal float SqrDistanceTo(Vector3 point) { return bounds.SqrDistance(point); }

	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		// a negative size (a mirrored placeable's colliders) counts as its absolute value
		internal override Bounds LocalBox { get { return new Bounds(center, new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z))); } }
	}
}
