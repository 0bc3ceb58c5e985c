/*
 * Connects the orb pool model to its view. Initialize must run before PlaceOrb or any kill burst,
 * because the view reads orbs from the model. Each UPDATEKILLEDENEMY message, with the kill
 * position as args[0], starts a burst that takes shipKillOrbCount orbs and scatters them one per
 * frame within 10 units above the kill point with colliders off. A second pass then re-enables the
 * colliders and auto-pickup one per frame, so the orbs fly to the ship.
 */
using UnityEngine;
using Bingo;
using System.Collections;

public class OrbController : Controller <SonicSurge, OrbModel, OrbView> {
	
	Orb[] orbs;
	
	public int shipKillOrbCount = 10;
	void Awake()
	{		
		orbs = new Orb[shipKillOrbCount];
	}
	
	void OnEnable()
	{
		// Subscription is paired with removal in OnDisable, so a disabled controller gets no kill
		// events.
		Messenger.AddListener<GameEventTags>(GameEventTags.UPDATEKILLEDENEMY, OnEnemyKilled);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener<GameEventTags>(GameEventTags.UPDATEKILLEDENEMY, OnEnemyKilled);
	}
	
	public void Initialize()
	{
		model.LoadResources();
		
		view.Initialize(model);
		Debug.Log("orb Initialized");
	}
	
	public void PlaceOrb(Vector3 position, int count)
	{
		view.PlaceOrb(position, count);
	}
	
	void OnEnemyKilled(params object[] args)
	{
		Vector3 startPosition = (Vector3)args[0];
		Debug.Log("Enemy killed at "+startPosition);
		StartCoroutine(ExplodeOrbsCoroutine(startPosition));
	}
	
	IEnumerator ExplodeOrbsCoroutine(Vector3 startPosition)
	{
		// Each burst keeps its own orbs, so overlapping bursts enable only their own.
		Orb[] orbs = new Orb[shipKillOrbCount];
		for(int i = 0; i < shipKillOrbCount; i++)
		{
			Orb orb = view.GetOrb;
			orbs[i]  = orb;
			
			//temporarily
			orbs[i].col.enabled = false;
			Vector3 randomPosition = Random.insideUnitSphere * 10;
			// Flipping y positive keeps every scattered orb at or above the kill point.
			randomPosition.y = Mathf.Abs(randomPosition.y);
			
			orb.transform.position = startPosition + randomPosition;
			
			yield return new WaitForEndOfFrame();
		}
		
		for(int i = 0; i < shipKillOrbCount; i++)
		{
			orbs[i].col.enabled = true;
			orbs[i].isAutoPickup = true;
			yield return new WaitForEndOfFrame();
		}
	}

}
