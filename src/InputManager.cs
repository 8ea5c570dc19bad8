/*
 * Static gamepad helpers for the menus and the camera. Pad inputs are named in the notation that
 * PersistentData keeps for its pad bindings (see UIIntergate.GetPadName): a number is a Unity
 * button ("0" A, "1" B, "3" Y, "4" L1, "5" R1, "7" Start) and a signed axis name is that axis
 * pushed more than 0.2 that way ("+Axis3" left trigger, "-Axis3" right trigger). The right stick
 * is Axis4 and Axis5. The Pad*Pressed calls without a PressStyle ask for the press (DOWN).
 */
using System.Collections.Generic;
using UnityEngine;

public static class InputManager
{
	private const string OK = "0";
	private const string CANCEL = "1";
	private const string Y_BUTTON = "3";
	private const string L1 = "4";
	private const string R1 = "5";
	private const string START = "7";
	private const string L_TRIGGER = "+Axis3";
	private const string R_TRIGGER = "-Axis3";
	private const string R_STICK_X = "Axis4";
	private const string R_STICK_Y = "Axis5";
	private const float AXIS_THRESHOLD = 0.2f;

	/// <summary>
	/// Per signed axis: the frame of its last reading, that reading, and the one before it. DOWN and
	/// UP compare the two, so every caller in one frame gets the same answer.
	/// </summary>
	private class AxisReading
	{
		public int frame = -1;
		public float before, now;
	}
	private static Dictionary<string, AxisReading> axisReadings = new Dictionary<string, AxisReading>();

	public static bool PadStartPressed()
	{
		return PadPressed(START, PressStyle.DOWN);
	}

	/// <summary>
	/// Start held, in any phase of the press.
	/// </summary>
	public static bool PadStartAnyPressed()
	{
		return PadPressed(START, PressStyle.ANY);
	}

	public static bool CancelPadPressed()
	{
		return PadPressed(CANCEL, PressStyle.DOWN);
	}

	/// <summary>
	/// A held, so a caller can wait for it to be released.
	/// </summary>
	public static bool OkPadPressed()
	{
		return PadPressed(OK, PressStyle.ANY);
	}

	public static bool PadYButtonPressed()
	{
		return PadPressed(Y_BUTTON, PressStyle.DOWN);
	}

	public static bool PadL1Pressed()
	{
		return PadPressed(L1, PressStyle.DOWN);
	}

	public static bool PadR1Pressed()
	{
		return PadPressed(R1, PressStyle.DOWN);
	}

	public static bool PadLTriggerPressed()
	{
		return PadLTriggerPressed(PressStyle.DOWN);
	}

	public static bool PadLTriggerPressed(PressStyle pressStyle)
	{
		return PadPressed(L_TRIGGER, pressStyle);
	}

	public static bool PadRTriggerPressed()
	{
		return PadRTriggerPressed(PressStyle.DOWN);
	}

	public static bool PadRTriggerPressed(PressStyle pressStyle)
	{
		return PadPressed(R_TRIGGER, pressStyle);
	}

	public static float GetAxis(string axisName)
	{
		return Input.GetAxis(axisName);
	}

	public static float GetAxisRaw(string axisName)
	{
		return Input.GetAxisRaw(axisName);
	}

	public static float GetRStickXAxis()
	{
		return Input.GetAxisRaw(R_STICK_X);
	}

	public static float GetRStickYAxis()
	{
		return Input.GetAxisRaw(R_STICK_Y);
	}

	private static bool PadPressed(string padKey, PressStyle pressStyle)
	{
		if (padKey[0] != '+' && padKey[0] != '-')
		{
			if (pressStyle == PressStyle.ANY)
				return Input.GetButton(padKey);
			return pressStyle == PressStyle.DOWN ? Input.GetButtonDown(padKey) : Input.GetButtonUp(padKey);
		}

		// The axis value signed so that pushing it the named way is positive.
		float value = Input.GetAxisRaw(padKey.Substring(1)) * (padKey[0] == '-' ? -1f : 1f);
		if (pressStyle == PressStyle.ANY)
			return value > AXIS_THRESHOLD;

		AxisReading reading;
		if (!axisReadings.TryGetValue(padKey, out reading))
			axisReadings[padKey] = reading = new AxisReading();
		if (reading.frame != Time.frameCount)
		{
			reading.frame = Time.frameCount;
			reading.before = reading.now;
			reading.now = value;
		}
		bool wasPressed = reading.before > AXIS_THRESHOLD, pressed = reading.now > AXIS_THRESHOLD;
		return pressStyle == PressStyle.DOWN ? pressed && !wasPressed : !pressed && wasPressed;
	}
}
