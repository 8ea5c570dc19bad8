/*
 * Runs a timed objective. StartTiming shows the clock and starts TimeCoro, which fills clockTimer
 * from 0 to 1 over duration seconds and sends OnFinishMsg if the objective was not completed in
 * time. ObjectiveCompleted ends the countdown early by setting objective, which TimeCoro checks
 * every frame.
 */
using UnityEngine;
using System.Collections;

public class Timer : MonoBehaviour
{
	public UnityEngine.GameObject clock;
	public UISprite clockTimer;
	
	public bool resetObjectiveOnRestart = false;
	public float duration = 60f;
	bool objective = false;
	
	public SelloDesaparece[] sellos;
	
	public string OnStartMsg = "";
	public GameObject OnStartTarget;
	public string OnFinishMsg = "";
	public GameObject OnFinishTarget;
	
	public void StartTiming()
	{	
		// Without this reset, a completed objective makes later StartTiming calls do nothing.
		if( resetObjectiveOnRestart )
			objective = false;
		
		if( !objective )
			StartCoroutine( "TimeCoro" );
	}
	
	IEnumerator TimeCoro()
	{
		float startTime = Time.time;
		
		clockTimer.fillAmount = 0;
		clock.SetActive( true );
		
		if( !string.IsNullOrEmpty( OnStartMsg ) && OnStartTarget != null )
		{
			OnStartTarget.SetActive( true );
			OnStartTarget.SendMessage( OnStartMsg );
		}
		
		while( !objective && Time.time < startTime + duration )
		{
			yield return 0;
			
			// Example: with duration 60, 15 seconds in gives fillAmount 0.25.
			clockTimer.fillAmount = ( Time.time - startTime ) / duration;
		}
		
		clock.SetActive( false );

		if( !objective && !string.IsNullOrEmpty( OnFinishMsg ) && OnFinishTarget != null )
		{
			OnFinishTarget.SetActive( true );
			OnFinishTarget.SendMessage( OnFinishMsg );
		}
	}

	public void ObjectiveCompleted()
	{
		// Completion counts only while the clock is showing, so completing before StartTiming or
		// after time ran out has no effect.
		if( clock.activeSelf )
		{
			objective = true;
			
			foreach( SelloDesaparece sello in sellos )
				sello.FadeOut();
		}
	}
}
