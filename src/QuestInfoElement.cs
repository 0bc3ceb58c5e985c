/*
 * Draws one quest path of seven nodes joined by lines, tinted with one of three colours chosen by
 * quest type. UpdateQuestStatus fetches the list for questIndex from QuestManager and passes it
 * through SetQuestInfo to SetCurrentQuestInfo. That method first zeroes every line, then picks the
 * current quest, places and tints each node, and stretches the guide line toward the next node.
 * Last it fills the counter, title, description and path texts. Choosing the current quest also
 * saves its isCurrent flag through DataHandler and sets QuestManager.questID.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using Bingo.Talrorex;

public class QuestInfoElement : MonoBehaviour
{
    /// <summary>
    /// Both the quest list and questArray must hold at least this many entries, because the loops
    /// index them without a length check.
    /// </summary>
    private const int MAXQUEST = 7;

    public Image imgGrid;
    public GameObject mainQuest;
    public GameObject[] questArray;
    public Text textPath;
    public Text textTitle;
    public Text textDescription;
    public Text textQuestCount;
    public Button btnReward;
    public Button btnSelect;

    /// <summary>
    /// At -1 Start shows nothing. Otherwise the value is cast to QuestType and indexes
    /// questTypeColor and path, so it must be 0 to 2.
    /// </summary>
    public int questIndex = -1;

    private Color[] questTypeColor;
    private string[] path = new string[]{"MASTERY", "POWER", "DESTRUCTION"};
    /// <summary>
    /// Child names looked up under every node; ResetCurrentQuestDisplay expects each node to have
    /// all five.
    /// </summary>
    private string[] line = new string[]{"BottomLine", "TopLine", "RightLine", "TopSideLine", "BottomSideLine"};
    /// <summary>
    /// Kept so SetQuestStatus can tint active nodes with the current type's colour.
    /// </summary>
    private int selectedIndex = 0;

    void Awake()
    {   
        questTypeColor = new Color[3];
        questTypeColor[0] = new Color (1f, 0.27f, 0f, 1f);
        questTypeColor[1] = new Color (0f, 0.67f, 1f, 1f);
        questTypeColor[2] = new Color (0.95f, 1f, 0f, 1f);
    }

    void Start()
    {
        UpdateQuestStatus();
    }

    public void UpdateQuestStatus ()
    {
        if (questIndex >= 0)
        {
            SetQuestInfo(
                MonoSingleton<QuestManager>.Instance.GetDataQuest((QuestType)questIndex), questIndex
            );
        }
    }

    public void SetQuestInfo (List<QuestData> data, int currentIndex) {
        SetCurrentQuestInfo(data, currentIndex);
    }

    public void SetCurrentQuestInfo (List<QuestData> data, int currentIndex) {
        // Lines are zeroed first so only the guides drawn below for this data stay visible.
        ResetCurrentQuestDisplay(data);

        string nextDirection = string.Empty;
        int numOfQuestFinished = 0;
        // Called for its result, but it also saves isCurrent on the quest it picks.
        int currentQuestIndex = CurrentQuestIndex(data);
        
        MonoSingleton<QuestManager>.Instance.questID = data[currentQuestIndex].id;

        selectedIndex = currentIndex;

        if (btnReward != null)
            btnReward.gameObject.SetActive(HasRewardNotClaimed(data));

        imgGrid.color = questTypeColor[currentIndex];
        mainQuest.transform.FindChild("QuestStatus").GetComponent<Image>().color = questTypeColor[currentIndex];
        
        // The main node's line toward the first quest uses the shorter main widths from
        // GetLineWidth.
        SetRectWidth(mainQuest.transform.FindChild(data[0].direction).GetComponent<RectTransform>(), GetLineWidth(data[0].direction, true));

        for (int index = 0; index < MAXQUEST; index++) {
            // Entries with isFinished 0 are the ones counted as done; if the first three are 0,
            // the counter reads "3/7".
            if (data[index].data.isFinished == 0) {
                numOfQuestFinished++;
            }

            // Stops any running tween on the status image before the node is recoloured.
            questArray[index].transform.FindChild("QuestStatus").GetComponent<Image>().DOKill();

            // The last node has no successor, so an empty direction makes SetQuestLineGuide draw
            // nothing from it.
            nextDirection = index < MAXQUEST - 1 ? data[index + 1].direction : string.Empty;

            SetQuestStatus(index, data[index].data.isFinished, data[index].data.isCurrent, data[index].position,
                           data[index].index);
            SetQuestLineGuide(index, data[index].data.isFinished, nextDirection);
        }

        if (textQuestCount != null) {
            textQuestCount.text = string.Format("{0}/{1}", numOfQuestFinished, MAXQUEST);
        }

        // The title, description, path colour and select button are only touched when textTitle is
        // assigned.
        if (textTitle != null) {
            textPath.color = questTypeColor[currentIndex];
            // When all seven count as done, CurrentQuestIndex finds no entry and returns 0, so the
            // finished text comes from the first quest's type.
            if (numOfQuestFinished == MAXQUEST)
            {
                textTitle.text = "QUEST FINISHED!";
                textDescription.text = GetFinishedDescription(data[currentQuestIndex]);
                btnSelect.gameObject.SetActive(false);
            } else {
                textTitle.text = data[currentQuestIndex].title.ToUpper();
                textDescription.text = data[currentQuestIndex].description.ToUpper();
            }
        }
        if (textPath != null) {
            textPath.text = string.Format ("PATH OF {0}", path[currentIndex]);
        }
    }

    private string GetFinishedDescription (QuestData data)
    {
        string text = string.Empty;
        // Types other than the three listed return an empty string.
        switch (data.type)
        {
            case QuestType.Ability:
                text = "TURN SPEED INCREASED TO 25%";
                break;
            case QuestType.Parts:
                text = "WEAPON HAS BEEN UPGRADED TO LASER";
                break;
            case QuestType.Upgrades:
                text = "JUMP POWERUP UNLOCKED";
                break;
        }
        return text;
    }

    public void ResetCurrentQuestDisplay (List<QuestData> data) {
        for (int index = 0; index < MAXQUEST; index++)
        {
            for (int linesIndex = 0; linesIndex < line.Length; linesIndex++)
            {
                SetRectWidth(
                    questArray[index].transform.FindChild(line[linesIndex]).GetComponent<RectTransform>(),
                    0f);
            }
        }
    }

    private void SetQuestStatus(int index, int isfinished, int current, int position, int posindex)
    {
        questArray[index].SetActive(true);
        // Grid step of 103 units: x = posindex*103 - 208, y = position*103; posindex 2 with
        // position 1 lands at (-2, 103).
        questArray[index].GetComponent<RectTransform>().anchoredPosition = new Vector2((posindex * 103)-208, (103 * position));
        // A node gets the type colour when isFinished is 0, or when it is both isFinished 1 and
        // current. Every other node is grey.
        questArray[index].transform.FindChild("QuestStatus").GetComponent<Image>().color = (isfinished == 1 && current == 1) || (isfinished == 0) ? 
            questTypeColor[selectedIndex] : Color.gray;
    }

    private void SetRectWidth (RectTransform rect, float size) {
        rect.sizeDelta = new Vector2(size, rect.sizeDelta.y);
    }

    private void SetQuestLineGuide (int index, int finished, string direction) {
        // A guide line leaves a node only when that node's isFinished is 0 and a next direction
        // exists.
        if (finished == 0 && direction != string.Empty) {
            SetRectWidth(questArray[index].transform.FindChild(direction).GetComponent<RectTransform>(), GetLineWidth(direction));
        }
    }

    private bool HasRewardNotClaimed (List<QuestData> data)
    {
        for (int index = 0; index < data.Count; index++)
        {
            // Scans the whole list rather than MAXQUEST; true as soon as an entry has isFinished 0
            // and progress above 0.
            if (data[index].data.isFinished == 0 && data[index].data.progress > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Width of a line by child name. The main node uses shorter right and side lines (44 and 102
    /// against 65 and 116). Unknown names get 65.
    /// </summary>
    private float GetLineWidth(string direction, bool isMain = false){

        switch(direction){
        case "BottomLine":
            return 65;
        case "TopLine":
            return 65;
        case "RightLine":
            return isMain ? 44 : 65;
        case "TopSideLine":
            return isMain ? 102 : 116;
        case "BottomSideLine":
            return isMain ? 102 : 116;
        default:
            return 65;
        }
    }

    /// <summary>
    /// Returns the first entry with isFinished 1, marks it current and saves it; isCurrent on other
    /// entries is left as it was.
    /// </summary>
    private int CurrentQuestIndex (List<QuestData> data) {
        for (int index = 0; index < MAXQUEST; index++) {
            if (data[index].data.isFinished == 1) {
                data[index].data.isCurrent = 1;
                DataHandler.Save(data[index].data);
                return index;
            }
        }
        return 0;
    }
}
