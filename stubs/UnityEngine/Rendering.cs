/* Stand-in of the Unity engine: Renderer, MeshRenderer, SkinnedMeshRenderer, Material, Shader, Texture,
 * Texture2D, RenderTexture, Mesh, MeshFilter, StaticBatchingUtility, Light and LightShadows. Nothing is
 * drawn: a material keeps its named properties, a renderer its materials (material and materials hand
 * out the renderer's own copies, as in Unity), a light its settings. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		/// <summary>A shader of that name; there are no real shaders to look up.</summary>
		public static Shader Find(string name)
		{
			Shader s = new Shader();
			s.name = name;
			return s;
		}
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
	}

	public class RenderTexture : Texture
	{
	}

	public class Material : Object
	{
		[Serializable]
		class Prop
		{
			public string name;
			public object value;
		}

		static readonly string[] common = { "_Color", "_MainTex", "_TintColor", "_EmissionColor", "_Cutoff" };
		List<Prop> props = new List<Prop>();
		List<string> keywords = new List<string>();
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Material()
		{
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			keywords.AddRange(source.keywords);
			foreach (Prop p in source.props)
				Set(p.name, p.value);
		}

		object Get(string name)
		{
			foreach (Prop p in props)
				if (p.name == name)
					return p.value;
			return null;
		}

		void Set(string name, object value)
		{
			foreach (Prop p in props)
				if (p.name == name) {
					p.value = value;
					return;
				}
			Prop n = new Prop();
			n.name = name;
			n.value = value;
			props.Add(n);
		}

		/// <summary>True for a property set on this material or one of a few names most shaders have.</summary>
		public bool HasProperty(string name) { return Get(name) != null || Array.IndexOf(common, name) >= 0; }

		/// <summary>An unset colour reads white, the usual default of a shader's colour properties.</summary>
		public Color GetColor(string name) { object v = Get(name); return v is Color ? (Color)v : Color.white; }
		public void SetColor(string name, Color value) { Set(name, value); }
		public float GetFloat(string name) { object v = Get(name); return v is float ? (float)v : 0f; }
		public void SetFloat(string name, float value) { Set(name, value); }
		public Texture GetTexture(string name) { return Get(name) as Texture; }
		public void SetTexture(string name, Texture value) { Set(name, value); }
		public Vector2 GetTextureOffset(string name) { object v = Get(name + "@offset"); return v is Vector2 ? (Vector2)v : new Vector2(0f, 0f); }
		public void SetTextureOffset(string name, Vector2 value) { Set(name + "@offset", value); }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public void EnableKeyword(string keyword) { if (!keywords.Contains(keyword)) keywords.Add(keyword); }
		public bool IsKeywordEnabled(string keyword) { return keywords.Contains(keyword); }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		Material[] mats = new Material[0];
		[NonSerialized] bool[] own;

		bool[] Own()
		{
			if (own == null || own.Length != mats.Length)
				own = new bool[mats.Length];
			return own;
		}

		/// <summary>The material of slot i, first replaced by this renderer's own copy (a new blank one when empty).</summary>
		Material Instance(int i)
		{
			if (!Own()[i]) {
				Material m = mats[i] != null ? new Material(mats[i]) : new Material();
				m.name = (mats[i] != null ? mats[i].name : "Default-Material") + " (Instance)";
				mats[i] = m;
				own[i] = true;
			}
			return mats[i];
		}

		public Material sharedMaterial
		{
			get { return mats.Length > 0 ? mats[0] : null; }
			set {
				if (mats.Length == 0)
					mats = new Material[1];
				mats[0] = value;
				Own()[0] = false;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])mats.Clone(); }
			set {
				mats = value != null ? (Material[])value.Clone() : new Material[0];
				own = null;
			}
		}

		public Material material
		{
			get {
				if (mats.Length == 0)
					mats = new Material[1];
				return Instance(0);
			}
			set {
				sharedMaterial = value;
				Own()[0] = true;
			}
		}

		public Material[] materials
		{
			get {
				Material[] r = new Material[mats.Length];
				for (int i = 0; i < r.Length; i++)
					r[i] = Instance(i);
				return r;
			}
			set {
				sharedMaterials = value;
				for (int i = 0; i < Own().Length; i++)
					own[i] = true;
			}
		}

		/// <summary>A box at the transform's position, of the transform's scale.</summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }

		/// <summary>True when enabled on an active object and inside the view of an enabled camera.</summary>
		public bool isVisible
		{
			get {
				if (!enabled || !gameObject.activeInHierarchy)
					return false;
				foreach (Camera c in Camera.allCameras)
					if (GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(c), bounds))
						return true;
				return false;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
	}

	public class Mesh : Object
	{
		public Bounds bounds { get; set; }
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		[NonSerialized] bool own;

		public Mesh sharedMesh { get { return shared; } set { shared = value; own = false; } }

		/// <summary>This filter's own copy of the shared mesh, made on first use as in Unity.</summary>
		public Mesh mesh
		{
			get {
				if (!own || shared == null) {
					Mesh m = new Mesh();
					if (shared != null) {
						m.name = shared.name + " Instance";
						m.bounds = shared.bounds;
					}
					shared = m;
					own = true;
				}
				return shared;
			}
			set {
				shared = value;
				own = true;
			}
		}
	}

	public static class StaticBatchingUtility
	{
		public static void Combine(GameObject staticBatchRoot) { }
		public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
	}

	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

	public class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public float range { get; set; } = 10f;
		public LightShadows shadows { get; set; }
	}
}
