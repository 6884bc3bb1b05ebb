// Save and load: the pause menu's save button, autosaves, and restoring a save
// from the main menu's Continue, through the start program's scenes.
using System.IO;
using System.Linq;
using Lanmevia;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Each save test ends on the main menu or in the world reloaded from disk, so a test that
/// continues goes through the same quit-and-continue path the player uses, rather than reading
/// state straight from the save files.
/// </summary>
public class SaveLoadTests : GameTest
{
    /// <summary>
    /// Slot files, their meta and data halves and the screenshot all land here, while global.lake
    /// sits one level up in the lake folder.
    /// </summary>
    private string SavesFolder => Path.Combine(DataPath, "lake", "saves");

    [Fact]
    public void PauseMenuSaveButtonWritesCompressedSlotFilesScreenshotAndGlobalFile()
    {
        StartOnFootOnDayTwo();

        GameManager.Instance.SaveGameButton.onClick.Invoke();
        // The save is written over the following frames, so a few are run before the folder is
        // read.
        Engine.Run(3);

        string[] files = Directory.GetFiles(SavesFolder).Select(Path.GetFileName).ToArray();
        // Only the slot prefix and the suffix are matched, since the part between them varies from
        // save to save; meta and data are the two halves of one slot.
        Assert.Contains(files, f => f.StartsWith("1-") && f.EndsWith("-0-meta.lake"));
        Assert.Contains(files, f => f.StartsWith("1-") && f.EndsWith("-0-data.lake"));
        // Single also proves that one save leaves exactly one screenshot.
        byte[] png = File.ReadAllBytes(Directory.GetFiles(SavesFolder, "*.png").Single());
        // The first four bytes are the PNG signature, which shows a real image was written.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
        Assert.True(File.Exists(Path.Combine(DataPath, "lake", "global.lake")));
        Assert.Equal("Saved Successfully", GameManager.Instance.NotificationText.text);
        Assert.True(GameManager.Instance.NotificationText.gameObject.activeSelf);
    }

    [Fact]
    public void SaveButtonIsHiddenOnTheIntroDayAndShownAfterIt()
    {
        // A freshly loaded world starts on the intro day, when saving is not offered.
        Assert.True(Scenes.LoadWorld());

        // UpdateLoadButton is the call that shows or hides the save button, so it is rerun after
        // each change of day.
        GameManager.Instance.UpdateLoadButton();
        Assert.False(GameManager.Instance.SaveGameButton.gameObject.activeSelf);

        TimeManager.Instance.Timer.SetCurrentTime(2, 9, 0, null);
        GameManager.Instance.UpdateLoadButton();
        Assert.True(GameManager.Instance.SaveGameButton.gameObject.activeSelf);
    }

    [Fact]
    public void ContinueRestoresDayTimeDialogueVariablesAndPlayerAndTruckPositions()
    {
        StartOnFootOnDayTwo();
        // This sets day 3 at 10:20 over the day 2 that the helper set, so the restored time cannot
        // be the helper's default.
        TimeManager.Instance.Timer.SetCurrentTime(3, 10, 20, null);
        PlayerManager.Instance.PlayerController.transform.position = new Vector3(12f, 0f, 34f);
        PlayerManager.Instance.MailTruckStatic.transform.position = new Vector3(20f, 0f, 30f);
        DialogueLua.SetVariable("FrankColeman.Meeting2Done", true);
        // The count is taken before saving, so the check after loading compares against the saved
        // inventory, whatever its size.
        int deliveriesLeft = PlayerManager.Instance.DeliveryData.MailInventory.Count;
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        Engine.Run(3);

        QuitToMenuAndContinue();

        GameTime time = TimeManager.Instance.Timer.GameTime;
        Assert.Equal((3, 10, 20), (time.Day, time.Hour, time.Minute));
        Assert.True(DialogueLua.GetVariable("FrankColeman.Meeting2Done").asBool);
        Assert.Equal(deliveriesLeft, PlayerManager.Instance.DeliveryData.MailInventory.Count);
        Assert.Equal(new Vector3(12f, 0f, 34f), PlayerManager.Instance.PlayerController.transform.position);
        Assert.Equal(new Vector3(20f, 0f, 30f), PlayerManager.Instance.MailTruckStatic.transform.position);
        // The player was on foot when saved, so loading must not put them back in the truck.
        Assert.False(PlayerManager.Instance.IsInVehicle);
    }

    [Fact]
    public void ContinueFinishesLoadingASaveWithAnActiveQuestAndKeepsTheQuestActive()
    {
        StartOnFootOnDayTwo();
        // The day's dialogue starts Beth's quest.
        QuestLog.SetQuestState("Beth Parcel", QuestState.Active);
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        Engine.Run(3);

        QuitToMenuAndContinue();

        // Single also fails if loading leaves the quest listed twice.
        Quest quest = Assert.Single(PlayerManager.Instance.DeliveryData.ActiveQuests);
        Assert.Equal(("Beth Parcel", QuestState.Active), (quest.Name, quest.State));
    }

