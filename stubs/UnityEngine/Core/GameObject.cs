// Stand-in for Unity's engine API (UnityEngine): GameObject, an object in the scene tree holding components,
// with activation (SetActive / activeInHierarchy and the Awake/OnEnable/OnDisable messages that follow), tags,
// layers, component lookup, GameObject.Find, SendMessage/BroadcastMessage and destruction of whole trees.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		// set while a component is being constructed so that its constructor already sees its game object
		[ThreadStatic] internal static GameObject pendingOwner;

		readonly List<Component> components = new List<Component>();
		Transform transformComponent;
		bool active = true;
		string objectTag = "Untagged";

		// on a root: true while the tree is a template (a loaded prefab, a clone under construction), outside the scene
		internal bool isAsset;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		internal GameObject(string name, bool asset)
		{
			this.name = name;
			isAsset = asset;
			SetTransform(new Transform());
			if (!asset)
			{
				Host.AddRoot(this);
			}
		}

		internal List<Component> ComponentList
		{
			get { return components; }
		}

		internal void SetTransform(Transform t)
		{
			t.gameObject = this;
			if (transformComponent != null)
			{
				components[components.IndexOf(transformComponent)] = t;
			}
			else
			{
				components.Insert(0, t);
			}
			transformComponent = t;
		}

		public Transform transform
		{
			get { return transformComponent; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag
		{
			get { return objectTag; }
			// Any string is taken as a tag here, unlike Unity, which throws for a tag that is not
			// defined in the tag manager.
			set { objectTag = value; }
		}

		/// <summary>
		/// Any int is kept as the layer here, unlike Unity, which logs an error for a layer outside
		/// 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public bool CompareTag(string tag)
		{
			// A tag that is not defined just compares false here, unlike Unity, which also logs an
			// error for it.
			return objectTag == tag;
		}

		#region Activation

		public bool activeSelf
		{
			get { return active; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = transformComponent.parent;
				return active && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		internal bool InScene
		{
			get { return !destroyed && !transformComponent.root.gameObject.isAsset; }
		}

		// active in the scene: the state in which components get their messages
		internal bool IsLive
		{
			get { return activeInHierarchy && InScene; }
		}

		public void SetActive(bool value)
		{
			// A destroyed object silently ignores SetActive here, unlike Unity, which throws a
			// MissingReferenceException when a destroyed object is used.
			if (active == value || destroyed)
			{
				return;
			}
			bool before = IsLive;
			active = value;
			LiveChanged(before);
		}

		internal void LiveChanged(bool before)
		{
			bool after = IsLive;
			if (before == after)
			{
				return;
			}
			if (after)
			{
				Activate();
			}
			else
			{
				Deactivate();
			}
		}

		void Activate()
		{
			foreach (Component c in components.ToArray())
			{
				if (!IsLive)
				{
					return;
				}
				Behaviour b = c as Behaviour;
				if (b != null && b.IsAlive)
				{
					b.BecameLive();
				}
			}
			foreach (Transform child in transformComponent.ChildrenSnapshot())
			{
				if (child.gameObject.active && child.gameObject.IsLive)
				{
					child.gameObject.Activate();
				}
			}
		}

		void Deactivate()
		{
			foreach (Component c in components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b != null)
				{
					b.BecameDead();
				}
			}
			foreach (Transform child in transformComponent.ChildrenSnapshot())
			{
				if (child.gameObject.active)
				{
					child.gameObject.Deactivate();
				}
			}
		}

		// a template tree (clone or loaded prefab) joins the scene as a root or under its parent
		internal void EnterScene()
		{
			if (transformComponent.parent == null)
			{
				isAsset = false;
				Host.AddRoot(this);
			}
			if (IsLive)
			{
				Activate();
			}
		}

		#endregion

		#region Components

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (CustomAttributeData data in componentType.GetCustomAttributesData())
			{
				if (data.AttributeType.Name != "RequireComponentAttribute" && data.AttributeType.Name != "RequireComponent")
				{
					continue;
				}
				foreach (CustomAttributeTypedArgument arg in data.ConstructorArguments)
				{
					Type required = arg.Value as Type;
					if (required != null && GetComponent(required) == null)
					{
						AddComponent(required);
					}
				}
			}
			Component component = AddComponentInternal(componentType);
			if (IsLive)
			{
				Behaviour b = component as Behaviour;
				if (b != null)
				{
					b.BecameLive();
				}
			}
			return component;
		}

		internal Component AddComponentInternal(Type componentType)
		{
			if (componentType == typeof(Transform))
			{
				return transformComponent;
			}
			if (componentType == typeof(RectTransform))
			{
				if (!(transformComponent is RectTransform))
				{
					transformComponent.ReplaceWith(new RectTransform());
				}
				return transformComponent;
			}
			GameObject previous = pendingOwner;
			pendingOwner = this;
			Component component;
			try
			{
				component = (Component)Activator.CreateInstance(componentType, true);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException ?? e;
			}
			finally
			{
				pendingOwner = previous;
			}
			component.gameObject = this;
			// Components are appended without checking DisallowMultipleComponent, unlike Unity,
			// which refuses a second component of such a type on one object.
			components.Add(component);
			return component;
		}

		internal void RemoveComponent(Component component)
		{
			if (!components.Contains(component))
			{
				return;
			}
			Behaviour b = component as Behaviour;
			if (b != null)
			{
				b.BecameDead();
				b.SendDestroy();
			}
			components.Remove(component);
			component.destroyed = true;
		}

		public T GetComponent<T>()
		{
			Component c = GetComponent(typeof(T));
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && c.IsAlive)
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			Collect(typeof(T), result, false, true, false);
			return result.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			Component c = GetComponentInChildren(typeof(T), includeInactive);
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> result = new List<Component>();
			Collect(type, result, true, includeInactive, true);
			return result.Count > 0 ? result[0] : null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			Collect(typeof(T), result, true, includeInactive, false);
			return result.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			Component c = GetComponentInParent(typeof(T));
			return c == null ? default(T) : (T)(object)c;
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = transformComponent; t != null; t = t.parent)
			{
				if (t.gameObject.activeInHierarchy)
				{
					Component c = t.gameObject.GetComponent(type);
					if (c != null)
					{
						return c;
					}
				}
			}
			return null;
		}

		// depth-first: this object's components, then its children's
		bool Collect<T>(Type type, List<T> result, bool children, bool includeInactive, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return false;
			}
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && c.IsAlive)
				{
					result.Add((T)(object)c);
					if (firstOnly)
					{
						return true;
					}
				}
			}
			if (children)
			{
				foreach (Transform child in transformComponent.ChildrenSnapshot())
				{
					if (child.gameObject.Collect(type, result, true, includeInactive, firstOnly) && firstOnly)
					{
						return true;
					}
				}
			}
			return false;
		}

		#endregion

		#region Messages

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			// Components get the message even when the object is inactive here, unlike Unity,
			// which sends no messages to inactive objects.
			if (!SendMessageHere(methodName, value) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
			}
		}

		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		bool Broadcast(string methodName, object parameter)
		{
			if (!activeInHierarchy)
			{
				return false;
			}
			bool received = SendMessageHere(methodName, parameter);
			foreach (Transform child in transformComponent.ChildrenSnapshot())
			{
				received |= child.gameObject.Broadcast(methodName, parameter);
			}
			return received;
		}

		bool SendMessageHere(string methodName, object value)
		{
			bool received = false;
			foreach (Component c in components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.IsAlive)
				{
					received |= Messages.Send(mb, methodName, value);
				}
			}
			return received;
		}

		#endregion

		#region Find

		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name))
			{
				return null;
			}
			bool fromRoot = name.StartsWith("/");
			string path = name.Trim('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject go in Host.AllSceneObjects())
			{
				if (go.name != first || !go.activeInHierarchy || (fromRoot && go.transform.parent != null))
				{
					continue;
				}
				if (slash < 0)
				{
					return go;
				}
				Transform found = go.transform.Find(path.Substring(slash + 1));
				if (found != null && found.gameObject.activeInHierarchy)
				{
					return found.gameObject;
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that is not defined gives null in this stub, unlike Unity, which throws.
			foreach (GameObject go in Host.AllSceneObjects())
			{
				if (go.objectTag == tag && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		#endregion

		// destroys this object, its components and its children (OnDisable / OnDestroy as Unity sends them)
		internal void DestroyTree()
		{
			if (destroyed)
			{
				return;
			}
			if (IsLive)
			{
				Deactivate();
			}
			foreach (Component c in components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b != null)
				{
					b.SendDestroy();
				}
			}
			foreach (Transform child in transformComponent.ChildrenSnapshot())
			{
				child.gameObject.DestroyTree();
			}
			transformComponent.SetParentNoMessages(null);
			Host.RemoveRoot(this);
			foreach (Component c in components)
			{
				c.destroyed = true;
			}
			destroyed = true;
		}
	}
}
