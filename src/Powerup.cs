/*
 * A powerup whose children are its variants. Initialize hides every child and shows one at random;
 * the child's index becomes the PowerupType, so child order must match the enum order. While the
 * QuestManager power quest is not 0, the last child is excluded. CheckBoxPosition pushes the
 * powerup away from overlapping colliders until none remain. PlayPowerupAudio plays a clip chosen
 * by type.
 */
using UnityEngine;
using Bingo;
using Bingo.Talrorex;

public class Powerup : EMonoBehaviour {

	public PowerupType type;
	
	private Transform powerup;
	private Transform activePowerup;
	
	private AudioSource powerupAsrc;
	private bool onPosition = false;
	
	private float _range = 20.0f;
	private float yPos;
	
	int layermask = 50176; //boxes and powerups layer;
	
	// temporary orb check position array, hardcode value of 30 because colliders of the orbs cannot be anticipated.
	private static Collider[] colliderCache = new Collider[30];
	
	void Awake()
	{
		powerup = transform;
		
		yPos = (powerup.GetChild(0).localPosition.y + 15);
	}
	
	public void Initialize() 
	{
		for(int i = 0; i < powerup.childCount; i++)
		{
			powerup.GetChild(i).gameObject.SetActive(false);
		}
		
		// Random.Range with int bounds excludes the maximum; with three children this yields 0 to
		// 2, or 0 to 1 once the quest value is not 0.
		int randomspawn = Random.Range(0, MonoSingleton<QuestManager>.Instance.powerQuestFinished == 0 ? powerup.childCount : powerup.childCount - 1);
		activePowerup = powerup.GetChild(randomspawn);
		activePowerup.gameObject.SetActive(true);
		type = (PowerupType)randomspawn;
		
		//temporary disable this feature
		AnimatePowerup();
		
		powerup.gameObject.SetActive(true);

		onPosition = false;
	}
	
	public void CheckBoxPosition()
	{
		if(onPosition)
		{
			return;
		}
		
		int cachedCount = Physics.OverlapSphereNonAlloc(powerup.position, _range, colliderCache, layermask);
					
		//check again for conflict
		if(cachedCount > 0)
		{
			Vector3 avgPos;
			avgPos = new Vector3();

			var j = 0;
			for(var i = 0; i < cachedCount;i ++)
			{
				avgPos += colliderCache[i].transform.position;
				j += 1;
			}

			if(j > 0)
			{
				avgPos /= j;
			}
			
			avgPos.y = powerup.position.y;
			
			// The push is horizontal because y was copied; at a 0.02 s step, each call moves the
			// powerup 20 units away from the averaged centre.
			var dir = (powerup.position - avgPos).normalized  * Time.deltaTime * 1000;
			
			powerup.position += dir;
			
		}
		else
		{
			// Further checks are skipped until Initialize clears onPosition again.
			onPosition = true;
		}
		
	}
	
	void AnimatePowerup()
	{
	}
	
	public void PlayPowerupAudio()
	{
		string clipName = string.Empty;
		
		switch(type)
		{
			case PowerupType.Magnet:
				clipName = "Magnet";
				break;
				
			case PowerupType.Invincible:
				clipName = "Shield";
				break;
				
			case PowerupType.Jump:
				clipName = "Jump";
				break;
		}
		
		AudioManager.Play(clipName, "SFX_Battle", false, 0.7f);
	}
	
}
