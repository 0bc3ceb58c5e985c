using UnityEngine;
using System.Collections.Generic;
using Bingo.Talrorex;

/// <summary>
/// Loads the three quest paths from Data/QuestData, keeps each quest's saved state and completes
/// the current quest when a run stops. The *QuestFinished flags are 0 once the last quest of their
/// path is completed, 1 before.
/// </summary>
public class QuestManager : MonoSingleton<QuestManager>
{
    private const string QUESTDATA = "Data/QuestData";

    public int masteryQuestFinished = 1;
    public int powerQuestFinished = 1;
    public int destructionQuestFinished = 1;

    // The quest the next run plays for; ShipView checks its condition while flying.
    public int questID;
    // The selected path, 0 to 2 (QuestType).
    public int currentQuestTypeIndex;

    private Dictionary<QuestType, List<QuestData>> questDictionary;
    private List<QuestData> allQuests;

    void Awake()
    {
        LoadQuests();
    }

    public List<QuestData> GetDataQuest(QuestType type)
    {
        LoadQuests();
        return questDictionary[type];
    }

    public void SetCurrentQuest(int questID)
    {
        QuestData quest = GetQuest(questID);
        if (quest == null)
        {
            return;
        }

        this.questID = questID;
        currentQuestTypeIndex = (int)quest.type;

        if (quest.data.isFinished == 1 && quest.data.isCurrent == 0)
        {
            quest.data.isCurrent = 1;
            DataHandler.Save(quest.data);
        }
    }

    public void CheckReward()
    {
        LoadQuests();
        UpdatePathFlags();
    }

    /// <summary>
    /// Whether the run has met the current quest's condition: GameManager.hasCompletedQuest for
    /// the quests ShipView watches (0, 5, 11, 19, 20), the run statistics for the others.
    /// </summary>
    public bool IsCurrentQuestMet()
    {
        QuestData quest = GetQuest(questID);
        return quest != null && quest.data.isFinished == 1 && (GameManager.hasCompletedQuest || IsMetByRunStatistics(quest.id));
    }

    /// <summary>
    /// Called when a run stops, once per run however often: the current quest is completed if the
    /// run met its condition, and the path moves on to its next quest.
    /// </summary>
    public void StopCurrentQuest()
    {
        if (GameManager.isQuestStopped)
        {
            return;
        }
        GameManager.isQuestStopped = true;

        if (IsCurrentQuestMet())
        {
            QuestData quest = GetQuest(questID);
            quest.data.isFinished = 0;
            quest.data.isCurrent = 0;
            DataHandler.Save(quest.data);

            List<QuestData> path = questDictionary[quest.type];
            int next = path.IndexOf(quest) + 1;
            if (next < path.Count)
            {
                path[next].data.isCurrent = 1;
                DataHandler.Save(path[next].data);
                questID = path[next].id;
            }

            UpdatePathFlags();
            Debug.Log("Completed Quest " + quest.id);

            Bingo.Messenger.Send<GameEventTags>(GameEventTags.ONCOMPLETEDQUEST, quest.id);
        }

        // The flag belongs to the run that just stopped.
        GameManager.hasCompletedQuest = false;
    }

    /// <summary>
    /// Conditions of the quests ShipView does not watch, as Data/QuestData describes them.
    /// </summary>
    private bool IsMetByRunStatistics(int id)
    {
        switch (id)
        {
        case 1:
        case 7:
            return GameManager.hasBoosted;
        case 2:
            return GameManager.distance >= 1000f;
        case 3:
            return GameManager.nearMiss >= 5f;
        case 4:
            return GameManager.jumpCount >= 3f;
        case 6:
            return GameManager.mulitplier >= 10f;
        case 8:
            return GameManager.invincibilityCount >= 1;
        case 9:
            return GameManager.magnetCount >= 1;
        case 10:
            return GameManager.orbsWithRestriction >= 20;
        case 12:
            return GameManager.invincibilityTime >= 20f;
        case 13:
            return GameManager.boosterCount + GameManager.invincibilityCount + GameManager.magnetCount >= 5;
        case 14:
            return GameManager.kills >= 1;
        case 15:
            return GameManager.hits >= 10;
        case 16:
            return GameManager.shots >= 50;
        case 17:
            return GameManager.kills >= 3;
        case 18:
            return GameManager.kills >= 5;
        default:
            return false;
        }
    }

    private QuestData GetQuest(int id)
    {
        LoadQuests();
        return allQuests.Find(quest => quest.id == id);
    }

    private void LoadQuests()
    {
        if (questDictionary != null)
        {
            return;
        }

        Dictionary<QuestType, List<QuestData>> paths = new Dictionary<QuestType, List<QuestData>>();
        paths.Add(QuestType.Ability, new List<QuestData>());
        paths.Add(QuestType.Upgrades, new List<QuestData>());
        paths.Add(QuestType.Parts, new List<QuestData>());

        // Columns: id, type, title, description, direction, position, index, progress, isFinished.
        List<QuestData> quests = new List<QuestData>();
        List<string[]> rows = new DataLoader(Resources.Load(QUESTDATA) as TextAsset).GetDataList;
        for (int i = 0; i < rows.Count; i++)
        {
            QuestData quest = ParseQuestData(rows[i]);
            quests.Add(quest);
            paths[quest.type].Add(quest);
        }
        allQuests = quests;
        questDictionary = paths;

        UpdatePathFlags();

        // Until the menu picks one, the next run plays for the current quest of the selected path.
        List<QuestData> selected = questDictionary[(QuestType)currentQuestTypeIndex];
        QuestData current = selected.Find(quest => quest.data.isFinished == 1);
        if (current != null)
        {
            questID = current.id;
        }
        else
        {
            questID = selected[0].id;
        }
    }

    private QuestData ParseQuestData(string[] row)
    {
        QuestData quest = new QuestData();
        quest.id = int.Parse(row[0]);
        quest.type = (QuestType)int.Parse(row[1]);
        quest.title = row[2];
        quest.description = row[3];
        quest.direction = row[4];
        quest.position = int.Parse(row[5]);
        quest.index = int.Parse(row[6]);

        // Saved state wins; the CSV values seed it only when nothing was stored yet (cells come
        // trimmed from DataLoader).
        quest.data = new MissionData();
        if (!DataHandler.Load(quest.data, "Quest" + quest.id))
        {
            quest.data.name = "Quest" + quest.id;
            quest.data.isFinished = int.Parse(row[8]);
            quest.data.progress = float.Parse(row[7], System.Globalization.CultureInfo.InvariantCulture);
            DataHandler.Save(quest.data);
        }

        return quest;
    }

    private void UpdatePathFlags()
    {
        masteryQuestFinished = IsPathFinished(QuestType.Ability) ? 0 : 1;
        powerQuestFinished = IsPathFinished(QuestType.Upgrades) ? 0 : 1;
        destructionQuestFinished = IsPathFinished(QuestType.Parts) ? 0 : 1;
    }

    private bool IsPathFinished(QuestType type)
    {
        List<QuestData> path = questDictionary[type];
        return path.Count > 0 && path[path.Count - 1].data.isFinished == 0;
    }
}
