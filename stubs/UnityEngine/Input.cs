/* Stand-in of the Unity engine: Input. Reads no device: keys, buttons, axes, the mouse and the pad
 * names are what the host or a test sets with the Set* methods; a press or release is seen by
 * GetKeyDown/GetKeyUp (GetButtonDown/Up) until the end of the frame. Axes are returned as set, raw
 * or not. */
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Input
	{
		static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
		static readonly HashSet<string> buttons = new HashSet<string>(), buttonsDown = new HashSet<string>(), buttonsUp = new HashSet<string>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static Vector3 mouse;
		static string[] joystickNames = new string[0];

		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
		public static bool GetButton(string buttonName) { return buttons.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return buttonsDown.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return buttonsUp.Contains(buttonName); }
		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static Vector3 mousePosition { get { return mouse; } }
		public static string[] GetJoystickNames() { return (string[])joystickNames.Clone(); }

		/// <summary>Resets every key, button and axis to released and zero, as Unity's ResetInputAxes does.</summary>
		public static void ResetInputAxes()
		{
			keys.Clear(); keysDown.Clear(); keysUp.Clear();
			buttons.Clear(); buttonsDown.Clear(); buttonsUp.Clear();
			axes.Clear();
		}

		// Setters for the host and tests.
		public static void SetKey(KeyCode key, bool down) { Press(keys, keysDown, keysUp, key, down); }
		public static void SetButton(string buttonName, bool down) { Press(buttons, buttonsDown, buttonsUp, buttonName, down); }
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		public static void SetMouseButton(int button, bool down) { SetKey(KeyCode.Mouse0 + button, down); }
		public static void SetMousePosition(Vector3 position) { mouse = position; }
		public static void SetJoystickNames(params string[] names) { joystickNames = names ?? new string[0]; }

		static void Press<T>(HashSet<T> held, HashSet<T> pressed, HashSet<T> released, T what, bool down)
		{
			if (down && held.Add(what))
				pressed.Add(what);
			else if (!down && held.Remove(what))
				released.Add(what);
		}

		static partial void OnFrameEnd()
		{
			keysDown.Clear(); keysUp.Clear();
			buttonsDown.Clear(); buttonsUp.Clear();
		}
	}
}
