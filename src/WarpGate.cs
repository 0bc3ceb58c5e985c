/*
 * Registers this object as WarpPoint's gate on Start and hides it when a layer 12 object enters
 * its trigger.
 */
using UnityEngine;
using Bingo;

public class WarpGate : MonoBehaviour {

	// Use this for initialization
	void Start () {
        WarpPoint.gameObject = gameObject;
    }

    void OnTriggerEnter(Collider c) {
        if(c.gameObject.layer == 12) {
            gameObject.SetActive(false);
        }
    }	
}
