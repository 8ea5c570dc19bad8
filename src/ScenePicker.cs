/*
 * Shows a "Next Scene" button that survives scene loads and steps through build indexes 1 to 8;
 * pressing it on index 8 loads index 0 and destroys the picker.
 */
using UnityEngine;

public class ScenePicker : MonoBehaviour {

	private int currentScene;

	// Use this for initialization
	void Awake () {
		DontDestroyOnLoad (this.gameObject);
	}

	void OnGUI() {
		if(GUI.Button(new Rect(Screen.width/2-50, 50, 100, 20), "Next Scene")) {
			
			if(currentScene == 8) {
				// Go back to the first scene
				currentScene = 0;
				Application.LoadLevel(currentScene);
				Destroy(this.gameObject); // must remove the gameobject so this chunk of code isnt excuted endlessly
			} else {
				currentScene++;
			}
			
			// Loads the Level of the Scene supplied
			Application.LoadLevel(currentScene);
		}
	}
}
