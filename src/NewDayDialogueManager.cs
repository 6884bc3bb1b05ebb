/*
 * Prepares the world at the start of each in-game day, either by playing a start-of-day
 * conversation or, in endless mode, by writing a fixed state directly. OnEnable picks the path.
 * Endless mode sets Lua variables, time, prop visibility, NPC states and character placement at
 * once, then subscribes to GameTimer.OnNextDay to re-place and re-enable characters each day.
 * Otherwise a handler is subscribed that starts the conversation named by Key, waiting first if
 * the Dialogue System is not ready. Characters and props are addressed by display-name strings,
 * and Lua variables by "Name.Field" keys, so both must match the data they refer to.
 */
using System.Collections;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Lanmevia;

public class NewDayDialogueManager : MonoBehaviour
{
    /// <summary>
    /// Title of the conversation StartDialogue passes to DialogueManager.StartConversation; public
    /// so it can be set in the Inspector, defaulting to "Start of Day".
    /// </summary>
    public string Key = "Start of Day";

    /// <summary>
    /// Names polled by WaitForCharacterLoad; they must equal the character objects' names exactly,
    /// since the lookups compare with ==.
    /// </summary>
    private readonly string NAME_NANCY = "Nancy Carlisle";
    private readonly string NAME_LORI = "Lori Young";
    private readonly string NAME_BETH = "Beth Parker";

    /// <summary>
    /// The mode is read once here, so the handler subscribed matches the mode at enable time. In
    /// story mode the OnNextDay subscription is made before the first dialogue starts, so later
    /// days are covered too; the dialogue starts now if the Dialogue System is initialized,
    /// otherwise StartDialogueWait polls until it is.
    /// </summary>
    public void OnEnable()
    {
        if (GameManager.EndlessMode)
        {
            ExecuteCommandsEndlessMode();
            GameTimer.OnNextDay += OnNextDayEndlessMode;
        }
        else
        {
            GameTimer.OnNextDay += OnNextDay;

            if (DialogueManager.Instance.isInitialized)
            {
                StartDialogue();
            }
            else
            {
                StartCoroutine(StartDialogueWait());
            }
        }
    }

    /// <summary>
    /// Order matters here. The later visibility call overrides the store lights that
    /// RunCommandCharacterInteractivity turned off, so they end up on, and time is set before
    /// StartOfDayComplete is reported. If all needed characters are already present, the coroutine
    /// reaches its callback without yielding, so teleporting happens before SetNPCStates; if any is
    /// missing, the three setters below run first and teleporting follows on a later frame.
    /// </summary>
    private void ExecuteCommandsEndlessMode()
    {
        RunCommandCharacterInteractivity();
        RunCommandSetConversationState();
        RunCommandSetTime();
        RunCommandSetVisibility();

        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            RunCommandSetVisibilitySEGR();
        }

        Singleton<TimeManager>.Instance.Minimap.ResetMinimap();
        Singleton<GameManager>.Instance.StartOfDayComplete();

        StartCoroutine(WaitForCharacterLoad(() =>
        {
            TeleportCharactersEndlessMode();
        }));

