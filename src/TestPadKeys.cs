/*
 * Rebinds one gamepad control. A click starts a coroutine that blocks other UI control and back
 * navigation, while OnGUI watches joystick buttons and axes until one is detected or Escape or
 * Start cancels. The detected input is turned into a name with UIIntergate.GetPadName, removed
 * from any other pad key label showing it, written to this key's KeyCode child label and stored.
 * The static started flag allows only one rebind at a time across all instances.
 */
using UnityEngine;
using System.Collections;

public class TestPadKeys : MonoBehaviour {

	public static bool started = false;
	
	public string keyName = string.Empty;
	/// <summary>
	/// Inclusive upper bounds: the loops poll buttons 0 to 19 and axes 3 to 8.
	/// </summary>
	private int totalButtons = 19;
	private int totalAxis = 8;
	private KeyCode readed;
	private bool hasNegativeAxis = false;
	private bool hasPositiveAxis = false;
	private bool escapePressed = false;
	private bool reading = false;
	
	private string finalInput = string.Empty;
	/// <summary>
	/// The first axis seen partly deflected; from then on only that axis is watched.
	/// </summary>
	private int checkingAxis = -1;
	
	private MenuBack menuBack;
	private PersistentData pData;
	
	private void Awake()
	{
		pData = PersistentData.FindPersistenData();
		// The parent object must carry a MenuBack.
		menuBack = transform.parent.GetComponent<MenuBack>();
	}
	
	private void OnEnable()
	{
		hasNegativeAxis = false;
		hasPositiveAxis = false;
		escapePressed = false;
		finalInput = string.Empty;
		checkingAxis = -1;
	}
	
	void OnGUI()
	{
		if(reading){
			Event e= Event.current;
			// Reads as (isKey && Escape) || Start pressed.
			if(e.isKey && e.keyCode == KeyCode.Escape || InputManager.PadStartAnyPressed())
			{
				escapePressed = true;
			}

			if(!escapePressed)
			{
				for (int i = 0; i <= totalButtons; i++)
				{
					// Button names are the plain numbers, so the Input Manager must define buttons
					// named "0" to "19".
					if (Input.GetButtonDown(string.Empty + i))
					{
						AssignButton(string.Empty + i);
					}
				}
				
				for (int j = 3; j <= totalAxis; j++)
				{
					if(checkingAxis == -1 || checkingAxis == j)
					{
						float axis = Input.GetAxisRaw("Axis" + j);
						// A partial deflection records its sign; the binding is committed only
						// when the axis goes below -0.8 or above 0.8. For example, Axis4 reading 0.5 and then
						// -0.9 gives "=Axis4", while -0.5 and then -0.9 gives "-Axis4".
						if(axis >= -0.8 && axis <= -0.2f) hasNegativeAxis = true;
						if(axis >= 0.2f && axis <= 0.8f) hasPositiveAxis = true;
						if(hasNegativeAxis || hasPositiveAxis)
						{
							checkingAxis = j;
							if (axis < -0.8f)
							{
								hasNegativeAxis = true;
								AssignAxis("Axis" + j, hasNegativeAxis, hasPositiveAxis);
							}
							else if (axis > 0.8f)
							{
								hasPositiveAxis = true;
								AssignAxis("Axis" + j, hasNegativeAxis, hasPositiveAxis);
							}
						}
					}
				}
			}
		}
	}
	
	private void AssignButton(string inputDetected)
	{
		finalInput = inputDetected;
	}
	
	/// <summary>
	/// Prefixes the axis name with "=" when both directions were seen, "-" for negative only and
	/// "+" otherwise.
	/// </summary>
	private void AssignAxis(string inputDetected, bool negativeAxis, bool positiveAxis)
	{
		if(negativeAxis && positiveAxis)
		{
			finalInput = "=" + inputDetected;
		}
		else if(negativeAxis)
		{
			finalInput = "-" + inputDetected;
		}
		else
		{
			finalInput = "+" + inputDetected;
		}
	}
	
	void OnClick()
	{
		// Ignored while any instance is already rebinding; the component is enabled so OnGUI runs.
		if(!started)
		{
			reading = false;
			if(!enabled)
				enabled = true;
			started = true;
			readed = 0;
	        StartCoroutine( DetectKeyAndRestore());
		}
	}

	IEnumerator DetectKeyAndRestore()
	{
		UIIntergate intergate = UIIntergate.GetIntergate();
		menuBack.DisableEsc();
		intergate.ShowNewKeyText();
		UICamera.blockControl = true;
		yield return 0; // Prevent backspace from triggering instantly
		reading = true;
		
		// Waits frame by frame until a button or axis is detected or the rebind is cancelled.
		do
		{
			yield return 0;
		}while(string.IsNullOrEmpty(finalInput) && !escapePressed);
		
		reading = false;
		if(!escapePressed)
		{
			string finalInputName = UIIntergate.GetPadName(finalInput);
			// Clears only the first other label that shows the same name, so each pad input stays
			// bound once.
			foreach(GameObject padKey in intergate.padKeys)
			{
				if(padKey != gameObject && intergate.GetUILabel(padKey, false).text == finalInputName)
				{
					intergate.GetUILabel(padKey, false).text = string.Empty;
					break;
				}
			}
			transform.Find("KeyCode").GetComponent<UILabel>().text = finalInputName;
			intergate.StoreKeys();
		}
		intergate.HideText();
		menuBack.EnableEsc();
		UICamera.blockControl = false;
		
		// Waits until confirm keys and mouse buttons are released so the same press doesn't start
		// a new rebind, then waits one more frame before freeing started and disabling OnGUI.
		while(enabled && (Input.GetKey(KeyCode.Return) || Input.GetMouseButton(0) || Input.GetMouseButton(1) || InputManager.OkPadPressed()))
		{
			yield return 0;
		}
		yield return 0;
		
		started = false;
		enabled = false;
	}

}
