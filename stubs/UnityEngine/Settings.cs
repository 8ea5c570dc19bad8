/* Stand-in of the Unity engine: QualitySettings and QualityLevel, RenderSettings, Screen and Resolution,
 * Cursor, CursorLockMode and CursorMode. There is no window or device: these keep the values set on
 * them and apply nothing. The screen starts at 1920x1080 with a short list of resolutions. */
namespace UnityEngine
{
	public enum QualityLevel { Fastest = 0, Fast = 1, Simple = 2, Good = 3, Beautiful = 4, Fantastic = 5 }

	public static class QualitySettings
	{
		static readonly string[] levels = { "Fastest", "Fast", "Simple", "Good", "Beautiful" };
		static int level = 3;

		public static string[] names { get { return (string[])levels.Clone(); } }
		public static int GetQualityLevel() { return level; }

		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
		{
			level = index < 0 ? 0 : index >= levels.Length ? levels.Length - 1 : index;
		}

		public static QualityLevel currentLevel { get { return (QualityLevel)level; } set { SetQualityLevel((int)value); } }
		public static int vSyncCount { get; set; } = 1;
		public static int antiAliasing { get; set; }
		public static float shadowDistance { get; set; } = 150f;
	}

	public static class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity { get; set; } = 0.01f;
		public static Color ambientSkyColor { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		/// <summary>The same value as ambientSkyColor, as in Unity.</summary>
		public static Color ambientLight { get { return ambientSkyColor; } set { ambientSkyColor = value; } }
		public static Material skybox { get; set; }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public static class Screen
	{
		static int w = 1920, h = 1080;

		public static int width { get { return w; } }
		public static int height { get { return h; } }
		public static bool fullScreen { get; set; } = true;

		public static Resolution currentResolution
		{
			get {
				Resolution r = new Resolution();
				r.width = w;
				r.height = h;
				r.refreshRate = 60;
				return r;
			}
		}

		public static Resolution[] resolutions
		{
			get {
				int[] sizes = { 1280, 720, 1366, 768, 1600, 900, 1920, 1080 };
				Resolution[] all = new Resolution[sizes.Length / 2];
				for (int i = 0; i < all.Length; i++) {
					all[i].width = sizes[2 * i];
					all[i].height = sizes[2 * i + 1];
					all[i].refreshRate = 60;
				}
				return all;
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			w = width;
			h = height;
			fullScreen = fullscreen;
		}
	}

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

	public enum CursorMode { Auto = 0, ForceSoftware = 1 }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }

		/// <summary>Shows nothing; the cursor image is not kept.</summary>
		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
	}
}
