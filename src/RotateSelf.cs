/*
 * Spins its object on every frame by rotateAxis times 5 degrees per second.
 */
using UnityEngine;

public class RotateSelf : MonoBehaviour {

	public Vector3 rotateAxis;
    float rotateSpeed = 5F;
	void Update () {
		transform.Rotate(rotateAxis * rotateSpeed * Time.deltaTime);
	}
}
