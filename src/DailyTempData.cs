using Bingo.Talrorex;

/// <summary>
/// Records kept for one day only. The record is named after the day it is made on, so each new day
/// starts without a best run.
/// </summary>
public class DailyTempData : BasicData
{
    public float bestRunDistance;

    public DailyTempData()
    {
        name = "DailyTempData" + TimeManager.Today;
    }

    public void SaveData()
    {
        // Stored under the current day, even if the record was loaded the day before.
        name = "DailyTempData" + TimeManager.Today;
        DataHandler.Save(this);
    }
}
