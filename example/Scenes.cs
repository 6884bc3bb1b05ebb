// The scenes, built in code: each builder makes the objects that the scene would hold, with their
// fields set. Scene loading (SceneManager and Addressables) calls the builder of the scene it loads.
using System.Collections.Generic;
using Cinemachine;
using FMODUnity;
using ObjectPooling;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.TextMeshProSupport;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Scenes
{
    public const string Boot = "Boot";
    public const string MainMenu = "MainMenu";
    public const string WorldMain = "WorldMain";

    public static void Register()
    {
        Engine.BuildScenes.Clear();
        Engine.BuildScenes.AddRange(new[] { Boot, MainMenu, WorldMain });
        Engine.SceneBuilders[Boot] = BuildBoot;
        Engine.SceneBuilders[MainMenu] = BuildMainMenu;
        Engine.SceneBuilders[WorldMain] = BuildWorldMain;
        foreach (string scene in AdditiveScenes)
            if (!Engine.SceneBuilders.ContainsKey(scene))
                Engine.SceneBuilders[scene] = () => { };
        RegisterAssets();
    }

    private static T Add<T>(string name, Transform parent = null) where T : Component
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            gameObject.transform.SetParent(parent, false);
        return gameObject.AddComponent<T>();
    }

    private static void BuildBoot()
    {
        Add<PlatformHandler>("PlatformHandler");

        Add<AddressablePreloader>("AddressablePreloader").assetsToPreload = new List<AssetReference>();

        Canvas canvas = Add<Canvas>("StartupCanvas");
        StartupScreen startup = canvas.gameObject.AddComponent<StartupScreen>();
        startup.MainMenuScene = new AssetReference(MainMenu);
        startup.lanmeviaLogo = Add<Image>("Logo", canvas.transform);
        startup.lanmeviaDot = Add<Image>("Dot", canvas.transform);
        startup.splashScreens = new[]
        {
            Splash("Splash FMOD", canvas.transform),
            Splash("Splash Publisher", canvas.transform)
        };
    }

    private static StartupScreen.CustomSplashScreen Splash(string name, Transform parent)
    {
        Image image = Add<Image>(name, parent);
        image.gameObject.SetActive(false);
        return new StartupScreen.CustomSplashScreen
        {
            image = image,
            durationIn = 0.5f,
            durationVisible = 1f,
            durationOut = 0.5f,
            targetColor = Color.white
        };
    }

    private static void BuildMainMenu()
    {
        // The menu holds the persistent loading manager: it outlives the world load, and quitting
        // to the menu hands it back to the world scene (OnQuitToMenu), so each menu visit has one.
        PersistentLoadingManager loading = Add<PersistentLoadingManager>("PersistentLoadingManager");
        loading.MainMenuScene = new AssetReference(MainMenu);
        loading.LoadingWorldMainScene = new AssetReference(WorldMain);

        // The bank loader sits on the persistent object, so the banks stay loaded in the menu
        // (its VCA volumes wait for the master bank).
        FMODAddressableBankLoader banks = loading.gameObject.AddComponent<FMODAddressableBankLoader>();
        banks.MasterBank = new AssetReference("Master");
        banks.MasterStringBank = new AssetReference("Master.strings");
        banks.Banks = new List<AssetReference> { new AssetReference("Music"), new AssetReference("SFX") };
        banks.BanksClassic = new List<AssetReference> { new AssetReference("Classic") };
        banks.BanksSegr = new List<AssetReference> { new AssetReference("Segr") };
        banks.LoadEvent = LoaderGameEvent.ObjectStart;
        banks.UnloadEvent = LoaderGameEvent.ObjectDestroy;

        Add<InputTypeBroadcaster>("InputTypeBroadcaster");

        Canvas canvas = Add<Canvas>("MenuCanvas");
        MainMenuController menu = canvas.gameObject.AddComponent<MainMenuController>();
        menu.Menu = Add<RectTransform>("Menu", canvas.transform).gameObject;
        Transform buttons = menu.Menu.transform;
        menu.NewGameButton = Add<Button>("NewGameButton", buttons);
        menu.ContinueGameButton = Add<Button>("ContinueGameButton", buttons);
        menu.LoadGameButton = Add<Button>("LoadGameButton", buttons);
        menu.CampaignButton = Add<Button>("CampaignButton", buttons);
        menu.CampaignButtonText = Add<TextMeshProUGUI>("CampaignButtonText", menu.CampaignButton.transform);
        menu.CampaignButtonClassicIcon = Add<Image>("ClassicIcon", menu.CampaignButton.transform).gameObject;
        menu.CampaignButtonSegrIcon = Add<Image>("SegrIcon", menu.CampaignButton.transform).gameObject;
        menu.SegrPostcardAd = Add<Image>("SegrPostcardAd", canvas.transform).gameObject;
        menu.SegrAdPopup = Hidden("SegrAdPopup", canvas.transform);
        menu.SegrWelcomePopup = Hidden("SegrWelcomePopup", canvas.transform);
        SetField(menu, "classicLogo", Add<Image>("ClassicLogo", canvas.transform).gameObject);
        SetField(menu, "segrLogo", Add<Image>("SegrLogo", canvas.transform).gameObject);
        SetField(menu, "slidersToReset", new OptionSlider[0]);
        menu.CampaignButtonTextLocalizer = menu.CampaignButtonText.gameObject.AddComponent<LocalizeTextMeshPro>();
        menu.FakeLoadingScreen = Hidden("FakeLoadingScreen", canvas.transform);
        GameObject menuMusic = Add<StudioEventEmitter>("MainMenuMusic").gameObject;
        menu.CreditsClassic = Credits("CreditsClassic", canvas.transform, menu, menuMusic);
        menu.CreditsSegr = Credits("CreditsSegr", canvas.transform, menu, menuMusic);

        menu.SaveslotPopup = Hidden("SaveslotPopup", canvas.transform);
        menu.SaveslotRaycastBlocker = Hidden("SaveslotRaycastBlocker", canvas.transform);
        menu.ButtonConfirm = Add<Button>("ButtonConfirm", menu.SaveslotPopup.transform).gameObject;
        menu.ButtonSelect = Add<Button>("ButtonSelect", menu.SaveslotPopup.transform).gameObject;
        menu.PopupEndlessMode = Hidden("PopupEndlessMode", canvas.transform);
        menu.PopupTitleTextEndlessMode = Add<TextMeshProUGUI>("PopupTitleTextEndlessMode", menu.PopupEndlessMode.transform);
        menu.ButtonEndlessContinue = Add<Button>("ButtonEndlessContinue", menu.PopupEndlessMode.transform).gameObject;
        menu.ButtonEndlessNewGame = Add<Button>("ButtonEndlessNewGame", menu.PopupEndlessMode.transform).gameObject;
        menu.PopupConfirmLoad = Hidden("PopupConfirmLoad", canvas.transform);
        menu.PopupConfirmLoadConfirm = Add<Button>("PopupConfirmLoadConfirm", menu.PopupConfirmLoad.transform);
        menu.PopupConfirmLoadConfirm.onClick.AddListener(menu.ConfirmLoadGame);
        menu.ButtonEndlessContinue.GetComponent<Button>().onClick.AddListener(menu.StartEndlessLoadGame);
        menu.ButtonEndlessNewGame.GetComponent<Button>().onClick.AddListener(menu.StartEndlessNewGame);
        Add<Button>("EndlessModeButton", buttons).onClick.AddListener(menu.InitEndlessMode);
        Add<Button>("CreditsButton", buttons).onClick.AddListener(menu.OpenCredits);
        Add<Button>("QuitButton", buttons).onClick.AddListener(menu.Quit);
        Button store = Add<Button>("StorePageButton", menu.SegrPostcardAd.transform);
        store.onClick.AddListener(store.gameObject.AddComponent<StorePageLink>().OpenStorePage);
        menu.LoadGameButtonsButtom = Add<RectTransform>("LoadGameButtonsButtom", canvas.transform).gameObject;

        Add<ObjectPoolManager>("ObjectPoolManager");
        menu.LoadingManager = LoadingManager(menu, canvas.transform);
    }

    /// <summary>
    /// The menu's credits, hidden until opened: the panel scrolls up along its curve over the
    /// credits music (265 s) in place of the menu music, and Back returns to the menu.
    /// </summary>
    private static CreditsManager Credits(string name, Transform parent, MainMenuController menu, GameObject menuMusic)
    {
        GameObject credits = Hidden(name, parent);
        CreditsManager manager = credits.AddComponent<CreditsManager>();
        manager.CreditsMusicEmitter = credits.AddComponent<StudioEventEmitter>();
        manager.CreditsEventReference = new CampaignDependentReference<EventReference>();
        manager.EndGameEventReference = new CampaignDependentReference<EventReference>();
        foreach (Campaign campaign in new[] { Campaign.Classic, Campaign.SeasonsGreetings })
        {
            manager.CreditsEventReference.SetValue(RuntimeManager.PathToEventReference("event:/Music/Credits"), campaign);
            manager.EndGameEventReference.SetValue(RuntimeManager.PathToEventReference("event:/Music/Credits End Game"), campaign);
        }
        manager.LakeLogo = Add<Image>("LakeLogo", credits.transform);
        manager.LakeLogoFadeCurve = AnimationCurve.Linear(0f, 0f, 3f, 1f);
        manager.BackgroundImage = Add<Image>("Background", credits.transform);
        manager.BackgroundImageFadeCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        manager.CreditsPanel = Add<RectTransform>("CreditsPanel", credits.transform);
        manager.CreditsPanel.sizeDelta = new Vector2(800f, 5100f);
        manager.CreditsYPosition = AnimationCurve.Linear(5f, 0f, 260f, 1f);
        manager.BackButton = Add<Button>("CreditsBackButton", credits.transform);
        manager.BackButton.onClick.AddListener(menu.CloseCredits);
        manager.MenuController = menu;
        manager.MainMenuMusicEventEmitter = menuMusic;
        return manager;
    }

    /// <summary>The save-slot browser of the menu (and of the pause menu), hidden until opened.</summary>
    private static UILoadingManager LoadingManager(MainMenuController menu, Transform parent)
    {
        GameObject root = Hidden("LoadGameMenu", parent);
        UILoadingManager loading = root.AddComponent<UILoadingManager>();
        loading.MainMenuController = menu;
        loading.Parent = Add<RectTransform>("Saves", root.transform);
        loading.SavePreviewImage = Add<Image>("SavePreviewImage", root.transform);
        loading.LastSaveIndicator = Add<RectTransform>("LastSaveIndicator", root.transform);
        loading.SlotIndicatorText = Add<TextMeshProUGUI>("SlotIndicatorText", root.transform);
        loading.SlotIndicatorTextLocalizer = loading.SlotIndicatorText.gameObject.AddComponent<LocalizeUI>();
        loading.PolaroidText = Add<TextMeshProUGUI>("PolaroidText", root.transform);
        loading.ConfirmButton = Add<Button>("ConfirmButton", root.transform);
        loading.ConfirmButtonText = Add<TextMeshProUGUI>("ConfirmButtonText", loading.ConfirmButton.transform);
        loading.ShowAllSlotsButton = Add<Button>("ShowAllSlotsButton", root.transform);
        loading.polaroidMain = Add<Image>("PolaroidMain", root.transform).gameObject;
        loading.stackEffectImages = new[] { Add<Image>("Stack1", root.transform), Add<Image>("Stack2", root.transform) };
        loading.polaroidFilterImage = Add<Image>("PolaroidFilter", root.transform);
        loading.polaroidBackgroundColors = new Gradient();
        loading.polaroidFilterSprites = new List<Sprite> { Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero) };
        loading.PopupConfirmLoad = menu.PopupConfirmLoad;
        loading.LoadGameButtonsButtom = menu.LoadGameButtonsButtom;
        loading.lastPlayedSlotIndicators = new GameObject[3];
        loading.lastPlayedSlotIndicatorsNewGame = new GameObject[3];
        loading.slotHoursPlayedTextElements = new TextMeshProUGUI[3];
        loading.slotTimeIndicationTextElements = new TextMeshProUGUI[3];
        loading.slotTimeIndicationTextLocalizers = new LocalizeUI[3];
        loading.slotHoursPlayedTextElementsNewGame = new TextMeshProUGUI[3];
        loading.slotTimeIndicationTextElementsNewGame = new TextMeshProUGUI[3];
        Transform slots = Add<RectTransform>("Slots", menu.SaveslotPopup.transform);
        GameObject overwrite = Hidden("PopupConfirmOverwrite", parent);
        Add<Button>("ConfirmOverwrite", overwrite.transform).onClick.AddListener(menu.OverwriteSlot);
        for (int i = 0; i < 3; i++)
        {
            loading.lastPlayedSlotIndicators[i] = Add<Image>("LastPlayed" + (i + 1), root.transform).gameObject;
            loading.slotHoursPlayedTextElements[i] = Add<TextMeshProUGUI>("Hours" + (i + 1), root.transform);
            loading.slotTimeIndicationTextElements[i] = Add<TextMeshProUGUI>("HoursLabel" + (i + 1), root.transform);
            loading.slotTimeIndicationTextLocalizers[i] = loading.slotTimeIndicationTextElements[i].gameObject.AddComponent<LocalizeUI>();
            Button slotButton = Add<Button>("SaveSlot" + (i + 1), slots);
            SaveSlotButton button = slotButton.gameObject.AddComponent<SaveSlotButton>();
            button.slot = i + 1;
            button.outline = Add<Image>("Outline", button.transform).gameObject;
            button.SlotText = Add<TextMeshProUGUI>("SlotText", button.transform);
            button.TimeText = Add<TextMeshProUGUI>("TimeText", button.transform);
            button.ButtonConfirm = menu.ButtonConfirm;
            button.ButtonSelect = menu.ButtonSelect;
            button.MenuController = menu;
            button.PopupConfirm = overwrite;
            int slotNumber = i + 1;
            slotButton.onClick.AddListener(() => button.SetSaveslot(slotNumber));
            slotButton.onClick.AddListener(button.OnClick);
            loading.lastPlayedSlotIndicatorsNewGame[i] = Add<Image>("LastPlayed", button.transform).gameObject;
            loading.slotHoursPlayedTextElementsNewGame[i] = Add<TextMeshProUGUI>("Hours", button.transform);
            loading.slotTimeIndicationTextElementsNewGame[i] = Add<TextMeshProUGUI>("HoursLabel", button.transform);
        }
        loading.UISaveGameEntryPrefab = SaveGameEntryPrefab();
        return loading;
    }

    private static GameObject SaveGameEntryPrefab()
    {
        GameObject prefab = Engine.NewPrefab("UISaveGameEntry");
        prefab.AddComponent<RectTransform>();
        UISaveGameEntry entry = prefab.AddComponent<UISaveGameEntry>();
        entry.LabelTitle = Add<TextMeshProUGUI>("LabelTitle", prefab.transform);
        entry.LabelTitleLocalizer = entry.LabelTitle.gameObject.AddComponent<LocalizeUI>();
        entry.AutosaveText = Add<TextMeshProUGUI>("AutosaveText", prefab.transform);
        entry.AutosaveTextLocalizer = entry.AutosaveText.gameObject.AddComponent<LocalizeUI>();
        entry.AutosaveImage = Add<Image>("AutosaveImage", prefab.transform);
        entry.LabelTime = Add<TextMeshProUGUI>("LabelTime", prefab.transform);
        entry.LabelLocation = Add<TextMeshProUGUI>("LabelLocation", prefab.transform);
        entry.LabelLocationLocalizer = entry.LabelLocation.gameObject.AddComponent<LocalizeUI>();
        entry.LabelRealtime = Add<TextMeshProUGUI>("LabelRealtime", prefab.transform);
        entry.Image = Add<Image>("Image", prefab.transform);
        entry.Outline = Add<Image>("Outline", prefab.transform);
        return prefab;
    }

    // ---------------------------------------------------------------- the world

    /// <summary>The campaign's additive scenes (AddressableSceneList), loaded by UILoadingStreamer.</summary>
    public static readonly string[] AdditiveScenes =
    {
        "Audio", "MainStreet", "PostOffice", "VideoRentalStore", "GeneralStore", "Residentials", "WalnutDrive",
        "GasStation", "BearCreek", "LakeviewBlvd", "Motel", "Diner", "Farm", "Campground", "Forest", "Road",
        "Terrain", "Cabins", "Lighting", "GhostBlasterGame", "AI", "CityApartment"
    };

    public const string ClassicPlayerKey = "Player Classic";
    public const string SegrPlayerKey = "Player Segr";
    public const string ClassicDialogueKey = "Dialogue Database Classic";
    public const string SegrDialogueKey = "Dialogue Database Segr";

    /// <summary>
    /// The Addressables catalogue: the player prefabs of both campaigns and the dialogue
    /// databases (empty, so the dialogue system reads the data file shipped with the game).
    /// </summary>
    private static void RegisterAssets()
    {
        foreach (string scene in AdditiveScenes)
            Addressables.Register(scene, scene);
        Addressables.Register(ClassicPlayerKey, PlayerPrefab("Meredith Weiss"));
        Addressables.Register(SegrPlayerKey, PlayerPrefab("Thomas Weiss"));
        Addressables.Register(ClassicDialogueKey, ScriptableObject.CreateInstance<DialogueDatabase>());
        Addressables.Register(SegrDialogueKey, ScriptableObject.CreateInstance<DialogueDatabase>());
    }

    /// <summary>
    /// Boots the start program, waits for the main menu, clicks New Game (or runs the menu call
    /// that <paramref name="start"/> names) and runs frames until the session has started: the
    /// loading screen has hidden and the player's day is set up. Returns false if the frame
    /// budget ran out first.
    /// </summary>
    public static bool LoadWorld(System.Action<MainMenuController> start = null, int maxFrames = 3000)
    {
        if (!ReachMainMenu(maxFrames))
            return false;
        MainMenuController menu = Object.FindObjectOfType<MainMenuController>();
        if (start != null)
            start(menu);
        else
            menu.NewGameButton.onClick.Invoke();
        return RunUntil(() => GameManager.IsGameStarted && PlayerManager.HasInstance && PlayerManager.Instance.mailGenerated
            && UILoadingStreamer.Instance != null && !UILoadingStreamer.Instance.IsShowing, maxFrames);
    }

    /// <summary>Loads the boot scene and runs frames until the main menu's buttons are wired.</summary>
    public static bool ReachMainMenu(int maxFrames = 3000)
    {
        ResetSession();
        SceneManager.LoadScene(Boot);
        if (!RunUntil(() => SceneManager.GetActiveScene().name == MainMenu && DataManager.savesReady, maxFrames))
            return false;
        Engine.Run(3);
        return true;
    }

    /// <summary>
    /// Puts the game's static session state back to what a freshly started program has, so a
    /// host that starts the game again in the same process (a test) starts from a clean session.
    /// </summary>
    public static void ResetSession()
    {
        GameManager.CurrentCampaign = Campaign.Classic;
        GameManager.IsGameLoading = false;
        GameManager.IsGameStarted = false;
        GameManager.EndlessMode = false;
        GameManager.IsGameLoadingEndlessMode = false;
        GameManager.IsIntroActive = true;
        GameManager.IsQuittingToMenu = false;
        GameManager.DayLoadedSave = 0;
        MainMenuController.SkipIntro = false;
        PlayerManager.TrackIntroPlayer = true;
        UILoadingStreamer.LoadedInitialScenes = false;
        DataManager.CurrentSave = new SaveFile();
        DataManager.CurrentLoad = new SaveFile();
        DataManager.SaveToLoad = string.Empty;
        DataManager.SaveSlot = new int[2];
        DataManager.saveIsAutosave = false;
        DataManager.Dirty = false;
        DataManager.cachedSaves.Clear();
        var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
        typeof(DataManager).GetField("AmountSaveSlots", flags).SetValue(null, new int[2]);
        ((List<string>)typeof(DataManager).GetField("cachedFilenames", flags).GetValue(null)).Clear();
        UILoadingManager.CurrentSlot = new int[2];
    }

    public static bool RunUntil(System.Func<bool> done, int maxFrames)
    {
        for (int i = 0; i < maxFrames; i++)
        {
            if (done())
                return true;
            Engine.Step();
        }
        return done();
    }

    private static GameObject PlayerPrefab(string name)
    {
        GameObject player = Engine.NewPrefab(name);
        player.AddComponent<CapsuleCollider>();
        player.AddComponent<NavMeshObstacle>();
        GameObject model = Child(player.transform, "Model");
        Animator animator = model.AddComponent<Animator>();
        PlayerMovementController movement = player.AddComponent<PlayerMovementController>();
        movement.PlayerModel = model.transform;
        movement.PlayerAnimator = animator;
        movement.ConversationCameras = new CinemachineVirtualCamera[0];
        PlayerAnimationController animation = model.AddComponent<PlayerAnimationController>();
        animation.CameraLookTarget = Child(model.transform, "CameraLookTarget");
        animation.MailBag = Child(model.transform, "MailBag");
        animation.LetterParent = Child(model.transform, "LetterParent");
        animation.PackageParent = Child(model.transform, "PackageParent");
        animation.MovieboxParent = Child(model.transform, "MovieboxParent");
        player.AddComponent<Character>();
        return player;
    }

    private static GameObject Child(Transform parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent, false);
        return child;
    }

    private static GameObject Object3D(string name, Transform parent = null)
    {
        GameObject gameObject = new GameObject(name);
        if (parent != null)
            gameObject.transform.SetParent(parent, false);
        return gameObject;
    }

    private static void BuildWorldMain()
    {
        // The dialogue system first: CustomDialogueManager (order -11) assigns its database.
        GameObject dialogue = Object3D("Dialogue Manager");
        DialogueSystemController dialogueController = dialogue.AddComponent<DialogueSystemController>();
        CustomDialogueManager customDialogue = dialogue.AddComponent<CustomDialogueManager>();
        customDialogue.classicDialogueDatabase = new AssetReference(ClassicDialogueKey);
        customDialogue.dlcDialogueDatabase = new AssetReference(SegrDialogueKey);
        Canvas dialogueCanvas = Add<Canvas>("Dialogue Canvas");
        customDialogue.DialogueWindowParent = Add<RectTransform>("Dialogue Window", dialogueCanvas.transform).gameObject;
        customDialogue.PCSubtitleLineParent = Add<RectTransform>("PC Subtitle Line", dialogueCanvas.transform);
        customDialogue.DialogueText = Add<TextMeshProUGUI>("Dialogue Text", dialogueCanvas.transform);
        customDialogue.Portrait = Add<Image>("Portrait", dialogueCanvas.transform);
        customDialogue.PlayerPortraitName = Add<TextMeshProUGUI>("Player Portrait Name", dialogueCanvas.transform);
        customDialogue.PlayerSubtitleLine = Add<TextMeshProUGUI>("Player Subtitle Line", dialogueCanvas.transform);
        customDialogue.NPCPortraitName = Add<TextMeshProUGUI>("NPC Portrait Name", dialogueCanvas.transform);

        Transform world = Object3D("World Main").transform;

        // Cameras: the main camera with the Cinemachine brain, the player and vehicle cameras.
        GameObject cameraObject = Object3D("Main Camera");
        cameraObject.tag = "MainCamera";
        Camera mainCamera = cameraObject.AddComponent<Camera>();
        CinemachineBrain brain = cameraObject.AddComponent<CinemachineBrain>();

        GameObject fmodListener = Object3D("FMOD Listener", cameraObject.transform);
        fmodListener.SetActive(false);

        // The truck: the driven vehicle and the static one parked while on foot.
        GameObject truck = Object3D("MailTruck", world);
        truck.AddComponent<BoxCollider>();
        truck.AddComponent<Rigidbody>();
        EVP.VehicleController vehicle = truck.AddComponent<EVP.VehicleController>();
        GameObject truckStatic = Object3D("MailTruck - Static", world);
        truckStatic.AddComponent<BoxCollider>();
        truckStatic.AddComponent<Rigidbody>().isKinematic = true;

        // The game's managers.
        GameObject managers = Object3D("Managers");
        GameManager game = managers.AddComponent<GameManager>();
        TimeManager time = managers.AddComponent<TimeManager>();
        time.Timer = new GameTimer();
        time.ShouldSaveStartOfDay = true;
        time.ShouldSaveEndOfDialogue = true;
        time.ShouldSaveQuitGame = true;
        PlayerManager player = Object3D("PlayerManager").AddComponent<PlayerManager>();
        CameraManager cameras = cameraObject.AddComponent<CameraManager>();
        CharacterManager characters = Object3D("CharacterManager").AddComponent<CharacterManager>();
        characters.ObjectManager = characters.gameObject.AddComponent<Lake.CharacterObjectManager>();
        FlowHandler flow = Object3D("FlowHandler").AddComponent<FlowHandler>();
        Object3D("ObjectPoolManager").AddComponent<ObjectPoolManager>();

        GameObject inputPrefab = Engine.NewPrefab("InputManager");
        inputPrefab.AddComponent<InputManager>();
        game.InputManagerPrefab = inputPrefab;
        game.classicPlayer = new AssetReference(ClassicPlayerKey);
        game.segrPlayer = new AssetReference(SegrPlayerKey);
        game.worldMainParent = world;
        game.PrologueSceneAsset = new AssetReference("CityApartment");
        game.PrologueDirector = Object3D("Prologue Director", world).AddComponent<PlayableDirector>();
        game.FMODListenerObject = fmodListener;
        game.VehicleController = vehicle;
        game.cinemachineBrain = brain;
        game.ReusableTeleport = Object3D("Reusable Teleport", world).AddComponent<PlayerTeleport>();

        // Canvas: loading screen, fades, pause menu, notifications.
        Canvas hud = Add<Canvas>("HUD Canvas");
        game.pauseMenuCanvas = hud;
        game.dialogueCanvas = dialogueCanvas;
        game.FadeImage = Add<Image>("Fade Image", hud.transform);
        GameObject fadeAnimator = Add<RectTransform>("Fade Animator", Add<RectTransform>("Intro Fade", hud.transform)).gameObject;
        game.FadeAnimator = fadeAnimator.AddComponent<DisableAnimator>();
        game.FadeAnimator.Animator = fadeAnimator.AddComponent<Animator>();
        game.AnimatorDisable = game.FadeAnimator;
        game.SkipIntroButton = Add<Button>("Skip Intro Button", hud.transform);
        game.PauseMenu = Hidden("Pause Menu", hud.transform);
        game.SaveGameButton = Add<Button>("Save Game Button", game.PauseMenu.transform);
        game.SaveGameButton.onClick.AddListener(game.SaveGame);
        // The pause menu opens on the player's pause; its screenshot is taken before it shows.
        PauseListener pauseListener = hud.gameObject.AddComponent<PauseListener>();
        pauseListener.OnPause = new PauseEvent();
        pauseListener.OnPause.AddListener(user => game.TakeScreenshot(false));
        pauseListener.OnPause.AddListener(user => game.PauseMenu.SetActive(true));
        pauseListener.OnResume = new PauseEvent();
        pauseListener.OnResume.AddListener(user => game.PauseMenu.SetActive(false));
        pauseListener.OnResume.AddListener(user => game.ClearScreenshot());
        game.LoadGameButton = Add<Button>("Load Game Button", game.PauseMenu.transform);
        game.PopupConfirmQuit = Hidden("Popup Confirm Quit", hud.transform);
        game.ConfirmQuitText = Add<TextMeshProUGUI>("Confirm Quit Text", game.PopupConfirmQuit.transform);
        game.PopupLoadGame = Hidden("Popup Load Game", hud.transform);
        game.LoadGameMenu = Hidden("Load Game Menu", hud.transform);
        game.SettingsMenu = Hidden("Settings Menu", hud.transform);
        game.NotificationText = Add<TextMeshProUGUI>("Notification Text", hud.transform);
        game.NotificationText.gameObject.SetActive(false);
        game.NotificationAnimator = Add<Animator>("Notification", hud.transform);
        game.NotificationAnimator.gameObject.SetActive(false);
        game.screenshotHiddenObjects = new GameObject[0];
        game.DisposableIntroDirectors = new GameObject[0];
        game.IntroDirectors = new IntroSequenceDirector[0];

        cameras.MainCamera = mainCamera;
        cameras.CameraFade = Add<CanvasGroup>("Camera Fade", hud.transform);
        Add<Image>("Camera Fade Image", cameras.CameraFade.transform).gameObject.AddComponent<Animator>();

        SetField(flow, "_fadeGroup", Add<CanvasGroup>("Flow Fade", hud.transform));
        SetField(flow, "_text", Add<TextMeshProUGUI>("Flow Text", hud.transform));
        SetField(flow, "_textLocalizer", Add<TextMeshProUGUI>("Flow Text Localizer", hud.transform).gameObject.AddComponent<LocalizeUI>());
        SetField(flow, "_loadIndicator", Add<Image>("Flow Load Indicator", hud.transform).gameObject);
        flow.OnFaded = new UnityEvent();
        flow.OnFadeDone = new UnityEvent();

        time.DateUIText = Add<Text>("Date Text", hud.transform);
        time.LargeTimeUIText = Add<Text>("Large Time Text", hud.transform);
        time.LoadingIndicatorGroup = Add<CanvasGroup>("Loading Indicator", hud.transform);

        player.Vehicle = vehicle;
        player.MailTruckStatic = truckStatic;
        player.gameObject.AddComponent<Animator>();
        player.ClipboardImage = Add<Image>("Clipboard", hud.transform);
        player.MailText = Add<TextMeshProUGUI>("Mail Text", player.ClipboardImage.transform);
        player.DeliveryTextsLetters = DeliveryLines("Letter", player.ClipboardImage.transform, 10);
        player.DeliveryTextsPackages = DeliveryLines("Package", player.ClipboardImage.transform, 3);
        player.DeliveryTruckMailBag = Object3D("Truck MailBag", truck.transform);
        player.DeliveryTruckItem = Object3D("Truck Item", truck.transform);
        player.DeliveryTruckParkedMailBag = Object3D("Parked MailBag", truckStatic.transform);
        player.DeliveryTruckParkedItem = Object3D("Parked Item", truckStatic.transform);
        player.ReturnToPostOfficeTutorial = Tutorial("Return To Post Office Tutorial", hud.transform);
        Object3D("AddressManager").AddComponent<AddressManager>();
        Object3D("ConversationManager").AddComponent<ConversationManager>().conversationUI = Hidden("Conversation UI", dialogueCanvas.transform);

        // The truck's cargo inventory (its parcel carousel).
        WorldSpaceMailTruckInventory inventory = Object3D("Mail Truck Inventory", truck.transform).AddComponent<WorldSpaceMailTruckInventory>();
        inventory.UserInterfaceRoot = Hidden("Inventory UI", hud.transform);
        inventory.ContentParent = Add<RectTransform>("Inventory Content", hud.transform);
        inventory.Text = Add<TextMeshProUGUI>("Text", inventory.UserInterfaceRoot.transform);
        inventory.packageLabel = Add<TextMeshProUGUI>("Package Label", inventory.UserInterfaceRoot.transform);
        inventory.ButtonLeft = Add<Button>("Left", inventory.UserInterfaceRoot.transform);
        inventory.ButtonRight = Add<Button>("Right", inventory.UserInterfaceRoot.transform);
        inventory.dotRowParent = Add<RectTransform>("Dots", inventory.UserInterfaceRoot.transform).gameObject;
        inventory.dotPrefab = Engine.NewPrefab("Dot");
        inventory.dotPrefab.AddComponent<Image>();
        inventory.InterfaceParcelPrefab = Engine.NewPrefab("Interface Parcel");
        inventory.InterfaceParcelPrefab.AddComponent<RectTransform>();
        inventory.packagePositions = new[] { new Vector3(-200, 0, 0), new Vector3(-100, 0, 0), Vector3.zero, new Vector3(100, 0, 0), new Vector3(200, 0, 0) };
        inventory.MailtruckInteriorVisuals = new GameObject[0];
        inventory.UIInteractionObjects = new GameObject[0];
        inventory.UIInteractionImages = new Image[0];
        player.worldSpaceMailTruckInventory = inventory;
        Engine.NewPrefab("ParcelContainer").transform.SetParent(inventory.InterfaceParcelPrefab.transform, false);
        GameObject parcelLabel = Engine.NewPrefab("Label");
        parcelLabel.transform.SetParent(inventory.InterfaceParcelPrefab.transform, false);
        parcelLabel.AddComponent<TextMeshProUGUI>();
        parcelLabel.AddComponent<LocalizeUI>();
        player.InventoryMaterials = new PlayerManager.InventoryMaterialPair[0];

        // The parcel and letter models, one per mail type, for both campaigns.
        player.PackageManager = new CampaignDependentReference<PackagePoolManager>();
        PackagePoolManager packages = Object3D("Package Pool").AddComponent<PackagePoolManager>();
        packages.MailPrefabsList = new List<PackagePoolManager.MailPrefabItem>();
        foreach (Mail.MailType type in System.Enum.GetValues(typeof(Mail.MailType)))
        {
            GameObject model = Engine.NewPrefab("Mail " + type);
            model.AddComponent<MeshRenderer>();
            packages.MailPrefabsList.Add(new PackagePoolManager.MailPrefabItem(type, model));
        }
        player.PackageManager.SetValue(packages, Campaign.Classic);
        player.PackageManager.SetValue(packages, Campaign.SeasonsGreetings);

        EndDayEvent endDay = Object3D("End Day Event", world).AddComponent<EndDayEvent>();
        endDay.Camera = Object3D("End Day Camera", endDay.transform).AddComponent<CinemachineVirtualCamera>();
        endDay.CameraHUB = Object3D("HUB Camera", endDay.transform).AddComponent<CinemachineVirtualCamera>();
        endDay.CameraTarget = Object3D("End Day Camera Target", endDay.transform);
        endDay.PlayerParkingLocation = Object3D("Player Parking Location", endDay.transform).transform;
        endDay.EveningEvent = Hidden("Evening Menu", hud.transform).AddComponent<EveningMenu>();
        endDay.EveningEvent.BlackFadePanel = Add<Image>("Black Fade Panel", endDay.EveningEvent.transform);
        game.EndDayEventScript = endDay;
        Add<InputTypeBroadcaster>("InputTypeBroadcaster");
        // The agenda, closed; its pages are not built here, so it stays disabled.
        PlayerAgenda agenda = Add<PlayerAgenda>("Agenda", hud.transform);
        agenda.gameObject.AddComponent<Animator>();
        agenda.enabled = false;
        UserInterfaceManager prompts = Add<UserInterfaceManager>("Interaction Prompts", hud.transform);
        prompts.elementsGroup = prompts.gameObject.AddComponent<CanvasGroup>();
        prompts.OptionPositive = Prompt("Option Positive", prompts.transform);
        prompts.OptionNegative = Prompt("Option Negative", prompts.transform);

        UILoadingStreamer loadingScreen = Add<UILoadingStreamer>("Loading Screen", hud.transform);
        loadingScreen.AddressableSceneList = SceneList();
        loadingScreen.progressImg = Add<Image>("Progress", loadingScreen.transform);
        loadingScreen.loadingText = Add<TextMeshProUGUI>("Hint", loadingScreen.transform);
        loadingScreen.loadingImage = Add<Image>("Image", loadingScreen.transform);
        loadingScreen.loadingWheel = Add<Image>("Wheel", loadingScreen.transform);
        loadingScreen.loadingTexts = new[] { "Loading..." };
        loadingScreen.Streamers = new List<Streamer> { Object3D("World Streamer").AddComponent<Streamer>() };
        SetField(loadingScreen, "loadingImagesClassic", new[] { Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero) });
        SetField(loadingScreen, "loadingImagesSegr", new[] { Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero) });

        // Later cameras read the player, which GameManager.Awake has spawned by now.
        CinemachineVirtualCamera playerCamera = Object3D("Player Camera").AddComponent<CinemachineVirtualCamera>();
        playerCamera.gameObject.AddComponent<CinemachineCollider>();
        game.PlayerCamera = playerCamera;
        game.PlayerCameraController = playerCamera.gameObject.AddComponent<PlayerCameraController>();
        CinemachineVirtualCamera vehicleCamera = Object3D("Vehicle Camera").AddComponent<CinemachineVirtualCamera>();
        vehicleCamera.gameObject.AddComponent<CinemachineCollider>();
        game.VehicleCamera = vehicleCamera;
        game.VehicleCameraController = vehicleCamera.gameObject.AddComponent<CustomCameraController>();
        game.VehicleCameraController.target = truck.transform;

        // The map's icons (the minimap's post office and mail markers live on it).
        Canvas mapCanvas = Add<Canvas>("Map Canvas");
        MapIconManager map = mapCanvas.gameObject.AddComponent<MapIconManager>();
        map.CanvasParent = Add<RectTransform>("Icons", mapCanvas.transform);
        map.ScaleParent = map.CanvasParent;
        map.InfoTitleText = Add<TextMeshProUGUI>("Info Title", mapCanvas.transform);
        map.InfoTitleTextLocalizer = map.InfoTitleText.gameObject.AddComponent<LocalizeUI>();
        map.InfoSubTitleText = Add<TextMeshProUGUI>("Info Subtitle", mapCanvas.transform);
        map.PlayerIconPrefab = IconPrefab<PlayerIcon>("Player Icon");
        map.TruckIconPrefab = IconPrefab<MapIconController>("Truck Icon");
        map.TruckWorldIconPrefab = IconPrefab<MapIconController>("Truck World Icon");
        map.PostOfficePrefab = IconPrefab<PostOfficeIcon>("Post Office Icon");
        map.MailIconPrefab = IconPrefab<MailboxIcon>("Mail Icon");
        map.PackageIconPrefab = IconPrefab<MailboxIcon>("Package Icon");
        map.TravelIconPrefab = IconPrefab<TravelIcon>("Travel Icon");
        map.WaypointPrefab = IconPrefab<MapIconController>("Waypoint Icon");
        map.QuestIconPrefab = IconPrefab<MapIconController>("Quest Icon");

        // The minimap, which follows the player spawned above.
        Canvas minimapCanvas = Add<Canvas>("Minimap Canvas");
        MinimapBehaviour minimap = Object3D("Minimap").AddComponent<MinimapBehaviour>();
        minimap.MinimapCamera = Object3D("Minimap Camera", minimap.transform).AddComponent<Camera>();
        minimap.MinimapCamera.orthographic = true;
        minimap.MinimapCamera.orthographicSize = 125f;
        minimap.Vehicle = vehicle;
        minimap.Panel = Add<RectTransform>("Minimap Panel", minimapCanvas.transform).gameObject;
        minimap.PanelCanvasGroup = minimap.Panel.AddComponent<CanvasGroup>();
        minimap.MinimapCompassBorder = Add<Image>("Compass Border", minimap.Panel.transform);
        minimap.PlayerIcon = Add<Image>("Player Icon", minimap.Panel.transform).gameObject;
        minimap.ImageToggleRotation = Add<Image>("Toggle Rotation", minimap.Panel.transform);
        minimap.ImageZoomIn = Add<Image>("Zoom In", minimap.Panel.transform);
        minimap.ImageZoomOut = Add<Image>("Zoom Out", minimap.Panel.transform);
        minimap.StreetNameText = Add<TextMeshProUGUI>("Street Name", minimap.Panel.transform);
        minimap.StreetNameTextLocalizer = minimap.StreetNameText.gameObject.AddComponent<LocalizeUI>();
        MinimapWaypoint waypoints = Object3D("Minimap Waypoint").AddComponent<MinimapWaypoint>();
        waypoints.Minimap = minimap;
        waypoints.minimapWaypoint = Object3D("Waypoint Icon", waypoints.transform).AddComponent<SpriteRenderer>();

        GameObject postOffice = Object3D("Post Office Waypoint", world);
        player.postoffice = postOffice.AddComponent<PostOfficeWaypoint>();
        player.postoffice.Icon = postOffice.AddComponent<SpriteRenderer>();
        player.postoffice.Waypoint = postOffice;
        player.postoffice.scaling = postOffice.AddComponent<MinimapIconScaling>();
    }

    private static List<TMProImageCombo> DeliveryLines(string name, Transform parent, int count)
    {
        var lines = new List<TMProImageCombo>();
        for (int i = 0; i < count; i++)
        {
            Transform line = Add<RectTransform>(name + " " + (i + 1), parent);
            TextMeshProUGUI text = Add<TextMeshProUGUI>("Text", line);
            lines.Add(new TMProImageCombo { text = text, image = Add<Image>("Tick", line), textLocalizer = text.gameObject.AddComponent<LocalizeUI>() });
        }
        return lines;
    }

    private static GameObject Tutorial(string name, Transform parent)
    {
        GameObject root = Hidden(name, parent);
        Hidden("Step", root.transform);
        IntroTutorial tutorial = root.AddComponent<IntroTutorial>();
        tutorial.TutorialUI = Add<RectTransform>("Tutorial UI", root.transform).gameObject;
        tutorial.Text = Add<TextMeshProUGUI>("Text", tutorial.TutorialUI.transform);
        tutorial.Image = Add<Image>("Image", tutorial.TutorialUI.transform);
        tutorial.TutorialSteps = new List<IntroTutorialStep>();
        return root;
    }

    private static GameObject IconPrefab<T>(string name) where T : MapIconController
    {
        GameObject prefab = Engine.NewPrefab(name);
        prefab.AddComponent<RectTransform>();
        prefab.AddComponent<Image>();
        prefab.AddComponent<T>();
        return prefab;
    }

    private static UserInterfaceManager.UIElement Prompt(string name, Transform parent)
    {
        GameObject root = Hidden(name, parent);
        return new UserInterfaceManager.UIElement { root = root, text = Add<TextMeshProUGUI>("Text", root.transform), image = Add<Image>("Image", root.transform) };
    }

    private static AddressableSceneList SceneList()
    {
        AddressableSceneList list = ScriptableObject.CreateInstance<AddressableSceneList>();
        foreach (SceneList campaign in list.AdditionalScenesCollection)
            foreach (AddressableSceneIdentifier scene in campaign.AdditionalScenes)
                scene.sceneAsset = new AssetReference(scene.sceneName);
        return list;
    }

    private static GameObject Hidden(string name, Transform parent)
    {
        GameObject gameObject = Add<RectTransform>(name, parent).gameObject;
        gameObject.SetActive(false);
        return gameObject;
    }

    /// <summary>
    /// Sets a [SerializeField] private field, as the scene file would.
    /// </summary>
    private static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
    }
}
