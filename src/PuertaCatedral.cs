/*
 * A door opened by a symbol puzzle, in one of two modes. With posibleOptions above zero, each
 * symbol toggles on or off, and the door opens when the symbols that are on match the solution set
 * exactly. Otherwise the door keeps the last N symbols entered and opens when they equal
 * correctSymbols in order. The door's state either drives a platform activator or swaps open and
 * closed objects and minimap markers. A persistent switch can keep the door open and locked.
 */
using UnityEngine;

public class PuertaCatedral : MonoBehaviour {
	
	public GameObject openDoor, closedDoor, turnOffWhenOpen, turnOn4EverWhenOpen;
	public Animator puerta;
	public Animation puertaLegacy;
	public string legacyOpen = "cat-puerta-pasillo-sube", legacyClosed = "cat-puerta-pasillo-baja";
	public InteractArea camera;
	public AudioClip closeDoorSound;
	public float soundVolume = 0.3f;
	public bool lockOnOpen;
	public bool allowOnceOnLock;
	bool locked, init, wasOpen, allowOnce;
	public E_PSwitchs doorSwitch = E_PSwitchs.PS_NULL;
	public int switchValue = 1;
	public int[] correctSymbols = new int[3];
	/// <summary>
	/// Holds either the recent symbols in order or, in set mode, one flag per symbol (1 on, -1
	/// off). Start resizes it to posibleOptions or to the solution length and clears it.
	/// </summary>
	int[] lastSymbols = new int[]{-1,-1,-1};
	public int posibleOptions = 0;
	public MagicPlatformActivator platformActivator;
	public GameObject minimapOpen, minimapClose;
	public bool dontDisableMinimapOpenIfSwitch;

	// Use this for initialization
	void Start () {
		System.Array.Resize(ref lastSymbols, posibleOptions > 0 ? posibleOptions : correctSymbols.Length);
		for(int i = 0; i < lastSymbols.Length; i++)
		{
			lastSymbols[i] = -1;
		}
		// A switch greater than switchValue means the door was already opened: show it open,
		// remove the animated door and lock it.
		if(doorSwitch != E_PSwitchs.PS_NULL && PersistentData.FindPersistenData().Switchs.GreaterThan(doorSwitch, switchValue))
		{
			 OpenDoor(true);
			 if(puerta != null)
			 {
				Destroy(puerta.gameObject);
			 }
			 else if(puertaLegacy != null)
			 {
				Destroy(puertaLegacy.gameObject);
			 }
			 locked = true;
		}
		else
		{
			OpenDoor(false);
		}
		// init stays false during the restore above, so loading plays no cutscene or sound.
		init = true;
	}
	
	public void NewSymbol(int newSymbol)
	{
		if(posibleOptions > 0)
		{
			if(lastSymbols[newSymbol] == 1)
				return;
			lastSymbols[newSymbol] = 1;
		}
		else
		{
			for(int i = 0; i < lastSymbols.Length; i++)
			{
				// Shifts the window left and appends the new symbol. For example, {4,1,7} followed
				// by symbol 2 gives {1,7,2}.
				lastSymbols[i] = i < lastSymbols.Length-1 ? lastSymbols[i+1] : newSymbol;
			}
		}
		
		OpenDoor(CheckSymbols());
	}
	
	public void RemoveSymbol(int newSymbol)
	{
		if(posibleOptions > 0 && lastSymbols[newSymbol] != -1)
		{
			lastSymbols[newSymbol] = -1;
			OpenDoor(CheckSymbols());
		}
	}
	
	bool CheckSymbols()
	{
		if(posibleOptions > 0)
		{
			int correctSimbNum = 0;
			for(int i = 0; i < lastSymbols.Length; i++)
			{
				if(lastSymbols[i] > 0)
				{
					bool itsCorrect = false;
					for(int j = 0; j < correctSymbols.Length; j++)
					{
						// The slot index is the symbol. Any symbol that is on but not in the
						// solution fails at once, and the count must reach the solution length.
						// For example, with solution {2,5,9}, {2,5,9} opens and {2,5} stays shut.
						if(correctSymbols[j] == i)
						{
							itsCorrect = true;
							correctSimbNum++;
							break;
						}
					}
					if(!itsCorrect)
					{
						return false;
					}
				}
			}
			
			return correctSimbNum == correctSymbols.Length;
		}
		else
		{
			// The initial -1 slots keep the door shut until enough symbols are entered.
			for(int i = 0; i < lastSymbols.Length; i++)
			{
				if(lastSymbols[i] != correctSymbols[i])
					return false;
			}
		
			return true;
		}
	}
	
