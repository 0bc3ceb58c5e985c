/*
 * Unity component holding an inspector-assigned Ship reference and a particle system field.
 */
using UnityEngine;

public class SpeedlineEffect : MonoBehaviour {

    public Ship m_ship;
    ParticleSystem m_system;

    void Start () {
		
	}
	
	void Update () {
		
	}
}
