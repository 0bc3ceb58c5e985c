/*
 * Tests of saved-data rules and of the mission and daily-reward managers, all sharing one
 * PlayerPrefs store that the static constructor points at a temp file. Records are written and
 * read through DataHandler under their name, and storing "" under a key makes the next Load report
 * nothing stored. Because every test shares that store, each resets the keys it reads (missions
 * 0–17, the daily reward days) before it adds a manager to a new GameObject. Each test asserts
 * right after AddComponent, so the components are expected to have loaded their saved state by
 * then.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Bingo.Talrorex;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// One field of each kind DataHandler meets: public primitives and an enum, a private
/// [SerializeField] field, a [NonSerialized] field and a GameObject reference; the round trip
/// expects the first two kinds back, skipped at 0 and owner null.
/// </summary>
public class SampleRecord : BasicData
{
    public int number;
    public float ratio;
    public bool flag;
    public MissionType kind;
    public string text;
    [SerializeField] private int secret;
    [NonSerialized] public int skipped;
    public GameObject owner;

    /// <summary>
    /// Lets the test set and read the private serialized field without reflection.
    /// </summary>
    public int Secret { get { return secret; } set { secret = value; } }
}

/// <summary>
/// Its field names match columns of MissionData.csv, so models over it can fill type and target
/// from a CSV row.
/// </summary>
public class MissionCsvRow : BasicData
{
    public MissionType type;
    public float target;
}

/// <summary>
/// Expected to take type and target from the CSV row whose id is the GameObject's name, unless a
/// record saved under that name exists, which then wins.
/// </summary>
public class MissionCsvRowModel : BasicModel<MissionCsvRow>
{
    public MissionType type;
    public float target;

    public override string csvFileName { get { return "MissionData"; } }
}

public class MissionCsvRowUIModel : BasicUIModel<MissionCsvRow>
{
    public float target;

    /// <summary>
    /// csvIncluded true makes this UI model read the same CSV row as the model above.
    /// </summary>
    public override bool csvIncluded { get { return true; } }

    public override string csvFileName { get { return "MissionData"; } }
}

// Rules of saved data (DataHandler, BasicModel, BasicUIModel), MissionManager and DailyRewardManager.
public class RulesDataTests
{
    static RulesDataTests()
    {
        // A static constructor runs before any test of the class, so no save reaches the working
        // directory.
        UseTempPrefs();
    }

    // Saves go to a fresh temp file rather than the working directory. A record stored as "" reads as
    // nothing stored (DataHandler.Load gives false), which is how a test starts a record afresh.
    internal static void UseTempPrefs()
    {
        string path = Path.Combine(Path.GetTempPath(), "rules-prefs.json");
        // Starts every run from an empty store; File.Delete does nothing when the file is missing.
        File.Delete(path);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", path);
    }

    [Fact]
    public void DataHandlerRoundTripsSavedFieldsOnly()
    {
        // skipped and owner get non-default values, so reading them back as 0 and null proves they
        // were not stored.
        SampleRecord saved = new SampleRecord { name = "rules.sample", number = -7, ratio = 2.5f, flag = true, kind = MissionType.Jump, text = "hi",
            skipped = 9, owner = new GameObject("rules.owner") };
        saved.Secret = 11;
        DataHandler.Save(saved);

        SampleRecord loaded = new SampleRecord();
        Assert.True(DataHandler.Load(loaded, "rules.sample"));
        Assert.Equal("rules.sample", loaded.name);
        Assert.Equal(-7, loaded.number);
        Assert.Equal(2.5f, loaded.ratio);
        Assert.True(loaded.flag);
        Assert.Equal(MissionType.Jump, loaded.kind);
        Assert.Equal("hi", loaded.text);
        Assert.Equal(11, loaded.Secret);
        Assert.Equal(0, loaded.skipped);
        Assert.Null(loaded.owner);

        // Nothing stored: false and unchanged; stored fields only overwrite their own.
        SampleRecord other = new SampleRecord { text = "keep" };
        // A key never stored gives false; the partial JSON then sets number alone, and text keeps
        // "keep".
        Assert.False(DataHandler.Load(other, "rules.nothing"));
        PlayerPrefs.SetString("rules.partial", "{\"number\":5}");
        Assert.True(DataHandler.Load(other, "rules.partial"));
        Assert.Equal(5, other.number);
        Assert.Equal("keep", other.text);
        Object.DestroyImmediate(saved.owner);
    }

    [Fact]
    public void ModelsLoadCsvRowThenSavedDataByObjectName()
    {
        // Clearing "13" forces the CSV path, where the test expects row 13 to be a Multiplier
        // mission with target 5.
        PlayerPrefs.SetString("13", "");
        MissionCsvRowModel fromCsv = new GameObject("13").AddComponent<MissionCsvRowModel>();
        Assert.Equal(MissionType.Multiplier, fromCsv.type);
        Assert.Equal(5f, fromCsv.target);

        // A saved record under "14" must override CSV row 14 for the model.
        DataHandler.Save(new MissionCsvRow { name = "14", type = MissionType.Jump, target = 99f });
        MissionCsvRowModel fromSave = new GameObject("14").AddComponent<MissionCsvRowModel>();
        Assert.Equal(MissionType.Jump, fromSave.type);
        Assert.Equal(99f, fromSave.target);

        MissionCsvRowUIModel uiModel = new GameObject("14").AddComponent<MissionCsvRowUIModel>();
        Assert.Equal(10f, uiModel.target);      // UI models ignore saved data
        // Clears "14" so later tests building a model on that name fall back to the CSV.
        PlayerPrefs.SetString("14", "");
        Object.DestroyImmediate(fromCsv.gameObject);
        Object.DestroyImmediate(fromSave.gameObject);
        Object.DestroyImmediate(uiModel.gameObject);
    }

    static void ClearMissions()
    {
        // The tests treat ids 0–17 as six mission types of three consecutive ids each.
        for (int i = 0; i < 18; i++)
        {
            PlayerPrefs.SetString("Mission" + i, "");
        }
    }

    static void StoreMission(int id, int finished, int current)
    {
        DataHandler.Save(new MissionData { name = "Mission" + id, isFinished = finished, isCurrent = current });
    }

    static MissionData SavedMission(int id)
    {
        MissionData data = new MissionData();
        // Asserting inside the helper means every id read must have a saved record.
        Assert.True(DataHandler.Load(data, "Mission" + id));
        return data;
    }

    [Fact]
    public void DailyMissionsRestoreCurrentOnesElsePickFirstOpenOfThreeTypes()
    {
        ClearMissions();
        // Two current missions are restored as they are and in id order, without topping the set
        // up to three.
        StoreMission(4, 0, 1);
        StoreMission(16, 0, 1);
        MissionManager restored = new GameObject("rules.missions").AddComponent<MissionManager>();
        Assert.Equal(new[] { 4, 16 }, restored.GetDailyMissions().ConvertAll(m => m.id));

        ClearMissions();
        // With the first id of every type finished, the pick is expected to land on the second id
        // of three different types, so id % 3 == 1.
        foreach (int id in new[] { 0, 3, 6, 9, 12, 15 })
        {
            StoreMission(id, 1, 0);         // the first mission of every type is finished
        }
        MissionManager fresh = new GameObject("rules.missions").AddComponent<MissionManager>();
        List<DataMission> daily = fresh.GetDailyMissions();
        Assert.Equal(3, daily.Count);
        Assert.Equal(3, new HashSet<MissionType>(daily.ConvertAll(m => m.type)).Count);
        int current = 0;
        // SavedMission asserts that each of the 18 records exists, so the manager must have saved
        // all of them, with exactly three marked current.
        for (int id = 0; id < 18; id++)
        {
            current += SavedMission(id).isCurrent;
        }
        Assert.Equal(3, current);
        foreach (DataMission mission in daily)
        {
            Assert.Equal(1, mission.id % 3);
            Assert.Equal(1, SavedMission(mission.id).isCurrent);
        }
        Object.DestroyImmediate(restored.gameObject);
        Object.DestroyImmediate(fresh.gameObject);
    }

    [Fact]
    public void MissionProgressCompletesAtTargetAndThenStops()
    {
        ClearMissions();
        MissionManager manager = new GameObject("rules.missions").AddComponent<MissionManager>();
        DataMission first = manager.GetDailyMission(0), second = manager.GetDailyMission(1);

        // Progress reaching the target finishes the mission; target - 1 plus 1 finishes it, and a
        // later +5 leaves progress capped at target.
        manager.UpdateMission(first, first.target - 1);
        Assert.Equal(0, SavedMission(first.id).isFinished);
        manager.UpdateMission(first, 1);
        Assert.Equal(1, SavedMission(first.id).isFinished);
        Assert.Equal(first.target, SavedMission(first.id).progress);
        manager.UpdateMission(first, 5);
        Assert.Equal(first.target, first.data.progress);

        // Progress reported by type reaches only the daily mission of that type; the third one, of
        // another type, stays at 0.
        manager.CheckMissionCompletion(second.type, 1);
        Assert.Equal(1f, SavedMission(second.id).progress);
        Assert.Equal(0f, manager.GetDailyMission(2).data.progress);
        // A direct edit of data is persisted only by calling Save.
        second.data.progress = 3f;
        second.Save();
        Assert.Equal(3f, SavedMission(second.id).progress);
        Object.DestroyImmediate(manager.gameObject);
    }

    /// <summary>
    /// Clears every day's claim record, sets the streak and writes the last-claim time as now minus
    /// sinceLastClaim, formatted with the current culture.
    /// </summary>
    static DailyRewardManager Daily(int streak, TimeSpan sinceLastClaim)
    {
        for (int i = 0; i < DailyRewardManager.MAXDAYS; i++)
        {
            PlayerPrefs.SetString("DailyReward" + i, "");
        }
        PlayerPrefs.SetInt("DailyRewardStreak", streak);
        PlayerPrefs.SetString("DailyRewardTimestamp", (DateTime.Now - sinceLastClaim).ToString());
        return new GameObject("rules.daily").AddComponent<DailyRewardManager>();
    }

    static int SavedClaim(int day)
    {
        DailyRewardData data = new DailyRewardData();
        Assert.True(DataHandler.Load(data, "DailyReward" + day));
        return data.isClaimed;
    }

    [Fact]
    public void DailyStreakContinuesResetsAfterTwoDaysAndWrapsAfterDaySeven()
    {
        // 2 days less 5 minutes since the last claim still continues the streak: 3 becomes 4 and
        // the timestamp is renewed to now.
        DailyRewardManager manager = Daily(3, TimeSpan.FromDays(2) - TimeSpan.FromMinutes(5));
        manager.OnClaimDailyReward();
        Assert.Equal(4, PlayerPrefs.GetInt("DailyRewardStreak"));
        Assert.True(DateTime.Now - DateTime.Parse(PlayerPrefs.GetString("DailyRewardTimestamp")) < TimeSpan.FromMinutes(1));
        Object.DestroyImmediate(manager.gameObject);

        // The region changes after the last claim (Thai dates count years from 543 BC), and back after this one.
        manager = Daily(1, TimeSpan.FromDays(1));
        // The timestamp was written under the earlier culture while the claim runs under th-TH;
        // the expected streak of 2 means the one-day gap still reads as consecutive.
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("th-TH");
        manager.OnClaimDailyReward();
        // The culture is restored first, so that DateTime.Parse below reads the new timestamp
        // under the invariant culture.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal(2, PlayerPrefs.GetInt("DailyRewardStreak"));
        Assert.True(DateTime.Now - DateTime.Parse(PlayerPrefs.GetString("DailyRewardTimestamp")) < TimeSpan.FromMinutes(1));
        Object.DestroyImmediate(manager.gameObject);

        // Exactly two days breaks the streak: it resets to 1 and the day-3 claim record is
        // cleared.
        manager = Daily(5, TimeSpan.FromDays(2));
        manager.GetDailyRewardData(2).isClaimed = 1;
        manager.OnClaimDailyReward();
        Assert.Equal(1, PlayerPrefs.GetInt("DailyRewardStreak"));
        Assert.Equal(0, SavedClaim(2));
        Object.DestroyImmediate(manager.gameObject);

        // After day 7, the next claim wraps the streak to 1 and clears day 7's claim.
        manager = Daily(7, TimeSpan.FromDays(1));
        manager.GetDailyRewardData(6).isClaimed = 1;
        manager.OnClaimDailyReward();
        Assert.Equal(1, PlayerPrefs.GetInt("DailyRewardStreak"));
        Assert.Equal(0, SavedClaim(6));
        Object.DestroyImmediate(manager.gameObject);
    }

    [Fact]
    public void ClaimedDaysSixFiveAndSevenGrantBoosterMagnetAndMissile()
    {
        // The singleton is shared with other tests, so the flag is put back to 1 at the end; 0
        // marks the destruction path as finished.
        QuestManager quests = MonoSingleton<QuestManager>.Instance;
        quests.destructionQuestFinished = 1;
        DailyRewardManager manager = Daily(6, TimeSpan.FromDays(1));
        manager.VerifyDailyReward();            // day 6 not claimed: nothing
        Assert.False(manager.useBooster);

        // Streak 6 with day 6 (index 5) claimed grants only the booster.
        manager.GetDailyRewardData(5).isClaimed = 1;
        manager.VerifyDailyReward();
        Assert.True(manager.useBooster && !manager.useMagnet && !manager.useMissile);

        // Each VerifyDailyReward call recomputes every flag from the current streak, so the
        // booster turns off when day 5 gives the magnet.
        manager.dailyRewardStreak = 5;
        manager.GetDailyRewardData(4).isClaimed = 1;
        manager.VerifyDailyReward();
        Assert.True(!manager.useBooster && manager.useMagnet && !manager.useMissile);

        manager.dailyRewardStreak = 7;
        manager.GetDailyRewardData(6).isClaimed = 1;
        manager.VerifyDailyReward();
        Assert.True(!manager.useBooster && !manager.useMagnet && manager.useMissile);

        quests.destructionQuestFinished = 0;    // the finished destruction path also grants the missile
        manager.dailyRewardStreak = 5;
        manager.VerifyDailyReward();
        Assert.True(manager.useMagnet && manager.useMissile);
        quests.destructionQuestFinished = 1;
        Object.DestroyImmediate(manager.gameObject);
    }
}
