/*
 * Connects the ship's view and model to game events: steering, jumps, boosts, firing and pickups.
 * Awake caches the view and model and sets up the view with true. Initialize sets the view up
 * again with false and fetches the in-game state controller, which Fire and the collision handling
 * both need. OnTriggerEnter sorts hits by layer. Outside warping it applies orbs, boosts, powerups
 * and the pattern and exit messages, while layers 29 and 16 act even during a warp.
 */
using UnityEngine;
using Bingo;

public class ShipController : Controller<SonicSurge, ShipModel, ShipView> {
	ShipView shipView;
	ShipModel shipModel;
	
	InGameStateMachineController ingameController;
	int status = 0;
	public bool hasShip = true;
	

	public Transform shipLocal{
		// Returns null when no view is assigned, and Unity's object check also covers a destroyed
		// view.
		get { return shipView ? shipView.shipTransform : null; }
	}

	public Transform shipWorld{
		get { return shipView ? shipView.shipRigidBody.transform : null; }
	}
	
	[Inject]
	Camera cam {
		get; set;
	}
	
	public override void Awake ()
	{
		base.Awake ();
		shipView = view;
		shipModel = model;
		shipView.Initialize (shipModel,true);
	}
	
	void Start () {
	}

	/// <summary>
	/// The view is set up with true on Awake and with false here; Initialize must run before Fire
	/// or collisions, which need ingameController.
	/// </summary>
	public void Initialize ()
	{
		shipView.Initialize (shipModel,false);

		ingameController = Bingo.Talrorex.StateMachineController.current as InGameStateMachineController;
	}
	
	void Update () {
	}
	
	public void EnableControl(){
		view.enableControl = 
			 true;
	}
	
	public bool IsControlEnabled(){
		return view.enableControl;
	}
	
	public void Turn(float direction,int status){
		shipView.Turn(direction,shipModel.shipTurnSpeed,status);
	}
	
	public void StopTurn(bool status){
		view.enableControl = status;
	}

	public void Jump(){
		shipView.Jump();
	}
	
	public void Boost(){
		shipView.Boost();
	}
	
	public void PlayHeadStart(){
		view.PerformHeadStart();
	}
	
	/// <summary>
	/// Does nothing while control is off. The muzzle flash follows the same flags
	/// ProjectileController reads at setup: the laser gets muzzle2, the gun gets muzzle1, and
	/// missiles get none.
	/// </summary>
	public void Fire(Transform enemyPos){
		if(!view.enableControl)
			return;
		
		ingameController.projectileController.FireProjectile(enemyPos, shipLocal);

        if(DailyRewardManager.Instance.useLaser)
        view.muzzle2.Play();
        else if(!DailyRewardManager.Instance.useMissile)
		view.muzzle1.Play();
	}
	
	public void IncreaseShipSpeed(float value){
		view.IncreaseSpeed(value);
		view.IncreaseTurnSpeed(value + 15);
	}
	
	void ShowpowerupInfo(PowerupType powerupInfo,float duration){
		ingameController.inGameStateController.ShowPowerupInfo(powerupInfo,duration);
	}
	
	public void OnGameContinue(){
		view.ContinueGame();
	}

	public void WarpShip(){
		view.WarpShip();
	}
	
	// when ship collides with object
	void OnTriggerEnter(Collider collider){
		
		// After game over every trigger is ignored, including warp and jump triggers.
		if(ingameController.IsGameOver)
			return;
		
		
		if(collider.gameObject.layer == 13 && !WarpPoint.isWarping){
			view.PlayOrbExplosion();
		}
		else if (collider.gameObject.layer == 14 && !WarpPoint.isWarping){
			Boost();
			collider.gameObject.GetComponent<Boost>().PlayBoostAudio();
			ShowpowerupInfo(PowerupType.Boost,model.boostShipDuration);
			
			// A boost pickup also raises the score multiplier, on top of the speed boost and its
			// info display.
			ingameController.inGameStateController.IncreaseMultiplier();
		}
		else if(collider.gameObject.layer == 15 && !WarpPoint.isWarping){
			Powerup powerup = collider.gameObject.GetComponent<Powerup>();	
			PowerupType powerupInfo = powerup.type;
			
			switch(powerupInfo){
			case PowerupType.Invincible :
				shipView.Invincible(-1,true);
				ShowpowerupInfo(powerupInfo,model.invincibleDuration);
				break;
			case PowerupType.Magnet :
				shipView.Magnet();
				ShowpowerupInfo(powerupInfo,model.magnetDuration);
				break;
            case PowerupType.Jump:
                shipView.JumpPowerUp();
                ShowpowerupInfo(powerupInfo,model.magnetDuration);
                break;
			}
			powerup.PlayPowerupAudio();

		}
		else if(collider.gameObject.layer == 23 && !WarpPoint.isWarping){
			Messenger.Send(GameEventTags.ONCHANGEPATTERN);
		}
		else if(collider.gameObject.layer == 22 && !WarpPoint.isWarping)
		{
			Messenger.Send(GameEventTags.ONEXITTRIGGER);
			Debug.LogError("Ship pos :" + transform.position.z);
		}
		else if(collider.gameObject.layer == 29){
			WarpShip();	
		}
		else if(collider.gameObject.layer == 16){
			Jump();
		}
		
	}

}
