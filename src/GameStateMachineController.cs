using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Bingo;
using Bingo.Talrorex;

/// <summary>
/// The game's own state machine, the root of all others. Its first state is the main menu; playing
/// pushes the in-game machine on top of it, and popping that machine returns to the menu. It also
/// owns the full-screen overlays: the fade image and the two letterbox "movie lines".
/// </summary>
public class GameStateMachineController : StateMachineController
{
    #region Inspector Variables

    public GameObject mainMenu;
    public MainMenuUIController mainMenuController;
    public InGameStateMachineController inGame;

    public Image fadeImage;
    public RectTransform movieLineTop;
    public RectTransform movieLineBottom;

    public float movieLineHeight = 120f;
    public float menuFadeTime = 0.5f;

    #endregion

    private const string stateMainMenu = "MainMenu";

    void Awake()
    {
        root = this;
        current = this;
    }

    /// <summary>
    /// The machine becomes active here, which enters the main menu state.
    /// </summary>
    void Start()
    {
        machine.isActive = true;
    }

    protected override IState CreateInitialState()
    {
        State menuState = State.Get(stateMainMenu) ?? new State(stateMainMenu);
        menuState.onEnter = OnMainMenuEnter;
        menuState.onSuspend = OnMainMenuSuspend;
        menuState.onResume = OnMainMenuResume;
        return menuState;
    }

    #region Public Functions

    /// <summary>
    /// Starts a run from the main menu (ButtonPlay): the in-game machine is pushed and becomes
    /// current, and entering its first state starts the run.
    /// </summary>
    public void PlayGame()
    {
        if (current != this)
        {
            return;
        }

        Push(inGame);
    }

    /// <summary>
    /// Fades the full-screen image to the alpha, in the given colour, then calls onComplete (may
    /// be null). Runs on unscaled time, so it also works while the game is paused.
    /// </summary>
    public void Fade(float alpha, Color color, float duration, Action onComplete)
    {
        SetFadeColor(color);
        fadeImage.DOFade(alpha, duration).SetUpdate(true).OnComplete(() =>
        {
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    /// <summary>
    /// A white flash: the image fades in over fadeIn seconds and out over fadeOut seconds.
    /// </summary>
    public void Blink(float fadeIn, float fadeOut)
    {
        SetFadeColor(Color.white);

        Sequence seq = DOTween.Sequence();
        seq.Append(fadeImage.DOFade(1f, fadeIn))
           .Append(fadeImage.DOFade(0f, fadeOut))
           .SetUpdate(true);
    }

    /// <summary>
    /// Slides the letterbox bars in, to movieLineHeight.
    /// </summary>
    public void ShowMovieLine(float duration)
    {
        SetMovieLineHeight(movieLineTop, movieLineHeight, duration);
        SetMovieLineHeight(movieLineBottom, movieLineHeight, duration);
    }

    public void HideMovieLine(float duration)
    {
        SetMovieLineHeight(movieLineTop, 0f, duration);
        SetMovieLineHeight(movieLineBottom, 0f, duration);
    }

    #endregion

    #region Private Functions

    void OnMainMenuEnter()
    {
        mainMenu.SetActive(true);
        Fade(0f, Color.black, menuFadeTime, null);
    }

    void OnMainMenuSuspend()
    {
        mainMenu.SetActive(false);
    }

    /// <summary>
    /// Back from a run: the menu shows the updated profile and missions, and the fade to black that
    /// hid the change clears.
    /// </summary>
    void OnMainMenuResume()
    {
        mainMenu.SetActive(true);
        mainMenuController.InitializeProfile();
        mainMenuController.InitializeCurrentMissions();
        Fade(0f, Color.black, menuFadeTime, null);
    }

    /// <summary>
    /// Stops the running fade and takes the colour, keeping the current alpha.
    /// </summary>
    void SetFadeColor(Color color)
    {
        fadeImage.DOKill();
        color.a = fadeImage.color.a;
        fadeImage.color = color;
    }

    void SetMovieLineHeight(RectTransform rect, float height, float duration)
    {
        rect.DOKill();
        rect.DOSizeDelta(new Vector2(rect.sizeDelta.x, height), duration).SetUpdate(true);
    }

    #endregion
}
