/* Stand-in of the Unity engine: GameObject, working: components, active state (Awake/OnEnable/OnDisable
   are sent when the object becomes active or inactive in the hierarchy), tag, layer, Find/FindWithTag
   over the active objects of the scene, and the messages. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal bool self = true;
		[NonSerialized] internal bool asset, keepOnLoad, building, dying;
		[NonSerialized] Transform t;

		/// <summary>
		/// Any string is kept in this stub, while Unity throws when the tag is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept in this stub, while Unity accepts only layers 0 to 31 and reports an
		/// error for any other value.
		/// </summary>
		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type type in components) AddComponent(type);
		}

		internal GameObject(string name, bool building)
		{
			this.name = name;
			this.building = building;
			t = new Transform();
			t.gameObject = this;
			components.Add(t);
			EngineLoop.objects.Add(this);
		}

		public Transform transform { get { return t; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return self; } }

		public bool activeInHierarchy { get { return !InAsset && !building && activeChain; } }

		// A prefab and everything under it are outside the scene.
		bool InAsset { get { return asset || t.parentTransform is not null && t.parentTransform.gameObject.InAsset; } }

		// Active by its own flag and its parents', whether in the scene or in a prefab.
		internal bool activeChain
		{
			get
			{
				if (!self || dying || destroyed) return false;
				Transform p = t.parentTransform;
				return p is null || p.gameObject.activeChain;
			}
		}

		public void SetActive(bool value)
		{
			if (self == value) return;
			self = value;
			EngineLoop.RefreshTree(this);
		}

		/// <summary>
		/// A tag that is not defined gives false in this stub, unlike Unity, which reports an error
		/// for it.
		/// </summary>
		public bool CompareTag(string tag) { return this.tag == tag; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			Component c = AddRaw(componentType);
			if (c != null && componentType.Assembly != typeof(Object).Assembly) Cloner.Fill(c, 0);
			if (c is MonoBehaviour mb) EngineLoop.Refresh(mb);
			return c;
		}

		internal Component AddRaw(Type componentType)
		{
			if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType) || componentType == typeof(Transform))
			{
				Debug.LogError("AddComponent: cannot add a component of type " + componentType.Name + " to '" + name + "'.");
				return null;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
			return c;
		}

		// Components

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}

		public Component[] GetComponents(Type type) { return Collect<Component>(type, false, false, false); }
		public T[] GetComponents<T>() { return Collect<T>(typeof(T), false, false, false); }

		public Component GetComponentInChildren(Type type) { return First<Component>(type, true, false, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive) { return First<Component>(type, true, false, includeInactive); }
		public T GetComponentInChildren<T>() { return First<T>(typeof(T), true, false, false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return First<T>(typeof(T), true, false, includeInactive); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return Collect<Component>(type, true, false, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return Collect<T>(typeof(T), true, false, false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(typeof(T), true, false, includeInactive); }

		public T GetComponentInParent<T>() { return First<T>(typeof(T), false, true, false); }
		public T[] GetComponentsInParent<T>(bool includeInactive = false) { return Collect<T>(typeof(T), false, true, includeInactive); }

		T First<T>(Type type, bool down, bool up, bool includeInactive)
		{
			T[] all = Collect<T>(type, down, up, includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		// Components of this object, then (depth first) of its children or of its parents; inactive
		// objects are skipped in the searches unless includeInactive.
		T[] Collect<T>(Type type, bool down, bool up, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInto(found, type, down, up, includeInactive);
			T[] result = (T[])Array.CreateInstance(typeof(T) == typeof(Component) ? type : typeof(T), found.Count);
			for (int i = 0; i < found.Count; i++) result[i] = (T)(object)found[i];
			return result;
		}

		void CollectInto(List<Component> found, Type type, bool down, bool up, bool includeInactive)
		{
			if ((down || up) && !includeInactive && !activeChain) return;
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) found.Add(c);
			if (down)
				foreach (Transform child in t.children.ToArray()) child.gameObject.CollectInto(found, type, true, false, includeInactive);
			if (up && t.parentTransform is not null) t.parentTransform.gameObject.CollectInto(found, type, false, true, includeInactive);
		}

		// Finding

		public static GameObject Find(string name)
		{
			if (name.Contains("/"))
			{
				string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
				foreach (GameObject go in SceneObjects())
				{
					if (go.transform.parentTransform is not null || go.name != parts[0]) continue;
					Transform found = parts.Length > 1 ? go.transform.Find(parts[1]) : go.transform;
					if (found is not null && found.gameObject.activeInHierarchy) return found.gameObject;
				}
				return null;
			}
			foreach (GameObject go in SceneObjects())
				if (go.name == name) return go;
			return null;
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		/// <summary>
		/// A tag that is not defined gives null in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in SceneObjects())
				if (go.tag == tag) return go;
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in SceneObjects())
				if (go.tag == tag) found.Add(go);
			return found.ToArray();
		}

		static IEnumerable<GameObject> SceneObjects()
		{
			foreach (GameObject go in EngineLoop.objects.ToArray())
				if (go.activeInHierarchy) yield return go;
		}

		// Messages

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Messages.Send(this, methodName, value, options, false, false);
		}

		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Messages.Send(this, methodName, value, options, true, false);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			Messages.Send(this, methodName, parameter, options, false, true);
		}
	}
}
