// Settings jobs: the settings menu of the main menu and of the pause menu, the
// listeners that apply its options, and what is read back on the next start.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using FMODUnity;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : GameTest, IDisposable
{
    /// <summary>
    /// Captured when the test class is built, before any test runs, so the culture can be put back
    /// afterwards: the language test leaves the thread's culture set to fr-FR.
    /// </summary>
    private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

    /// <summary>
    /// Restores both the formatting culture and the UI culture to the captured one, then runs the
    /// teardown this class inherits.
    /// </summary>
    void IDisposable.Dispose()
    {
        Thread.CurrentThread.CurrentCulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;
        // Resolves to the Dispose inherited from GameTest, because the explicit interface method
        // above cannot be called by its bare name.
        Dispose();
    }

    // ---------- general settings ----------

    [Fact]
    public void GeneralOptionsInThePauseMenuAreReadByTheGameAndKeptForTheNextStart()
    {
        StartEndlessOnFoot();
        Transform general = Tab(OpenSettingsInThePauseMenu(), "General");
        // GameObject.Find only returns active objects and the clock starts hidden, so it is
        // reached through its canvas's transform.Find instead.
        GameObject clock = GameObject.Find("HUD Canvas").transform.Find("Clock").gameObject;
        Assert.True(Get<Toggle>(general, "Subtitles").isOn);
        Assert.False(clock.activeSelf);

        Get<Toggle>(general, "Invert X").isOn = true;
        Get<Toggle>(general, "Minimap").isOn = false;
        Get<Toggle>(general, "Subtitles").isOn = false;
        // The selector starts at option 0, so one step right turns the time display to 1, which
        // reads "on".
        Move(Get<StandardOptionSelector>(general, "Time Display"), MoveDirection.Right);
        Get<Slider>(general, "Sensitivity").value = 1f;
        // One frame lets the settings listeners react to the changed values before they are
        // checked.
        Engine.Step();

        Assert.Equal(0, PlayerPrefs.GetInt(SettingKeys.SubtitleKey));
        Assert.False(DialogueManager.Instance.displaySettings.subtitleSettings.showNPCSubtitlesDuringLine);
        Assert.Equal(1, PlayerPrefs.GetInt("TimeDisplay"));
        Assert.True(clock.activeSelf);
        Assert.Equal("on", Get<StandardOptionSelector>(general, "Time Display").optionText.text);
        // The slider was set to 1, and the stored sensitivity read back is 2.
        Assert.Equal(2f, PlayerPrefs.GetFloat(SettingKeys.CameraSensitivityMouse));
        // Back leaves the settings for the pause menu; again, it resumes.
        Press(KeyCode.Escape);
        Assert.True(GameManager.Instance.PauseMenu.activeSelf);
        // A time scale of 0 shows that the game is still paused after leaving the settings.
        Assert.Equal(0f, Time.timeScale);
        Press(KeyCode.Escape);
        // Gives the resumed game 30 frames before the mouse is moved, so the camera check runs on
        // a running game.
        Engine.Run(30);
        AssertMouseTurnsTheCameraInvertedAndTheMinimapIsHidden();

        // Everything after this line runs on a fresh engine that only has the stored preferences,
        // so each repeated check proves the option was kept.
        Restart();
        StartEndlessOnFoot();

        // The same camera and minimap check as before the restart, now driven only by the reloaded
        // preferences.
        AssertMouseTurnsTheCameraInvertedAndTheMinimapIsHidden();
        Assert.False(DialogueManager.Instance.displaySettings.subtitleSettings.showNPCSubtitlesDuringLine);
        general = Tab(OpenSettingsInThePauseMenu(), "General");
        Assert.False(Get<Toggle>(general, "Subtitles").isOn);
        Assert.Equal("on", Get<StandardOptionSelector>(general, "Time Display").optionText.text);
        Assert.True(GameObject.Find("HUD Canvas").transform.Find("Clock").gameObject.activeSelf);
        // The slider shows 1 again, while the stored value is 2.
        Assert.Equal(1f, Get<Slider>(general, "Sensitivity").value);
    }

    /// <summary>The mouse's horizontal orbit, 0.5 * 40 (horizontal speed) * 2 (sensitivity), inverted.</summary>
    private static void AssertMouseTurnsTheCameraInvertedAndTheMinimapIsHidden()
    {
        // OrbitX is read before and after a single frame of mouse input, so the change comes only
        // from that frame.
        PlayerCameraMouseOrbit orbit = GameManager.Instance.PlayerCameraController.mouseOrbit;
        float yaw = orbit.OrbitX;
        Input.SetAxis("Mouse X", 0.5f);
        Engine.Step();
        Input.SetAxis("Mouse X", 0f);

        // Inverted means the yaw moves against the mouse, so 40 is subtracted. WrapAngle puts the
        // expected value into the same angle range as OrbitX, and the comparison uses three
        // decimal places.
        Assert.Equal(Lanmevia.Extensions.WrapAngle(yaw - 40f), orbit.OrbitX, 3);
        Assert.False(TimeManager.Instance.Minimap.Panel.activeSelf);
    }

    /// <summary>
    /// Case one: skip and continue both stored as 1, so skip is reset to 0. Case two: continue is
    /// 0, so skip stays 1. The continue value is never changed.
    /// </summary>
    [Theory]
    [InlineData(1, 1, 0)]
    [InlineData(1, 0, 1)]
    public void InvalidOptionsResetterTurnsSkipOffOnlyWhenContinueIsAlsoOn(int skip, int continueButton, int expectedSkip)
    {
        PlayerPrefs.SetInt(SettingKeys.SkipDialogueButton, skip);
        PlayerPrefs.SetInt(SettingKeys.ContinueButton, continueButton);

        // The reset runs on the way to the main menu, so the stored values are read back after it.
        Assert.True(Scenes.ReachMainMenu());

        Assert.Equal(expectedSkip, PlayerPrefs.GetInt(SettingKeys.SkipDialogueButton));
        Assert.Equal(continueButton, PlayerPrefs.GetInt(SettingKeys.ContinueButton));
    }

    [Fact]
    public void SelectorWrapsAroundBothEndsOfItsOptions()
    {
        Assert.True(Scenes.ReachMainMenu());
        StandardOptionSelector timeDisplay = Get<StandardOptionSelector>(Tab(OpenSettingsInTheMenu(), "General"), "Time Display");

        // From the unset value 0, left wraps to index 1, the last one. Right from 1 wraps back to
        // 0, so this selector holds two options.
        Move(timeDisplay, MoveDirection.Left);
        Assert.Equal(1, PlayerPrefs.GetInt("TimeDisplay"));
        Move(timeDisplay, MoveDirection.Right);
        Assert.Equal(0, PlayerPrefs.GetInt("TimeDisplay"));
    }

    [Fact]
    public void ToggleCountsOnlyAStoredOneAsOn()
    {
        // Any stored value other than 1 counts as off, so 2 gives an unchecked toggle.
        PlayerPrefs.SetInt(SettingKeys.SubtitleKey, 2);
        Assert.True(Scenes.ReachMainMenu());

        Transform general = Tab(OpenSettingsInTheMenu(), "General");

        Assert.False(Get<Toggle>(general, "Subtitles").isOn);
    }

    // ---------- graphics ----------

    [Fact]
    public void PresetChangeInThePausedGameSetsQualityLevelProfileAndEachListenerAppliesIt()
    {
        // The game starts on preset 1, which gives quality level 1 and a terrain pixel error of
        // 15.
        PlayerPrefs.SetInt(SettingKeys.GraphicsPresetKey, 1);
        StartEndlessOnFoot();
        Terrain terrain = UnityEngine.Object.FindObjectOfType<Terrain>();
        Camera camera = CameraManager.Instance.MainCamera;
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(15f, terrain.heightmapPixelError);

        // One step right moves to preset 2. After one frame, quality level 2, the stored terrain
        // quality, the terrain itself, bloom, anti-aliasing and contact shadows have all been
        // updated.
        Move(Get<StandardOptionSelector>(Tab(OpenSettingsInThePauseMenu(), "Graphics"), "Preset"), MoveDirection.Right);
        Engine.Step();

        Assert.Equal(2, QualitySettings.GetQualityLevel());
        Assert.Equal((int)GraphicsProfile.Quality4Steps.High, PlayerPrefs.GetInt(SettingKeys.TerrainQualityKey));
        Assert.Equal(10f, terrain.heightmapPixelError);
        Assert.True(Bloom().enabled.value);
        Assert.Equal(UnityEngine.Rendering.PostProcessing.PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing, camera.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>().antialiasingMode);
        Assert.Equal(24, camera.GetComponent<NGSS_ContactShadows>().m_raySamples);
    }

    [Fact]
    public void TerrainSwitchedOffAndOnAgainStillFollowsThePreset()
    {
        PlayerPrefs.SetInt(SettingKeys.GraphicsPresetKey, 1);
        StartEndlessOnFoot();
        TerrainQuality quality = UnityEngine.Object.FindObjectOfType<TerrainQuality>();
        // Disabling and re-enabling the component runs its disable and enable handlers. The check
        // then shows that it still reacts to a preset change afterwards.
        quality.enabled = false;
        quality.enabled = true;

        Move(Get<StandardOptionSelector>(Tab(OpenSettingsInThePauseMenu(), "Graphics"), "Preset"), MoveDirection.Right);
        Engine.Step();

        Assert.Equal(10f, quality.terrain.heightmapPixelError);
    }

    [Fact]
    public void SingleOptionOnTheCustomPresetAppliesWithoutChangingTheLevel()
    {
        // With preset 4 stored, a single option can change on its own without moving the quality
        // level off 4.
        PlayerPrefs.SetInt(SettingKeys.GraphicsPresetKey, 4);
        PlayerPrefs.SetInt(SettingKeys.BloomKey, 1);
        StartEndlessOnFoot();
        Assert.True(Bloom().enabled.value);

        // No frame is stepped after this, so the bloom change is applied as soon as the toggle's
        // value changes.
        Get<Toggle>(Tab(OpenSettingsInThePauseMenu(), "Graphics"), "Bloom").isOn = false;

        Assert.False(Bloom().enabled.value);
        Assert.Equal(4, QualitySettings.GetQualityLevel());
    }

    [Fact]
    public void PostProcessingSwitchedOffAndOnAgainStillFollowsTheBloomOption()
    {
        PlayerPrefs.SetInt(SettingKeys.GraphicsPresetKey, 4);
        PlayerPrefs.SetInt(SettingKeys.BloomKey, 1);
        StartEndlessOnFoot();
        PostProcessingQuality quality = UnityEngine.Object.FindObjectOfType<PostProcessingQuality>();
        // Same disable and enable round trip as for the terrain, here checking that the bloom
        // toggle still reaches the volume.
        quality.enabled = false;
        quality.enabled = true;

        Get<Toggle>(Tab(OpenSettingsInThePauseMenu(), "Graphics"), "Bloom").isOn = false;

        Assert.False(Bloom().enabled.value);
    }

    /// <summary>The world's post-processing bloom.</summary>
    private static UnityEngine.Rendering.PostProcessing.Bloom Bloom()
    {
        // TryGetSettings leaves bloom null when the profile holds no Bloom settings, so the
        // callers' enabled.value would then fail.
        UnityEngine.Object.FindObjectOfType<PostProcessingQuality>().volume.profile.TryGetSettings(out UnityEngine.Rendering.PostProcessing.Bloom bloom);
        return bloom;
    }

    [Fact]
    public void ResolutionWindowModeRefreshRateAndFpsChoicesApplyAndAgainOnTheNextStart()
    {
        Assert.True(Scenes.ReachMainMenu());
        Transform graphics = Tab(OpenSettingsInTheMenu(), "Graphics");
        StandardOptionSelector resolution = Get<StandardOptionSelector>(graphics, "Resolution");
        StandardOptionSelector fps = Get<StandardOptionSelector>(graphics, "Fps");
        // Resolutions are listed from largest to smallest.
        Assert.Equal(new[] { "2560 x 1440", "1920 x 1080", "1600 x 900", "1280 x 720" }, Array.ConvertAll(resolution.options, o => o.name));
        // Their values run the other way, 3 down to 0, so an option's value is not its list index.
        Assert.Equal(new[] { 3, 2, 1, 0 }, Array.ConvertAll(resolution.options, o => o.value));
        Assert.Equal(new[] { "no limit", "30 fps", "60 fps", "120 fps", "144 fps" }, Array.ConvertAll(fps.options, o => o.name));

        // Unset, each shows the one in force: 1920 x 1080, borderless and 60 Hz.
        Move(resolution, MoveDirection.Left);
        // One step right turns borderless into windowed, and the refresh rate moves from 60 Hz to
        // 144 Hz.
        Move(Get<StandardOptionSelector>(graphics, "Window Mode"), MoveDirection.Right);
        Move(Get<StandardOptionSelector>(graphics, "Refresh Rate"), MoveDirection.Right);
        // The fps selector starts on "no limit" at index 0, so one step right gives index 1, "30
        // fps", which is why TargetFps is 1 and the target frame rate is 30.
        Move(fps, MoveDirection.Right);

        // The fps choice is stored by its index in the list, not by its frame rate.
        Assert.Equal(1, PlayerPrefs.GetInt(SettingKeys.TargetFps));
        AssertScreen(2560, FullScreenMode.Windowed, 144, 30);

        Restart();
        Assert.True(Scenes.ReachMainMenu());

        // After the restart nothing is moved, so the screen values must come from the stored
        // choices alone.
        AssertScreen(2560, FullScreenMode.Windowed, 144, 30);
    }

    private static void AssertScreen(int width, FullScreenMode mode, int refreshRate, int frameRate)
    {
        // Comparing the three values as one tuple makes a failure show all of them together.
        Assert.Equal((width, mode, refreshRate), (Screen.width, Screen.fullScreenMode, Screen.currentResolution.refreshRate));
        Assert.Equal(frameRate, Application.targetFrameRate);
    }

    [Fact]
    public void AFreshStartShowsTheOptionsInForceAndOneStepRightOnThePresetGivesHigh()
    {
        Assert.True(Scenes.ReachMainMenu());
        Transform graphics = Tab(OpenSettingsInTheMenu(), "Graphics");
        StandardOptionSelector preset = Get<StandardOptionSelector>(graphics, "Preset");
        // Each selector's shown text is read on a fresh start, with no stored choices.
        Assert.Equal(new[] { "medium", "1920 x 1080", "borderless", "60 Hz" },
            Array.ConvertAll(new[] { "Preset", "Resolution", "Window Mode", "Refresh Rate" }, name => Get<StandardOptionSelector>(graphics, name).optionText.text));

        Move(preset, MoveDirection.Right);

        Assert.Equal("high", preset.optionText.text);
        // "high" is quality level 2, the same level the pause-menu preset test reaches.
        Assert.Equal(2, QualitySettings.GetQualityLevel());
    }

    // ---------- volumes ----------

    [Fact]
    public void AFreshStartIsNotMutedAndVolumeSlidersSetTheVcasKeptForTheNextStart()
    {
        Assert.True(Scenes.ReachMainMenu());
        // On a fresh start all four VCAs are at full volume, 1.
        Assert.All(new[] { "vca:/MASTER", "vca:/SFX", "vca:/MUSIC", "vca:/VO" }, vca => Assert.Equal(1f, Volume(vca)));
        Transform audio = Tab(OpenSettingsInTheMenu(), "Audio");

        // Setting a slider's value changes its VCA at once, with no frame stepped in between.
        Get<Slider>(audio, "Master").value = 0.25f;
        Get<Slider>(audio, "Music").value = 0.5f;

        Assert.Equal(0.25f, Volume("vca:/MASTER"));
        Assert.Equal(0.5f, Volume("vca:/MUSIC"));

        Restart();
        Assert.True(Scenes.ReachMainMenu());

        Assert.Equal(0.25f, Volume("vca:/MASTER"));
        Assert.Equal(0.5f, Volume("vca:/MUSIC"));
    }

    private static float Volume(string vca)
    {
        // Reads the VCA's current volume from FMOD through the out parameter, and the call's
        // result code is not checked.
        RuntimeManager.GetVCA(vca).getVolume(out float volume);
        return volume;
    }

    // ---------- rebind controls ----------

    [Fact]
    public void RebindButtonTakesTheNextKeySavesTheBindingsAndTheKeyWorksInTheWorldOnTheNextStart()
    {
        Controls controls = OpenControls();
        RebindActionButton map = controls.Row("Toggle Map");
        Assert.Equal("M", map.RebindButtons[0].Image.sprite.name);

        // Clicking the row's first rebind button opens the rebind popup and starts listening for a
        // new binding.
        map.RebindButtons[0].Button.onClick.Invoke();
        Assert.True(controls.Window.PopupRebind.gameObject.activeSelf);
        Assert.True(map.Action.IsListeningForBinding);
        Engine.Step(); // listening takes a key pressed after it began
        Press(KeyCode.F);

        Assert.False(controls.Window.PopupRebind.gameObject.activeSelf);
        // The button's sprite is named after the key it shows, so the sprite name tells which key
        // the action now has.
        Assert.Equal("F", map.RebindButtons[0].Image.sprite.name);
        controls.Click("Controls Rebind Window/ButtonsBottom/Back");
        Assert.True(controls.Window.PopupConfirmSave.gameObject.activeSelf);
        controls.Click("PopupConfirmSave/Save");
        // The saved "Bindings Map" string must contain this action's record: its name, its other
        // binding, then the new key F.
        Assert.Contains("A\tToggle Map\nD\tRightBumper\nK\tF\n", PlayerPrefs.GetString("Bindings Map"));
        // Saving custom bindings sets the custom-bindings flag to 1.
        Assert.Equal(1, PlayerPrefs.GetInt(ControlsRebindWindow.KEY_CUSTOM_BINDINGS));

        Restart();
        StartEndlessOnFoot();
        Press(KeyCode.F);

        // After the restart F opens the map, so the saved bindings were loaded and are used in the
        // world.
        Assert.True(MapBehaviour.Instance.IsOpening);
    }

    [Fact]
    public void AKeyTheActionHasIsRefusedAKeyOfAnotherActionIsTakenAndDiscardUndoesIt()
    {
        Controls controls = OpenControls();
        RebindActionButton walk = controls.Row("Walk Forward");
        walk.RebindButtons[0].Button.onClick.Invoke();
        Engine.Step();

        // UpArrow is already one of this action's own keys, so it is refused and listening goes
        // on.
        Press(KeyCode.UpArrow);

        Assert.True(walk.Action.IsListeningForBinding);
        Assert.Equal("Input: UpArrow is already reserved by actions: \nWalk Forward\n", controls.Window.PopupRebindRejectedText.text);
        Assert.Equal(new[] { "W", "UpArrow" }, KeyNames(walk.Action));

        // E belongs to Interact, yet it is accepted and replaces W in the first slot.
        Press(KeyCode.E);

        Assert.False(controls.Window.PopupRebind.gameObject.activeSelf);
        Assert.Equal(new[] { "E", "UpArrow" }, KeyNames(walk.Action));
        // Interact keeps E as well, so taking a key does not remove it from the other action.
        Assert.Equal(new[] { "E" }, KeyNames(InputManager.Instance.PlayerInput.Interact));

        controls.Click("Controls Rebind Window/ButtonsBottom/Back");
        // Discarding closes the window, puts W back in the first slot and writes no bindings to
        // the preferences.
        controls.Click("PopupConfirmSave/Discard");

        Assert.False(controls.Window.gameObject.activeSelf);
        Assert.Equal(new[] { "W", "UpArrow" }, KeyNames(InputManager.Instance.PlayerInput.WalkForward));
        Assert.False(PlayerPrefs.HasKey("Bindings Player Actions"));
    }

    [Fact]
    public void ClearingTheOnlyKeyOfAnActionRefusesToCloseAndPointsAtTheAction()
    {
        Controls controls = OpenControls();
        RebindActionButton interact = controls.Row("Interact");
        interact.RebindButtons[0].Button.onClick.Invoke();
        Engine.Step();

        // Holding the clear key for a second removes the binding being rebound.
        Input.SetKey(KeyCode.Delete, true);
        // The Delete key is held down for 65 frames.
        Engine.Run(65);
        Input.SetKey(KeyCode.Delete, false);
        Assert.Empty(KeyNames(interact.Action));
        controls.Click("Controls Rebind Window/ButtonsBottom/Back");

        // Instead of the save popup, the minimum-bindings popup opens and the window stays open.
        Assert.True(controls.Window.PopupConfirmMinBindings.gameObject.activeSelf);
        Assert.True(controls.Window.gameObject.activeSelf);
        Assert.False(controls.Window.PopupConfirmSave.gameObject.activeSelf);

        controls.Click("PopupConfirmMinBindings/Ok");

        // Ok selects the row of the action that has no key left, so the player can bind it again.
        Assert.Same(interact.gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Fact]
    public void ResetRestoresTheDefaultBindingsAndStoresThemAsDefault()
    {
        Controls controls = OpenControls();
        controls.Row("Interact").RebindButtons[0].Button.onClick.Invoke();
        Engine.Step();
        Press(KeyCode.F);
        controls.Click("Controls Rebind Window/ButtonsBottom/Back");
        controls.Click("PopupConfirmSave/Save");

        // Reopens the window after the first save, so the reset works on bindings that were
        // already stored.
        controls.Open();
        controls.Click("Controls Rebind Window/ButtonsBottom/ResetToDefault");
        controls.Click("Controls Rebind Window/ButtonsBottom/Back");
        controls.Click("PopupConfirmSave/Save");

        Assert.Equal("E", InputManager.Instance.PlayerInput.Interact.Bindings[0].Name);
        Assert.Contains("A\tInteract\nK\tE\n", PlayerPrefs.GetString("Bindings Player Actions"));
        // Saving after a reset stores the default bindings and sets the custom-bindings flag back
        // to 0.
        Assert.Equal(0, PlayerPrefs.GetInt(ControlsRebindWindow.KEY_CUSTOM_BINDINGS));
    }

    [Fact]
    public void ClosingTheControlsWindowLogsNoExceptionAndLeavesNoDeadRowHooked()
    {
        Controls controls = OpenControls();
        var logs = new System.Collections.Generic.List<string>();
        // Collects every logged message, so exceptions logged while the window closes can be
        // found.
        Application.logMessageReceived += (message, stack, type) => logs.Add(message);

        controls.Click("Controls Rebind Window/ButtonsBottom/Back");
        Engine.Step();

        Assert.DoesNotContain(logs, l => l.Contains("Exception"));
        // Reads InControl's non-public static OnUnsetDuplicateBinding field through reflection to
        // see who is still subscribed to it.
        var hooked = (Delegate)typeof(InControl.PlayerAction).GetField("OnUnsetDuplicateBinding", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        // A destroyed Unity object converts to false, so !row finds handlers whose row object is
        // gone. With no subscribers the field is null and an empty list is checked.
        Assert.DoesNotContain(hooked?.GetInvocationList() ?? new Delegate[0], d => d.Target is RebindActionButton row && !row);
    }

    /// <summary>The names of the action's keyboard bindings, in order.</summary>
    private static string[] KeyNames(InControl.PlayerAction action) =>
        action.Bindings.Where(b => b.BindingSourceType == InControl.BindingSourceType.KeyBindingSource).Select(b => b.Name).ToArray();

    /// <summary>The main menu's controls tab and its rebind window, opened by its button.</summary>
    private static Controls OpenControls()
    {
        Assert.True(Scenes.ReachMainMenu());
        Controls controls = new Controls { Tab = Tab(OpenSettingsInTheMenu(), "Controls") };
        // The window is inactive until it is opened, so includeInactive must be true to find it.
        controls.Window = controls.Tab.parent.GetComponentInChildren<ControlsRebindWindow>(true);
        controls.Open();
        return controls;
    }

    /// <summary>
    /// Holds the controls tab and its rebind window, which the tests and the helpers below share.
    /// </summary>
    private class Controls
    {
        public Transform Tab;
        public ControlsRebindWindow Window;

        public void Open()
        {
            // Qualified with SettingsTests because this class's own one-argument Click hides the
            // outer overload during name lookup.
            SettingsTests.Click(Tab, "Rebind Button");
            Engine.Step();
        }

        /// <summary>Clicks a button of the rebind panel.</summary>
        public void Click(string path) => SettingsTests.Click(Window.transform.parent, path);

        public RebindActionButton Row(string action)
        {
            // Searches every action set's rows and returns the first row whose action has the
            // given name, or null when there is none.
            foreach (RebindActionButton[] rows in Window.rebindButtons.Values)
                foreach (RebindActionButton row in rows)
                    if (row.Action.Name == action)
                        return row;
            return null;
        }
    }

    // ---------- language ----------

    [Fact]
    public void FirstStartDetectsTheSystemLanguageAndChoosingOneRelocalisesTextAndFonts()
    {
        // With no language stored, the boot scene detects one and stores it. This run expects
        // "en".
        SceneManager.LoadScene(Scenes.Boot);
        Engine.Step();
        Assert.Equal("en", PlayerPrefs.GetString(SettingKeys.LanguageKey));
        Assert.Equal("en", Localization.language);

        StartEndlessOnFoot();
        Transform settings = OpenSettingsInThePauseMenu();
        Transform general = Tab(settings, "General");
        TextMeshProUGUI label = general.Find("Continue/Label").GetComponent<TextMeshProUGUI>();
        Assert.Equal("Continue", label.text);
        Click(general, "Language Button");
        // Picking French in the popup stores "fr" and reloads the text, the fonts and the thread
        // culture straight away.
        Click(settings, "Language Popup/Language fr");

        Assert.Equal("fr", PlayerPrefs.GetString(SettingKeys.LanguageKey));
        Assert.Equal("fr", Localization.language);
        Assert.Equal("Continuer", label.text);
        LocalizedFontSettings french = LocalizedFontManager.Instance.CurrentFontSettings;
        Assert.Equal("fr", french.CountryCode);
        Assert.Same(french.UIFontAsset, label.font);
        Assert.Same(french.DropShadowFontAsset, UnityEngine.Object.FindObjectOfType<CustomDialogueManager>().DialogueText.font);
        // This culture change is why Dispose puts the captured culture back.
        Assert.Equal("fr-FR", Thread.CurrentThread.CurrentCulture.Name);
    }

    [Fact]
    public void AStoredLanguageWinsOverTheSystemLanguageOnStart()
    {
        // A stored language is set before boot, and boot keeps it instead of detecting one.
        PlayerPrefs.SetString(SettingKeys.LanguageKey, "de");
        SceneManager.LoadScene(Scenes.Boot);
        Engine.Step();

        Assert.Equal("de", Localization.language);
        Assert.Equal("de", PlayerPrefs.GetString(SettingKeys.LanguageKey));
    }

    // ---------- the settings menu ----------

    /// <summary>Clicks the main menu's Settings button; returns the settings menu it opens.</summary>
    private static Transform OpenSettingsInTheMenu()
    {
        Click(UnityEngine.Object.FindObjectOfType<MainMenuController>().Menu.transform, "SettingsButton");
        return UnityEngine.Object.FindObjectOfType<SettingsMenu>().transform;
    }

    /// <summary>Pauses the game and clicks the pause menu's Settings button; returns the settings menu.</summary>
    private static Transform OpenSettingsInThePauseMenu()
    {
        // Escape opens the pause menu, and clicking Settings there swaps the pause menu for the
        // settings menu.
        Press(KeyCode.Escape);
        Click(GameManager.Instance.PauseMenu.transform, "Settings Button");
        Assert.False(GameManager.Instance.PauseMenu.activeSelf);
        return GameManager.Instance.SettingsMenu.transform;
    }

    /// <summary>Clicks the tab's button; returns the tab.</summary>
    private static Transform Tab(Transform settings, string tab)
    {
        // Each tab button sits under "Tab Buttons" and is named after its tab plus " Button", and
        // the tab itself is a child with the tab's name.
        Click(settings, "Tab Buttons/" + tab + " Button");
        return settings.Find(tab);
    }

    /// <summary>
    /// Invokes the button's onClick directly, without going through pointer events. A wrong path
    /// throws on the missing object.
    /// </summary>
    private static void Click(Transform parent, string path) => parent.Find(path).GetComponent<Button>().onClick.Invoke();

    /// <summary>
    /// Looks up an option by its child name under the tab and returns its component of type T.
    /// </summary>
    private static T Get<T>(Transform tab, string option) where T : Component => tab.Find(option).GetComponent<T>();

    /// <summary>Left or right on a selected selector.</summary>
    private static void Move(StandardOptionSelector selector, MoveDirection direction) =>
        selector.OnMove(new AxisEventData(EventSystem.current) { moveDir = direction });

    /// <summary>
    /// Quits (the engine writes the preferences), then starts a fresh engine and process state
    /// that reads them again.
    /// </summary>
    private static void Restart()
    {
        // Quitting comes first, so the preferences are written before anything is reset.
        Application.Quit();
        Engine.Reset();
        StaticState.Restore();
        // Reloading after the quit makes the next start read exactly what was written.
        PlayerPrefs.Reload();
        // Registers the scenes again on the fresh engine, so the next start can load them.
        Scenes.Register();
    }
}
