/* Stand-in of the Unity engine: the immediate-mode GUI (GUI, GUILayout, GUILayoutOption) and Event,
 * EventType. Nothing is drawn and nothing is clicked: GUI keeps its colour, buttons answer false, and
 * Event.current is a repaint event unless the host or a test sets another. */
namespace UnityEngine
{
	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static bool Button(Rect position, string text) { return false; }
		public static void DrawTexture(Rect position, Texture image) { }
	}

	public sealed class GUILayoutOption
	{
		GUILayoutOption()
		{
		}
	}

	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
	}

	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Used = 12 }

	public class Event
	{
		static Event cur = new Event(EventType.Repaint);

		public Event()
		{
		}

		public Event(EventType type)
		{
			this.type = type;
		}

		public static Event current { get { return cur; } set { cur = value; } }
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
	}
}
