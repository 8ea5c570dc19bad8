/*
 * Coordinates a two-boss stage. The lady's entrance starts her music and lights and closes the
 * arena, her defeat changes Romeo's behaviour, and Romeo's defeat restores the main theme, reopens
 * the zone and plays the victory cutscene. While the fight runs, Update eases the camera distance
 * between 6 and 20.
 */
using UnityEngine;

public class RomeoStageManager : MonoBehaviour {
	public RomeoIA romeo;
	public RedLadyIA lady;
	public InteractArea victoryCut;
	public GameObject closedZone;
	public AudioClip ladyMusic;
	
	private LevelEnemies lvlEnemies;
	private MusicHandler music;
	private bool ladyDefeated, romeoDefeated, fight;
	private MouseCamera cam;
	private bool updateCamDist = true;
	
	
	private void Awake()
	{
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		music = MusicHandler.GetMusicHandler();
		cam = Camera.main.GetComponent<MouseCamera>();
	}
	
	private void RedLadyAparece()
	{
		lady.gameObject.SetActive(true);
		
		music.SetMusic(ladyMusic, 0.3f);
		// Cleared after use, so any later call plays no music through this field.
		ladyMusic = null;
		
		lvlEnemies.TurnLight(true);
		
		closedZone.SetActive(true);
		fight = true;
	}
	
	private void RedLadyDerrotada()
	{
		ladyDefeated = true;
		romeo.SetSecondaryIA(0);
	}
	
	private void RomeoDerrotado()
	{
		romeoDefeated = true;
		lvlEnemies.TurnLight(false);
		music.SetMainTheme();
		victoryCut.ActivateCutscene();
		closedZone.SetActive(false);
		if(lady != null)
			lady.SetActive(false);
		romeo = null;
		lady = null;
	}
	
	private void ActivateRomeo()
	{
		romeo.gameObject.SetActive(true);
		music.SetBattleTheme();
	}
	
	private void RepositionRedLady()
	{
		music.SetMusic(null, 0f);
		lady.MoveToGround(3);
		lady.upCamera.InstantExit();
		if (lady != null) {
			lady.enemyAttributes.canBeLocked = false;
			lvlEnemies.Untarget(lady.transform);
			if(!lady.IsDead())
				lady.SetActive(false);
		}
	}
	
	private void Update()
	{
		if(fight && updateCamDist) {	
			// Lerp by deltaTime moves a small fraction toward 20 while the lady is targeted,
			// airborne and alive, otherwise toward 6.
			float movement = Mathf.Lerp(cam.GetBaseDistance(), ((lady != null && lvlEnemies.GetTarget() == lady.transform && lady.OnAir() && !lady.IsDead()) ? 20 : 6), Time.deltaTime);
			cam.SetCameraDistance(movement);
			// Once the lady is gone or defeated and the result is within 0.95 of 6, the distance is set
			// to 6 and updates stop for good.
			if(lady == null || ladyDefeated)
				if(Mathf.Abs(movement - 6) < 0.95f) {
					cam.SetCameraDistance(6);
					updateCamDist = false;
				}
		}
	}
}
