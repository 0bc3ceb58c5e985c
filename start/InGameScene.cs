using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The in-game root, kept inactive until a run: InGameStateMachineController with the ship, the level,
/// the orb/power-up/enemy/projectile controllers, two replay ghosts, the HUD and game-over canvases,
/// and the fixed track.
/// </summary>
static partial class Scene
{
    static InGameStateMachineController BuildInGame(Transform root)
    {
        GameObject inGame = Child(root, "InGame");
        InGameStateMachineController machine = inGame.AddComponent<InGameStateMachineController>();

        machine.shipController = BuildShip(inGame.transform);

        GameObject levelGo = Child(inGame.transform, "Level");
        // Child 0 carries the main light the level tints per sector.
        Add<Light>(levelGo.transform, "MainLight");
        // A sector is as long as the track up to the exit point.
        machine.levelController = Mvc<LevelModel, LevelView, LevelController>(levelGo, m => m.sectorLength = 3000f);
        // One row's worth: every row (and an enemy's scatter) reuses the same orbs, which keep
        // following a magnet that was picked up after they first woke.
        machine.orbController = Mvc<OrbModel, OrbView, OrbController>(Child(inGame.transform, "Orbs"), m => m.maxOrbCount = 10);
        machine.powerupController = Mvc<PowerupModel, PowerupView, PowerupController>(Child(inGame.transform, "Powerups"), m => m.maxPowerupCount = 5);
        machine.enemyController = Mvc<EnemyModel, EnemyView, EnemyController>(Child(inGame.transform, "Enemies"), m => m.maxEnemy = 6);
        // A pool entry is fired again 40 shots (2 s of fire) later: long enough to reach an enemy.
        machine.projectileController = Mvc<ProjectileModel, Bingo.View, ProjectileController>(Child(inGame.transform, "Projectiles"), m => m.maxProjectile = 40);

        // The last-run and best-run ghosts (parked behind the start until a run replays them).
        Ghost(inGame.transform, "GhostLastRun", new Color(0.3f, 0.8f, 1f, 1f));
        Ghost(inGame.transform, "GhostBestRun", new Color(1f, 0.8f, 0.2f, 1f));

        // The progress particles InGameStateView finds two levels above its canvas.
        GameObject progressCam = Child(inGame.transform, "ProgressCam");
        Particles(progressCam.transform, "ProgressLeft");
        Particles(progressCam.transform, "ProgressRight");

        RectTransform ui = Ui(inGame.transform, "UI", new Vector2(1920, 1080));
        machine.inGameStateController = BuildHud(ui);
        machine.gameOverStateController = BuildGameOver(ui);

        BuildTrack(inGame.transform);
        return machine;
    }

    /// <summary>Adds a model (set up by setup), its view and its controller to go, in that order; returns the controller.</summary>
    static C Mvc<M, V, C>(GameObject go, Action<M> setup = null) where M : Component where V : Component where C : Component
    {
        M model = go.AddComponent<M>();
        setup?.Invoke(model);
        go.AddComponent<V>();
        return go.AddComponent<C>();
    }

