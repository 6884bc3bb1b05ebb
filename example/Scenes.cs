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
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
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
        Engine.SceneBuilders[GhostBlasterScene] = BuildGhostBlasterScene;
        Engine.SceneBuilders[AudioScene] = BuildAudioScene;
        Engine.SceneBuilders[AIScene] = BuildAIScene;
        Engine.SceneBuilders["CityApartment"] = BuildCityApartment;
        Engine.SceneBuilders["Terrain"] = BuildTerrain;
        Engine.SceneBuilders[ResidentialsScene] = BuildResidentials;
        Engine.SceneBuilders["Diner"] = BuildDiner;
        Engine.SceneBuilders["LakeviewBlvd"] = BuildLakeviewBlvd;
        Engine.SceneBuilders["VideoRentalStore"] = BuildVideoRentalStore;
        Engine.SceneBuilders["MainStreet"] = BuildMainStreet;
        Engine.SceneBuilders["Road"] = BuildRoad;
        foreach (string scene in AdditiveScenes)
            if (!Engine.SceneBuilders.ContainsKey(scene))
                Engine.SceneBuilders[scene] = () => { };
        RegisterAssets();
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            gameObject.transform.SetParent(parent, false);
        return gameObject.AddComponent<T>();
    }

    private static void BuildBoot()
    {
        Add<PlatformHandler>("PlatformHandler");
        // The convention build's hotkeys (restart to the menu, toggle), kept across scene loads.
        Add<ConventionModeManager>("ConventionModeManager");
        // The analytics hooks' listener, kept across scene loads.
        Add<AnalyticsManager>("AnalyticsManager");

        Add<AddressablePreloader>("AddressablePreloader").assetsToPreload = new List<AssetReference>();
        Add<DetectSystemLanguage>("DetectSystemLanguage");

        Canvas canvas = Add<Canvas>("StartupCanvas");
        StartupScreen startup = canvas.gameObject.AddComponent<StartupScreen>();
        startup.MainMenuScene = new AssetReference(MainMenu);
        startup.lanmeviaLogo = Add<Image>("Logo", canvas.transform);
        startup.lanmeviaDot = Add<Image>("Dot", canvas.transform);
        // The logo's two stings: as it slides in, and as its dot turns.
        startup.SlideInAudioEventReference = RuntimeManager.PathToEventReference("event:/UI/splash_slide_in");
        startup.DotAnimateAudioEventReference = RuntimeManager.PathToEventReference("event:/UI/splash_dot");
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
        // The graphics and window settings sit on it too; quitting to the menu hands them back
        // with it (GraphicsManager.OnQuitToMenu).
        GraphicsSettings(loading.gameObject);

        // The input manager stays across loads (the world's GameManager takes it over); the
        // settings' controls tab rebinds its actions.
        InputManagerOn(new GameObject("InputManager"));
        Add<InputTypeBroadcaster>("InputTypeBroadcaster");
        Object3D("Controller Image Library").AddComponent<ControllerImageLibrary>();
        LocalizedFonts();
        Add<InvalidOptionsResetter>("InvalidOptionsResetter");

        Add<EventSystem>("EventSystem");
        Canvas canvas = Add<Canvas>("MenuCanvas");
        MainMenuController menu = canvas.gameObject.AddComponent<MainMenuController>();
        // The moving background: the campaign's clip (StreamingAssets/<name>.mp4) on the image, or
        // the campaign's still where video isn't supported.
        // It fades under campaign switches, holding the menu's EventSystem meanwhile.
        MainMenuVideoBackground background = Add<MainMenuVideoBackground>("VideoBackground", canvas.transform);
        background.gameObject.AddComponent<UnityEngine.Video.VideoPlayer>().source = UnityEngine.Video.VideoSource.Url;
        RawImage backgroundImage = Add<RawImage>("VideoBackgroundImage", background.transform);
        backgroundImage.gameObject.AddComponent<AspectRatioFitter>();
        background.targets = new[] { backgroundImage };
        background.firstFrameClassic = new Texture2D(16, 9) { name = "FirstFrameClassic" };
        background.firstFrameSegr = new Texture2D(16, 9) { name = "FirstFrameSegr" };
        background.fallbackTextureClassic = new Texture2D(16, 9) { name = "StillClassic" };
        background.fallbackTextureSegr = new Texture2D(16, 9) { name = "StillSegr" };
        foreach ((string field, string clip) in new[] { ("classicClipInfo", "MainMenuClassic"), ("segrClipInfo", "MainMenuSegr") })
        {
            object info = typeof(MainMenuVideoBackground).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(background);
            SetField(info, "name", clip);
            SetField(info, "width", 1920u);
            SetField(info, "height", 1080u);
        }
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
        Settings(canvas.transform, menu.Menu, "SettingsButton", out OptionSlider[] volumes);
        SetField(menu, "slidersToReset", volumes);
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
        Add<Button>("PopupConfirmLoadCancel", menu.PopupConfirmLoad.transform).onClick.AddListener(menu.ClosePopupConfirmLoad);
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
        CreditsManager manager = Credits(name, parent);
        manager.BackButton.onClick.AddListener(menu.CloseCredits);
        manager.MenuController = menu;
        manager.MainMenuMusicEventEmitter = menuMusic;
        return manager;
    }

    /// <summary>
    /// Credits, hidden until shown: the logo and background fades, the panel that scrolls up along
    /// its curve, the music of both campaigns' credits and end-game credits, and a Back button.
    /// </summary>
    private static CreditsManager Credits(string name, Transform parent)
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
        return manager;
    }

    /// <summary>The save-slot browser of the menu, hidden until opened, and the new game's slots.</summary>
    private static UILoadingManager LoadingManager(MainMenuController menu, Transform parent)
    {
        UILoadingManager loading = SaveBrowser(Hidden("LoadGameMenu", parent), menu.PopupConfirmLoad, menu.LoadGameButtonsButtom);
        GameObject root = loading.gameObject;
        loading.MainMenuController = menu;
        // Back (its button, the Back action or Escape) closes the browser to the menu's buttons.
        CloseMenuOnInput close = root.AddComponent<CloseMenuOnInput>();
        close.ObjectsToEnable = new[] { menu.Menu };
        close.ObjectsToDisable = new[] { root };
        Add<Button>("LoadGameBackButton", root.transform).onClick.AddListener(() => { root.SetActive(false); menu.Menu.SetActive(true); });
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
        return loading;
    }

    /// <summary>
    /// A save browser on its hidden root (the menu's and the pause menu's): the cards of the
    /// current slot's saves with the selected one's polaroid, the button that shows one card per
    /// slot instead (the game's ShowAllSlots), and the popup that confirms the chosen save.
    /// </summary>
    private static UILoadingManager SaveBrowser(GameObject root, GameObject popupConfirmLoad, GameObject buttonsBottom)
    {
        UILoadingManager loading = root.AddComponent<UILoadingManager>();
        loading.Parent = Add<RectTransform>("Saves", root.transform);
        loading.SavePreviewImage = Add<Image>("SavePreviewImage", root.transform);
        loading.LastSaveIndicator = Add<RectTransform>("LastSaveIndicator", root.transform);
        loading.SlotIndicatorText = Add<TextMeshProUGUI>("SlotIndicatorText", root.transform);
        loading.SlotIndicatorTextLocalizer = loading.SlotIndicatorText.gameObject.AddComponent<LocalizeUI>();
        loading.PolaroidText = Add<TextMeshProUGUI>("PolaroidText", root.transform);
        loading.ConfirmButton = Add<Button>("ConfirmButton", root.transform);
        loading.ConfirmButtonText = Add<TextMeshProUGUI>("ConfirmButtonText", loading.ConfirmButton.transform);
        loading.ShowAllSlotsButton = Add<Button>("ShowAllSlotsButton", root.transform);
        loading.ShowAllSlotsButton.onClick.AddListener(() => loading.ShowAllSlots = true);
        loading.polaroidMain = Add<Image>("PolaroidMain", root.transform).gameObject;
        loading.stackEffectImages = new[] { Add<Image>("Stack1", root.transform), Add<Image>("Stack2", root.transform) };
        loading.polaroidFilterImage = Add<Image>("PolaroidFilter", root.transform);
        loading.polaroidBackgroundColors = new Gradient();
        loading.polaroidFilterSprites = new List<Sprite> { Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero) };
        loading.PopupConfirmLoad = popupConfirmLoad;
        loading.LoadGameButtonsButtom = buttonsBottom;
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

    // ---------------------------------------------------------------- the settings menu

    /// <summary>The languages the settings offer, each with its font settings.</summary>
    public static readonly string[] Languages = { "en", "fr", "de" };

    /// <summary>
    /// The settings menu, hidden until the Settings button that it puts in the menu opens it in
    /// the menu's place; its exit button (and Back) shows the menu again. Its tabs (general,
    /// graphics, audio, controls) open one at a time from the tab buttons; the language popup
    /// opens from the general tab, and the music licence popup closes with its own button. The
    /// audio tab's volume sliders are given back.
    /// </summary>
    private static GameObject Settings(Transform parent, GameObject menu, string buttonName, out OptionSlider[] volumes)
    {
        GameObject root = Hidden("Settings Menu", parent);
        SettingsMenu settings = root.AddComponent<SettingsMenu>();
        TabMenuController tabs = root.AddComponent<TabMenuController>();
        SetField(settings, "tabMenuController", tabs);
        Add<Button>(buttonName, menu.transform).onClick.AddListener(() => { menu.SetActive(false); root.SetActive(true); });
        Button exit = Add<Button>("Exit Button", root.transform);
        exit.onClick.AddListener(() => { root.SetActive(false); menu.SetActive(true); });
        SetField(settings, "exitButton", exit);
        GameObject languages = LanguagePopup(root.transform, out Button exitLanguages);
        SetField(settings, "pickLanguagePopup", languages);
        SetField(settings, "exitLanguageSelectionButton", exitLanguages);
        SetField(settings, "musicLicencePopup", Popup("Music Licence Popup", root.transform, out Button exitLicence));
        SetField(settings, "exitMusicLicenceButton", exitLicence);

        tabs.tabs = new[] { GeneralTab(root.transform, languages), GraphicsTab(root.transform), AudioTab(root.transform, out volumes), ControlsTab(root.transform) };
        Transform tabButtons = Add<RectTransform>("Tab Buttons", root.transform);
        foreach (GameObject tab in tabs.tabs)
            Add<Button>(tab.name + " Button", tabButtons).onClick.AddListener(() => { foreach (GameObject other in tabs.tabs) other.SetActive(other == tab); });
        return root;
    }

    /// <summary>
    /// The general tab: camera inversion, sensitivity (the slider maps through OptionSlider's
    /// curve) and follow camera, the minimap and its rotation, the time display, subtitles, and
    /// the dialogue's skip and continue buttons; and the button that opens the language popup.
    /// </summary>
    private static GameObject GeneralTab(Transform settings, GameObject languages)
    {
        Transform tab = Hidden("General", settings).transform;
        SettingToggle("Invert X", SettingKeys.InvertXAxis, 0, tab);
        SettingToggle("Invert Y", SettingKeys.InvertYAxis, 0, tab);
        SettingSlider("Sensitivity", SettingKeys.CameraSensitivityMouse, tab).useCurve = true;
        SettingToggle("Follow Camera", SettingKeys.CameraFollowPreferenceKey, 0, tab);
        SettingToggle("Minimap", SettingKeys.ShowMinimap, 1, tab);
        SettingToggle("Map Rotation", SettingKeys.RotateMinimap, 0, tab);
        SettingSelector("Time Display", "TimeDisplay", tab, new StandardOptionSelectorOption("off", 0), new StandardOptionSelectorOption("on", 1));
        SettingToggle("Subtitles", SettingKeys.SubtitleKey, 1, tab);
        SettingToggle("Skip", SettingKeys.SkipDialogueButton, 0, tab);
        SettingToggle("Continue", SettingKeys.ContinueButton, 0, tab);
        Add<Button>("Language Button", tab).onClick.AddListener(() => languages.SetActive(true));
        return tab.gameObject;
    }

    /// <summary>
    /// The graphics tab: the quality preset (low to ultra, or custom, which takes the single
    /// options), single options, and the display's resolution, window mode, refresh rate and
    /// frame-rate limit; the lists fill from the window manager and the quality steps.
    /// </summary>
    private static GameObject GraphicsTab(Transform settings)
    {
        Transform tab = Hidden("Graphics", settings).transform;
        SettingSelector("Preset", SettingKeys.GraphicsPresetKey, tab, new StandardOptionSelectorOption("low", 0), new StandardOptionSelectorOption("medium", 1),
            new StandardOptionSelectorOption("high", 2), new StandardOptionSelectorOption("ultra", 3), new StandardOptionSelectorOption("custom", 4)).defaultValue = 1;
        SettingToggle("Bloom", SettingKeys.BloomKey, 1, tab);
        FilledSelector("Terrain Quality", SettingKeys.TerrainQualityKey, FillDropdownMenu.FillTypes.Quality4Steps, tab);
        FilledSelector("Shader Quality", SettingKeys.ShaderQualityKey, FillDropdownMenu.FillTypes.ShaderQuality, tab);
        FilledSelector("Resolution", SettingKeys.ResolutionKey, FillDropdownMenu.FillTypes.Resolutions, tab);
        SettingSelector("Window Mode", SettingKeys.WindowModeKey, tab, new StandardOptionSelectorOption("fullscreen", (int)FullScreenMode.ExclusiveFullScreen),
            new StandardOptionSelectorOption("borderless", (int)FullScreenMode.FullScreenWindow), new StandardOptionSelectorOption("windowed", (int)FullScreenMode.Windowed)).defaultValue = (int)Screen.fullScreenMode;
        FilledSelector("Refresh Rate", SettingKeys.RefreshRate, FillDropdownMenu.FillTypes.RefreshRates, tab);
        FilledSelector("Fps", SettingKeys.TargetFps, FillDropdownMenu.FillTypes.Fps, tab);
        return tab.gameObject;
    }

    /// <summary>The audio tab: a volume slider for each VCA, with the listener that sets it.</summary>
    private static GameObject AudioTab(Transform settings, out OptionSlider[] volumes)
    {
        Transform tab = Hidden("Audio", settings).transform;
        volumes = new[]
        {
            VolumeSlider("Master", SettingKeys.MasterVolumeKey, AudioSettingsListener.VCAPath.Master, tab),
            VolumeSlider("Sound Effects", SettingKeys.SoundEffectsVolumeKey, AudioSettingsListener.VCAPath.SFX, tab),
            VolumeSlider("Music", SettingKeys.MusicVolumeKey, AudioSettingsListener.VCAPath.Music, tab),
            VolumeSlider("Dialogue", SettingKeys.DialogueVolumeKey, AudioSettingsListener.VCAPath.VO, tab)
        };
        return tab.gameObject;
    }

    private static OptionSlider VolumeSlider(string name, string key, AudioSettingsListener.VCAPath vca, Transform tab)
    {
        OptionSlider volume = SettingSlider(name, key, tab);
        volume.slider.value = 1f;
        AudioSettingsListener listener = volume.gameObject.AddComponent<AudioSettingsListener>();
        listener.VCA = vca;
        listener.Key = key;
        return volume;
    }

    /// <summary>
    /// The controls tab: its button opens the rebind window on its panel; the window builds a
    /// row (label, two slots) for each of the input manager's actions from its prefabs, and holds
    /// the rebind popup (hold to cancel, clear or reset), the confirm popups (unsaved changes,
    /// conflicts, missing bindings), Back and Reset to default.
    /// </summary>
    private static GameObject ControlsTab(Transform settings)
    {
        Transform tab = Hidden("Controls", settings).transform;
        Transform panel = Hidden("Rebind Panel", settings).transform;
        ControlsRebindWindow window = Hidden("Controls Rebind Window", panel).AddComponent<ControlsRebindWindow>();
        Add<Button>("Rebind Button", tab).onClick.AddListener(() => { panel.gameObject.SetActive(true); window.gameObject.SetActive(true); });
        window.prefabControlBlock = Engine.NewPrefab("ControlBlock");
        window.prefabControlBlock.AddComponent<RectTransform>();
        window.prefabTitle = Engine.NewPrefab("ControlTitle");
        window.prefabTitle.AddComponent<TextMeshProUGUI>();
        window.prefabTitle.AddComponent<LocalizeTextMeshPro>();
        window.prefabControlButton = ControlButtonPrefab();
        window.ColorConflict = Color.red;
        window.ContainerControls = Add<RectTransform>("Controls", window.transform);
        window.ScrollRect = Add<ScrollRect>("ScrollView", window.transform);
        window.PopupRebind = Hidden("PopupRebind", window.transform).transform;
        window.PopupRebindText = Add<TextMeshProUGUI>("PopupRebindText", window.PopupRebind);
        window.PopupRebindRejectedText = Add<TextMeshProUGUI>("PopupRebindRejectedText", window.PopupRebind);
        window.CancelImagePopupRebind = Add<Image>("Cancel", Add<RectTransform>("CancelHold", window.PopupRebind));
        window.ClearImagePopupRebind = Add<Image>("Clear", Add<RectTransform>("ClearHold", window.PopupRebind));
        window.ResetImagePopupRebind = Add<Image>("Reset", Add<RectTransform>("ResetHold", window.PopupRebind));
        window.ImageInputToRebind = Add<Image>("InputImage", window.PopupRebind);
        window.TextInputToRebind = Add<TextMeshProUGUI>("InputText", window.PopupRebind);
        window.ButtonsBottom = Add<RectTransform>("ButtonsBottom", window.transform);
        window.EnableOnClose = new GameObject[0];
        Add<Button>("Back", window.ButtonsBottom).onClick.AddListener(window.CloseMenu);
        Add<Button>("ResetToDefault", window.ButtonsBottom).onClick.AddListener(window.ResetBindingsToDefault);
        window.PopupConfirmSave = ConfirmPopup("PopupConfirmSave", panel, ("Save", window.ConfirmSave), ("Discard", window.DiscardChanges));
        window.PopupConfirmConflicts = ConfirmPopup("PopupConfirmConflicts", panel, ("Ok", window.ConfirmConflicts));
        window.PopupConfirmMinBindings = ConfirmPopup("PopupConfirmMinBindings", panel, ("Ok", window.ConfirmMinBindings));
        return tab.gameObject;
    }

    /// <summary>A confirm popup, hidden until shown, whose buttons make their call and close it.</summary>
    private static Transform ConfirmPopup(string name, Transform parent, params (string name, UnityAction call)[] buttons)
    {
        GameObject popup = Hidden(name, parent);
        foreach ((string button, UnityAction call) in buttons)
        {
            Button confirm = Add<Button>(button, popup.transform);
            confirm.onClick.AddListener(call);
            confirm.onClick.AddListener(() => popup.SetActive(false));
        }
        return popup.transform;
    }

    /// <summary>A row of the controls: the action's label and two slots (an image and a label each).</summary>
    private static GameObject ControlButtonPrefab()
    {
        GameObject prefab = Engine.NewPrefab("ControlButton");
        prefab.AddComponent<RectTransform>();
        prefab.AddComponent<Button>();
        RebindActionButton row = prefab.AddComponent<RebindActionButton>();
        row.LabelName = Add<TextMeshProUGUI>("Label", prefab.transform);
        row.LabelName.gameObject.AddComponent<LocalizeTextMeshPro>();
        row.RebindButtons = new RebindSourceButton[2];
        for (int i = 0; i < 2; i++)
        {
            RebindSourceButton slot = Add<Button>("Slot" + (i + 1), prefab.transform).gameObject.AddComponent<RebindSourceButton>();
            slot.Image = Add<Image>("Image", slot.transform);
            Add<TextMeshProUGUI>("Text", slot.transform).gameObject.AddComponent<LocalizeTextMeshPro>();
            row.RebindButtons[i] = slot;
        }
        return prefab;
    }

    /// <summary>
    /// The language popup, hidden until opened: a button for each offered language, which stores
    /// it and relocalises the texts and fonts (the saved one highlighted and selected).
    /// </summary>
    private static GameObject LanguagePopup(Transform settings, out Button exit)
    {
        GameObject popup = Popup("Language Popup", settings, out exit);
        foreach (string language in Languages)
        {
            GameObject button = Add<Button>("Language " + language, popup.transform).gameObject;
            button.AddComponent<SetSelectedObject>();
            LanguageSelectButton select = button.AddComponent<LanguageSelectButton>();
            SetField(select, "languageCode", language);
            SetField(select, "selectedLanguageHighlight", Add<Image>("Highlight", button.transform).gameObject);
        }
        return popup;
    }

    /// <summary>A popup, hidden until opened, with the button that closes it.</summary>
    private static GameObject Popup(string name, Transform parent, out Button exit)
    {
        GameObject popup = Hidden(name, parent);
        Button close = Add<Button>("Exit Button", popup.transform);
        close.onClick.AddListener(() => popup.SetActive(false));
        exit = close;
        return popup;
    }

    /// <summary>A toggle that stores its state under the key (SetPlayerPrefs), with its label.</summary>
    private static void SettingToggle(string name, string key, int defaultValue, Transform tab)
    {
        SetPlayerPrefs prefs = Add<Toggle>(name, tab).gameObject.AddComponent<SetPlayerPrefs>();
        prefs.Key = key;
        prefs.defaultValue = defaultValue;
        Label(name, prefs.transform);
    }

    /// <summary>A left/right selector over the options, storing the chosen value under the key, with its label.</summary>
    private static StandardOptionSelector SettingSelector(string name, string key, Transform tab, params StandardOptionSelectorOption[] options)
    {
        StandardOptionSelector selector = Add<Button>(name, tab).gameObject.AddComponent<StandardOptionSelector>();
        selector.settingKey = key;
        selector.options = options;
        selector.optionText = Add<TextMeshProUGUI>("Option Text", selector.transform);
        Label(name, selector.transform);
        return selector;
    }

    /// <summary>A selector whose options FillSettingOptions fills each time it shows.</summary>
    private static void FilledSelector(string name, string key, FillDropdownMenu.FillTypes type, Transform tab)
    {
        StandardOptionSelector selector = SettingSelector(name, key, tab);
        FillSettingOptions fill = selector.gameObject.AddComponent<FillSettingOptions>();
        SetField(fill, "optionSelector", selector);
        SetField(fill, "fillType", type);
    }

    /// <summary>A slider that stores its value under the key (OptionSlider, default 1), with its label.</summary>
    private static OptionSlider SettingSlider(string name, string key, Transform tab)
    {
        OptionSlider option = Add<Slider>(name, tab).gameObject.AddComponent<OptionSlider>();
        option.slider = option.GetComponent<Slider>();
        option.key = key;
        option.behavioursToEnable = new Behaviour[0];
        option.imagesToChangeColor = new Image[0];
        option.textToChange = new TextMeshProUGUI[0];
        option.textLocalizers = new LocalizeUI[0];
        Label(name, option.transform);
        return option;
    }

    /// <summary>An option's label: localized, in the language's UI font.</summary>
    private static void Label(string text, Transform option)
    {
        TextMeshProUGUI label = Add<TextMeshProUGUI>("Label", option);
        label.text = text;
        label.gameObject.AddComponent<LocalizeTextMeshPro>();
        label.gameObject.AddComponent<TMProLocalizedFontChanger>();
    }

    /// <summary>
    /// The graphics manager with its desktop profile (an Addressables asset), a profile and a
    /// preset for each quality step (low to ultra: terrain and contact-shadow quality and
    /// antialiasing follow the step, bloom is on above low; the terrain's pixel error falls and
    /// the contact shadows' samples rise with it), and the window manager.
    /// </summary>
    private static void GraphicsSettings(GameObject gameObject)
    {
        GraphicsManager manager = gameObject.AddComponent<GraphicsManager>();
        manager.Desktop_GraphicsProfilesAssetReference = new AssetReferenceT<GraphicsProfile>(GraphicsProfileKey);
        foreach (GraphicsProfile.Quality4Steps step in System.Enum.GetValues(typeof(GraphicsProfile.Quality4Steps)))
        {
            GraphicsProfile profile = ScriptableObject.CreateInstance<GraphicsProfile>();
            profile.terrainQuality = profile.contactShadowQuality = step;
            profile.aliasingMethod = (GraphicsProfile.QualityOff3Steps)step;
            profile.enableBloom = step != GraphicsProfile.Quality4Steps.Low;
            manager.profiles.Add(profile);
            GraphicsPreset preset = ScriptableObject.CreateInstance<GraphicsPreset>();
            preset.polycount = 20 - 5 * (int)step;
            preset.shadowSamples = 8 + 8 * (int)step;
            manager.presets.Add(preset);
        }
        gameObject.AddComponent<WindowManager>();
    }

    public const string GraphicsProfileKey = "Graphics Profile Desktop";

    /// <summary>The input manager, with its bindings manager and the UI input module's action adapter.</summary>
    private static void InputManagerOn(GameObject gameObject)
    {
        gameObject.AddComponent<InputManager>();
        gameObject.AddComponent<BindingsManager>();
        gameObject.AddComponent<InControl.InputModuleActionAdapter>();
    }

    /// <summary>The campaign's additive scenes (AddressableSceneList), loaded by UILoadingStreamer.</summary>
    public static readonly string[] AdditiveScenes =
    {
        "Audio", "MainStreet", "PostOffice", "VideoRentalStore", "GeneralStore", "Residentials", "WalnutDrive",
        "GasStation", "BearCreek", "LakeviewBlvd", "Motel", "Diner", "Farm", "Campground", "Forest", "Road",
        "Terrain", "Cabins", "Lighting", "GhostBlasterGame", "AI", "CityApartment"
    };

    public const string ClassicPlayerKey = "Player Classic";
    public const string SegrPlayerKey = "Player Segr";
    public const string QuestIconKey = "Quest Icons/Quest.png";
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
        // The control sprites (ControllerImageLibrary): keys, and the controllers' action buttons.
        foreach (string key in new[] { "E", "F", "M", "Escape", "Tab", "X" })
            Addressables.Register(LakeAddressableExtensions.LABEL_BUTTON_IMAGES, NamedSprite(key));
        foreach (string label in new[] { "Xbox", "Playstation" })
        {
            Sprite sprite = NamedSprite("Action1");
            Addressables.Register(LakeAddressableExtensions.LABEL_BUTTON_IMAGES, sprite);
            Addressables.Register(label, sprite);
        }
        Addressables.Register(ClassicDialogueKey, ScriptableObject.CreateInstance<DialogueDatabase>());
        Addressables.Register(SegrDialogueKey, ScriptableObject.CreateInstance<DialogueDatabase>());
        Addressables.Register(GhostBlasterGameKey, GhostBlasterGamePrefab());
        // The quest icons that dialogue scripts and the day's quests put on the map.
        Addressables.Register(QuestIconKey, new Texture2D(32, 32) { name = "Quest" });
        // The font settings of each language the settings offer, with the culture it formats in.
        foreach (string language in Languages)
        {
            LocalizedFontSettings fonts = ScriptableObject.CreateInstance<LocalizedFontSettings>();
            fonts.CountryCode = language;
            fonts.CultureCode = language == "en" ? null : language + "-" + language.ToUpperInvariant();
            fonts.UIFontAsset = ScriptableObject.CreateInstance<TMP_FontAsset>();
            fonts.DropShadowFontAsset = ScriptableObject.CreateInstance<TMP_FontAsset>();
            fonts.OutlineFontAsset = ScriptableObject.CreateInstance<TMP_FontAsset>();
            Addressables.Register(FontSettingsKey + language, fonts);
        }
        Addressables.Register(GraphicsProfileKey, ScriptableObject.CreateInstance<GraphicsProfile>());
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
        SceneManager.LoadScene(Boot);
        if (!RunUntil(() => SceneManager.GetActiveScene().name == MainMenu && DataManager.savesReady, maxFrames))
            return false;
        Engine.Run(3);
        return true;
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
        player.tag = "Player";
        // No solver holds the player up on the ground here, so its height is kept fixed.
        player.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
        player.AddComponent<CapsuleCollider>();
        player.AddComponent<NavMeshAgent>();
        player.AddComponent<NavMeshObstacle>();
        GameObject model = Child(player.transform, "Model");
        Animator animator = model.AddComponent<Animator>();
        animator.runtimeAnimatorController = PlayerClips();
        PlayerMovementController movement = player.AddComponent<PlayerMovementController>();
        // The prefab's pace: walking settles at about 1.4 m/s, sprinting (1.4 times the push) at 2.
        movement.Acceleration = 18f;
        movement.Friction = 10f;
        movement.PlayerModel = model.transform;
        movement.PlayerAnimator = animator;
        PlayerAnimationController animation = model.AddComponent<PlayerAnimationController>();
        // The player's conversation cameras (over the shoulder and close-up), idle at priority 0.
        animation.CameraPlayerOTS = ConversationCamera(model.transform, "Player OTS Camera");
        animation.CameraPlayerCloseup = ConversationCamera(model.transform, "Player Closeup Camera");
        movement.ConversationCameras = new[] { animation.CameraPlayerOTS, animation.CameraPlayerCloseup };
        animation.CameraLookTarget = Child(model.transform, "CameraLookTarget");
        animation.MailBag = Child(model.transform, "MailBag");
        animation.LetterParent = Child(model.transform, "LetterParent");
        animation.PackageParent = Child(model.transform, "PackageParent");
        animation.MovieboxParent = Child(model.transform, "MovieboxParent");
        player.AddComponent<Character>();
        // The head look, which the arcade turns to its screen.
        model.AddComponent<HeadLookController>();
        SetField(model.AddComponent<HeadLookControllerExtension>(), "unallowedAnimationStates", new string[0]);
        // The photo camera's point of view, at eye height.
        Child(model.transform, "Photo Camera POV").AddComponent<PhotoCameraPlayerPOV>().transform.localPosition = new Vector3(0f, 1.6f, 0f);
        return player;
    }

    /// <summary>
    /// The player's animator controller, with the clips whose events the player's scripts wait
    /// for: pulling the cargo door up (the door opens, then the carousel takes input) and down (it
    /// closes), and ringing or knocking at a door (the resident answers at the end).
    /// </summary>
    private static RuntimeAnimatorController PlayerClips()
    {
        return Controller(
            ("PullUp", true, Clip("PullUp", 1.2f, ("AnimateCargoOpen", 0.5f), ("AnimateCargoOpenDone", 1.2f))),
            ("PullDown", true, Clip("PullDown", 1f, ("AnimateCargoClose", 1f))),
            ("RingDoorbell", true, Clip("RingDoorbell", 1.5f, ("AnimateRingDoorbellDone", 1.5f))),
            ("KnockOnDoor", true, Clip("KnockOnDoor", 1.5f, ("AnimateRingDoorbellDone", 1.5f))));
    }

    /// <summary>
    /// An animator controller whose states each play the clip of their name, entered when their
    /// trigger is set or their bool changes to the value given.
    /// </summary>
    private static RuntimeAnimatorController Controller(params (string parameter, bool value, AnimationClip clip)[] states)
    {
        RuntimeAnimatorController controller = new RuntimeAnimatorController();
        controller.clips = System.Array.ConvertAll(states, state => state.clip);
        controller.transitions = System.Array.ConvertAll(states, state => (state.parameter, state.value, state.clip.name));
        return controller;
    }

    /// <summary>A clip of the given length whose events send their messages at their times.</summary>
    private static AnimationClip Clip(string name, float length, params (string function, float time)[] events)
    {
        AnimationClip clip = new AnimationClip { name = name, length = length };
        clip.events = System.Array.ConvertAll(events, e => new AnimationEvent { functionName = e.function, time = e.time });
        return clip;
    }

    private static Sprite NamedSprite(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }

    private static CinemachineVirtualCamera ConversationCamera(Transform parent, string name)
    {
        CinemachineVirtualCamera camera = Child(parent, name).AddComponent<CinemachineVirtualCamera>();
        camera.Priority = 0;
        camera.gameObject.AddComponent<CinemachineTransposer>();
        camera.gameObject.AddComponent<CinemachineComposer>();
        return camera;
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
        // The game's dialogue settings never force a menu for a single response.
        dialogueController.displaySettings.inputSettings.alwaysForceResponseMenu = false;
        dialogue.AddComponent<DialogueSystemEvents>();
        // Interactables find the game's manager by this object's name.
        CustomDialogueManager customDialogue = Object3D("Custom Dialogue Manager").AddComponent<CustomDialogueManager>();
        customDialogue.classicDialogueDatabase = new AssetReference(ClassicDialogueKey);
        customDialogue.dlcDialogueDatabase = new AssetReference(SegrDialogueKey);
        Canvas dialogueCanvas = Add<Canvas>("Dialogue Canvas");
        // The dialogue UI on its canvas, which credits shown during a conversation move aside.
        dialogueController.displaySettings.dialogueUI = Add<StandardDialogueUI>("Dialogue UI", dialogueCanvas.transform).gameObject;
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
        // The photo camera moves the main camera; the player's POV finds it when the player spawns.
        PhotoCamera photoCamera = cameraObject.AddComponent<PhotoCamera>();

        GameObject fmodListener = Object3D("FMOD Listener", cameraObject.transform);
        fmodListener.SetActive(false);

        // The truck: the driven vehicle and the static one parked while on foot.
        GameObject truck = Object3D("MailTruck", world);
        // Tagged as the player: while driving, the truck is what enters the speed areas and the
        // dialogue and autopilot triggers, which all check the Player tag.
        truck.tag = "Player";
        // On the Vehicle layer, which the street triggers look for.
        truck.layer = LayerMask.NameToLayer("Vehicle");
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
        // The scene holds the clock unpaused: no script lifts the forced pause on a game's first
        // day (the intro day, an endless game's first workday), only after a day has ended.
        time.ForcedPause = false;
        PlayerManager player = Object3D("PlayerManager").AddComponent<PlayerManager>();
        CameraManager cameras = cameraObject.AddComponent<CameraManager>();
        CharacterManager characters = Object3D("CharacterManager").AddComponent<CharacterManager>();
        characters.ObjectManager = characters.gameObject.AddComponent<Lake.CharacterObjectManager>();
        // The props that dialogue scripts put in characters' hands.
        GameObject cup = Engine.NewPrefab("Coffee Cup");
        cup.AddComponent<CharacterObject>().objectName = "Coffee Cup";
        characters.ObjectManager.ItemPrefabs.Add(cup.GetComponent<CharacterObject>());
        GameObject receiver = Engine.NewPrefab("Phone Receiver");
        receiver.AddComponent<CharacterObject>().objectName = "Phone Receiver";
        characters.ObjectManager.ItemPrefabs.Add(receiver.GetComponent<CharacterObject>());
        FlowHandler flow = Object3D("FlowHandler").AddComponent<FlowHandler>();
        Object3D("ObjectPoolManager").AddComponent<ObjectPoolManager>();
        // Marks the build neither demo nor playtest in the dialogue database.
        Object3D("BuildManager").AddComponent<BuildManager>();

        GameObject inputPrefab = Engine.NewPrefab("InputManager");
        InputManagerOn(inputPrefab);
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
        pauseListener.OnResume.AddListener(user => game.PopupConfirmQuit.SetActive(false));
        game.LoadGameButton = Add<Button>("Load Game Button", game.PauseMenu.transform);
        game.PopupConfirmQuit = Hidden("Popup Confirm Quit", hud.transform);
        game.ConfirmQuitText = Add<TextMeshProUGUI>("Confirm Quit Text", game.PopupConfirmQuit.transform);
        game.PopupLoadGame = Hidden("Popup Load Game", hud.transform);
        game.LoadGameMenu = Hidden("Load Game Menu", hud.transform);
        game.SettingsMenu = Settings(hud.transform, game.PauseMenu, "Settings Button", out _);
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
        // The HUD clock, which the Time Display setting shows.
        PlayerPrefShowElement clock = Add<PlayerPrefShowElement>("Clock", hud.transform);
        SetField(clock, "settingsString", "TimeDisplay");
        SetField(clock, "defaultValue", 0);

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

        // The truck's cargo inventory (its parcel carousel), on the parked truck whose cargo door shows it.
        WorldSpaceMailTruckInventory inventory = Object3D("Mail Truck Inventory", truckStatic.transform).AddComponent<WorldSpaceMailTruckInventory>();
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
        // The pickup, store and close prompts' button images.
        inventory.UIInteractionImages = new[] { Add<Image>("Pickup Image", inventory.UserInterfaceRoot.transform), Add<Image>("Store Image", inventory.UserInterfaceRoot.transform), Add<Image>("Close Image", inventory.UserInterfaceRoot.transform) };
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
        // The agenda, closed: its week pages fill once the dialogue database is ready.
        PlayerAgenda agenda = Add<PlayerAgenda>("Agenda", hud.transform);
        agenda.gameObject.AddComponent<Animator>();
        AgendaPages(agenda, dialogue.GetComponent<DialogueSystemEvents>());
        UserInterfaceManager prompts = Add<UserInterfaceManager>("Interaction Prompts", hud.transform);
        prompts.elementsGroup = prompts.gameObject.AddComponent<CanvasGroup>();
        prompts.OptionPositive = Prompt("Option Positive", prompts.transform);
        prompts.OptionNegative = Prompt("Option Negative", prompts.transform);
        prompts.TutorialUI = Hidden("Tutorial", prompts.transform);
        prompts.TutorialImage = Add<Image>("Image", prompts.TutorialUI.transform);
        prompts.TutorialText = Add<TextMeshProUGUI>("Text", prompts.TutorialUI.transform);

        UILoadingStreamer loadingScreen = Add<UILoadingStreamer>("Loading Screen", hud.transform);
        // The VCAs are muted while the loading screen shows and fade back as it hides.
        loadingScreen.gameObject.AddComponent<LoadingVCAMute>();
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
        // Its Body stage, which the camera zones read from the camera they leave: a transposer,
        // off, as the camera's controller places it.
        playerCamera.gameObject.AddComponent<CinemachineTransposer>().enabled = false;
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
        map.QuestMinimapIconPrefab = MinimapIconPrefab("Quest Icon Minimap");
        // The flag that the autopilot's destination icon shows while the truck drives there.
        foreach (GameObject destination in new[] { map.PostOfficePrefab, map.TravelIconPrefab })
            destination.GetComponent<MapIconController>().Flag = Hidden("Flag", destination.transform);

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
        // The player's marker is a sprite at the centre of the minimap, which follows the player.
        minimap.PlayerIcon = Object3D("Player Icon", minimap.transform);
        minimap.PlayerIcon.AddComponent<SpriteRenderer>();
        minimap.ImageToggleRotation = Add<Image>("Toggle Rotation", minimap.Panel.transform);
        minimap.ImageZoomIn = Add<Image>("Zoom In", minimap.Panel.transform);
        minimap.ImageZoomOut = Add<Image>("Zoom Out", minimap.Panel.transform);
        minimap.StreetNameText = Add<TextMeshProUGUI>("Street Name", minimap.Panel.transform);
        minimap.StreetNameTextLocalizer = minimap.StreetNameText.gameObject.AddComponent<LocalizeUI>();
        MinimapWaypoint waypoints = Object3D("Minimap Waypoint").AddComponent<MinimapWaypoint>();
        waypoints.Minimap = minimap;
        waypoints.minimapWaypoint = Object3D("Waypoint Icon", waypoints.transform).AddComponent<SpriteRenderer>();
        // The shared pin sprites: on the minimap, and pinned to its edge when out of range.
        waypoints.IconInRange = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        waypoints.IconOutOfRange = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

        GameObject postOffice = Object3D("Post Office Waypoint", world);
        player.postoffice = postOffice.AddComponent<PostOfficeWaypoint>();
        player.postoffice.Icon = postOffice.AddComponent<SpriteRenderer>();
        player.postoffice.Waypoint = postOffice;
        player.postoffice.scaling = postOffice.AddComponent<MinimapIconScaling>();
        DayFlow(game, player, characters, endDay, postOffice, hud.transform);

        PhotoCameraInterface(photoCamera, hud.transform);
        PhotoSelection(dialogueCanvas.transform);
        // The HUD's event system, which the arcade swaps for its own while it is played, and the
        // interiors' doors.
        Add<EventSystem>("EventSystem", hud.transform);
        Object3D("DoorManager").AddComponent<DoorManager>();
        DialogueInterface(customDialogue, characters, dialogueCanvas.transform);
        Object3D("InteractableManager").AddComponent<InteractableManager>();
        OnFootAndDriving(game, player, vehicle, truckStatic, world, hud.transform);
        DeveloperAndAtmos(game, cameraObject, hud.transform);
        PauseMenuButtons(game);
        EndGameCredits(game, hud.transform);
        GraphicsQuality(cameraObject);
    }

    /// <summary>
    /// The pause menu's Load Game browser: a save browser like the menu's on "Load Game Menu",
    /// shown in the pause menu's place and refreshed as it opens (its cards drop their clicks
    /// while hidden), whose chosen save "Popup Load Game" confirms or cancels, and whose Back
    /// button (also on Escape and the controller's Back) shows the pause menu again. Then the
    /// quit buttons: Quit To Menu opens the confirm popup, whose confirm quits to the menu and whose
    /// cancel (or resuming the game) closes it, and Quit To Desktop ends the run.
    /// </summary>
    private static void PauseMenuButtons(GameManager game)
    {
        UILoadingManager loading = SaveBrowser(game.LoadGameMenu, game.PopupLoadGame, Add<RectTransform>("Load Game Buttons Bottom", game.LoadGameMenu.transform).gameObject);
        game.LoadGameButton.onClick.AddListener(() => { game.PauseMenu.SetActive(false); game.LoadGameMenu.SetActive(true); loading.OpenLoadGame(); });
        Button back = Add<Button>("Back Button", loading.LoadGameButtonsButtom.transform);
        back.onClick.AddListener(() => { game.LoadGameMenu.SetActive(false); game.PauseMenu.SetActive(true); });
        UIHotkeyAdapter hotkey = back.gameObject.AddComponent<UIHotkeyAdapter>();
        hotkey.supportKeyboard = true;
        hotkey.key = KeyCode.Escape;
        hotkey.supportDevice = true;
        hotkey.controlType = InControl.InputControlType.ActionRight;
        Add<Button>("Confirm Load Button", game.PopupLoadGame.transform).onClick.AddListener(loading.ConfirmLoad);
        Add<Button>("Cancel Load Button", game.PopupLoadGame.transform).onClick.AddListener(loading.ClosePopupConfirmLoad);

        Add<Button>("Quit To Menu Button", game.PauseMenu.transform).onClick.AddListener(game.OpenConfirmQuitPopup);
        Add<Button>("Confirm Quit Button", game.PopupConfirmQuit.transform).onClick.AddListener(game.QuitToMenu);
        Add<Button>("Cancel Quit Button", game.PopupConfirmQuit.transform).onClick.AddListener(() => game.PopupConfirmQuit.SetActive(false));
        Add<Button>("Quit To Desktop Button", game.PauseMenu.transform).onClick.AddListener(game.QuitToDesktop);
    }

    /// <summary>
    /// The end-game credits (GameManager.Credits of both campaigns), hidden until the story's end
    /// shows them: their Back button, shown after 30 s, fades out to the menu. Their start stops
    /// the diner's radio.
    /// </summary>
    private static void EndGameCredits(GameManager game, Transform hud)
    {
        CreditsManager credits = Credits("End Game Credits", hud);
        credits.EndGameVersion = true;
        credits.BackButton.onClick.AddListener(game.QuitToMenuCredits);
        game.Credits.SetValue(credits, Campaign.Classic);
        game.Credits.SetValue(credits, Campaign.SeasonsGreetings);
        GameObject radio = Object3D("Diner Radio");
        radio.AddComponent<StudioEventEmitter>().EventReference = RuntimeManager.PathToEventReference("event:/music/diner_radio");
        radio.AddComponent<DinerRadio>();
    }

    /// <summary>
    /// The graphics quality's listeners: the main camera's (antialiasing, contact shadows, far
    /// clip) and the post-processing volume's (bloom).
    /// </summary>
    private static void GraphicsQuality(GameObject cameraObject)
    {
        CameraQuality camera = cameraObject.AddComponent<CameraQuality>();
        camera.camera = cameraObject.GetComponent<Camera>();
        camera.postProcessLayer = cameraObject.AddComponent<PostProcessLayer>();
        camera.contactShadows = cameraObject.AddComponent<NGSS_ContactShadows>();

        PostProcessVolume volume = Object3D("Post Processing").AddComponent<PostProcessVolume>();
        volume.sharedProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
        volume.sharedProfile.AddSettings<Bloom>();
        volume.gameObject.AddComponent<PostProcessingQuality>();
    }

    /// <summary>The terrain, whose pixel error follows the terrain quality.</summary>
    private static void BuildTerrain()
    {
        Terrain terrain = Object3D("Terrain").AddComponent<Terrain>();
        terrain.gameObject.AddComponent<TerrainQuality>().terrain = terrain;
    }

    /// <summary>
    /// The sky (Atmos: clock, season, weather with its named keyframes, lights), the photo-mode
    /// camera on the main camera (off until switched on), the intro's director (inactive until
    /// the prologue ends), achievements, the developer window and the publisher menu (hidden, with
    /// its jump to Beth Parker's chat).
    /// </summary>
    private static void DeveloperAndAtmos(GameManager game, GameObject cameraObject, Transform hud)
    {
        GameObject atmos = Object3D("Atmos");
        atmos.AddComponent<Atmos.TimeController>();
        Atmos.SeasonController season = atmos.AddComponent<Atmos.SeasonController>();
        Atmos.WeatherController weather = atmos.AddComponent<Atmos.WeatherController>();
        weather.seasonController = season;
        weather.rainDropsFX = Object3D("Rain", atmos.transform).AddComponent<ParticleSystem>();
        Sky(atmos);
        weather.settings = ScriptableObject.CreateInstance<Atmos.WeatherSettings>();
        string[] weathers = { "Sunny", "Cloudy", "Overcast", "Drizzle", "Rainy", "Heavy Rain", "Storm", "Thunderstorm" };
        for (int i = 0; i < weathers.Length; i++)
            weather.settings.keyframes.Add(new Atmos.WeatherSettings.Keyframe { name = weathers[i], position = i / 7f });
        atmos.AddComponent<Atmos.LightController>().enableLights = true;

        PhotoModeCamera photoMode = cameraObject.AddComponent<PhotoModeCamera>();
        photoMode.cam = cameraObject.GetComponent<Camera>();
        photoMode.enabled = false;

        Intro(game, hud.transform);

        GameObject achievements = Object3D("Achievements");
        achievements.AddComponent<Achievements>();
        achievements.AddComponent<StatsHandler>();

        // The truck's autopilot driver, off until the autopilot takes the wheel; the truck's
        // engine sounds through it while it drives.
        PlayerAutoPilot autoPilot = game.VehicleController.gameObject.AddComponent<PlayerAutoPilot>();
        autoPilot.EngineEventReference = RuntimeManager.PathToEventReference("event:/vehicles/truck_engine");
        autoPilot.enabled = false;
        TruckWheelsAndAudio(game.VehicleController, cameraObject.GetComponent<Camera>());
        Object3D("DeveloperTools").AddComponent<DeveloperTools>();
        PublisherMenu publisher = Object3D("PublisherMenu").AddComponent<PublisherMenu>();
        publisher.Container = Hidden("Publisher Menu", hud);
        publisher.curtain = Hidden("Publisher Curtain", hud);
        // A jump for each conversation teleport the world holds ("conversation, day"): Beth Parker's chat.
        string jump = "Beth Parker Chat, " + BethChatDay;
        ConversationTeleportButtonID id = Add<ConversationTeleportButtonID>(jump, publisher.Container.transform);
        id.input = jump;
        publisher.Buttons.Add(id);
        id.gameObject.AddComponent<Button>().onClick.AddListener(() => publisher.TeleportToConversation(jump));
    }

    /// <summary>
    /// The driven truck's wheels, the rear pair driven, on which DetectStuckTruck sees the truck
    /// stand; and its sound (engine, road surface, start, stop and horn), on the truck itself:
    /// before the game has started and with the player out, it switches the truck off, and getting
    /// in switches it on.
    /// </summary>
    private static void TruckWheelsAndAudio(EVP.VehicleController vehicle, Camera camera)
    {
        var wheels = new List<EVP.Wheel>();
        foreach (Vector3 position in new[] { new Vector3(-0.9f, 0.5f, 1.6f), new Vector3(0.9f, 0.5f, 1.6f), new Vector3(-0.9f, 0.5f, -1.6f), new Vector3(0.9f, 0.5f, -1.6f) })
        {
            GameObject wheel = Object3D("Wheel", vehicle.transform);
            wheel.transform.localPosition = position;
            wheels.Add(new EVP.Wheel { wheelCollider = wheel.AddComponent<WheelCollider>(), wheelTransform = wheel.transform, steer = position.z > 0f, drive = position.z < 0f });
        }
        vehicle.wheels = wheels.ToArray();

        VehicleAudioControllerFMOD audio = vehicle.gameObject.AddComponent<VehicleAudioControllerFMOD>();
        audio.VehicleAudioEventReference = RuntimeManager.PathToEventReference("event:/vehicles/truck_engine");
        audio.VehicleSurfaceEventReference = new CampaignDependentReference<EventReference>();
        audio.VehicleSurfaceEventReference.SetValue(RuntimeManager.PathToEventReference("event:/vehicles/truck_surface"), Campaign.Classic);
        audio.VehicleSurfaceEventReference.SetValue(RuntimeManager.PathToEventReference("event:/vehicles/truck_surface"), Campaign.SeasonsGreetings);
        audio.EngineStartEventReference = RuntimeManager.PathToEventReference("event:/vehicles/truck_start");
        audio.EngineStopEventReference = RuntimeManager.PathToEventReference("event:/vehicles/truck_stop");
        audio.HornEventReference = RuntimeManager.PathToEventReference("event:/vehicles/truck_horn");
        audio.OldHornEventReference = RuntimeManager.PathToEventReference("event:/vehicles/truck_horn_old");
        audio.LoadFadeTime = 0.5f;
        audio.LoadCurveDown = AnimationCurve.Linear(0f, -1f, 1f, 0f);
        audio.LoadCurveUp = AnimationCurve.Linear(0f, 1f, 1f, 0f);
        audio.ShiftClutchCurve = AnimationCurve.Linear(0f, 100f, 1f, 0f);
        // The engine's filter follows the angle between the truck and the camera.
        audio.Camera = camera;
    }

    /// <summary>
    /// The ground, the driven truck's input, the parked truck's door, the
    /// autopilot and the map.
    /// </summary>
    private static void OnFootAndDriving(GameManager game, PlayerManager player, EVP.VehicleController vehicle, GameObject truckStatic, Transform world, Transform hud)
    {
        // The truck stands parked where the scene puts it, away from the origin (a truck at the
        // origin counts as never placed): on Main Street, where an endless game starts.
        vehicle.transform.position = truckStatic.transform.position = TruckPosition;
        BoxCollider ground = Object3D("Ground", world).AddComponent<BoxCollider>();
        ground.center = new Vector3(0f, -0.5f, 0f);
        ground.size = new Vector3(400f, 1f, 400f);
        BoxCollider street = Object3D("Ground Main Street", world).AddComponent<BoxCollider>();
        street.center = EndlessStartPosition + new Vector3(0f, -0.5f, 0f);
        street.size = new Vector3(60f, 1f, 60f);

        VehicleInputHandler input = vehicle.gameObject.AddComponent<VehicleInputHandler>();
        input.target = vehicle;
        input.SteerInputCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        vehicle.gameObject.AddComponent<NavMeshObstacle>();

        Transform door = Object3D("Door", truckStatic.transform).transform;
        door.localPosition = new Vector3(-1.5f, 0f, 0f);
        door.gameObject.layer = 2; // Ignore Raycast: the ground checks pass through trigger volumes
        SphereCollider doorTrigger = door.gameObject.AddComponent<SphereCollider>();
        doorTrigger.isTrigger = true;
        doorTrigger.radius = 1f;
        door.gameObject.AddComponent<PlayerInteractable>().PlayerTarget = Object3D("PlayerTarget", door).transform;
        door.gameObject.AddComponent<VanTransitionTrigger>();
        CargoDoorAtTheBack(player, truckStatic);
        BenchAndHazards(player, world);
        HouseAndMailbox(world);

        Object3D("AutoPilotManager").AddComponent<AutoPilotManager>();

        // The map: its animator plays the show and hide clips, whose events AnimationEvents receives.
        MapBehaviour map = Add<Animator>("Map", hud).gameObject.AddComponent<MapBehaviour>();
        map.MapAnimator = map.GetComponent<Animator>();
        // Its clips play on while the open map pauses the game.
        map.MapAnimator.updateMode = AnimatorUpdateMode.UnscaledTime;
        map.MapAnimator.runtimeAnimatorController = Controller(
            ("Open", true, Clip("Show", 0.5f, ("OnStartMapShow", 0f), ("OnMapShown", 0.5f))),
            ("Open", false, Clip("Hide", 0.5f, ("OnStartHidding", 0f), ("OnMapHidden", 0.5f))));
        map.LoadingObject = Add<RectTransform>("Loading", map.transform).gameObject;
        map.MapController = Add<MapController>("MapController", map.transform);
        map.MapController.Cursor = Add<Image>("Cursor", map.MapController.transform);
        map.MapController.MapImage = Add<Image>("MapImage", Add<RectTransform>("Content", map.MapController.transform));
        map.MapController.CanvasGroup = map.MapController.gameObject.AddComponent<CanvasGroup>();
        SetField(map.gameObject.AddComponent<AnimationEvents>(), "mapController", map.MapController);
        SetField(map, "blurPostProcessing", Object3D("Blur", map.transform));
        SetField(map, "openDeliveryListUI", Add<RectTransform>("Open List", map.transform).gameObject);
        SetField(map, "closeDeliveryListUI", Add<RectTransform>("Close List", map.transform).gameObject);
        SetField(map, "closeMapUI", Add<RectTransform>("Close Map", map.transform).gameObject);
        SetField(map, "openDeliveryListImage", Add<Image>("Open List Image", map.transform));
        SetField(map, "closeDeliveryListImage", Add<Image>("Close List Image", map.transform));
        SetField(map, "closeMapImage", Add<Image>("Close Map Image", map.transform));
        MapView(map.MapController, world);
    }

    /// <summary>Where an endless game puts the player (GameManager's ENDLESS_MODE_PLAYER_START_POSITION).</summary>
    public static readonly Vector3 EndlessStartPosition = new Vector3(-5.083526f, 25.65f, 644.2092f);
    public static readonly Vector3 TruckPosition = new Vector3(0f, 25.65f, 650f);
    public static readonly Vector3 BenchPosition = new Vector3(10f, 0f, -10f);
    public static readonly Vector3 WaterPosition = new Vector3(60f, 0f, -60f);
    public static readonly Vector3 RespawnPosition = new Vector3(40f, 0f, -40f);
    public static readonly Vector3 WorldEndPosition = new Vector3(0f, 0f, -190f);

    /// <summary>
    /// A bench to sit on; the lake's water, which puts a truck driven into it back at the
    /// nearest respawn teleport; and the world's edge to the south: a musing trigger, then the
    /// teleport trigger that puts the player back at the edge's teleport.
    /// </summary>
    private static void BenchAndHazards(PlayerManager player, Transform world)
    {
        GameObject bench = Object3D("Bench", world);
        bench.SetActive(false);
        bench.transform.position = BenchPosition;
        bench.layer = 2; // Ignore Raycast, as the truck's doors
        SphereCollider seat = bench.AddComponent<SphereCollider>();
        seat.isTrigger = true;
        seat.radius = 2f;
        bench.AddComponent<PlayerInteractable>().PlayerTarget = Object3D("PlayerTarget", bench.transform).transform;
        bench.GetComponent<PlayerInteractable>().PlayerTarget.localPosition = new Vector3(0f, 0f, 1f);
        bench.AddComponent<BenchHandler>();
        bench.SetActive(true);

        GameObject water = Object3D("Lake Water", world);
        water.transform.position = WaterPosition;
        water.layer = 4; // Water
        water.AddComponent<BoxCollider>().size = new Vector3(10f, 4f, 10f);
        water.AddComponent<WaterCollisionHandler>().mask = LayerMask.GetMask("Default", "Vehicle");
        PlayerTeleport respawn = Object3D("Respawn Lake", world).AddComponent<PlayerTeleport>();
        respawn.transform.position = RespawnPosition;
        player.RespawnTeleports = new List<PlayerTeleport> { respawn };

        GameObject edge = Object3D("World End South", world);
        edge.SetActive(false);
        edge.transform.position = WorldEndPosition;
        WorldEnd end = edge.AddComponent<WorldEnd>();
        end.musing_key = "Musing Lake View";
        end.Teleport = Object3D("World End Teleport", edge.transform).AddComponent<PlayerTeleport>();
        end.Teleport.transform.localPosition = new Vector3(0f, 0f, 30f);
        end.MusingTrigger = EdgeTrigger(edge.transform, WorldEndTrigger.Type.Musing, 10f);
        end.TeleportColliders = new Collider[] { EdgeTrigger(edge.transform, WorldEndTrigger.Type.Teleport, 0f) };
        end.TeleportTrigger = end.TeleportColliders[0].transform;
        edge.SetActive(true);
    }

    public static readonly Vector3 HouseDoorPosition = new Vector3(-20f, 0f, 0f);
    public static readonly Vector3 InteriorDoorPosition = new Vector3(-150f, 0f, 150f);
    public static readonly Vector3 MailboxPosition = new Vector3(20f, 0f, 0f);

    /// <summary>
    /// A house whose front door leads into its interior (the pair of doors DoorManager joins by
    /// the interior's name, each with the spot the player is put at coming through the other),
    /// and an old mailbox to inspect.
    /// </summary>
    private static void HouseAndMailbox(Transform world)
    {
        foreach (bool inside in new[] { false, true })
        {
            GameObject door = Object3D(inside ? "House Interior Door" : "House Door", world);
            door.SetActive(false);
            door.transform.position = inside ? InteriorDoorPosition : HouseDoorPosition;
            door.layer = 2; // Ignore Raycast, as the truck's doors
            door.AddComponent<SphereCollider>().isTrigger = true;
            InteractableDoor doorway = door.AddComponent<InteractableDoor>();
            doorway.inside = inside;
            doorway.interiorName = "Parker House";
            doorway.teleportLocation = Object3D("Arrival", door.transform);
            doorway.teleportLocation.transform.localPosition = new Vector3(0f, 0f, inside ? 3f : -3f);
            door.SetActive(true);
        }

        GameObject mailbox = Object3D("Old Mailbox", world);
        mailbox.SetActive(false);
        mailbox.transform.position = MailboxPosition;
        mailbox.layer = 2;
        SphereCollider range = mailbox.AddComponent<SphereCollider>();
        range.isTrigger = true;
        range.radius = 2f;
        mailbox.AddComponent<PlayerInteractable>().PlayerTarget = Object3D("PlayerTarget", mailbox.transform).transform;
        mailbox.GetComponent<PlayerInteractable>().PlayerTarget.localPosition = new Vector3(0f, 0f, 1f);
        mailbox.AddComponent<ItemInteractable>().Key = "Item Old Mailbox";
        ItemHandler item = mailbox.AddComponent<ItemHandler>();
        item.currentActionState = ItemHandler.ItemAction.Inspect;
        item.InteractionText = "Look at mailbox";
        mailbox.SetActive(true);
    }

    private static Collider EdgeTrigger(Transform edge, WorldEndTrigger.Type type, float north)
    {
        GameObject trigger = Object3D("World End " + type, edge);
        trigger.transform.localPosition = new Vector3(0f, 0f, north);
        trigger.layer = 2; // Ignore Raycast: the ground checks pass through trigger volumes
        BoxCollider box = trigger.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(400f, 4f, 4f);
        trigger.AddComponent<WorldEndTrigger>().type = type;
        return box;
    }

    public static readonly Vector3 FastTravelPointPosition = new Vector3(300f, 0f, -250f);

    /// <summary>
    /// The map's view: a 1920×1080 scroll view over the map image, which zooms through three
    /// levels; the icons and the cursor sit on the image, hit-tested by the view's raycaster; the
    /// minimap's icons for points of interest; and the Diner, a fast-travel point that entering
    /// discovers.
    /// </summary>
    private static void MapView(MapController view, Transform world)
    {
        view.gameObject.AddComponent<Canvas>();
        view.AspectRatioFitter = view.gameObject.AddComponent<AspectRatioFitter>();
        view.ScrollRectTransform = view.GetComponent<RectTransform>();
        view.ScrollRectTransform.sizeDelta = new Vector2(1920f, 1080f);
        view.Content = view.MapImage.transform.parent.GetComponent<RectTransform>();
        view.ScrollRect = view.gameObject.AddComponent<MapScrollRect>();
        view.ScrollRect.content = view.Content;
        view.ScrollRect.normalizedPosition = new Vector2(0.5f, 0.5f);
        System.Type lerpInfo = typeof(MapController).GetNestedType("MapLerpInfo", System.Reflection.BindingFlags.NonPublic);
        System.Array levels = System.Array.CreateInstance(lerpInfo, 3);
        for (int i = 0; i < levels.Length; i++)
        {
            object level = System.Activator.CreateInstance(lerpInfo, true);
            SetField(level, "Scale", Vector3.one * (1 << i));
            levels.SetValue(level, i);
        }
        SetField(view, "zoomLevels", levels);
        SetField(view, "LerpZoomDuration", 0.25f);

        MapIconManager icons = Object.FindObjectOfType<MapIconManager>();
        icons.CanvasRaycaster = view.gameObject.AddComponent<GraphicRaycaster>();
        icons.IconLayer = 1 << IconLayer;
        icons.CanvasParent.SetParent(view.MapImage.transform, false);
        icons.CanvasParent.GetComponent<RectTransform>().sizeDelta = Vector2.one * MapIconController.CANVAS_LENGTH;
        icons.ScaleParent = view.Content;
        foreach (MapIconController icon in icons.icons)
            icon.ScaleParent = view.Content;
        icons.Cursor = view.Cursor.rectTransform;
        icons.Cursor.SetParent(icons.CanvasParent, false);
        icons.LocationIconMinimap = MinimapIconPrefab("Location Icon Minimap");
        MinimapWaypoint.Instance.Map = icons;

        GameObject diner = Object3D("Diner", world);
        diner.SetActive(false);
        diner.transform.position = FastTravelPointPosition;
        diner.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 10f);
        diner.AddComponent<PlayerTeleport>();
        diner.AddComponent<FastTravelPoint>().DatabaseTag = "Waypoints.Diner";
        diner.SetActive(true);
    }

    /// <summary>
    /// The parked truck's cargo door: its trigger, the door with its animator and the handler
    /// that opens it. The door's OnOpen shows the truck's inventory (the carousel), as the scene
    /// wires it.
    /// </summary>
    private static void CargoDoorAtTheBack(PlayerManager player, GameObject truckStatic)
    {
        GameObject cargo = Object3D("Cargo Door", truckStatic.transform);
        cargo.SetActive(false);
        cargo.transform.localPosition = new Vector3(0f, 0f, -3f);
        cargo.layer = 2; // Ignore Raycast, as the side door
        SphereCollider trigger = cargo.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        trigger.radius = 1f;
        cargo.AddComponent<PlayerInteractable>().PlayerTarget = Object3D("PlayerTarget", cargo.transform).transform;
        cargo.GetComponent<PlayerInteractable>().PlayerTarget.localPosition = new Vector3(0f, 0f, -1f);
        CargoDoor door = cargo.AddComponent<CargoDoor>();
        door.Animator = cargo.AddComponent<Animator>();
        CargoDoorHandler handler = cargo.AddComponent<CargoDoorHandler>();
        WorldSpaceMailTruckInventory inventory = player.worldSpaceMailTruckInventory;
        handler.UserInterface = inventory;
        inventory.CargoDoorInteractable = handler;
        door.OnOpen.AddListener(inventory.ShowUI);
        cargo.SetActive(true);
    }

    /// <summary>The Addressables key of a language's font settings, followed by the language.</summary>
    public const string FontSettingsKey = "Localized Font Settings ";

    /// <summary>The font manager, with the font settings of each language the settings offer.</summary>
    private static void LocalizedFonts()
    {
        LocalizedFontManager fonts = Object3D("LocalizedFontManager").AddComponent<LocalizedFontManager>();
        var references = typeof(LocalizedFontManager).GetField("fontSettingsAssetReferences", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        foreach (string language in Languages)
        {
            object entry = System.Activator.CreateInstance(references.FieldType.GetGenericArguments()[0], true);
            SetField(entry, "language", language);
            SetField(entry, "localizedFontSettings", new AssetReference(FontSettingsKey + language));
            ((System.Collections.IList)references.GetValue(fonts)).Add(entry);
        }
    }

    /// <summary>
    /// The dialogue's fonts and settings (subtitle, names, responses), the NPC portrait name
    /// that conversation handlers restage, and the date text that scripts show over black
    /// (ShowDateTimeText).
    /// </summary>
    private static void DialogueInterface(CustomDialogueManager customDialogue, CharacterManager characters, Transform dialogueCanvas)
    {
        LocalizedFonts();

        DialogueManagerSettingsManager settings = Object3D("DialogueManagerSettingsManager").AddComponent<DialogueManagerSettingsManager>();
        SetField(settings, "subtitleText", new[] { customDialogue.DialogueText, customDialogue.PlayerSubtitleLine });
        SetField(settings, "characterText", new[] { customDialogue.NPCPortraitName, customDialogue.PlayerPortraitName });
        SetField(settings, "responsesParent", Add<RectTransform>("Responses", dialogueCanvas).transform);
        SetField(settings, "tutorialButtonImage", Add<RectTransform>("Continue Button Image", dialogueCanvas));

        characters.NpcPortraitName = customDialogue.NPCPortraitName;
        characters.NpcPortraitNameLocalizer = customDialogue.NPCPortraitName.gameObject.AddComponent<LocalizeUI>();

        DialogueFadeText dateText = Add<DialogueFadeText>("Date Time Text", dialogueCanvas);
        dateText.Image = Add<Image>("Black", dateText.transform);
        dateText.Image.color = Color.clear;
        dateText.Text = Add<Text>("Text", dateText.transform);
        dateText.Text.color = Color.clear;
    }

    /// <summary>The agenda's week page (hidden until opened): month and week texts and seven days.</summary>
    private static void AgendaPages(PlayerAgenda agenda, DialogueSystemEvents events)
    {
        agenda.DialogueEvents = events;
        agenda.Root = Hidden("Pages", agenda.transform).GetComponent<RectTransform>();
        agenda.TextMonthLeft = Add<TextMeshProUGUI>("Month Left", agenda.Root);
        agenda.TextMonthLeftLocalizer = agenda.TextMonthLeft.gameObject.AddComponent<LocalizeUI>();
        agenda.TextMonthRight = Add<TextMeshProUGUI>("Month Right", agenda.Root);
        agenda.TextMonthRightLocalizer = agenda.TextMonthRight.gameObject.AddComponent<LocalizeUI>();
        agenda.TextWeekNumber = Add<TextMeshProUGUI>("Week Number", agenda.Root);
        agenda.TextWeekNumberLocalizer = agenda.TextWeekNumber.gameObject.AddComponent<LocalizeUI>();
        agenda.AdditionalNotesText = Add<TextMeshProUGUI>("Additional Notes", agenda.Root);
        // The blur behind the open notebook.
        SetField(agenda, "blurPostProcessing", Hidden("Agenda Blur", agenda.transform));
        agenda.UIDays = new UIAgendaDay[7];
        for (int i = 0; i < 7; i++)
        {
            Transform day = Add<RectTransform>("Day " + (i + 1), agenda.Root);
            agenda.UIDays[i] = new UIAgendaDay
            {
                HighlightImage = Add<Image>("Highlight", day),
                TextDayOfTheMonthNumber = Add<TextMeshProUGUI>("Number", day),
                NotesText = Add<TextMeshProUGUI>("Notes", day)
            };
        }
    }

    /// <summary>
    /// The photo camera's depth-of-field volume (off until the camera is taken out), its counter,
    /// focus frame, control tips, shutter and first-use tutorial.
    /// </summary>
    private static void PhotoCameraInterface(PhotoCamera photoCamera, Transform hud)
    {
        PostProcessVolume volume = Object3D("Photo Camera Volume", photoCamera.transform).AddComponent<PostProcessVolume>();
        volume.sharedProfile = ScriptableObject.CreateInstance<PostProcessProfile>();
        volume.gameObject.SetActive(false);
        SetField(photoCamera, "postProcessing", volume);
        GameObject ui = Add<RectTransform>("Photo Camera UI", hud).gameObject;
        SetField(photoCamera, "photoCounter", Add<TextMeshProUGUI>("Photo Counter", ui.transform));
        SetField(photoCamera, "focusArea", Add<Image>("Focus Area", ui.transform).gameObject);
        SetField(photoCamera, "ControlTips", new[] { Hidden("Take Photo Tip", ui.transform), Hidden("Put Away Tip", ui.transform) });
        SetField(photoCamera, "shutterCanvasGroup", Add<CanvasGroup>("Shutter", ui.transform));
        photoCamera.photoCameraText = "Press to take out the photo camera";
        photoCamera.tutorialCanvas = Hidden("Photo Camera Tutorial", hud);
        photoCamera.canvasText = Add<TextMeshProUGUI>("Text", photoCamera.tutorialCanvas.transform);
        photoCamera.canvasTextLocalizer = photoCamera.canvasText.gameObject.AddComponent<LocalizeUI>();
        photoCamera.canvasImage = Add<Image>("Image", photoCamera.tutorialCanvas.transform);
    }

    /// <summary>The dialogue's photo picker (Lua ShowPhotos, PickPhoto), closed.</summary>
    private static void PhotoSelection(Transform dialogueCanvas)
    {
        GameObject root = Hidden("Select Photo", dialogueCanvas);
        SelectPhotoDialogue selection = root.AddComponent<SelectPhotoDialogue>();
        GameObject photo = Engine.NewPrefab("Interface Photo");
        photo.AddComponent<RectTransform>();
        Add<Image>("Photo", photo.transform);
        SetField(selection, "interfaceParcelPrefab", photo);
        GameObject photos = Hidden("Photos", root.transform);
        SetField(selection, "uiHolder", photos);
        SetField(selection, "contentParent", Add<RectTransform>("Content", photos.transform));
        SetField(selection, "selectTooltip", Hidden("Select Tooltip", root.transform));
        SetField(selection, "continueTooltip", Hidden("Continue Tooltip", root.transform));
        SetField(selection, "blurPostProcessing", Hidden("Blur Volume", root.transform));
        SetField(selection, "arrowLeft", Hidden("Arrow Left", root.transform));
        SetField(selection, "arrowRight", Hidden("Arrow Right", root.transform));
        SetField(selection, "positionOffset", new Vector3(300f, 0f, 0f));
        root.SetActive(true);
    }

    /// <summary>
    /// The day's flow: the skip-intro button, the next-day transition and the manager that plays
    /// each story day's start-of-day conversation, the special events (morning, afternoon,
    /// evening hub), the truck's radio and music, the start-of-day spot and world transition at
    /// Bear Creek, the end-of-workday zone at the post office and the button glyph library its
    /// prompt reads.
    /// </summary>
    private static void DayFlow(GameManager game, PlayerManager player, CharacterManager characters, EndDayEvent endDay, GameObject postOffice, Transform hud)
    {
        game.SkipIntroButton.onClick.AddListener(game.SkipIntroToDayTwo);
        Object3D("New Day Transition").AddComponent<NewDayTransition>();
        Object3D("New Day Dialogue Manager").AddComponent<NewDayDialogueManager>();

        GameObject events = Object3D("Special Event Handler");
        events.SetActive(false);
        SpecialEventHandler handler = events.AddComponent<SpecialEventHandler>();
        EventMenu menu = Hidden("Event Menu", hud).AddComponent<EventMenu>();
        menu.gameObject.AddComponent<CanvasGroup>().alpha = 0f;
        // The menu's choice cards: a card prefab (text, button, fade group) laid out in a row.
        SetField(menu, "rootTransform", Add<RectTransform>("Root", menu.transform));
        SetField(menu, "eventRootTransform", Add<HorizontalLayoutGroup>("Cards", menu.transform).GetComponent<RectTransform>());
        SetField(menu, "fadePanel", Add<Image>("Fade Panel", menu.transform));
        SetField(menu, "title", Add<Text>("Title", menu.transform));
        GameObject card = Engine.NewPrefab("Event Card");
        card.AddComponent<RectTransform>();
        EventDisplayScript display = card.AddComponent<EventDisplayScript>();
        display.EventCanvas = card.AddComponent<CanvasGroup>();
        display.Description = Add<Text>("Description", card.transform);
        display.SelectionButton = Add<Button>("Button", card.transform);
        display.SelectionButton.image = display.SelectionButton.gameObject.AddComponent<Image>();
        SetField(menu, "eventPrefab", card);
        EventDialogueReader reader = events.AddComponent<EventDialogueReader>();
        SetField(reader, "eventMenu", menu);
        SetField(handler, "eventReader", reader);
        // The events fade the camera's fade, the cover that their parts wait for.
        handler.fadeCanvas = hud.Find("Camera Fade").gameObject.AddComponent<UI.UIFader>();
        handler.fadeCanvas.uiElement = handler.fadeCanvas.GetComponent<CanvasGroup>();
        handler.InteractionTextAgenda = Hidden("Agenda Prompt", hud);
        events.SetActive(true);
        player.specialEventHandler = handler;

        GameObject listener = game.FMODListenerObject;
        VehicleRadioController radio = listener.AddComponent<VehicleRadioController>();
        radio.radioText = "Toggle the radio";
        radio.tutorialCanvas = Hidden("Radio Tutorial", hud);
        radio.canvasText = Add<TextMeshProUGUI>("Text", radio.tutorialCanvas.transform);
        radio.canvasText.gameObject.AddComponent<LocalizeTextMeshPro>();
        radio.canvasImage = Add<Image>("Image", radio.tutorialCanvas.transform);
        AudioControllerFMOD audio = listener.AddComponent<AudioControllerFMOD>();
        audio.Vehicle = game.VehicleController;
        audio.transform = listener.transform;
        audio.AmbienceEventReference.SetValue(RuntimeManager.PathToEventReference("event:/ambience/ambience"), Campaign.Classic);
        audio.MusicEventReference.SetValue(RuntimeManager.PathToEventReference("event:/music/radio"), Campaign.Classic);
        // The interiors' ambience: one event whose parameter the doors set inside (1) or out (0).
        game.InteriorAmbienceController = Object3D("Interior Ambience").AddComponent<InteriorAmbienceControllerFMOD>();
        game.InteriorAmbienceController.AmbienceEventReference = RuntimeManager.PathToEventReference("event:/ambience/interior");
        game.InteriorAmbienceController.ParameterName = "inside";
        AmbienceEmitters<BirdAmbienceController>("Bird Ambience");
        AmbienceEmitters<InsectAmbienceController>("Insect Ambience");

        Transform bearCreek = Object3D("Bear Creek").transform;
        bearCreek.position = new Vector3(-200f, 0f, 120f);
        characters.mailtruckStartOfDaySpot = Object3D("Mail Truck Start Of Day Spot", bearCreek).transform;
        WorldTransition transition = Object3D("Bear Creek - WorldTransition", bearCreek).AddComponent<WorldTransition>();
        transition.boxCasts = new WorldTransition.BoxCastGizmo[2];

        GameObject zone = Object3D("Complete Day Zone", postOffice.transform);
        zone.SetActive(false);
        zone.AddComponent<BoxCollider>().size = new Vector3(12f, 6f, 12f);
        zone.AddComponent<Lake.CompleteDayInteractable>().EndDayEventScript = endDay;
        zone.SetActive(true);
        Object3D("Controller Image Library").AddComponent<ControllerImageLibrary>();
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

    /// <summary>
    /// The prologue's apartment (CityApartment, loaded additively for a Classic new game):
    /// Meredith at home, with the hand the prologue's call puts the phone receiver in, and the
    /// prologue's director that PrologueSequenceDirector hands to the GameManager; its timeline
    /// shows her while it plays and starts the prologue's conversation, whose end calls
    /// EndPrologue().
    /// </summary>
    private static void BuildCityApartment()
    {
        GameObject meredith = Object3D("Meredith Weiss Prologue");
        meredith.SetActive(false);
        meredith.AddComponent<Character>().bones.Add(Object3D("Hand", meredith.transform).AddComponent<CharacterObjectHolder>());
        GameObject sequence = Object3D("Prologue Sequence");
        sequence.SetActive(false);
        PlayableDirector director = sequence.AddComponent<PlayableDirector>();
        director.playOnAwake = false;
        TimelineAsset timeline = ScriptableObject.CreateInstance<TimelineAsset>();
        TimelineClip clip = timeline.CreateTrack<PlayableTrack>("Meredith").CreateClip<GameObjectPlayableAsset>();
        clip.duration = 600.0;
        GameObjectPlayableAsset shown = (GameObjectPlayableAsset)clip.asset;
        shown.Object.defaultValue = meredith;
        shown.StartState = true;
        StartConversation(timeline, "Prologue Classic");
        director.playableAsset = timeline;
        sequence.AddComponent<PrologueSequenceDirector>().PrologueDirector = director;
        sequence.SetActive(true);
        ApartmentLaptop();
    }

    /// <summary>
    /// Meredith's laptop: its screens (the prompt, the logo screen, the text screen), the prompt's
    /// text and the text the other two share, the rising logo, and each screen's lines, which
    /// dialogue scripts pick (SetLaptopScreenText) and type out one by one (AddLaptopScreenText).
    /// </summary>
    private static void ApartmentLaptop()
    {
        GameObject laptop = Object3D("Laptop");
        laptop.SetActive(false);
        Laptop screen = laptop.AddComponent<Laptop>();
        Transform canvas = Add<Canvas>("Laptop Screen", laptop.transform).transform;
        screen.ScreenPanel = new[] { Hidden("Prompt Panel", canvas), Hidden("Logo Panel", canvas), Hidden("Text Panel", canvas) };
        screen.OnScreenText = new[] { Add<TextMeshProUGUI>("Prompt Text", screen.ScreenPanel[0].transform), Add<TextMeshProUGUI>("Screen Text", canvas) };
        screen.AdditLogo = Add<RectTransform>("Logo", screen.ScreenPanel[1].transform);
        screen.LogoAnimationCurve = AnimationCurve.Linear(0f, -100f, 3f, 0f);
        screen.DOSPromptText = new List<string> { "C:\\>", "addit" };
        screen.PrologueText = new List<string> { "ADDIT", "\nConnecting..." };
        screen.Day7Text = new List<string> { "1 new message", "\nAre you coming home?" };
        screen.Day14Text = new List<string> { "2 new messages", "\nCall me." };
        screen.TextToAdd = string.Empty;
        screen.ONESHOT_LAPTOPKEYPRESS_EventRef = RuntimeManager.PathToEventReference("event:/various/laptop_keypress");
        screen.ONESHOT_ADDITSTARTUPSOUND_EventRef = RuntimeManager.PathToEventReference("event:/various/laptop_startup");
        laptop.SetActive(true);
    }

    /// <summary>
    /// The day-1 intro: the director that EndPrologue() starts, whose timeline fades in from the
    /// prologue's black, shows the first prompt while it plays and starts the intro's conversation,
    /// whose end calls StartTutorial(); and that tutorial, whose steps (walk, look around, then
    /// enter the house, which ends the day) clear as their listeners see the player act.
    /// </summary>
    private static void Intro(GameManager game, Transform hud)
    {
        GameObject intro = Object3D("Intro Director");
        intro.SetActive(false);
        game.IntroDirector = intro.AddComponent<IntroSequenceDirector>();
        game.IntroDirector.StartIntroDirector = intro.GetComponent<PlayableDirector>();
        game.IntroDirector.StartIntroDirector.playOnAwake = false;
        TimelineAsset timeline = ScriptableObject.CreateInstance<TimelineAsset>();
        TimelineClip clip = timeline.CreateTrack<PlayableTrack>("First Tutorial").CreateClip<IntroTransitionToPlayer>();
        clip.duration = 120.0;
        ((IntroTransitionToPlayer)clip.asset).FirstTutorial.defaultValue = Hidden("First Tutorial", hud);
        // The fade from the prologue's black.
        TimelineClip fade = timeline.CreateTrack<PlayableTrack>("Fade").CreateClip<UIFadePlayable>();
        fade.duration = 120.0;
        UIFadePlayable fromBlack = (UIFadePlayable)fade.asset;
        fromBlack.Image.defaultValue = game.FadeImage;
        fromBlack.Duration = 1f;
        StartConversation(timeline, "Intro Classic");
        game.IntroDirector.StartIntroDirector.playableAsset = timeline;

        game.Tutorial = Tutorial("Intro Tutorial", hud);
        IntroTutorial tutorial = game.Tutorial.GetComponent<IntroTutorial>();
        tutorial.Text.gameObject.AddComponent<LocalizeUI>();
        GameObject walk = Hidden("Walk Listener", game.Tutorial.transform);
        walk.AddComponent<IntroWalkListener>();
        GameObject look = Hidden("Look Listener", game.Tutorial.transform);
        look.AddComponent<IntroLookListener>();
        tutorial.TutorialSteps.Add(new IntroTutorialStep { Text = "Walk", InputKey = ActionIdentifier.Action.Walk, Listener = walk });
        tutorial.TutorialSteps.Add(new IntroTutorialStep { Text = "Look around", InputKey = ActionIdentifier.Action.Look, Listener = look });
        GameObject enterHouse = Hidden("Enter House Listener", game.Tutorial.transform);
        game.EnterHouseListener = enterHouse.AddComponent<IntroEnterHouseListener>();
        game.EnterHouseListener.Disable = new GameObject[0];
        game.EnterHouseListener.Enable = new GameObject[0];
        tutorial.TutorialSteps.Add(new IntroTutorialStep { Text = "Enter the house", InputKey = ActionIdentifier.Action.Interact, Listener = enterHouse });
    }

    /// <summary>A track of the timeline whose clip starts the conversation when the timeline plays.</summary>
    private static void StartConversation(TimelineAsset timeline, string conversation)
    {
        TimelineClip clip = timeline.CreateTrack<PlayableTrack>("Conversation").CreateClip<StartConversationClip>();
        ((StartConversationClip)clip.asset).template.conversation = conversation;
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

    /// <summary>The map icons' layer (UI), which the map's selection raycast looks for.</summary>
    private const int IconLayer = 5;

    private static GameObject IconPrefab<T>(string name) where T : MapIconController
    {
        GameObject prefab = Engine.NewPrefab(name);
        prefab.layer = IconLayer;
        prefab.AddComponent<RectTransform>().sizeDelta = new Vector2(15f, 15f);
        prefab.AddComponent<Image>();
        prefab.AddComponent<T>();
        return prefab;
    }

    private static GameObject MinimapIconPrefab(string name)
    {
        GameObject prefab = Engine.NewPrefab(name);
        prefab.AddComponent<SpriteRenderer>();
        prefab.AddComponent<MinimapIconScaling>();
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

    // ---------------------------------------------------------------- the world's life

    public const string AudioScene = "Audio";
    public const string AIScene = "AI";
    public static readonly Vector3 LakeRegionPosition = new Vector3(-60f, 0f, 0f);
    public static readonly Vector3 TunnelPosition = new Vector3(-60f, 0f, 60f);

    /// <summary>
    /// The story's weather, one entry per gameplay day from day 1: the weather the day starts in,
    /// the weather it turns to and the hour it turns.
    /// </summary>
    private static readonly (WeatherType start, WeatherType end, float hour)[] StoryWeather =
    {
        (WeatherType.Sunny, WeatherType.Sunny, 13f), (WeatherType.Sunny, WeatherType.Rainy, 13f),
        (WeatherType.HeavyRain, WeatherType.Sunny, 13f), (WeatherType.Cloudy, WeatherType.Cloudy, 13f),
        (WeatherType.Sunny, WeatherType.Sunny, 13f), (WeatherType.Overcast, WeatherType.Drizzle, 15f),
        (WeatherType.Sunny, WeatherType.Sunny, 13f), (WeatherType.Sunny, WeatherType.Cloudy, 16f),
        (WeatherType.Cloudy, WeatherType.Sunny, 11f), (WeatherType.Sunny, WeatherType.Sunny, 13f),
        (WeatherType.Storm, WeatherType.Cloudy, 12f), (WeatherType.Sunny, WeatherType.Sunny, 13f),
        (WeatherType.Sunny, WeatherType.Sunny, 13f), (WeatherType.Overcast, WeatherType.Thunderstorm, 16f),
        (WeatherType.Cloudy, WeatherType.Sunny, 12f), (WeatherType.Sunny, WeatherType.Sunny, 13f)
    };

    /// <summary>
    /// The sky: the day's lighting profiles (night, morning, noon, evening) that the environment
    /// blends over the clock, the sun, and the story's weather schedule.
    /// </summary>
    private static void Sky(GameObject atmos)
    {
        Atmos.DayProfile day = ScriptableObject.CreateInstance<Atmos.DayProfile>();
        day.lightingProfiles = new[] { Lit("Night", 0f, 0.1f, 0f), Lit("Morning", 0.1f, 0.25f, 0.5f), Lit("Noon", 0.3f, 0.5f, 1.5f), Lit("Evening", 0.6f, 0.8f, 0.4f) };
        // The sun first: the environment blends the lighting onto it as it is enabled.
        GameObject sun = Object3D("Sun", atmos.transform);
        Atmos.DirectionalLightController sunController = sun.AddComponent<Atmos.DirectionalLightController>();
        sunController.Light = sun.AddComponent<Light>();
        sunController.type = Atmos.DirectionalLightController.Type.Sun;
        Atmos.EnvironmentController environment = atmos.AddComponent<Atmos.EnvironmentController>();
        environment.dayProfiles = new[] { day };
        environment.settings = ScriptableObject.CreateInstance<Atmos.AtmosSettings>();
        WeatherControllerManager weather = Object3D("WeatherControllerManager").AddComponent<WeatherControllerManager>();
        foreach ((WeatherType start, WeatherType end, float hour) in StoryWeather)
            weather.Weather.Add(new Weather { StartWeather = start, EndWeather = end, Time = hour });
    }

    private static Atmos.LightingProfile Lit(string name, float start, float end, float sun)
    {
        Atmos.LightingProfile profile = ScriptableObject.CreateInstance<Atmos.LightingProfile>();
        profile.name = name;
        profile.blendStart = start;
        profile.blendEnd = end;
        profile.sunIntensity = sun;
        return profile;
    }

    /// <summary>
    /// The ambience: the crickets' time-of-day curve, the lake's ambience region and a tunnel's
    /// reverb trigger.
    /// </summary>
    private static void BuildAudioScene()
    {
        TimeAudioCurves curves = Object3D("TimeAudioCurves").AddComponent<TimeAudioCurves>();
        curves.parameterCurves = new[] { new TimeAudioCurves.FMODTimeOfDayCurve { name = "Crickets", audioEvent = "event:/ambience/crickets", parameterName = "night", curve = AnimationCurve.Linear(0f, 0f, 24f, 1f) } };
        AudioTrigger<AudioTriggerSetAmbienceRegion>("AudioRegion Lake", LakeRegionPosition).Region = AmbienceRegion.Lake;
        AudioTrigger<TunnelTrigger>("Tunnel", TunnelPosition).UseTriggerExit = true;
        // The rain's sound, and the parameters dialogue scripts set (SetGlobalParameter, SetParameter).
        Object3D("AudioManager").AddComponent<AudioManager>().EventReferenceRain = RuntimeManager.PathToEventReference("event:/ambience/rain");
    }

    private static T AudioTrigger<T>(string name, Vector3 position) where T : Component
    {
        return TriggerVolume<T>(name, position, new Vector3(20f, 10f, 20f));
    }

    private static T TriggerVolume<T>(string name, Vector3 position, Vector3 size) where T : Component
    {
        GameObject trigger = Object3D(name);
        trigger.layer = 2; // Ignore Raycast: the ground checks pass through trigger volumes
        trigger.transform.position = position;
        BoxCollider box = trigger.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = size;
        return trigger.AddComponent<T>();
    }

    public static readonly Vector3 MainStreetRoadPosition = TruckPosition + new Vector3(0f, 0f, -10f);

    /// <summary>
    /// The AI: a straight road east of town (a spawn node, two road nodes, a destination and a
    /// parking spot joining it), which a road from Main Street, where the truck parks, leads
    /// into, with its traffic manager (one car at a time, parked at the start of the day); the
    /// pedestrians (one walker out on day 2, from a spawn point to two stops); and a wildlife
    /// event whose deer comes out as the player nears.
    /// </summary>
    private static void BuildAIScene()
    {
        NodeManager nodes = Object3D("NodeManager").AddComponent<NodeManager>();
        SpawnCarNode spawn = RoadNode<SpawnCarNode>(nodes, "Spawn", 0f);
        spawn.SpawnPriority = PathPrio.HIGH;
        spawn.SpawnableWhenVisible = true;
        AINode first = RoadNode<AINode>(nodes, "Road 1", 20f);
        AINode second = RoadNode<AINode>(nodes, "Road 2", 40f);
        DestinationNode end = RoadNode<DestinationNode>(nodes, "End", 60f);
        end.DestinationPriority = PathPrio.HIGH;
        ParkingNode parking = RoadNode<ParkingNode>(nodes, "Parking", 10f);
        parking.transform.position += new Vector3(8f, 0f, 0f);
        parking.TimeRange = new Vector2(30f, 50f);
        parking.SpawnableWhenVisible = true;
        parking.DestinationPriority = PathPrio.LOW;
        AINode mainStreet = RoadNode<AINode>(nodes, "Main Street", 0f);
        mainStreet.transform.position = MainStreetRoadPosition;
        // Main Street's road runs south down the hill and turns onto the road at its start, as
        // Road 1's first lane: the autopilot's path follows the road nodes back from its
        // destination through a merge only where the second lane is a spawn's, so the spawn's
        // and the parking spot's lanes join Road 1 after it.
        AINode hill = RoadNode<AINode>(nodes, "Main Street Hill", 200f);
        hill.transform.position = new Vector3(0f, 0f, 200f);
        AINode turn = RoadNode<AINode>(nodes, "Main Street Turn", 10f);
        Link(mainStreet, hill);
        Link(hill, turn);
        Link(turn, first);
        Link(spawn, first);
        Link(parking, first);
        Link(first, second);
        Link(second, end);
        nodes.StartNodes.Add(spawn);
        nodes.Destinations.Add(end);
        nodes.Destinations.Add(parking);
        nodes.SpecialNodes.Add(end);
        nodes.SpecialNodes.Add(parking);
        nodes.ParkingNodes.Add(parking);
        // The road nodes, as the node tools list them (special nodes only in their own lists).
        nodes.AllNodes.AddRange(new[] { mainStreet, hill, turn, spawn, first, second });
        AutoPilotPointAt(end);

        GameObject car = Engine.NewPrefab("Sedan");
        car.SetActive(false);
        car.AddComponent<CarScript>().EngineEventReference = RuntimeManager.PathToEventReference("event:/vehicles/car_engine");
        GameObject traffic = Object3D("AICarManager");
        traffic.SetActive(false);
        AICarManager cars = traffic.AddComponent<AICarManager>();
        cars.CarPrefabs.Add(car);
        cars.SpawnRates.Add(1);
        cars.AmountOfCars = 1;
        cars.MaxSpawnTime = 0f;
        cars.TrafficAmountDensity = AnimationCurve.Constant(0f, 24f, 1f);
        cars.TrafficSpawnTimer = AnimationCurve.Constant(0f, 24f, 0f);
        SetField(cars, "StartOfDayPopulation", 0);
        cars.AmountHighPrioSpawns = 1;
        cars.AmountHighPrioDestination = 1;
        // The parking spot is for the start of the day's parked cars only: no road leads into it.
        cars.AmountLowPrioDestination = 0;
        traffic.SetActive(true);

        Pedestrians();
        Wildlife();
    }

    /// <summary>
    /// The road's end as an autopilot destination: a point of interest that entering discovers,
    /// whose map icon sends the truck there on the autopilot.
    /// </summary>
    private static void AutoPilotPointAt(AINode destination)
    {
        GameObject point = Object3D("Road End");
        point.SetActive(false);
        point.transform.position = destination.transform.position;
        point.AddComponent<BoxCollider>().size = new Vector3(10f, 10f, 10f);
        AutoPilotPoint autoPilot = point.AddComponent<AutoPilotPoint>();
        autoPilot.DatabaseTag = "Waypoints.RoadEnd";
        autoPilot.Addresses = new Address[0];
        autoPilot.destination = destination;
        point.SetActive(true);
    }

    private static T RoadNode<T>(NodeManager nodes, string name, float z) where T : AINode
    {
        GameObject node = Object3D(name, nodes.transform);
        node.transform.position = new Vector3(100f, 0f, z);
        return node.AddComponent<T>();
    }

    private static void Link(AINode from, AINode to)
    {
        from.NextNode = to;
        to.PreviousNodes.Add(from);
        // A node's incoming direction is its own road's (cars spawning head along it): a lane
        // merging into it later (the spawn's, the parking spot's) leaves it as it is.
        if (to.DirectionVectorIn == Vector3.zero)
            to.DirectionVectorIn = (to.transform.position - from.transform.position).normalized;
    }

    public static readonly Vector3 PedestrianSpawn = new Vector3(-80f, 0f, -80f);
    public static readonly Vector3[] PedestrianStops = { new Vector3(-76f, 0f, -80f), new Vector3(-80f, 0f, -76f) };

    private static void Pedestrians()
    {
        GameObject prefab = Engine.NewPrefab("Pedestrian");
        prefab.SetActive(false);
        prefab.AddComponent<CapsuleCollider>();
        prefab.AddComponent<NavMeshAgent>();
        prefab.AddComponent<Character>();
        CharacterAudioCollisionHandler footsteps = prefab.AddComponent<CharacterAudioCollisionHandler>();
        GameObject model = Child(prefab.transform, "Model");
        model.AddComponent<Animator>();
        footsteps.AudioController = model.AddComponent<CharacterAudioControllerFMOD>();
        prefab.AddComponent<AICharacter>().CharacterModel = model.transform;

        GameObject manager = Object3D("AICharacterManager");
        manager.SetActive(false);
        AICharacterManager people = manager.AddComponent<AICharacterManager>();
        people.CharacterPrefabs.Add(prefab);
        people.AmountOfCharacters = 1;
        people.PopulationAmountDensity = AnimationCurve.Constant(0f, 24f, 1f);
        System.Type spawnableDay = typeof(AICharacterManager).GetNestedType("SpawnableDay", System.Reflection.BindingFlags.NonPublic);
        object dayTwo = System.Activator.CreateInstance(spawnableDay);
        spawnableDay.GetField("day").SetValue(dayTwo, 2);
        ((System.Collections.IList)typeof(AICharacterManager).GetField("spawnableDays", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(people)).Add(dayTwo);
        Transform spawn = Object3D("Pedestrian Spawn").transform;
        spawn.position = PedestrianSpawn;
        SetField(people, "spawnRegions", new List<SpawnPointWrapper> { new SpawnPointWrapper { spawnPoints = { spawn } } });
        SetField(people, "spawnRates", new List<float> { 1f });
        DestinationRegion region = new DestinationRegion();
        foreach (Vector3 position in PedestrianStops)
        {
            Transform stop = Object3D("Pedestrian Stop").transform;
            stop.position = position;
            DestinationDictionary destination = new DestinationDictionary();
            SetField(destination, "point", stop);
            region.Destinations.Add(destination);
        }
        SetField(people, "destinationRegions", new List<DestinationRegion> { region });
        SetField(people, "destinationSpawnrates", new List<float> { 1f });
        manager.SetActive(true);
    }

    /// <summary>
    /// A bird or insect ambience spawner: the pooled emitter prefab and the event lists its
    /// "Populate Events" context menu fills in the inspector.
    /// </summary>
    private static void AmbienceEmitters<T>(string name) where T : AmbienceController
    {
        GameObject spawner = Object3D(name);
        spawner.SetActive(false);
        GameObject prefab = Engine.NewPrefab(name + " Emitter");
        prefab.AddComponent<StudioEventEmitter>();
        prefab.AddComponent<PersistentAudioEmitter>();
        T ambience = spawner.AddComponent<T>();
        typeof(T).GetField("Prefab").SetValue(ambience, prefab);
        typeof(T).GetMethod("PopulateEvents", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Invoke(ambience, null);
        spawner.SetActive(true);
    }

    private static void Wildlife()
    {
        Object3D("AIWildlifeManager").AddComponent<AIWildlifeManager>();
        GameObject deer = Engine.NewPrefab("Deer");
        deer.AddComponent<NavMeshAgent>();
        GameObject model = Child(deer.transform, "Model");
        model.AddComponent<BoxCollider>();
        model.AddComponent<Animator>();
        model.AddComponent<SkinnedMeshRenderer>();
        model.AddComponent<AnimalAnimationController>();
        deer.AddComponent<AIAnimal>();

        GameObject area = Object3D("Wildlife Event");
        area.SetActive(false);
        area.layer = 2; // Ignore Raycast: the ground checks pass through trigger volumes
        area.transform.position = new Vector3(60f, 0f, -60f);
        area.AddComponent<SphereCollider>().isTrigger = true;
        WildlifeEvent wildlife = area.AddComponent<WildlifeEvent>();
        wildlife.Animals = new[] { deer };
        Transform spawn = Object3D("Deer Spawn", area.transform).transform;
        spawn.position = new Vector3(70f, 0f, -60f);
        Transform destination = Object3D("Deer Destination", area.transform).transform;
        destination.position = new Vector3(70f, 0f, -90f);
        wildlife.spawnPoints = new[] { spawn };
        wildlife.destinationPoints = new[] { destination };
        SetField(wildlife, "daysActive", new int[0]);
        wildlife.IsEventEnabled = true;
        area.SetActive(true);
    }

    // ---------------------------------------------------------------- the Residentials

    /// <summary>The street scene with the houses of the day's mail (AddressableSceneList's "Residentials").</summary>
    public const string ResidentialsScene = "Residentials";
    /// <summary>The day that the publisher menu's jump to Beth Parker's chat goes to (her ConversationTeleport's).</summary>
    public const int BethChatDay = 3;
    public static readonly Vector3 BethPosition = new Vector3(-114f, 0f, 184f);

    public static readonly Vector3 EndlessStreetsPosition = new Vector3(200f, 0f, 250f);

    /// <summary>
    /// E First Street (103 and 104) and Heron Circle (201, 203, 205): each house's mailbox and
    /// house-number trigger, each street's trigger, Beth Parker at her house (201) and her front
    /// door with its doorstep; in an endless game, the endless game's addresses.
    /// </summary>
    private static void BuildResidentials()
    {
        StreetTrigger(Street.E_First_Street, new Vector3(-140f, 0f, 130f), new Vector3(60f, 6f, 12f));
        House(new Address(103, Street.E_First_Street), new Vector3(-155f, 0f, 138f), 180f);
        House(new Address(104, Street.E_First_Street), new Vector3(-135f, 0f, 122f), 0f);
        StreetTrigger(Street.Heron_Circle, new Vector3(-105f, 0f, 170f), new Vector3(50f, 6f, 12f));
        House(new Address(201, Street.Heron_Circle), new Vector3(-120f, 0f, 178f), 180f);
        House(new Address(203, Street.Heron_Circle), new Vector3(-105f, 0f, 178f), 180f);
        House(new Address(205, Street.Heron_Circle), new Vector3(-90f, 0f, 178f), 180f);
        FrontDoor(BethParker(), new Address(201, Street.Heron_Circle), new Vector3(-120f, 0f, 186f));
        // Only an endless game delivers there; a story world is spared their hundreds of objects.
        if (GameManager.EndlessMode)
            EndlessAddresses();
    }

    /// <summary>
    /// The endless game's addresses (EndlessModeAddresses): each house the story's streets lack, on
    /// a road of its street east of the town, each 40 m north of the one before, its houses 15 m
    /// apart on the road's north side and the street's trigger over the road and the houses; and
    /// each address's front door 8 m behind its mailbox, where no resident answers.
    /// </summary>
    private static void EndlessAddresses()
    {
        Street? street = null;
        Vector3 road = EndlessStreetsPosition;
        int house = 0;
        foreach (EndlessModeAddresses.WeightedAddress weighted in EndlessModeAddresses.Addresses)
        {
            Address address = weighted.Address;
            if (GameObject.Find("Mailbox " + address) == null)
            {
                if (address.Street != street)
                {
                    street = address.Street;
                    road += new Vector3(0f, 0f, 40f);
                    house = 0;
                    // As long as the longest street (14 houses).
                    StreetTrigger(address.Street, road + new Vector3(100f, 0f, 8f), new Vector3(220f, 6f, 30f));
                }
                House(address, road + new Vector3(15f * house++, 0f, 8f), 180f);
            }
            Transform mailbox = GameObject.Find("Mailbox " + address).transform;
            if (GameObject.Find("Front Door " + address) == null)
                FrontDoor(null, address, mailbox.position + mailbox.rotation * new Vector3(0f, 0f, -8f));
        }
    }

    /// <summary>
    /// A street's trigger: driving the truck (on the Vehicle layer) into it makes it the last
    /// street, and out of it Main Street again.
    /// </summary>
    private static void StreetTrigger(Street street, Vector3 position, Vector3 size)
    {
        GameObject trigger = Object3D(street + " Trigger");
        trigger.SetActive(false);
        trigger.layer = 2; // Ignore Raycast: the ground checks pass through trigger volumes
        trigger.transform.position = position;
        trigger.AddComponent<BoxCollider>().size = size;
        AddressBuilder builder = trigger.AddComponent<AddressBuilder>();
        builder.StreetNameFromObjectName = false;
        builder.Street = street;
        trigger.AddComponent<StreetChangeTrigger>();
        trigger.SetActive(true);
    }

    /// <summary>
    /// A house at the road: its mailbox (facing the road, the spot to stand at a step in front of
    /// it, the letter that rests inside and its minimap icon) and the yard's house-number trigger.
    /// </summary>
    private static void House(Address address, Vector3 mailboxPosition, float facing)
    {
        GameObject yard = Object3D("House Number " + address);
        yard.SetActive(false);
        yard.layer = 2;
        yard.transform.position = mailboxPosition + Quaternion.Euler(0f, facing, 0f) * new Vector3(0f, 0f, -5f);
        yard.AddComponent<BoxCollider>().size = new Vector3(12f, 4f, 14f);
        yard.AddComponent<StreetNumberChangeTrigger>().Number = address.Number;
        yard.SetActive(true);

        GameObject box = Object3D("Mailbox " + address);
        box.SetActive(false);
        box.layer = 2;
        box.transform.SetPositionAndRotation(mailboxPosition, Quaternion.Euler(0f, facing, 0f));
        BoxCollider trigger = box.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(2f, 4f, 2f);
        box.AddComponent<Animator>();
        box.AddComponent<PlayerInteractable>().PlayerTarget = Object3D("PlayerTarget", box.transform).transform;
        box.GetComponent<PlayerInteractable>().PlayerTarget.localPosition = new Vector3(0f, 0f, 1f);
        Mailbox mailbox = box.AddComponent<Mailbox>();
        mailbox.Address = address;
        mailbox.mailboxIcon = Object3D("Mailbox Icon", box.transform).AddComponent<SpriteRenderer>();
        mailbox.mailboxIcon.gameObject.SetActive(false);
        box.AddComponent<MailboxHandler>().LetterObject = Object3D("Letter", box.transform);
        box.SetActive(true);
    }

    /// <summary>
    /// Beth Parker in her front yard, who talks on Interact: her conversation spot, her
    /// conversation cameras (made around her eye, head and shoulder targets) and the publisher
    /// menu's jump to her chat.
    /// </summary>
    private static ConversationHandler BethParker()
    {
        GameObject beth = Object3D("Beth Parker");
        beth.SetActive(false);
        beth.layer = 2;
        beth.transform.position = BethPosition;
        BoxCollider trigger = beth.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(3f, 2f, 3f);
        PlayerInteractable interactable = beth.AddComponent<PlayerInteractable>();
        interactable.PlayerTarget = Object3D("Conversation Spot", beth.transform).transform;
        interactable.PlayerTarget.localPosition = new Vector3(0f, 0f, 1.5f);
        ConversationHandler handler = beth.AddComponent<ConversationHandler>();
        handler.DialogueKey = "Beth Parker Chat";
        handler.CharacterName = "Beth Parker";
        handler.CharacterModel = Object3D("Model", beth.transform).transform;
        ConversationCameraController cameras = beth.AddComponent<ConversationCameraController>();
        cameras.CameraTargetEyes = CameraTarget("Eyes", handler.CharacterModel, 1.7f);
        cameras.CameraTargetHead = CameraTarget("Head", handler.CharacterModel, 1.6f);
        cameras.CameraTargetShoulders = CameraTarget("Shoulders", handler.CharacterModel, 1.4f);
        handler.ConversationCameraController = cameras;
        ConversationTeleport teleport = beth.AddComponent<ConversationTeleport>();
        teleport.Day = BethChatDay;
        teleport.playerInteractableLocation = interactable.PlayerTarget;
        teleport.vehicleParkedLocation = Object3D("Beth Parker Parking").transform;
        teleport.vehicleParkedLocation.position = new Vector3(-114f, 0f, 170f);
        beth.SetActive(true);
        return handler;
    }

    private static Transform CameraTarget(string name, Transform model, float height)
    {
        Transform target = Object3D("CameraTarget" + name, model).transform;
        target.localPosition = new Vector3(0f, height, 0f);
        return target;
    }

    /// <summary>
    /// A front door: the doorbell for the address's parcel (its minimap marker), the resident's
    /// quest conversation on ringing (with no resident the doorbell takes the parcel at once), and
    /// the doorstep, whose musing plays when the player comes without the parcel.
    /// </summary>
    private static void FrontDoor(ConversationHandler resident, Address address, Vector3 position)
    {
        GameObject door = Object3D("Front Door " + address);
        door.SetActive(false);
        door.layer = 2;
        door.transform.position = position;
        door.AddComponent<SphereCollider>().isTrigger = true;
        PlayerInteractable interactable = door.AddComponent<PlayerInteractable>();
        interactable.PlayerTarget = Object3D("PlayerTarget", door.transform).transform;
        interactable.PlayerTarget.localPosition = new Vector3(0f, 0f, -1f);
        InteractableDoorbell bell = door.AddComponent<InteractableDoorbell>();
        bell.Address = address;
        bell.ActionType = DoorBellActionType.RingDoorBell;
        bell.mailWaypoint = Object3D("Parcel Marker", door.transform).AddComponent<SpriteRenderer>();
        if (resident != null)
        {
            QuestDoor questDoor = door.AddComponent<QuestDoor>();
            questDoor.QuestKey = "Beth Parcel";
            questDoor.ConversationKey = "Beth Parker Parcel";
            questDoor.ConversationHandlerNPC = resident;
            questDoor.ConversationSpotPlayer = interactable.PlayerTarget;
            questDoor.Address = address;
        }
        door.SetActive(true);

        GameObject doorstep = Object3D("Doorstep " + address);
        doorstep.SetActive(false);
        doorstep.layer = 2;
        doorstep.transform.position = position + new Vector3(0f, 0f, -2f);
        doorstep.AddComponent<BoxCollider>();
        BoxCollider step = doorstep.AddComponent<BoxCollider>();
        step.isTrigger = true;
        step.size = new Vector3(4f, 4f, 4f);
        DoorDeliveryMusing musing = doorstep.AddComponent<DoorDeliveryMusing>();
        musing.ReferenceMode = DoorDeliveryMusing.Mode.Door;
        musing.Door = bell;
        musing.MUSING_KEY = "Musing Lake View";
        doorstep.SetActive(true);
    }

    // ---------------------------------------------------------------- the town's places

    public static readonly Vector3 KayEvansPosition = new Vector3(30f, 0f, 30f);
    public static readonly Vector3 DinerBarSpotPosition = new Vector3(36f, 0f, 30f);
    public static readonly Vector3 MenuBoardPosition = new Vector3(30f, 1.8f, 33f);
    public static readonly Vector3 DinerParkingPosition = new Vector3(40f, 0f, 24f);

    /// <summary>
    /// The Diner: Kay Evans, its story NPC; the place behind the bar that the day's scripts send
    /// her to; the menu board she looks at (an object scripts can switch on and off); the
    /// breakfast event; and its parking lot's teleport, which the developer window lists.
    /// </summary>
    private static void BuildDiner()
    {
        KayEvans();
        Object3D("DinerParking (teleport)").AddComponent<PlayerTeleport>().transform.position = DinerParkingPosition;
        GameObject bar = Object3D("Diner - Maureen Behind Bar Spot");
        bar.transform.position = DinerBarSpotPosition;
        bar.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        bar.AddComponent<ArticyTeleport>();
        GameObject menu = Object3D("Menu Board");
        menu.tag = "EyeControllerTarget";
        menu.transform.position = MenuBoardPosition;
        menu.AddComponent<GameObjectMonitor>();
        SpecialEventObject("Event Diner Breakfast", DinerBoothPosition);
    }

    public static readonly Vector3 DinerDoorPosition = new Vector3(34f, 0f, 30f);
    public static readonly Vector3 DinerBoothPosition = new Vector3(34f, 0f, 34f);

    /// <summary>
    /// Kay Evans: her trigger and the spot to talk to her from, her conversation handler (no
    /// conversation of her own until a script gives her one), the NavMesh agent and NPC behaviour
    /// that walk her cycle (in at the door, five seconds in the booth, then the counter), her
    /// monitor with her two outfits and her model variant, the hand that holds props, and her
    /// model: animator with its two controllers, head look and body renderer (skin and clothes).
    /// </summary>
    private static void KayEvans()
    {
        GameObject kay = Object3D("Kay Evans");
        kay.SetActive(false);
        kay.transform.position = KayEvansPosition;
        InteractionBox(kay, new Vector3(0f, 0f, 1.5f));
        ConversationHandler handler = kay.AddComponent<ConversationHandler>();
        handler.CharacterName = "Kay Evans";
        GameObject model = Object3D("Model", kay.transform);
        handler.CharacterModel = model.transform;
        model.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
        CharacterAnimatorController animators = model.AddComponent<CharacterAnimatorController>();
        SetField(animators, "characterName", "Kay Evans");
        animators.AnimatorControllers = new[] { model.GetComponent<Animator>().runtimeAnimatorController, new RuntimeAnimatorController() };
        model.AddComponent<HeadLookController>();
        SetField(model.AddComponent<HeadLookControllerExtension>(), "unallowedAnimationStates", new string[0]);
        SkinnedMeshRenderer body = model.AddComponent<SkinnedMeshRenderer>();
        body.sharedMaterials = new[] { new Material((Shader)null) { name = "Kay_Skin" }, new Material((Shader)null) { name = "Kay_Cloth_Apron" } };

        kay.AddComponent<NavMeshAgent>();
        WalkCycle cycle = Object3D("Kay Evans Walk Cycle").AddComponent<WalkCycle>();
        cycle.WalkPoints.Add(CyclePoint("Diner Door", DinerDoorPosition, "", 0f));
        cycle.WalkPoints.Add(CyclePoint("Diner Booth", DinerBoothPosition, "Sitting", 5f));
        cycle.WalkPoints.Add(CyclePoint("Diner Counter", KayEvansPosition, "Checking", 60f));
        kay.AddComponent<NPCBehaviour>().WalkCycles = new[] { cycle };

        Lake.CharacterMonitor monitor = kay.AddComponent<Lake.CharacterMonitor>();
        monitor.SkinnedMeshRendererArray = new[] { body };
        monitor.CampaignDependentClothesArray = new CampaignDependentReference<Material[]>();
        monitor.CampaignDependentClothesArray.SetValue(new[] { body.sharedMaterials[1], new Material((Shader)null) { name = "Kay_Cloth_Coat" } }, Campaign.Classic);
        // The model an endless day's start puts her in (NewDayDialogueManager).
        Lake.CharacterMonitor.CharacterModelVariant variant = new Lake.CharacterMonitor.CharacterModelVariant { ClothingType = ClothingType.outfitC };
        SetField(variant, "gameObjects", new[] { model });
        monitor.CharacterModelVariants.Add(variant);
        CharacterObjectHolder hand = Object3D("Hand", kay.transform).AddComponent<CharacterObjectHolder>();
        kay.AddComponent<Character>().bones.Add(hand);
        kay.SetActive(true);
    }

    /// <summary>A 3 by 3 metre interaction trigger, with the spot the player walks to.</summary>
    private static PlayerInteractable InteractionBox(GameObject owner, Vector3 playerTarget)
    {
        BoxCollider trigger = owner.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = new Vector3(3f, 2f, 3f);
        PlayerInteractable interactable = owner.AddComponent<PlayerInteractable>();
        interactable.PlayerTarget = Object3D("PlayerTarget", owner.transform).transform;
        interactable.PlayerTarget.localPosition = playerTarget;
        return interactable;
    }

    private static WalkPoint CyclePoint(string name, Vector3 position, string pose, float duration)
    {
        WalkPoint point = Object3D(name).AddComponent<WalkPoint>();
        point.transform.position = position;
        point.AnimatorBool = pose;
        point.AnimatorTrigger = "";
        point.Duration = duration;
        return point;
    }

    /// <summary>
    /// A special event as its scene holds it: named by its conversation, one part (hidden until
    /// the event starts), which plays that conversation with the player on a spot at the given
    /// place and moves the event on at its end; it registers with the handler and hides on its
    /// first enable.
    /// </summary>
    private static void SpecialEventObject(string conversation, Vector3 place)
    {
        GameObject root = Object3D(conversation);
        GameObject part = Object3D("Part 1", root.transform);
        part.SetActive(false);
        SpecialEvent specialEvent = root.AddComponent<SpecialEvent>();
        specialEvent.EventParts = new[] { part };
        part.AddComponent<SphereCollider>().isTrigger = true;
        SpecialEventDialogue dialogue = part.AddComponent<SpecialEventDialogue>();
        dialogue.specialEvent = specialEvent;
        dialogue.conversationTitle = conversation;
        SetField(dialogue, "addPlayerToParticipants", true);
        dialogue.participantLocationTransforms = new[] { Object3D("Player Spot", part.transform).transform };
        dialogue.participantLocationTransforms[0].position = place;
    }

    public static readonly Vector3 LakeViewPosition = new Vector3(30f, 0f, -60f);
    public static readonly Vector3 IcePosition = new Vector3(-130f, 0f, -40f);

    /// <summary>
    /// Lakeview Boulevard: the lake-view musing, which a driver passing by hears while Meredith
    /// has no photo camera yet; the fishing event; and the frozen part of the lake, whose
    /// respawn trigger (on while the dialogue scripts leave it on) puts the player back in the
    /// truck and the truck back at the nearest respawn teleport.
    /// </summary>
    private static void BuildLakeviewBlvd()
    {
        DialogueTrigger musing = TriggerVolume<DialogueTrigger>("Lake View Musing", LakeViewPosition, new Vector3(10f, 4f, 10f));
        musing.Key = "Musing Lake View";
        musing.Mode = DialogueTrigger.DialogueTriggerType.OnTriggerEnter;
        musing.conversationType = DialogueTrigger.ConversationType.Musing;
        musing.DatabaseConditions.Add(NoPhotoCamera());

        SpecialEventObject("Event Lake Fishing", LakeViewPosition + new Vector3(0f, 0f, -10f));

        TriggerVolume<IceCollisionHandler>("Lake Ice", IcePosition, new Vector3(10f, 4f, 10f)).mask = LayerMask.GetMask("Default", "Vehicle");
    }

    /// <summary>A musing's condition: Meredith has no photo camera yet.</summary>
    private static LuaBool NoPhotoCamera()
    {
        LuaBool noCamera = ScriptableObject.CreateInstance<LuaBool>();
        noCamera.Name = "MeredithWeiss.HasPhotoCamera";
        noCamera.Value = false;
        return noCamera;
    }

    /// <summary>On the road north out of Bear Creek, where a story day's round starts.</summary>
    public static readonly Vector3 RoadMusingPosition = new Vector3(-200f, 0f, 150f);

    /// <summary>
    /// The road: a musing for the truck (DialogueTriggerVehicle), which a driver setting out from
    /// Bear Creek hears while Meredith has no photo camera yet.
    /// </summary>
    private static void BuildRoad()
    {
        DialogueTriggerVehicle musing = TriggerVolume<DialogueTriggerVehicle>("Bear Creek Road Musing", RoadMusingPosition, new Vector3(10f, 4f, 10f));
        musing.Key = "Musing Lake View";
        musing.Mode = DialogueTriggerVehicle.DialogueTriggerType.OnTriggerEnter;
        musing.conversationType = DialogueTriggerVehicle.ConversationType.Musing;
        musing.DatabaseConditions.Add(NoPhotoCamera());
    }

    /// <summary>
    /// The video rental store: its door, closed (the open one hidden), its lights (off), which
    /// the character manager switches by name as a day opens the store, and the movie-night
    /// event.
    /// </summary>
    private static void BuildVideoRentalStore()
    {
        SetField(Object3D("Video Rental Store Door Open").AddComponent<GameObjectMonitor>(), "startOff", true);
        Object3D("Video Rental Store Door Closed").AddComponent<GameObjectMonitor>();
        SetField(Object3D("Video Rental Store Lights").AddComponent<GameObjectMonitor>(), "startOff", true);
        SpecialEventObject("Event Movie Night", new Vector3(-40f, 0f, 10f));
    }

    /// <summary>
    /// Up Main Street, straight ahead of where an endless game starts and faces (GameManager's
    /// ENDLESS_MODE_PLAYER_START_ROTATION): the church, then the bridge.
    /// </summary>
    public static readonly Vector3 ChurchPosition = EndlessStartPosition + Quaternion.Euler(0f, -15.788f, 0f) * new Vector3(0f, 0f, 8f);
    public static readonly Vector3 BridgeSouthEndPosition = EndlessStartPosition + Quaternion.Euler(0f, -15.788f, 0f) * new Vector3(0f, 0f, 13f);
    public static readonly Vector3 BridgeNorthEndPosition = EndlessStartPosition + Quaternion.Euler(0f, -15.788f, 0f) * new Vector3(0f, 0f, 19f);

    /// <summary>
    /// Main Street: the church, whose grounds set the achievement for finding it, and the
    /// footbridge over the creek, a trigger at each end counting a crossing towards its stat (an
    /// end counts only after the other one), and its camera zone between them.
    /// </summary>
    private static void BuildMainStreet()
    {
        AchievementArea("Church", ChurchPosition, true, Achievements.TriggerAchievement.FindChurch);
        AchievementArea("Bridge South End", BridgeSouthEndPosition, false, Achievements.StatAchievement.BRIDGE_CROSS);
        AchievementArea("Bridge North End", BridgeNorthEndPosition, false, Achievements.StatAchievement.BRIDGE_CROSS);
        BridgeCamera();
    }

    /// <summary>
    /// The footbridge's camera zone (enter and exit): on the bridge its camera, behind the south
    /// end and looking along the bridge, is live; off it, the camera before.
    /// </summary>
    private static void BridgeCamera()
    {
        Quaternion along = Quaternion.Euler(0f, -15.788f, 0f);
        CameraTransitionTrigger zone = TriggerVolume<CameraTransitionTrigger>("Bridge Camera Zone", (BridgeSouthEndPosition + BridgeNorthEndPosition) / 2f, new Vector3(4f, 4f, 4f));
        zone.Behaviour = TriggerBehaviour.EnterExit;
        zone.Camera = Object3D("Bridge Camera", zone.transform).AddComponent<CinemachineVirtualCamera>();
        zone.Camera.Priority = 5;
        zone.Camera.transform.SetPositionAndRotation(BridgeSouthEndPosition + along * new Vector3(0f, 3f, -6f), along);
    }

    /// <summary>An achievement trigger for the player (its tag, on its layer).</summary>
    private static void AchievementArea(string name, Vector3 position, bool isTrigger, object achievement)
    {
        AchievementTrigger trigger = TriggerVolume<AchievementTrigger>(name, position, new Vector3(6f, 4f, 4f));
        SetField(trigger, "_isTriggerAchievement", isTrigger);
        SetField(trigger, isTrigger ? "_triggerAchievement" : "_statAchievement", achievement);
        SetField(trigger, "_triggerLayerName", "Default");
        SetField(trigger, "_dontTriggerInRow", true);
    }

    // ---------------------------------------------------------------- the arcade

    /// <summary>The additive scene with the post office's arcade cabinet (Ghost Blasters).</summary>
    public const string GhostBlasterScene = "GhostBlasterGame";
    /// <summary>The Addressables key of the 2D game that the cabinet spawns when played.</summary>
    public const string GhostBlasterGameKey = "GhostBlasters Game";
    public static readonly Vector3 ArcadePosition = new Vector3(-30f, 0f, 10f);

    /// <summary>
    /// The cabinet: its interaction trigger with the spot to stand at, the camera on its screen,
    /// the screen's render texture, its own event system and the loader of the 2D game.
    /// </summary>
    private static void BuildGhostBlasterScene()
    {
        GameObject cabinet = Object3D("Arcade Cabinet");
        cabinet.SetActive(false);
        cabinet.transform.position = ArcadePosition;
        cabinet.layer = 2; // Ignore Raycast: the ground checks pass through trigger volumes
        PlayerInteractable interactable = InteractionBox(cabinet, new Vector3(0f, 0f, 1f));
        ArcadeInteractable arcade = cabinet.AddComponent<ArcadeInteractable>();
        arcade.Interactable = interactable;
        arcade.PlayerLookAtPoint = Object3D("Screen", cabinet.transform).transform;
        arcade.Camera = Object3D("Arcade Camera", cabinet.transform).AddComponent<CinemachineVirtualCamera>();
        arcade.Camera.Priority = 0;
        arcade.RenderTexture = new RenderTexture(320, 240, 0);
        arcade.RenderTextureMaterial = new Material(Shader.Find("Unlit/Texture"));
        arcade.EventSystem = Object3D("GhostBlasters EventSystem", cabinet.transform).AddComponent<EventSystem>();
        arcade.SceneLoader = Object3D("GhostBlasters", cabinet.transform).AddComponent<GhostBlasterSceneLoader>();
        SetField(arcade.SceneLoader, "GamePrefab", new AssetReference(GhostBlasterGameKey));
        cabinet.SetActive(true);
    }

    /// <summary>
    /// The 2D game: its camera (drawn into the cabinet's screen), the scene the ship and ghosts
    /// move in (about two units each way), the menu and gameplay texts, the ghosts, the ship with
    /// its shots and shockwave, and the upgrade pickups.
    /// </summary>
    private static GameObject GhostBlasterGamePrefab()
    {
        GameObject root = Engine.NewPrefab("2D Scene");
        GhostBlasters.GhostBlasterGame game = root.AddComponent<GhostBlasters.GhostBlasterGame>();
        game.SceneParent = Child(root.transform, "Scene").transform;
        // At most three ghosts at once, so the first wave ends after thirteen.
        game.maxAmountOfEnemies = 3;
        game.Camera2DGameObject = Child(root.transform, "2D Camera");
        Camera camera = game.Camera2DGameObject.AddComponent<Camera>();
        camera.orthographic = true;
        camera.orthographicSize = 2.5f;
        game.Camera2DGameObject.transform.localPosition = new Vector3(0f, 0f, -10f);
        game.Camera2DGameObject.SetActive(false);

        Transform canvas = Add<Canvas>("Canvas", root.transform).transform;
        game.Menu = Add<RectTransform>("Menu", canvas).gameObject;
        GameObject gameplay = Hidden("Gameplay UI", canvas);
        SetField(game, "gameplayUI", gameplay);
        SetField(game, "scoreText", Add<TextMeshProUGUI>("Score", gameplay.transform));
        game.livesText = Add<TextMeshProUGUI>("Lives", gameplay.transform);
        game.healthText = Add<TextMeshProUGUI>("Health", gameplay.transform);
        game.chargesText = Add<TextMeshProUGUI>("Charges", gameplay.transform);
        TextMeshProUGUI notification = Add<TextMeshProUGUI>("Notification", gameplay.transform);
        notification.gameObject.SetActive(false);
        SetField(game, "notificationText", notification);
        for (int i = 0; i < 5; i++)
        {
            Transform row = Add<RectTransform>("Highscore " + (i + 1), game.Menu.transform);
            game.UIHighscores.Add(new GhostBlasters.GhostBlasterGame.UIKeyValuePair
            {
                NameField = Add<TextMeshProUGUI>("Name", row),
                ScoreField = Add<TextMeshProUGUI>("Score", row)
            });
        }

        game.ExplosionObject = Sprite2D("Explosion", 0.3f);

        GameObject ghost = Sprite2D("Ghost", 0.3f);
        ghost.layer = LayerMask.NameToLayer("Obstacle");
        ghost.AddComponent<Rigidbody2D>().gravityScale = 0f;
        ghost.AddComponent<Collider2D>();
        ghost.AddComponent<GhostBlasters.Enemy>().Speed = 0.5f;
        System.Type spawnable = typeof(GhostBlasters.GhostBlasterGame).GetNestedType("SpawnableGhost", System.Reflection.BindingFlags.NonPublic);
        System.Array ghosts = System.Array.CreateInstance(spawnable, 1);
        object spawnableGhost = System.Activator.CreateInstance(spawnable);
        SetField(spawnableGhost, "prefab", ghost);
        SetField(spawnableGhost, "startingWaves", new[] { 1 });
        ghosts.SetValue(spawnableGhost, 0);
        SetField(game, "GhostPrefabs", ghosts);

        GameObject ship = Sprite2D("Ghost Blaster", 0.3f);
        ship.layer = LayerMask.NameToLayer("Player");
        ship.AddComponent<Rigidbody2D>().gravityScale = 0f;
        ship.AddComponent<Collider2D>();
        GhostBlasters.Player player = ship.AddComponent<GhostBlasters.Player>();
        player.acceleration = 1f;
        player.friction = 0.5f;
        player.FireDelaySeconds = 0.25f;
        player.Input = new GhostBlasters.Player.GhostBlasterInput { StickPrecision = AnimationCurve.Linear(-1f, -1f, 1f, 1f) };
        player.FMODEventReferenceShockwave = RuntimeManager.PathToEventReference("event:/various/ghostblasters/ghostblasters_shockwave");
        // The shot's collider sits at its tip, ahead of the ship it leaves.
        GameObject shot = Sprite2D("Shot", 0.3f);
        Collider2D shotCollider = shot.AddComponent<Collider2D>();
        shotCollider.isTrigger = true;
        shotCollider.offset = new Vector2(0f, 3f);
        GhostBlasters.Projectile projectile = shot.AddComponent<GhostBlasters.Projectile>();
        projectile.Speed = 4f;
        projectile.hitWallPrefab = game.ExplosionObject;
        SetField(projectile, "_renderer", shot.GetComponent<SpriteRenderer>());
        player.ProjectilePrefab = shot;
        GameObject wave = Sprite2D("Spectral Shockwave", 1f);
        GhostBlasters.SpectralShockwave shockwave = wave.AddComponent<GhostBlasters.SpectralShockwave>();
        shockwave.ColorPhaseGradient = new Gradient();
        shockwave.MaxSize = 0.1f;
        shockwave.layerMask = LayerMask.GetMask("Obstacle");
        player.ShockwavePrefab = wave;
        game.PlayerPrefab = ship;

        game.PickupPrefabs = new List<GhostBlasters.GhostBlasterGame.PickupPrefab>
        {
            Pickup<PickupBlasterPowerUpgrade>("Blaster Power Pickup"),
            Pickup<PickupBlasterSpeedUpgrade>("Blaster Speed Pickup"),
            Pickup<PickupScoreMultiplier>("Score Multiplier Pickup")
        };
        return root;
    }

    private static GhostBlasters.GhostBlasterGame.PickupPrefab Pickup<T>(string name) where T : BasePickup
    {
        GameObject pickup = Sprite2D(name, 0.3f);
        pickup.AddComponent<Collider2D>().isTrigger = true;
        pickup.AddComponent<PickupTrigger>().pickupData = ScriptableObject.CreateInstance<T>();
        return new GhostBlasters.GhostBlasterGame.PickupPrefab { prefab = pickup, weight = 1f };
    }

    private static GameObject Sprite2D(string name, float size)
    {
        GameObject sprite = Engine.NewPrefab(name);
        sprite.transform.localScale = new Vector3(size, size, size);
        sprite.AddComponent<SpriteRenderer>();
        return sprite;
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
    public static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
    }
}