    /// <summary>
    /// A day-2 save with Beth's quest done (developer window, Success) comes back done: the load's
    /// rerun of the day's start leaves the quest as saved and logs no error.
    /// </summary>
    [Fact]
    public void ContinueKeepsADoneQuestDoneAndLogsNoError()
    {
        SkipToDayTwo();
        OpenDeveloperWindow("Quests");
        GUI.SimulateClick("Success");
        // One step lets the click take effect before the save reads the quest state.
        Engine.Step();
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        Engine.Run(3);
        var errors = new System.Collections.Generic.List<string>();
        // The handler is hooked only after the save, so only errors logged while loading are
        // counted.
        Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error || type == LogType.Exception) errors.Add(message); };

        QuitToMenuAndContinue();

        Assert.Equal(QuestState.Success, QuestLog.GetQuestState("Beth Parcel"));
        Assert.Empty(errors);
    }

    [Fact]
    public void QuittingAWorkdayAutosavesAndKeepsOneAutosavePerSlot()
    {
        StartOnFootOnDayTwo();
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        Engine.Run(3);
        // The first continue leaves a workday, so the two quits that follow each autosave again.
        QuitToMenuAndContinue();

        QuitToMenuAndContinue();
        QuitToMenu();

        // Three quits still leave one autosave, because each new one replaces the last in its
        // slot.
        Assert.Single(Metas(), m => m.IsAutosave);
    }

    [Fact]
    public void AStartOfDayAutosavePutOffByAConversationIsMadeWhenTheScreenFadesBackAfterIt()
    {
        StartOnFootOnDayTwo();
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        Engine.Run(3);
        QuitToMenuAndContinue();
        // The conversation starts only after the load's fade is done, so it falls inside the day
        // and not within the transition.
        Scenes.RunUntil(() => !GameManager.Instance.FlowHandler.TransitionShown, 1000);
        DialogueManager.StartConversation("Beth Parker Chat", PlayerManager.Instance.PlayerController.transform, GameObject.Find("Beth Parker").transform);
        Engine.Step();

        Lua.Run("AddTime(1, 0, 0)");
        // An hour of game time passes with the conversation still running, so the start-of-day
        // autosave is due but must wait.
        Engine.Run(200);
        Assert.DoesNotContain(Metas(), m => m.IsAutosave);

        // The second of slack lets a file written in the same second as this reading still count
        // as newer.
        System.DateTime before = System.DateTime.Now.AddSeconds(-1);
        DialogueManager.StopConversation();
        Lua.Run("FadeFromBlack(0.5)");
        Engine.Run(60);

        SaveData autosave = Assert.Single(Metas(), m => m.IsAutosave);
        Assert.Equal(TimeManager.Instance.Timer.GameTime.Day, autosave.Time.Day);
        // The write time proves the autosave was made after the conversation ended, not earlier.
        Assert.True(File.GetLastWriteTime(Path.Combine(SavesFolder, autosave.Name + "-meta.lake")) >= before);
    }

    [Fact]
    public void ContinueWithAMissingDataFileStaysInTheMenuAndLogsAnError()
    {
        StartOnFootOnDayTwo();
        GameManager.Instance.SaveGameButton.onClick.Invoke();
        Engine.Run(3);
        QuitToMenu();
        // Only the data half is deleted; the meta half stays, so the main menu still offers
        // Continue.
        File.Delete(Directory.GetFiles(SavesFolder, "*-data.lake").Single());
        var errors = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };

        // The button is pressed directly rather than through QuitToMenuAndContinue, because that
        // helper asserts that loading finishes.
        Object.FindObjectOfType<MainMenuController>().ContinueGameButton.onClick.Invoke();
        Engine.Run(60);

        Assert.Equal(Scenes.MainMenu, SceneManager.GetActiveScene().name);
        Assert.Contains(errors, e => e.StartsWith("Save data is null"));
    }

    /// <summary>A new game whose prologue is over: the player walks on day 2 of Classic.</summary>
    private static void StartOnFootOnDayTwo()
    {
        Assert.True(Scenes.LoadWorld());
        // The prologue is skipped so the player can walk freely and the pause menu offers saving.
        GameManager.Instance.EnablePlayerPostIntro();
        TimeManager.Instance.Timer.SetCurrentTime(2, 9, 0, null);
        Engine.Step();
    }

    /// <summary>Pauses with the Start key once the game allows it, then quits from the pause menu.</summary>
    private static void QuitToMenu()
    {
        // Pausing is ignored while a transition shows, so the key is pressed only once both checks
        // pass.
        Scenes.RunUntil(() => GameManager.IsPauseAllowed && !GameManager.Instance.FlowHandler.TransitionShown, 1000);
        Input.SetKey(KeyCode.Escape, true);
        Engine.Step();
        Input.SetKey(KeyCode.Escape, false);
        GameManager.Instance.QuitToMenu();
        // Continue needs the save list, so the wait holds until it is ready as well as until the
        // menu scene is active.
        Assert.True(Scenes.RunUntil(() => SceneManager.GetActiveScene().name == Scenes.MainMenu && DataManager.savesReady, 300));
        Engine.Run(3);
    }

    private static void QuitToMenuAndContinue()
    {
        QuitToMenu();
        Object.FindObjectOfType<MainMenuController>().ContinueGameButton.onClick.Invoke();
        // Loading runs over many frames, so the wait holds until the game has started, loading is
        // done and the loading screen is hidden, giving up after 3000 frames.
        Assert.True(Scenes.RunUntil(() => GameManager.IsGameStarted && !GameManager.IsGameLoading && UILoadingStreamer.Instance != null
            && !UILoadingStreamer.Instance.IsShowing, 3000));
    }
}