	void OpenDoor(bool isOpen)
	{
		// Once locked, this changes nothing.
		if(!locked)
		{
			if(platformActivator != null)
			{
				if(isOpen)
				{
					platformActivator.ForceActive();
				}
				else
				{
					platformActivator.ForceStopPlats();
				}
			}
			else
			{
				if(openDoor != null)
				{
					openDoor.SetActive(isOpen);
					closedDoor.SetActive(!isOpen);
					// Until the switch marks the door permanently open, the minimap markers follow
					// the door. After that, the closed marker is hidden, and the open marker is
					// hidden too unless dontDisableMinimapOpenIfSwitch is set.
					if(doorSwitch == E_PSwitchs.PS_NULL || !PersistentData.FindPersistenData().Switchs.GreaterThan(doorSwitch, switchValue))
					{
						if(minimapOpen != null)
						{
							minimapOpen.SetActive(isOpen);
						}
						if(minimapClose != null)
						{
							minimapClose.SetActive(!isOpen);
						}
					}
					else
					{
						if(!dontDisableMinimapOpenIfSwitch && minimapOpen != null)
						{
							minimapOpen.SetActive(false);
						}
						if(minimapClose != null)
						{
							minimapClose.SetActive(false);
						}
					}
					if(turnOffWhenOpen != null)
					{
						turnOffWhenOpen.SetActive(!isOpen);
					}
					if(turnOn4EverWhenOpen != null && isOpen)
					{
						turnOn4EverWhenOpen.SetActive(true);
					}
					// Only closing is animated here; opening is animated through OpenDoorAnim.
					if(!isOpen)
					{
						SetDoorAnim(isOpen);
					}
				}
				// After Start, opening plays the camera cutscene, and closing plays the sound only
				// if the door was open before.
				if(init)
				{
					if(isOpen)
					{
						camera.ActivateCutscene();
					}
					else if(wasOpen)
					{
						GetComponent<AudioSource>().PlayOneShot(closeDoorSound, Mathf.Min(GameConfig.Instance.SfxVolume * GameConfig.Instance.SfxMusicVolumes * soundVolume, 1));
					}
				}
			}
			wasOpen = isOpen;
			// Opening a lockOnOpen door locks it and passes switchValue to IncreaseUpTo on the
			// door switch; allowOnceOnLock lets one more animation call through.
			if(isOpen && lockOnOpen)
			{
				locked = true;
				if(allowOnceOnLock)
				{
					allowOnce = true;
				}
				PersistentData.FindPersistenData().Switchs.IncreaseUpTo(doorSwitch, switchValue);
			}
		}
	}
	
	void SetDoorAnim(bool isOpen)
	{
		// A locked door animates only while allowOnce is pending, and this call consumes it.
		if(!locked || allowOnce)
		{
			allowOnce = false;
			if(puerta != null)
			{
				puerta.SetBool("activated", isOpen);
			}
			else if(puertaLegacy != null)
			{
				puertaLegacy.clip = puertaLegacy.GetClip(isOpen ? legacyOpen : legacyClosed);
				puertaLegacy.Play();
			}
		}
	}
	
	public void OpenDoorAnim()
	{
		SetDoorAnim(true);
	}
	
	/// <summary>
	/// Message entry points for symbols 0 to 14; in set mode, posibleOptions must cover any index
	/// used.
	/// </summary>
	void Symbol0()
	{
		NewSymbol(0);
	}
	
	void Symbol1()
	{
		NewSymbol(1);
	}
	
	void Symbol2()
	{
		NewSymbol(2);
	}
	
	void Symbol3()
	{
		NewSymbol(3);
	}
	
	void Symbol4()
	{
		NewSymbol(4);
	}
	
	void Symbol5()
	{
		NewSymbol(5);
	}
	
	void Symbol6()
	{
		NewSymbol(6);
	}
	
	void Symbol7()
	{
		NewSymbol(7);
	}
	
	void Symbol8()
	{
		NewSymbol(8);
	}
	
	void Symbol9()
	{
		NewSymbol(9);
	}
	
	void Symbol10()
	{
		NewSymbol(10);
	}
	
	void Symbol11()
	{
		NewSymbol(11);
	}
	
	void Symbol12()
	{
		NewSymbol(12);
	}
	
	void Symbol13()
	{
		NewSymbol(13);
	}
	
	void Symbol14()
	{
		NewSymbol(14);
	}
	
	void RemoveSymbol0()
	{
		RemoveSymbol(0);
	}
	
	void RemoveSymbol1()
	{
		RemoveSymbol(1);
	}
	
	void RemoveSymbol2()
	{
		RemoveSymbol(2);
	}
	
	void RemoveSymbol3()
	{
		RemoveSymbol(3);
	}
	
	void RemoveSymbol4()
	{
		RemoveSymbol(4);
	}
	
	void RemoveSymbol5()
	{
		RemoveSymbol(5);
	}
	
	void RemoveSymbol6()
	{
		RemoveSymbol(6);
	}
	
	void RemoveSymbol7()
	{
		RemoveSymbol(7);
	}
	
	void RemoveSymbol8()
	{
		RemoveSymbol(8);
	}
	
	void RemoveSymbol9()
	{
		RemoveSymbol(9);
	}
	
	void RemoveSymbol10()
	{
		RemoveSymbol(10);
	}
	
	void RemoveSymbol11()
	{
		RemoveSymbol(11);
	}
	
	void RemoveSymbol12()
	{
		RemoveSymbol(12);
	}
	
	void RemoveSymbol13()
	{
		RemoveSymbol(13);
	}
	
	void RemoveSymbol14()
	{
		RemoveSymbol(14);
	}
}
