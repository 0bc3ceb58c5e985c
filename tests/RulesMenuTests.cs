/*
 * Builds UI components from bare GameObjects in code, without a scene, and checks what they show.
 * The checks cover a BasicUIView that caches its child widgets by name, a QuestInfoElement that
 * draws a path of seven quest nodes, LeaderboardElement ordinal suffixes and
 * GlobalLeaderboardUIHelper score bands. Child creates each widget as a RectTransform child, and
 * Click drives a Button's click handler directly. The static constructor shares the temp
 * PlayerPrefs file of RulesDataTests, because the quest element saves records.
 */
using System.Collections.Generic;
using System.Reflection;
using Bingo.Talrorex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Adds nothing; it gives the tests a concrete view type that can be added as a component.
/// </summary>
public class SampleView : BasicUIView
{
}

// Rules of BasicUIView, QuestInfoElement, LeaderboardElement and GlobalLeaderboardUIHelper.
public class RulesMenuTests
{
    static RulesMenuTests()
    {
        RulesDataTests.UseTempPrefs();
    }

    static T Child<T>(string name, Transform parent) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        // The constructor already attached the RectTransform, so it is fetched rather than added.
        return typeof(T) == typeof(RectTransform) ? go.GetComponent<T>() : go.AddComponent<T>();
    }

    static void Click(Button button)
    {
        // Calls the click handler directly, so listeners run without an EventSystem or a raycast.
        button.OnPointerClick(new PointerEventData(null));
    }

    [Fact]
    public void UIViewCollectsItsOwnWidgetsAndReplacesButtonDelegates()
    {
        SampleView view = new GameObject("rules.view", typeof(RectTransform)).AddComponent<SampleView>();
        Transform root = view.transform;
        Text score = Child<Text>("Score", root);
        Button play = Child<Button>("Play", root);
        uButton ok1 = Child<uButton>("Ok", root);
        Transform panel = Child<RectTransform>("TopPanel", root);
        // A lowercase twin of TopPanel; the panel cache is expected to hold only the exact name.
        Child<RectTransform>("toppanel", root);
        // A second "Ok" inside the panel tests that buttons sharing a name both receive delegates.
        uButton ok2 = Child<uButton>("Ok", panel);
        SampleView inner = Child<SampleView>("rules.inner", root);
        Image innerImage = inner.gameObject.AddComponent<Image>();
        Text innerText = Child<Text>("InnerText", inner.transform);
        Child<RectTransform>("InnerPanel", inner.transform);

        Assert.Same(score, view.texts["Score"]);
        // A missing key reads as null rather than throwing; InnerText belongs to the nested view's
        // cache.
        Assert.Null(view.texts["InnerText"]);               // belongs to the nested view
        Assert.Same(innerText, inner.texts["InnerText"]);
        Assert.Same(innerImage, view.images["rules.inner"]);   // a nested view's root is the outer view's
        Assert.Equal(new[] { "TopPanel" }, view.panels.cache.Keys);
        // With persistent set, Refresh(true) rescans and also picks up widgets inside nested
        // views.
        view.persistent = true;
        view.texts.Refresh(true);
        Assert.Same(innerText, view.texts["InnerText"]);

        view.SetTextString("Score", 42);
        Assert.Equal("42", score.text);

        List<string> calls = new List<string>();
        // The expected log shows the second delegate replacing the first, the all-buttons delegate
        // reaching both uButtons named Ok but not the plain Button, and the down delegate firing
        // once on pointer-down.
        view.SetButtonClickDelegate("Play", () => calls.Add("first"));
        view.SetButtonClickDelegate("Play", () => calls.Add("second"));
        view.SetAllButtonClickDelegate(b => calls.Add(b.transform.parent.name));
        view.SetButtonDownDelegate("Ok", b => calls.Add("down"));
        Click(play);
        Click(ok1);
        Click(ok2);
        ok1.OnPointerDown(new PointerEventData(null));
        Assert.Equal(new[] { "second", "rules.view", "TopPanel", "down" }, calls);
        Object.DestroyImmediate(view.gameObject);
    }

    /// <summary>
    /// Besides naming each node's line children, the array gives quest directions cycling from
    /// RightLine.
    /// </summary>
    static readonly string[] lines = { "BottomLine", "TopLine", "RightLine", "TopSideLine", "BottomSideLine" };

    /// <summary>
    /// Mirrors a quest node: a QuestStatus image whose colour marks the state, plus the five line
    /// children.
    /// </summary>
    static GameObject Node(string name, Transform parent)
    {
        RectTransform node = Child<RectTransform>(name, parent);
        Child<Image>("QuestStatus", node);
        foreach (string line in lines)
        {
            Child<RectTransform>(line, node);
        }
        return node.gameObject;
    }

    static Color NodeColor(GameObject node)
    {
        return node.transform.FindChild("QuestStatus").GetComponent<Image>().color;
    }

    static float LineWidth(GameObject node, string line)
    {
        return node.transform.FindChild(line).GetComponent<RectTransform>().sizeDelta.x;
    }

    static List<QuestData> Quests(params int[] finished)
    {
        List<QuestData> quests = new List<QuestData>();
        for (int i = 0; i < finished.Length; i++)
        {
            quests.Add(new QuestData { id = 900 + i, type = QuestType.Parts, title = "t" + i, description = "d" + i,
                direction = lines[(i + 2) % 5], position = i % 2, index = i,
                data = new MissionData { name = "rules.quest" + i, isFinished = finished[i] } });
        }
        return quests;
    }

    [Fact]
    public void QuestNodesShowCompletedAndCurrentInPathColourAndCountThem()
    {
        Transform root = new GameObject("rules.quests", typeof(RectTransform)).transform;
        QuestInfoElement element = root.gameObject.AddComponent<QuestInfoElement>();
        element.imgGrid = Child<Image>("Grid", root);
        element.mainQuest = Node("Main", root);
        element.questArray = new GameObject[7];
        for (int i = 0; i < 7; i++)
        {
            element.questArray[i] = Node("Quest" + i, root);
        }
        element.textPath = Child<Text>("Path", root);
        element.textTitle = Child<Text>("Title", root);
        element.textDescription = Child<Text>("Description", root);
        element.textQuestCount = Child<Text>("Count", root);
        element.btnReward = Child<Button>("Reward", root);
        element.btnSelect = Child<Button>("Select", root);
        // The colour the test expects for path 1, PATH OF POWER.
        Color power = new Color(0f, 0.67f, 1f, 1f);

        List<QuestData> quests = Quests(0, 0, 1, 1, 1, 1, 1);   // 0 = completed
        // Two completed quests make the third the current one: nodes 0–2 take the path colour, its
        // id 902 becomes the QuestManager's questID and its record is saved as current.
        element.SetQuestInfo(quests, 1);
        for (int i = 0; i < 7; i++)
        {
            Assert.Equal(i <= 2 ? power : Color.gray, NodeColor(element.questArray[i]));
        }
        Assert.Equal("2/7", element.textQuestCount.text);
        Assert.Equal("T2", element.textTitle.text);
        Assert.Equal("PATH OF POWER", element.textPath.text);
        Assert.Equal(902, MonoSingleton<QuestManager>.Instance.questID);
        MissionData saved = new MissionData();
        Assert.True(DataHandler.Load(saved, "rules.quest2"));
        Assert.Equal(1, saved.isCurrent);
        // No completed quest carries progress, so there is no unclaimed reward and the button
        // stays hidden.
        Assert.False(element.btnReward.gameObject.activeSelf);
        Assert.Equal(new Vector2(-2f, 0f), element.questArray[2].GetComponent<RectTransform>().anchoredPosition);
        Assert.Equal(44f, LineWidth(element.mainQuest, "RightLine"));
        Assert.Equal(116f, LineWidth(element.questArray[0], "TopSideLine"));  // completed: line to the next node
        // The current, unfinished node draws no line.
        Assert.Equal(0f, LineWidth(element.questArray[2], "BottomLine"));

        quests = Quests(0, 0, 0, 0, 0, 0, 0);
        // A completed quest with non-zero progress counts as an unclaimed reward, which shows the
        // reward button.
        quests[4].data.progress = 50;                            // an unclaimed reward
        element.SetQuestInfo(quests, 2);
        Assert.Equal("7/7", element.textQuestCount.text);
        Assert.Equal("QUEST FINISHED!", element.textTitle.text);
        Assert.Equal("WEAPON HAS BEEN UPGRADED TO LASER", element.textDescription.text);
        Assert.False(element.btnSelect.gameObject.activeSelf);
        Assert.True(element.btnReward.gameObject.activeSelf);
        // The last node has no next node: it draws no line and keeps its size.
        Assert.Equal(element.questArray[5].GetComponent<RectTransform>().sizeDelta, element.questArray[6].GetComponent<RectTransform>().sizeDelta);
        Object.DestroyImmediate(root.gameObject);
    }

    [Fact]
    public void RankSuffixesFollowEnglishOrdinals()
    {
        LeaderboardElement element = new GameObject("rules.rank").AddComponent<LeaderboardElement>();
        Text rank = new GameObject("rules.suffix").AddComponent<Text>(), number = new GameObject("rules.number").AddComponent<Text>();
        // rankText and numberText are private, so reflection stands in for inspector wiring.
        typeof(LeaderboardElement).GetField("rankText", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(element, rank);
        typeof(LeaderboardElement).GetField("numberText", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(element, number);
        int[] ranks = { 1, 2, 3, 4, 11, 12, 13, 21, 22, 23, 101, 102, 111, 112, 113 };
        // 11–13 and 111–113 take TH while 101 and 102 take ST and ND, so the suffix follows the
        // last two digits.
        string[] suffixes = { "ST", "ND", "RD", "TH", "TH", "TH", "TH", "ST", "ND", "RD", "ST", "ND", "TH", "TH", "TH" };
        for (int i = 0; i < ranks.Length; i++)
        {
            element.SetRank(ranks[i]);
            Assert.Equal(suffixes[i], rank.text);
            Assert.Equal(ranks[i].ToString(), number.text);
        }
        Object.DestroyImmediate(element.gameObject);
        Object.DestroyImmediate(rank.gameObject);
        Object.DestroyImmediate(number.gameObject);
    }

    [Fact]
    public void RankIndexBandsFromSToF()
    {
        GameObject holder = new GameObject("rules.global");
        // Deactivating before AddComponent keeps Awake from running.
        holder.SetActive(false);                                 // no Awake/OnEnable: only the bands are used
        GlobalLeaderboardUIHelper helper = holder.AddComponent<GlobalLeaderboardUIHelper>();
        // Values just below a band edge are exactly representable as float (the bands compare floats).
        long[] scores = { 500000000, 499999968, 100000000, 99999992, 50000000, 49999996, 1000000, 999999, 750000, 500000, 499999, 100000, 99999, 0 };
        // Expected bands: 0 from 500,000,000 up, 1 from 100,000,000, 2 from 50,000,000, 3 from
        // 1,000,000, 4 from 500,000, 5 from 100,000, and 6 below that, down to 0.
        int[] bands = { 0, 1, 1, 2, 2, 3, 3, 4, 4, 4, 5, 5, 6, 6 };
        for (int i = 0; i < scores.Length; i++)
        {
            Assert.Equal(bands[i], helper.GetRankIndex(scores[i]));
        }
        Object.DestroyImmediate(holder);
    }
}
