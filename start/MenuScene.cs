/*
 * Builds the main menu canvas in code and fills a MainMenuUIView's fields with what it builds:
 * profile and stat texts, three quest paths with their selection marks, mission rows and lists,
 * the daily reward calendar, the ship shop, the donate panel and the global leaderboard rows. The
 * helpers below each build one element and return the component or objects the view stores. After
 * the view is filled, the controller and the leaderboard helper go on the same canvas object. The
 * day buttons and the two mission buttons then get listeners, and the helper gets its rank badges.
 * Panels, templates and rows that must wait for an action start inactive.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The main menu canvas: MainMenuUIView, MainMenuUIController and GlobalLeaderboardUIHelper with
/// their elements (three quest paths, ship selection, daily rewards, missions, leaderboard rows).
/// </summary>
static partial class Scene
{
    /// <summary>
    /// Used both for how many leaderboard rows are built and for view.leaderboardGlobalCount, so
    /// the two always agree.
    /// </summary>
    const int LeaderboardRows = 10;

    /// <summary>
    /// The view, controller and leaderboard helper all sit on the one MainMenuCanvas object this
    /// returns the view of.
    /// </summary>
    static MainMenuUIView BuildMainMenu(Transform root)
    {
        RectTransform canvas = Ui(root, "MainMenuCanvas", new Vector2(1920, 1080));
        Group(canvas);
        MainMenuUIView view = canvas.gameObject.AddComponent<MainMenuUIView>();

        view.buttonPlay = Btn(canvas, "ButtonPlay", "PLAY");

        RectTransform profile = Ui(canvas, "Profile", new Vector2(600, 400));
        Labels(view, profile, "TextPlayerName", "TextHighScore", "TextBestDistance", "TextOrbs", "TextClass", "TextWorldIndicator");

        RectTransform stats = Ui(canvas, "ExpandedStats", new Vector2(600, 600));
        Labels(view, stats, "TextStatScore", "TextStatDistance", "TextStatOrbs", "TextStatSector", "TextStatMultiplier",
            "TextStatNearMiss", "TextStatShipDestroyed", "TextStatJumps", "TextStatTimePlayed");

        // The quest elements come before MainMenuUIController: their Start sets QuestManager.questID,
        // and the controller's Start must run last.
        RectTransform quests = Ui(canvas, "Quests", new Vector2(1920, 600));
        view.masteryQuestElement = QuestElement(quests, "QuestMastery", "Mastery", 0);
        view.powerQuestElement = QuestElement(quests, "QuestPower", "Power", 1);
        view.destructionQuestElement = QuestElement(quests, "QuestDestruction", "Destruction", 2);
        // Indexed like questIndex: 0 Mastery, 1 Power, 2 Destruction, each mark starting hidden.
        view.questSelectionMarks = new GameObject[3];
        string[] marks = { "QuestMarkMastery", "QuestMarkPower", "QuestMarkDestruction" };
        for (int i = 0; i < 3; i++)
        {
            view.questSelectionMarks[i] = Img(quests, marks[i], new Vector2(40, 40)).gameObject;
            view.questSelectionMarks[i].SetActive(false);
        }
        view.questListPanel = Ui(quests, "QuestListPanel", new Vector2(1920, 600)).gameObject;
        view.textQuestReward = Label(quests, "TextQuestReward");

        RectTransform missions = Ui(canvas, "Missions", new Vector2(900, 600));
        // Two sets of three rows, "Mission0..2" and "MissionExpanded0..2", both children of the
        // Missions panel.
        view.currentMissions = MissionRowsOf(missions, "Mission", 3);
        view.currentMissionsExpanded = MissionRowsOf(missions, "MissionExpanded", 3);
        RectTransform missionList = Ui(missions, "MissionListPanel", new Vector2(900, 600));
        view.missionListPanel = missionList.gameObject;
        view.pendingMissionList = Ui(missionList, "PendingMissionList", new Vector2(900, 300));
        view.claimedMissionList = Ui(missionList, "ClaimedMissionList", new Vector2(900, 300));
        // The row template the view clones into the two lists.
        view.missionListRow = MissionRow(missionList, "MissionRow");
        // Hidden so the template itself never shows as a fourth row; only its clones are meant to
        // appear.
        view.missionListRow.gameObject.SetActive(false);
        Button buttonMissions = Btn(missions, "ButtonMissions", "ALL MISSIONS");
        Button buttonCloseMissions = Btn(missionList, "ButtonCloseMissions", "CLOSE");

        view.rewardElement = DailyReward(canvas);
        // A child of the reward element, so it is laid out and shown or hidden together with the
        // calendar.
        view.textDailyRewardClaimed = Label(view.rewardElement.transform, "TextDailyRewardClaimed");

        RectTransform shipPanel = Ui(canvas, "ShipSelectionPanel", new Vector2(1920, 1080));
        view.shipSelectionPanel = shipPanel.gameObject;
        view.shipSelectionElement = ShipSelection(shipPanel);
        // The shop opens with ButtonShipSelection.
        view.shipSelectionPanel.SetActive(false);
        view.buttonShipSelection = Btn(canvas, "ButtonShipSelection", "SHIPS");

        view.donatePanel = Ui(canvas, "DonatePanel", new Vector2(800, 600)).gameObject;
        view.donatePanel.SetActive(false);
        // Parented to the canvas, not the donate panel, so it can show while the panel stays
        // inactive.
        view.donateConnectionError = Label(canvas, "DonateConnectionError", "NO CONNECTION").gameObject;
        view.donateConnectionError.SetActive(false);

        RectTransform leaderboard = Ui(canvas, "LeaderboardGlobal", new Vector2(900, 900));
        view.globalLeaderboardElements = LeaderboardRowsOf(leaderboard, LeaderboardRows);
        view.leaderboardGlobalLoader = Label(leaderboard, "LeaderboardGlobalLoader", "LOADING").gameObject;
        view.leaderboardGlobalLoader.SetActive(false);
        RectTransform error = Ui(leaderboard, "LeaderboardGlobalError", new Vector2(900, 200));
        Label(error, "TextLeaderboardError", "LEADERBOARD UNAVAILABLE");
        view.leaderboardGlobalErrorButton = Btn(error, "ButtonLeaderboardRetry", "RETRY");
        view.leaderboardGlobalError = error.gameObject;
        view.leaderboardGlobalError.SetActive(false);
        // Same constant as the row count above, so the view never reads past the rows array.
        view.leaderboardGlobalCount = LeaderboardRows;

        MainMenuUIController controller = canvas.gameObject.AddComponent<MainMenuUIController>();
        // The inspector's persistent listeners: each day of the calendar claims its reward, the
        // missions button opens the full list and its close button closes it.
        for (int i = 0; i < view.rewardElement.dailyReward.Length; i++)
        {
            // A fresh copy per pass: a lambda capturing i itself would see the loop's final value,
            // dailyReward.Length, on every button.
            int day = i;
            // Needs the Button that DailyReward adds to each day slot; without it GetComponent
            // returns null and AddListener throws.
            view.rewardElement.dailyReward[i].GetComponent<Button>().onClick.AddListener(delegate { controller.ClaimReward(day); });
        }
        buttonMissions.onClick.AddListener(delegate { view.SetMissionsExpandState(true); });
        buttonCloseMissions.onClick.AddListener(delegate { view.SetMissionsExpandState(false); });
        GlobalLeaderboardUIHelper leaderboardHelper = canvas.gameObject.AddComponent<GlobalLeaderboardUIHelper>();
        // One badge per rank class S, A, B, C, D, E, F (GetRankIndex gives 0..6).
        Sprite[] badges = new Sprite[7];
        for (int i = 0; i < badges.Length; i++)
        {
            // Substring(i, 1) takes the i-th letter, so i = 0 gives "RankS" and i = 6 gives
            // "RankF", matching indices 0..6.
            badges[i] = BlankSprite("Rank" + "SABCDEF".Substring(i, 1));
        }
        // Passed by field name, so the badge array reaches the helper's rankBadges field without a
        // public setter.
        Set(leaderboardHelper, "rankBadges", badges);

        return view;
    }

    /// <summary>
    /// One quest path: a grid image, the main node and seven nodes, each with a QuestStatus image and
    /// the five guide lines, plus the texts and the select/reward buttons.
    /// </summary>
    static QuestInfoElement QuestElement(Transform parent, string name, string suffix, int index)
    {
        // One 600x400 panel per path; BuildMainMenu places all three inside the Quests panel.
        RectTransform rect = Ui(parent, name, new Vector2(600, 400));
        QuestInfoElement element = rect.gameObject.AddComponent<QuestInfoElement>();
        // Matches the index BuildMainMenu passes (0, 1, 2), the same order as questSelectionMarks.
        element.questIndex = index;
        element.imgGrid = Img(rect, "ImageGrid");
        element.mainQuest = QuestNode(rect, "MainQuest");
        // Seven nodes besides mainQuest, named "Quest0" to "Quest6".
        element.questArray = new GameObject[7];
        for (int i = 0; i < 7; i++)
        {
            element.questArray[i] = QuestNode(rect, "Quest" + i);
        }
        Labels(element, rect, "TextPath", "TextTitle", "TextDescription", "TextQuestCount");
        // The suffix keeps the three paths' buttons apart by name, e.g. "ButtonRewardPower", so a
        // lookup by name finds just one.
        element.btnReward = Btn(rect, "ButtonReward" + suffix, "CLAIM");
        element.btnSelect = Btn(rect, "ButtonSelect" + suffix, "SELECT");
        return element;
    }

    /// <summary>
    /// A 60x60 node holding the status image and five guide lines; callers keep only the
    /// GameObject.
    /// </summary>
    static GameObject QuestNode(Transform parent, string name)
    {
        RectTransform node = Ui(parent, name, new Vector2(60, 60));
        Img(node, "QuestStatus", new Vector2(60, 60));
        foreach (string line in new[] { "BottomLine", "TopLine", "RightLine", "TopSideLine", "BottomSideLine" })
        {
            // Each line is 0 wide and 4 high, a thin bar whose width is left for later sizing.
            Img(node, line, new Vector2(0, 4));
        }
        return node.gameObject;
    }

    static ShipSelectionElement ShipSelection(Transform parent)
    {
        RectTransform rect = Ui(parent, "ShipSelection", new Vector2(1400, 800));
        ShipSelectionElement element = rect.gameObject.AddComponent<ShipSelectionElement>();
        Labels(element, rect, "TextShipName", "TextShipPrice");
        element.textLoad = Label(rect, "TextLoad", "LOADING");
        element.imgHandling = Img(rect, "ImageHandling");
        element.imgPower = Img(rect, "ImagePower");
        element.imgAcceleration = Img(rect, "ImageAcceleration");
        // The four ship buttons get no caption text, unlike ButtonAboard.
        element.buttonShip0 = Btn(rect, "ButtonShip0", null);
        element.buttonShip1 = Btn(rect, "ButtonShip1", null);
        element.buttonShip2 = Btn(rect, "ButtonShip2", null);
        element.buttonShip3 = Btn(rect, "ButtonShip3", null);
        element.buttonAboard = Btn(rect, "ButtonAboard", "ABOARD");
        element.rectShipSelector = Ui(rect, "ShipSelector", new Vector2(300, 8));
        element.rectShipMask = Ui(rect, "ShipMask", new Vector2(600, 400));
        element.rectDividerLoad = Ui(rect, "DividerLoad", new Vector2(179, 2));
        element.textTotalOrbs = Label(rect, "TextTotalOrbs");

        // The 3D preview: a pivot holding the four ship models and the camera that films them.
        GameObject preview = Child(rect, "ShipPreview", new Vector3(0f, -2000f, 0f));
        element.centerPivot = Child(preview.transform, "CenterPivot");
        element.shipModel = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            // Four model holders under the pivot, so turning centerPivot turns all of them
            // together.
            element.shipModel[i] = Child(element.centerPivot.transform, "ShipModel" + i);
        }
        element.uiShipCamera = Add<Camera>(preview.transform, "UIShipCamera");
        // The camera stands 2 up and 12 back from the preview's origin.
        element.uiShipCamera.transform.localPosition = new Vector3(0f, 2f, -12f);
        return element;
    }

    /// <summary>Seven day slots, each a button with a CanvasGroup, an "Image" and a "TextReward", and the timer text.</summary>
    static RewardElement DailyReward(Transform parent)
    {
        RectTransform rect = Ui(parent, "DailyReward", new Vector2(1200, 300));
        RewardElement element = rect.gameObject.AddComponent<RewardElement>();
        // Both arrays are sized by MAXDAYS, one slot and one sprite per day, so indices line up
        // with ClaimReward(day).
        element.dailyReward = new GameObject[DailyRewardManager.MAXDAYS];
        element.sprDailyReward = new Sprite[DailyRewardManager.MAXDAYS];
        for (int i = 0; i < DailyRewardManager.MAXDAYS; i++)
        {
            // Names start at 1: i = 0 gives "Day1".
            RectTransform day = Ui(rect, "Day" + (i + 1), new Vector2(150, 200));
            // Each day gets its own CanvasGroup, so a single day can be faded without touching the
            // others.
            Group(day);
            Img(day, "Image", new Vector2(100, 100));
            Label(day, "TextReward");
            // The Button BuildMainMenu's loop looks up on dailyReward[i] to wire ClaimReward.
            day.gameObject.AddComponent<Button>();
            element.dailyReward[i] = day.gameObject;
            element.sprDailyReward[i] = BlankSprite("Reward" + (i + 1));
        }
        element.sprClaimed = BlankSprite("Claimed");
        element.textTimer = Label(rect, "TextTimer");
        return element;
    }

    /// <summary>
    /// Rows are named prefix plus index, e.g. "Mission0", and returned in that order.
    /// </summary>
    static MissionElement[] MissionRowsOf(Transform parent, string prefix, int count)
    {
        MissionElement[] rows = new MissionElement[count];
        for (int i = 0; i < count; i++)
        {
            rows[i] = MissionRow(parent, prefix + i);
        }
        return rows;
    }

    static MissionElement MissionRow(Transform parent, string name)
    {
        RectTransform rect = Ui(parent, name, new Vector2(800, 80));
        MissionElement row = rect.gameObject.AddComponent<MissionElement>();
        Labels(row, rect, "TextTitle", "TextPercentage");
        row.imageSlider = Img(rect, "ImageSlider", new Vector2(600, 10));
        // In-progress rows use a light blue (0, 0.67, 1) and completed ones a green (0.2, 1, 0.2),
        // set by field name.
        Set(row, "inProgressColor", new Color(0f, 0.67f, 1f, 1f));
        Set(row, "completeColor", new Color(0.2f, 1f, 0.2f, 1f));
        return row;
    }

    static LeaderboardElement[] LeaderboardRowsOf(Transform parent, int count)
    {
        LeaderboardElement[] rows = new LeaderboardElement[count];
        for (int i = 0; i < count; i++)
        {
            RectTransform rect = Ui(parent, "LeaderboardRow" + i, new Vector2(800, 80));
            LeaderboardElement row = rect.gameObject.AddComponent<LeaderboardElement>();
            // A RawImage for the profile picture, separate from the sprite badge built below.
            Set(row, "profilePic", Ui<RawImage>(rect, "ProfilePic", new Vector2(64, 64)));
            Set(row, "username", Label(rect, "TextUsername"));
            Set(row, "scoreText", Label(rect, "TextScore"));
            Set(row, "rankText", Label(rect, "TextRank"));
            Set(row, "numberText", Label(rect, "TextNumber"));
            Image badge = Img(rect, "ProfilePicSprite", new Vector2(64, 64));
            // The badge Image starts hidden inside the row, apart from the row's own active state.
            badge.gameObject.SetActive(false);
            Set(row, "profilePicSprite", badge);
            // Rows appear when a score fills them.
            rect.gameObject.SetActive(false);
            rows[i] = row;
        }
        return rows;
    }

    static Sprite BlankSprite(string name)
    {
        // A 4x4 texture with nothing drawn; the sprite covers all of it with a centred pivot, so
        // only its name tells one sprite from another.
        Texture2D texture = new Texture2D(4, 4);
        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }
}
