/* Stand-in of the Unity engine: Camera, CameraClearFlags and GeometryUtility. Nothing is rendered: a
 * camera keeps its settings and projects plainly from its transform (position, right, up, forward),
 * its field of view or orthographic size, its viewport rect and the Screen size, so that the
 * world/viewport/screen conversions and the frustum planes agree with each other. */
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; }
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }
		[NonSerialized] float fixedAspect;

		/// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
		public static Camera main
		{
			get {
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
					if (c.enabled && c.CompareTag("MainCamera"))
						return c;
				return null;
			}
		}

		/// <summary>The enabled cameras on active objects.</summary>
		public static Camera[] allCameras
		{
			get {
				List<Camera> all = new List<Camera>();
				foreach (Camera c in Object.FindObjectsOfType<Camera>())
					if (c.enabled)
						all.Add(c);
				return all.ToArray();
			}
		}

		float PixelWidth { get { return rect.width * Screen.width; } }
		float PixelHeight { get { return rect.height * Screen.height; } }

		/// <summary>Width over height of the camera's part of the screen, unless set.</summary>
		public float aspect
		{
			get { return fixedAspect > 0f ? fixedAspect : PixelHeight > 0f ? PixelWidth / PixelHeight : 1f; }
			set { fixedAspect = value; }
		}

		/// <summary>Half the view's height at distance 1 (perspective) or in all (orthographic).</summary>
		float HalfHeight(float z)
		{
			return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
		}

		/// <summary>Camera-space point (right, up, forward of the transform) to world.</summary>
		internal Vector3 ToWorld(float x, float y, float z)
		{
			Transform t = transform;
			return t.position + t.right * x + t.up * y + t.forward * z;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 d = position - t.position;
			float z = Vector3.Dot(d, t.forward), h = HalfHeight(z);
			return new Vector3(0.5f + Vector3.Dot(d, t.right) / (2f * h * aspect), 0.5f + Vector3.Dot(d, t.up) / (2f * h), z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float h = HalfHeight(position.z);
			return ToWorld((position.x - 0.5f) * 2f * h * aspect, (position.y - 0.5f) * 2f * h, position.z);
		}

		Vector3 ScreenToViewport(Vector3 p)
		{
			return new Vector3((p.x - rect.x * Screen.width) / PixelWidth, (p.y - rect.y * Screen.height) / PixelHeight, p.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(rect.x * Screen.width + v.x * PixelWidth, rect.y * Screen.height + v.y * PixelHeight, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewport(position)); }

		/// <summary>From the near plane through the viewport point (along forward when orthographic).</summary>
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 start = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(start, orthographic ? transform.forward : start - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewport(position)); }
	}

	public static class GeometryUtility
	{
		/// <summary>Left, right, bottom, top, near and far planes of the camera's view, normals inward.</summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			float near = camera.nearClipPlane, far = camera.farClipPlane;
			Vector3 origin = camera.ToWorld(0f, 0f, 0f);
			Plane[] planes = new Plane[6];
			if (camera.orthographic) {
				float h = camera.orthographicSize, w = h * camera.aspect;
				planes[0] = new Plane(Dir(camera, 1f, 0f, 0f), camera.ToWorld(-w, 0f, 0f));
				planes[1] = new Plane(Dir(camera, -1f, 0f, 0f), camera.ToWorld(w, 0f, 0f));
				planes[2] = new Plane(Dir(camera, 0f, 1f, 0f), camera.ToWorld(0f, -h, 0f));
				planes[3] = new Plane(Dir(camera, 0f, -1f, 0f), camera.ToWorld(0f, h, 0f));
			} else {
				float tv = Mathf.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2f), th = tv * camera.aspect;
				planes[0] = new Plane(Dir(camera, 1f, 0f, th), origin);
				planes[1] = new Plane(Dir(camera, -1f, 0f, th), origin);
				planes[2] = new Plane(Dir(camera, 0f, 1f, tv), origin);
				planes[3] = new Plane(Dir(camera, 0f, -1f, tv), origin);
			}
			planes[4] = new Plane(Dir(camera, 0f, 0f, 1f), camera.ToWorld(0f, 0f, near));
			planes[5] = new Plane(Dir(camera, 0f, 0f, -1f), camera.ToWorld(0f, 0f, far));
			return planes;
		}

		/// <summary>Camera-space direction to a world direction.</summary>
		static Vector3 Dir(Camera camera, float x, float y, float z)
		{
			Transform t = camera.transform;
			return (t.right * x + t.up * y + t.forward * z).normalized;
		}

		/// <summary>False when the box lies wholly on the outer side of some plane.</summary>
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center, e = bounds.extents;
			foreach (Plane p in planes) {
				Vector3 n = p.normal;
				float r = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
				if (n.x * c.x + n.y * c.y + n.z * c.z + p.distance + r < 0f)
					return false;
			}
			return true;
		}
	}
}
