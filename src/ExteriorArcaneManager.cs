/*
 * Runs one level's boss sequence. Each step turns on cutscenes, enemy waves, bosses and closed
 * zones, switches the light and music, and saves at the checkpoint. Three persistent switches
 * record progress: the first is set when the wave starts, the second when Red Lady falls, and the
 * third when the Nameless fight ends. Awake reads these switches so a return visit skips the steps
 * already done. Every step that ends a fight first checks that the player is alive, and
 * namelessDied stops a timed fight from ending twice.
 */
using UnityEngine;
using System.Collections;

public class ExteriorArcaneManager : MonoBehaviour 
{
	public AnimatorSetBool redLadyGoAway;
	public GameObject ergoAppearsCutscene;
	public GameObject oleadaMarionetas;
	public GameObject redLady;
	public GameObject redLadyClosedZone;
	public GameObject preRedLadyFightCutscene;

	public GameObject bearer;
	public GameObject ergo;
	public GameObject nameless;
	public GameObject namelessClosedZone;
	public GameObject redLadyDiesCutscene;
	public GameObject lastCutscene;
	public InteractArea endingCutscene;
	
	public GameObject espumaCascada;

	public ChangeScene nextLevel;
	public CheckPoint checkPoint;
	
	public TutorialText tutorialFirstBattle;

	public E_PSwitchs firstCutSwitch = E_PSwitchs.CUTSCENE_ERGOAPPEARS;
	private string redLadyTitle = "Red Lady";
	private string redLadySubtitle = "titleredlady";

	public E_PSwitchs secondCutSwitch = E_PSwitchs.CUTSCENE_REDLADYFIGHT;
	private string namelessTitle = "Nameless";
	private string namelessSubtitle = "titlecatedralboss";
	public float surviveTime = 60f;
	public float gamePlusSurviveTime = 120f;

	public E_PSwitchs thirdCutSwitch = E_PSwitchs.CUTSCENE_REDLADYDIES;

	public float waitTimeAfterWave = 1.5f;
	
	private MusicHandler music;
	private PersistentData pData;
	private LevelEnemies lvlEnemies;
	private bool namelessDied = false;
	private MouseCamera cam;

	/// <summary>
	/// Both closed zones start hidden whatever the saved progress. When a BloodyPalace exists, none
	/// of the progress checks run.
	/// </summary>
	void Awake()
	{
		pData = PersistentData.FindPersistenData();
		lvlEnemies = LevelEnemies.GetLevelEnemies();
		cam = Camera.main.GetComponent<MouseCamera>();
		music = MusicHandler.GetMusicHandler();
		redLadyClosedZone.SetActive(false);
		namelessClosedZone.SetActive(false);
		
		BloodyPalace bPalace = FindObjectOfType<BloodyPalace>();
		if(bPalace == null)
		{
			// A non-DLC run past the first switch skips the opening: the wave cutscene, the
			// redLadyGoAway object and espumaCascada are removed, and the next unfinished cutscene
			// is enabled. With all three switches set, nothing is enabled.
			if(!pData.IsDlc && pData.Switchs.IsActive(firstCutSwitch)) //Vuelta a la catedral
			{
				Destroy(ergoAppearsCutscene);
				Destroy(redLadyGoAway.gameObject);
				espumaCascada.SetActive(false);
				
				if(pData.Switchs.IsActive(secondCutSwitch))
				{
					if(pData.Switchs.IsActive(thirdCutSwitch))
					{
						//directamente se escapan
					}
					else
					{
						redLadyDiesCutscene.SetActive(true);
					}
				}
				else
				{
					preRedLadyFightCutscene.SetActive(true);
				}
			}
			else if(pData.IsDlc)
			{
				// In DLC mode the switches are ignored and the game is saved at once with full
				// health.
				pData.SaveWithFullHealth();
				pData.SaveGame();
				
			}
		}
	}

