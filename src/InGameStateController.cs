using System.Collections.Generic;
using UnityEngine;
using Bingo;
using Bingo.Talrorex;

/// <summary>
/// The in-game state: its view is the run's HUD. Entering the state starts a run, and resuming it
/// after the game-over state starts a new one unless the run is being continued. The gameplay
/// objects reach the HUD through this controller.
/// </summary>
public class InGameStateController : StateController<InGameStateModel, InGameStateView>
{
    public string bgmClip = "BGM";
    public string bgmGroup = "SFX_Main";
    public float bgmVolume = 0.5f;
    public float panelFadeTime = 0.5f;

    private InGameStateMachineController ingameController;
    private AudioSource bgm;

    public float targetNearMiss
    {
        get { return view.targetNearMiss; }
    }

    public float targetJump
    {
        get { return view.targetJump; }
    }

    public float targetDistance
    {
        get { return view.targetDistance; }
    }

    public float targetSector
    {
        get { return view.targetSector; }
    }

    public override void Awake()
    {
        base.Awake();

        // The in-game machine is made current before the in-game objects wake.
        ingameController = StateMachineController.current as InGameStateMachineController;

        Messenger.AddListener<GameEventTags>(GameEventTags.ONCOMPLETEDMISSION, OnCompletedMission);
    }

    public override void OnMonoStateEnter()
    {
        base.OnMonoStateEnter();

        ingameController.StartRun();
    }

    /// <summary>
    /// The game-over state was popped: by a continue, the same run goes on (the ship rewinds);
    /// by a restart, a new run starts.
    /// </summary>
    public override void OnMonoStateResume()
    {
        base.OnMonoStateResume();

        if (!ingameController.IsContinue)
        {
            ingameController.StartRun();
        }
    }

    public override void OnMonoStateExit(bool forced)
    {
        base.OnMonoStateExit(forced);

        StopBGM();
    }

    /// <summary>
    /// Resets the HUD and registers the daily missions whose targets the run watches.
    /// </summary>
    public void InitializeRun()
    {
        view.Initialize();

        List<DataMission> missions = MonoSingleton<MissionManager>.Instance.GetDailyMissions();
        for (int i = 0; i < missions.Count; i++)
        {
            // A mission type with no mission left to give leaves a null entry.
            if (missions[i] != null)
            {
                view.InitializeTargetMission(missions[i]);
            }
        }
    }

    public void ShowIngamePanel(bool status)
    {
        view.ShowIngamePanel(status, panelFadeTime);
    }

    /// <summary>
    /// Distance and score, and the progress bar through the current sector.
    /// </summary>
    public void DisplayRunProgress(Transform ship, float distance, float sectorTravelled, float sectorDistance)
    {
        view.DisplayDistance(ship, distance);
        view.UpdateSectorProgress(sectorTravelled, sectorDistance);
    }

    public void ShowSectorIntro(int sector)
    {
        view.UpdateIngameSectorText(sector);
        view.AnimateOnCompleteSector();
        view.ShowCheckpointNotif(sector);
    }

    /// <summary>
    /// Stores the run's results in the save records and saves them.
    /// </summary>
    public void SaveFinalScore(float shipDistance)
    {
        DataController dataController = MonoSingleton<DataController>.Instance;

        view.SetFinalScore(shipDistance);
        DataHandler.Save(dataController.playerData);
        DataHandler.Save(dataController.levelData);
    }

    public void ShowShipGhostUI(bool showLastRun, bool showBestRun, Vector3 lastRunPos, Vector3 bestRunPos)
    {
        view.ShowShipGhostUI(showLastRun, showBestRun, lastRunPos, bestRunPos);
    }

    public void DisplayLastRun(Vector3 position, float value)
    {
        view.DisplayLastRun(position, value);
    }

    public void AnimateLastRunText(bool onShowAnimation)
    {
        view.AnimateLastRunText(onShowAnimation);
    }

    public void DisplayHighScore(Vector3 position, float value)
    {
        view.DisplayHighScore(position, value);
    }

    public void AnimateHighScoreText(bool onShowAnimation)
    {
        view.AnimateHighScoreText(onShowAnimation);
    }

    public void DisplayStatusInfo(PowerupType type)
    {
        view.DisplayStatusInfo(type);
    }

    public void ShowPowerupInfo(PowerupType type, float duration)
    {
        view.ShowPowerupInfo(type, duration);
    }

    public void IncreaseMultiplier()
    {
        view.IncreaseMultiplier();
    }

    public void DisplayEnemyScore(Vector3 position)
    {
        view.DisplayEnemyScore(position);
    }

    public void DisplayTargetHUD(Vector3 targetPos, bool display)
    {
        view.DisplayTargetHUD(targetPos, display);
    }

    public void UpdateCollectedOrbs()
    {
        view.UpdateCollectedOrbs();
    }

    public void ShowQuestCompleted()
    {
        view.ShowQuestCompleted();
    }

    public void DisplayEndText(Vector3 position)
    {
        view.DisplayEndText(position);
    }

    public void AnimateEndText(bool onShowAnimation)
    {
        view.AnimateEndText(onShowAnimation);
    }

    public void RotateInGamePanel(float rotation)
    {
        view.RotateInGamePanel(rotation);
    }

    /// <summary>
    /// The HUD's jump button: with a jump charge the ship jumps and the charge is spent; without
    /// one nothing happens.
    /// </summary>
    public void UseJumpCharge()
    {
        if (GameManager.jumpPowerUpCount > 0)
        {
            GameManager.jumpPowerUpCount--;
            ingameController.shipController.Jump();
            view.UpdateJumpCount(GameManager.jumpPowerUpCount);
        }
    }

    /// <summary>
    /// Starts the run's music from the beginning.
    /// </summary>
    public void PlayBGM()
    {
        StopBGM();
        bgm = AudioManager.Play(bgmClip, bgmGroup, true, bgmVolume);
    }

    /// <summary>
    /// The source goes back to AudioManager's pool once stopped, so it is let go here.
    /// </summary>
    public void StopBGM()
    {
        if (bgm != null)
        {
            bgm.Stop();
            bgm = null;
        }
    }

    /// <summary>
    /// The music stops when the ship crashes and plays again once a continue has rewound it.
    /// </summary>
    public void ResumeBGM()
    {
        PlayBGM();
    }

    /// <summary>
    /// args[0] is the MissionType reached, args[1] the progress (a float).
    /// </summary>
    void OnCompletedMission(params object[] args)
    {
        view.ShowMissionCompleted((MissionType)args[0], (float)args[1]);
    }
}
