/*
 * Drives a pooled enemy craft that, once placed near a target transform, races forward along z
 * while hovering, jumping off ramps and steering around obstacles until it is destroyed or leaves
 * range. Initialize places it beside the target and tweens it ahead, and the tween's completion
 * calls Reset, which sets isInitialized, so FixedUpdate does nothing until then. Each physics step
 * runs HoverShip, DetectJump and ObstacleAvoidance, which share the velocity field and the jump
 * flags, before FixedUpdate writes velocity back to the rigidbody. Kill, Explode and DisableEnemy
 * shut it down, and OnHit subtracts damage and explodes it once health reaches zero.
 */
using DG.Tweening;
using UnityEngine;
using Bingo;

public class Enemy : EMonoBehaviour {
    [HideInInspector]
    public Color shipColor;
    public GameObject enemyMesh;
    public bool isInitialized;

    /// <summary>
    /// currentTurn is -1, 0 or 1 as set by ObstacleAvoidance; clampRotation is the bank angle it
    /// picks for the mesh's z axis.
    /// </summary>
    private float currentTurn,deathTime,currentTime,cachedSpeed,clampRotation;
    private bool isDead, onDeathTime;
    /// <summary>
    /// isHanging is set while over a floating floor; isJumping, isGoingDown and isLanding track an
    /// airborne arc and are cleared together when HoverShip finds the floor again.
    /// </summary>
    private bool isHanging,isJumping,isGoingDown, isLanding;
    /// <summary>
    /// Stays true while the rays keep hitting layer 21, so OnHitExitPoint starts only one sideways
    /// tween; ObstacleAvoidance clears it on any step that ends without such a hit.
    /// </summary>
    private bool onHitExit;
    private Transform ship;
    private Vector3 currentRotation;

    private ParticleSystem explosion, hit, missileHit;
    private MaterialPropertyBlock flareMat, shineMat;
    private ParticleSystemRenderer flareRender, shineRender;

    [Header("CONFIG")]
    public float health = 100;
    public float speed = 600;
    public float turnSpeed = 450;
    public float hoverForce = 100;
    public float hoverHeight = 8;
    public float jumpForce = 600;
    public float jumpHeight = 200;

    private float turnMultiplier = 1;
    private int currentSector = 1;
    /// <summary>
    /// obstacleLayer combines layer 21 with the floorLayer and rampLayer bits; floatingFloorLayer
    /// is not part of it, so floating platforms never steer the ship.
    /// </summary>
    private int obstacleLayer = 1 << 21 | 1 << 9 | 1 << 16, floorLayer = 1 << 9, rampLayer = 1<<16, floatingFloorLayer = 1 << 17;
    /// <summary>
    /// Working copy of rigidbody.velocity, refreshed at the start of each FixedUpdate and edited by
    /// HoverShip before being written back.
    /// </summary>
    private Vector3 velocity = Vector3.zero;

    void Awake() {
    }

    void OnEnable() {
        // A null enemyMesh marks an instance whose children are not yet cached, so later
        // re-enables from the pool skip these lookups.
        if (enemyMesh == null) {
            explosion = transform.FindChild("Explosion").GetComponent<ParticleSystem>();
            hit = transform.FindChild("Hit").GetComponent<ParticleSystem>();
            missileHit = transform.FindChild("MissilieHit").GetComponent<ParticleSystem>();

            enemyMesh = transform.GetChild(0).gameObject;
            flareMat = new MaterialPropertyBlock();
            shineMat = new MaterialPropertyBlock();
            flareRender = transform.GetChild(0).FindChild("Tail Glow/Flare").gameObject.GetComponent<ParticleSystemRenderer>();
            shineRender = transform.GetChild(0).FindChild("Tail Glow/Shine").gameObject.GetComponent<ParticleSystemRenderer>();
            SetColor(shipColor);
            // Keeps the configured speed so Initialize, Kill and DisableEnemy can undo the boost
            // from OnSectorEnd.
            cachedSpeed = speed;
        }
    }

    void SetColor(Color color) {
        // Renderers are null until OnEnable caches them, so a call before that does nothing.
        if (flareRender != null) {
            flareMat.SetColor("_TintColor", color);
            shineMat.SetColor("_TintColor", color);
            flareRender.SetPropertyBlock(flareMat);
            shineRender.SetPropertyBlock(shineMat);
        }
    }

