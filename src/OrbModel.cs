/*
 * Owns a pool of maxOrbCount Orb instances parented under this model. They are created inactive on
 * the first LoadResources call; later calls instead park every orb at (-1000, -1000, -1000) and
 * deactivate it.
 */
using UnityEngine;
using System.Collections.Generic;
using Bingo;

public class OrbModel : Model
{
	public int maxOrbCount;
	
	private Orb _prefabOrb;
	private List<Orb> _prefabListOrb = new List<Orb>();
	
	// Path for resources
	private string _pathOrb = "Prefabs/Orb";
	
	public List<Orb> prefabList
	{ 
		get { 
			// An empty list triggers a load, so readers get the pool without calling LoadResources
			// first.
			if (_prefabListOrb.Count==0) {
				LoadResources();
			}
			return _prefabListOrb;
		}
	}

	// Load the resources needed based on path
	public void LoadResources()
	{
		if (_prefabOrb == null) {
			_prefabOrb = Resources.Load<Orb>(_pathOrb);
			for (int i = 0; i < maxOrbCount; i++)
	        {
	            Orb _obj = Instantiate(_prefabOrb);
	            _obj.transform.SetParent(this.transform);
	            _obj.gameObject.SetActive(false);
	            _prefabListOrb.Add(_obj);
	        }
			
		}
		else {
			Reset ();
		}
	}

	public void Reset()
	{
		Debug.Log ("Reset Orb");
		for (int i = 0; i < _prefabListOrb.Count; i++)
        {
            Orb _obj = _prefabListOrb[i];
			_obj.transform.position = Vector3.one * -1000;
            _obj.gameObject.SetActive(false);
        }
	}

}
