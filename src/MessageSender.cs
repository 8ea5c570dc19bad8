/*
 * Each frame the chosen key is pressed, sends msg to target by SendMessage, and it draws a
 * pointWidth-pixel dot at the centre of the screen.
 */
using UnityEngine;

public class MessageSender : MonoBehaviour {

	public GameObject target;
	public string msg = string.Empty;
	public KeyCode key = KeyCode.Q;
	
	private Texture2D point;
	private float pointWidth = 5;
	
	void Start(){
		point = Resources.Load("Textures/point") as Texture2D;
	}
	
	void Update(){
		if(Input.GetKeyDown(key)){
			target.SendMessage(msg);
		}
	}
	
	void OnGUI(){
		GUI.DrawTexture(new Rect(Screen.width/2 - pointWidth/2, Screen.height/2 - pointWidth/2, pointWidth, pointWidth), point);
	}
}