        SetNPCStates();
        SetCharacterOutfits();
        SetCharacterNameIndices();
    }

    /// <summary>
    /// Each Find result only decides whether to wait; when a character is absent, WaitUntil re-runs
    /// the lookup every frame until it appears. Waits are sequential: Nancy, then Lori, then Beth
    /// only in Seasons Greetings. If a character never appears the callback never runs. This polls
    /// ObjectManager.Characters, while the teleport code looks characters up in
    /// CharacterManager.Characters.
    /// </summary>
    private IEnumerator WaitForCharacterLoad(System.Action callback)
    {
        var characterNancy = Singleton<CharacterManager>.Instance.ObjectManager.Characters.Find(x => x.name == NAME_NANCY);
        var characterLori = Singleton<CharacterManager>.Instance.ObjectManager.Characters.Find(x => x.name == NAME_LORI);
        var characterBeth = Singleton<CharacterManager>.Instance.ObjectManager.Characters.Find(x => x.name == NAME_BETH);

        if (characterNancy == null)
        {
            yield return new WaitUntil(() => Singleton<CharacterManager>.Instance.ObjectManager.Characters.Find(x => x.name == NAME_NANCY) != null);
        }

        if (characterLori == null)
        {
            yield return new WaitUntil(() => Singleton<CharacterManager>.Instance.ObjectManager.Characters.Find(x => x.name == NAME_LORI) != null);
        }

        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && characterBeth == null)
        {
            yield return new WaitUntil(() => Singleton<CharacterManager>.Instance.ObjectManager.Characters.Find(x => x.name == NAME_BETH) != null);
        }

        callback?.Invoke();
    }

    /// <summary>
    /// Writes NameIndex 1 for the six regular characters and 0 for Beth in Seasons Greetings; the
    /// interpolated {1} becomes the literal 1 in the Lua text, giving for example
    /// Variable["KayEvans.NameIndex"] = 1;.
    /// </summary>
    private void SetCharacterNameIndices()
    {
        Lua.Run($"Variable[\"NancyCarlisle.NameIndex\"] = {1};");
        Lua.Run($"Variable[\"MattKearny.NameIndex\"] = {1};");
        Lua.Run($"Variable[\"AngieEastman.NameIndex\"] = {1};");
        Lua.Run($"Variable[\"MaureenHennesy.NameIndex\"] = {1};");
        Lua.Run($"Variable[\"KayEvans.NameIndex\"] = {1};");
        Lua.Run($"Variable[\"LoriYoung.NameIndex\"] = {1};");

        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            Lua.Run($"Variable[\"BethParker.NameIndex\"] = {0};");
        }
    }

    /// <summary>
    /// Switches Kay Evans to model index 2 through CharacterManager.
    /// </summary>
    private void SetCharacterOutfits()
    {
        Singleton<CharacterManager>.Instance.SetCharacterModel("Kay Evans", 2);
    }

    /// <summary>
    /// Puts the six regular characters into NPC state 1 and marks their first meeting done, and in
    /// Seasons Greetings marks Beth's meetings 1, 2, 3 and 10 done. Idle chat indices are reset to
    /// 0; because this runs after RunCommandCharacterInteractivity, Beth's index ends at 0 rather
    /// than the random value written there.
    /// </summary>
    private void SetNPCStates()
    {
        Singleton<CharacterManager>.Instance.SetNPCState("Nancy Carlisle", 1);
        Singleton<CharacterManager>.Instance.SetNPCState("Matt Kearny", 1);
        Singleton<CharacterManager>.Instance.SetNPCState("Angie Eastman", 1);
        Singleton<CharacterManager>.Instance.SetNPCState("Maureen Hennesy", 1);
        Singleton<CharacterManager>.Instance.SetNPCState("Kay Evans", 1);
        Singleton<CharacterManager>.Instance.SetNPCState("Lori Young", 1);

        Lua.Run("Variable[\"NancyCarlisle.Meeting1Done\"] = true;");
        Lua.Run("Variable[\"MattKearny.Meeting1Done\"] = true;");
        Lua.Run("Variable[\"AngieEastman.Meeting1Done\"] = true;");
        Lua.Run("Variable[\"MaureenHennesy.Meeting1Done\"] = true;");
        Lua.Run("Variable[\"KayEvans.Meeting1Done\"] = true;");
        Lua.Run("Variable[\"LoriYoung.Meeting1Done\"] = true;");

        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            Lua.Run("Variable[\"BethParker.Meeting1Done\"] = true;");
            Lua.Run("Variable[\"BethParker.Meeting10Done\"] = true;");
            Lua.Run("Variable[\"BethParker.Meeting2Done\"] = true;");
            Lua.Run("Variable[\"BethParker.Meeting3Done\"] = true;");
            Lua.Run($"Variable[\"BethParker.IdleChatIndex\"] = {0};");
        }

        Lua.Run($"Variable[\"NancyCarlisle.IdleChatIndex\"] = {0};");
        Lua.Run($"Variable[\"MattKearny.IdleChatIndex\"] = {0};");
        Lua.Run($"Variable[\"AngieEastman.IdleChatIndex\"] = {0};");
        Lua.Run($"Variable[\"MaureenHennesy.IdleChatIndex\"] = {0};");
        Lua.Run($"Variable[\"KayEvans.IdleChatIndex\"] = {0};");
        Lua.Run($"Variable[\"LoriYoung.IdleChatIndex\"] = {0};");
    }

    /// <summary>
    /// Called once from the WaitForCharacterLoad callback and again on each new day by
    /// OnNextDayEndlessMode, so every step sets a value outright instead of building on the
    /// previous day. Body and head look-at are switched off for each character placed here.
    /// </summary>
    private void TeleportCharactersEndlessMode()
    {
        Singleton<CharacterManager>.Instance.TeleportCharacter("Kay Evans", "Diner - Maureen Behind Bar Spot");
        Singleton<CharacterManager>.Instance.SetBodyLookAt("Kay Evans", false);
        Singleton<CharacterManager>.Instance.SetHeadLookAt("Kay Evans", false);

        Singleton<CharacterManager>.Instance.TeleportCharacter("Matt Kearny", "Matt - Motel Chair Playing Games");
        Singleton<CharacterManager>.Instance.SetBodyLookAt("Matt Kearny", false);
        Singleton<CharacterManager>.Instance.SetHeadLookAt("Matt Kearny", false);
        Singleton<CharacterManager>.Instance.SetAnimator("Matt Kearny", 1f);

        Singleton<CharacterManager>.Instance.SetBodyLookAt("Nancy Carlisle", false);
        Singleton<CharacterManager>.Instance.SetHeadLookAt("Nancy Carlisle", false);
        // Clearing all objects first leaves the cigarette as the only object this code attaches,
        // even when the method runs again on a later day.
        Singleton<CharacterManager>.Instance.ObjectManager.RemoveAllObjectsFromCharacter("Nancy Carlisle");
        Singleton<CharacterManager>.Instance.ObjectManager.AddObjectToCharacter("Cigarette", "Nancy Carlisle");

        // If Angie is not found the Agent step is skipped, but the name-based calls below still
        // run.
        var angie = Singleton<CharacterManager>.Instance.Characters.Find(x => x.name == "Angie Eastman");
        if (angie != null)
        {
            // The agent is disabled before the teleport below; Lori and Beth get the same
            // treatment.
            angie.Behaviour.Agent.enabled = false;
        }
        Singleton<CharacterManager>.Instance.SetBodyLookAt("Angie Eastman", false);
        Singleton<CharacterManager>.Instance.SetIgnoreLookAt("Angie Eastman", true);
        Singleton<CharacterManager>.Instance.TeleportCharacter("Angie Eastman", "Video Rental Store - Angie Barstool Spot");
        Singleton<CharacterManager>.Instance.SetAnimation("Angie Eastman", "SitOnBarStool", true);

        Singleton<CharacterManager>.Instance.SetBodyLookAt("Lori Young", false);
        Singleton<CharacterManager>.Instance.SetIgnoreLookAt("Lori Young", true);
        Singleton<CharacterManager>.Instance.SetHeadLookAt("Lori Young", false);
        // Clears Lori's car and game flags so only the campaign branch below decides her activity.
        Lua.Run("Variable[\"LoriYoung.WorkingOnCar\"] = false;");
        Lua.Run("Variable[\"LoriYoung.IsPlayingGhostblasters\"] = false;");

        var lori = Singleton<CharacterManager>.Instance.Characters.Find(x => x.name == "Lori Young");
        if (lori != null)
        {
            lori.Behaviour.Agent.enabled = false;
        }

        // Removing Lori's objects before the branch means that in Classic the book is her only
        // attached object, and in Seasons Greetings she holds none.
        Singleton<CharacterManager>.Instance.ObjectManager.RemoveAllObjectsFromCharacter("Lori Young");

        // Lori's spot depends on the campaign. In any campaign other than Classic or Seasons
        // Greetings, she only has her objects removed and is not moved.
        if (GameManager.CurrentCampaign == Campaign.Classic)
        {
            Singleton<CharacterManager>.Instance.ObjectManager.AddObjectToCharacter("Lori Book", "Lori Young");
            Singleton<CharacterManager>.Instance.SetAnimation("Lori Young", "ReadingBook", true);
            Singleton<CharacterManager>.Instance.TeleportCharacter("Lori Young", "Gas Station - Lori Reading Book");
            Lua.Run("Variable[\"LoriYoung.Studying\"] = true;");
        }
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            Singleton<CharacterManager>.Instance.SetAnimation("Lori Young", "SitOnBarStool", true);
            Singleton<CharacterManager>.Instance.TeleportCharacter("Lori Young", "Gas Station - Lori On Chair behind Counter Spot");
            Lua.Run("Variable[\"LoriYoung.Studying\"] = false;");

            // Beth is handled only in this branch, so her lookup, teleport, animator value and
            // book apply to Seasons Greetings alone.
            var beth = Singleton<CharacterManager>.Instance.Characters.Find(x => x.name == "Beth Parker");
            if (beth != null)
            {
                beth.Behaviour.Agent.enabled = false;
            }

            Singleton<CharacterManager>.Instance.TeleportCharacter("Beth Parker", "Bookstore - Beth Counter Spot");
            Singleton<CharacterManager>.Instance.SetAnimator("Beth Parker", 2f);

            Singleton<CharacterManager>.Instance.ObjectManager.RemoveAllObjectsFromCharacter("Beth Parker");
            Singleton<CharacterManager>.Instance.ObjectManager.AddObjectToCharacter("Lori Book", "Beth Parker");
        }
    }

    /// <summary>
    /// Opens the video rental store and turns its lights on; it runs after
    /// RunCommandCharacterInteractivity, whose lights-off setting this overrides.
    /// </summary>
    private void RunCommandSetVisibility()
    {
        Singleton<CharacterManager>.Instance.SetActive("Video Rental Store Door Open", true);
        Singleton<CharacterManager>.Instance.SetActive("Video Rental Store Door Closed", false);
        Singleton<CharacterManager>.Instance.SetActive("Video Rental Store Lights", true);
    }

    /// <summary>
    /// Hides the Seasons Greetings event props, closes motel doors and the shed, and resets several
    /// character models, outfits and animations for a plain day. Ice respawning is enabled through
    /// a coroutine because its handler may not exist yet.
    /// </summary>
    private void RunCommandSetVisibilitySEGR()
    {
        Singleton<CharacterManager>.Instance.SetActive("Christmas Dinner Props", false);
        Singleton<CharacterManager>.Instance.SetActive("Tv Crew Van", false);
        Singleton<CharacterManager>.Instance.SetActive("Tv Crew Van Open Hood", false);
        Singleton<CharacterManager>.Instance.SetActive("Gas Station Tow Truck", false);
        Singleton<CharacterManager>.Instance.SetActive("Providence Oaks Visitor Map", false);
        Singleton<CharacterManager>.Instance.SetActive("Tv Crew Camera", false);
        Singleton<CharacterManager>.Instance.SetActive("Ice Fishing Props", false);
        Singleton<CharacterManager>.Instance.SetCharacterModel("Thomas Weiss", 0);
        Singleton<CharacterManager>.Instance.SetCharacterModel("Emily Weiss", 1);
        Singleton<CharacterManager>.Instance.SetCharacterOutfit("Ben Young", 0);
        Singleton<CharacterManager>.Instance.SetAnimation("Gabe Serrano", "WorkingOnCar", false);
        Singleton<CharacterManager>.Instance.SetActive("Diner - Crew 2 Coffee Cups", false);
        Singleton<CharacterManager>.Instance.SetActive("Room2DoorOpen", false);
        Singleton<CharacterManager>.Instance.SetActive("Room6DoorOpen", false);
        Singleton<CharacterManager>.Instance.SetActive("Room9DoorOpen", false);
        Singleton<CharacterManager>.Instance.SetActive("PackageDoor Motel Room 2", false);
        Singleton<CharacterManager>.Instance.SetActive("PackageDoor Motel Room 9", false);
        Singleton<CharacterManager>.Instance.SetActive("General Store - Parcel XLarge 2", false);
        Singleton<CharacterManager>.Instance.SetActive("Poker Night Props", false);
        Singleton<CharacterManager>.Instance.SetActive("Poker Night Played Cards", false);
        Singleton<CharacterManager>.Instance.SetActive("NYE Crowd", false);
        Singleton<CharacterManager>.Instance.SetActive("Shed Door Closed", true);
        Singleton<CharacterManager>.Instance.SetActive("Shed Door Open", false);

        StartCoroutine(DelayedEnableIceRespawn());
    }
    
    private IEnumerator DelayedEnableIceRespawn()
    {
        // WaitUntil checks each frame; HasInstance is tested first so Instance is only read once a
        // GameManager exists.
        yield return new WaitUntil(() => Singleton<GameManager>.HasInstance && Singleton<GameManager>.Instance.IceCollisionHandler != null);
        Singleton<GameManager>.Instance.IceCollisionHandler.EnableIceRespawning();
    }

    private void RunCommandSetTime()
    {
        // Loading a saved endless game replaces the timer with a new GameTimer, calls Load, then
        // restores day, hour and minute from DataManager.CurrentLoad. If no save is loaded an
        // error is logged and the time is left as is, but the speed below is still set.
        if (GameManager.IsGameLoadingEndlessMode)
        {
            if (DataManager.CurrentLoad == null)
            {
                Debug.LogError("Failed to load save file, unable to set time.", gameObject);
            }
            else
            {
                Singleton<TimeManager>.Instance.Timer = new GameTimer();
                Singleton<TimeManager>.Instance.Load();
                Singleton<TimeManager>.Instance.SetTime(DataManager.CurrentLoad.SaveData.Time.Day, DataManager.CurrentLoad.SaveData.Time.Hour, DataManager.CurrentLoad.SaveData.Time.Minute);
            }
        }
        else if (GameManager.CurrentCampaign == Campaign.Classic)
        {
            // Classic starts on day 2 at 7:00.
            Singleton<TimeManager>.Instance.SetTime(2, 7);
        }
        else
        {
            // New non-Classic games start on day 23 at 7:30, using the same day, hour, minute
            // order as the load branch.
            Singleton<TimeManager>.Instance.SetTime(23, 7, 30);
        }

        // Applied on every branch, including a failed load.
        Singleton<TimeManager>.Instance.SetTimeSpeed(10);
    }

    /// <summary>
    /// Marks which characters can be interacted with: the six regulars true, background characters
    /// false, and in Seasons Greetings Beth true and that campaign's other characters false. These
    /// Lua statements have no trailing semicolon; Lua accepts either form.
    /// </summary>
    private void RunCommandCharacterInteractivity()
    {
        Lua.Run("Variable[\"AngieEastman.Interactive\"] = true");
        Lua.Run("Variable[\"BurtMackey.Interactive\"] = false");
        Lua.Run("Variable[\"FrankColeman.Interactive\"] = false");
        Lua.Run("Variable[\"JackReynolds.Interactive\"] = false");
        Lua.Run("Variable[\"June.Interactive\"] = false");
        Lua.Run("Variable[\"KayEvans.Interactive\"] = true");
        Lua.Run("Variable[\"LoriYoung.Interactive\"] = true");
        Lua.Run("Variable[\"MattKearny.Interactive\"] = true");
        Lua.Run("Variable[\"MaureenHennesy.Interactive\"] = true");
        Lua.Run("Variable[\"Mickey.Interactive\"] = false");
        Lua.Run("Variable[\"MildredJenkins.Interactive\"] = false");
        Lua.Run("Variable[\"NancyCarlisle.Interactive\"] = true");
        Lua.Run("Variable[\"RobertHarris.Interactive\"] = false");
        Lua.Run("Variable[\"WalterMorgan.Interactive\"] = false");
        Lua.Run("Variable[\"WriterintheWoods.Interactive\"] = false");

        // Angie needs special care.
        Lua.Run($"Variable[\"AngieEastman.VideoRentalStoreActive\"] = {1}");
        Lua.Run($"Variable[\"AngieEastman.VideoRentalStoreClosed\"] = {0}");

        // Beth needs special care.
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            Lua.Run("Variable[\"BethParker.Interactive\"] = true");
            Lua.Run($"Variable[\"BethParker.Active\"] = {1}");
            // UnityEngine.Random.Range with int arguments excludes the upper bound, so this writes
            // 0 or 1.
            Lua.Run($"Variable[\"BethParker.IdleChatIndex\"] = {Random.Range(0, 2)}");
            Lua.Run("Variable[\"BenYoung.Interactive\"] = false");
            Lua.Run("Variable[\"ConnorPrice.Interactive\"] = false");
            Lua.Run("Variable[\"EmilyWeiss.Interactive\"] = false");
            Lua.Run("Variable[\"GabeSerrano.Interactive\"] = false");
            Lua.Run("Variable[\"IlsaRichter.Interactive\"] = false");
        }

        // Leaves the store door open with the lights off; RunCommandSetVisibility later switches
        // the lights on.
        Singleton<CharacterManager>.Instance.SetActive("Video Rental Store Door Open", true);
        Singleton<CharacterManager>.Instance.SetActive("Video Rental Store Door Closed", false);
        Singleton<CharacterManager>.Instance.SetActive("Video Rental Store Lights", false);
    }

    /// <summary>
    /// Enables conversations for the six regulars and, in Seasons Greetings, for Beth, and disables
    /// them for everyone else listed; each name is a CharacterManager display name.
    /// </summary>
    private void RunCommandSetConversationState()
    {
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            Singleton<CharacterManager>.Instance.SetConversationState("Ben Young", false);
            Singleton<CharacterManager>.Instance.SetConversationState("Beth Parker", true);
            Singleton<CharacterManager>.Instance.SetConversationState("Connor Price", false);
            Singleton<CharacterManager>.Instance.SetConversationState("Emily Weiss", false);
            Singleton<CharacterManager>.Instance.SetConversationState("Gabe Serrano", false);
            Singleton<CharacterManager>.Instance.SetConversationState("Ilsa Richter", false);
        }

        Singleton<CharacterManager>.Instance.SetConversationState("Burt Mackey", false);
        Singleton<CharacterManager>.Instance.SetConversationState("Detectorist", false);
        Singleton<CharacterManager>.Instance.SetConversationState("Frank Coleman", false);
        Singleton<CharacterManager>.Instance.SetConversationState("Jack Reynolds", false);
        Singleton<CharacterManager>.Instance.SetConversationState("June", false);
        Singleton<CharacterManager>.Instance.SetConversationState("Mickey", false);
        Singleton<CharacterManager>.Instance.SetConversationState("Mildred Jenkins", false);
        Singleton<CharacterManager>.Instance.SetConversationState("Robert Harris", false);
        Singleton<CharacterManager>.Instance.SetConversationState("Walter Morgan", false);
        Singleton<CharacterManager>.Instance.SetConversationState("Lori Young", true);
        Singleton<CharacterManager>.Instance.SetConversationState("Angie Eastman", true);
        Singleton<CharacterManager>.Instance.SetConversationState("Kay Evans", true);
        Singleton<CharacterManager>.Instance.SetConversationState("Matt Kearny", true);
        Singleton<CharacterManager>.Instance.SetConversationState("Maureen Hennesy", true);
        Singleton<CharacterManager>.Instance.SetConversationState("Nancy Carlisle", true);
    }

    /// <summary>
    /// Waits for more than OnEnable checks: the game manager and the initial scene loading as well
    /// as the Dialogue System must all be ready before the start-of-day conversation begins.
    /// </summary>
    private IEnumerator StartDialogueWait()
    {
        yield return new WaitUntil(() =>
        {
            return GameManager.IsInitialized && DialogueManager.Instance.isInitialized && UILoadingStreamer.LoadedInitialScenes == true;
        });

        StartDialogue();
    }

    /// <summary>
    /// Both handlers are removed whichever was added; removing a delegate that was never subscribed
    /// leaves the event unchanged, so this is a no-op for the other mode.
    /// </summary>
    private void OnDisable()
    {
        GameTimer.OnNextDay -= OnNextDay;
        GameTimer.OnNextDay -= OnNextDayEndlessMode;
    }

    /// <summary>
    /// EndlessMode is checked again at call time. After re-placing characters it sets Active to 1
    /// and Interactive to true for the six regulars and Beth, whatever the campaign, gives Beth a
    /// new idle chat index of 0 or 1, and refreshes every conversation handler last, after all
    /// variables are written.
    /// </summary>
    private void OnNextDayEndlessMode(int day, bool normalDay)
    {
        if (GameManager.EndlessMode)
        {
            TeleportCharactersEndlessMode();
            Lua.Run($"Variable[\"BethParker.IdleChatIndex\"] = {Random.Range(0, 2)}");
            Lua.Run($"Variable[\"BethParker.Active\"] = {1}");
            Lua.Run($"Variable[\"AngieEastman.Active\"] = {1}");
            Lua.Run($"Variable[\"KayEvans.Active\"] = {1}");
            Lua.Run($"Variable[\"LoriYoung.Active\"] = {1}");
            Lua.Run($"Variable[\"MaureenHennesy.Active\"] = {1}");
            Lua.Run($"Variable[\"MattKearny.Active\"] = {1}");
            Lua.Run($"Variable[\"NancyCarlisle.Active\"] = {1}");
            Lua.Run($"Variable[\"BethParker.Active\"] = {1}");
            Lua.Run("Variable[\"BethParker.Interactive\"] = true");
            Lua.Run("Variable[\"AngieEastman.Interactive\"] = true");
            Lua.Run("Variable[\"KayEvans.Interactive\"] = true");
            Lua.Run("Variable[\"LoriYoung.Interactive\"] = true");
            Lua.Run("Variable[\"MaureenHennesy.Interactive\"] = true");
            Lua.Run("Variable[\"MattKearny.Interactive\"] = true");
            Lua.Run("Variable[\"NancyCarlisle.Interactive\"] = true");
            Lua.Run("Variable[\"BethParker.Interactive\"] = true");

            foreach (var handler in Singleton<CharacterManager>.Instance.ConversationHandlers)
            {
                handler.RefreshArticyInteractivity();
            }
        }
    }

    /// <summary>
    /// In story mode each new day plays the start-of-day conversation again.
    /// </summary>
    private void OnNextDay(int day, bool normalDay)
    {
        StartDialogue();
    }

    /// <summary>
    /// Starts the conversation titled by Key through the Dialogue System's DialogueManager; called
    /// from OnEnable, StartDialogueWait and OnNextDay.
    /// </summary>
    public void StartDialogue()
    {
        var currentDay = DialogueLua.GetVariable("GameState.CurrentDay").AsInt;
        DialogueManager.Instance.StartConversation(Key);
    }
}
