/*
 * Runs a rune-wheel puzzle where each wheel holds a position from 0 to totalLetters - 1, and the
 * puzzle is solved when every visible wheel sits on its correctValue. How many wheels are visible
 * depends on the language, counted as the number of text lines stored for it. English lines are
 * read from the wheels' labels in Awake, and other languages come from a bracketed text asset.
 * Move, GiraGira and CheckValues turn the selected wheel and test the solution, then the puzzle
 * switch is saved, doors are checked and ExitPuzzle restores gameplay. OnEnable resets the wheels
 * each time the puzzle opens.
 */
using UnityEngine;
using System.Collections;
using System.IO;

/// <summary> Contiene la instacia de cada rueda de las runas de corellia </summary>
[System.Serializable]
public class RuecaInfo {
	public Transform rueca;
	public GameObject flechas;
	public int correctValue;
	/// <summary>
	/// Steps counted from the wheel's starting rotation; Move keeps it wrapped within
	/// 0..totalLetters-1.
	/// </summary>
	[HideInInspector] public int currPos;
	public int totalLetters = 10;
}

public class PuzleRueca : MonoBehaviour {

	#region propiedades
	public E_PSwitchs puzzleSwitch = E_PSwitchs.PUZZLE_MANSION1;
	public RuecaInfo[] puzzleCreator;
	public GameObject[] allRuecas;

	public AudioClip giraSound;
	public AudioClip otraRuecaSound;
	public AudioClip completedSound;

	public InteractArea showTrigger;
	public E_PSwitchs[] allPuzzles;
	public DestroyBySwitch[] toDeleteDoors;
	
	public int amountRuecasDefault;
	public int amountRuecasChi;
	public int amountRuecasTradChi;
	public int amountRuecasKor;
	public int amountRuecasJap;
	public TextAsset otherLanguages;

	/// <summary>
	/// Visible wheel count for the current language; ResetValues sets it and every
	/// RuecaByLanguage(int) check reads it.
	/// </summary>
	private int currAmountRuecas;
	string[] korean = new string[0];
	string[] tChin = new string[0];
	string[] sChin = new string[0];
	string[] japanese = new string[0];
	string[] english = new string[0];

	#endregion
	#region Ciclo
	InteractArea selfTalk;
	PersistentData pData;
	LevelEnemies lvlEnemies;
	bool moving, blocked;
	int currentRueca;
	// Use this for initialization
	void Awake () {
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		pData = PersistentData.FindPersistenData();
		// Read once here: a puzzle already solved in saved data is locked, and ResetValues shows
		// its wheels on the correct values.
		blocked = pData.Switchs.IsActive(puzzleSwitch);
		selfTalk = transform.parent.GetComponent<InteractArea>();
		
		// Zero means every wheel is visible by default.
		if(amountRuecasDefault == 0)
			amountRuecasDefault = puzzleCreator.Length;
		
		currAmountRuecas = amountRuecasDefault;

		for(int i = 0; i < puzzleCreator.Length; i ++) {
			// Builds one English line per visible wheel by joining its labels in slot order, so
			// line k belongs to the k-th visible wheel.
			if(RuecaByLanguage(i)) {
				string line = string.Empty;
				foreach(UILabel label in GetOrderedLabels(puzzleCreator[i].rueca))
					line += label.text;
				AddLine("ENG", line);
			}
		}
		
		if(otherLanguages != null) {
			MemoryStream mS = new MemoryStream(otherLanguages.bytes);
			StreamReader sR = new StreamReader(mS);
			LoadLanguages(sR);
			sR.Close();
		}
		ResetValues();
	}

	/// <summary>
	/// Unknown codes, including "ENG" and an empty one, fall into the English list.
	/// </summary>
	void AddLine(string lang, string line) {
		switch(lang) {
		case "KOR" :
			System.Array.Resize(ref korean, korean.Length + 1);
			korean[korean.Length - 1] = line;
			break;
		case "JAP" :
			System.Array.Resize(ref japanese, japanese.Length + 1);
			japanese[japanese.Length - 1] = line;
			break;
		case "CHI" :
			System.Array.Resize(ref sChin, sChin.Length + 1);
			sChin[sChin.Length - 1] = line;
			break;
		case "TCH" :
			System.Array.Resize(ref tChin, tChin.Length + 1);
			tChin[tChin.Length - 1] = line;
			break;
		default :
			System.Array.Resize(ref english, english.Length + 1);
			english[english.Length - 1] = line;
			break;
		}
	}

