using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Bingo;
using Bingo.Talrorex;

/// <summary>
/// The end-of-run screen. After a crash the continue panel counts down; a continue (free, orbs or
/// ad) takes the run back, and when the countdown runs out or the run is ended the game-over panel
/// shows the sector travelled with the restart and main menu buttons.
/// </summary>
public class GameOverStateView : StateView
{
    #region Inspector Variables

    public float continueDuration = 5f;
    public float panelFadeTime = 0.3f;
    public float sectorCountTime = 0.5f;

    #endregion

    #region Private Members

    private const string stringContinuePanel = "ContinuePanel";
    private const string stringGameOverPanel = "GameOverPanel";
    private const string stringCountdown = "TextContinueTimer";
    private const string stringCountdownFill = "ImageContinueTimer";
    private const string stringSector = "TextSectorTravelled";

    private GameObject continuePanel;
    private GameObject gameOverPanel;
    private CanvasGroup gameOverPanelCanvas;
    private Text txtCountdown;
    private Text txtSectorTravelled;
    private Image imgCountdown;

    private Sequence panelSequence;

    private int sectorTravelled;
    private float displayedSector;

    private bool isAnimating;
    private bool hasEndedRun;
    private bool isContinuing;
    private int continuesUsed;

    #endregion

    #region Override Functions

    public override void Awake()
    {
        base.Awake();

        continuePanel = GetChildComponent<Transform>(stringContinuePanel).gameObject;
        gameOverPanel = GetChildComponent<Transform>(stringGameOverPanel).gameObject;
        gameOverPanelCanvas = gameOverPanel.GetComponent<CanvasGroup>();
        txtCountdown = GetChildComponent<Text>(stringCountdown);
        imgCountdown = GetChildComponent<Image>(stringCountdownFill);
        txtSectorTravelled = GetChildComponent<Text>(stringSector);

        continuePanel.SetActive(false);
        gameOverPanel.SetActive(false);
    }

    #endregion

    #region Public Functions

    /// <summary>
    /// Called when the game-over state is entered: both panels hidden. Every button is usable again
    /// only at a run's first game over; a button used before a continue stays disabled.
    /// </summary>
    public void ResetGameOverPanel()
    {
        HidePanels();
        hasEndedRun = false;
        SetCountdown(continueDuration);
        if (continuesUsed == 0)
        {
            SetInteractable(true);
        }
    }

    /// <summary>
    /// Called when the game-over state is exited. Unless the run is being continued, it is over,
    /// and the next run gets every continue again.
    /// </summary>
    public void OnExit()
    {
        HidePanels();

        if (!isContinuing)
        {
            continuesUsed = 0;
        }
        isContinuing = false;
    }

    /// <summary>
    /// Shows the continue panel and starts its countdown; when it runs out the run ends.
    /// </summary>
    public void ShowContinuePanel(bool show)
    {
        StopContinueTimer();
        continuePanel.SetActive(show);

        if (show)
        {
            StartCoroutine("ContinueCountdown");
        }
    }

    /// <summary>
    /// The run is taken back: the countdown stops and the continue panel closes.
    /// </summary>
    public void ContinueGame()
    {
        StopContinueTimer();
        continuePanel.SetActive(false);

        isContinuing = true;
        continuesUsed++;
    }

    public void SetSectorTravelled(int sector)
    {
        sectorTravelled = sector;
        SetSectorText(sector);
    }

    /// <summary>
    /// Ends the run: the continue panel closes and SHOWGAMEOVERPANEL is sent, which shows the
    /// game-over panel. A run ends only once.
    /// </summary>
    public void EndRun()
    {
        if (hasEndedRun)
        {
            return;
        }
        hasEndedRun = true;

        StopContinueTimer();
        continuePanel.SetActive(false);

        Messenger.Send<GameEventTags>(GameEventTags.SHOWGAMEOVERPANEL);
    }

    /// <summary>
    /// Shows the game-over panel: it fades in and the sector travelled counts up.
    /// </summary>
    public void ShowGameOverPanel(bool show)
    {
        panelSequence.Kill();
        isAnimating = false;
        gameOverPanel.SetActive(show);

        if (show)
        {
            isAnimating = true;
            displayedSector = 0f;
            SetSectorText(0f);

            gameOverPanelCanvas.alpha = 0f;
            panelSequence = DOTween.Sequence();
            panelSequence.Append(gameOverPanelCanvas.DOFade(1f, panelFadeTime));
            panelSequence.Append(DOTween.To(() => displayedSector, x => { displayedSector = x; SetSectorText(x); }, sectorTravelled, sectorCountTime).SetEase(Ease.Linear))
                         .AppendCallback(FinishPanelAnimation);
        }
    }

    /// <summary>
    /// While the game-over panel is animating, the first press only finishes the animation;
    /// otherwise the action runs (a null action does nothing).
    /// </summary>
    public void SkipAnimationOrExecute(Action action)
    {
        if (isAnimating)
        {
            panelSequence.Kill();
            FinishPanelAnimation();
        }
        else if (action != null)
        {
            action();
        }
    }

    public void SetInteractable(bool interactable)
    {
        Button[] allButtons = GetComponentsInChildren<Button>(true);
        for (int i = 0; i < allButtons.Length; i++)
        {
            allButtons[i].interactable = interactable;
        }
    }

    public void StopContinueTimer()
    {
        StopCoroutine("ContinueCountdown");
    }

    #endregion

    #region Private Functions

    /// <summary>
    /// Counts down on scaled time, so it holds while the game is paused for an ad.
    /// </summary>
    IEnumerator ContinueCountdown()
    {
        float remaining = continueDuration;
        while (remaining > 0f)
        {
            SetCountdown(remaining);
            yield return null;
            remaining -= Time.deltaTime;
        }

        SetCountdown(0f);
        EndRun();
    }

    void HidePanels()
    {
        StopContinueTimer();
        panelSequence.Kill();
        isAnimating = false;

        continuePanel.SetActive(false);
        gameOverPanel.SetActive(false);
    }

    /// <summary>
    /// The text shows the whole seconds left, rounded up (4.2 s shows 5); the image fill runs from
    /// 1 down to 0.
    /// </summary>
    void SetCountdown(float remaining)
    {
        txtCountdown.text = string.Format("{0}", (int)Math.Ceiling(remaining));
        imgCountdown.fillAmount = continueDuration > 0f ? remaining / continueDuration : 0f;
    }

    void SetSectorText(float sector)
    {
        txtSectorTravelled.text = string.Format("SECTOR {0}", Mathf.RoundToInt(sector));
    }

    void FinishPanelAnimation()
    {
        gameOverPanelCanvas.alpha = 1f;
        displayedSector = sectorTravelled;
        SetSectorText(sectorTravelled);
        isAnimating = false;
    }

    #endregion
}
