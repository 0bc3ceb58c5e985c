/*
 * Creates the data for four ships, indices 0 to 3, in Awake, loading or saving each ship's record,
 * and returns them by index.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipDataController : MonoSingleton<ShipDataController> {
	
	private List<ShipData> shipList = new List<ShipData> ();

	// Use this for initialization
	void Awake () {
		ShipData basicData = new ShipData (0,"STEALTH - 02",450f,3,40,0,0);
		ShipData endlessData = new ShipData (1,"ENDLESS - 73",550f,4,50,2000,1);
		ShipData wildWingData = new ShipData (2,"WILD WING - 024",600f,5,70,5000,1);
		ShipData darkFalconData = new ShipData (3,"DARK FALCON - 08",700f,7,100,15000,1);
		shipList.Add (basicData);
		shipList.Add (endlessData);
		shipList.Add (wildWingData);
		shipList.Add (darkFalconData);
	}
	
	/// <summary>
	/// The list position matches each ship's own index, and values outside 0 to 3 throw.
	/// </summary>
	public ShipData GetShipData(int index){
		
		return shipList[index];
	}
	
}
