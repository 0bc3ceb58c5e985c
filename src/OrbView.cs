/*
 * Hands out pooled orbs in rotation and lays them out in rows ahead of a start point. Initialize
 * must supply the model first.
 */
using UnityEngine;
using Bingo;

public class OrbView : View {
	
	private OrbModel _orbModel;
	private float _distance = 100;
	
	//for less expensive resource load in prefabs
	public Orb GetOrb
	{
		get
		{
			if (_orbModel)
			{
				// The first orb is activated and moved to the end of the list, so the least
				// recently handed-out orb is reused, even if it is still active in the scene.
				Orb _obj = _orbModel.prefabList[0];
				_obj.gameObject.SetActive(true);
				_orbModel.prefabList.Remove(_obj);
				_orbModel.prefabList.Add(_obj);

				return _obj;
			}

			return null;
		}
	}

	
	public void Initialize(OrbModel model)
	{
		_orbModel = model;
	}
	
	
	public void PlaceOrb(Vector3 startPosition, int count)
	{
		float xOffset = Random.Range(startPosition.x - 400f, startPosition.x + 400f);
		for(int i = 0; i < count ; i ++)
		{
			Orb orb = GetOrb;
			Vector3 orbPosition = orb.transform.position;
			orbPosition.z = startPosition.z + (i * _distance);
			orbPosition.y = startPosition.y;
			orbPosition.x = xOffset;
			
	
			// The x is re-rolled after orbs 0, 3 and 6, so the orbs fall into groups {0}, {1, 2,
			// 3}, {4, 5, 6}, each sharing one x within ±400 of the start; z steps by 100 per orb.
			if(i % 3 == 0)
			{
				xOffset = Random.Range(startPosition.x - 400f, startPosition.x + 400f);
			}
	
			orb.transform.position = orbPosition;
			orb.Initialize();
		}
	}
	
}
