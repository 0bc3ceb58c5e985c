using UnityEngine;
using Bingo;
using Bingo.Talrorex;

/// <summary>
/// The in-game state machine: it holds the gameplay controllers and runs a run. Its first state is
/// the in-game state (the HUD); a crash pushes the game-over state on top of it. Popping the
/// game-over state either continues the run (IsContinue) or starts a new one.
/// </summary>
public class InGameStateMachineController : StateMachineController
{
    #region Inspector Variables

    public ShipController shipController;
    public InGameStateController inGameStateController;
    public GameOverStateController gameOverStateController;
    public ProjectileController projectileController;
    public EnemyController enemyController;
    public LevelController levelController;
    public OrbController orbController;
    public PowerupController powerupController;

    /// <summary>
    /// Seconds the sector intro stays up; enemies hold off meanwhile.
    /// </summary>
    public float sectorIntroDuration = 3f;

    public int orbRowCount = 10;
    public float orbLeadDistance = 300f;
    public float powerupLeadDistance = 1200f;
    public float powerupSpread = 400f;

    public float fadeTime = 0.5f;

    #endregion

    #region Private Members

    private const string shipActorName = "Ship";
    private const string lastRunGhostName = "GhostLastRun";
    private const string bestRunGhostName = "GhostBestRun";
    private const string lastRunFilmKey = "LastRunFilm";
    private const string bestRunFilmKey = "BestRunFilm";

    private bool isGameOver;
    private bool isContinue;
    private bool isGameStarted;
    private bool showSectorInfo;
    private bool isQuestShown;

    private float startPosition;
    private float distance;
    private float sectorStartDistance;
    private float playStartTime;

    private float steerDirection;

    private ReplayShipController lastRunGhost;
    private ReplayShipController bestRunGhost;
    private Film lastRunFilm;
    private Film bestRunFilm;
    private Vector3 lastRunEnd;
    private Vector3 bestRunEnd;

    #endregion

    #region Properties

    public bool IsGameOver
    {
        get { return isGameOver; }
    }

    /// <summary>
    /// Setting it true continues the run: the game-over state is popped (the in-game state resumes
    /// without a new run) and the ship rewinds its crash. The ship sets it false when the rewind
    /// is over.
    /// </summary>
    public bool IsContinue
    {
        get { return isContinue; }
        set
        {
            bool continueRun = value && !isContinue;
            isContinue = value;

            if (continueRun)
            {
                isGameOver = false;
                if (machine.currentState == gameOverStateController.state)
                {
                    Pop();
                }
                shipController.OnGameContinue();
            }
        }
    }

    /// <summary>
    /// True while the sector intro is on screen.
    /// </summary>
    public bool onShowSectorInfo
    {
        get { return showSectorInfo; }
    }

    #endregion

    #region Override Functions

    void Awake()
    {
        Messenger.AddListener<GameEventTags>(GameEventTags.GAMEOVER, OnGameOver);
        Messenger.AddListener<GameEventTags>(GameEventTags.ONGAMESTARTED, OnGameStarted);
        Messenger.AddListener<GameEventTags>(GameEventTags.SHOWGAMEOVERPANEL, OnShowGameOverPanel);
        Messenger.AddListener<RecordEvent>(RecordEvent.RESUMERECORD, OnResumeRecord);

        lastRunGhost = transform.Find(lastRunGhostName).GetComponent<ReplayShipController>();
        bestRunGhost = transform.Find(bestRunGhostName).GetComponent<ReplayShipController>();
    }

    protected override IState CreateInitialState()
    {
        return inGameStateController.state;
    }

