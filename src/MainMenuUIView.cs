/*
 * Most methods take values the caller has already computed and only format text or switch panels
 * on and off. Mission list rows are pooled and reused from call to call, while leaderboard rows
 * come from a fixed array indexed by rank. Quest path indices 0 to 2 map to the three quest
 * elements. The play button hands control to the root state machine, which starts a game.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu's widgets: profile texts, quest paths, daily missions, daily rewards, ship selection and the global
/// leaderboard. MainMenuUIController and GlobalLeaderboardUIHelper drive it; it forwards to the element components.
/// </summary>
public class MainMenuUIView : MonoBehaviour
{
    /// <summary>
    /// The three leaderboard methods below take this value but never read it, so they always drive
    /// the global widgets.
    /// </summary>
    public enum LeaderboardType
    {
        Global
    }

    public Button buttonPlay;

    public Text textPlayerName;
    public Text textHighScore;
    public Text textBestDistance;
    public Text textOrbs;
    public Text textClass;
    public Text textWorldIndicator;

    public Text textStatScore;
    public Text textStatDistance;
    public Text textStatOrbs;
    public Text textStatSector;
    public Text textStatMultiplier;
    public Text textStatNearMiss;
    public Text textStatShipDestroyed;
    public Text textStatJumps;
    public Text textStatTimePlayed;

    public QuestInfoElement masteryQuestElement;
    public QuestInfoElement powerQuestElement;
    public QuestInfoElement destructionQuestElement;
    public GameObject[] questSelectionMarks;
    public GameObject questListPanel;
    public Text textQuestReward;

    public MissionElement[] currentMissions;
    public MissionElement[] currentMissionsExpanded;
    public GameObject missionListPanel;
    public RectTransform pendingMissionList;
    public RectTransform claimedMissionList;
    public MissionElement missionListRow;

    public RewardElement rewardElement;
    public Text textDailyRewardClaimed;

    public ShipSelectionElement shipSelectionElement;
    public GameObject shipSelectionPanel;
    public Button buttonShipSelection;

    public GameObject donatePanel;
    public GameObject donateConnectionError;

    public LeaderboardElement[] globalLeaderboardElements;
    public GameObject leaderboardGlobalLoader;
    public GameObject leaderboardGlobalError;
    public Button leaderboardGlobalErrorButton;
    public int leaderboardGlobalCount = 10;

    /// <summary>
    /// These pools live as long as the view. They only grow, and a row beyond the current list
    /// length is hidden rather than destroyed.
    /// </summary>
    private List<MissionElement> pendingMissionRows = new List<MissionElement>();
    private List<MissionElement> claimedMissionRows = new List<MissionElement>();

    void Start()
    {
        // The root state machine is cast to GameStateMachineController, and its PlayGame starts a
        // run. Listeners are added in Start, so each one is added once for each view instance.
        buttonPlay.onClick.AddListener(delegate { (Bingo.Talrorex.StateMachineController.root as GameStateMachineController).PlayGame(); });
        buttonShipSelection.onClick.AddListener(delegate { SetShipSelectionState(true); });
    }

    public void InitializeShipSelection(ShipData data, bool isInitialize)
    {
        shipSelectionElement.InitializeShipDisplay(data, isInitialize);
    }

    public void SelectShipDisplay(ShipData data)
    {
        shipSelectionElement.DisplayShipInfo(data);
    }

    public void SetShipSelectionState(bool isOpen)
    {
        shipSelectionPanel.SetActive(isOpen);
    }

    public void ShowInfsufficientFunds()
    {
        shipSelectionElement.ShowInsuffiecientFunds();
    }

    public void SetPlayerStats(int highScore, int bestDistance, int orbs)
    {
        textPlayerName.text = MonoSingleton<DataController>.Instance.playerData.playerName.ToUpper();
        // {0:N0} rounds to a whole number and adds the culture's group separators. Under an
        // English culture, 12345 shows as "12,345", and as "12,345M" for distance.
        textHighScore.text = string.Format("{0:N0}", highScore);
        textBestDistance.text = string.Format("{0:N0}M", bestDistance);
        textOrbs.text = string.Format("{0:N0}", orbs);
    }

    public void SetExpandedPlayerStats(int score, int distance, int orbs, int farthestSector, int maxMultiplier, int maxNearMiss, int shipDestroyed, int totalJumps, string timePlayed)
    {
        textStatScore.text = string.Format("{0:N0}", score);
        textStatDistance.text = string.Format("{0:N0}M", distance);
        textStatOrbs.text = string.Format("{0:N0}", orbs);
        textStatSector.text = farthestSector.ToString();
        // A maxMultiplier of 4 shows as "X4".
        textStatMultiplier.text = string.Format("X{0}", maxMultiplier);
        textStatNearMiss.text = maxNearMiss.ToString();
        textStatShipDestroyed.text = shipDestroyed.ToString();
        textStatJumps.text = totalJumps.ToString();
        textStatTimePlayed.text = timePlayed;
    }

    public void SetPlayerClass(string playerClass)
    {
        textClass.text = playerClass;
    }

    public void SetWorldIndicator(int dayNumber, bool isVisible)
    {
        // The text is written even while the indicator is hidden, so it is already current when
        // the indicator is shown.
        textWorldIndicator.gameObject.SetActive(isVisible);
        textWorldIndicator.text = string.Format("DAY {0}", dayNumber);
    }

    /// <summary>
    /// Sent on every world seed update; the day shown follows the server-synchronised clock.
    /// </summary>
    public void UpdateWorldUI()
    {
        textWorldIndicator.text = string.Format("DAY {0}", TimeManager.CurrentDayNumber);
    }

    public void UpdateQuest(List<QuestData> data, int index)
    {
        // Only the given path is redrawn: drawing a path also makes its current quest the QuestManager's questID.
        QuestInfoElement element = GetQuestElement(index);
        if (element != null)
        {
            element.SetQuestInfo(data, index);
        }
    }

    public void SetQuestsExpandState(bool isExpanded)
    {
        questListPanel.SetActive(isExpanded);
    }

    public void SetQuestSelection(int index)
    {
        // Only the mark at index stays active. An index outside the array, such as -1, clears
        // every mark.
        for (int i = 0; i < questSelectionMarks.Length; i++)
        {
            questSelectionMarks[i].SetActive(i == index);
        }
    }

    public void ShowQuestClaimedReward(float orbs, int index, bool cleared)
    {
        // Claiming zeroes every pending payout of the path, so its reward button has nothing left to collect.
        QuestInfoElement element = GetQuestElement(index);
        if (element != null)
        {
            element.btnReward.gameObject.SetActive(false);
        }

        // With orbs 250 the text reads "PATH CLEARED! +250 ORBS" when cleared and "+250 ORBS"
        // otherwise. The text is written even when the index matches no path.
        textQuestReward.text = cleared ? string.Format("PATH CLEARED! +{0:N0} ORBS", orbs) : string.Format("+{0:N0} ORBS", orbs);
    }

    public void UpdateCurrentMissionUI(DataMission[] missions, bool isExpanded)
    {
        // Only the chosen set of elements is touched; the other set keeps whatever it showed last.
        MissionElement[] elements = isExpanded ? currentMissionsExpanded : currentMissions;

        for (int i = 0; i < elements.Length; i++)
        {
            // A mission type with no mission left to give leaves a null entry: its row stays hidden.
            elements[i].gameObject.SetActive(i < missions.Length && missions[i] != null);
            // activeSelf gives back the state just set, so this check also keeps missions[i] from
            // being read past the end of the array or when it is null. For example, with 2
            // missions and 3 elements, the third row is hidden and never filled.
            if (elements[i].gameObject.activeSelf)
            {
                elements[i].SetMissionValue(missions[i]);
            }
        }
    }

    public void SetMissionsExpandState(bool isExpanded)
    {
        missionListPanel.SetActive(isExpanded);
    }

    public void PopulateMissionsList(List<DataMission> pending, List<DataMission> claimed)
    {
        FillMissionRows(pendingMissionList, pendingMissionRows, pending);
        FillMissionRows(claimedMissionList, claimedMissionRows, claimed);
    }

    /// <summary>
    /// One row per mission under the list; rows are cloned from missionListRow when the list grows and hidden when
    /// it shrinks.
    /// </summary>
    private void FillMissionRows(RectTransform list, List<MissionElement> rows, List<DataMission> missions)
    {
        for (int i = 0; i < missions.Count; i++)
        {
            // i can only equal rows.Count when the pool is one row short, so a single clone covers
            // each extra mission. The clone goes under the list, which lets its layout place it.
            if (i == rows.Count)
            {
                MissionElement row = Instantiate(missionListRow);
                row.transform.SetParent(list);
                rows.Add(row);
            }
            rows[i].gameObject.SetActive(true);
            rows[i].SetMissionValue(missions[i]);
        }

        // With 5 pooled rows and 3 missions, rows 3 and 4 are hidden and kept for a later, longer
        // list.
        for (int i = missions.Count; i < rows.Count; i++)
        {
            rows[i].gameObject.SetActive(false);
        }
    }

    public void UpdateDailyReward(int streakIndex)
    {
        rewardElement.SetDailyReward(streakIndex);
    }

    public void ShowClaimedDailyReward(int index)
    {
        // index counts from zero, so index 0 shows "DAY 1 REWARD CLAIMED".
        textDailyRewardClaimed.text = string.Format("DAY {0} REWARD CLAIMED", index + 1);
    }

    /// <summary>
    /// Receives the time left until the next daily reward, in ticks.
    /// </summary>
    public void SetTimer(long ticks)
    {
        // The tick count goes to rewardElement unchanged; converting it for display happens there.
        rewardElement.SetTimer(ticks);
    }

    public void SetDonateConnectionStatus(bool isConnected)
    {
        donatePanel.SetActive(isConnected);
        donateConnectionError.SetActive(!isConnected);
    }

    public void SetLoaderState(LeaderboardType type, bool isLoading)
    {
        leaderboardGlobalLoader.SetActive(isLoading);
        // Starting a load clears any earlier error. Ending a load leaves the error panel alone,
        // since ShowLeaderboardError is what switches it on.
        if (isLoading)
        {
            leaderboardGlobalError.SetActive(false);
        }
    }

    public void ShowLeaderboardError(LeaderboardType type)
    {
        leaderboardGlobalLoader.SetActive(false);
        leaderboardGlobalError.SetActive(true);
    }

    /// <summary>
    /// Fills the row at index (rank index + 1); returns null past the last row.
    /// </summary>
    public LeaderboardElement SetLeaderboardElement(LeaderboardType type, int index, string name, int score, Sprite badge)
    {
        // Indices outside the fixed rows return null. With 10 elements, index 10 returns null,
        // which tells the caller there are no more rows to fill.
        if (index < 0 || index >= globalLeaderboardElements.Length)
        {
            return null;
        }

        LeaderboardElement element = globalLeaderboardElements[index];
        // Ranks are shown counting from one, so row 0 is rank 1.
        element.SetRank(index + 1);
        element.SetName(name);
        element.SetScore(score);
        element.SetProfilePic(badge);
        return element;
    }

    private QuestInfoElement GetQuestElement(int index)
    {
        // Paths with no element get null here, so UpdateQuest and ShowQuestClaimedReward skip the
        // element for them.
        switch (index)
        {
            case 0:
                return masteryQuestElement;
            case 1:
                return powerQuestElement;
            case 2:
                return destructionQuestElement;
            default:
                return null;
        }
    }
}
