/*
 * Opens a two-part exit gate when a collider on layer 12 enters. Each child box turns to ±90° on z
 * over 2 s, then the camera shakes and an impact sound plays. ONEXITTRIGGER restores the start
 * rotations that Start captured and sends ONCHANGESECTOR.
 */
using UnityEngine;
using DG.Tweening;

public class ExitPoint : EMonoBehaviour
{
    Transform leftBox, rightBox;
    Quaternion leftRotation, rightRotation;

    void Start ()
    {
        // The start rotations are captured only once; the boxes must be children 0 and 1.
        if(leftBox == null)
        {
            leftBox = transform.GetChild(0);
            rightBox = transform.GetChild(1);

            leftRotation = leftBox.rotation;
            rightRotation = rightBox.rotation;
        }

        Bingo.Messenger.AddListener<GameEventTags>(GameEventTags.ONEXITTRIGGER, OnExitTrigger);
	}

    void OnTriggerEnter(Collider col)
    {
        if(col.gameObject.layer == 12)
        {
            Camera.main.DOKill();
            RotateExitPoint(leftBox, true);
            RotateExitPoint(rightBox, false);
        }
    }

    public void OnExitTrigger(params object[] args)
    {
        leftBox.rotation = leftRotation;
        rightBox.rotation = rightRotation;

        Bingo.Messenger.Send<GameEventTags>(GameEventTags.ONCHANGESECTOR);
    }

    void RotateExitPoint(Transform t, bool rotateRight)
    {
        t.gameObject.SetActive(true);

        // The left box is passed true, so it turns to -90 and the right box to 90.
        float z = (rotateRight) ? -90 : 90;

        t.DORotate(new Vector3(0, 0, z), 2F).SetEase(Ease.Linear).OnComplete(ShakeCamera);
    }

    void ShakeCamera()
    {
        // Each box fires this on completion, so it runs twice; the kill stops the first shake
        // before the second one starts.
        Camera.main.DOKill();

        Camera.main.DOShakeRotation(0.5F, new Vector3(4, 4, 0), 10, 90);
        AudioManager.Play("ObstacleImpact1", "SFX_Battle", false, 0.6f);
    }
}
