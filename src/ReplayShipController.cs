/*
 * Drives a ship's visual effects: the tail glow tint, the trail, the explosion and a hidden mode.
 * Awake finds the child parts by name and tints the flare and shine through property blocks.
 * Entering a layer-29 trigger hides the ship, which tints the trail and runs a flicker coroutine
 * until isHidden clears. On each sector-change message, a hidden ship stays hidden only while its
 * z is below WarpPoint.warpDistance.
 */
using UnityEngine;
using System.Collections;
using Bingo;

public class ReplayShipController : Controller {

	public Color shipColor;
	public Color hiddenColor;

	[HideInInspector]
	public bool isHidden{get;private set;}

	Transform _shipChildTransform;
	public Transform shipChildTransform {
		// Looked up once, on first access, as the first child of this object.
		get { return _shipChildTransform ?? (_shipChildTransform = transform.GetChild(0)); }
	}

	Transform _shipTransform;
	public Transform shipTransform {
		get { return _shipTransform ?? (_shipTransform = transform); }
	}

	public override void Awake ()
	{
		base.Awake();
			
		// Property blocks set the tint per renderer without changing the shared materials.
		flareMat = new MaterialPropertyBlock();
		ShineMat = new MaterialPropertyBlock();
		explosion = transform.FindChild("Explosion").GetComponent<ParticleSystem>();
		trail = transform.FindChild("Trail").GetComponent<TrailRenderer>();
		
		flareMat.SetColor("_TintColor", shipColor);
		ShineMat.SetColor("_TintColor", shipColor);
		// Reading trail.material gives this renderer its own material instance, so later tint
		// changes affect only this ship's trail.
		trailMat = trail.material;
		transform.GetChild(0).FindChild("Tail Glow/Flare").gameObject.GetComponent<ParticleSystemRenderer>().SetPropertyBlock(flareMat);
		transform.GetChild(0).FindChild("Tail Glow/Shine").gameObject.GetComponent<ParticleSystemRenderer>().SetPropertyBlock(ShineMat);

		Messenger.AddListener<GameEventTags>(GameEventTags.ONCHANGESECTOR,CheckPosition);
	}

	public void ResetTrail(bool reset) {
		// A time of zero empties the trail, and 5 seconds gives it its length back.
		trail.time = reset ? 0 : 5f;
	}
	
	public void Reset() {
		ResetTrail(true);
		shipChildTransform.gameObject.SetActive(false);
		shipTransform.position = new Vector3(0, 0, -2000);
	}
	
	public void PlayExplosion() {
		explosion.transform.position = shipTransform.position;
		explosion.Play();
		shipChildTransform.gameObject.SetActive(false);
	}
	
	public void SetHidden (bool value) {
		isHidden = value;
		
		if (!value) {
			SetTrailColor(Color.white);
		} else {
			SetTrailColor(hiddenColor);
			
			StopCoroutine(HiddenGlow());
			StartCoroutine(HiddenGlow());
		}
	}

	void CheckPosition(params object[] args){
		
		if(isHidden){
			// Once z reaches warpDistance this passes false, which restores a white trail and ends
			// HiddenGlow's loop.
			SetHidden(transform.position.z < WarpPoint.warpDistance);
		}
	}
	
	MaterialPropertyBlock flareMat;
	MaterialPropertyBlock ShineMat;
	Material trailMat;
	void SetTrailColor (Color c) {
		trailMat.SetColor("_TintColor", c);
	}
	
	ParticleSystem explosion;
	TrailRenderer trail;
	
	void OnTriggerEnter (Collider c) {
		if (c.gameObject.layer == 29) {
			SetHidden(true);
		}
	}

	float flickerSpeed = 5f;
	[HideInInspector]
	public Transform leftPivot, rightPivot;

	IEnumerator HiddenGlow () {
		Color lowColor = Color.black;
		
		while (isHidden) {
			// The absolute sine of time times 5 sweeps from 0 to 1 and back about 1.6 times per
			// second, so the trail fades between black and hiddenColor. The time used ignores the
			// time scale.
			Color c = Color.Lerp(lowColor, hiddenColor, Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * flickerSpeed)));
			trailMat.SetColor("_TintColor", c);
			yield return new WaitForEndOfFrame();
		}
	}
}
