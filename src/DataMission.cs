using UnityEngine;
using Bingo.Talrorex;



/// <summary>
/// Static mission definition paired with its saved per-player state, stored under the key "Mission"
/// plus the id.
/// </summary>
public class DataMission {
	
	public MissionData data;
	public int id;
	public string description;
	//MISSION INFORMATION
	public MissionType type;
	public float target;
	
	public DataMission(int _id, MissionType _type, string _description, int _isfinished, float _progress, float _target)
	{
		//initialize mission infromation
		id = _id;
		type = _type;
		
		data = new MissionData();
		
		bool hasLoaded = DataHandler.Load<MissionData>(data, "Mission"+_id);
		
		// CSV defaults seed the saved state only when nothing was stored yet; saved progress
		// otherwise wins.
		if(!hasLoaded)
		{	
			data = new MissionData();
			data.name = "Mission"+_id;
			data.isFinished = _isfinished;
			data.isCurrent = 0;
			data.progress = _progress;
			DataHandler.Save<MissionData>(data);
		}
		
		
		
		target = _target;
		// The description is a format string whose {0} is filled with the target.
		description = string.Format(_description, _target);
	}
	
	public void Save()
	{
		// Saves only when a stored entry already exists; the check loads into a scratch record, so
		// data keeps its changes.
		bool hasSaveData = DataHandler.Load<MissionData>(new MissionData(), "Mission"+id);
		
		if(hasSaveData)
		{
			DataHandler.Save<MissionData>(data);
		}
	}
	
	public void Reset()
	{
		
	}
}
