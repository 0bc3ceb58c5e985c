/*
 * Chooses the weapon for a run and fires pooled shots from the model's three lists. Initialize
 * must run first: it fills the pools, clears the miss count, fetches the current ship's data for
 * damage, and picks a weapon from the daily-reward flags. FireProjectile reactivates pool entries
 * and hands them to Projectile's fire methods, with this controller's transform as their new
 * parent. It then moves each used entry to the back of its list and plays a sound. Misses reported
 * by projectiles through the messenger are counted in missShots.
 */
using UnityEngine;
using Bingo;

public class ProjectileController : Controller<SonicSurge, ProjectileModel, View> {

    public ProjectileType activeProjectile;

    public float missShots{get;set;}

	ShipData shipData;

    public override void Awake ()
	{
		base.Awake ();

		// Projectiles send this tag when they hit anything other than layers 20 and 21, and each
		// message adds one to missShots.
		Messenger.AddListener<GameEventTags>(GameEventTags.UPDATEMISSSHOTS,OnUpdateMissShots);
	}

	public void OnUpdateMissShots(params object[] args){
		missShots ++;
	}

	public void Initialize ()
	{
		model.LoadResources ();

		missShots = 0;
		shipData = ShipDataController.Instance.GetShipData(DataController.Instance.playerData.shipIndex);

		// The missile wins if both flags are set, and the gun is used when neither is set.
		if(DailyRewardManager.Instance.useMissile)
		{
			activeProjectile = ProjectileType.MISSILE;
		}
		else if(DailyRewardManager.Instance.useLaser)
		{
			activeProjectile = ProjectileType.LASER;
		}
		else
		{
			activeProjectile = ProjectileType.GUN;
		}

        Debug.Log("Projectile Initialize");
	}

	public void FireProjectile (Transform enemyTransform,Transform shipTransform){
        Vector3 enemyPos = enemyTransform.position;
        
        if (activeProjectile == ProjectileType.GUN)
        {
            // Takes the front of the pool and moves it to the back, so the oldest shot is reused;
            // with fewer entries than shots in flight, a live shot gets yanked back. Switching it off
            // first ends its flight and lets OnEnable reset it.
            Projectile projA = model.projectileList[0];
            projA.damage = shipData.damage;
            projA.gameObject.SetActive(false);
            projA.gameObject.SetActive(true);
            // The pair of shots goes to x = 1 and x = -1 in the ship's local space, one on each
            // side of the ship.
            enemyPos.x = 1;
            projA.FireGun(enemyPos, shipTransform, transform);
            model.projectileList.RemoveAt(0);
            model.projectileList.Add(projA);

            Projectile projB = model.projectileList[0];
            projB.damage = shipData.damage;
            projB.gameObject.SetActive(false);
            projB.gameObject.SetActive(true);
            enemyPos.x = -1;
            projB.FireGun(enemyPos, shipTransform, transform);
            model.projectileList.RemoveAt(0);
            model.projectileList.Add(projB);
            AudioManager.Play("Laser Gun", "SFX_Battle", false, 0.8F, 0f, true,null);
        }
        else if (activeProjectile == ProjectileType.LASER)
        {

            // The laser repeats the gun's two-sided pattern, but draws from its own pool.
            Projectile projA = model.laserList[0];
            projA.damage = shipData.damage;
            projA.gameObject.SetActive(false);
            projA.gameObject.SetActive(true);
            enemyPos.x = 1;
            projA.FireGun(enemyPos, shipTransform, transform);
            model.laserList.RemoveAt(0);
            model.laserList.Add(projA);

            Projectile projB = model.laserList[0];
            projB.damage = shipData.damage;
            projB.gameObject.SetActive(false);
            projB.gameObject.SetActive(true);
            enemyPos.x = -1;
            projB.FireGun(enemyPos, shipTransform, transform);
            model.laserList.RemoveAt(0);
            model.laserList.Add(projB);
            AudioManager.Play("Laser Gun 4", "SFX_Battle", false, 0.8F, 0f, true, null);
        }
        else
        {
            Projectile projA = model.missileList[0];
            // A missile deals 1.5 times the ship's damage, so a ship with damage 40 deals 60. Each
            // call fires only one missile.
            projA.damage = shipData.damage * 1.5f;
            projA.gameObject.SetActive(false);
            projA.gameObject.SetActive(true);
            projA.FireMissile(enemyTransform, shipTransform, transform);
            model.missileList.RemoveAt(0);
            model.missileList.Add(projA);
            AudioManager.Play("Missile", "SFX_Battle", false, 0.8F, 0f, true,null);
        }
	}

	/// <summary>
	/// Keeps this object, which is the parent of shots in flight, at local x and y zero with the
	/// given z.
	/// </summary>
	public void UpdatePosition(Vector3 pos){
		transform.localPosition = new Vector3(0,0,pos.z);
	}
}