	/// <summary>
	/// Puts into slot a the last child whose name contains the digit a; only digits 0 to 9 are
	/// looked at.
	/// </summary>
	TextByLanguage[] GetOrderedLanguagers(Transform parent) {
		TextByLanguage[] initialList = parent.GetComponentsInChildren<TextByLanguage>();
		TextByLanguage[] orderedList = new TextByLanguage[initialList != null ? initialList.Length : 0];
		if(initialList != null) {
			for(int a = 0; a < 10; a++)  {
				foreach (TextByLanguage tBL in initialList) {
					if(tBL.name.Contains(a.ToString()))
						orderedList[a] = tBL;
				}
			}
		}
		return orderedList;
	}

	/// <summary>
	/// Same slotting as GetOrderedLanguagers, applied to the labels used to build the English
	/// lines.
	/// </summary>
	UILabel[] GetOrderedLabels(Transform parent) {
		UILabel[] initialList = parent.GetComponentsInChildren<UILabel>();
		UILabel[] orderedList = new UILabel[initialList != null ? initialList.Length : 0];
		if(initialList != null) {
			for(int a = 0; a < 10; a++)  {
				foreach (UILabel tBL in initialList) {
					if(tBL.name.Contains(a.ToString()))
						orderedList[a] = tBL;
				}
			}
		}
		return orderedList;
	}

	/// <summary>
	/// Reads lines until one starts with ']'. A line starting with '[' makes the rest of that line
	/// the current language code, and any other line is appended to that language's list.
	/// Afterwards each wheel's ten glyph slots receive character b of that wheel's line, for every
	/// language in which the wheel is visible.
	/// </summary>
	void LoadLanguages(StreamReader sr) {
		string nextLine = string.Empty;
		string currentLang = string.Empty;
		bool endLang = false;
		do {
			nextLine = sr.ReadLine();
			if(nextLine == null)
				break;
			if(nextLine.Length == 0)
				continue;

			switch (nextLine[0]) {
			case '[' :
				currentLang = nextLine.Substring(1);
				break;
			case ']' :
				endLang = true;
				break;
			default :
				AddLine(currentLang, nextLine);
				break;
			}
		} while(endLang == false);
		string[] allLang = new string[] {"JAP", "CHI", "TCH", "KOR"};

		for(int a = 0; a < puzzleCreator.Length; a++) {
			TextByLanguage[] tBL = GetOrderedLanguagers(puzzleCreator[a].rueca);
			if(tBL != null && tBL.Length > 0) {
				for(int b = 0; b < 10; b++) {
					foreach (string lang in allLang) {
						if(tBL.Length > b && RuecaByLanguage(lang, a))
							tBL[b].SetLanguage(lang, GetLangArray(lang)[a - FirstRueca(lang)][b]+"");
					}
					if(tBL.Length > b)
						tBL[b].Reload();
				}
			}
		}
	}

	void OnEnable()
	{
		ResetValues();
		lvlEnemies.DisablePause();
		TextManager.FindTextManager().HideInteractText(true);
	}

	/// <summary>
	/// Hidden wheels are skipped, so their positions never block a solution.
	/// </summary>
	bool CheckValues() {
		for(int a = 0; a < puzzleCreator.Length; a ++) {
			if(RuecaByLanguage(a) && puzzleCreator[a].currPos != puzzleCreator[a].correctValue)
				return false;
		}
		return true;
	}

	bool RuecaByLanguage(int i) {
		return RuecaByLanguage(currAmountRuecas, i);
	}

	/// <summary>
	/// Hides floor(hidden/2) wheels at the start and ceil(hidden/2) at the end, keeping the visible
	/// block centred. With 7 wheels and 4 visible, hidden is 3, so index 0 and indices 5 and 6 are
	/// hidden, leaving 1 to 4.
	/// </summary>
	bool RuecaByLanguage(int amountRuecasByLang, int i) {
		if(amountRuecasByLang < puzzleCreator.Length)  {
			int hiddenRueca = puzzleCreator.Length - amountRuecasByLang;
			if(i < System.Math.Floor(hiddenRueca/2.0))
				return false;
			if(i >= puzzleCreator.Length - System.Math.Ceiling(hiddenRueca/2.0))
				return false;
		}
		return true;
	}

