/*
 * Holds one ship's fixed stats and its saved unlock record. The constructor loads the record
 * stored under the ship's index. If that fails, it saves a fresh record with the given unlock flag
 * and the price as its progress.
 */
using UnityEngine;
using Bingo.Talrorex;

public class ShipData {

	public int index;
	public string name;
	public float handling;
	public float power;
	public float damage;
	public int price;
	public MissionData data;


	public ShipData (int _index,string _name,float _handling,float _power,float _damage,int _price,int _unlocked) {
		data = new MissionData ();
		// The key is "ShipData" followed by the index, for example ShipData2.
		bool successLoadData = DataHandler.Load<MissionData>(data, "ShipData"+_index);

		if(!successLoadData)
		{
			data = new MissionData();
			data.name = "ShipData"+_index;
			data.isFinished = _unlocked;  //0 Available 1 Locked
			data.progress = _price;
			DataHandler.Save (data);
			Debug.Log("Isfinished "+ data.isFinished);

		}
		index = _index;
		name = _name;
		handling = _handling;
		power = _power;
		damage = _damage;
		price = _price;
	}
}