    /// <summary>
    /// Each frame of a run: distance, score and sector progress on the HUD, and steering.
    /// </summary>
    protected override void OnMachineUpdate()
    {
        if (isGameOver || !isGameStarted)
        {
            return;
        }

        Transform ship = shipController.shipWorld;
        float travelled = ship.position.z - startPosition;
        if (travelled > distance)
        {
            // The distance mission is reported on the frame the run passes its target.
            float target = inGameStateController.targetDistance;
            if (distance < target && travelled >= target)
            {
                Messenger.Send<GameEventTags>(GameEventTags.ONCOMPLETEDMISSION, MissionType.Distance, target);
            }
            distance = travelled;
        }

        inGameStateController.DisplayRunProgress(shipController.shipLocal, distance, distance - sectorStartDistance, levelController.model.sectorLength);

        ReplayRecorder recorder = MonoSingleton<ReplayRecorder>.Instance;
        recorder.distance = distance;
        PlayGhosts(recorder);
        // The sector-end marker stands where the current sector ends, ahead of the ship.
        inGameStateController.DisplayEndText(new Vector3(0f, 0f, startPosition + sectorStartDistance + levelController.model.sectorLength));

        // The quest notifier shows once, when the run meets the current quest's condition.
        if (!isQuestShown && MonoSingleton<QuestManager>.Instance.IsCurrentQuestMet())
        {
            isQuestShown = true;
            inGameStateController.ShowQuestCompleted();
        }

        UpdateSteering();
    }