    public void Initialize(Transform ship, float deathTime, int currentSector) {
        this.ship = ship;
        this.deathTime = deathTime;
        speed = cachedSpeed;
        health = 100;
        currentTime = 0;
        currentTurn = 0;
        clampRotation = 0;
        this.currentSector = currentSector;
        // Example: target at x=0, z=1000 spawns the enemy at z=980 with x in -200..199, then
        // tweens it to z in 1380..1449, since Random.Range with ints excludes the maximum.
        Vector3 targetPos = this.ship.position;
        targetPos.z -= 20;
        targetPos.x += Random.Range(-200,200);
        transform.position = targetPos;
        targetPos.z += (Random.Range(400,470));
        transform.localEulerAngles = Vector3.zero;
        rigidbody.rotation = Quaternion.Euler(Vector3.zero);
        // Reset runs only when this 0.5 s tween completes; Kill's DOKill removes it without
        // completing, so an enemy killed mid-spawn stays dead.
        rigidbody.DOMove(targetPos, .5f).OnComplete(Reset);
        AudioManager.Play("EnemySpawn", SOUND.SFX_BATTLE);
        AudioManager.Play("EnemyShown5", SOUND.SFX_BATTLE);
        SetColor(shipColor);
        enemyMesh.SetActive(true);

        explosion.Stop();
        hit.Stop();

        // Pairs with the -1 message sent by Kill.
        Messenger.Send<GameEventTags>(GameEventTags.UPDATEACTIVEENEMY, 1f);
    }

    void Reset() {
        isInitialized = true;
        isDead = false;
        onDeathTime = false;
        onHitExit = false;
        
        rigidbody.velocity = Vector3.zero;
        rigidbody.angularVelocity = Vector3.zero;
        rigidbody.isKinematic = false;
        collider.enabled = true;
    }

    public void DisableEnemy() {
        isDead = true;
        isInitialized = false;
        enemyMesh.SetActive(false);
        collider.enabled = false;
        rigidbody.isKinematic = true;

        speed = cachedSpeed;

        hit.Stop();
        missileHit.Stop();
        explosion.Stop();
    }

    public void OnSectorEnd() {
        // The boost lasts until Initialize, Kill or DisableEnemy sets speed back to cachedSpeed.
        speed = 1500;
    }

    void FixedUpdate() {
        if (!isInitialized || isDead)
            return;
        velocity = rigidbody.velocity;
        currentRotation = enemyMesh.transform.rotation.eulerAngles;
        HoverShip();
        DetectJump();
        ObstacleAvoidance();
        float turnAmt = (turnSpeed * currentTurn * turnMultiplier);
        // Forward speed is rescaled per step: speed 600, fixedDeltaTime 0.02 and timeScale 1 give
        // 600 * 0.02 * 1 * 50 = 600.
        velocity.z = speed * Time.fixedDeltaTime * Time.timeScale * 50;
        // Lateral speed eases toward turnSpeed * currentTurn * turnMultiplier, e.g. 450 * 1 * 1.5
        // = 675 when the middle and a side ray both hit.
        velocity.x = Mathf.Lerp(velocity.x, turnAmt, Time.fixedDeltaTime * Time.timeScale * 4);
        rigidbody.velocity = velocity;
        // The body's rotation is eased back to identity; the visible bank lives only on enemyMesh.
        rigidbody.rotation = Quaternion.Lerp(rigidbody.rotation, Quaternion.Euler(Vector3.zero), Time.fixedDeltaTime * Time.timeScale * 10);
        if (!isDead) {
            // Falling behind the target kills the enemy and reports an overtake; getting more than
            // 1000 ahead kills it with no report.
            if (transform.position.z < ship.position.z) {
                Kill();
                Messenger.Send<GameEventTags>(GameEventTags.UPDATEOVERTAKE);
            }

            if ((transform.position.z - ship.position.z) > 1000) {
                Kill();
            }
        }
    }