	bool RuecaByLanguage(string lang, int i) {
		return RuecaByLanguage(GetLangArray(lang).Length, i);
	}

	/// <summary>
	/// Falls back to 0 when no wheel is visible.
	/// </summary>
	int FirstRueca() {
		for(int a = 0; a < puzzleCreator.Length; a++) {
			if(RuecaByLanguage(a))
				return a;
		}
		return 0;
	}

	int FirstRueca(string lang) {
		for(int a = 0; a < puzzleCreator.Length; a++) {
			if(RuecaByLanguage(lang, a))
				return a;
		}
		return 0;
	}

	int LastRueca() {
		for(int a = puzzleCreator.Length - 1; a >= 0; a--) {
			if(RuecaByLanguage(a))
				return a;
		}
		return puzzleCreator.Length - 1;
	}

	/// <summary>
	/// Returns the English list for unknown codes or when the language has no lines.
	/// </summary>
	string[] GetLangArray(string lang) {
		switch(lang) {
		case "CHI":
			if(sChin.Length > 0)
				return sChin;
			break;
		case "TCH":
			if(tChin.Length > 0)
				return tChin;
			break;
		case "JAP":
			if(japanese.Length > 0)
				return japanese;
			break;
		case "KOR":
			if(korean.Length > 0)
				return korean;
			break;
		}
		return english;
	}

	/// <summary> Resetea los valores de las ruedas introducidas en el puzle </summary>
	void ResetValues() {
		// The language override applies only when TextsChin.chineseAvailable is set and that
		// language has lines; otherwise the default count stays.
		currAmountRuecas = amountRuecasDefault;
		if(TextsChin.chineseAvailable)
		switch(PersistentData.language) {
		case "CHI":
			if(sChin.Length > 0)
				currAmountRuecas = sChin.Length;
			break;
		case "TCH":
			if(tChin.Length > 0)
				currAmountRuecas = tChin.Length;
			break;
		case "JAP":
			if(japanese.Length > 0)
				currAmountRuecas = japanese.Length;
			break;
		case "KOR":
			if(korean.Length > 0)
				currAmountRuecas = korean.Length;
			break;
		default :
			currAmountRuecas = amountRuecasDefault;
			break;
		}
		currentRueca = FirstRueca();
		foreach(GameObject o in allRuecas)
			o.SetActive(false);
		for(int a = 0; a < puzzleCreator.Length; a ++) {
			// Turns each wheel one instant step at a time until it shows its correct value when
			// locked, else 0. With 10 letters and currPos 3 that is three steps of -36 degrees.
			// Instant moves ignore the moving and blocked guards.
			while(puzzleCreator[a].currPos != (blocked ? puzzleCreator[a].correctValue : 0))
				MoveUp(puzzleCreator[a], true);
			// The wheel's grandparent object is the one shown or hidden.
			puzzleCreator[a].rueca.parent.parent.gameObject.SetActive(RuecaByLanguage(a)); 
		}
		UpdateFlechas();
	}

	/// <summary> Hace aparecer las flechas donde se tienen que poner las manos </summary>
	void UpdateFlechas() {
		// Arrows appear only on the selected wheel and only while the puzzle is unsolved.
		for(int a = 0; a < puzzleCreator.Length; a ++)
			puzzleCreator[a].flechas.SetActive(a == currentRueca && !blocked);
	}
	
	/// <summary>
	/// Wraps from the last visible wheel back to the first; PreviousRueca wraps the other way.
	/// </summary>
	void NextRueca() {
		currentRueca ++;
		if(currentRueca > LastRueca())
			currentRueca = FirstRueca();
		UpdateFlechas();
		if(!blocked)
			PlaySound(otraRuecaSound);
	}

	void PreviousRueca() {
		currentRueca --;
		if(currentRueca < FirstRueca())
			currentRueca = LastRueca();
		UpdateFlechas();
		if(!blocked)
			PlaySound(otraRuecaSound);
	}

	/// <summary>
	/// Plays the turn sound only when a turn will actually start, then turns the selected wheel by
	/// -1.
	/// </summary>
	public void MoveUp() {
		if(!moving && !blocked)
			PlaySound(giraSound);
		MoveUp(puzzleCreator[currentRueca], false);
	}
	public void MoveDown() {
		if(!moving && !blocked)
			PlaySound(giraSound);
		MoveDown(puzzleCreator[currentRueca], false);
	}