	/// <summary>
	/// Starts the oleadaMarionetas wave. It saves at the checkpoint, then sets the first switch,
	/// resets the player at the checkpoint with Ergo forced, and plays the redLadyGoAway bool. It
	/// does nothing if the player is dead.
	/// </summary>
	void OleadaMarionetas()
	{
		if(!lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead)
		{
			espumaCascada.SetActive(false);
			checkPoint.SaveGame();
			oleadaMarionetas.SetActive(true);
			cam.BackCamOnce();
			
			lvlEnemies.RestorePlayerMesh();
			
			pData.Switchs.Active(firstCutSwitch);
			lvlEnemies.AllowTransformation();
			
			lvlEnemies.ForceErgo();
			lvlEnemies.RestartAtCheckPoint();
			redLadyGoAway.gameObject.SetActive(true);
			redLadyGoAway.SetBool();
			
			// The transformation tutorial runs only outside New Game Plus.
			if(!pData.IsNewGamePlus)
				StartCoroutine(TutorialTransformation());
		}
	}
	/// <summary>
	/// Checks every frame, for a full 10 seconds, whether the player object has become the bearer;
	/// one match is enough. The result is acted on only after the 10 seconds: the tutorial text
	/// shows on a match, otherwise TransformationAlert is raised.
	/// </summary>
	IEnumerator TutorialTransformation()
	{
		float startAt = Time.time;
		bool transformed = false;
		
		while(Time.time < startAt + 10f)
		{
			if(!transformed && lvlEnemies.PlayerGObj == lvlEnemies.GetBearer())
				transformed = true;
			
			yield return 0;
		}
		if(transformed)
			tutorialFirstBattle.gameObject.SetActive(true);
		else
			lvlEnemies.TransformationAlert();
		
	}
	void HideGoAway()
	{
		redLadyGoAway.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// After the wave, saves and then enables the pre-fight cutscene waitTimeAfterWave seconds
	/// later (1.5 by default).
	/// </summary>
	void OleadaMarionetasSuperada()
	{
		if(!lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead)
		{
			checkPoint.SaveGame();
			StartCoroutine(ActivateIn(preRedLadyFightCutscene, waitTimeAfterWave));
		}
	}
	
	/// <summary>
	/// Ends the Red Lady fight. It sets the second switch, opens her zone, restores the main theme
	/// and turns the light off, saves, then enables the death cutscene after the same delay as the
	/// wave.
	/// </summary>
	void RedLadyDerrotada()
	{
		if(!lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead)
		{
			music.SetMainTheme();
			pData.Switchs.Active(secondCutSwitch);
			redLadyClosedZone.SetActive(false);
			lvlEnemies.TurnLight(false);
			
			checkPoint.SaveGame();
			StartCoroutine(ActivateIn(redLadyDiesCutscene, waitTimeAfterWave));
		}
	}
	
	/// <summary>
	/// Sets namelessDied first, so the survival timer finds the fight over when it fires and does
	/// nothing.
	/// </summary>
	void NamelessDerrotado()
	{
		if(!lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead)
		{
			namelessDied = true;
			lvlEnemies.TurnLight(false);
			music.SetMainTheme();
			namelessClosedZone.SetActive(false);
			
			pData.Switchs.Active(thirdCutSwitch);
			endingCutscene.ActivateCutscene();
		}
	}
	/// <summary>
	/// Outside New Game Plus, rebuilds progression. The sphere table, skills and experience are
	/// reset, experience is set to what level 3 requires, and each sphere pool gets 6 points.
	/// </summary>
	void PlayerLevel3()
	{
		if(!pData.IsNewGamePlus)
		{
			pData.ResetSphereTable();
			pData.UnassignAllSkills();
			pData.ResetExp();
			pData.Exp(pData.TotalLevelExpReq(3), true);
			pData.spherePoints = 6;
			pData.spherePointsErgo = 6;
		}
	}
	
	/// <summary>
	/// Runs when the survival timer ends with the boss still up. It closes the fight like a kill,
	/// but also hides the boss, clears the target and boss bar, plays lastCutscene and applies
	/// PlayerLevel3.
	/// </summary>
	void NamelessTimeOver()
	{
		if(!lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead && !namelessDied)
		{
			music.SetMainTheme();
			lvlEnemies.TurnLight(false);
			namelessClosedZone.SetActive(false);
			
			pData.Switchs.Active(thirdCutSwitch);
			lvlEnemies.SetTarget(null);
			
			nameless.SetActive(false);
			BarManager.FindBarManager().RemoveBossNow();
			
			lastCutscene.SetActive(true);
			
			PlayerLevel3();
		}
	}
	/// <summary>
	/// Respawns at the checkpoint first; FightRedLady alone starts the fight where the player
	/// stands.
	/// </summary>
	void ActivateRedLady()
	{
		lvlEnemies.RestartAtCheckPoint();
		FightRedLady();
	}
	void FightRedLady()
	{
		lvlEnemies.TurnLight(true);
		music.SetBattleTheme();
		redLady.SetActive(true);
		lvlEnemies.ShowLevelTitle(redLadyTitle, redLadySubtitle);
		redLadyClosedZone.SetActive(true);
		cam.BackCamOnce();
	}

	/// <summary>
	/// Starts the Nameless fight and its timer; with the defaults the player must survive 60
	/// seconds, or 120 in New Game Plus.
	/// </summary>
	void ActivateNameless()
	{
		lvlEnemies.RestartAtCheckPoint();
		lvlEnemies.TurnLight(true);
		music.SetBattleTheme();
		nameless.SetActive(true);
		lvlEnemies.ShowLevelTitle(namelessTitle, namelessSubtitle);
		namelessClosedZone.SetActive(true);
		cam.BackCamOnce();
		StartCoroutine(SurviveTheNameless());
	}
	IEnumerator SurviveTheNameless()
	{
		yield return new WaitForSeconds(pData.IsNewGamePlus ? gamePlusSurviveTime : surviveTime);
		NamelessTimeOver();
	}

	/// <summary>
	/// Ergo and the bearer appear together inside the Nameless closed zone. The timer always uses
	/// surviveTime, never the New Game Plus value.
	/// </summary>
	void ActivateBearerAndErgo()
	{
		PrepareBearerAndErgo();
		StartCoroutine(SurviveTheBearer());
	}
	void PrepareBearerAndErgo()
	{
		lvlEnemies.TurnLight(true);
		music.SetBattleTheme();
		ergo.SetActive(true);
		bearer.SetActive(true);
		namelessClosedZone.SetActive(true);
		cam.BackCamOnce();
	}
	IEnumerator SurviveTheBearer()
	{
		yield return new WaitForSeconds(surviveTime);
		BearerTimeOver();
	}
	/// <summary>
	/// Survival reward is 500 experience times the gear multiplier; a multiplier of 1.5 gives 750.
	/// LevelUp is called when Exp returns true.
	/// </summary>
	void BearerTimeOver()
	{
		if(AfterBearer())
		{
			float exp = 500f * pData.getGearsMult(MultType.Exp, pData.usingBearer);
			lvlEnemies.ShowExp(exp);
			if(pData.Exp(exp))
			{
				lvlEnemies.LevelUp();
			}
		}
	}
	/// <summary>
	/// A kill runs the shared cleanup and then sets namelessDied, so the later timer finds the
	/// fight over and grants no survival experience.
	/// </summary>
	void BearerDerrotada()
	{
		if(AfterBearer())
		{
			namelessDied = true;
		}
	}
	/// <summary>
	/// Shared cleanup for the bearer fight. It returns false and does nothing if the player is dead
	/// or the fight already ended, so only one of the kill and timer paths ever runs.
	/// </summary>
	bool AfterBearer()
	{
		if(!lvlEnemies.PlayerGObj.GetComponent<PlayerAttributes>().IsDead && !namelessDied)
		{
			music.SetMainTheme();
			lvlEnemies.TurnLight(false);
			namelessClosedZone.SetActive(false);
			lvlEnemies.SetTarget(null);
			
			bearer.SetActive(false);
			ergo.SetActive(false);
			BarManager.FindBarManager().RemoveBossNow();
			
			lastCutscene.SetActive(true);
			return true;
		}
		return false;
	}
	void ChangeLevel()
	{
		nextLevel.ForceEnter();
	}
	
	/// <summary>
	/// Enables target after wait seconds, leaving a pause between a fight's end and the next
	/// cutscene.
	/// </summary>
	IEnumerator ActivateIn(GameObject target, float wait)
	{
		yield return new WaitForSeconds(wait);
		target.SetActive(true);
	}
}
