// Settings jobs (issue 13, D1–D5): the option controls of the settings menu, the listeners that
// apply them, and what is read back on the next start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using PlayerPrefsWrapping;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : GameTest, IDisposable
{
    private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

    void IDisposable.Dispose()
    {
        Thread.CurrentThread.CurrentCulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;
        Dispose();
    }

    // ---------- D1 general settings ----------

    [Fact]
    public void GeneralOptionsWritePrefsTheListenersApplyAndTheyAreReadBackAfterRestart()
    {
        GeneralPanel panel = BuildGeneralPanel();
        Engine.Step();
        Assert.True(panel.Subtitles.isOn);
        Assert.False(panel.Clock.activeSelf);

        panel.Subtitles.isOn = false;
        panel.TimeDisplay.OnMove(new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Right });
        panel.Sensitivity.value = 1f;
        Engine.Step();

        Assert.Equal(0, PlayerPrefs.GetInt(SettingKeys.SubtitleKey));
        Assert.False(DialogueManager.Instance.displaySettings.subtitleSettings.showNPCSubtitlesDuringLine);
        Assert.Equal(1, PlayerPrefs.GetInt("TimeDisplay"));
        Assert.True(panel.Clock.activeSelf);
        Assert.Equal("on", panel.TimeDisplay.optionText.text);
        Assert.Equal(2f, PlayerPrefs.GetFloat(SettingKeys.CameraSensitivityMouse));

        Restart();
        panel = BuildGeneralPanel();
        Engine.Step();

        Assert.False(panel.Subtitles.isOn);
        Assert.False(DialogueManager.Instance.displaySettings.subtitleSettings.showNPCSubtitlesDuringLine);
        Assert.Equal("on", panel.TimeDisplay.optionText.text);
        Assert.True(panel.Clock.activeSelf);
        Assert.Equal(1f, panel.Sensitivity.value);
    }

    [Theory]
    [InlineData(1, 1, 0)]
    [InlineData(1, 0, 1)]
    public void InvalidOptionsResetterTurnsSkipOffOnlyWhenContinueIsAlsoOn(int skip, int continueButton, int expectedSkip)
    {
        PlayerPrefs.SetInt(SettingKeys.SkipDialogueButton, skip);
        PlayerPrefs.SetInt(SettingKeys.ContinueButton, continueButton);

        Scenes.Add<InvalidOptionsResetter>("InvalidOptionsResetter");
        Engine.Step();

        Assert.Equal(expectedSkip, PlayerPrefs.GetInt(SettingKeys.SkipDialogueButton));
        Assert.Equal(continueButton, PlayerPrefs.GetInt(SettingKeys.ContinueButton));
    }

    [Fact]
    public void SelectorWrapsAroundBothEndsOfItsOptions()
    {
        GeneralPanel panel = BuildGeneralPanel();
        Engine.Step();

        panel.TimeDisplay.OnMove(new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Left });
        Assert.Equal(1, PlayerPrefs.GetInt("TimeDisplay"));
        panel.TimeDisplay.OnMove(new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Right });
        Assert.Equal(0, PlayerPrefs.GetInt("TimeDisplay"));
        Assert.False(panel.Clock.activeSelf);
    }

    [Fact]
    public void ToggleCountsOnlyAStoredOneAsOn()
    {
        PlayerPrefs.SetInt(SettingKeys.SubtitleKey, 2);
        GeneralPanel panel = BuildGeneralPanel();
        Engine.Step();

        Assert.False(panel.Subtitles.isOn);
    }

    // ---------- D2 graphics ----------

    [Fact]
    public void PresetChangeInThePausedGameSetsQualityLevelProfileAndEachListenerAppliesIt()
    {
        PlayerPrefs.SetInt(SettingKeys.GraphicsPresetKey, 1);
        Graphics graphics = BuildGraphics();
        StandardOptionSelector preset = Selector("PresetSelector", SettingKeys.GraphicsPresetKey, graphics.Canvas.transform,
            new StandardOptionSelectorOption("low", 0), new StandardOptionSelectorOption("medium", 1),
            new StandardOptionSelectorOption("high", 2), new StandardOptionSelectorOption("ultra", 3));
        Engine.Step();
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(15f, graphics.Terrain.heightmapPixelError);

        Time.timeScale = 0f;
        preset.OnMove(new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Right });
        Engine.Step();

        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Assert.Equal((int)GraphicsProfile.Quality4Steps.High, PlayerPrefs.GetInt(SettingKeys.TerrainQualityKey));
        Assert.Equal(10f, graphics.Terrain.heightmapPixelError);
        Assert.True(graphics.Bloom.enabled.value);
        Assert.Equal(UnityEngine.Rendering.PostProcessing.PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing, graphics.Layer.antialiasingMode);
        Assert.Equal(24, graphics.ContactShadows.m_raySamples);
    }

    [Fact]
    public void SingleOptionOnTheCustomPresetAppliesWithoutChangingTheLevel()
    {
        PlayerPrefs.SetInt(SettingKeys.GraphicsPresetKey, 4);
        PlayerPrefs.SetInt(SettingKeys.BloomKey, 1);
        Graphics graphics = BuildGraphics();
        Toggle bloom = Inactive<Toggle>("BloomToggle", graphics.Canvas.transform);
        bloom.gameObject.AddComponent<SetPlayerPrefs>().Key = SettingKeys.BloomKey;
        bloom.gameObject.SetActive(true);
        Engine.Step();
        Assert.True(graphics.Bloom.enabled.value);

        bloom.isOn = false;

        Assert.False(graphics.Bloom.enabled.value);
        Assert.Equal(4, QualitySettings.GetQualityLevel());
    }

    [Fact]
    public void ResolutionAndFrameRateListsFillFromTheWindowManager()
    {
        Scenes.Add<EventSystem>("EventSystem");
        Scenes.Add<WindowManager>("WindowManager");
        Transform tab = Scenes.Add<Canvas>("GraphicsTab").transform;
        StandardOptionSelector resolution = FilledSelector(SettingKeys.ResolutionKey, FillDropdownMenu.FillTypes.Resolutions, tab);
        StandardOptionSelector fps = FilledSelector(SettingKeys.TargetFps, FillDropdownMenu.FillTypes.Fps, tab);
        Engine.Step();

        Assert.Equal(new[] { "2560 x 1440", "1920 x 1080", "1600 x 900", "1280 x 720" }, Array.ConvertAll(resolution.options, o => o.name));
        Assert.Equal(new[] { 3, 2, 1, 0 }, Array.ConvertAll(resolution.options, o => o.value));
        Assert.Equal(new[] { "no limit", "30 fps", "60 fps", "120 fps", "144 fps" }, Array.ConvertAll(fps.options, o => o.name));

        fps.OnMove(new AxisEventData(EventSystem.current) { moveDir = MoveDirection.Right });
        Assert.Equal(1, PlayerPrefs.GetInt(SettingKeys.TargetFps));
    }

    // ---------- D3 volumes ----------

    [Fact]
    public void VolumeSlidersSetTheVcasAndTheMenuAppliesStoredVolumesOnTheNextStart()
    {
        Canvas canvas = Scenes.Add<Canvas>("AudioSettings");
        Slider master = VolumeSlider("Master", SettingKeys.MasterVolumeKey, AudioSettingsListener.VCAPath.Master, canvas.transform);
        Slider music = VolumeSlider("Music", SettingKeys.MusicVolumeKey, AudioSettingsListener.VCAPath.Music, canvas.transform);
        Engine.Step();
        Assert.Equal(1f, Volume("vca:/MASTER"));

        master.value = 0.25f;
        music.value = 0.5f;

        Assert.Equal(0.25f, Volume("vca:/MASTER"));
        Assert.Equal(0.5f, Volume("vca:/MUSIC"));

        Restart();
        Assert.True(Scenes.ReachMainMenu());

        Assert.Equal(0.25f, Volume("vca:/MASTER"));
        Assert.Equal(0.5f, Volume("vca:/MUSIC"));
    }

    // ---------- D4 rebind controls ----------

    [Fact]
    public void RebindButtonTakesTheNextKeySavesTheBindingsAndTheyLoadOnTheNextStart()
    {
        Controls controls = BuildControls();
        controls.Open();
        RebindActionButton interact = controls.Row("Interact");
        Assert.Equal("E", interact.RebindButtons[0].Image.sprite.name);

        interact.RebindButtons[0].Button.onClick.Invoke();
        Assert.True(controls.Window.PopupRebind.gameObject.activeSelf);
        Assert.True(interact.Action.IsListeningForBinding);
        Engine.Step(); // listening takes a key pressed after it began
        Press(KeyCode.F);

        Assert.False(controls.Window.PopupRebind.gameObject.activeSelf);
        Assert.Equal("F", interact.RebindButtons[0].Image.sprite.name);
        controls.Back.onClick.Invoke();
        Assert.True(controls.Window.PopupConfirmSave.gameObject.activeSelf);
        controls.Save.onClick.Invoke();
        Assert.Contains("A\tInteract\nK\tF\nD\tAction1\n", PlayerPrefs.GetString("Bindings Player Actions"));
        Assert.Equal(1, PlayerPrefs.GetInt(ControlsRebindWindow.KEY_CUSTOM_BINDINGS));

        Restart();
        BuildControls();
        Engine.Step();
        Input.SetKey(KeyCode.F, true);
        Engine.Step();
        Assert.True(InputManager.Instance.PlayerInput.Interact.IsPressed);
    }

    [Fact]
    public void AKeyTheActionHasIsRefusedAKeyOfAnotherActionIsTakenAndDiscardUndoesIt()
    {
        Controls controls = BuildControls();
        controls.Open();
        RebindActionButton walk = controls.Row("Walk Forward");
        walk.RebindButtons[0].Button.onClick.Invoke();
        Engine.Step();

        Press(KeyCode.UpArrow);

        Assert.True(walk.Action.IsListeningForBinding);
        Assert.Equal("Input: UpArrow is already reserved by actions: \nWalk Forward\n", controls.Window.PopupRebindRejectedText.text);
        Assert.Equal(new[] { "W", "UpArrow" }, KeyNames(walk.Action));

        Press(KeyCode.E);

        Assert.False(controls.Window.PopupRebind.gameObject.activeSelf);
        Assert.Equal(new[] { "E", "UpArrow" }, KeyNames(walk.Action));
        Assert.Equal(new[] { "E" }, KeyNames(InputManager.Instance.PlayerInput.Interact));

        controls.Back.onClick.Invoke();
        controls.Discard.onClick.Invoke();

        Assert.False(controls.Window.gameObject.activeSelf);
        Assert.Equal(new[] { "W", "UpArrow" }, KeyNames(InputManager.Instance.PlayerInput.WalkForward));
        Assert.False(PlayerPrefs.HasKey("Bindings Player Actions"));
    }

    [Fact]
    public void ClearingTheOnlyKeyOfAnActionRefusesToCloseAndPointsAtTheAction()
    {
        Controls controls = BuildControls();
        controls.Open();
        RebindActionButton interact = controls.Row("Interact");
        interact.RebindButtons[0].Button.onClick.Invoke();
        Engine.Step();

        // Holding the clear key for a second removes the binding being rebound.
        Input.SetKey(KeyCode.Delete, true);
        Engine.Run(65);
        Input.SetKey(KeyCode.Delete, false);
        Assert.Empty(KeyNames(interact.Action));
        controls.Back.onClick.Invoke();

        Assert.True(controls.Window.PopupConfirmMinBindings.gameObject.activeSelf);
        Assert.True(controls.Window.gameObject.activeSelf);
        Assert.False(controls.Window.PopupConfirmSave.gameObject.activeSelf);

        controls.MinBindingsOk.onClick.Invoke();

        Assert.Same(interact.gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void ResetRestoresTheDefaultBindingsAndStoresThemAsDefault()
    {
        Controls controls = BuildControls();
        controls.Open();
        controls.Row("Interact").RebindButtons[0].Button.onClick.Invoke();
        Engine.Step();
        Press(KeyCode.F);
        controls.Back.onClick.Invoke();
        controls.Save.onClick.Invoke();

        controls.Open();
        controls.Reset.onClick.Invoke();
        controls.Back.onClick.Invoke();
        controls.Save.onClick.Invoke();

        Assert.Equal("E", InputManager.Instance.PlayerInput.Interact.Bindings[0].Name);
        Assert.Contains("A\tInteract\nK\tE\n", PlayerPrefs.GetString("Bindings Player Actions"));
        Assert.Equal(0, PlayerPrefs.GetInt(ControlsRebindWindow.KEY_CUSTOM_BINDINGS));
    }

    /// <summary>The names of the action's keyboard bindings, in order.</summary>
    private static string[] KeyNames(InControl.PlayerAction action) =>
        action.Bindings.Where(b => b.BindingSourceType == InControl.BindingSourceType.KeyBindingSource).Select(b => b.Name).ToArray();

    // ---------- D5 language ----------

    [Fact]
    public void FirstStartDetectsTheSystemLanguageAndChoosingOneRelocalisesTextAndFonts()
    {
        Localisation loc = BuildLocalisation();
        Scenes.Add<DetectSystemLanguage>("DetectSystemLanguage");
        Engine.Step();

        Assert.Equal("en", PlayerPrefs.GetString(SettingKeys.LanguageKey));
        Assert.Equal("en", Localization.language);

        Button french = LanguageButton("fr", loc.Canvas.transform);
        Engine.Step();
        french.OnPointerClick(new PointerEventData(EventSystem.current));

        Assert.Equal("fr", PlayerPrefs.GetString(SettingKeys.LanguageKey));
        Assert.Equal("fr", Localization.language);
        Assert.Equal("Continuer", loc.Option.optionText.text);
        Assert.Same(loc.French.UIFontAsset, loc.FontText.font);
        Assert.Same(loc.French.DropShadowFontAsset, loc.Subtitle.font);
        Assert.Equal("fr-FR", Thread.CurrentThread.CurrentCulture.Name);
    }

    [Fact]
    public void AStoredLanguageWinsOverTheSystemLanguageOnStart()
    {
        PlayerPrefs.SetString(SettingKeys.LanguageKey, "de");
        Scenes.Add<DetectSystemLanguage>("DetectSystemLanguage");
        Engine.Step();

        Assert.Equal("de", Localization.language);
        Assert.Equal("de", PlayerPrefs.GetString(SettingKeys.LanguageKey));
    }

    // ---------- scene pieces ----------

    private class Controls
    {
        public ControlsRebindWindow Window;
        public Button Back, Reset, Save, Discard, MinBindingsOk;

        /// <summary>Opens the controls tab with its rebind window, as the settings menu does.</summary>
        public void Open()
        {
            Window.transform.parent.gameObject.SetActive(true);
            Window.gameObject.SetActive(true);
            Engine.Step();
        }

        public RebindActionButton Row(string action)
        {
            foreach (RebindActionButton[] rows in Window.rebindButtons.Values)
                foreach (RebindActionButton row in rows)
                    if (row.Action.Name == action)
                        return row;
            return null;
        }
    }

    /// <summary>
    /// The input manager with its bindings manager, and the settings menu's controls tab: the
    /// rebind window (closed) with its row prefabs, rebind popup and confirm popups.
    /// </summary>
    private Controls BuildControls()
    {
        Scenes.Add<EventSystem>("EventSystem");
        Scenes.Add<InputTypeBroadcaster>("InputTypeBroadcaster");
        GameObject input = new GameObject("InputManager");
        input.AddComponent<InputManager>();
        input.AddComponent<BindingsManager>();
        input.AddComponent<InControl.InputModuleActionAdapter>();
        Glyph("F", LakeAddressableExtensions.LABEL_BUTTON_IMAGES);
        Scenes.Add<ControllerImageLibrary>("ControllerImageLibrary");

        Transform tab = Scenes.Add<Canvas>("ControlsTab").transform;
        ControlsRebindWindow window = Inactive<ControlsRebindWindow>("ControlsRebindWindow", tab);
        window.prefabControlBlock = Engine.NewPrefab("ControlBlock");
        window.prefabControlBlock.AddComponent<RectTransform>();
        window.prefabTitle = Engine.NewPrefab("ControlTitle");
        window.prefabTitle.AddComponent<TextMeshProUGUI>();
        window.prefabTitle.AddComponent<PixelCrushers.DialogueSystem.TextMeshProSupport.LocalizeTextMeshPro>();
        window.prefabControlButton = ControlButtonPrefab();
        window.ColorConflict = Color.red;
        window.ContainerControls = Scenes.Add<RectTransform>("Controls", window.transform);
        window.ScrollRect = Scenes.Add<ScrollRect>("ScrollView", window.transform);
        window.PopupRebind = Hidden("PopupRebind", window.transform);
        window.PopupRebindText = Scenes.Add<TextMeshProUGUI>("PopupRebindText", window.PopupRebind);
        window.PopupRebindRejectedText = Scenes.Add<TextMeshProUGUI>("PopupRebindRejectedText", window.PopupRebind);
        window.CancelImagePopupRebind = Scenes.Add<Image>("Cancel", Scenes.Add<RectTransform>("CancelHold", window.PopupRebind));
        window.ClearImagePopupRebind = Scenes.Add<Image>("Clear", Scenes.Add<RectTransform>("ClearHold", window.PopupRebind));
        window.ResetImagePopupRebind = Scenes.Add<Image>("Reset", Scenes.Add<RectTransform>("ResetHold", window.PopupRebind));
        window.ImageInputToRebind = Scenes.Add<Image>("InputImage", window.PopupRebind);
        window.TextInputToRebind = Scenes.Add<TextMeshProUGUI>("InputText", window.PopupRebind);
        window.PopupConfirmSave = Hidden("PopupConfirmSave", tab);
        window.PopupConfirmConflicts = Hidden("PopupConfirmConflicts", tab);
        window.PopupConfirmMinBindings = Hidden("PopupConfirmMinBindings", tab);
        window.ButtonsBottom = Scenes.Add<RectTransform>("ButtonsBottom", window.transform);
        window.EnableOnClose = new GameObject[0];
        Controls controls = new Controls
        {
            Window = window,
            Back = Scenes.Add<Button>("Back", window.ButtonsBottom),
            Reset = Scenes.Add<Button>("ResetToDefault", window.ButtonsBottom),
            Save = Scenes.Add<Button>("Save", window.PopupConfirmSave),
            Discard = Scenes.Add<Button>("Discard", window.PopupConfirmSave),
            MinBindingsOk = Scenes.Add<Button>("Ok", window.PopupConfirmMinBindings)
        };
        controls.Back.onClick.AddListener(window.CloseMenu);
        controls.Reset.onClick.AddListener(window.ResetBindingsToDefault);
        controls.Save.onClick.AddListener(window.ConfirmSave);
        controls.Discard.onClick.AddListener(window.DiscardChanges);
        controls.MinBindingsOk.onClick.AddListener(window.ConfirmMinBindings);
        return controls;
    }

    /// <summary>A button sprite filed under the glyph library's labels.</summary>
    private static void Glyph(string name, params string[] labels)
    {
        Sprite sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
        sprite.name = name;
        foreach (string label in labels)
            Addressables.Register(label, sprite);
    }

    /// <summary>A row: the action's label and two slots (an image and a label each).</summary>
    private static GameObject ControlButtonPrefab()
    {
        GameObject prefab = Engine.NewPrefab("ControlButton");
        prefab.AddComponent<RectTransform>();
        prefab.AddComponent<Button>();
        RebindActionButton row = prefab.AddComponent<RebindActionButton>();
        row.LabelName = Scenes.Add<TextMeshProUGUI>("Label", prefab.transform);
        row.LabelName.gameObject.AddComponent<PixelCrushers.DialogueSystem.TextMeshProSupport.LocalizeTextMeshPro>();
        row.RebindButtons = new RebindSourceButton[2];
        for (int i = 0; i < 2; i++)
        {
            RebindSourceButton slot = Scenes.Add<Button>("Slot" + (i + 1), prefab.transform).gameObject.AddComponent<RebindSourceButton>();
            slot.Image = Scenes.Add<Image>("Image", slot.transform);
            Scenes.Add<TextMeshProUGUI>("Text", slot.transform).gameObject.AddComponent<PixelCrushers.DialogueSystem.TextMeshProSupport.LocalizeTextMeshPro>();
            row.RebindButtons[i] = slot;
        }
        return prefab;
    }

    private class Graphics
    {
        public Canvas Canvas;
        public Terrain Terrain;
        public UnityEngine.Rendering.PostProcessing.Bloom Bloom;
        public UnityEngine.Rendering.PostProcessing.PostProcessLayer Layer;
        public NGSS_ContactShadows ContactShadows;
    }

    /// <summary>
    /// The graphics manager with its desktop profile and the four quality steps, and the world's
    /// quality listeners: terrain, post-processing volume and camera.
    /// </summary>
    private Graphics BuildGraphics()
    {
        Scenes.Add<EventSystem>("EventSystem");
        var steps = (GraphicsProfile.Quality4Steps[])Enum.GetValues(typeof(GraphicsProfile.Quality4Steps));
        GraphicsManager manager = Inactive<GraphicsManager>("GraphicsManager");
        string key = "Graphics Desktop " + Guid.NewGuid().ToString("N");
        Addressables.Register(key, ScriptableObject.CreateInstance<GraphicsProfile>());
        manager.Desktop_GraphicsProfilesAssetReference = new AssetReferenceT<GraphicsProfile>(key);
        foreach (GraphicsProfile.Quality4Steps step in steps)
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
        manager.gameObject.SetActive(true);

        Terrain terrain = Scenes.Add<Terrain>("Terrain");
        Scenes.Add<TerrainQuality>("TerrainQuality").terrain = terrain;

        var volume = Scenes.Add<UnityEngine.Rendering.PostProcessing.PostProcessVolume>("PostProcessing");
        volume.sharedProfile = ScriptableObject.CreateInstance<UnityEngine.Rendering.PostProcessing.PostProcessProfile>();
        volume.sharedProfile.AddSettings<UnityEngine.Rendering.PostProcessing.Bloom>();
        volume.gameObject.AddComponent<PostProcessingQuality>();

        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.SetActive(false);
        CameraQuality cameraQuality = cameraObject.AddComponent<CameraQuality>();
        cameraQuality.camera = cameraObject.AddComponent<Camera>();
        cameraQuality.postProcessLayer = cameraObject.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
        cameraQuality.contactShadows = cameraObject.AddComponent<NGSS_ContactShadows>();
        cameraObject.SetActive(true);

        volume.profile.TryGetSettings(out UnityEngine.Rendering.PostProcessing.Bloom bloom);
        return new Graphics
        {
            Canvas = Scenes.Add<Canvas>("SettingsCanvas"), Terrain = terrain, Bloom = bloom,
            Layer = cameraQuality.postProcessLayer, ContactShadows = cameraQuality.contactShadows
        };
    }

    private StandardOptionSelector FilledSelector(string key, FillDropdownMenu.FillTypes type, Transform parent)
    {
        StandardOptionSelector selector = Selector(key + "Selector", key, parent);
        selector.gameObject.SetActive(false);
        FillSettingOptions fill = selector.gameObject.AddComponent<FillSettingOptions>();
        Scenes.SetField(fill, "optionSelector", selector);
        Scenes.SetField(fill, "fillType", type);
        selector.gameObject.SetActive(true);
        return selector;
    }

    private class GeneralPanel
    {
        public Toggle Subtitles;
        public StandardOptionSelector TimeDisplay;
        public Slider Sensitivity;
        public GameObject Clock;
    }

    /// <summary>
    /// The general tab of the settings menu, the HUD clock and the dialogue settings that listen
    /// to it, as the scenes hold them.
    /// </summary>
    private GeneralPanel BuildGeneralPanel()
    {
        Localisation loc = BuildLocalisation();
        Transform tab = loc.Canvas.transform;

        Toggle subtitles = Inactive<Toggle>("SubtitlesToggle", tab);
        subtitles.gameObject.AddComponent<SetPlayerPrefs>().Key = SettingKeys.SubtitleKey;
        subtitles.gameObject.SetActive(true);

        StandardOptionSelector timeDisplay = Selector("TimeDisplaySelector", "TimeDisplay", tab,
            new StandardOptionSelectorOption("off", 0), new StandardOptionSelectorOption("on", 1));

        Slider sensitivity = Scenes.Add<Slider>("SensitivitySlider", tab);
        sensitivity.maxValue = 1f;
        sensitivity.value = 0.5f;
        Slider(sensitivity, SettingKeys.CameraSensitivityMouse, option => option.useCurve = true);

        PlayerPrefShowElement show = Inactive<PlayerPrefShowElement>("Clock", tab);
        Scenes.SetField(show, "settingsString", "TimeDisplay");
        Scenes.SetField(show, "defaultValue", 0);
        GameObject clock = show.gameObject;
        clock.SetActive(true);

        return new GeneralPanel { Subtitles = subtitles, TimeDisplay = timeDisplay, Sensitivity = sensitivity, Clock = clock };
    }

    private class Localisation
    {
        public Canvas Canvas;
        public LocalizedFontSettings French;
        public StandardOptionSelector Option;
        public TextMeshProUGUI FontText;
        public TextMeshProUGUI Subtitle;
    }

    /// <summary>
    /// The event system, the dialogue manager and its settings manager, and the font manager with
    /// an English and a French font set.
    /// </summary>
    private Localisation BuildLocalisation()
    {
        Scenes.Add<EventSystem>("EventSystem");
        Scenes.Add<InputTypeBroadcaster>("InputTypeBroadcaster");
        Scenes.Add<DialogueSystemController>("Dialogue Manager");

        LocalizedFontSettings english = FontSettings("en", null);
        LocalizedFontSettings french = FontSettings("fr", "fr-FR");
        LocalizedFontManager fonts = Inactive<LocalizedFontManager>("LocalizedFontManager");
        Scenes.SetField(fonts, "fontSettingsAssetReferences", FontReferences(fonts, ("en", english), ("fr", french)));
        fonts.gameObject.SetActive(true);

        Canvas canvas = Scenes.Add<Canvas>("SettingsCanvas");
        TextMeshProUGUI subtitle = Scenes.Add<TextMeshProUGUI>("Subtitle", canvas.transform);
        DialogueManagerSettingsManager dialogueSettings = Inactive<DialogueManagerSettingsManager>("DialogueManagerSettingsManager");
        Scenes.SetField(dialogueSettings, "subtitleText", new[] { subtitle });
        Scenes.SetField(dialogueSettings, "characterText", new TextMeshProUGUI[0]);
        Scenes.SetField(dialogueSettings, "responsesParent", Scenes.Add<RectTransform>("Responses", canvas.transform).transform);
        Scenes.SetField(dialogueSettings, "tutorialButtonImage", Scenes.Add<RectTransform>("TutorialImage", canvas.transform));
        dialogueSettings.gameObject.SetActive(true);

        StandardOptionSelector option = Selector("ContinueSelector", SettingKeys.ContinueButton, canvas.transform,
            new StandardOptionSelectorOption("Continue", 0));
        option.optionTextLocalizer = option.optionText.gameObject.AddComponent<PixelCrushers.LocalizeUI>();

        TextMeshProUGUI fontText = Scenes.Add<TextMeshProUGUI>("Title", canvas.transform);
        fontText.font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        fontText.gameObject.AddComponent<TMProLocalizedFontChanger>();

        return new Localisation { Canvas = canvas, French = french, Option = option, FontText = fontText, Subtitle = subtitle };
    }

    private static LocalizedFontSettings FontSettings(string country, string culture)
    {
        LocalizedFontSettings settings = ScriptableObject.CreateInstance<LocalizedFontSettings>();
        settings.CountryCode = country;
        settings.CultureCode = culture;
        settings.UIFontAsset = ScriptableObject.CreateInstance<TMP_FontAsset>();
        settings.DropShadowFontAsset = ScriptableObject.CreateInstance<TMP_FontAsset>();
        settings.OutlineFontAsset = ScriptableObject.CreateInstance<TMP_FontAsset>();
        return settings;
    }

    /// <summary>The manager's serialized list of (language, font settings reference) entries.</summary>
    private static object FontReferences(LocalizedFontManager fonts, params (string language, LocalizedFontSettings settings)[] entries)
    {
        var field = typeof(LocalizedFontManager).GetField("fontSettingsAssetReferences", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        var list = (System.Collections.IList)Activator.CreateInstance(field.FieldType);
        Type entryType = field.FieldType.GetGenericArguments()[0];
        foreach (var (language, settings) in entries)
        {
            string key = "Fonts " + language + " " + Guid.NewGuid().ToString("N");
            Addressables.Register(key, settings);
            object entry = Activator.CreateInstance(entryType, true);
            Scenes.SetField(entry, "language", language);
            Scenes.SetField(entry, "localizedFontSettings", new AssetReference(key));
            list.Add(entry);
        }
        return list;
    }

    private Button LanguageButton(string code, Transform parent)
    {
        Button button = Inactive<Button>("Language " + code, parent);
        button.gameObject.AddComponent<SetSelectedObject>();
        LanguageSelectButton language = button.gameObject.AddComponent<LanguageSelectButton>();
        Scenes.SetField(language, "languageCode", code);
        Scenes.SetField(language, "selectedLanguageHighlight", Scenes.Add<RectTransform>("Highlight", button.transform).gameObject);
        button.gameObject.SetActive(true);
        return button;
    }

    private StandardOptionSelector Selector(string name, string key, Transform parent, params StandardOptionSelectorOption[] options)
    {
        Button button = Inactive<Button>(name, parent);
        StandardOptionSelector selector = button.gameObject.AddComponent<StandardOptionSelector>();
        selector.settingKey = key;
        selector.options = options;
        selector.optionText = Scenes.Add<TextMeshProUGUI>("OptionText", button.transform);
        button.gameObject.SetActive(true);
        return selector;
    }

    private static OptionSlider Slider(Slider slider, string key, Action<OptionSlider> configure = null)
    {
        slider.gameObject.SetActive(false);
        OptionSlider option = slider.gameObject.AddComponent<OptionSlider>();
        option.slider = slider;
        option.key = key;
        option.behavioursToEnable = new Behaviour[0];
        option.imagesToChangeColor = new Image[0];
        option.textToChange = new TextMeshProUGUI[0];
        option.textLocalizers = new PixelCrushers.LocalizeUI[0];
        configure?.Invoke(option);
        slider.gameObject.SetActive(true);
        return option;
    }

    private Slider VolumeSlider(string name, string key, AudioSettingsListener.VCAPath vca, Transform parent)
    {
        Slider slider = Scenes.Add<Slider>(name + "Slider", parent);
        slider.value = 1f;
        Slider(slider, key);
        AudioSettingsListener listener = Scenes.Add<AudioSettingsListener>(name + "Listener");
        listener.VCA = vca;
        listener.Key = key;
        return slider;
    }

    private static float Volume(string vca)
    {
        RuntimeManager.GetVCA(vca).getVolume(out float volume);
        return volume;
    }

    /// <summary>
    /// Quits (the engine writes the preferences), then starts a fresh engine and process state
    /// that reads them again.
    /// </summary>
    private static void Restart()
    {
        Application.Quit();
        Engine.Reset();
        StaticState.Restore();
        PlayerPrefs.Reload();
        Scenes.Register();
    }

    private static RectTransform Hidden(string name, Transform parent)
    {
        RectTransform panel = Scenes.Add<RectTransform>(name, parent);
        panel.gameObject.SetActive(false);
        return panel;
    }

    /// <summary>Adds the component on an inactive object, so its fields are set before it wakes.</summary>
    private static T Inactive<T>(string name, Transform parent = null) where T : Component
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        gameObject.SetActive(false);
        if (parent != null)
            gameObject.transform.SetParent(parent, false);
        return gameObject.AddComponent<T>();
    }
}
