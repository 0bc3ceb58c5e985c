/*
 * Moves one pooled shot from the moment a controller fires it until it hits something, then
 * switches it off for reuse. OnEnable resets the flags. FireGun or FireMissile places the shot
 * relative to the ship, moves it under a new parent and starts a coroutine that moves it on each
 * fixed step while isActive holds. OnTriggerEnter ends the flight through Destruct, which clears
 * isActive so the running loop exits, stops the rigidbody and deactivates the object.
 */
using UnityEngine;
using System.Collections;
using Bingo;

public class Projectile : EMonoBehaviour {

	public float damage;
    public ProjectileType type;
	private ParticleSystem particleFX;
	private bool fireMissile;
	private bool isActive;
	private Transform enemyTransform;
	
	void Start () {
		
	}

	/// <summary>
	/// Runs each time the pool reactivates this object. Setting isActive to true here is what lets
	/// the next fire call's coroutine loop run. Deactivation stops any running coroutine, so each
	/// flight starts fresh.
	/// </summary>
	void OnEnable () {
        if (particleFX == null && type == ProjectileType.GUN || type == ProjectileType.LASER)
			particleFX = transform.GetComponent<ParticleSystem>();
		fireMissile = false;
		isActive = true;
		transform.localEulerAngles = Vector3.zero;
	}

	/// <summary>
	/// A layer-20 collider must carry an Enemy component, because the GetComponent result is used
	/// unchecked. It takes the damage and the hit count rises. Layer 21 passes through with no
	/// effect, and any other layer is reported as a miss.
	/// </summary>
	void OnTriggerEnter(Collider col) {
		if(col.gameObject.layer  == 20)
		{
			col.GetComponent<Enemy>().OnHit(damage);
			GameManager.hits++;
			Destruct();
		}
		else if(col.gameObject.layer == 21)
		{

		}
		else
		{
			Messenger.Send(GameEventTags.UPDATEMISSSHOTS);
			Destruct();
		}
	}

	/// <summary>
	/// Clearing isActive ends whichever movement loop is running. Deactivating puts the object back
	/// in the state the pool expects before the next reuse.
	/// </summary>
	void Destruct() {
		isActive = false;
		rigidbody.velocity = Vector3.zero;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Places the shot in the ship's local space at the given x (the controller passes 1 or -1),
	/// height 1.3 and 2 ahead, then moves it under parent so it stops following the ship. The
	/// direction's x is random up to 0.2 either way, its z is random from 0.5 to 1, and its y is
	/// zero.
	/// </summary>
	public void FireGun(Vector3 enemyPos, Transform shipTransform, Transform parent) {
		collider.enabled = true;
		
		transform.parent = shipTransform;
		Vector3 direction = Random.insideUnitSphere * 0.2F;
		direction.z = Random.Range(0.5F, 1F);
		direction.y = 0;
		transform.localPosition = new Vector3(enemyPos.x , 1.3F, 2);
		
		// Brings the rigidbody to the spot just set through the transform, before the shot is
		// detached from the ship.
		rigidbody.position = transform.position;
		particleFX.Play();
		transform.parent = parent;
		StartCoroutine(MoveProjectile(direction));
	}

	public void FireMissile(Transform enemyTransform, Transform shipTransform, Transform parent) {
		// Firing at an inactive enemy does nothing; the caller has already activated and rotated
		// this pool entry, so it is retired at once.
		if(!enemyTransform.gameObject.activeSelf){
			Destruct();
			return;
		}
		
		collider.enabled = true;
		fireMissile = true;
		this.enemyTransform = enemyTransform;
		transform.parent = shipTransform;
		transform.localPosition = new Vector3(0, 0, -7);
		
		rigidbody.position = transform.position;
		transform.parent = parent;
		float leftOffset = Random.Range(-1F, -0.5F);
		float rightOffset = Random.Range(0.5F, 1F);
		// Random.Range with ints 0 and 2 returns 0 or 1, so each side is equally likely. The
		// sideways size is 0.5 to 1 either way.
		float sideOffset = Random.Range(0, 2) == 0 ? leftOffset : rightOffset;
		// Starts the missile mostly forward, tilted up by 0.1 to 0.3 and to the chosen side, so it
		// curves in toward the target.
		Vector3 initialDirection = transform.forward + transform.up *  Random.Range(0.1F, 0.3F) + transform.right *  sideOffset;
		StartCoroutine(HomingCoroutine(enemyTransform, initialDirection, 200, 1f, 0.5f));

		
	}

	/// <summary>
	/// Each fixed step, the steering weight ramps from 0 to maxDamp over dampTime seconds and then
	/// stays there, since Mathf.Lerp clamps. The missile moves, then its direction blends toward
	/// the target by that weight. With the caller's 1 and 0.5, the weight is 0.5 after 0.25 s. An
	/// inactive target retires the missile.
	/// </summary>
	IEnumerator HomingCoroutine (Transform target, Vector3 initialDirection, float speed, float maxDamp, float dampTime) {
		Vector3 direction = initialDirection.normalized;
		float currentDamping = 0;
		float dampTimer = 0;
		while(isActive) {
			if(target.gameObject.activeSelf){
				currentDamping = Mathf.Lerp(0, maxDamp, dampTimer / dampTime);
				dampTimer += Time.fixedDeltaTime;
				transform.position += direction * speed * Time.fixedDeltaTime;
				direction = Vector3.Lerp(direction, (target.position - transform.position).normalized, currentDamping);
				
				Quaternion rotation = Quaternion.LookRotation(target.position - transform.position);
				transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * 100);
				rigidbody.rotation = transform.rotation;
			}
			else{
				Destruct();
			}
			yield return new WaitForFixedUpdate();
		}
	}

	/// <summary>
	/// Gun shots travel at 500 units per second and every other type at 700. Translate works in the
	/// shot's own space by default.
	/// </summary>
	IEnumerator MoveProjectile(Vector3 direction) {
        float speed = type == ProjectileType.GUN ? 500f : 700f;

        while (isActive)
        {
            transform.Translate(direction * speed * Time.fixedDeltaTime);
            yield return Yielders.FixedUpdate;
        }
	}
}
