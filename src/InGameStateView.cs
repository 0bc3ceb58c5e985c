/*
 * Drives the heads-up display during a run. It fades the panel in and out with the state
 * transitions, keeps the score, distance, multiplier and orb counters, and pins markers to world
 * objects by converting world positions into canvas coordinates. Awake caches widgets from the
 * name-keyed tables the class inherits from StateView. Initialize must run before each run: it
 * resets the counters, missions and widgets and captures the main camera. Gameplay code then calls
 * the Display, Update and Show methods each frame or on events. Most feedback is a DOTween
 * sequence held in a field, so a new trigger can complete the previous one before restarting.
 * SetFinalScore writes the results into DataController's level and player data.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using Bingo.Talrorex;
using UnityStandardAssets.ImageEffects;
using UnityEngine.UI.Extensions;
using Bingo;

/// <summary>
/// Screen-space HUD state view; its score is distance × multiplier plus a tweened bonus total and
/// an enemy-score total.
/// </summary>
public class InGameStateView : StateView
{
    #region Inspector Variables
    #endregion

    #region Private Members

    /// <summary>
    /// Child names used as lookup keys; stringIngame is resolved through GetChildComponent and the
    /// rest through the base view's name-keyed tables in Awake.
    /// </summary>
    private const string stringIngame = "InGamePanel";
    private const string stringPowerupType = "TextPowerupType";
    private const string stringPowerupTime = "ImagePowerupLine";
    private const string stringMultiplier = "TextMultiplier";
    private const string stringMultiplierFX = "MultiplierFX";
    private const string stringMultiplierTime = "Multiplier";
    private const string stringDistance = "TextDistance";
    private const string stringScore = "TextScore";
    private const string stringLeftSlider = "LeftOrbTracker";
    private const string stringRightSlider = "RightOrbTracker";
    private const string stringTxtSector = "TextSector";
    private const string stringSectorEnd = "ImageSectorEnd";
    private const string stringLastRun = "ImageLastRun";
    private const string stringTxtLastRun = "TextLastRun";
    private const string stringHighScore = "ImageHighScore";
    private const string stringTxtHighScore = "TextHighScore";

    private Text txtDistance;
    private Text txtMultiplier;
    private Text txtScore;
    private Text txtpowerupType;
    private Text txtSector;
    private Text txtLastRun;
    private Text txtHighScore;
    private Text txtOrbCount;
    private Text txtAddedOrb;
    private Text txtStatusInfo;
    private Text txtStatus;
    private Text txtQuestCompleted;
    private Text txtCheckpointNum;
    private Text txtMissionCompleted;
    private Text txtEnemyScore;
    private Text txtjumpCount;

    private Image imgPowerUpTime;
    private Image imgMultiplierFX;
    private Image imgMultiplierBar;
    private Image imgTxtMultiplierFX;
    private Image imgSectorEnd;
    private Image imgLastRun;
    private Image imgHighScore;
    private Image imgOrbLine;
    private Image targetLeft;
    private Image targetRight;
    private Image targetUp;
    private Image targetDown;
    private Image imgBoost;
    private Image imgMagnet;
    private Image imgInvinsible;
    private Image imgJump;

    private Slider leftOrbSlider;
    private Slider rightOrbSlider;

    private ParticleSystem leftSliderParticle;
    private ParticleSystem rightSliderParticle;

    private RectTransform leftPowerupRect;
    private RectTransform rightPoweruptRect;
    private RectTransform multiplierRect;
    private RectTransform distanceRect;
    private RectTransform ingameRect;
    private RectTransform ingameCanvasRect;
    private RectTransform targetHUDRect;
    private RectTransform questNotifierRect;
    private RectTransform checkpointNotifRect;
    private RectTransform missionNotifierRect;
    private RectTransform shipBestRunRect;
    private RectTransform shipLastRunRect;

    private CanvasGroup shipLastRun;
    private CanvasGroup shipBestRun;
    private CanvasGroup hudRight;
    private CanvasGroup hudLeft;
    private CanvasGroup ingameRectCanvas;
    private CanvasGroup orbLineCanvas;

    private GameObject powerupInfo;

    /// <summary>
    /// Starts at 1 and rises by one each time maxOrb orbs fill the multiplier bar; it is rounded
    /// whenever it is displayed.
    /// </summary>
    float multiplier = 1.0f;
    /// <summary>
    /// Recomputed from scratch by DisplayScore rather than accumulated.
    /// </summary>
    float totalScore = 0f;
    float distance = 0f;
    float orbCount = 0f;
    float totalOrb = 0f;
    /// <summary>
    /// additionalScore rises through the tween in DisplayStatusInfo; enemyScore gains 500 at the
    /// end of each DisplayEnemyScore animation.
    /// </summary>
    float additionalScore = 0f;
    float enemyScore = 0f;

    /// <summary>
    /// Per-type mission targets, where 0 means no open target. Within this class only targetOrb and
    /// targetMultiplier are compared against counters.
    /// </summary>
    public float targetDistance;
    public float targetOrb;
    public float targetMultiplier;
    public float targetSector;
    public float targetJump;
    public float targetNearMiss;

    /// <summary>
    /// True from ShowOrbUI until ResetOrbUI's fade finishes. It decides whether a new orb plays the
    /// full line reveal or only the +1 pop.
    /// </summary>
    bool isOrbUIshown = false;

    Vector2 endLineSize;
    /// <summary>
    /// Open size of the notifier panels, read from the quest notifier in Awake. All three notifiers
    /// open to this size and collapse to height 0.
    /// </summary>
    Vector2 notifierSize;
    Vector2 notifierPos;
    /// <summary>
    /// Anchored position of the magnet icon at Awake. This is the first slot of the power-up icon
    /// row, and each further active icon sits 130 units to its right.
    /// </summary>
    Vector2 powerupInitPos;

    List<RectTransform> powerupUIList = new List<RectTransform>();
    /// <summary>
    /// Pool of six labels (the scene label plus five clones), used round-robin by
    /// DisplayEnemyScore.
    /// </summary>
    List<Text> enemyScoreText = new List<Text>();

    /// <summary>
    /// Missions registered this run. GetMissionInfo searches this list, and ResetMissionTarget
    /// clears it.
    /// </summary>
    List<DataMission> dataMission = new List<DataMission>();

    private DataController dataController;

    /// <summary>
    /// Reused on every call; its Length is reset to 0 before each format.
    /// </summary>
    StringBuilder sbDistance = new StringBuilder();
    /// <summary>
    /// Formats with group separators and no decimals, so a rounded 12346 shows as "12,346" under an
    /// English culture.
    /// </summary>
    string displayFormat = "{0:n0}";

    /// <summary>
    /// Looked up on the first DisplayDistance that has a ship. After that they are reused, so a
    /// later, different ship transform still follows the first ship's pivots.
    /// </summary>
    Transform shipLPivot;
    Transform shipRPivot;
    Transform shipFPivot;

    StringBuilder lastrunSb = new StringBuilder();

    private CanvasGroup _canvasGroup;

    Camera mainCamera;

    /// <summary>
    /// Makes the ghost-marker fade sequence play only once per run; Initialize clears it.
    /// </summary>
    bool showGhostShipOnce = false;

    /// <summary>
    /// Number of orbs needed to fill the multiplier bar once.
    /// </summary>
    float maxOrb = 10f;
    #endregion

    #region Properties

    [Inject(true)]
    public BlurCustom blur { get; private set; }
    #endregion

    #region Override Functions

    /// <summary>
    /// Caches every widget the view drives. Several values are captured here before Initialize
    /// alters them: notifierSize before the notifiers collapse, and powerupInitPos before the icons
    /// are moved. For this reason Awake must run before Initialize.
    /// </summary>
    public override void Awake()
    {
        base.Awake();

        dataController = MonoSingleton<DataController>.Instance;

        txtMultiplier = texts[stringMultiplier];
        txtDistance = texts[stringDistance];
        txtScore = texts[stringScore];
        txtLastRun = texts[stringTxtLastRun];
        txtSector = texts[stringTxtSector];
        txtHighScore = texts[stringTxtHighScore];
        txtjumpCount = texts["TextJumpCount"];

        txtOrbCount = texts["TextOrbCount"];
        txtAddedOrb = texts["TextAddedOrb"];
        txtStatusInfo = texts["TextStatusInfo"];
        txtStatus = texts["TextStatus"];
        txtQuestCompleted = texts["TextQuestCompleted"];
        txtCheckpointNum = texts["TextCheckpoint"];
        txtMissionCompleted = texts["TextMissionCompleted"];
        txtEnemyScore = texts["enemyScoreText"];

        imgMultiplierFX = images[stringMultiplierFX];
        imgMultiplierBar = images[stringMultiplierTime];
        imgSectorEnd = images[stringSectorEnd];
        imgLastRun = images[stringLastRun];
        imgHighScore = images[stringHighScore];
        imgTxtMultiplierFX = images["FX"];
        imgOrbLine = images["OrbLine"];
        imgInvinsible = images["Invinsible"];
        imgBoost = images["Boost"];
        imgMagnet = images["Magnet"];
        imgJump = images["ButtonJump"];

        questNotifierRect = rects["ImageQuestNotifier"];
        checkpointNotifRect = rects["ImageCheckpointNotifier"];
        missionNotifierRect = rects["ImageMissionNotifier"];
        shipLastRun = canvasGroup["ShipLastRun"];
        shipBestRun = canvasGroup["ShipBestRun"];
        orbLineCanvas = canvasGroup["OrbLine"];
        shipLastRunRect = rects["ShipLastRun"];
        shipBestRunRect = rects["ShipBestRun"];

        leftOrbSlider = slider[stringLeftSlider];
        rightOrbSlider = slider[stringRightSlider];

        ingameRect = GetChildComponent<RectTransform>(stringIngame);
        ingameRectCanvas = ingameRect.GetComponent<CanvasGroup>();
        // The multiplier and distance labels are moved through their parent rects, so each label
        // group follows the ship as a whole.
        multiplierRect = txtMultiplier.transform.parent.GetComponent<RectTransform>();
        distanceRect = txtDistance.transform.parent.GetComponent<RectTransform>();
        // The parent canvas rect; FollowPosition maps viewport coordinates onto its sizeDelta.
        ingameCanvasRect = transform.parent.GetComponent<RectTransform>();

        powerupInitPos = imgMagnet.rectTransform.anchoredPosition;

        endLineSize = imgSectorEnd.rectTransform.sizeDelta;
        // The progress particles live two levels above the canvas, under ProgressCam, and are
        // found by path.
        leftSliderParticle = ingameCanvasRect.parent.parent.FindChild("ProgressCam/ProgressLeft").GetComponent<ParticleSystem>();
        rightSliderParticle = ingameCanvasRect.parent.parent.FindChild("ProgressCam/ProgressRight").GetComponent<ParticleSystem>();

        // Must come after ingameRect is set, because the target HUD is searched for under it.
        InitTargetHUD();

        txtMultiplier.text = string.Format("{0:n0}x ", Mathf.RoundToInt(multiplier));

        // Captured while the notifier still has its open size; InitNotifier later collapses the
        // height to 0 but reuses this width.
        notifierSize = questNotifierRect.sizeDelta;
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    /// <summary>
    /// Enter and resume make the view visible; suspend and exit hide it.
    /// </summary>
    public override void StartTransitionEnter()
    {
        SetActive(true);
    }

    public override void StartTransitionSuspend()
    {
        SetActive(false);
    }

    public override void StartTransitionResume()
    {
        SetActive(true);
    }

    public override void StartTransitionExit()
    {
        SetActive(false);
    }

    /// <summary>
    /// Hides the view through its CanvasGroup rather than deactivating the GameObject, so the
    /// component keeps running while invisible. Alpha, input and raycast blocking switch together.
    /// Nothing happens if no CanvasGroup was found in Awake.
    /// </summary>
    private void SetActive(bool isActive)
    {
        if (_canvasGroup != null)
        {
            _canvasGroup.alpha = isActive ? 1f : 0f;
            _canvasGroup.interactable = isActive;
            _canvasGroup.blocksRaycasts = isActive;
        }
    }
    #endregion

    #region Public Functions

    /// <summary>
    /// Resets all per-run state. DisplayDistance(null, 0) shows a zero distance and recomputes the
    /// score as 0 × 1 + 0 + 0 without moving any marker. mainCamera is only set near the end of
    /// this method, so positional calls that reach FollowPosition need Initialize to have run
    /// first.
    /// </summary>
    public void Initialize()
    {
        totalScore = 0f;
        distance = 0f;
        orbCount = 0f;
        totalOrb = 0f;
        multiplier = 1.0f;
        additionalScore = 0f;
        enemyScore = 0f;
        showGhostShipOnce = false;
        isOrbUIshown = false;

        ResetMissionTarget();

        DisplayDistance(null, distance);
        if (txtMultiplier)
        {
            txtMultiplier.text = string.Format("{0:n0}x ", Mathf.RoundToInt(multiplier));
            imgMultiplierFX.rectTransform.localScale = Vector3.one;
            imgMultiplierBar.fillAmount = 0f;
        }

        // Stops tweens running on the panel, then hides it until ShowIngamePanel fades it in.
        ingameRect.DOKill();
        ingameRectCanvas.alpha = 0;

        InitEndLineIndicators();

        txtOrbCount.text = "0";
        ResetOrbUI();

        if (txtStatusInfo)
        {
            // A zero-length DOFade sets the alpha at once through the tween system.
            txtStatusInfo.DOFade(0f, 0f);
            txtStatus.DOFade(0f, 0f);
        }
        imgOrbLine.fillAmount = 0f;
        orbLineCanvas.alpha = 0f;

        txtAddedOrb.rectTransform.anchoredPosition = Vector2.zero;
        txtAddedOrb.DOFade(0f, 0f);
        txtOrbCount.DOFade(0f, 0f);

        shipLastRun.alpha = 0f;
        shipBestRun.alpha = 0f;
        // The sector label always starts at 1 for a new run.
        UpdateIngameSectorText(1);

        InitPowerupUI();
        InitEnemyScoreUI();
        InitNotifier();
        InitProgressSlider();
        ResetHUDtarget();
        mainCamera = Camera.main;

        // Blur is switched off with zero iterations for the start of the run.
        blur.iterations = 0;
        blur.enabled = false;
    }

    /// <summary>
    /// Shows the in game ui
    /// </summary>
    /// <param name="status">If set to <c>true</c> show.</param>
    /// <param name="fadeTime">Fade time.</param>
    public bool ShowIngamePanel(bool status, float fadeTime)
    {
        // Completing any running fade first puts the alpha at its end value before the check
        // below. The method returns true only when asked to show a panel that is already fully
        // visible; in that case no tween starts and the particles are left alone. Otherwise it
        // fades and returns false. For example, status false with alpha 1 fades to 0 over fadeTime
        // and then stops and deactivates the slider particles.
        ingameRectCanvas.DOKill(true);
        ingameRect.gameObject.SetActive(true);
        float fadeValue = (status) ? 1f : 0f;
        if (ingameRectCanvas.alpha == 1 && fadeValue == 1)
        {
            return true;
        }
        else
        {
            ingameRectCanvas.DOFade(fadeValue, fadeTime).OnComplete(() =>
            {
                if (status)
                {
                    PlaySliderParticle(true);
                }
                else
                {
                    PlaySliderParticle(false);
                }
            });
            return false;
        }
    }

    /// <summary>
    /// Updates the in game sector text.
    /// </summary>
    /// <param name="value">Value.</param>
    public void UpdateIngameSectorText(int value)
    {
        // For example, 3 shows as "SECTOR 3".
        txtSector.text = string.Format("SECTOR {0}", value);
    }

    /// <summary>
    /// Displaies the distance.
    /// </summary>
    /// <param name="shipTransform">Ship transform.</param>
    /// <param name="_distance">_distance.</param>
    public void DisplayDistance(Transform shipTransform, float _distance)
    {
        // The distance is stored only when the label exists, but the score is recomputed either
        // way. With a ship, the left pivot places the multiplier label, the right pivot places the
        // distance label, and the orb line sits 5 world units below the ship.
        if (txtDistance)
        {
            distance = _distance;
            sbDistance.Length = 0;
            sbDistance.AppendFormat(displayFormat, Mathf.RoundToInt(distance));
            txtDistance.text = sbDistance.ToString();
        }
        DisplayScore();

        if (multiplierRect && shipTransform)
        {
            if (shipLPivot == null)
            {
                shipLPivot = shipTransform.FindChild("LeftPivot");
                shipRPivot = shipTransform.FindChild("RightPivot");
                shipFPivot = shipTransform.FindChild("default/FrontPivot");
            }

            multiplierRect.anchoredPosition = FollowPosition(shipLPivot.position);
            distanceRect.anchoredPosition = FollowPosition(shipRPivot.position);
            Vector3 newPosition = shipTransform.position;
            newPosition.y -= 5f;
            imgOrbLine.rectTransform.anchoredPosition = FollowPosition(newPosition);
            newPosition = shipTransform.position;
        }
    }

    private void DisplayScore()
    {
        if (txtScore)
        {
            // Example: distance 1234.4, multiplier 3, additionalScore 5000 and enemyScore 500 give
            // 3703.2 + 5500 = 9203.2, shown as "9,203 ".
            totalScore = (distance * multiplier) + additionalScore + enemyScore;
            txtScore.text = string.Format("{0:n0} ", Mathf.RoundToInt(totalScore));
        }
    }

    /// <summary>
    /// Requires the pool to have been filled by InitEnemyScoreUI. The first label is placed at the
    /// world point and moved to the end of the list, so up to six pops can overlap before a label
    /// is reused.
    /// </summary>
    public void DisplayEnemyScore(Vector3 position)
    {
        Text txt = enemyScoreText[0];
        txt.rectTransform.anchoredPosition = FollowPosition(position);
        enemyScoreText.RemoveAt(0);
        enemyScoreText.Add(txt);

        Sequence sequence = DOTween.Sequence();
        // The label rises 40 to 69 units (the integer Range excludes 70) over 0.5 s and fades in
        // over 0.2 s, then fades out from 0.45 s. After about 0.65 s it snaps back to local y 0
        // and the 500 points are added, so they appear on the next DisplayScore.
        sequence.Append(txt.rectTransform.DOLocalMoveY(txt.rectTransform.localPosition.y + Random.Range(40, 70), 0.5f))
                .Join(txt.DOFade(1f, 0.2f))
                .Insert(0.45f, txt.DOFade(0f, 0.2f))
                .Append(txt.rectTransform.DOLocalMoveY(0f, 0f))
                .AppendCallback(() =>
                {
                    enemyScore += 500;
                });

    }

    /// <summary>
    /// The first call in a run waits 0.5 s, fades each ghost marker to 1 if its flag is set or 0
    /// otherwise, holds for 1.5 s and fades both out. Positioning happens on every call: the
    /// best-run marker sits 3 units above its ship and the last-run marker 3 units below.
    /// </summary>
    public void ShowShipGhostUI(bool showLastRun, bool showBestRun, Vector3 lastRunPos, Vector3 bestRunPos)
    {
        bool snapToPosition = true;
        if (!showGhostShipOnce)
        {
            showGhostShipOnce = true;
            float lastRunValue = (showLastRun) ? 1f : 0f;
            float bestRunValue = (showBestRun) ? 1f : 0f;

            Sequence sequence = DOTween.Sequence();
            sequence.AppendInterval(0.5f)
                    .Append(shipBestRun.DOFade(bestRunValue, 0.5f))
                    .Join(shipLastRun.DOFade(lastRunValue, 0.5f))
                    .AppendInterval(1.5f)
                    .Append(shipBestRun.DOFade(0f, 0.5f))
                    .Join(shipLastRun.DOFade(0f, 0.5f))
                    .AppendCallback(() =>
                    {
                        snapToPosition = false;
                    });

        }
        if (snapToPosition)
        {
            shipBestRunRect.anchoredPosition = FollowPosition(new Vector3(bestRunPos.x, bestRunPos.y + 3f, bestRunPos.z));
            shipLastRunRect.anchoredPosition = FollowPosition(new Vector3(lastRunPos.x, lastRunPos.y - 3f, lastRunPos.z));
        }
    }

    /// <summary>
    /// When display is true, the brackets tighten to 60 units around the target's screen position.
    /// Otherwise they spread to 70 around the ship's front pivot, once that pivot has been found.
    /// </summary>
    public void DisplayTargetHUD(Vector3 targetPos, bool display)
    {
        float pos = 0f;
        if (display)
        {
            pos = 60f;
            targetHUDRect.anchoredPosition = FollowPosition(targetPos);
        }
        else
        {
            pos = 70f;
            if (shipFPivot)
            {
                targetHUDRect.anchoredPosition = FollowPosition(shipFPivot.position);
            }
        }

        AnimateTargetHUD(pos);
    }

    Sequence hudOnSeq;
    private void AnimateTargetHUD(float pos)
    {
        // Skips the animation when the left bracket is already at the target.
        if (targetLeft.rectTransform.localPosition.x == -pos)
        {
            return;
        }

        // Completing the previous sequence lands the brackets on its end positions before the new
        // animation starts from there.
        hudOnSeq.Kill(true);
        hudOnSeq = DOTween.Sequence();
        hudOnSeq.Append(targetLeft.rectTransform.DOLocalMove(new Vector3(-pos, 0f), 0.3f).SetEase(Ease.OutBack))
                .Join(targetRight.rectTransform.DOLocalMove(new Vector3(pos, 0f), 0.3f).SetEase(Ease.OutBack))
                .Join(targetDown.rectTransform.DOLocalMove(new Vector3(0f, -pos), 0.3f).SetEase(Ease.OutBack))
                .Join(targetUp.rectTransform.DOLocalMove(new Vector3(0f, pos), 0.3f).SetEase(Ease.OutBack));
    }

    /// <summary>
    /// Puts the brackets in the 70-unit spread layout, the same as the non-display state, so a
    /// first AnimateTargetHUD(70) is skipped.
    /// </summary>
    private void ResetHUDtarget()
    {
        float pos = 70f;
        targetLeft.rectTransform.localPosition = new Vector3(-pos, 0f);
        targetRight.rectTransform.localPosition = new Vector3(pos, 0f);
        targetDown.rectTransform.localPosition = new Vector3(0f, -pos);
        targetUp.rectTransform.localPosition = new Vector3(0f, pos);
    }

    /// <summary>
    /// Registers a mission and sets its target, or 0 when the mission is already finished.
    /// </summary>
    /// <param name="dm">Mission data.</param>
    public void InitializeTargetMission(DataMission dm)
    {
        // The mission is added to the list even when it is already finished. Registering a second
        // mission of the same type overwrites the target, but GetMissionInfo still returns the
        // first one. Types not in the switch leave every target unchanged.
        dataMission.Add(dm);
        switch (dm.type)
        {
            case MissionType.Distance:
                targetDistance = (dm.data.isFinished == 1) ? 0 : dm.target;
                break;
            case MissionType.Orbs:
                targetOrb = (dm.data.isFinished == 1) ? 0 : dm.target;
                break;
            case MissionType.Sector:
                targetSector = (dm.data.isFinished == 1) ? 0 : dm.target;
                break;
            case MissionType.Jump:
                targetJump = (dm.data.isFinished == 1) ? 0 : dm.target;
                break;
            case MissionType.NearMiss:
                targetNearMiss = (dm.data.isFinished == 1) ? 0 : dm.target;
                break;
            case MissionType.Multiplier:
                targetMultiplier = (dm.data.isFinished == 1) ? 0 : dm.target;
                break;
        }
    }

    /// <summary>
    /// The panel opens from height 0 in 0.2 s. The text slides from x -2100 to centre with a popup
    /// sound, holds for 1.5 s and slides out to +2100, and the panel collapses, about 2.3 s in
    /// total. The text is then parked at -2100 again. Each call starts a new sequence without
    /// stopping an earlier one.
    /// </summary>
    public void ShowQuestCompleted()
    {
        Sequence seq = DOTween.Sequence();
        seq.Append(questNotifierRect.DOSizeDelta(notifierSize, 0.2f))
            .Append(txtQuestCompleted.rectTransform.DOAnchorPos(new Vector2(0, 0), 0.2f).OnStart(() =>
            {
                AudioManager.Play("Popup", "SFX_Battle");
            }))
            .AppendInterval(1.5f)
            .Append(txtQuestCompleted.rectTransform.DOAnchorPos(new Vector2(2100, 0), 0.2f))
            .Append(questNotifierRect.DOSizeDelta(new Vector2(notifierSize.x, 0), 0.2f))
            .AppendCallback(() =>
            {
                txtQuestCompleted.rectTransform.anchoredPosition = new Vector2(-2100, 0);
            });
    }

    /// <summary>
    /// Uses the same open, slide, hold and close pattern as ShowQuestCompleted, with the sector
    /// number in the text.
    /// </summary>
    public void ShowCheckpointNotif(int sector)
    {
        txtCheckpointNum.text = string.Format("SECTOR {0}", sector);
        Sequence seq = DOTween.Sequence();
        seq.Append(checkpointNotifRect.DOSizeDelta(notifierSize, 0.2f))
           .Append(txtCheckpointNum.rectTransform.DOAnchorPos(new Vector2(0, 0), 0.2f).OnStart(() =>
           {
               AudioManager.Play("Popup", "SFX_Battle");
           }))
           .AppendInterval(1.5f)
           .Append(txtCheckpointNum.rectTransform.DOAnchorPos(new Vector2(2100, 0), 0.2f))
           .Append(checkpointNotifRect.DOSizeDelta(new Vector2(notifierSize.x, 0), 0.2f))
           .AppendCallback(() =>
           {
               txtCheckpointNum.rectTransform.anchoredPosition = new Vector2(-2100, 0);
           });
    }

    /// <summary>
    /// Requires a mission of this type to be registered, because its description and data are used
    /// directly. Progress is reported to MissionManager before the notice plays.
    /// </summary>
    public void ShowMissionCompleted(MissionType type, float progress)
    {
        DataMission dataMission = GetMissionInfo(type);
        txtMissionCompleted.text = string.Format("{0} - COMPLETED!", dataMission.description);
        MonoSingleton<MissionManager>.Instance.UpdateMission(dataMission, progress);

        Sequence seq = DOTween.Sequence();
        seq.Append(missionNotifierRect.DOSizeDelta(notifierSize, 0.2f))
           .Append(txtMissionCompleted.rectTransform.DOAnchorPos(new Vector2(0, 0), 0.2f).OnStart(() =>
           {
               AudioManager.Play("Popup", "SFX_Battle");
           }))
           .AppendInterval(1.5f)
           .Append(txtMissionCompleted.rectTransform.DOAnchorPos(new Vector2(2100, 0), 0.2f))
           .Append(missionNotifierRect.DOSizeDelta(new Vector2(notifierSize.x, 0), 0.2f))
           .AppendCallback(() =>
           {
               txtMissionCompleted.rectTransform.anchoredPosition = new Vector2(-2100, 0);
           });
    }

    /// <summary>
    /// Linear search that returns the first registered mission of the type, or null if there is
    /// none.
    /// </summary>
    private DataMission GetMissionInfo(MissionType type)
    {
        DataMission returnValue = null;
        for (int i = 0; i < dataMission.Count; i++)
        {
            if (dataMission[i].type == type)
            {
                returnValue = dataMission[i];
                break;
            }
        }
        return returnValue;
    }

    Sequence statusSeq, statusInfoSeq;
    /// <summary>
    /// Displaies the andcombine status info (ex: NEAR MISS! 10000)
    /// </summary>
    /// <param name="type">Type.</param>
    public void DisplayStatusInfo(PowerupType type)
    {
        // Completing the earlier sequences adds any bonus still counting up in full before
        // initAdditionalScore is read, so overlapping triggers never lose points. A near miss is
        // worth 5000; every other type is worth 10000.
        statusInfoSeq.Kill(true);
        statusSeq.Kill(true);
        float addToScore = type == PowerupType.NearMiss ? 5000 : 10000;
        float currentAdded = addToScore;
        float initAdditionalScore = additionalScore;
        txtStatus.text = string.Format("{0}!", GetPowerUpInfo(type));
        txtStatusInfo.text = string.Format("{0}", addToScore);

        statusInfoSeq = DOTween.Sequence();
        // Over about 1.2 s, the labels fade in and the status label moves to y -500. The score
        // label's scale grows to magnitude 1.3, keeping its x component negative. The bonus label
        // then counts down linearly to 0 over 0.5 s while additionalScore climbs by the same
        // amount; for example, 5000 becomes 10000 on a near miss. Finally everything fades out,
        // the scale returns to magnitude 1 and the status label snaps to y -525.
        statusInfoSeq.Append(txtStatusInfo.DOFade(1f, 0.2f))
                      .Join(txtStatus.DOFade(1f, 0.2f))
                      .Insert(0.1f, txtStatus.rectTransform.DOAnchorPos(new Vector2(0, -500), 0.2f).SetEase(Ease.OutBack))
                      .Join(txtScore.rectTransform.DOScale(new Vector3(-1.3f, 1.3f, 1.3f), 0.1f))
                      .Append(DOTween.To(() => currentAdded, x => { currentAdded = x; SetStatusInfoText(type, currentAdded); }, 0f, 0.5f).SetEase(Ease.Linear))
                      .Join(DOTween.To(() => additionalScore, x => { additionalScore = x; }, initAdditionalScore + addToScore, 0.5f).SetEase(Ease.Linear))
                      .AppendInterval(0.1f)
                      .Append(txtStatusInfo.DOFade(0f, 0.3f))
                      .Join(txtStatus.DOFade(0f, 0.3f))
                      .Append(txtScore.rectTransform.DOScale(new Vector3(-1f, 1f, 1f), 0f))
                      .Append(txtStatus.rectTransform.DOAnchorPos(new Vector2(0, -525), 0f));
    }

    /// <summary>
    /// Rounds the tweened value to a whole number, so 2499.7 shows as "2500". The type argument
    /// does not affect the text.
    /// </summary>
    private void SetStatusInfoText(PowerupType type, float currentScore)
    {
        txtStatusInfo.text = string.Format("{0}", Mathf.RoundToInt(currentScore).ToString());
    }

    /// <summary>
    /// Collapses each present end marker and resets the last-run and high-score labels to "0m".
    /// </summary>
    private void InitEndLineIndicators()
    {
        if (imgSectorEnd)
        {
            InitEndIndicator(imgSectorEnd);
        }

        if (imgLastRun)
        {
            InitEndIndicator(imgLastRun);
            txtLastRun.text = "0m";
        }

        if (imgHighScore)
        {
            InitEndIndicator(imgHighScore);
            txtHighScore.text = "0m";
        }
    }
    /// <summary>
    /// Collapsed state: width 8, height 0, with the end cap (child 0) scaled to zero.
    /// </summary>
    void InitEndIndicator(Image imageEnd)
    {
        imageEnd.DOKill();
        imageEnd.rectTransform.sizeDelta = new Vector3(8, 0);
        imageEnd.rectTransform.GetChild(0).localScale = Vector3.zero;
    }
    public void DisplayEndText(Vector3 position)
    {
        imgSectorEnd.rectTransform.anchoredPosition = FollowPosition(position);
    }

    public void AnimateEndText(bool onShowAnimation)
    {
        AnimateEndLine(onShowAnimation, imgSectorEnd);
    }

    /// <summary>
    /// For example, 1523.6 shows as "1,524m ".
    /// </summary>
    public void DisplayLastRun(Vector3 position, float value)
    {
        lastrunSb.Length = 0;
        lastrunSb.AppendFormat("{0:n0}m ", Mathf.RoundToInt(value));

        imgLastRun.rectTransform.anchoredPosition = FollowPosition(position);
        txtLastRun.text = lastrunSb.ToString();
    }

    public void AnimateLastRunText(bool onShowAnimation)
    {
        AnimateEndLine(onShowAnimation, imgLastRun);
    }

    public void DisplayHighScore(Vector3 position, float value)
    {
        imgHighScore.rectTransform.anchoredPosition = FollowPosition(position);
        txtHighScore.text = string.Format("{0:n0}m ", Mathf.RoundToInt(value));
    }

    public void AnimateHighScoreText(bool onShowAnimation)
    {
        AnimateEndLine(onShowAnimation, imgHighScore);
    }

    /// <summary>
    /// Completes the bar's previous size tween, then runs on the fixed update. Showing grows the
    /// bar to 8×30, or 8×60 for the high-score marker, in 0.2 s, and then scales the end cap from 0
    /// to 1 in 0.3 s with a click. Hiding shrinks the cap first and then collapses the bar to 3×0.
    /// </summary>
    void AnimateEndLine(bool onShowAnimation, Image imgToAnimate)
    {
        imgToAnimate.rectTransform.DOKill(true);
        Vector2 sizeTo = new Vector2(8, 30);
        if (imgToAnimate == imgHighScore)
        {
            sizeTo.y = 60;
        }

        RectTransform rect = imgToAnimate.rectTransform;
        Transform imageEnd = rect.GetChild(0);
        Sequence seq = DOTween.Sequence();
        seq.SetUpdate(UpdateType.Fixed);
        if (onShowAnimation)
        {
            seq.Append(rect.DOSizeDelta(sizeTo, 0.2f).SetEase(Ease.Linear))
                .Append(imageEnd.DOScale(Vector3.one, 0.3f).SetEase(Ease.Linear).OnStart(OnAnimateStart));
        }
        else
        {
            seq.Append(imageEnd.DOScale(Vector3.zero, 0.3f).SetEase(Ease.Linear))
                .Append(rect.DOSizeDelta(new Vector2(3, 0), 0.2f).SetEase(Ease.Linear));
        }
    }

    /// <summary>
    /// Sound when the end line marker starts scaling in
    /// </summary>
    void OnAnimateStart()
    {
        AudioManager.Play("Click2", "SFX_Battle");
    }

    /// <summary>
    /// Increases the multiplier.
    /// </summary>
    public void IncreaseMultiplier()
    {
        if (txtMultiplier)
        {
            // The mission check uses exact equality, so it fires once when the multiplier reaches
            // the target, for example going from 4 to 5 with a target of 5. A target of 0 never
            // matches, because the multiplier is at least 2 here.
            multiplier = multiplier + 1;

            AnimateMultiplier();
            txtMultiplier.text = string.Format("{0:n0}x ", Mathf.RoundToInt(multiplier));

            if (multiplier == targetMultiplier)
            {
                ShowMissionCompleted(MissionType.Multiplier, multiplier);
            }
        }
    }

    /// <summary>
    /// Completing the previous effect leaves it in its reset state. The flash grows to twice its
    /// size over 0.2 s and fades over 0.3 s, then snaps to alpha 0.7 and scale 0, ready for the
    /// next flash.
    /// </summary>
    void AnimateMultiplier()
    {
        imgTxtMultiplierFX.DOKill(true);
        AudioManager.Play(stringMultiplierTime, "SFX_Battle", false, 0.1f);
        Sequence seq = DOTween.Sequence();
        seq.Append(imgTxtMultiplierFX.rectTransform.DOScale((Vector3.one * 2f), 0.2f))
           .Append(imgTxtMultiplierFX.DOFade(0f, 0.3f))
           .Append(imgTxtMultiplierFX.DOFade(0.7f, 0f))
           .Append(imgTxtMultiplierFX.rectTransform.DOScale(Vector3.zero, 0f));
    }

    /// <summary>
    /// Updates the collected orbs for sector targetting
    /// </summary>
    public void UpdateCollectedOrbs()
    {
        // orbCount is the bar's progress and resets on each fill, while totalOrb is the run total
        // shown in the label. The other increments update persistent data and GameManager, and the
        // orb mission compares GameManager.orbs, not totalOrb.
        orbCount++;
        dataController.levelData.orb++;
        dataController.playerData.orbCollected++;
        GameManager.orbs++;
        totalOrb++;

        if (GameManager.orbs == targetOrb)
        {
            ShowMissionCompleted(MissionType.Orbs, GameManager.orbs);

        }

        if (GameManager.isUsingMagnet)
        {
            GameManager.orbsWithRestriction++;
        }

        // Completing the previous fill runs its OnCompleteDoFill now. With orbCount already at 10,
        // that callback resets it to 0 and raises the multiplier, so the next line targets 0/10
        // rather than 10/10. Otherwise the 7th orb of a cycle fills the bar to 0.7 over 0.3 s.
        imgMultiplierBar.DOKill(true);
        imgMultiplierBar.DOFillAmount(orbCount / maxOrb, 0.3f).OnComplete(OnCompleteDoFill);
        if (isOrbUIshown)
        {
            AddOrbAnimation();
        }
        else
        {
            ShowOrbUI();
        }
    }

    void OnCompleteDoFill()
    {
        // Using >= means a count that overshoots maxOrb still resets the bar and raises the
        // multiplier.
        if (orbCount >= maxOrb)
        {
            orbCount = 0;
            imgMultiplierBar.fillAmount = 0f;
            IncreaseMultiplier();
        }
    }


    Sequence seqShowOrb, seqAddOrb, resetOrb;
    private void ShowOrbUI()
    {
        // Completing the pending reset fires its callback, which clears isOrbUIshown. The flag is
        // set to true after that, so it cannot be left false. The line fills in 0.3 s, the count
        // fades in from 0.2 s, and then the +1 pop plays.
        resetOrb.Kill(true);
        isOrbUIshown = true;
        orbLineCanvas.DOKill(true);
        orbLineCanvas.alpha = 1f;
        imgOrbLine.fillAmount = 0f;
        seqShowOrb = DOTween.Sequence();
        seqShowOrb.Append(imgOrbLine.DOFillAmount(1f, 0.3f))
                  .Insert(0.2f, txtOrbCount.DOFade(1f, 0.2f))
                  .AppendCallback(AddOrbAnimation);
    }

    void AddOrbAnimation()
    {
        // Cancels any pending hide and reschedules it 2 s later, so the orb UI stays up while orbs
        // keep arriving within 2 s of each other.
        CancelInvoke("ResetOrbUI");

        txtAddedOrb.rectTransform.anchoredPosition = Vector2.zero;
        txtAddedOrb.DOFade(0f, 0f);
        orbLineCanvas.alpha = 1f;

        seqAddOrb.Kill(true);
        seqAddOrb = DOTween.Sequence();
        // The +1 label fades in while rising 40 units and then fades out. The total, for example
        // "12 ORBS", is written when the fade-in completes.
        seqAddOrb.Append(txtAddedOrb.DOFade(1f, 0.2f).OnComplete(() =>
                {
                    txtOrbCount.text = string.Format("{0} ORBS", totalOrb);
                }))
                .Join(txtAddedOrb.rectTransform.DOAnchorPos(new Vector2(0, 40), 0.3f))
                .Append(txtAddedOrb.DOFade(0f, 0.2f));

        Invoke("ResetOrbUI", 2f);
    }

    /// <summary>
    /// The count fades over 0.3 s and the line unfills from 0.2 s. Clearing the flag at the end
    /// makes the next orb replay the full ShowOrbUI reveal. Initialize also calls this directly.
    /// </summary>
    void ResetOrbUI()
    {
        resetOrb = DOTween.Sequence();
        resetOrb.Append(txtOrbCount.DOFade(0f, 0.3f))
                .Insert(0.2f, imgOrbLine.DOFillAmount(0f, 0.3f))
                .AppendCallback(() =>
                {
                    isOrbUIshown = false;
                });
    }

    private void InitTargetHUD()
    {
        // Depends on the child order under TargetHUD being left, right, up, down.
        targetHUDRect = ingameRect.transform.FindChild("TargetHUD").GetComponent<RectTransform>();
        targetLeft = targetHUDRect.GetChild(0).GetComponent<Image>();
        targetRight = targetHUDRect.GetChild(1).GetComponent<Image>();
        targetUp = targetHUDRect.GetChild(2).GetComponent<Image>();
        targetDown = targetHUDRect.GetChild(3).GetComponent<Image>();

    }

    private void InitProgressSlider()
    {
        // The handle CanvasGroups are what AnimateOnCompleteSector fades out and ResetSectorBar
        // restores.
        hudRight = rightOrbSlider.handleRect.GetComponent<CanvasGroup>();
        hudLeft = leftOrbSlider.handleRect.GetComponent<CanvasGroup>();
        leftOrbSlider.value = 0f;
        rightOrbSlider.value = 0f;
        PlaySliderParticle(false);
    }

    private void InitEnemyScoreUI()
    {
        // The pool is built only on the first Initialize of this view. Later runs only fade the
        // existing labels out.
        if (enemyScoreText.Count > 0)
        {
            // After the first run the list holds six entries (the original plus five clones); this
            // loop clears all six. The clones keep the original's parent, scale and
            // position so they share its layout.
            for (int i = 0; i < enemyScoreText.Count; i++)
            {
                enemyScoreText[i].DOFade(0f, 0f);
            }
        }
        else
        {
            Transform parentTrans = txtEnemyScore.transform.parent;
            enemyScoreText.Add(txtEnemyScore);
            for (int i = 0; i < 5; i++)
            {
                GameObject newText = Instantiate(txtEnemyScore.gameObject);
                newText.transform.SetParent(parentTrans);
                newText.transform.localScale = Vector3.one;
                newText.transform.localPosition = Vector3.zero;
                enemyScoreText.Add(newText.GetComponent<Text>());
            }
        }
    }

    /// <summary>
    /// The start state the three Show sequences expect: the panel at height 0 and the text parked
    /// off to the left at x -2100.
    /// </summary>
    private void InitNotifier()
    {
        questNotifierRect.sizeDelta = new Vector2(notifierSize.x, 0);
        checkpointNotifRect.sizeDelta = new Vector2(notifierSize.x, 0);
        missionNotifierRect.sizeDelta = new Vector2(notifierSize.x, 0);
        txtQuestCompleted.rectTransform.anchoredPosition = new Vector2(-2100, 0);
        txtCheckpointNum.rectTransform.anchoredPosition = new Vector2(-2100, 0);
        txtMissionCompleted.rectTransform.anchoredPosition = new Vector2(-2100, 0);
    }

    /// <summary>
    /// Zero means no open target; InitializeTargetMission sets real values afterwards.
    /// </summary>
    private void ResetMissionTarget()
    {
        targetOrb = 0;
        targetDistance = 0;
        targetSector = 0;
        targetNearMiss = 0;
        targetMultiplier = 0;
        targetJump = 0;
        dataMission.Clear();
    }
    #endregion

    #region Multiple Power up

    private void InitPowerupUI()
    {
        // The icons are hidden by zero scale. Clearing activePowerups makes the row start again at
        // powerupInitPos.
        imgInvinsible.rectTransform.localScale = Vector3.zero;
        imgBoost.rectTransform.localScale = Vector3.zero;
        imgMagnet.rectTransform.localScale = Vector3.zero;
        activePowerups.Clear();

        GameManager.jumpPowerUpCount = 0;
        imgJump.rectTransform.localScale = Vector3.zero;
    }
    #endregion

    #region Power Up

    Sequence seqBoost, seqMagnet, seqInvi;
    public void ShowPowerupInfo(PowerupType type, float duration)
    {
        switch (type)
        {
            case PowerupType.Boost:
                // Completing the old sequence runs its callback, which removes the icon from the
                // row. AnimatePowerup then re-adds it at the end, so a re-collected power-up
                // restarts its timer and moves to the rightmost slot.
                seqBoost.Kill(true);
                seqBoost = DOTween.Sequence();
                AnimatePowerup(imgBoost.rectTransform, duration, ref seqBoost);
                break;

            case PowerupType.Magnet:
                seqMagnet.Kill(true);
                seqMagnet = DOTween.Sequence();
                AnimatePowerup(imgMagnet.rectTransform, duration, ref seqMagnet);
                break;

            case PowerupType.Invincible:
                seqInvi.Kill(true);
                seqInvi = DOTween.Sequence();
                AnimatePowerup(imgInvinsible.rectTransform, duration, ref seqInvi);
                break;

            case PowerupType.Jump:
                // A jump counts only while QuestManager reports powerQuestFinished as 0 and no
                // jump icon animation is running; otherwise the pickup is ignored here.
                if (MonoSingleton<QuestManager>.Instance.powerQuestFinished == 0 && isAnimating == false)
                {
                    GameManager.jumpPowerUpCount++;
                    isAnimating = true;
                }
                else
                {
                    return;
                }

                if (GameManager.jumpPowerUpCount > 0)
                {
                    txtjumpCount.text = string.Format("x{0}", GameManager.jumpPowerUpCount);
                    // The first jump scales the icon in from hidden. Later jumps bounce it from
                    // 1.2 back to its current scale, and each animation clears isAnimating when it
                    // completes.
                    if (GameManager.jumpPowerUpCount == 1)
                    {
                        imgJump.rectTransform.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack).OnComplete(() =>
                        {
                            isAnimating = false;
                        });
                    }
                    else
                    {
                        imgJump.rectTransform.DOScale(Vector3.one * 1.2f, 0.5f).SetEase(Ease.OutBack).From().OnComplete(() =>
                        {
                            isAnimating = false;
                        });
                    }

                }
                break;
        }
    }

    /// <summary>
    /// Blocks new jump pickups during the 0.5 s icon animation started in ShowPowerupInfo.
    /// </summary>
    bool isAnimating = false;
    /// <summary>
    /// The label shows the count passed in, but visibility follows GameManager.jumpPowerUpCount:
    /// zero shrinks the icon away, and any other value plays a small bounce from 0.9.
    /// </summary>
    public void UpdateJumpCount(float count)
    {
        txtjumpCount.text = string.Format("x{0}", count);
        if (GameManager.jumpPowerUpCount == 0)
        {
            imgJump.rectTransform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.OutBack);
        }
        else
        {
            imgJump.rectTransform.DOScale(Vector3.one * 0.9f, 0.2f).SetEase(Ease.OutBack).From();
        }
    }

    /// <summary>
    /// Animates the power up.
    /// </summary>
    /// <param name="t">Power up ui to use.</param>
    /// <param name="duration">Duration.</param>
    /// <param name="seq">Seq.</param>
    private void AnimatePowerup(RectTransform t, float duration, ref Sequence seq)
    {
        // Child 1 is the timer line under a SoftMaskScript, whose mask is enabled only while the
        // countdown runs.
        RectTransform line = t.GetChild(1).GetComponent<RectTransform>();
        var mask = line.GetComponent<SoftMaskScript>();
        mask.enabled = true;
        Text timer = t.transform.GetComponentInChildren<Text>();
        SetPowerupPosition(t);

        float currentTime = duration;
        line.anchoredPosition = Vector2.zero;
        // The icon pops in over 0.3 s. The timer text then counts from duration to 0 while the
        // line slides to (-96, -96), and the icon shrinks out over 0.3 s. With duration 5 this
        // takes 5.6 s in total. Removing the icon from the row does not move the remaining icons
        // until the next SetPowerupPosition.
        seq.Append(t.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack))
                   .Append(DOTween.To(() => currentTime, x => { currentTime = x; SetPowerupTime(currentTime, timer); }, 0f, duration).SetEase(Ease.Linear))
                   .Join(line.DOAnchorPos(new Vector2(-96f, -96f), duration))
                   .Append(t.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack))
                   .Append(line.DOAnchorPos(Vector2.zero, 0f)).AppendCallback(() => { activePowerups.Remove(t); mask.enabled = false; });
    }

    private void SetPowerupPosition(RectTransform t)
    {
        // Re-lays out every active icon on each call. With start x of x0, the icons sit at x0, x0
        // + 130 and x0 + 260 in activation order.
        if (!activePowerups.Contains(t))
        {
            activePowerups.Add(t);

        }

        float initX = powerupInitPos.x;
        for (int i = 0; i < activePowerups.Count; i++)
        {
            activePowerups[i].anchoredPosition = new Vector2(initX, powerupInitPos.y);
            initX += 130f;
        }
    }

    List<RectTransform> activePowerups = new List<RectTransform>();

    /// <summary>
    /// Sets the power up time.
    /// </summary>
    /// <param name="value">Value.</param>
    public void SetPowerupTime(float value, Text txtTimer)
    {
        // Two decimals, so 3.456 shows as "3.46 ".
        txtTimer.text = string.Format("{0:0.00} ", value);
    }

    /// <summary>
    /// Gets the power up info.
    /// </summary>
    /// <returns>The power up info.</returns>
    /// <param name="type">Type.</param>
    private string GetPowerUpInfo(PowerupType type)
    {
        // An unlisted type returns null, which string.Format renders as empty, so the status label
        // would read just "!".
        switch (type)
        {
            case PowerupType.Invincible:
                return "INVINCIBLE";
            case PowerupType.Magnet:
                return "MAGNET";
            case PowerupType.Boost:
                return "BOOST";
            case PowerupType.NearMiss:
                return "NEAR MISS";
            case PowerupType.Overtake:
                return "OVERTAKE";
            case PowerupType.Jump:
                return "JUMP";
        }

        return null;
    }

    /// <summary>
    /// Sets the final score.
    /// </summary>
    public bool SetFinalScore(float shipDistance)
    {
        LevelData levelData = dataController.levelData;
        PlayerData playerData = dataController.playerData;
        bool isNewShipDist = false;

        // lastRunScore stores the HUD distance, while the best-distance records compare the
        // shipDistance argument.
        levelData.distance = distance;
        levelData.multiplier = multiplier;

        playerData.lastRunScore = distance;
        // The method returns true if either the lifetime ship best or the daily best is beaten.
        // Only the daily data is saved inside this method.
        if (shipDistance > playerData.shipBestDistance)
        {
            playerData.shipBestDistance = shipDistance;
            isNewShipDist = true;
        }

        if (shipDistance > dataController.dailyTempData.bestRunDistance)
        {
            isNewShipDist = true;
            dataController.dailyTempData.bestRunDistance = shipDistance;
            dataController.dailyTempData.SaveData();
        }

        if (multiplier > playerData.maxMultiplier)
        {
            playerData.maxMultiplier = multiplier;
        }

        if (totalScore > playerData.highestScore)
        {
            playerData.highestScore = totalScore;
        }

        playerData.shipLastPosition = shipDistance;
        GameManager.mulitplier = multiplier;
        GameManager.distance = distance;

        return isNewShipDist;


    }

    /// <summary>
    /// Strictly greater than, and compared only against the lifetime ship best.
    /// </summary>
    public bool CanBeatHighScore(float shipDistance)
    {
        return shipDistance > dataController.playerData.shipBestDistance;
    }

    #endregion

    #region Progress Slider
    public void UpdateSectorProgress(float shipDistance, float sectorDistance)
    {
        // Progress is clamped to the range 0 to 1 and drives both sliders. The right particle's x
        // falls from 20 to 0 and the left particle's x rises from -20 to 0. y is 9 - progress +
        // 0.034, floored at 8.36. For example, 0.25 gives x values of ±15 and y 8.784, while 1.0
        // gives y 8.034, which is raised to 8.36.
        float progress = shipDistance / sectorDistance;
        progress = Mathf.Clamp(progress, 0f, 1f);
        leftOrbSlider.value = progress;
        rightOrbSlider.value = progress;
        xPos = 20 - (progress * 1 * 20);
        // With the bound equal to the value itself, this only keeps x from going below 0; the left
        // side's clamp keeps x from going above 0.
        xPos = Mathf.Clamp(xPos, 0, xPos);
        yPos = 9 - (progress - 0.034f);
        yPos = Mathf.Clamp(yPos, 8.36f, yPos);

        rightSliderParticle.transform.localPosition = new Vector3(xPos, yPos, 9);
        xPos = -20 + (progress * 1 * 20);
        xPos = Mathf.Clamp(xPos, xPos, 0);

        leftSliderParticle.transform.localPosition = new Vector3(xPos, yPos, 9);
    }

    public float GetSectorProgressValue()
    {
        // The left slider's value doubles as the stored sector progress.
        return leftOrbSlider.value;
    }

    /// <summary>
    /// The particles stop and the slider handles fade out over 0.2 s. The multiplier effect punches
    /// and fades from 0.28 s, and after a 2 s wait ResetSectorBar restores everything. The sound
    /// plays at the moment of the call.
    /// </summary>
    public void AnimateOnCompleteSector()
    {
        leftSliderParticle.Stop(true);
        rightSliderParticle.Stop(true);
        Sequence seq = DOTween.Sequence();
        seq.Append(hudLeft.DOFade(0f, 0.2f))
            .Join(hudRight.DOFade(0f, 0.2f))
            .Join(imgMultiplierFX.rectTransform.DOPunchScale(Vector3.one * 3, 0.3f, 5, 1))
            .Insert(0.28f, imgMultiplierFX.DOFade(0f, 0.2f))
            .AppendInterval(2)
            .AppendCallback(ResetSectorBar);
        AudioManager.Play("SectorFinished", "SFX_Battle");
    }

    public void PlaySliderParticle(bool isPlay)
    {
        // The particles are activated before Play and stopped before they are deactivated.
        if (isPlay)
        {
            leftSliderParticle.gameObject.SetActive(true);
            rightSliderParticle.gameObject.SetActive(true);
            leftSliderParticle.Play(true);
            rightSliderParticle.Play(true);
        }
        else
        {
            leftSliderParticle.Stop(true);
            rightSliderParticle.Stop(true);
            leftSliderParticle.gameObject.SetActive(false);
            rightSliderParticle.gameObject.SetActive(false);

        }
    }

    /// <summary>
    /// The sliders go back to 0, and the handles and effect return to full alpha immediately.
    /// </summary>
    private void ResetSectorBar()
    {
        animateOnCompleteSector = false;
        leftOrbSlider.value = 0f;
        rightOrbSlider.value = 0f;
        hudLeft.DOFade(1f, 0f);
        hudRight.DOFade(1f, 0f);
        imgMultiplierFX.DOFade(1f, 0f);
    }

    bool animateOnCompleteSector = false;
    float xPos, yPos;

    #endregion

    #region Helper Function

    /// <summary>
    /// Maps a world point through the viewport (0 to 1) to coordinates centred on the canvas
    /// middle, for anchors at that centre. For example, on a 1920×1080 canvas, viewport (0.75, 0.5)
    /// maps to (480, 0). Requires mainCamera from Initialize.
    /// </summary>
    public Vector2 FollowPosition(Vector3 pos)
    {
        Vector2 viewportPosition = mainCamera.WorldToViewportPoint(pos);
        Vector2 proportionalPosition = new Vector2(viewportPosition.x * ingameCanvasRect.sizeDelta.x - ingameCanvasRect.sizeDelta.x * 0.5f, viewportPosition.y * ingameCanvasRect.sizeDelta.y - ingameCanvasRect.sizeDelta.y * 0.5f);

        return proportionalPosition;
    }

    public void RotateInGamePanel(float rotation)
    {
        if (ingameRect)
        {
            // Eases the panel's yaw toward -5° × rotation, covering 5 × fixedDeltaTime of the
            // remaining gap per call. With rotation 2 and a 0.02 step, it closes 10% of the way
            // toward -10° each call.
            ingameRect.localRotation = Quaternion.Lerp(ingameRect.localRotation, Quaternion.Euler(new Vector3(0f, rotation * -5, 0f)), Time.fixedDeltaTime * 5f);
        }
    }
    #endregion
}