    void ObstacleAvoidance() {
        // Turn state is rebuilt from scratch every step, so no turn persists once the rays stop
        // hitting.
        currentTurn = 0; clampRotation = 0; turnMultiplier = 1;
        RaycastHit info;
        bool hitL = false, hitR = false, hitM = false;

        Vector3 origin = transform.position;
        origin.z += 10;

        // The middle ray picks its side from where the hit lies relative to the obstacle's pivot:
        // a hit point at larger x than the pivot gives currentTurn 1.
        if (Physics.Raycast(origin, Vector3.forward, out info, 700, obstacleLayer)) {
            hitM = true;
            // An exit-point hit returns at once, skipping the banking below and leaving onHitExit
            // set.
            if (OnHitExitPoint(info)) return;
            if (info.point.x > info.transform.position.x)
                currentTurn = 1;
            else
                currentTurn = -1;
        }

        // Later rays overwrite earlier ones: if both side rays hit, the second one's +1 wins, and
        // if all three hit, the hitM && hitR block runs last and gives +1 with multiplier 1.5.
        if (Physics.Raycast(origin, new Vector3(.3f, 0, 1), out info, 550, obstacleLayer)) {
            hitL = true;
            if (OnHitExitPoint(info)) return;
            currentTurn = -1;
        }

        if (Physics.Raycast(origin, new Vector3(-.3f, 0, 1), out info, 550, obstacleLayer)) {
            hitR = true;
            if (OnHitExitPoint(info)) return;
            currentTurn = 1;
        }

        if (hitM && hitL) {
            currentTurn = -1;
            turnMultiplier = 1.5f;
        }

        if (hitM && hitR) {
            currentTurn = 1;
            turnMultiplier = 1.5f;
        }

        if (currentTurn != 0) {
            // Banks against the turn; after Quaternion.Euler, -310 and 310 equal 50 and -50
            // degrees.
            if (currentTurn > 0)
                clampRotation = -310;
            else if (currentTurn < 0)
                clampRotation = 310;
        }
        onHitExit = false;
        Vector3 endrotation = new Vector3(currentRotation.x, 180, clampRotation);
        enemyMesh.transform.localRotation = Quaternion.Lerp(enemyMesh.transform.localRotation, Quaternion.Euler(endrotation),Time.fixedDeltaTime * 5);
    }

    bool OnHitExitPoint(RaycastHit hit) {
        // Only hits on layer 21 count as exit points; the ship then slides in x to the local x of
        // the hit object's parent's parent.
        if (hit.transform.gameObject.layer == 21) {
            if (!onHitExit) {
                onHitExit = true;
                rigidbody.DOMoveX(hit.transform.parent.parent.localPosition.x, .5f);
            }
            return true;
        }
        return false;
    }

    void HoverShip() {
        RaycastHit info;
        if(Physics.Raycast(transform.position, -Vector3.up, out info, hoverHeight, floorLayer)) {
            // Spring force grows as the floor gets closer: hoverHeight 8 and distance 2 give (8 -
            // 2) / 8 = 0.75, or 75 upward acceleration with hoverForce 100, falling to zero at
            // hoverHeight.
            float forcePerct = (hoverHeight - info.distance) / hoverHeight;
            Vector3 appliedForce = Vector3.up * forcePerct * hoverForce;
            
            // Touching the floor while descending from a jump or after leaving a platform counts
            // as landing: all flags clear, vertical speed is set to hoverHeight - 5 (3 by
            // default), the mesh levels, and no spring force is added that step.
            if((isJumping && isGoingDown)||isHanging) {
                isJumping = false;
                isGoingDown = false;
                isHanging = false;
                isLanding = false;

                velocity.y = hoverHeight - 5;
                enemyMesh.transform.DOLocalRotate(new Vector3(0, 180, 0), 0.5f);
            }
            else {
                rigidbody.AddRelativeForce(appliedForce, ForceMode.Acceleration);
            }
        }
        else {
            // Gravity goes into the working velocity only when no floor is within hoverHeight and
            // the ship is not over a platform; -9.81 * 0.02 * 50 removes 9.81 per step.
            if (!isHanging) {
                velocity.y += (Physics.gravity.y) * Time.fixedDeltaTime * Time.timeScale * 50;
            }
        }


        // Floating floors get the same spring, and setting isHanging suppresses the plain floor
        // gravity above.
        if (Physics.Raycast(transform.position, -Vector3.up, out info, hoverHeight, floatingFloorLayer)) {
            //If our ray is hitting then we are on the floating platform
            if (!isHanging) {
                isHanging = true;
            }

            float forcePerct = (hoverHeight - info.distance) / hoverHeight;
            Vector3 appliedForce = Vector3.up * forcePerct * hoverForce;

            if (isJumping && isGoingDown) {
                isJumping = false;
                isGoingDown = false;

                velocity.y = hoverHeight;
            }
            else {
                rigidbody.AddRelativeForce(appliedForce, ForceMode.Acceleration);
            }
        }          
        else {

            // Between hoverHeight and 120 above a platform, a stronger factor of 60 pulls the ship
            // down onto it.
            if (Physics.Raycast(transform.position, -Vector3.up, out info, 120, floatingFloorLayer)) {
                velocity.y += (Physics.gravity.y) * Time.fixedDeltaTime * Time.timeScale * 60;
            }
            else {
                //We are not hitting and we are falling, set parameters
                if (isHanging) {
                    // Leaving a platform with nothing below within 120 turns hanging into a
                    // falling jump, so the next floor contact is treated as a landing.
                    isGoingDown = true;
                    isJumping = true;
                    isHanging = false;
                    isLanding = false;
                    enemyMesh.transform.DOLocalRotate(new Vector3(-10, 180, 0), 0.3f);
                }
            }
        }

        if (!Physics.Raycast(transform.position, -Vector3.up, out info, jumpHeight, floorLayer)) {
            // Any moment with no floor within jumpHeight marks the arc as descending, which
            // HoverShip later needs to accept a landing.
            isGoingDown = true;
        }

        if(Physics.Raycast(transform.position, -Vector3.up, out info, jumpHeight, floorLayer)) {
            // The landing tilt plays once per jump; isLanding blocks repeats until the landing
            // itself clears it.
            if (isJumping && info.distance < 130 && !isLanding) {
                isLanding = true;
                enemyMesh.transform.DOLocalRotate(new Vector3(-10, 180, 0), 0.5f);
            }
        }
    }

