/*
 * Sets the frame rate to 60, keeps the first instance as the static instance, and loads
 * Prefabs/Box. In Start it instantiates 100 boxes under a new "Obstacle" object. GetObstacleList
 * returns that live list, which stays empty until Start has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class PoolManager : MonoBehaviour 
{
	public static PoolManager instance = null;
	
	private List<GameObject> m_obstacle;
	
	
	
	private GameObject m_obstaclePrefab;
	
	private int m_obstacleCount = 100; 
	
	void Awake()
	{
		Application.targetFrameRate = 60;
		
		if(instance == null) instance = this;
		
		m_obstacle = new List<GameObject>();
		
		m_obstaclePrefab = Resources.Load("Prefabs/Box") as GameObject;
	}
	
	void Start() 
	{
		GameObject tempParent = new GameObject ("Obstacle");
		
		for(int i = 0; i < m_obstacleCount; i ++)
		{
			GameObject _obj = Instantiate(m_obstaclePrefab);
			_obj.transform.SetParent(tempParent.transform);
			m_obstacle.Add(_obj);
		}
		
	}
	
	public List<GameObject> GetObstacleList()
	{
		return m_obstacle;
	}
}
