/*
 * Builds a DataMission for each row of the Data/MissionData text asset, groups the missions by
 * type and chooses the daily missions. On Awake, missions already flagged current are restored as
 * the daily set. Only when none are flagged does it shuffle the type indices and take one
 * unfinished, non-current mission from each of the first three types, flagging and saving it.
 * CheckMissionCompletion forwards progress to the daily missions of a matching type. ResetMissions
 * clears the daily list and the flags but picks nothing, so SetDailyMission must follow it.
 */
using UnityEngine;
using System.Collections.Generic;
using Bingo.Talrorex;

public class MissionManager : MonoSingleton<MissionManager> {

	private DataLoader missionDataLoader;

	Dictionary<MissionType, List<DataMission>> missionDictionary = new Dictionary<MissionType, List<DataMission>>();
	
	List<DataMission> allMissions = new List<DataMission>();
	List<DataMission> distanceMission = new List<DataMission>();
	List<DataMission> sectorMission = new List<DataMission>();
	List<DataMission> orbsMission = new List<DataMission>();
	List<DataMission> nearmissMission = new List<DataMission>();
	List<DataMission> multiplierMission = new List<DataMission>();
	List<DataMission> jumpMission = new List<DataMission>();
	List<DataMission> dailyMission = new List<DataMission>();
	
	/// <summary>
	/// Number of daily slots filled when no current missions are restored.
	/// </summary>
	int maxMission = 3;
	/// <summary>
	/// Each value is cast to MissionType. ShuffleInt reorders this array in place, so the order
	/// carries over between calls.
	/// </summary>
	int[] missionTypeIndices = new int[] { 0, 1, 2, 3, 4, 5 };

	public int dailyMissionCount {
		get {
			return dailyMission.Count;
		}
	}
	
	public int allMissionCount {
		get {
			return allMissions.Count;
		}
	}
	
	public List<DataMission> AllMissionList {
		get {
			return allMissions;
		}
	}
	
	void Awake()
	{
		missionDataLoader = new DataLoader(Resources.Load("Data/MissionData") as TextAsset);
		LoadDataMissionToList();
		
		SetDailyMission();
	}
	
	public DataMission GetDailyMission(int index)
	{
		// index must be below dailyMissionCount, or the list indexer throws; a slot may hold null
		// when no mission of its type was free.
		if(dailyMission[index] != null)
		{
			return dailyMission[index];
		}
		else
		{
			return null;
		}
		
	}
	
	public List<DataMission> GetDailyMissions()
	{
		return dailyMission;
	}	
	
	
	public void SetDailyMission()
	{
		for(int i = 0; i < allMissions.Count; i++)
		{
			DataMission data = allMissions[i];
			
			
			//retrieve the missions that are tagged with in progress to user
			if(data.data.isCurrent == 1)
			{
				dailyMission.Add(data);
			}
			
		}
		//check if there are missions that were not placed on the inProgress mission if the mission amount is greater than 1 then retrieve new missions
		if(dailyMission.Count<=0)
		{
			int[] missionArr = ShuffleInt(missionTypeIndices);
			
			for(int i = 0; i < maxMission; i ++)
			{
				
				
				MissionType type = (MissionType)missionArr[i];
				// GetMission returns null when every mission of this type is finished or already
				// current; the null is still added, and CheckMissionCompletion skips it.
				DataMission data = GetMission(type);
				
				dailyMission.Add(data);
				
			}
		}
		
		
	}
	
	public void ResetMissions()
	{
		dailyMission.Clear();
		for(int i = 0; i < allMissions.Count; i++)
		{
			DataMission data = allMissions[i];
			
			
			//retrieve the missions that are tagged with in progress to user
			if(data.data.isCurrent == 1)
			{
				data.data.isCurrent = 0;
				
				DataHandler.Save<MissionData>(data.data);
			}
			
		}
		
		
	}
	
	public void CheckMissionCompletion(MissionType type, float progress)
	{
		for(int i = 0; i < dailyMission.Count; i++)
		{
			DataMission data = dailyMission[i];

            
			if(data != null && data.type == type)
			{
				UpdateMission(data, progress);
			}
		}
	}
	
