/*
 * Reuses pooled powerups in rotation, moving the first to the end after activating it.
 * PlacePowerup drops one at the given point and calls its Powerup.Initialize to pick a random
 * variant, so the prefab root must carry a Powerup component.
 */
using UnityEngine;
using Bingo;

public class PowerupView : View {
	
	private PowerupModel _powerupModel;
	private float _distance = 100;
	
	//for less expensive resource load in prefabs
	public GameObject GetPowerup
	{
		get
		{
			if (_powerupModel)
			{
				GameObject _obj = _powerupModel.prefabList[0];
				_obj.SetActive(true);
				_powerupModel.prefabList.Remove(_obj);
				_powerupModel.prefabList.Add(_obj);

				return _obj;
			}

			return null;
		}
	}

	
	public void Initialize(PowerupModel model)
	{
		_powerupModel = model;
	}
	
	public void PlacePowerup(Vector3 startPosition)
	{
		GameObject powerup = GetPowerup;
		powerup.transform.position = startPosition;
		powerup.GetComponent<Powerup>().Initialize();
	}
	
}