    /// <summary>
    /// The player ship (layer 12): ShipView/ShipController/ShipModel, Rigidbody, BoxCollider, the four
    /// ship models as children 0..3, and every effect child ShipView looks up.
    /// </summary>
    static ShipController BuildShip(Transform parent)
    {
        GameObject go = Child(parent, "Ship", new Vector3(0f, 8f, 0f), Player);
        Body(go, false);
        BoxCollider col = go.AddComponent<BoxCollider>();
        // Small enough that the projectiles fired from local (±1, 1.3, 2) start outside it.
        col.size = new Vector3(4f, 2f, 3f);

        for (int i = 0; i < 4; i++)
        {
            GameObject model = Child(go.transform, "ShipModel" + i, Player);
            model.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            GameObject glow = Child(model.transform, "Tail Glow", Player);
            Particles(glow.transform, "ShipGlow");
            GameObject wind = Child(model.transform, "WindTrailParticle", Player);
            Particles(wind.transform, "Trail Right");
            Particles(model.transform, "MuzzleFlash1");
            Particles(model.transform, "MuzzleFlash2");
            Pivots(model.transform);
        }

        GameObject handle = Child(go.transform, "CameraHandle", new Vector3(0f, 6f, -25f), Player);
        Camera cam = Add<Camera>(handle.transform, "Camera", Player);
        cam.gameObject.tag = "MainCamera";
        cam.fieldOfView = 70f;
        cam.gameObject.AddComponent<RadialBlur>();
        cam.gameObject.AddComponent<ScreenOverlay>();
        cam.gameObject.AddComponent<BlurCustom>();
        cam.gameObject.AddComponent<CameraBobber>().scale = 0.5f;
        // The camera's children are the on-screen effects ShipView hides on a crash.
        Add<SpeedlineEffect>(cam.transform, "Speedlines", Player).gameObject.AddComponent<ParticleSystem>();
        Particles(handle.transform, "Warp Boost");

        Add<Light>(go.transform, "Spotlight", Player);
        Particles(go.transform, "Explosion");
        Particles(go.transform, "InvincibleFX");
        Particles(go.transform, "MagnetFX");
        ParticleSystem orbFx = Particles(go.transform, "OrbExplosion");
        Particles(orbFx.transform, "OrbExplosionBurst");
        Particles(go.transform, "Fire");
        Add<AudioSource>(go.transform, "WarpSound", Player);
        Particles(go.transform, "BoostShockwave");
        Pivots(go.transform);

        ShipModel shipModel = go.AddComponent<ShipModel>();
        // 300 a second: slower than most gun shots (250..500 a second, Projectile), faster than the
        // enemies (250), so shots reach an enemy ahead and the ship overtakes it.
        shipModel.shipSpeed = 300f;
        shipModel.shipTurnSpeed = 450f;
        shipModel.shipHoverFroce = 60f;
        shipModel.shipHoverHeight = 10f;
        shipModel.shipRotateSpeed = 1f;
        shipModel.shipJumpForce = 60f;
        shipModel.shipJumpHeight = 30f;
        shipModel.boostShipDuration = 3f;
        shipModel.invincibleDuration = 5f;
        shipModel.magnetDuration = 5f;
        shipModel.shipBoostSpeed = 900f;
        shipModel.slowDownSpeed = 300f;
        shipModel.additionalSpeed = 0f;

        go.AddComponent<ShipView>();
        return go.AddComponent<ShipController>();
    }

    /// <summary>LeftPivot, RightPivot and default/FrontPivot, the HUD's anchors on a ship.</summary>
    static void Pivots(Transform ship)
    {
        Child(ship, "LeftPivot", new Vector3(-4f, 0f, 0f), ship.gameObject.layer);
        Child(ship, "RightPivot", new Vector3(4f, 0f, 0f), ship.gameObject.layer);
        GameObject def = Child(ship, "default", ship.gameObject.layer);
        Child(def.transform, "FrontPivot", new Vector3(0f, 0f, 6f), ship.gameObject.layer);
    }

    /// <summary>
    /// A replay ghost: child 0 body with Tail Glow/Flare and Shine, an Explosion and a Trail; its trigger
    /// box (kinematic body) notices the warp gate.
    /// </summary>
    static ReplayShipController Ghost(Transform parent, string name, Color color)
    {
        GameObject go = Box(parent, name, Default, new Vector3(0f, 0f, -2000f), new Vector3(4f, 2f, 3f), true);
        Body(go, true);
        GameObject model = Child(go.transform, "GhostBody");
        GameObject glow = Child(model.transform, "Tail Glow");
        Add<ParticleSystemRenderer>(glow.transform, "Flare");
        Add<ParticleSystemRenderer>(glow.transform, "Shine");
        Particles(go.transform, "Explosion");
        TrailRenderer trail = Add<TrailRenderer>(go.transform, "Trail");
        trail.material = BlankMaterial("GhostTrail");
        ReplayShipController ghost = go.AddComponent<ReplayShipController>();
        ghost.shipColor = color;
        ghost.hiddenColor = new Color(color.r, color.g, color.b, 0.3f);
        return ghost;
    }

