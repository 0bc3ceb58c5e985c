/*
 * Tracks which sector a run is in, records the farthest sector reached in the player data, and
 * tints the fog, main light, dome and skybox toward each sector's colours. Initialize resets the
 * run to sector 1. Each OnChangeLevel call counts a level, and the third call marks the sector
 * complete and broadcasts ONGAMESTARTED. ChangeSector() then advances one sector per completion,
 * shows the sector intro, and broadcasts pattern and checkpoint changes. Start sets
 * ingameController, and Initialize sets levelModel and terrainManager, so both must run before
 * either ChangeSector overload.
 */
using UnityEngine;
using System.Collections;
using Bingo;
using Bingo.Talrorex;

public class LevelView : View<SonicSurge> {
	
	[HideInInspector]
	public bool isSectorComplete;
	
	[HideInInspector]
	public bool obstacleIsPredefine;
	
	[HideInInspector]
	public Light mainLight;
	
	public Material skyboxMat;

	private Color32 ambientColor = new Color32(54, 58, 66, 255);
	private ObstacleType obstacleType;
	private BoxType boxType;
	private BoxModel boxModel;
	private TextMesh txtLevel;
	private LevelModel levelModel;
	private int obstacleIndex, levelIndex;
	private int obstacleCount, levelCount;
	private int initialSector;	
	private float radius;
	
	private bool updateOnce;
	private bool isInitialized;
	
	private Transform shipTransform;
	
	private TerrainManager terrainManager;
	
	private InGameStateMachineController ingameController;
	
	void Awake()
	{
		mainLight = transform.GetChild(0).GetComponent<Light>();
		skyboxMat = RenderSettings.skybox;
	}
	
	void Start()
	{
		ingameController = StateMachineController.current as InGameStateMachineController;
	}
	
	void Update()
	{
		if(Debug.isDebugBuild && Input.GetKeyDown(KeyCode.L))
		{
			// In debug builds only, pressing L jumps straight to sector 7 through the
			// explicit-sector overload.
			ChangeSector(7);
		}
	}
	
	public void Initialize(LevelModel model, Transform ship = null)
	{
		// Only the first call captures the ship, the terrain manager and the model's starting
		// sector; later calls, which may omit the ship, keep them.
		if(shipTransform == null)
		{
			shipTransform = ship;
			terrainManager = TerrainManager.Instance;
			initialSector = model.sector;
		}
		
		levelIndex = 0;
		obstacleIndex = 0;
		obstacleCount = TerrainManager.Instance.maxSector - 1;
		levelCount = 2;
		isSectorComplete = false;
		levelModel = model;
		// The model's sector is forced to 1 whatever it held, while initialSector keeps the value
		// seen on the first call.
		levelModel.sector = 1;
		GameManager.sector = levelModel.sector;
		// Sector colours are indexed from zero, so sector 1 uses index 0.
		obstacleIndex = levelModel.sector - 1;
		SetLevel(levelModel.sector);
		StartCoroutine(ChangeLevelColor());
	}
	
	public void OnChangeLevel()
	{	
		levelIndex++;
		
		// levelCount is 2, so the third call (levelIndex 3) completes the sector and re-arms
		// ChangeSector by clearing updateOnce.
		if(levelIndex > levelCount)
		{
			obstacleIndex++;
			levelIndex = 0;
			isSectorComplete = true;
			updateOnce = false;
			
			Messenger.Send<GameEventTags>(GameEventTags.ONGAMESTARTED, true, false);
		}
	}
	
	public void ChangeSector()
	{
		if(ingameController.IsGameOver) return;
		
		// updateOnce makes repeated calls within one completed sector advance only once.
		if(!updateOnce)
		{
			updateOnce = true;
			levelModel.sector ++;
			GameManager.sector = levelModel.sector;
			SetLevel(levelModel.sector);
			ingameController.DisplaySectorIntro();
			
			StartCoroutine(ChangeLevelColor());
			Messenger.Send<GameEventTags>(GameEventTags.ONCHANGEPATTERN);
			Messenger.Send<GameEventTags>(GameEventTags.ONCHANGECHECKPOINT);
		}
	}
	
	public void ChangeSector(int sector)
	{
		if(ingameController.IsGameOver) return;
		
		levelModel.sector = sector;
		// Unlike the parameterless overload, this sets the colour index directly and ignores
		// updateOnce.
		obstacleIndex = sector - 1;
		GameManager.sector = levelModel.sector;
		SetLevel(levelModel.sector);
		ingameController.DisplaySectorIntro();
		StartCoroutine(ChangeLevelColor());
		Messenger.Send<GameEventTags>(GameEventTags.ONCHANGEPATTERN);
		Messenger.Send<GameEventTags>(GameEventTags.ONCHANGECHECKPOINT);
	}
	
	void UpdateObstacleRadius()
	{
		radius -= 5;
		boxModel.obstacleRadius = radius;
	}
	
	void SetLevel(int level)
	{
		// The farthest sector only ever rises, so replaying lower sectors leaves it unchanged.
		if(level > DataController.Instance.playerData.farthestSector)
		{
			DataController.Instance.playerData.farthestSector = level;
		}
	}
	
	IEnumerator ChangeLevelColor()
	{
		float lerpTime = 10f, time = 0f;
		
		Color newColor = levelModel.GetSectorColor(obstacleIndex);
		Color domeNewColor = newColor * 0.5f;
		domeNewColor.a = 1f;
		
		Color domeColor = RenderSettings.fogColor * 0.5f;
		
		Color skyColor = levelModel.GetSkyColor(obstacleIndex);
		
		string skyTint = "_Tint";
		
        Color initSkyColor = skyboxMat.GetColor(skyTint);

		// Color.Lerp clamps its t, so the fog, light and dome reach their targets once time passes
		// 1 second. The skybox tint uses time / lerpTime and takes the full 10 seconds.
		while(time < lerpTime)
		{
			time += Time.deltaTime;

			RenderSettings.fogColor = Color.Lerp(RenderSettings.fogColor, newColor, time);
			
			mainLight.color = Color.Lerp(mainLight.color, levelModel.GetSectorColor(obstacleIndex), time);
			
			domeColor = Color.Lerp(domeColor, domeNewColor, time);
			
			skyboxMat.SetColor(skyTint, Color.Lerp(initSkyColor, skyColor, time / lerpTime));
			
			terrainManager.ChangeDomeColor(domeColor);
			
			yield return new WaitForEndOfFrame();
		}
	}
}
