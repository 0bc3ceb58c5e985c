/*
 * Shows the seven daily reward slots from DailyRewardManager's day records and a countdown text.
 * SetDailyReward tints slots up to the given day at full opacity and shows either a claimed sprite
 * or the reward. It dims the later slots. SetTimer formats a tick count. SetCallBack and
 * ResetCallback store or clear a UnityAction in OnClaimReward.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class RewardElement : MonoBehaviour
{
    private const int MAXREWARD = 7;
    public GameObject[] dailyReward;
    public Text textTimer;
    public Sprite sprClaimed;
    public Sprite[] sprDailyReward;

    UnityAction OnClaimReward;

    /// <summary>
    /// Same day order as sprDailyReward and dailyReward; all three need MAXREWARD entries.
    /// </summary>
    private string[] lblReward = new string[]{"50 ORBS", "250 ORBS", "500 ORBS", "1000 ORBS", "MAGNET", "BOOST", "HOMING"};
    public void SetDailyReward (int index)
    {
        for (int reward = 0; reward < MAXREWARD; reward++)
        {
            DailyRewardData rewardData = MonoSingleton<DailyRewardManager>.Instance.GetDailyRewardData(reward);

            // index is zero-based and inclusive: index 2 lights slots 0, 1 and 2 and dims slots 3
            // to 6 to 0.3 alpha.
            if (reward <= index)
            {
                dailyReward[reward].GetComponent<CanvasGroup>().DOFade(1f, 0.2f);
                if (rewardData.isClaimed == 1)
                {
                    dailyReward[reward].transform.FindChild("Image").GetComponent<Image>().sprite = sprClaimed;
                    dailyReward[reward].transform.FindChild("TextReward").GetComponent<Text>().text = "CLAIMED";
                } else { 
                    dailyReward[reward].transform.FindChild("Image").GetComponent<Image>().sprite = sprDailyReward[reward];
                    dailyReward[reward].transform.FindChild("TextReward").GetComponent<Text>().text = lblReward[reward];
                }
            } else {
                dailyReward[reward].GetComponent<CanvasGroup>().DOFade(0.3f, 0.2f);
                dailyReward[reward].transform.FindChild("Image").GetComponent<Image>().sprite = sprDailyReward[reward];
                dailyReward[reward].transform.FindChild("TextReward").GetComponent<Text>().text = lblReward[reward];
            }
        }
    }

    public void SetTimer (long ticks)
    {
        TimeSpan time = new TimeSpan(ticks);

        // The text is only rewritten while its object is active.
        if (textTimer.IsActive()){
            // From one hour up the text shows hours and minutes, otherwise minutes and seconds. Whole
            // days are not shown.
            textTimer.text = time.TotalHours >= 1 ? string.Format("{0}H {1}MIN", time.Hours, time.Minutes): string.Format("{0}MIN {1}SEC", time.Minutes, time.Seconds);
        }
    }

    public void SetCallBack (UnityAction callback)
    {
        Debug.Log("SET CALLBACK");
        OnClaimReward = callback;
    }

    public void ResetCallback ()
    {
        OnClaimReward = null;
    }
}
