/*
 * Drives the main menu: it reads player, quest, mission, daily-reward and ship data from singleton
 * managers and pushes it into MainMenuUIView. Button clicks wired in Start and messenger events
 * subscribed in Awake route into methods that change that data, save it through DataHandler and
 * then refresh the affected panels, usually by re-running InitializeProfile or
 * InitializeCurrentMissions. Awake must run first, because it caches the managers and finds
 * GlobalLeaderboardUIHelper, whose rank tiers InitializeProfile uses to show the player's class.
 */
using System.Collections.Generic;
using Bingo.Talrorex;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Rect = UnityEngine.Rect;

public class MainMenuUIController : EMonoBehaviour {
	private const int MAXDAYS = 7;
	private const int MAXQUEST = 7;
	private const int MAXMISSION = 3;
	private const int MAXLEADERBOARD = 10;

	private MainMenuUIView view;

	private DataController dataController;
	private PlayerData playerData;

	private MissionManager missionManager;
	private DailyRewardManager dailyRewardManager;
	private LeaderBoardManager leaderBoardManager;
	private QuestManager questManager;
	private GlobalLeaderboardUIHelper globalLeaderboardHelper;

	private ShipDataController shipDataController;

	/// <summary>
	/// Manager references and the leaderboard helper are cached here, so Start and the handlers can
	/// rely on them being set.
	/// </summary>
	private void Awake() {
		view = FindObjectOfType<MainMenuUIView>();

		missionManager = MonoSingleton<MissionManager>.Instance;
		dailyRewardManager = MonoSingleton<DailyRewardManager>.Instance;
		leaderBoardManager = MonoSingleton<LeaderBoardManager>.Instance;
		questManager = MonoSingleton<QuestManager>.Instance;
		dataController = MonoSingleton<DataController>.Instance;
		playerData = dataController.playerData;

		shipDataController = MonoSingleton<ShipDataController>.Instance;

		Bingo.Messenger.AddListener<GameEventTags>(GameEventTags.ONCOMPLETEDQUEST, OnQuestCompleted);
		Bingo.Messenger.AddListener<GameEventTags>(GameEventTags.GETDAILYREWARD, UpdateDailyReward);
		Bingo.Messenger.AddListener<GameEventTags>(GameEventTags.ONUPDATEWORLDSEED, OnUpdateWorldSeed);

		globalLeaderboardHelper = FindObjectOfType<GlobalLeaderboardUIHelper> ();

	}

	private void Start() {
		// Each delegate reads questIndex when clicked, not when registered, so later changes to an
		// element's index are picked up.
		view.masteryQuestElement.btnSelect.onClick.AddListener	(delegate{ SelectQuest(view.masteryQuestElement.questIndex); });
		view.powerQuestElement.btnSelect.onClick.AddListener	(delegate{ SelectQuest(view.powerQuestElement.questIndex); });
		view.destructionQuestElement.btnSelect.onClick.AddListener	(delegate{ SelectQuest(view.destructionQuestElement.questIndex); });

		view.masteryQuestElement.btnReward.onClick.AddListener	(delegate{ CollectRewards(view.masteryQuestElement.questIndex); });
		view.powerQuestElement.btnReward.onClick.AddListener	(delegate{ CollectRewards(view.powerQuestElement.questIndex); });
		view.destructionQuestElement.btnReward.onClick.AddListener	(delegate{ CollectRewards(view.destructionQuestElement.questIndex); });

		view.shipSelectionElement.buttonShip0.onClick.AddListener(delegate{ SelectShipDisplay(0); });
		view.shipSelectionElement.buttonShip1.onClick.AddListener(delegate{ SelectShipDisplay(1); });
		view.shipSelectionElement.buttonShip2.onClick.AddListener(delegate{ SelectShipDisplay(2); });
		view.shipSelectionElement.buttonShip3.onClick.AddListener(delegate{ SelectShipDisplay(3); });
		// Aboard acts on the ship currently shown in the selector, buying it first if needed.
		view.shipSelectionElement.buttonAboard.onClick.AddListener(delegate{ SelectShip(); });

		InitializeProfile();
		InitializeQuestInfo();
		InitializeCurrentMissions();
		InitializeDailyReward();

		view.InitializeShipSelection(shipDataController.GetShipData(dataController.playerData.shipIndex), true);

		Debug.Log("Day of Week " + TimeManager.CurrentDayNumber);

		BuddyHelper.PollInitialize();
	}