    /// <summary>
    /// The HUD: InGameStateView + InGameStateController + InGameStateModel on "InGameState", under the
    /// canvas "InGameCanvas", with every text, image, rect, canvas group and slider the view reads.
    /// </summary>
    static InGameStateController BuildHud(RectTransform ui)
    {
        RectTransform canvas = Ui(ui, "InGameCanvas", new Vector2(1920, 1080));
        RectTransform state = Ui(canvas, "InGameState", new Vector2(1920, 1080));
        Group(state);

        RectTransform panel = Ui(state, "InGamePanel", new Vector2(1920, 1080));
        Group(panel);

        RectTransform target = Ui(panel, "TargetHUD", new Vector2(200, 200));
        Img(target, "TargetLeft", new Vector2(20, 60));
        Img(target, "TargetRight", new Vector2(20, 60));
        Img(target, "TargetUp", new Vector2(60, 20));
        Img(target, "TargetDown", new Vector2(60, 20));

        // The multiplier and distance texts sit in their own rects (the view moves the parents).
        RectTransform multiplierGroup = Ui(panel, "MultiplierGroup", new Vector2(200, 100));
        Label(multiplierGroup, "TextMultiplier", "1x ");
        Img(multiplierGroup, "FX", new Vector2(100, 100));
        RectTransform distanceGroup = Ui(panel, "DistanceGroup", new Vector2(200, 100));
        Label(distanceGroup, "TextDistance", "0");

        Label(panel, "TextScore", "0 ");
        Label(panel, "TextSector", "SECTOR 1");
        Img(panel, "MultiplierFX", new Vector2(100, 100));
        Image bar = Img(panel, "Multiplier", new Vector2(200, 10));
        bar.fillAmount = 0f;

        EndLine(panel, "ImageSectorEnd", null);
        EndLine(panel, "ImageLastRun", "TextLastRun");
        EndLine(panel, "ImageHighScore", "TextHighScore");

        RectTransform orbLine = Img(panel, "OrbLine", new Vector2(300, 8)).rectTransform;
        Group(orbLine);
        Label(panel, "TextOrbCount", "0");
        Label(panel, "TextAddedOrb", "+1");
        Label(panel, "TextStatusInfo");
        Label(panel, "TextStatus");

        // The magnet icon's position is where the row of active power-up icons starts.
        PowerupIcon(panel, "Magnet", new Vector2(-700f, 400f));
        PowerupIcon(panel, "Boost", new Vector2(-570f, 400f));
        PowerupIcon(panel, "Invinsible", new Vector2(-440f, 400f));
        Image jump = Img(panel, "ButtonJump", new Vector2(120, 120));
        Label(jump.rectTransform, "TextJumpCount", "x0");
        Button jumpButton = jump.gameObject.AddComponent<Button>();

        Notifier(panel, "ImageQuestNotifier", "TextQuestCompleted", "QUEST COMPLETED!");
        Notifier(panel, "ImageCheckpointNotifier", "TextCheckpoint", "CHECKPOINT");
        Notifier(panel, "ImageMissionNotifier", "TextMissionCompleted", "");

        Group(Ui(panel, "ShipLastRun", new Vector2(120, 40)));
        Group(Ui(panel, "ShipBestRun", new Vector2(120, 40)));

        OrbTracker(panel, "LeftOrbTracker");
        OrbTracker(panel, "RightOrbTracker");

        RectTransform enemyScores = Ui(panel, "EnemyScores", new Vector2(1920, 1080));
        // The kill score pop-up fades in from clear.
        Label(enemyScores, "enemyScoreText", "500").color = new Color(1f, 1f, 1f, 0f);

        InGameStateController controller = Mvc<InGameStateModel, InGameStateView, InGameStateController>(state.gameObject);
        // The inspector's persistent listener: the jump button spends a jump charge.
        jumpButton.onClick.AddListener(controller.UseJumpCharge);
        return controller;
    }

