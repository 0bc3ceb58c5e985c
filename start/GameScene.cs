using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's scene: managers, prefabs, the preload camera, and the root state machine with the
/// main menu and the (inactive) in-game root.
/// </summary>
static partial class Scene
{
    public static void BuildGame(string buddyUrl)
    {
        // The scene's lighting settings: a skybox whose tint the level changes per sector, and fog.
        Material skybox = BlankMaterial("Skybox");
        skybox.SetColor("_Tint", new Color(0.5f, 0.5f, 0.5f, 1f));
        RenderSettings.skybox = skybox;
        RenderSettings.fogColor = new Color(0.15f, 0.55f, 1f, 1f);

        BuildManagers(buddyUrl);
        BuildPrefabs();
        BuildPreloadCamera();

        // The root: its state machine's first state is the main menu.
        GameObject root = Child(null, "Game");
        root.AddComponent<Bingo.SonicSurge>();
        GameStateMachineController game = root.AddComponent<GameStateMachineController>();

        MainMenuUIView menu = BuildMainMenu(root.transform);
        InGameStateMachineController inGame = BuildInGame(root.transform);
        BuildOverlay(root.transform, game);
        BuildMenuCamera(root.transform);

        game.mainMenu = menu.gameObject;
        game.mainMenuController = menu.GetComponent<MainMenuUIController>();
        game.inGame = inGame;
        // Nothing under the in-game root wakes until a run pushes it.
        inGame.gameObject.SetActive(false);
    }

    /// <summary>The manager singletons (created first, so they wake before the menu reads them).</summary>
    static void BuildManagers(string buddyUrl)
    {
        Transform managers = Child(null, "Managers").transform;
        Add<DataController>(managers, "DataController");
        Add<SettingsController>(managers, "SettingsController");
        Add<QuestManager>(managers, "QuestManager");
        Add<MissionManager>(managers, "MissionManager");
        Add<DailyRewardManager>(managers, "DailyRewardManager");
        Add<ShipDataController>(managers, "ShipDataController");
        Add<LeaderBoardManager>(managers, "LeaderBoardManager");

        BuddyHelper buddy = Add<BuddyHelper>(managers, "BuddyHelper");
        // The leaderboard stand-in's address (no run calls the original fixed address).
        Set(buddy, "serverUrl", string.IsNullOrEmpty(buddyUrl) ? OfflineBuddyUrl : buddyUrl.TrimEnd('/'));
        Set(buddy, "appId", "SonicSurgeHost");
        Set(buddy, "appKey", "host-app-key");

        Add<ReplayRecorder>(managers, "ReplayRecorder");
        Add<PoolManager>(managers, "PoolManager");
    }

    /// <summary>
    /// Without --buddy the game runs offline: a closed local port, so every leaderboard request fails
    /// at once instead of reaching any outside address.
    /// </summary>
    const string OfflineBuddyUrl = "http://127.0.0.1:9";

    /// <summary>MaterialPreloader on its own camera with a render plane and a couple of materials.</summary>
    static void BuildPreloadCamera()
    {
        GameObject go = Child(null, "PreloadCamera", new Vector3(0f, -500f, 0f));
        go.AddComponent<Camera>();
        MaterialPreloader preloader = go.AddComponent<MaterialPreloader>();
        preloader.renderPlane = Add<Renderer>(go.transform, "RenderPlane");
        preloader.preloadedMaterials = new Material[] { BlankMaterial("Track"), BlankMaterial("Ship") };
        preloader.shaderCollection = new ShaderVariantCollection();
    }

    /// <summary>
    /// The menu's camera, tagged MainCamera. It is created after the in-game root, so during a run the
    /// ship's camera (also tagged, and earlier in the scene) is Camera.main.
    /// </summary>
    static void BuildMenuCamera(Transform root)
    {
        Camera cam = Add<Camera>(root, "Main Camera");
        cam.transform.localPosition = new Vector3(0f, 10f, -30f);
        cam.gameObject.tag = "MainCamera";
    }

    /// <summary>The full-screen fade and the movie-line bars the root machine animates (always active, under "Game").</summary>
    static void BuildOverlay(Transform root, GameStateMachineController game)
    {
        RectTransform canvas = Ui(root, "OverlayCanvas", new Vector2(1920, 1080));
        Image fade = Img(canvas, "Fade", new Vector2(1920, 1080));
        fade.color = new Color(0f, 0f, 0f, 0f);
        Image top = Img(canvas, "MovieLineTop", new Vector2(1920, 0));
        Image bottom = Img(canvas, "MovieLineBottom", new Vector2(1920, 0));
        game.fadeImage = fade;
        game.movieLineTop = top.rectTransform;
        game.movieLineBottom = bottom.rectTransform;
    }
}
