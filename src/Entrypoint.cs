/*
 * Plays one tween, picked by the animation field, on this object either at Start or when the ship
 * transform comes within a set distance of it. Start caches the ship transform from the current
 * in-game state machine and the object's starting pose. Reset restores that pose once the ship is
 * more than 1100 units past it. The left and right rotations end by shaking the main camera and
 * playing an impact sound.
 */
using UnityEngine;
using Bingo;
using DG.Tweening;

public class EntryPoint : MonoBehaviour {
    public EntryAnimation animation;
    public Vector3 movePos;
    public bool animateOnStart;

    private Transform _shipTransform, _transform;
    private bool isAnimating;

    private Vector3 initPos;
    private Quaternion initRotation;
    private Vector3 initScale;

    private float maxDistance, minDistance, rotationTime;

    void Start() {       
        _transform = transform;
        _shipTransform = (Bingo.Talrorex.StateMachineController.current as InGameStateMachineController).shipController.shipWorld;

        initPos = _transform.localPosition;
        initRotation = _transform.rotation;
        initScale = _transform.localScale;

        maxDistance = 1400;
        minDistance = 1100;
        rotationTime = 0.8f;

        if(animateOnStart) {
            PerformAnimation();
        }
    }

    void Reset() {
        _transform.localPosition = initPos;
        _transform.rotation = initRotation;
        _transform.localScale = initScale;
    }

	void Update () {
        if (animateOnStart)
            return;
        if (_shipTransform.position.z > _transform.position.z + 1100) {            
            Reset();
        }
        
        // Triggers while the object is 1100 to 1400 ahead of the ship, e.g. for an object at
        // z=5000, when the ship is at z 3600..3900; isAnimating blocks a repeat until
        // OnCompleteAnimation clears it.
        if ((_transform.position.z - _shipTransform.position.z) <= maxDistance) {
            if((_transform.position.z - _shipTransform.position.z) >= minDistance && !isAnimating) {
                PerformAnimation();
                isAnimating = true;
            }     
        }
    }

    void PerformAnimation() {
        switch(animation) {
            case EntryAnimation.RotateAround:
                RotateAround();
                break;
            case EntryAnimation.RotateLeft:
                RotateLeft();
                break;
            case EntryAnimation.RotateRight:
                RotateRight();
                break;
            case EntryAnimation.RotateToZero:
                RotateToZero();
                break;
            case EntryAnimation.MoveTo:
                MoveTo(movePos);
                break;
        }
    }

    void RotateAround() {
        // Loops forever, so OnCompleteAnimation is never called and isAnimating stays set.
        transform.DOLocalRotate(new Vector3(0, 0, 180), 2.2f).SetLoops(-1);
    }

    void RotateLeft() {
        transform.DOLocalRotate(new Vector3(0, 0, 90), rotationTime).SetEase(Ease.Linear).OnComplete(() => OnCompleteAnimation());
    }

    void RotateRight() {
        transform.DOLocalRotate(new Vector3(0, 0, -90), rotationTime).SetEase(Ease.Linear).OnComplete(() => OnCompleteAnimation());
    }

    void RotateToZero() {
        transform.DOLocalRotate(new Vector3(0, 0, 0), 0.3f).SetDelay(0.8f).SetEase(Ease.Linear).OnComplete(()=> {
            OnCompleteAnimation(false);
        });
    }

    void MoveTo(Vector3 pos) {
        // Swings between the start position and pos every 3 s, forever, with no completion
        // callback.
        transform.DOLocalMove(pos, 3).SetLoops(-1, LoopType.Yoyo);
    }

    void OnCompleteAnimation(bool shakeCam = true) {
        isAnimating = false;
        if(shakeCam) {
            // Killing earlier camera tweens first stops shakes from stacking.
            Camera.main.DOKill();
            Camera.main.DOShakeRotation(0.5f, new Vector3(2, 2, 0), 10, 90);
            AudioManager.Play("ObstacleImpact1", SOUND.SFX_BATTLE, false, 0.1f);
        }        
    }
}
