/*
 * A collectable orb. Start caches the ship and the in-game state controller and subscribes to
 * ACTIVATEMAGNET. For magnetDuration seconds after an activation, FixedUpdate draws orbs that are
 * no more than 30 units ahead of the ship onto the ship's x. isAutoPickup instead pulls the orb
 * onto the ship itself. A trigger from layer 12 calls PlayDestruction, which counts the orb, plays
 * its sound, hides its child and disables its collider; Initialize restores them so the orb can be
 * reused.
 */
using UnityEngine;
using Bingo.Talrorex;
using Bingo;

public class Orb : MonoBehaviour {
	
	private Transform orb;
	public BoxCollider col;
	
	private Transform _shipTransform;
	
	private float _range = 20.0f;
	
	private float magnetTime;
	
	private float magnetDuration = 3f;
	
	private bool startMagnet = false;
	private bool isAnimating = false;
	public bool isAutoPickup = false;
	
	private InGameStateController ingameController;
	private AudioSource orbAsource;
	
    bool isDone;
	bool isDoneChecking;
	// temporary orb check position array, hardcode value of 30 because colliders of the orbs cannot be anticipated.
	private static Collider[] colliderCache = new Collider[30];
	
	void Awake()
	{
		col = GetComponent<BoxCollider>();
	}
	
	// Use this for initialization
	void Start () 
	{
		orb = transform;
			
		//assign shipTransform
		_shipTransform = (StateMachineController.current as InGameStateMachineController).shipController.shipWorld;
		ingameController = (StateMachineController.current as InGameStateMachineController).inGameStateController;
		orbAsource = GetComponent<AudioSource>();
			
		Messenger.AddListener<GameEventTags>(GameEventTags.ACTIVATEMAGNET, OnActiveMagnet);
	}
	
	public void Initialize()
	{
		col.enabled = true;
		
		transform.GetChild(0).gameObject.SetActive(true);
		isAnimating = false;
				
        isDone = false;
		isDoneChecking = false;
	}
	
	private void OnActiveMagnet(params object[] args)
	{
		// Message arguments are [0] bool start or stop and [1] float duration in seconds.
		magnetDuration = (float)args[1];
		startMagnet = (bool)args[0];
		isAnimating = false;
		
		
		if(startMagnet)
		{
			// The start time is checked against magnetDuration in FixedUpdate to end the pull.
			magnetTime = Time.time;
		}
	}
	
	void FixedUpdate() 
	{
		if(startMagnet)
		{
			ActivateMagnet();
			if (magnetTime + magnetDuration < Time.time)
			{
				startMagnet = false;
			}
		}
		
		if(isAutoPickup)
		{
			AutoPickup();
		}
			
		
	}
	
	public void CheckBoxPosition()
	{
		if(isAnimating)
		{
			return;
		}
		
		if(isDone)
		{
			return;
		}
		
		int cachedCount = Physics.OverlapSphereNonAlloc(orb.position, _range, colliderCache, 1024);
					
		//check again for conflict
		if(!isDone) //make sure that the position does not conflict with others
		{
			if(cachedCount > 0)
			{
				Vector3 avgPos;
				avgPos = new Vector3();

				var j = 0;
				for(var i = 0; i < cachedCount;i ++)
				{
					// Averages the positions of all overlapping colliders, then pushes the orb
					// directly away from that centre.
					avgPos += colliderCache[i].transform.position;
					j += 1;
				}

				if(j > 0)
				{
					avgPos /= j;
				}
				
				// Keeping y makes the push horizontal.
				avgPos.y = orb.position.y;
				
				// Inside FixedUpdate-driven code, deltaTime is the fixed step, so at 0.02 s each
				// call moves the orb 20 units; isDone is set only once nothing overlaps.
				var dir = (orb.position - avgPos).normalized  * Time.deltaTime * 1000;
				
				orb.position += dir;
				
			}
			else
			{
				isDone = true;
			}
		}
	}
	
	public bool IsNearShip()
	{
		// Only the z gap is tested, so orbs behind the ship also count as near.
		return transform.position.z - _shipTransform.transform.position.z <= 30f;
	}
	
	public void CheckOrbPosition()
	{
		if(isAnimating)
		{
			return;
		}
		
		if(isDoneChecking)
		{
			return;
		}
		
		int cachedCount = Physics.OverlapSphereNonAlloc(orb.position, _range, colliderCache, 8192);
					
		Vector3 avgPos;
		avgPos = new Vector3();
				
		//check again for conflict
		if(!isDoneChecking) //make sure that the position does not conflict with others
		{
			if(cachedCount > 0)
			{				
				for(var i = 0; i < cachedCount;i ++)
				{
					//don't include itself
					if(colliderCache[i].transform != orb)
					{			
						avgPos = orb.position;
						
						// This variant pushes the neighbouring colliders away from this orb
						// instead of moving the orb itself.
						var dir = (colliderCache[i].transform.position - avgPos).normalized  * Time.deltaTime * 1000;

						colliderCache[i].transform.position += dir;
					}
					
				}				
				
			}
			else
			{
				isDoneChecking = false;
			}
		}
	}
	
	public void AutoPickup()
	{
		// With a 0.02 s fixed step, t is 1, so the orb lands on the ship's position in a single
		// step.
		orb.position = Vector3.Lerp(orb.position, _shipTransform.position, Time.deltaTime * 50);
		isAnimating = true;
	}
	
	public void ActivateMagnet()
	{
		if(IsNearShip())
		{
			Vector3 targetPosition = orb.position;
			
			// Only x is changed, so the orb moves into the ship's lane and keeps its height and
			// distance ahead.
			targetPosition.x = _shipTransform.position.x;
			
			orb.position = Vector3.Lerp(orb.position, targetPosition, Time.deltaTime * 50);
			isAnimating = true;
		}
	}

	void OnTriggerEnter(Collider c)
	{
        if(c.gameObject.layer == 12)
        {
			PlayDestruction();
        }
	}
	
	public void PlayDestruction()
	{
		// The disabled collider marks the orb as already collected, so repeated triggers count it
		// only once.
		if(!col.enabled)
		{
			return;
		}
		
		ingameController.UpdateCollectedOrbs();
		AudioManager.Play3DAudio("GetOrb", "SFX_Battle", orbAsource, false, 1);
		col.enabled = false;
		transform.GetChild(0).gameObject.SetActive(false);
		
		startMagnet = false;
		isAnimating = false;
		isAutoPickup = false;
	}
	
	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(transform.position, _range);
	}
}
