/*
 * Runs a seven-day daily reward streak and a one-hour hourly reward cooldown. The streak and both
 * timestamps are kept in PlayerPrefs, and a claim record for each day is kept through DataHandler.
 * Awake loads or creates the seven day records. Start fills in any missing timestamps, caches them
 * as DateTime values, then arms a wait that claims the daily reward once a day has passed and
 * re-arms itself. Each claim advances or restarts the streak, broadcasts it, refreshes the
 * power-up flags and stamps the claim time. The eligibility and countdown queries compare the
 * cached DateTimes with the local clock.
 */
using UnityEngine;
using System;
using System.Globalization;
using Bingo;
using Bingo.Utilities;
using Bingo.Talrorex;

public class DailyRewardManager : MonoSingleton<DailyRewardManager>{
    /// <summary>
    /// Sets how many day records Awake builds and ResetDailyRewardData clears. OnClaimDailyReward
    /// wraps the streak from 8 back to 1 with its own literal, so that literal must change along
    /// with this one.
    /// </summary>
    public const int MAXDAYS = 7;

    private int _dailyRewardStreak = 0;
    private string _dailyRewardTimestamp = string.Empty; 
    private string _hourlyRewardTimestamp = string.Empty; 

    public string dailyRewardTimestamp
    {
        // Each read goes back to PlayerPrefs, falling back to the cached field, and refreshes the
        // field. The setters write PlayerPrefs but do not call PlayerPrefs.Save.
        get { return _dailyRewardTimestamp = PlayerPrefs.GetString("DailyRewardTimestamp", _dailyRewardTimestamp); }
        set { _dailyRewardTimestamp = value; PlayerPrefs.SetString("DailyRewardTimestamp", _dailyRewardTimestamp); }
    }

    public int dailyRewardStreak
    {
        get { return _dailyRewardStreak = PlayerPrefs.GetInt("DailyRewardStreak", _dailyRewardStreak); }
        set { _dailyRewardStreak = value; PlayerPrefs.SetInt("DailyRewardStreak", _dailyRewardStreak); }
    }

    public string hourlyRewardTimestamp
    {
        get { return _hourlyRewardTimestamp = PlayerPrefs.GetString("HourlyRewardTimestamp", _hourlyRewardTimestamp); }
        set { _hourlyRewardTimestamp = value; PlayerPrefs.SetString("HourlyRewardTimestamp", _hourlyRewardTimestamp); }
    }

    RepeatingAssert repeatingAssert = new RepeatingAssert(2);

    /// <summary>
    /// Parsed copies of the stored timestamps; the eligibility and remaining-time methods read
    /// these, not the strings.
    /// </summary>
    DateTime cHourlyRewardTimestamp;
    DateTime cDailyRewardTimestamp;
    DailyRewardData[] dailyDataArray;

    /// <summary>
    /// Indexed by day (streak minus one), in parallel with reward, and formatted with that day's
    /// reward value; both arrays need MAXDAYS entries.
    /// </summary>
    private string[] description = new string[]{"You got {0} orbs.",
     "You got {0} orbs.", 
     "You got {0} orbs.", 
     "You got {0} orbs.",
      "You got +{0} seconds on your orb magnet power up.",
       "You have a {0}m boost run for one day."  ,
       "You have a Homing Missle for one day." };

    /// <summary>
    /// Day 5's value of 2 fills the "+{0} seconds" text, so Description(4) yields "You got +2
    /// seconds on your orb magnet power up."
    /// </summary>
    private int[] reward = new int[]{50,250, 500, 1000, 2, 5000, 1};

    public  bool useBooster = false;
    public  bool useMissile = false;
    public  bool useLaser = false;
    public  bool useMagnet = false;

    void Awake ()
    {
        dailyDataArray = new DailyRewardData[MAXDAYS];

        // Records are named "DailyReward0" to "DailyReward6", and a record that does not load is
        // created with id index+1 (1 to 7), unclaimed, and saved at once.
        for (int index = 0; index < MAXDAYS; index++)
        {
            DailyRewardData data = new DailyRewardData();
            string name = "DailyReward" + index.ToString();
            bool exist = DataHandler.Load(data, name);

            if (!exist)
            {
                data = new DailyRewardData();
                data.name = name;
                data.id = index+1;
                data.isClaimed = 0;
                DataHandler.Save(data);
            }

            dailyDataArray[index] = data;
            Debug.Log("reward" + dailyDataArray[index].name);
        }
    }

    void Start() {

        // A first hourly timestamp of now puts the first hourly reward an hour away. The daily one
        // is set a day back so the first daily reward is due at once. Both are flushed with
        // PlayerPrefs.Save.
        if (string.IsNullOrEmpty(hourlyRewardTimestamp))
        {
            _hourlyRewardTimestamp = DateTime.Now.ToString(CultureInfo.InvariantCulture);
            PlayerPrefs.SetString("HourlyRewardTimestamp", _hourlyRewardTimestamp);
            PlayerPrefs.Save();
        }

        if (string.IsNullOrEmpty(dailyRewardTimestamp))
       {
            _dailyRewardTimestamp = DateTime.Now.AddDays(-1).ToString(CultureInfo.InvariantCulture);
            PlayerPrefs.SetString("DailyRewardTimestamp", _dailyRewardTimestamp);
            PlayerPrefs.Save();
       }

       // The ToString and Parse round trip both use the invariant culture.
       cHourlyRewardTimestamp = DateTime.Parse(hourlyRewardTimestamp, CultureInfo.InvariantCulture);
       cDailyRewardTimestamp = DateTime.Parse(dailyRewardTimestamp, CultureInfo.InvariantCulture);
             // Must come after the parse, because the eligibility check inside the wait reads
             // cDailyRewardTimestamp.
             LoadDailyReward();
        VerifyDailyReward();
    }

