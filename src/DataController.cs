using UnityEngine;
using Bingo.Talrorex;

/// <summary>
/// Holds the save records. Each one is loaded through DataHandler on first use; a new player gets
/// the record's defaults, saved at once.
/// </summary>
public class DataController : MonoSingleton<DataController>
{
    private const string PLAYERDATA = "PlayerData";
    private const string LEVELDATA = "LevelData";

    private PlayerData _playerData;
    private LevelData _levelData;
    private DailyTempData _dailyTempData;
    private long dailyTempDay;

    public PlayerData playerData
    {
        get
        {
            if (_playerData == null)
            {
                _playerData = Load(new PlayerData(), PLAYERDATA);
            }
            return _playerData;
        }
    }

    public LevelData levelData
    {
        get
        {
            if (_levelData == null)
            {
                _levelData = Load(new LevelData(), LEVELDATA);
            }
            return _levelData;
        }
    }

    public DailyTempData dailyTempData
    {
        get
        {
            // The day's record is loaded again once the day has changed, so yesterday's best run
            // does not carry over.
            long day = TimeManager.Today;
            if (_dailyTempData == null || dailyTempDay != day)
            {
                DailyTempData data = new DailyTempData();
                DataHandler.Load(data, data.name);
                _dailyTempData = data;
                dailyTempDay = day;
            }
            return _dailyTempData;
        }
    }

    private T Load<T>(T data, string key) where T : BasicData
    {
        data.name = key;
        if (!DataHandler.Load(data, key))
        {
            DataHandler.Save(data);
        }
        return data;
    }
}