	public void UpdateMission(DataMission data, float progress)
	{
        // Finished missions stop accumulating progress. For example, with target 5000 and progress
        // 4800, adding 300 gives 5100, so the mission is flagged finished and saved a second time.
        if (data.data.isFinished == 0)
        {
            data.data.progress += progress;
            DataHandler.Save<MissionData>(data.data);

            if (data.data.progress >= data.target)
            {
                Debug.Log("Finished Mission " + data.id);
                data.data.isFinished = 1;
                DataHandler.Save<MissionData>(data.data);
            }
        }
	}
	
	DataMission GetMission(MissionType type)
	{
		if(missionDictionary.ContainsKey(type))
		{			
			List<DataMission> dataMissions = missionDictionary[type];			
			
			for(int i = 0; i < dataMissions.Count; i++)
			{
				DataMission _data = dataMissions[i];
				
				//this is for per mission in the array list
				if(_data.data.isFinished == 0 && _data.data.isCurrent == 0)
				{
					_data.data.isCurrent = 1;					
					DataHandler.Save<MissionData>(_data.data);
					
					return _data;
				}
			}
		}
		
		return null;
	}	
	
	/// <summary>
	/// Each row is parsed and sorted into its type list first; the six lists are keyed afterwards,
	/// and a type outside the switch belongs to no list.
	/// </summary>
	void LoadDataMissionToList()
	{
		for(int i = 0; i < missionDataLoader.GetDataList.Count; i++)
		{
			string[] data = missionDataLoader.GetDataList[i];
			
			DataMission missionData = ParseDataMission(data);
			
			// Populate distance, orb and sector dictionaries
			SetDictionaryForMissionType(missionData);
		}
		
		// assign indivudally per mission
		missionDictionary.Add(MissionType.Distance, distanceMission);
		missionDictionary.Add(MissionType.Orbs, orbsMission);
		missionDictionary.Add(MissionType.NearMiss, nearmissMission);
		missionDictionary.Add(MissionType.Sector, sectorMission);
		missionDictionary.Add(MissionType.Multiplier, multiplierMission);
		missionDictionary.Add(MissionType.Jump, jumpMission);
	}
	
	/// <summary>
	/// Columns are id, MissionType name, description format (with {0} for the target), isFinished,
	/// progress and target. An unknown type name makes Enum.Parse throw. Saved state loaded by the
	/// DataMission constructor overrides the isFinished and progress columns.
	/// </summary>
	DataMission ParseDataMission(string[] data)
	{
		//emit directly to the alllMission when parsing datacsv
		DataMission missionData 
			= new DataMission (
				int.Parse (data [0]), 
				(MissionType)System.Enum.Parse (typeof(MissionType), data [1]), 
				data [2], 
				int.Parse (data [3]), 
				float.Parse (data[4]), 
				float.Parse (data[5]));
		
		allMissions.Add(missionData);
		
		
		
		return missionData;
	}
	
	void SetDictionaryForMissionType(DataMission data)
    {
		
		
        switch (data.type)
        {
            case MissionType.Distance:
                distanceMission.Add(data);
                break;
			
            case MissionType.Orbs:
                orbsMission.Add(data);
                break;

            case MissionType.NearMiss:
                nearmissMission.Add(data);
                break;

            case MissionType.Jump:
                jumpMission.Add(data);
                break;
				
			case MissionType.Sector:
				sectorMission.Add(data);				
				break;
				
			case MissionType.Multiplier:
				multiplierMission.Add(data);
				break;
        }
		
    }
	
	
	int[] ShuffleInt(int[] array)
	{
		// Each pass picks a random slot in [0, index) and swaps it into slot index-1; Random.Range
		// with int bounds excludes the maximum, so the % index changes nothing. For six items the
		// loop stops when i meets index, after three passes that fill slots 5, 4 and 3. Slots 0 to
		// 2 keep whatever values the swaps left there.
		for (int index = array.Length, i = 0; i < index; index--, i ++) 
		{
         	
            int rand = Random.Range(0, index) % index;
            int tmp = array[rand];
             
            array[rand] = array[index-1];
            array[index-1] = tmp;
      		
		}
		
		return array;
	}
	
	

}
