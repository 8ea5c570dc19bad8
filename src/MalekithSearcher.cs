/*
 * Keeps the set of safe zones that currently hold the player. The first time the hunter is
 * searching while that set is empty, it tells the hunter to kill the player.
 */
using UnityEngine;
using System.Collections.Generic;

public class MalekithSearcher : MonoBehaviour {
	
	public MalekithIA malekith;
	List<MalekithSearchSafeZone> safeZones;
	bool playerFound;
	// Use this for initialization
	void Start () {
		safeZones = new List<MalekithSearchSafeZone>();
	}
	
	public void Enter(MalekithSearchSafeZone zoneEntered)
	{
		// A zone is added only once, so repeated enter events do not duplicate it.
		bool notFound = true;
		foreach(MalekithSearchSafeZone protDat in safeZones)
		{
			if(protDat == zoneEntered)
			{
				notFound = false;
				break;
			}
		}
		if(notFound)
		{
			safeZones.Add(zoneEntered);
		}
	}
	
	public void Exit(MalekithSearchSafeZone zoneEntered)
	{
		foreach(MalekithSearchSafeZone protDat in safeZones)
		{
			if(protDat != null && protDat == zoneEntered)
			{
				safeZones.Remove(zoneEntered);
				break;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		// playerFound is never reset here, so the kill is requested at most once per instance.
		if(malekith.searching && safeZones.Count == 0 && !playerFound)
		{
			playerFound = true;
			malekith.KillPlayer();
		}
	}
}
