/*
 * Draws a full-screen overlay through OnGUI using unscaled real time. It fades in over half a
 * second, stays opaque until the level reports its screen is loaded, fades out over a quarter
 * second, then disables itself.
 */
using UnityEngine;


public class LoadScreen : MonoBehaviour {
	private Texture2D black; 
	private Texture2D loadImg;
	private float startTime;
	public bool halfReached = false;
	private LevelEnemies lvlEnemies;
	private float lastTime;
	private Color baseColor = Color.black;

	void Start () {
		if (black == null)
		{
			black = Resources.Load("Textures/black") as Texture2D;
		}
		loadImg = Resources.Load("Textures/loading") as Texture2D;
		startTime = Time.realtimeSinceStartup;
		lastTime = startTime;
		lvlEnemies = LevelEnemies.GetLevelEnemies();
	}

	public void SetColor(Color newColor)
	{
		// Black keeps the black texture; any other colour swaps in a white texture so the tint
		// shows, and the current alpha is kept.
		if (newColor != Color.black)
		{
			newColor.a = baseColor.a;
			baseColor = newColor;
			black = Resources.Load("Textures/white") as Texture2D;
			
		}
	}

	void OnGUI()
	{
		float fader = 1;
		float time = Time.realtimeSinceStartup;
		float offset = time - lastTime;
		lastTime = time;
		if (halfReached == false)
		{
			fader = (time - startTime)/0.5f;
			if (fader < 1)
			{
				baseColor.a = fader;
				GUI.color = baseColor;
				GUI.DrawTexture(new Rect(0,0,Screen.width*2,Screen.height*2),black);
			}
			else{
				halfReached = true;
				startTime = time + offset;
			}
		}
		else{
			if (lvlEnemies != null){
				if (lvlEnemies.loadedScreen)
				{
					// For example, 0.125 seconds after loading finishes, fader is 0.5 and the
					// overlay is at half opacity.
					fader = 1-(time - startTime)/0.25f;
				}
				else{
					// While loading continues, startTime keeps moving forward, so the fade-out
					// only starts counting once loading is done.
					startTime = time+offset;
				}
			}
			
			if (fader > 0){
				baseColor.a = fader;
				GUI.color = baseColor;
				GUI.DrawTexture(new Rect(0,0,Screen.width*2,Screen.height*2),black);

			}else if (lvlEnemies == null || lvlEnemies.loadedScreen)
			{
				enabled = false;
			}
		}		
	}
}
