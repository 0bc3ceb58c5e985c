/*
 * Drives a hovering, auto-scrolling ship. Initialize caches child effects, the camera and the
 * stats drawn from the model, ship data and player data. Update eases roll, pitch, camera tilt and
 * blur, and expires the boost, invincibility and magnet timers. FixedUpdate casts rays downward to
 * hover, jump off ramps and hang over floating floors, then writes forward and steering velocity
 * to the rigidbody. Turn feeds steering input to both loops, and the powerup methods stamp
 * Time.time for Update to compare against their durations. KillShip ends a run with a tween
 * sequence, ContinueGame rewinds it, and Initialize(model, true) must run before anything else.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityStandardAssets.ImageEffects;
using Bingo;

public class ShipView : View<SonicSurge> {

    /// <summary>
    /// When false, FixedUpdate zeroes steering and Fire returns early. Reset and KillShip clear it,
    /// and PlaybackExplosion sets it again after a continue.
    /// </summary>
    public bool enableControl { get; set; }
    [HideInInspector]
    public Transform shipTransform;
    [HideInInspector]
    public Rigidbody shipRigidBody;

    /// <summary>
    /// Update treats a turnDirection whose magnitude is 0.1 or less as no turn.
    /// </summary>
    private float deadZone = 0.1f;
    private float currentTurn;

    private float offestHeight = 10;
    /// <summary>
    /// Raycast masks, each selecting one layer index by shifting 1 left; 1 &lt;&lt; 9 is 512.
    /// </summary>
    private int floorLayer = 1 << 9;
    private int rampLayer = 1 << 16;
    private int floatingFloorLayer = 1 << 17;
    private int enemyLayer = 1 << 20;

    /// <summary>
    /// Starts at -1, which matches no child index the loop in UpdateShip assigns, so the first
    /// UpdateShip call always activates a ship child.
    /// </summary>
    private int activePlayerIndex = -1;

    private Transform cameraTransform;
    private Vector3 startPosition;
    private Vector3 cameraPosition;
    private float turnDirection;

    /// <summary>
    /// turnSpeed is the lateral speed per unit of input and changes every physics step.
    /// maxTurnSpeed caps it, and cachedTurnSpeed is the baseline it returns to when input stops.
    /// </summary>
    private float turnSpeed;
    private float maxTurnSpeed;
    private float cachedTurnSpeed;
    /// <summary>
    /// Starts at 200 and is set to 250 whenever FixedUpdate sees no turn input.
    /// </summary>
    private float accelerationRate = 200f;

    private float shipSpeed;
    private float hoverForce;
    private float hoverHeight;
    private float rotateSpeed;
    private float jumpForce;
    private float jumpHeight;
    private float boostDuration;
    private float invincibleDuration;
    private float magnetDuration;
    private float boostSpeed;
    private float slowdownSpeed;
    private float clampRotation;
    /// <summary>
    /// Seconds of full-lock steering before StartTurnTime requests a roll.
    /// </summary>
    private float turnInterval = 2f;

    private bool isJumping;
    private bool isInvincible;
    private bool isMagnet;
    private bool startBoost;
    private bool isGoingDown;
    private bool isHanging;
    private bool isSlowingDown;
    private bool isTurning;
    private bool isAutoFire;
    private IEnumerator autoFire;

    private ParticleSystem explosion;
    private ParticleSystem invincibleFX;
    private ParticleSystem magnetFX;
    private ParticleSystem orbFX;
    private ParticleSystem orbFXExplode;
    private ParticleSystem shipGlowFX;
    private ParticleSystem fireFX;
    private ParticleSystem boostFX;
    private ParticleSystem windFx;
    private ParticleSystem WarpFx;
    public ParticleSystem muzzle1;
    public ParticleSystem muzzle2;
    public AudioSource warpSound;

    private bool isGameOver;

    /// <summary>
    /// Time.time stamps taken when each powerup starts. Update adds the matching duration to find
    /// its expiry.
    /// </summary>
    private float boostTime;
    private float invincibleTime;
    private float magnetTime;
    private float autoFireTime;
    private float speed;
    private float cachedSpeed;
    private float nearMissCount;
    private float jumpCount;

    private Camera playerCamera;
    private bool startRotate;
    private bool isTurnRight;
    private bool isTurnLeft;
    private bool isLanding;
    /// <summary>
    /// Set by Turn. Values 1 and 2 choose the roll direction in Update, and 0 marks the ship as not
    /// turning.
    /// </summary>
    private int turnStatus;
    public bool stopRotate;
    private bool isMaxRotaion;
    private float camFieldOfView;
    private BoxCollider boxCollider;
    private float pressTime;
    private Vector3 cachedCamPos;
    /// <summary>
    /// Stored by KillShip, so it is null when the Q key triggers the kill. GetKillShipSequence
    /// reads it to pick a camera side.
    /// </summary>
    private Collision hitCollision;

    private float hitDistance;
    private float rotation;
    private float shipXrotation;

    private float turnTime;

    private AudioSource thurstSFX;
    private bool isNearMiss;
    private Light spotLight;
    private PlayerData playerData;

    private InGameStateMachineController ingameController;

    private ShipModel shipModel;
    public AnimationCurve timeScaleCurve;

    /// <summary>
    /// Culling mask swapped in by WarpCamera while a warp runs. originalMask restores the camera
    /// afterwards.
    /// </summary>
    private int layerMask;
    private int originalMask;
    private ShipData shipData;

    private RadialBlur radialBlur;
    private ScreenOverlay screenOverlay;

    void Awake(){
        // Subscribes before Initialize runs. OnPause only touches thurstSFX, but SetBlurState
        // needs radialBlur and screenOverlay, which Initialize assigns.
        Messenger.AddListener<GameEventTags>(GameEventTags.ONPAUSE, OnPause);
        ingameController = Bingo.Talrorex.StateMachineController.current as InGameStateMachineController;
        MonoSingleton<SettingsController>.Instance.onChangeBlurState += SetBlurState;
    }

    /// <summary>
    /// Pitch in degrees, used as the X of the ship's target rotation. Jump sets it to 10, Boost
    /// tweens it to 8, boost expiry tweens it back to 0, and landing clears it.
    /// </summary>
    private float rotationLanding;
    private bool hideHUD;

    /// <summary>
    /// With init true, this caches references and reads the start pose. Otherwise it reuses those
    /// references, re-selects the ship and calls Reset. Both paths then rebuild every stat. For
    /// example, with handling 300 and no mastery quest finished, turnSpeed is 400 and maxTurnSpeed
    /// is 900.
    /// </summary>
    public void Initialize(ShipModel model, bool init=false) {
        // The thruster loop starts only when no source is held. OnPause and the kill sequence null
        // the field after stopping it.
        if (thurstSFX == null) {
            thurstSFX = AudioManager.Play("Thrusters","SFX_Battle", true, 0.15f);
        }
        if (init) {
            shipModel = model;
            playerData = MonoSingleton<DataController>.Instance.playerData;
            // These child paths must exist under this object. FindChild returns null otherwise,
            // and the GetComponent chain would then throw.
            cameraTransform = transform.FindChild("CameraHandle/Camera").transform;
            playerCamera = cameraTransform.GetComponent<Camera>();
            originalMask = playerCamera.cullingMask;
            UpdateShip();
            shipRigidBody = GetComponent<Rigidbody>();
            boxCollider = GetComponent<BoxCollider>();

            spotLight = transform.FindChild("Spotlight").GetComponent<Light>();
            explosion = transform.FindChild("Explosion").GetComponent<ParticleSystem>();
            invincibleFX = transform.FindChild("InvincibleFX").GetComponent<ParticleSystem>();
            magnetFX = transform.FindChild("MagnetFX").GetComponent<ParticleSystem>();
            orbFX = transform.FindChild("OrbExplosion").GetComponent<ParticleSystem>();
            orbFXExplode = orbFX.transform.GetChild(0).GetComponent<ParticleSystem>();
            fireFX = transform.FindChild("Fire").GetComponent<ParticleSystem>();
            WarpFx = transform.FindChild("CameraHandle/Warp Boost").GetComponent<ParticleSystem>();
            warpSound = transform.FindChild("WarpSound").GetComponent<AudioSource>();
            shipGlowFX = transform.GetChild(0).FindChild("Tail Glow/ShipGlow").GetComponent<ParticleSystem>();
            boostFX = transform.FindChild("BoostShockwave").GetComponent<ParticleSystem>();

            // The camera handle's local position and field of view are captured once. Reset,
            // PlaybackExplosion and the boost and warp code restore them.
            cachedCamPos = cameraTransform.parent.localPosition;
            camFieldOfView = playerCamera.fieldOfView;
            startPosition = transform.position;

            radialBlur = cameraTransform.GetComponent<RadialBlur>();
            screenOverlay = cameraTransform.GetComponent<ScreenOverlay>();

            spotLight.gameObject.SetActive(false);
            originalMask = cameraTransform.GetComponent<Camera>().cullingMask;
            // The summed terms are distinct bits, so the sum equals their OR. The XOR clears each
            // of these bits that the camera already renders, and would switch on any it does not.
            int layersToSkip = (1 << 0) + (1 << 13) + (1 << 14) + (1 << 15) + enemyLayer + (1 << 30);
            layerMask = originalMask ^ layersToSkip;
        } else {
            UpdateShip();
            Reset();
        }
        // On the init-false path, playerData still comes from the earlier init call.
        shipData = MonoSingleton<ShipDataController>.Instance.GetShipData(playerData.shipIndex);

        radialBlur.enabled = SettingsController.EnableBlur;
        screenOverlay.enabled = SettingsController.EnableBlur;
        model.shipTurnSpeed = shipData.handling;
        model.boostShipDuration = shipData.power;
        // Ship power lengthens every powerup. The model and the fields get the same sums, so
        // Update can later restore a field from the model after a reward extends it.
        model.invincibleDuration = playerData.invincibleDuration + shipData.power;
        model.magnetDuration = playerData.magnetDuration + shipData.power;
        // Players with no mastery quest finished get 100 extra turn speed.
        turnSpeed =  MonoSingleton<QuestManager>.Instance.masteryQuestFinished == 0 ? model.shipTurnSpeed + 100f : model.shipTurnSpeed;
        jumpForce = model.shipJumpForce;
        hoverForce = model.shipHoverFroce;
        hoverHeight = model.shipHoverHeight;
        rotateSpeed = model.shipRotateSpeed;
        speed = shipSpeed = model.shipSpeed;
        cachedSpeed = speed;
        jumpHeight = model.shipJumpHeight;
        boostDuration = model.boostShipDuration;
        boostSpeed = model.shipBoostSpeed;

        invincibleDuration = playerData.invincibleDuration + shipData.power;
        magnetDuration = playerData.magnetDuration + shipData.power;
        
        slowdownSpeed = model.slowDownSpeed;
        // maxTurnSpeed is derived after the mastery bonus, so the bonus raises the cap too.
        maxTurnSpeed = turnSpeed + 500f;
        cachedTurnSpeed = turnSpeed;
        isGameOver = false;
        shipXrotation = 0f;

        Debug.Log("Ship Initialized");

        // The daily reward magnet adds 6 seconds. Because magnetDuration is recomputed above, each
        // Initialize applies it once.
        if (MonoSingleton<DailyRewardManager>.Instance.useMagnet) {
            magnetDuration += 6f;
        }
    }

    void SetBlurState(bool enabled){
        radialBlur.enabled = enabled;
        screenOverlay.enabled = enabled;
    }

    private void UpdateShip() {
        // Among the first four children, this activates only the one at playerData.shipIndex and
        // hides the rest. Nothing changes when that ship is already active. The wind and muzzle
        // effects are then looked up on the chosen ship, since each ship carries its own.
        if (activePlayerIndex != playerData.shipIndex) {
            Debug.LogWarning("not equal");
            for (int i = 0; i < 4; i++) {
                if (i == playerData.shipIndex) {
                    shipTransform = transform.GetChild(playerData.shipIndex);
                    shipTransform.gameObject.SetActive(true);
                    activePlayerIndex = i;
                } else {
                    transform.GetChild(i).gameObject.SetActive(false);
                }
            }
            windFx = shipTransform.FindChild("WindTrailParticle/Trail Right").GetComponent<ParticleSystem>();
            muzzle1 = shipTransform.FindChild("MuzzleFlash1").GetComponent<ParticleSystem>();
            muzzle2 = shipTransform.FindChild("MuzzleFlash2").GetComponent<ParticleSystem>();
        }
    }

    /// <summary>
    /// Returns the ship to its start pose and zeroes counters, timers and flags. It leaves
    /// enableControl false, so control stays off until PlaybackExplosion sets it true.
    /// </summary>
    public void Reset() {
        nearMissCount = 0;
        jumpCount = 0;
        miss = 0;
        sector1Cleared = sector2Cleared = sector3Cleared = sector4Cleared = sector5Cleared = false;
        turnTime = 0f;
        turnDirection = 0;
        currentTurn = 0;
        clampRotation = 0f;
        boostTime = 0;
        invincibleTime = 0;
        magnetTime = 0;
        enableControl = false;
        isJumping = false;
        // Yaw 180 matches the Y that Update's target rotation uses, so the first Lerp doesn't
        // swing the model around.
        shipTransform.localRotation = Quaternion.Euler(new Vector3(0f,180f,0f));
        Debug.Log("Ship Transform " + shipTransform.eulerAngles);
        transform.rotation = Quaternion.Euler(Vector3.zero);
        transform.position = startPosition;
        shipRigidBody.velocity = Vector3.zero;
        shipRigidBody.angularVelocity = Vector3.zero;
        shipRigidBody.isKinematic = false;
        shipTransform.gameObject.SetActive(true);
        // Running kill-sequence tweens are killed first so they don't overwrite the camera pose
        // restored below. StopCoroutine with a string stops only coroutines started by that name.
        cameraTransform.DOKill(); 
        cameraTransform.parent.DOKill();
        StopCoroutine("CameraAnimation");

        cameraTransform.parent.localPosition = cachedCamPos;
        cameraTransform.localPosition = Vector3.zero;
        cameraTransform.parent.localEulerAngles = Vector3.zero;
        boxCollider.enabled = true;
        // Re-enables the camera children that KillShip hid.
        for (int i = 0; i<cameraTransform.childCount; i++) {
            cameraTransform.GetChild(i).gameObject.SetActive(true);
        }
        windFx.Play(true);
    }

    void Start() {
    }

    void Update() {
        // After a kill, only the look-at and the blur shutdown run. Steering, timers and quests
        // pause until PlaybackExplosion clears isGameOver.
        if (isGameOver) {
            DoLookAt();
            radialBlur.enabled = false;
            screenOverlay.enabled = false;
            return;
        }

        // clampRotation resets to 0 each frame, so the ship levels out unless a turn is held.
        currentTurn = 0;
        clampRotation = 0f;
        if(Mathf.Abs(turnDirection) > deadZone){
            currentTurn = turnDirection;
        }

        // Left and right mean partial input strictly between 0 and ±1, and max rotation means
        // |input| ≥ 0.99. Input 0.5 sets only isTurnRight, while 1.0 sets only isMaxRotaion.
        isTurnLeft = currentTurn > -1f && currentTurn < 0 ? true : false;
        isTurnRight = currentTurn > 0f && currentTurn < 1f? true : false;
        isMaxRotaion = currentTurn <= -0.99f || currentTurn >= 0.99f ? true : false;

        Vector3 currentShipRotation = shipTransform.localRotation.eulerAngles;
        // Euler Z of -310 is the same roll as +50, and 310 the same as -50, so the ship banks 50
        // degrees against the steer direction's sign.
        if(currentTurn != 0f){
            if(currentTurn > 0f) {
                clampRotation = -310f;
            }else if(currentTurn < 0f) {
                clampRotation = 310f;
            }
        }
        
        // Boost expiry restores cruising speed, pitch and field of view. With the booster reward,
        // boostDuration is reset from the model, which undoes the doubling done by
        // PerformHeadStart.
        if (startBoost && boostTime + boostDuration < Time.time) {
            speed = cachedSpeed;
            DOTween.To(()=> rotationLanding, x=> rotationLanding = x,0f,0.5f);
            startBoost = false;
            Camera.main.DOFieldOfView(camFieldOfView, 1f);
            if (MonoSingleton<DailyRewardManager>.Instance.useBooster) {
                boostDuration = shipModel.boostShipDuration;
            }
        }

        // This check is skipped while warping, so invincibility can't lapse mid-warp. The effect
        // stops 1.3 seconds before expiry as a visible warning, and the collider comes back at
        // expiry.
        if (isInvincible && !WarpPoint.isWarping) {
            if (invincibleTime + invincibleDuration - Time.time < 1.3f) {
                invincibleFX.Stop();
            }
            if (invincibleTime + invincibleDuration < Time.time) {
                boxCollider.enabled = true;
                isInvincible = false;
                if (MonoSingleton<DailyRewardManager>.Instance.useBooster) {
                    invincibleDuration = shipModel.invincibleDuration;
                }
            }
        }

        // Same countdown as invincibility, but it keeps running during a warp.
        if (isMagnet) {
            if (magnetTime + magnetDuration - Time.time < 1.3f) {
                magnetFX.Stop();
            }
            if (magnetTime + magnetDuration < Time.time) {
                isMagnet = false;
            }
        }
        // Holding full lock for turnInterval (2 s) requests a roll. Dropping below full lock
        // restarts the count.
        if(isMaxRotaion){
            StartTurnTime();
        }else{
            turnTime = 0f;
        }

        // Once a roll is pending and the input leaves full lock, 460 or 410 degrees are added to
        // the roll over 0.5 s, a full spin plus an overshoot. turnStatus takes priority over the
        // left and right flags, and with none of them set the degree stays 0.
        if(!isMaxRotaion && startRotate){
            float degree = 0f;
            if(turnStatus == 2){
                degree = 460f;

            }else if(turnStatus == 1){
                degree = -460f;
            }else if(isTurnRight){
                degree = -410f;
            }else if(isTurnLeft){
                degree = 410f;
            }
            Debug.Log("Stop Rotate " + degree);
            Vector3 newRotation = new Vector3(currentShipRotation.x, 180f, currentShipRotation.z + degree);
            shipTransform.DOLocalRotate(newRotation, 0.5f, RotateMode.LocalAxisAdd).OnComplete(()=>{
                stopRotate = false;
                clampRotation = currentShipRotation.z;
            });
            startRotate = false;
            stopRotate = true;
        }

        // Each frame blends toward pitch rotationLanding, yaw 180 and roll clampRotation. The
        // factor uses the fixed step, so at 0.02 it covers 10% of the gap per rendered frame.
        Vector3 shipRotation = new Vector3(rotationLanding, 180f, clampRotation);
        shipTransform.localRotation = Quaternion.Lerp(shipTransform.localRotation, Quaternion.Euler(shipRotation), Time.fixedDeltaTime *5f);

        // The camera tilts 3 degrees per unit of input, opposite in sign to the steer. This is
        // world rotation, not local.
        Vector3 cameraRotation = new Vector3(0f, 0f, currentTurn * -3f);
        cameraTransform.rotation = Quaternion.Lerp(cameraTransform.rotation, Quaternion.Euler(cameraRotation), Time.deltaTime * 5f);

        // Q kills the ship with no collision, so GetKillShipSequence falls back to direction 20. K
        // replays the orb effect.
        if (Input.GetKeyDown(KeyCode.Q)) {
            KillShip(null);
        }
        if (Input.GetKeyDown(KeyCode.K)) {
            PlayOrbExplosion();
        }

        CheckQuest();
        
        if(SettingsController.EnableBlur){
            // The target blur width is 0.3 only when speed equals exactly 600, otherwise 0.6. Each
            // frame it eases toward the target at 2 × deltaTime.
            float blurWidth = speed == 600f ? 0.3f : 0.6f;
            if(isGameOver){
                blurWidth = 0f;
            }
            radialBlur.blurWidth = Mathf.Lerp(radialBlur.blurWidth, blurWidth, Time.deltaTime*2f);
        }
    }

    private float miss;
    /// <summary>
    /// Ground probing runs in order. A ramp within hoverHeight triggers Jump, which is a no-op
    /// mid-jump. A floor or floating floor applies a spring force instead. With no ground hit,
    /// gravity is added unless the ship is hanging.
    /// </summary>
    void FixedUpdate() {

        if (isGameOver) {
            return;
        }

        if (shipRigidBody) {
            RaycastHit hit;
            Vector3 vel = shipRigidBody.velocity;

            if (Physics.Raycast(transform.position, -Vector3.up, out hit, hoverHeight, rampLayer)){
                Jump();
            }else if (Physics.Raycast(transform.position, -Vector3.up, out hit, hoverHeight, floorLayer | floatingFloorLayer)) {

                // The spring grows as the ship sinks. With hoverHeight 10 and a hit at 4, the
                // factor is (10 - 4) / 10 = 0.6, giving 0.6 × hoverForce upward acceleration.
                float proportionalHeight = (hoverHeight - hit.distance) / hoverHeight;
                Vector3 appliedHoverForce = Vector3.up * proportionalHeight * hoverForce;

                // When landing from a jump or leaving a hang, the upward speed is set instead of
                // adding force. With hoverHeight 10, vel.y becomes 5.
                if (isJumping && isGoingDown || isHanging) {
                    isGoingDown = false;
                    isHanging = false;
                    vel.y = hoverHeight - 5 ;
                    rotationLanding = 0f;
                }else {
                    shipRigidBody.AddRelativeForce(appliedHoverForce, ForceMode.Acceleration);
                }
                isJumping = false;

            }else if (!isHanging) {
                // Gravity is scaled by 50 per step. With gravity -9.81, a 0.02 step and timeScale
                // 1, vel.y drops by 9.81 each step.
                vel.y += Physics.gravity.y * Time.fixedDeltaTime * Time.timeScale * 50f;
            }

            // The combined mask above also matches floating floors, so this test repeats that hit
            // and may add a second hover force in the same step. Any hit here marks the ship as
            // hanging.
            if (Physics.Raycast(transform.position, -Vector3.up, out hit, hoverHeight, floatingFloorLayer)) {
                if (!isHanging) {
                    isHanging = true;
                }
                float proportionalHeight = (hoverHeight - hit.distance) / hoverHeight;
                Vector3 appliedHoverForce = Vector3.up * proportionalHeight * hoverForce;

                if (isJumping && isGoingDown) {
                    isJumping = false;
                    isGoingDown = false;
                    vel.y = hoverHeight;
                } else {
                    shipRigidBody.AddRelativeForce(appliedHoverForce, ForceMode.Acceleration);
                }
                rotationLanding = 0f;
            }else if(!Physics.Raycast(transform.position, -Vector3.up, out hit, 120f, floatingFloorLayer)) {
                if (isHanging) {
                    isGoingDown = true;
                    isHanging = false;
                    isLanding = false;
                }
            }else{
                vel.y += Physics.gravity.y * Time.fixedDeltaTime * Time.timeScale * 60f;
            }

            // Pitch clears whenever no regular floor lies within jumpHeight.
            if (!Physics.Raycast(transform.position, -Vector3.up, out hit, jumpHeight, floorLayer)) {
                rotationLanding = 0f;
            }

            AutoFire();

            // Side rays of 20 units test layer bit 10, the same index OnCollisionEnter treats as
            // deadly. isNearMiss latches, so one pass counts once until both rays miss. The
            // mission message fires only when the count equals the target exactly.
            if (Physics.Raycast(transform.position, Vector3.right, 20f, 1 << 10) || Physics.Raycast(transform.position, -Vector3.right, 20f, 1 << 10)) {
                if (!isNearMiss) {
                    AudioManager.Play("NearMiss3", "SFX_Battle");
                    spotLight.gameObject.SetActive(false);
                    ingameController.DisplayStatusInfo(PowerupType.NearMiss);
                    nearMissCount++;
                    miss++;
                    GameManager.nearMiss = nearMissCount;
                    if (GameManager.nearMiss == ingameController.inGameStateController.targetNearMiss) {
                        Messenger.Send<GameEventTags>(GameEventTags.ONCOMPLETEDMISSION, new object[]{ MissionType.NearMiss, GameManager.nearMiss });
                    }
                    isNearMiss = true;
                }
            } else {
                isNearMiss = false;
                spotLight.gameObject.SetActive(false);
            }

            // While boosting, steering runs at its cap. Without input, it drops to baseline and
            // the ramp resets. While held, each step adds accelerationRate × pressTime × 2: with a
            // 0.02 step and rate 250, the first step adds 10, the second 20 and the third 30,
            // until clamped.
            if (startBoost) {
                turnSpeed = maxTurnSpeed;
            } else if (currentTurn == 0) {
                turnSpeed = cachedTurnSpeed;
                pressTime = 0f;
                accelerationRate = 250f;
            } else {
                pressTime += Time.fixedDeltaTime*Time.timeScale;
                turnSpeed += accelerationRate * pressTime * 2f;
                turnSpeed = Mathf.Clamp(turnSpeed, 0f, maxTurnSpeed);
           }

            // Disabling control zeroes the steering target only after turnSpeed is computed.
            if (!enableControl) {
                currentTurn = 0f;
            }

            float steeringVelocityX = turnSpeed * currentTurn;
            // Forward speed is rebuilt each step rather than accumulated. Speed 600 with a 0.02
            // step and timeScale 1 gives 600, plus the model's additionalSpeed.
            vel.z = shipModel.additionalSpeed + speed * Time.fixedDeltaTime * Time.timeScale * 50f;
            vel.x = Mathf.Lerp(vel.x, steeringVelocityX, Time.fixedDeltaTime * Time.timeScale * 4f);
            
            // Hard floor at y = 5. Vertical speed is cleared so gravity doesn't drive the ship
            // below it.
            if (transform.position.y < 5) {
                transform.position = new Vector3(transform.position.x, 5, transform.position.z);
                vel.y = 0;
            }
            shipRigidBody.velocity = vel;
            // Rigidbody rotation is pulled back toward identity at 10 × fixed step.
            shipRigidBody.rotation = Quaternion.Lerp(shipRigidBody.rotation, Quaternion.Euler(Vector3.zero),
                                                     Time.fixedDeltaTime * Time.timeScale * 10f);
        }
    }

    void OnPause(params object[] args){
        // args[0] must be a bool. Unpausing restarts the loop only when none is held, so repeated
        // unpause calls keep a single source.
        bool pause = (bool)args[0];
        if(pause){
            if(thurstSFX != null){
                thurstSFX.Stop();
                thurstSFX = null;
            }
        }else{
            if (thurstSFX == null) {
                thurstSFX = AudioManager.Play("Thrusters","SFX_Battle",true,0.15f);
            }
        }
    }

    /// <summary>
    /// Called from Update, so deltaTime here is the frame time. The timer is held while a roll is
    /// already pending.
    /// </summary>
    void StartTurnTime(){
        if(!startRotate){
            turnTime += Time.deltaTime;
            if(turnTime >= turnInterval){
                Debug.Log("Start");
                startRotate = true;
                turnTime = 0f;
            }
        }
    }
        
    /// <summary>
    /// Runs every physics step with a radius-10 sphere cast reaching 1000 units ahead on
    /// enemyLayer. A new firing coroutine starts only on the step a target first appears. The HUD
    /// update with false repeats every step that nothing is found, and clearing isAutoFire ends the
    /// coroutine's second loop.
    /// </summary>
    void AutoFire(){
        RaycastHit hit;
        if (Physics.SphereCast(transform.position,10f,transform.forward,out hit,1000f, enemyLayer)) {
            if(!isAutoFire){
                GameManager.shots++;
                isAutoFire = true;
                hideHUD = true;
                ingameController.inGameStateController.DisplayTargetHUD(hit.transform.position,true);
                // A target found again within a firing interval replaces the last firing coroutine.
                if (autoFire != null) {
                    StopCoroutine(autoFire);
                }
                autoFire = StartAutoFire(hit.transform);
                StartCoroutine(autoFire);
            }
        }else{
            isAutoFire = false;
            autoFireTime = 0;
            ingameController.inGameStateController.DisplayTargetHUD(shipTransform.position,false);
        }
    }

    IEnumerator StartAutoFire(Transform enemyPos){
        // The missile reward slows firing to one shot per 3 s. With 0.1, the opening burst fires
        // at about 0, 0.1 and 0.2 s, while with 3 it fires once before leaving the burst loop.
        float interval = MonoSingleton<DailyRewardManager>.Instance.useMissile ? 3f : 0.1f;
        yield return Yielders.Get(0.01f);
        
        float time = 0f;
        while(time < 0.3f){
            ingameController.shipController.Fire(enemyPos);
            yield return Yielders.Get(interval);
            time += interval;
        }

        // After the burst, one more interval passes, then firing continues each interval while
        // AutoFire keeps isAutoFire true. The target transform is the one captured at detection.
        yield return Yielders.Get(interval);
        while(isAutoFire){        
            ingameController.shipController.Fire(enemyPos);
            yield return Yielders.Get(interval);
        }
    }
    
    /// <summary>
    /// Stores raw input for Update and FixedUpdate. The speed argument is not read. turnSpeed drops
    /// back to baseline on every call, and any non-zero status counts as turning.
    /// </summary>
    public void Turn(float direction, float speed, int status) {
        turnDirection = direction;
        turnStatus = status;
        turnSpeed = cachedTurnSpeed;
        isTurning = status == 0 ? false : true;
        // On quest 0, any turn made while control is enabled marks the quest as not completed.
        if(MonoSingleton<QuestManager>.Instance.questID == 0 &&
           enableControl && turnStatus != 0){
            GameManager.hasCompletedQuest = false;
        }
    }

    /// <summary>
    /// Boost raises speed until Update sees boostTime + boostDuration pass. While warping, the
    /// camera changes are skipped because the warp already drives the field of view.
    /// </summary>
    public void Boost() {
        startBoost = true;
        boostTime = Time.time;
        speed = boostSpeed;
        if (!WarpPoint.isWarping) {
            Camera.main.DOKill();
            Camera.main.DOFieldOfView(125, 0.3f);
            Camera.main.DOShakeRotation(boostDuration, new Vector3(1.1f,1.1f,0f), 8, 90f);
        }
        boostFX.Play();
        DOTween.To(()=> rotationLanding, x=> rotationLanding = x,8f,0.5f);
        Sequence s = DOTween.Sequence();

        ingameController.DisplayStatusInfo(PowerupType.Boost);
        GameManager.boosterCount++;
        if (MonoSingleton<QuestManager>.Instance.questID == 1 || MonoSingleton<QuestManager>.Instance.questID == 7) {
            if (GameManager.hasBoosted == false) {
                GameManager.hasBoosted = true;
            }
        }
    }

    public void JumpPowerUp() {
    }

    /// <summary>
    /// Disabling the collider stops OnCollisionEnter from seeing deadly layers. overrideTime only
    /// changes the amount added to GameManager.invincibilityTime, since Update's expiry check uses
    /// invincibleDuration.
    /// </summary>
    public void Invincible(float overrideTime = -1, bool playVFX = true) {
        invincibleTime = Time.time;
        boxCollider.enabled = false;
        isInvincible = true;
        invincibleFX.Play(playVFX);
        ingameController.DisplayStatusInfo(PowerupType.Invincible);
        overrideTime = overrideTime > 0f ? overrideTime : invincibleDuration;
        GameManager.invincibilityTime += overrideTime;
        GameManager.invincibilityCount++;
    }

    /// <summary>
    /// The message carries magnetDuration for listeners. Update's expiry check uses the same value.
    /// </summary>
    public void Magnet() {
        magnetTime = Time.time;
        Messenger.Send<GameEventTags>(GameEventTags.ACTIVATEMAGNET, new object[]{ true, magnetDuration });
        isMagnet = true;
        magnetFX.Play(true);
        ingameController.DisplayStatusInfo(PowerupType.Magnet);
        GameManager.magnetCount++;
    }

    /// <summary>
    /// Only one jump can be active, and landing in FixedUpdate clears isJumping.
    /// </summary>
    public void Jump() {
        if (isJumping) {
            return;
        }
        shipRigidBody.AddRelativeForce(Vector3.up * jumpForce,ForceMode.Impulse);
        rotationLanding = 10f;
        isJumping = true;
        jumpCount++;
        GameManager.jumpCount = jumpCount;
        playerData.totalJumps++;  
        if (GameManager.jumpCount == ingameController.inGameStateController.targetJump) {
            Messenger.Send<GameEventTags>(GameEventTags.ONCOMPLETEDMISSION, new object[]{ MissionType.Jump, jumpCount });
        }
        // Each jump adds jumpCount × jumpHeight. With jumpHeight 20, the first three jumps add 20,
        // 40 and 60.
        GameManager.jumpHeight += jumpCount * jumpHeight;
        Debug.Log("jumping");
    }


    public void Fire() {
        if (!enableControl) {
            return;
        }
        fireFX.Play();
    }

    public Vector3 GetProjectilePos() {
        return fireFX.transform.position;
    }

    /// <summary>
    /// Each system is cleared before Play, so a retrigger restarts from zero instead of layering on
    /// live particles.
    /// </summary>
    public void PlayOrbExplosion() {
        orbFX.Stop();
        orbFX.Clear();
        orbFX.Play();
        orbFXExplode.Clear();
        orbFXExplode.Stop();
        orbFXExplode.Play();
    }

    public void IncreaseSpeed(float value) {

    }

    public void IncreaseTurnSpeed(float value) {

    }


    /// <summary>
    /// A head start doubles boostDuration and gives invincibility the same length. With a 3 s
    /// boost, both last 6 s. The booster reward restores boostDuration when the boost expires.
    /// </summary>
    public void PerformHeadStart(){
        boostDuration *= 2f;
        invincibleDuration = boostDuration;
        Boost();
        Invincible();
    }

    /// <summary>
    /// Layers 10 and 21 kill the ship. Layer 16 is the same index as rampLayer and triggers a jump.
    /// Invincibility disables the collider, so neither fires then.
    /// </summary>
    void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.layer == 10 ||
            collision.gameObject.layer == 21) {
            KillShip(collision);
        }else if(collision.gameObject.layer == 16) {
                Jump();
        }

    }

    /// <summary>
    /// The isGameOver guard makes repeat kills no-ops. A rewind still in progress is stopped first,
    /// and the body turns kinematic so physics stops moving it while the sequence animates the
    /// camera.
    /// </summary>
    private void KillShip(Collision collision) {
        if (isGameOver == false) {
            StopCoroutine("PlaybackExplosion");
            windFx.Stop(true);
            isGameOver = true;
            hitCollision = collision;
            for (int i = 0; i < cameraTransform.childCount; i++) {
                cameraTransform.GetChild(i).gameObject.SetActive(false);
            }
            invincibleFX.Stop(true);
            magnetFX.Stop(true);
            spotLight.gameObject.SetActive(false);
            shipRigidBody.isKinematic = true;
            shipRigidBody.DORotate(Vector3.zero, 0f);
            explosion.transform.position = transform.position;
            Camera.main.fieldOfView = camFieldOfView;
            (Bingo.Talrorex.StateMachineController.root as GameStateMachineController).Blink(0.1f, 0.5f);
            (Bingo.Talrorex.StateMachineController.root as GameStateMachineController).ShowMovieLine(0.5f);
            Messenger.Send<GameEventTags>(GameEventTags.GAMEOVER, new object[]{ true });
            Messenger.Send<GameEventTags>(GameEventTags.ONGAMESTARTED,new object[]{ false, false });
            GameManager.nearMiss = nearMissCount;
            GameManager.jumpCount = jumpCount;
            // The near-miss record is updated only when this run beats it.
            if (nearMissCount > playerData.maxNearMiss) {
                playerData.maxNearMiss = nearMissCount;
            }
            enableControl = false;
            GetKillShipSequence().Play();
        }
    }

    private Sequence GetKillShipSequence(){
        // The camera swings toward the side of the first contact point relative to the hit
        // object's centre: +20 if the point lies to its right, -20 otherwise. With no collision it
        // defaults to 20.
        float direction = 20f;
        if (hitCollision != null) {
            direction = hitCollision.contacts[0].point.x > hitCollision.transform.position.x ? 20f : -20f;
        }
        AudioSource clip = AudioManager.Allocate("Fall", "SFX_Main", true);
        // The explosion, a 1 s shake and a 0.2 s pull-back start at 0, and a 5 s side sweep starts
        // at 0.15. After 0.5 s the ship hides and the thrusters stop. The final callback is
        // appended after the longest insert, so SHOWCONTINUE is sent about 5.15 s in.
        Sequence s = DOTween.Sequence();
        s.AppendCallback(()=>{ 
            explosion.Play(true);
        }).AppendInterval(0.5f).AppendCallback(()=>{ 
            clip.Play();
            thurstSFX.Stop();
            thurstSFX = null;
            shipRigidBody.velocity = Vector3.zero;
            shipTransform.gameObject.SetActive(false);
        }).Insert(0f, Camera.main.DOShakePosition(1f, 2f, 50, 90f)).Insert(0f, cameraTransform.parent.DOLocalMoveZ(-30f, 0.2f).SetEase(Ease.OutQuint)).Insert(0.15f, cameraTransform.parent.DOLocalMove(
            new Vector3(direction,cameraTransform.localPosition.y,shipTransform.localPosition.z - 30f), 5f).SetEase(Ease.OutQuint)).AppendCallback(()=>{
            Messenger.Send<GameEventTags>(GameEventTags.SHOWCONTINUE, new object[]{ true });
        });
        return s;
    }

    private void DoLookAt() {
        // Runs each game-over frame so the camera keeps facing the hidden ship while the sequence
        // moves it.
        cameraTransform.parent.LookAt(shipTransform.position, Vector3.up);
    }

    public void ContinueGame() {
        // Started by name so that KillShip and this method can stop it by the same string.
        StopCoroutine("PlaybackExplosion");
        StartCoroutine("PlaybackExplosion");
    }

    /// <summary>
    /// Rewinds the explosion by simulating from its current time back to zero, one step per frame.
    /// Starting at 2.0 s, 34 steps of 0.05 reach 0.3. Below 0.3 the ship reappears and steps shrink
    /// to 0.008, slowing the finish. Control, physics, sound and enemy spawning resume, and a
    /// second Invincible call starts a fresh window from the end.
    /// </summary>
    IEnumerator PlaybackExplosion() {
        explosion.Clear(true);
        float time = explosion.time;
        float interval = 0.05f;
        cameraTransform.parent.DOLocalMove(cachedCamPos, 1.8f);
        AudioManager.Play("FallReverse","SFX_Battle");
        while (time > 0f) {
            time -= interval;
            explosion.Simulate(time, true);
            if (time < 0.3f && shipTransform.gameObject.activeSelf == false) {
                interval = 0.008f;
                shipTransform.gameObject.SetActive(true);
                Invincible();
            }
            yield return null;
        }
        shipRigidBody.velocity = Vector3.zero;
        shipRigidBody.angularVelocity = Vector3.zero;
        isGameOver = false;
        explosion.Stop(true);
        enableControl = true;
        Messenger.Send<GameEventTags>(GameEventTags.ONGAMESTARTED, new object[]{ true, true });
        Messenger.Send<RecordEvent>(RecordEvent.RESUMERECORD, new object[]{});
        ingameController.IsContinue = false;
        ingameController.enemyController.SpawnEnemy(true);
        thurstSFX = AudioManager.Play("Thrusters","SFX_Battle", true, 0.15f);
        ingameController.inGameStateController.ResumeBGM();
        shipRigidBody.isKinematic = false;
        windFx.Play(true);
        Invincible();
        radialBlur.enabled = SettingsController.EnableBlur;
        screenOverlay.enabled = SettingsController.EnableBlur;
    }

    bool sector1Cleared = false;
    bool sector2Cleared = false;
    bool sector3Cleared = false;
    bool sector4Cleared = false;
    bool sector5Cleared = false;
    /// <summary>
    /// Evaluated every active frame. Quest 5 clears five sectors in order, each needing three near
    /// misses counted in miss while GameManager.sector matches. miss resets after each clear. Once
    /// hasCompletedQuest is true, no branch re-evaluates it.
    /// </summary>
    void CheckQuest() {
        if (MonoSingleton<QuestManager>.Instance.questID == 5 && !GameManager.hasCompletedQuest) {
            if (!sector1Cleared) {
                if (isNearMiss) {
                    sector1Cleared = GameManager.sector == 1 && miss >= 3;
                }
                if (sector1Cleared) {
                    miss = 0;
                }
            }

            if (sector1Cleared && !sector2Cleared) {
                if (isNearMiss) {
                    sector2Cleared = GameManager.sector == 2 && miss >= 3;
                }
                if (sector2Cleared) {
                    miss = 0;
                }
            }

            if (sector1Cleared && sector2Cleared && !sector3Cleared) {
                if (isNearMiss) {
                    sector3Cleared = GameManager.sector == 3 && miss >= 3;
                }
                if (sector3Cleared) {
                    miss = 0;
                }
            }

            if (sector1Cleared && sector2Cleared && sector3Cleared && !sector4Cleared) {
                if (isNearMiss) {
                    sector4Cleared = GameManager.sector == 4 && miss >= 3;
                }
                if (sector4Cleared) {
                    miss = 0;
                }
            }

            if (sector1Cleared && sector2Cleared && sector3Cleared && sector4Cleared && !sector5Cleared) {
                if (isNearMiss) {
                    sector5Cleared = GameManager.sector == 5 && miss >= 3;
                }
                if (sector5Cleared) {
                    miss = 0;
                }
            }

            GameManager.hasCompletedQuest = sector1Cleared && sector2Cleared && sector3Cleared && sector4Cleared && sector5Cleared ? true : false;
        }
        
        if (MonoSingleton<QuestManager>.Instance.questID == 11 && !GameManager.hasCompletedQuest) {
            // Quest 11 needs invincibility, boost and magnet active on the same frame.
            GameManager.hasCompletedQuest = isInvincible && startBoost && isMagnet ? true : false;
        }

        GameManager.isUsingMagnet = isMagnet;

        if (MonoSingleton<QuestManager>.Instance.questID == 19 && !GameManager.hasCompletedQuest) {
            // isKilled is cleared every frame below, so only a kill flagged since the previous
            // frame counts toward quest 19, and only while airborne.
            if (isJumping && GameManager.isKilled) {
                GameManager.hasCompletedQuest = true;
            }
        }
        GameManager.isKilled = false;

        if (MonoSingleton<QuestManager>.Instance.questID == 20 && !GameManager.hasCompletedQuest) {
            // Quest 20 completes when kills equals enemyCount, and is re-evaluated each frame
            // until it does.
            GameManager.hasCompletedQuest = GameManager.kills == GameManager.enemyCount ? true : false;
        }
    }

    public void WarpShip() {
        StartCoroutine(WarpShipIEnum());
    }

    IEnumerator WarpShipIEnum() {
        float t = 0f;
        // The boost is a velocity, added to vel.z in FixedUpdate. With warpDistance 5000, z 1000
        // and warpDuration 4, len is 4000 and 1000 is added. Past the end, the coroutine exits
        // before touching any state.
        float len = WarpPoint.warpDistance - transform.position.z;
        float maxSpeed = len/WarpPoint.warpDuration;
        if(len <= 0f) yield break;
        WarpPoint.isWarping = true;
        boxCollider.enabled = !WarpPoint.isWarping;
        WarpPoint.StartWarp();
        WarpFx.Play();
        warpSound.pitch = 0.75f;
        warpSound.Play();
        WarpCamera(true);
        Camera.main.DOKill();
        Camera.main.DOFieldOfView(150f, 0.3f);

        while(transform.position.z < WarpPoint.warpDistance){
            shipModel.additionalSpeed = maxSpeed;
            yield return new WaitForEndOfFrame();
        }
        WarpFx.Stop();
        WarpCamera(false);
        WarpPoint.EndWarp();

        Camera.main.DOKill();
        Camera.main.DOFieldOfView(camFieldOfView, 2f);
        float slowDur = 2f;
        // Over 2 s, additionalSpeed is lerped from its current value with t / slowDur. The start
        // point moves each frame, so it decays faster than linearly. The collider stays off for 2
        // more seconds after that.
        while(t < slowDur){
            t += Time.deltaTime;
            shipModel.additionalSpeed = Mathf.Lerp(shipModel.additionalSpeed ,0f, t/slowDur);
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(2f);
        Camera.main.DOKill();
        Camera.main.DOFieldOfView(camFieldOfView, 2f);
        shipModel.additionalSpeed = 0f;
        WarpPoint.isWarping = false;
        boxCollider.enabled = !WarpPoint.isWarping;
    }

    void WarpCamera(bool value){
        // Swaps between the warp culling mask and the original.
        if(!value){
            playerCamera.cullingMask = originalMask;
        }else{
            playerCamera.cullingMask = layerMask;
        }
    }
}
