/*
 * Owns a pool of maxPowerupCount powerup objects parented under this model. They are created
 * inactive on the first LoadResources call; later calls park every object at (-1000, -1000, -1000)
 * and deactivate it.
 */
using UnityEngine;
using System.Collections.Generic;
using Bingo;

public class PowerupModel : Model
{
	public int maxPowerupCount;

	private GameObject _prefabPowerup;
	private List<GameObject> _prefabListPowerup = new List<GameObject>();

	// Path for resources
	private string _pathPowerup = "Prefabs/Powerup";
	
	public List<GameObject> prefabList
	{ 
		get { 
			// An empty list triggers a load, so readers never have to call LoadResources first.
			if (_prefabListPowerup.Count==0) {
				LoadResources();
			}
			return _prefabListPowerup;
		}
	}

	// Load the resources needed based on path
	public void LoadResources()
	{
		if (_prefabPowerup == null) {
			_prefabPowerup = Resources.Load<GameObject>(_pathPowerup);
			for (int i = 0; i < maxPowerupCount; i++)
	        {
	            GameObject _obj = Instantiate(_prefabPowerup);
	            _obj.transform.SetParent(this.transform);
	            _obj.SetActive(false);
	            _prefabListPowerup.Add(_obj);
	        }
			
		}
		else {
			Reset ();
		}
	}
	
	public void Reset()
	{
		Debug.Log ("Reset powerup");
		for (int i = 0; i < _prefabListPowerup.Count; i++)
        {
            GameObject _obj = _prefabListPowerup[i];
			_obj.transform.position = Vector3.one * -1000;
            _obj.SetActive(false);
        }
	}
	
}
