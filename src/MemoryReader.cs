/*
 * Opens a panel with a collected memory's title and text, freezing time, control and pausing,
 * dimming ambient sound and playing narration. Update scrolls long text and closes the panel on
 * cancel or Escape, and closing restores all of these.
 */
using UnityEngine;


public class MemoryReader : MonoBehaviour {

	public UILabel titleMemory;
	public UILabel contentMemory;
	
	public UIScrollBar scroll;
	
	public float scrollSpeed = 0.2f;	
	private LevelEnemies lvlEnemies;
	private PersistentData pData;
	private MusicHandler music;
	private bool init = false;

	void Awake(){
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		pData = PersistentData.FindPersistenData();
		music = MusicHandler.GetMusicHandler();
		init = true;
	}
	
	public void ShowText(string title, string content, string narrationAudio)
	{
		// ShowText can be called while the panel is still inactive and before Awake has run, so
		// the shared references are fetched here first.
		if (init == false)
			Awake();
		
		titleMemory.text = title;
		contentMemory.text = content;
		lvlEnemies.DisablePause();
		lvlEnemies.StopControl();
		lvlEnemies.SetTimeScale(0);
		
		gameObject.SetActive(true);
		music.ReduceAmbientSounds(true, 0.25f, 0f);
		lvlEnemies.PlayNarration(narrationAudio);
	}
	
	public void HideText()
	{
		lvlEnemies.EnablePause();
		lvlEnemies.RestoreControl();
		lvlEnemies.SetTimeScale(1f);
		lvlEnemies.FadeOutNarration();
		
		music.ReduceAmbientSounds(false, 0.25f, 0f);
		
		
		gameObject.SetActive(false);
	}
	
	void Update(){
		if (InputManager.CancelPadPressed() || Input.GetKeyDown(KeyCode.Escape)){ 			
			HideText();
		}

		//change scroll
		if (scroll.barSize < 1)
		{

			//allow using scroll
			if (pData.console == 0)
			{
				scroll.value = scroll.value - Input.GetAxis("Mouse ScrollWheel");
			}

			//joystick key check
			if (pData.GetKey("up") || pData.GetPadKey("use2",PressStyle.ANY))
			{
				// unscaledDeltaTime is the real frame time, which the zero time scale does not
				// change, so scrolling still moves; scaling by barSize slows long texts, for
				// example 0.02 × 0.2 × 0.5 gives 0.002 in a 0.02 s frame.
				scroll.value = scroll.value - Time.unscaledDeltaTime*scrollSpeed*scroll.barSize;
			}
			
			if (pData.GetKey("down") || pData.GetPadKey("map",PressStyle.ANY))
			{
				scroll.value = scroll.value + Time.unscaledDeltaTime*scrollSpeed*scroll.barSize;
			}
		}
	}
}
