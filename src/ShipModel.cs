/*
 * Holds the ship's tuning values. ShipController reads the turn speed and the powerup durations
 * from here.
 */
using UnityEngine;
using Bingo;

public class ShipModel : Model {

	public float shipSpeed;
	public float shipTurnSpeed;
	public float shipHoverFroce;
	public float shipHoverHeight;
	public float shipRotateSpeed;
	public float shipJumpForce;
	public float shipJumpHeight;
	
	public float boostShipDuration;
	public float invincibleDuration;
	public float magnetDuration;
	
	public float shipBoostSpeed;
	public float slowDownSpeed;
	public float additionalSpeed;
	
	// Use this for initialization
	void Awake () {
	
	}
	
	void Start () {
	
	}
}