    void Update ()
    {
        // The daily-reward wait only makes progress while repeatingAssert is ticked here each
        // frame.
        if (dailyDataArray.Length > 0)
        repeatingAssert.Update();
    }
    #region DailyReward
    public DailyRewardData GetDailyRewardData (int index)
    {
        return dailyDataArray[index];
    }

    public void LoadDailyReward ()
    {
        // After claiming, cDailyRewardTimestamp is now, so the re-armed wait lasts another full
        // day; this chain keeps claiming for as long as the component runs.
        WaitForDailyRewardEligibility().OnComplete(() => {
            ClaimDailyReward();
             LoadDailyReward();
        });
    }

    public void ClaimDailyReward ()
    {
        OnClaimDailyReward();
    }
    #endregion

    private RepeatingAssert.AssertInfo WaitForDailyRewardEligibility()
    {
        return repeatingAssert.AssertUntil(() => IsEligibleForDailyReward());
    }

    public bool IsEligibleForHourlyReward()
    {
        return cHourlyRewardTimestamp.AddHours(1) <= DateTime.Now;
    }

    public void OnClaimHourlyReward()
    {
        cHourlyRewardTimestamp = DateTime.Now;
        hourlyRewardTimestamp = cHourlyRewardTimestamp.ToString(CultureInfo.InvariantCulture);
    }

    public long GetHourlyRewardTimeRemainingTicks()
    {
        // Negative once the hour has passed; for example, 30 minutes after a claim this is 30
        // minutes in ticks.
        return (cHourlyRewardTimestamp.AddHours(1) - DateTime.Now).Ticks;
    }

    public long GetDailyRewardTimeRemainingTicks()
    {
        return (cDailyRewardTimestamp.AddDays(1) - DateTime.Now).Ticks;
    }


    public bool IsEligibleForDailyReward()
    {
        return cDailyRewardTimestamp.AddDays(1) <= DateTime.Now;
    }

    public void OnClaimDailyReward()
    {

        // The gap is measured from the stored previous claim, before it is overwritten below. A
        // claim made two or more days after the last one breaks the streak. Example: last claim
        // Monday 10:00, due from Tuesday 10:00; a claim at Wednesday 10:00 resets to day 1.
        if (DateTime.Parse(dailyRewardTimestamp, CultureInfo.InvariantCulture).AddDays(2) <= DateTime.Now)
        {
            dailyRewardStreak = 1;
            ResetDailyRewardData();
        }
        else
        {
            // On day 7 the increment gives 8, which wraps to day 1 and clears all claim records.
            dailyRewardStreak++;

            if (dailyRewardStreak == 8)
            {
                dailyRewardStreak = 1;
                ResetDailyRewardData();
            }
        }
        // Listeners and VerifyDailyReward see the new streak before the timestamp moves to now.
        Messenger.Send(GameEventTags.GETDAILYREWARD, dailyRewardStreak);
        VerifyDailyReward();
        dailyRewardTimestamp = DateTime.Now.ToString(CultureInfo.InvariantCulture);
        
        // Parsing the stored string keeps the cache identical to what is persisted. The invariant
        // general format keeps whole seconds only.
        cDailyRewardTimestamp = DateTime.Parse(dailyRewardTimestamp, CultureInfo.InvariantCulture);
    }

    private string GetDailyRewardRemainingTimeText()
    {
        long remainingTicks = GetDailyRewardTimeRemainingTicks();
        if (remainingTicks >= 0)
        {
            // The DateTime constructor rejects negative ticks, which is why only non-negative
            // values get here.
            DateTime dateRemainingTime = new DateTime(remainingTicks);
            // Hours, minutes and seconds are shown, so 5 h 3 min left displays as 5:03:00.
            string format = "{0:H:mm:ss}";
            return string.Format(format, dateRemainingTime);
        }
        return "0:00:00";
    }

    private void ResetDailyRewardData()
    {
        for (int index = 0; index < MAXDAYS; index++)
        {
            // Clears and saves every day's claim record so a new streak starts unclaimed.
            dailyDataArray[index].isClaimed = 0;
            DataHandler.Save(dailyDataArray[index]);
        }
    }

    public int Reward (int index)
    {
        return reward[index];
    }

    public string Description (int index)
    {
        return string.Format(description[index], reward[index]);
    }

    public void VerifyDailyReward ()
    {
        // Acts only when the streak is at least 1 and that day's record has isClaimed set. Day 6
        // sets the booster and day 5 the magnet. Day 7, or a QuestManager destructionQuestFinished
        // of 0, sets the missile.
        if (dailyRewardStreak-1 >= 0 && dailyDataArray[dailyRewardStreak - 1].isClaimed == 1)
        {
              useBooster = dailyRewardStreak == 6 ? true : false;
              useMissile = dailyRewardStreak == 7 || MonoSingleton<QuestManager>.Instance.destructionQuestFinished == 0
                ?true:false;
              useMagnet = dailyRewardStreak == 5 ? true : false;
        }
    }
}