    /// <summary>
    /// The HUD panel tilts with the steering, each fixed step of a run.
    /// </summary>
    void FixedUpdate()
    {
        if (isGameStarted)
        {
            inGameStateController.RotateInGamePanel(steerDirection);
        }
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Starts a run: statistics and HUD reset, daily missions registered, every gameplay
    /// controller initialized, orbs and a power-up placed ahead, then control, enemies, music,
    /// the replay recording and the ghosts of the last and best runs start.
    /// </summary>
    public void StartRun()
    {
        CancelInvoke("EndSectorIntro");
        isGameOver = false;
        isContinue = false;
        isGameStarted = false;
        showSectorInfo = false;
        distance = 0f;
        sectorStartDistance = 0f;
        steerDirection = 0f;

        GameManager.Reset();
        // A quest already met when the run starts shows no notifier.
        isQuestShown = MonoSingleton<QuestManager>.Instance.IsCurrentQuestMet();
        inGameStateController.InitializeRun();
        // The warp gate closes itself when passed; every run finds it armed.
        WarpPoint.EnableWarp(true);

        shipController.Initialize();
        projectileController.Initialize();
        orbController.Initialize();
        powerupController.Initialize();
        enemyController.Initialize();
        levelController.Initialize(shipController.shipWorld);

        startPosition = shipController.shipWorld.position.z;
        PlaceItemsAhead();

        OnGameStarted(true, false);
        shipController.EnableControl();
        if (MonoSingleton<DailyRewardManager>.Instance.useBooster)
        {
            shipController.PlayHeadStart();
        }
        inGameStateController.AnimateEndText(true);
        enemyController.SpawnEnemy(true);
        inGameStateController.PlayBGM();
        StartRecording();

        // A restart arrives behind a white fade and the crash's letterbox; both clear.
        GameStateMachineController game = root as GameStateMachineController;
        game.HideMovieLine(fadeTime);
        game.Fade(0f, Color.white, fadeTime, null);
    }

    /// <summary>
    /// Called by the level when a new sector begins: the HUD shows the sector and the progress bar
    /// restarts; enemies leave and hold off until the intro is over.
    /// </summary>
    public void DisplaySectorIntro()
    {
        showSectorInfo = true;
        sectorStartDistance = distance;

        int sector = levelController.GetCurrentLevel();
        inGameStateController.ShowSectorIntro(sector);
        if (sector == inGameStateController.targetSector)
        {
            Messenger.Send<GameEventTags>(GameEventTags.ONCOMPLETEDMISSION, MissionType.Sector, (float)sector);
        }
        enemyController.SpawnEnemy(false);

        CancelInvoke("EndSectorIntro");
        Invoke("EndSectorIntro", sectorIntroDuration);
    }

    public void DisplayStatusInfo(PowerupType type)
    {
        inGameStateController.DisplayStatusInfo(type);
    }

    #endregion

    #region Private Functions

    void EndSectorIntro()
    {
        showSectorInfo = false;

        if (!isGameOver)
        {
            enemyController.SpawnEnemy(true);
            PlaceItemsAhead();
        }
    }

    void PlaceItemsAhead()
    {
        Vector3 shipPosition = shipController.shipWorld.position;
        orbController.PlaceOrb(shipPosition + Vector3.forward * orbLeadDistance, orbRowCount);
        // Like the orb rows (OrbView), the power-up lands up to powerupSpread to either side of
        // the ship's line, so it is steered to rather than met.
        Vector3 powerupPosition = shipPosition + Vector3.forward * powerupLeadDistance;
        powerupPosition.x += Random.Range(-powerupSpread, powerupSpread);
        powerupController.PlacePowerup(powerupPosition);
    }

    void StartRecording()
    {
        ReplayRecorder recorder = MonoSingleton<ReplayRecorder>.Instance;
        recorder.AddActor(shipActorName, shipController.shipWorld);
        recorder.distance = 0f;
        recorder.StartRecording();
        StartGhosts(recorder);
    }

    /// <summary>
    /// The last and the best run, kept in PlayerPrefs, fly again as ghosts at the run's distance.
    /// </summary>
    void StartGhosts(ReplayRecorder recorder)
    {
        lastRunFilm = LoadFilm(recorder, lastRunFilmKey);
        bestRunFilm = LoadFilm(recorder, bestRunFilmKey);
        StartGhost(lastRunGhost, lastRunFilm);
        StartGhost(bestRunGhost, bestRunFilm);

        // A best run is kept whenever a last run is.
        if (lastRunFilm != null)
        {
            lastRunEnd = FilmEnd(recorder, lastRunFilm);
            bestRunEnd = FilmEnd(recorder, bestRunFilm);
            inGameStateController.AnimateLastRunText(true);
            inGameStateController.AnimateHighScoreText(true);
        }
    }

    Vector3 FilmEnd(ReplayRecorder recorder, Film film)
    {
        Film.TransformInfo info;
        recorder.GetTransformInfoAt(film, shipActorName, film.Duration, out info);
        return info.position;
    }

    Film LoadFilm(ReplayRecorder recorder, string key)
    {
        string json = PlayerPrefs.GetString(key, "");
        return json.Length > 0 ? recorder.ImportFilmFromJSON(json) : null;
    }

    void StartGhost(ReplayShipController ghost, Film film)
    {
        ghost.Reset();
        ghost.SetHidden(false);
        ghost.shipChildTransform.gameObject.SetActive(film != null);
    }

    /// <summary>
    /// The ghosts fly with the run, their markers follow them, and the last-run and high-score lines
    /// stand where those runs ended.
    /// </summary>
    void PlayGhosts(ReplayRecorder recorder)
    {
        if (lastRunFilm == null)
        {
            return;
        }

        PlayGhost(recorder, lastRunGhost, lastRunFilm);
        PlayGhost(recorder, bestRunGhost, bestRunFilm);
        inGameStateController.ShowShipGhostUI(true, true, lastRunGhost.shipTransform.position, bestRunGhost.shipTransform.position);
        inGameStateController.DisplayLastRun(lastRunEnd, lastRunFilm.Duration);
        inGameStateController.DisplayHighScore(bestRunEnd, bestRunFilm.Duration);
    }

    /// <summary>
    /// The ghost takes the pose its run had at this distance; where that run ended, it explodes.
    /// </summary>
    void PlayGhost(ReplayRecorder recorder, ReplayShipController ghost, Film film)
    {
        if (!ghost.shipChildTransform.gameObject.activeSelf)
        {
            return;
        }

        Film.TransformInfo info;
        if (distance < film.Duration && recorder.GetTransformInfoAt(film, shipActorName, distance, out info))
        {
            ghost.shipTransform.position = info.position;
            ghost.shipTransform.rotation = info.rotation;
            ghost.ResetTrail(false);
        }
        else
        {
            ghost.PlayExplosion();
        }
    }

    /// <summary>
    /// The run's film becomes the last run, and the best run when it went farther.
    /// </summary>
    void KeepFilm(ReplayRecorder recorder, Film film)
    {
        if (film.FrameCount == 0)
        {
            return;
        }

        string json = recorder.ExportFilmAsJSON(film);
        PlayerPrefs.SetString(lastRunFilmKey, json);
        if (bestRunFilm == null || film.Duration > bestRunFilm.Duration)
        {
            PlayerPrefs.SetString(bestRunFilmKey, json);
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A touch on the left half of the screen steers left, on the right half right. Like the
    /// prototype's axis (Ship.cs), the steering eases toward the held side at 5 a second, and back
    /// toward 0 once released. The ship is told only when the value changes, since each Turn
    /// restarts its turn speed ramp. Status 2 is left held, 1 right, 0 none.
    /// </summary>
    void UpdateSteering()
    {
        float direction = 0f;
        for (int i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved)
            {
                direction = touch.position.x < Screen.width / 2 ? -1f : 1f;
            }
        }

        SetSteering(Mathf.Lerp(steerDirection, direction, Time.deltaTime * 5f), direction < 0f ? 2 : (direction > 0f ? 1 : 0));
    }

    void SetSteering(float direction, int status)
    {
        if (direction != steerDirection)
        {
            steerDirection = direction;
            shipController.Turn(direction, status);
        }
    }

    /// <summary>
    /// The ship crashed: steering, enemies, recording and music stop, the run's score and records
    /// are saved, and the game-over state is pushed (its continue panel comes with SHOWCONTINUE).
    /// </summary>
    void OnGameOver(params object[] args)
    {
        if (isGameOver)
        {
            return;
        }
        isGameOver = true;
        isGameStarted = false;

        CancelInvoke("EndSectorIntro");
        showSectorInfo = false;
        SetSteering(0f, 0);
        enemyController.SpawnEnemy(false);

        MonoSingleton<ReplayRecorder>.Instance.PauseRecording();
        inGameStateController.StopBGM();

        PlayerData playerData = MonoSingleton<DataController>.Instance.playerData;
        playerData.shipDestroyed++;
        playerData.totalTimePlayed += Mathf.RoundToInt(Time.time - playStartTime);
        inGameStateController.SaveFinalScore(distance);

        gameOverStateController.SetSectorTravelled(levelController.GetCurrentLevel());
        machine.PushState(gameOverStateController.state);
    }

    /// <summary>
    /// args[0]: whether the run is (again) under way. The HUD panel follows it, and distance and
    /// steering count only while it is true. The play time restarts with it.
    /// </summary>
    void OnGameStarted(params object[] args)
    {
        bool started = (bool)args[0];
        if (started && !isGameStarted)
        {
            playStartTime = Time.time;
        }
        isGameStarted = started;

        inGameStateController.ShowIngamePanel(started);
    }

    /// <summary>
    /// The run has ended for good: the recording stops and its film is kept, the records are saved
    /// and the best score is posted to the leaderboard, which then reloads (ONUPDATESCOREGLOBAL).
    /// </summary>
    void OnShowGameOverPanel(params object[] args)
    {
        ReplayRecorder recorder = MonoSingleton<ReplayRecorder>.Instance;
        KeepFilm(recorder, recorder.StopRecording());

        PlayerData playerData = MonoSingleton<DataController>.Instance.playerData;
        DataHandler.Save(playerData);

        BuddyHelper.PostScore(Mathf.RoundToInt(playerData.highestScore), (www) =>
        {
            Messenger.Send<GameEventTags>(GameEventTags.ONUPDATESCOREGLOBAL);
        });
    }

    void OnResumeRecord(params object[] args)
    {
        MonoSingleton<ReplayRecorder>.Instance.ResumeRecording();
    }

    #endregion
}