    void DetectJump() {
        // A ramp within hoverHeight triggers an impulse; isJumping becomes true only when the 0.3
        // s nose-up tween completes.
        if(Physics.Raycast(transform.position, -Vector3.up, hoverHeight, rampLayer) && !isJumping) {           
            rigidbody.AddRelativeForce(Vector3.up * jumpForce, ForceMode.Impulse);
            Sequence jumpSequence = DOTween.Sequence();
            jumpSequence.Append(enemyMesh.transform.DOLocalRotate(new Vector3(10, 180f, 0f), 0.3f).OnComplete(() => {
                isJumping = true;
            })).Append(enemyMesh.transform.DOLocalRotate(new Vector3(0, 180f, 0f), 0.5f));
        }
    }

    void OnCollisionEnter(Collision col) {
        // Any collision at all destroys the enemy.
        AudioManager.Play("EnemyCollide", SOUND.SFX_BATTLE, false, 0.6f);
        Explode();
    }

    /// <summary>
    /// Stops movement and kills all rigidbody tweens without completing them, so the spawn tween's
    /// Reset cannot revive the enemy. Unlike DisableEnemy, this leaves the rigidbody non-kinematic.
    /// </summary>
    void Kill() {
        isDead = true;
        isInitialized = false;
        enemyMesh.SetActive(false);
        collider.enabled = false;
        speed = cachedSpeed;
        rigidbody.DOKill();
        Messenger.Send<GameEventTags>(GameEventTags.UPDATEACTIVEENEMY, -1f);
    }

    public void Explode() {
        explosion.Play();
        Kill();
        // Called by name 2 s later, which lets the explosion particles play while the mesh is
        // already hidden.
        Invoke("DeactivateEnemy", 2);
    }

    void DeactivateEnemy() {
        gameObject.SetActive(false);
    }

    public void OnHit(float damage) {
        // The missile effect is chosen from DailyRewardManager's useMissile flag, not from the
        // damage value.
        if (MonoSingleton<DailyRewardManager>.Instance.useMissile) {
            missileHit.Play();
        }
        AudioManager.Play("EnemyHit", SOUND.SFX_BATTLE, false, 0.6f);
        hit.Play();
        health -= damage;
        // A second shot landing in the same physics step finds the enemy already dead.
        if (health <= 0 && !isDead) {
            AudioManager.Play("EnemyExplode", SOUND.SFX_BATTLE, false, 0.8f);
            Messenger.Send<GameEventTags>(GameEventTags.UPDATEKILLEDENEMY, transform.position);
            Explode();
            // Only the shot that brings health from above zero to zero or below reaches here, so
            // each enemy adds to kills at most once.
            GameManager.kills++;
            GameManager.isKilled = true;
        }
    }
}
