/*
 * Runs the game-over state. Messenger events open the game-over panel or the continue panel, and
 * showing the game-over panel also reports the run's totals to MissionManager. A run can continue
 * through the free button, a finished rewarded ad or 500 orbs, and each of these paths reaches
 * OnContinueGame. A skipped or failed ad ends the run instead. The restart and main-menu buttons
 * stop the current quest, then fade the screen before popping the current state or the root state.
 */
using System.Collections.Generic;
using Bingo;
using Bingo.Talrorex;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


public class GameOverStateController : StateController<GameOverStateModel, GameOverStateView>
{
	static Dictionary<string,int> MissionStatus;
	static TweenCallback Restartthis;
	public override void Awake ()
	{
		base.Awake ();

		Messenger.AddListener<GameEventTags> (GameEventTags.SHOWGAMEOVERPANEL,OnShowGameOvePanel);
		Messenger.AddListener<GameEventTags> (GameEventTags.SHOWCONTINUE,OnShowContinuePanel);
		Messenger.AddListener<GameEventTags> (GameEventTags.ONCONTINUEGAME,OnContinueGame);
	}

	/// <summary>
	/// AdsManager's events are static, so the handlers are shared by every instance; OnDisable must
	/// mirror OnEnable or ad callbacks would reach a disabled controller.
	/// </summary>
	void OnEnable()
	{
		AdsManager.onShowFinished += OnShowAdComplete;
		AdsManager.onShowSkipped += OnShowAdFailed;
		AdsManager.onShowFailed += OnShowAdFailed;
	}

	void OnDisable()
	{
		AdsManager.onShowFinished -= OnShowAdComplete;
		AdsManager.onShowSkipped -= OnShowAdFailed;
		AdsManager.onShowFailed -= OnShowAdFailed;
	}

	public override void OnMonoStateEnter ()
	{
		base.OnMonoStateEnter ();

		view.ResetGameOverPanel ();
	}

	public override void OnMonoStateSuspend ()
	{
		base.OnMonoStateSuspend ();
	}

	public override void OnMonoStateExit (bool forced)
	{
		base.OnMonoStateExit (forced);

		view.OnExit ();
	}

	public override void OnMonoStateResume ()
	{
		base.OnMonoStateResume ();
	}

	public override void OnMonoStateUpdate ()
	{
		base.OnMonoStateUpdate ();
		

	}

	public void OnShowGameOvePanel(params object[] args)
	{
		view.ShowGameOverPanel (true);
		UpdateMissions ();
	}

	public void OnShowContinuePanel(params object[] args)
	{			
		// Expects a bool as the first argument; a missing or non-bool argument throws when it is
		// indexed or unboxed.
		view.ShowContinuePanel ((bool)args[0]);

	}
	/// <summary>
	/// Shared by the free, ad and orb continue paths. It needs the current state machine to be an
	/// InGameStateMachineController and the root to be a GameStateMachineController, because both
	/// as-cast results are dereferenced directly.
	/// </summary>
	public void OnContinueGame(params object[] args)
	{			
		view.ContinueGame ();

		(StateMachineController.current as InGameStateMachineController).IsContinue = true;
		(StateMachineController.root as GameStateMachineController).HideMovieLine (1f);

	}

	public void SetSectorTravelled(int sector) {
		view.SetSectorTravelled (sector);
	}

	/// <summary>
	/// Passes six GameManager run totals to MissionManager, one call per MissionType, each time the
	/// game-over panel is shown.
	/// </summary>
	void UpdateMissions() {
		MonoSingleton<MissionManager>.Instance.CheckMissionCompletion (MissionType.Distance, GameManager.distance);
		MonoSingleton<MissionManager>.Instance.CheckMissionCompletion (MissionType.Orbs, GameManager.orbs);
		MonoSingleton<MissionManager>.Instance.CheckMissionCompletion (MissionType.Sector, GameManager.sector);
		MonoSingleton<MissionManager>.Instance.CheckMissionCompletion (MissionType.Multiplier, GameManager.mulitplier);
		MonoSingleton<MissionManager>.Instance.CheckMissionCompletion (MissionType.Jump, GameManager.jumpCount);
		MonoSingleton<MissionManager>.Instance.CheckMissionCompletion (MissionType.NearMiss, GameManager.nearMiss);
	}

	void OnShowAdComplete()
	{
		Time.timeScale = 1;
		OnContinueGame();
	}

	void OnShowAdFailed()
	{
		// The ad button set the time scale to zero, so it is restored here before the end-of-run
		// view is shown.
		Time.timeScale = 1;
		view.EndRun();
	}

	protected override void OnUButtonClicked (uButton btn)
	{
		base.OnUButtonClicked (btn);

		switch (btn.name) {
		case "ButtonRestart":
			Debug.Log ("Restart");
			MonoSingleton<QuestManager>.Instance.StopCurrentQuest ();

			// Restart is not called directly. It is passed to the root's 0.5 s white fade, which
			// starts from the callback given to SkipAnimationOrExecute.
			view.SkipAnimationOrExecute (()=>
				{
					(StateMachineController.root as GameStateMachineController).Fade (1, Color.white, 0.5f, Restart);
				});

			break;		
		case "ButtonMain":
			Debug.Log ("Main: " + StateMachineController.root);


			MonoSingleton<QuestManager> .Instance.StopCurrentQuest ();

			view.SkipAnimationOrExecute (null);
			view.SetInteractable (false);

			Messenger.Send<GameEventTags> (GameEventTags.MAINMENU);

			// Invoke finds BackToMain by its name string, so renaming that method makes this call
			// stop working without a compile error.
			Invoke ("BackToMain", 0.5f);

		break;		
		case "ButtonEndRun":

			view.EndRun();
			// Each continue or end button disables itself, so a second click cannot repeat its
			// action.
			btn.interactable = false;
			break;

		case "ButtonFree":

			OnContinueGame ();
			btn.interactable = false;
			break;

		case "ButtonReplay":

			break;
		
		case "ButtonAds":

			view.StopContinueTimer ();
			// Pauses the game while the ad plays; OnShowAdComplete and OnShowAdFailed both set the
			// time scale back to 1.
			Time.timeScale = 0;
			AdsManager.ShowRewardedAd ();
			btn.interactable = false;
			break;
		
		case "ButtonOrbs":

			// With fewer than 500 orbs the click does nothing and the countdown goes on.
			if (MonoSingleton<DataController>.Instance.playerData.orbCollected < 500) {
				break;
			}
			// Example: 620 orbs drop to 120, then the countdown stops and the run continues.
			MonoSingleton<DataController>.Instance.playerData.orbCollected -= 500;
			view.StopContinueTimer ();
			OnContinueGame ();
			btn.interactable = false;
			break;
		}
	}

	void Restart()
	{
		// Runs only once the white fade has completed, so the state pop happens after the screen
		// has faded.
		StateMachineController.current.Pop ();

		view.ShowGameOverPanel (false);
	}

	void BackToMain()
	{

		(StateMachineController.root as GameStateMachineController).Fade (1, Color.black, 0.5f,()=>
			{
				(StateMachineController.root as GameStateMachineController).HideMovieLine (0.5f);

				StateMachineController.root.Pop ();
			});
	}
}