	void MoveUp(RuecaInfo rueca, bool instant) {
		Move(rueca, instant, -1);
	}

	void MoveDown(RuecaInfo rueca, bool instant) {
		Move(rueca, instant, 1);
	}

	void Move(RuecaInfo rueca, bool instant, int sign) {
		// && binds before ||, so instant moves always run, while player moves need the wheel idle
		// and the puzzle unsolved. For animated turns, moving stays true until GiraGira ends.
		if(!moving && !blocked || instant) {
			moving = true;
			rueca.currPos += sign;
			// Wraps at both ends: with 10 letters, 0 moving up becomes 9, and 9 moving down
			// becomes 0.
			if(rueca.currPos < 0 )
				rueca.currPos = rueca.totalLetters - 1;
			else if(rueca.currPos >= rueca.totalLetters)
				rueca.currPos = 0;
			if(!instant)
				StartCoroutine(GiraGira(rueca, sign));
			else {
				rueca.rueca.Rotate(new Vector3(0,0,360/(float)rueca.totalLetters) * sign);
				moving = false;
			}
		}
	}

	/// <summary>
	/// Speed grows by deltaTime*50 degrees per frame, capped at 100. On overshoot the last step is
	/// trimmed so the total is exactly one letter's angle, which lets the != test end the loop. At
	/// 60 fps with 10 letters, the 36 degrees take about nine frames.
	/// </summary>
	IEnumerator GiraGira(RuecaInfo rueca, int sign) {
		float speed = 0;
		float desiredRot = (360/(float)rueca.totalLetters) * sign;
		float advancedRot = 0;
		while(advancedRot != desiredRot) {
			yield return 0;
			speed = Mathf.Min(speed + Time.deltaTime * 50, 100);
			advancedRot += speed * sign;
			if(sign == 1 && advancedRot > desiredRot || sign == -1 && advancedRot < desiredRot) {
				speed = speed - (advancedRot - desiredRot) * sign;
				advancedRot = desiredRot;
			}
			rueca.rueca.Rotate(Vector3.forward * speed * sign);
		}
		if(CheckValues()) {
			selfTalk.MarkTriggeredTime();
			PersistentData.FindPersistenData().Switchs.Active(puzzleSwitch);
			blocked = true;
			UpdateFlechas();
			PlaySound(completedSound);
			// Completed puzzles are counted only when showTrigger is set; a count of exactly one
			// plays the cutscene on exit.
			int completedPuzzles = 0;
			if(showTrigger != null)
				foreach(E_PSwitchs buttons in allPuzzles) {
					if(pData.Switchs.IsActive(buttons))
						completedPuzzles ++;
				}
			DeleteDoors();
			ExitPuzzle(completedPuzzles == 1);
		}
		// Cleared last, after any exit, so no turn can start during the solve sequence.
		moving = false;
	}

	void DeleteDoors() {
		foreach (DestroyBySwitch dS in toDeleteDoors)
		{
			if(dS != null)
				dS.CheckSwitchs();
		}
	}

	/// <summary>
	/// Restores HUD, control, pause and enemies, then deactivates the puzzle; the next activation
	/// runs OnEnable and resets the wheels.
	/// </summary>
	void ExitPuzzle(bool showCutscene) {
		lvlEnemies.ShowBars(true,false);
		lvlEnemies.ShowMinimap(true);
		lvlEnemies.RestoreControl();
		lvlEnemies.EnablePause();
		lvlEnemies.ReanimeEnemies();
		
		if(showCutscene) 
			showTrigger.ActivateCutscene();
		
		if(!showCutscene)
			TextManager.FindTextManager().HideInteractText(false);
		else
			TextManager.FindTextManager().HideInteractText(false, showTrigger);
		
		gameObject.SetActive(false);
	}

	/// <summary>
	/// NGUI select event; ignored while a wheel is turning.
	/// </summary>
	void OnSelect(bool isSelected) {
		if(isSelected && !moving)
			ExitPuzzle(false);
	}

	void ActivatePuzzle() {
		gameObject.SetActive(true);
	}

	void PlaySound(AudioClip sound) {
		lvlEnemies.PlaySound(sound);
	}
	#endregion
}