	private void GetMissions() {
		List<DataMission> missions = missionManager.AllMissionList;
		List<DataMission> pendingMissions = new List<DataMission> ();
		List<DataMission> claimedMissions = new List<DataMission> ();

		// Only missions whose isCurrent is 0 are listed; a nonzero isFinished sorts them into
		// claimed, otherwise pending.
		for(int i = 0; i < missions.Count; i ++) {
			DataMission m = missions[i];
			if (m.data.isCurrent == 0) {
				if(m.data.isFinished != 0) {
					claimedMissions.Add(m);
				} else {
					pendingMissions.Add(m);
				}
			}
		}

		view.PopulateMissionsList(pendingMissions, claimedMissions);
	}

	/// <summary>
	/// Runs every frame so the countdown to the next daily reward stays live.
	/// </summary>
	private void Update() {
		// Daily Reward Timer
		view.SetTimer(dailyRewardManager.GetDailyRewardTimeRemainingTicks ());
	}

	public void InitializeProfile() {
		string playerName = string.Format("{0}", playerData.playerName.ToUpper());

		// Stats
		string playerStats = string.Format("{0}\n{1}M\n{2}\n{3}\n{4}\n{5}\n{6}\n{7}\n{8}S\n{9}S",
			GetTotalTimePlayed(), 
			Mathf.RoundToInt(playerData.shipBestDistance), 
			playerData.farthestSector,
			Mathf.RoundToInt(playerData.highestScore), 
			playerData.maxMultiplier, 
			playerData.maxNearMiss, 
			playerData.orbCollected, 
			playerData.shipDestroyed, 
			playerData.magnetDuration, 
			playerData.invincibleDuration);

		// update UI
		view.SetPlayerStats (Mathf.RoundToInt(playerData.highestScore), 
			Mathf.RoundToInt(playerData.shipBestDistance), 
			Mathf.RoundToInt(playerData.orbCollected));
		
		view.SetExpandedPlayerStats (Mathf.RoundToInt(playerData.highestScore), 
			Mathf.RoundToInt(playerData.shipBestDistance), 
			Mathf.RoundToInt(playerData.orbCollected), 
			(int)(playerData.farthestSector), 
			(int)(playerData.maxMultiplier), 
			(int)(playerData.maxNearMiss), 
			(int)(playerData.shipDestroyed), 
			(int)(playerData.totalJumps), GetTotalTimePlayed());

		// The best score picks the player's class letter, e.g. 1,500,000 falls in tier 3 and shows
		// C.
		int index = globalLeaderboardHelper.GetRankIndex ((long)playerData.highestScore);
		view.SetPlayerClass (globalLeaderboardHelper.GetClass(index));

		// Timer
		view.SetWorldIndicator(TimeManager.CurrentDayNumber, true);
	}

	private void InitializeQuestInfo() {
		SetCurrentQuest (questManager.GetDataQuest ((QuestType)questManager.currentQuestTypeIndex), questManager.currentQuestTypeIndex);	
	}

	/// <summary>
	/// Picks the largest fitting unit and rounds, e.g. 45 gives "45 s", 100 gives "2 m" and 7000
	/// gives "2 h".
	/// </summary>
	private string GetTotalTimePlayed() {
		string timeString;

		if (playerData.totalTimePlayed < 60) {
			timeString = string.Format ("{0} s", Mathf.RoundToInt (playerData.totalTimePlayed));
		} else if (playerData.totalTimePlayed < 3600) {
			timeString = string.Format ("{0} m", Mathf.RoundToInt (playerData.totalTimePlayed / 60f));
		} else {
			timeString = string.Format ("{0} h", Mathf.RoundToInt (playerData.totalTimePlayed / 3600f));
		}

		return timeString;
	}


	public void OnQuestCompleted(params object[] args){
		SetCurrentQuest (questManager.GetDataQuest ((QuestType)questManager.currentQuestTypeIndex), questManager.currentQuestTypeIndex);
	}

	/// <summary>
	/// The view is refreshed from questManager's current quest type index, so callers set that
	/// index before calling here.
	/// </summary>
	public void SetCurrentQuest(List<QuestData> data, int index){ 
		view.UpdateQuest (questManager.GetDataQuest ((QuestType)questManager.currentQuestTypeIndex), questManager.currentQuestTypeIndex);
		ResetQuest ();
		Debug.Log("Current Quest " + questManager.questID);
	}

	public void SelectQuest(int index) {
		// Stored before SetCurrentQuest because the refresh reads the index back from
		// questManager.
		questManager.currentQuestTypeIndex = index;
		SetCurrentQuest (questManager.GetDataQuest ((QuestType)index), index);
		SetSelectedQuest (index);
		view.SetQuestsExpandState (false);
	}

	public void ResetQuest() {
		questManager.SetCurrentQuest (questManager.questID);
	}

	public void InitializeCurrentMissions(){
		// update daily missions UI
		DataMission[] dailyMissions = missionManager.GetDailyMissions ().ToArray ();
		// The same daily missions feed both panel variants, first with false and then with true.
		view.UpdateCurrentMissionUI (dailyMissions, false);
		view.UpdateCurrentMissionUI (dailyMissions, true);
		GetMissions (); // all missions
		view.SetMissionsExpandState (false);
	}