    /// <summary>An end-line marker image with its end cap as child 0 (and its label, if any).</summary>
    static void EndLine(Transform parent, string name, string textName)
    {
        Image line = Img(parent, name, new Vector2(8, 30));
        Img(line.rectTransform, "EndCap", new Vector2(40, 8));
        if (textName != null)
        {
            Label(line.rectTransform, textName, "0m");
        }
    }

    /// <summary>A power-up icon: child 0 the icon, child 1 the timer line with a SoftMaskScript, and a timer text.</summary>
    static void PowerupIcon(Transform parent, string name, Vector2 position)
    {
        Image icon = Img(parent, name, new Vector2(120, 120));
        RectTransform rect = icon.rectTransform;
        rect.anchoredPosition = position;
        Img(rect, name + "Icon", new Vector2(96, 96));
        Image line = Img(rect, name + "Line", new Vector2(96, 96));
        line.gameObject.AddComponent<SoftMaskScript>();
        Label(rect, name + "Timer", "0.00 ");
    }

    static void Notifier(Transform parent, string name, string textName, string text)
    {
        Image notifier = Img(parent, name, new Vector2(1920, 100));
        Label(notifier.rectTransform, textName, text);
    }

    /// <summary>A progress slider whose handle rect carries a CanvasGroup.</summary>
    static void OrbTracker(Transform parent, string name)
    {
        Slider slider = Ui<Slider>(parent, name, new Vector2(20, 600));
        RectTransform handle = Img(slider.transform, "Handle", new Vector2(30, 30)).rectTransform;
        Group(handle);
        slider.handleRect = handle;
    }

    /// <summary>
    /// The game-over canvas: GameOverStateView + GameOverStateController + GameOverStateModel, with the
    /// continue panel (free, ad and orb continues, end run) and the game-over panel (restart, main, replay).
    /// </summary>
    static GameOverStateController BuildGameOver(RectTransform ui)
    {
        RectTransform canvas = Ui(ui, "GameOverCanvas", new Vector2(1920, 1080));
        RectTransform state = Ui(canvas, "GameOverState", new Vector2(1920, 1080));
        Group(state);

        RectTransform cont = Ui(state, "ContinuePanel", new Vector2(1920, 1080));
        Group(cont);
        Label(cont, "TextContinue", "CONTINUE?");
        Label(cont, "TextContinueTimer", "");
        Img(cont, "ImageContinueTimer", new Vector2(200, 200));
        Btn<Bingo.Talrorex.uButton>(cont, "ButtonFree", "FREE");
        Btn<Bingo.Talrorex.uButton>(cont, "ButtonAds", "WATCH AD");
        Btn<Bingo.Talrorex.uButton>(cont, "ButtonOrbs", "500 ORBS");
        Btn<Bingo.Talrorex.uButton>(cont, "ButtonEndRun", "END RUN");

        RectTransform over = Ui(state, "GameOverPanel", new Vector2(1920, 1080));
        Group(over);
        Label(over, "TextGameOver", "GAME OVER");
        Label(over, "TextSectorTravelled", "");
        Btn<Bingo.Talrorex.uButton>(over, "ButtonRestart", "RESTART");
        Btn<Bingo.Talrorex.uButton>(over, "ButtonMain", "MAIN MENU");
        Btn<Bingo.Talrorex.uButton>(over, "ButtonReplay", "REPLAY");

        return Mvc<GameOverStateModel, GameOverStateView, GameOverStateController>(state.gameObject);
    }
}