	/// <summary>
	/// Every unfinished entry with positive progress adds that progress to the earned orbs and is
	/// reset to zero and saved. isCleared is true when the last entry's isFinished is 0, so the
	/// list needs at least one entry or the index lookup throws.
	/// </summary>
	public void CollectRewards(int index) {
		List<QuestData> data = questManager.GetDataQuest ((QuestType)index);

		float earnedOrbs = 0;

		for (int i = 0; i < data.Count; i ++) {
			if (data [i].data.isFinished == 0 && data [i].data.progress > 0) {
				earnedOrbs += data [i].data.progress;
				data[i].data.progress = 0;

				DataHandler.Save(data[i].data);
			} 
		}

		//Check if quest is cleared
		bool isCleared = data[data.Count - 1].data.isFinished == 0 ? true : false;

		// Orbs are added and saved before the view shows the claim, then the profile is redrawn
		// with the new total.
		dataController.playerData.orbCollected += earnedOrbs;
		DataHandler.Save (dataController.playerData);

		view.ShowQuestClaimedReward (earnedOrbs, index, isCleared);
		questManager.CheckReward ();

		InitializeProfile ();


	}

	public void SetSelectedQuest(int index) {
		view.SetQuestSelection(index);
	}

	public void InitializeDailyReward() {
		Debug.Log("INITIALIZE REWARD");
		if(dailyRewardManager.dailyRewardStreak > 0){

			// A streak of 3 highlights index 2; a streak of 0 leaves the daily reward panel
			// untouched.
			int streakIndex = dailyRewardManager.dailyRewardStreak - 1;
			view.UpdateDailyReward(streakIndex);
			DailyRewardData data = dailyRewardManager.GetDailyRewardData (dailyRewardManager.dailyRewardStreak - 1);
		}
	}

	/// <summary>
	/// The daily reward event also rebuilds the daily missions and redraws the mission panels.
	/// </summary>
	public void UpdateDailyReward(params object[] args) {
		InitializeDailyReward ();
		missionManager.ResetMissions ();
		missionManager.SetDailyMission ();
		InitializeCurrentMissions();
	}

	public void ClaimReward(int idx) {
		DailyRewardData data = dailyRewardManager.GetDailyRewardData (idx);
		// Only an unclaimed day inside the current streak can be claimed, e.g. with a streak of 3,
		// indices 0 to 2 qualify and 3 does not.
		if (data.isClaimed == 0 && idx < dailyRewardManager.dailyRewardStreak) {
			data.isClaimed = 1;
			DataHandler.Save (data);
			// Days 5 to 7 (indices 4 to 6) are power-up amounts, not orbs.
			if (idx < 4) {
				dataController.playerData.orbCollected += dailyRewardManager.Reward(idx);
			}
			DataHandler.Save (dataController.playerData);
			dailyRewardManager.VerifyDailyReward ();
			view.ShowClaimedDailyReward (idx);
			InitializeDailyReward ();
		}
		InitializeProfile ();
	}

	private void OnUpdateWorldSeed(params object[] args) {
		view.UpdateWorldUI ();
	}

	private void SelectShipDisplay(int index) {
		ShipData shipData = shipDataController.GetShipData (index);
		view.SelectShipDisplay (shipData);
	}

	private void SelectShip() {
		ShipData shipData = shipDataController.GetShipData (view.shipSelectionElement.currentIndex);
		view.SelectShipDisplay (shipData);

		// An isFinished of 1 marks a ship that still has to be bought.
		if(shipData.data.isFinished == 1) {
			// Ship not yet purchased
			if(shipData.price <= dataController.playerData.orbCollected) {
				dataController.playerData.shipIndex = view.shipSelectionElement.currentIndex;
				dataController.playerData.orbCollected -= shipData.price;

				DataHandler.Save(dataController.playerData);

				shipData.data.isFinished = 0;
				DataHandler.Save (shipData.data);

				view.SetShipSelectionState (false);	
			} else {
				// You will not have enough Orbs
				view.ShowInfsufficientFunds ();
			}

		} else {
			// Ship has already been purchases / is default
			dataController.playerData.shipIndex = view.shipSelectionElement.currentIndex;
			DataHandler.Save (dataController.playerData);

			view.SetShipSelectionState (false);
		}

		// Update player orb counter
		view.SetPlayerStats (Mathf.RoundToInt(playerData.highestScore), 
			Mathf.RoundToInt(playerData.shipBestDistance), 
			Mathf.RoundToInt(playerData.orbCollected));


	}

	public void SetDonateStatus(bool success = false) {
		view.SetDonateConnectionStatus (success);
	}
}
