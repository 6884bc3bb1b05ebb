/*
 * Acts as the scene-wide registry and command hub for characters, conversation handlers, teleport
 * points, scene objects, diner crowd groups and FMOD audio events, so dialogue Lua scripts can
 * drive them by name. Components register and unregister themselves here. OnEnable exposes the
 * commands to the Dialogue System's Lua, and OnDisable removes them again. Most commands first
 * check whether the initial scenes are loaded; if not, they queue their arguments in a per-command
 * list and subscribe a replay method to GameManager.OnGameLoaded, which reruns each call and
 * clears the list. Conversation, pause and day events feed back into look-at resets, animator
 * resets and audio pausing.
 */
using FMOD.Studio;
using FMODUnity;
using Lanmevia;
using Lanmevia.BaseScripts;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.SequencerCommands;
using IxlaVio;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.Playables;
using Lake;

#pragma warning disable IDE0053
#pragma warning disable S907
#pragma warning disable S2292
#pragma warning disable S1066
/// <summary>
/// Singleton component that other scripts reach through Instance. The registration methods below do
/// nothing once HasInstance is false or the game is quitting, so calls made during teardown are
/// ignored.
/// </summary>
public class CharacterManager : Singleton<CharacterManager>
{
    /// <summary>
    /// Turns on extra log output in most commands; several not-found errors are only logged when
    /// this is set.
    /// </summary>
    public bool debug;

    [Space]
    public float UpdateInterval = 0.5f;
    private float updateTime;

    /// <summary>
    /// Characters that Lua commands address by GameObject name. Lookups still filter with x != null
    /// so that destroyed entries are skipped.
    /// </summary>
    public List<CharacterMonitor> Characters = new List<CharacterMonitor>();
    /// <summary>
    /// Teleport points keyed by their GameObject name; when two share a name only the first
    /// registered is kept. Teleport and route commands use them as destinations, and
    /// FindStartOfDayLocation prefers them when it resolves the start-of-day spot.
    /// </summary>
    public Dictionary<string, ArticyTeleport> Teleports = new Dictionary<string, ArticyTeleport>();
    /// <summary>
    /// Keyed by character name and read by SetAnimator and the daily animator reset; entries are
    /// added outside this class.
    /// </summary>
    public Dictionary<string, CharacterAnimatorController> CharacterAnimatorControllers = new Dictionary<string, CharacterAnimatorController>();
    /// <summary>
    /// Keyed by character name for SetColdBreath; entries are added outside this class.
    /// </summary>
    public Dictionary<string, BreathSmokeController> CharacterSmokeControllers = new Dictionary<string, BreathSmokeController>();
    /// <summary>
    /// Conversation handlers found by GameObject name for the body look-at, active-conversation and
    /// ignore-look-at commands.
    /// </summary>
    public List<ConversationHandler> ConversationHandlers = new List<ConversationHandler>();

    public TMPro.TextMeshProUGUI NpcPortraitName;
    public LocalizeUI NpcPortraitNameLocalizer;

    [HideInInspector]
    public Transform mailtruckStartOfDaySpot;
    public Transform mailtruckStartOfDaySpotFlickShack;

    /// <summary>
    /// One name serves both as the teleport key and for the GameObject.Find fallback when the
    /// start-of-day spot is resolved.
    /// </summary>
    private const string KEY_START = "Mail Truck Start of Day Spot";

    public CharacterObjectManager ObjectManager;

    /// <summary>
    /// Animator trigger fired by ExitAnimation and ResetAllAnimations. Every other animation
    /// command clears it before setting its own parameter.
    /// </summary>
    public const string KEY_EXIT_ANIMATION = "Trigger_Exit";
    public const string KEY_CHECK_ANIMATION_BOOL = "Checking";

    /// <summary>
    /// One crowd group per quality level; RegisterCrowd keeps the first group for a level and
    /// ignores later ones.
    /// </summary>
    [HideInInspector]
    public Dictionary<QualityLevels.Quality, DinerCrowdGroup> CrowdGroups = new Dictionary<QualityLevels.Quality, DinerCrowdGroup>();

    /// <summary>
    /// Diner crowd level from the active graphics profile, falling back to Low when no
    /// GraphicsManager exists yet.
    /// </summary>
    private QualityLevels.Quality CurrentQualityLevel
    {
        get
        {
            if (GraphicsManager.HasInstance)
                return GraphicsManager.Instance.CurrentProfile.dinerCrowdQuality;

            return QualityLevels.Quality.Low;
        }
    }

    /// <summary>
    /// Logs the active graphics profile name and its crowd quality for inspection.
    /// </summary>
    public void Test()
    {
        Debug.Log($"CurrentQualityLevel: {GraphicsManager.Instance.CurrentProfile.name}, DinerCrowdQuality: {GraphicsManager.Instance.CurrentProfile.dinerCrowdQuality}");
    }

    /// <summary>
    /// Lua entry point for EnableDinerCrowd; it uses the profile-driven level instead of taking one
    /// as an argument.
    /// </summary>
    public void EnableCrowdGroupCommand()
    {
        EnableCrowdGroup(CurrentQualityLevel);
    }

    public void DisableCrowdGroupCommand()
    {
        DisableCrowdGroups();
    }

    /// <summary>
    /// Shows every registered crowd group whose quality key is at or below the requested one and
    /// hides the rest, comparing keys by their enum values. Custom is treated as Ultra, so a custom
    /// profile shows every group keyed up to Ultra.
    /// </summary>
    public void EnableCrowdGroup(QualityLevels.Quality quality)
    {
        if (quality == QualityLevels.Quality.Custom)
        {
            quality = QualityLevels.Quality.Ultra;
        }

        // Example: with groups registered at two levels and a request for the lower one, the lower
        // group turns on and the higher one turns off.
        foreach (var entry in CrowdGroups)
        {
            if (entry.Key <= quality)
                entry.Value.gameObject.SetActive(true);
            else
                entry.Value.gameObject.SetActive(false);
        }

        //If we have a group for the given quality, enable that too.
        if (CrowdGroups.ContainsKey(quality))
        {
            CrowdGroups[quality].gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Hides every registered crowd group without removing it, so a later EnableCrowdGroup can show
    /// them again.
    /// </summary>
    public void DisableCrowdGroups()
    {
        if (CrowdGroups != null && CrowdGroups.Count > 0)
        {
            foreach (var entry in CrowdGroups)
            {
                entry.Value.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Called by each crowd group. A second group for the same quality is silently dropped, and
    /// groups are keyed only by quality, so UnregisterCrowd removes whatever group holds that
    /// level.
    /// </summary>
    public void RegisterCrowd(QualityLevels.Quality quality, DinerCrowdGroup obj)
    {
        if (CrowdGroups != null)
        {
            if (!CrowdGroups.ContainsKey(quality))
                CrowdGroups.Add(quality, obj);
        }
    }

    public void UnregisterCrowd(QualityLevels.Quality quality)
    {
        if (CrowdGroups != null && CrowdGroups.Count > 0)
        {
            if (CrowdGroups.ContainsKey(quality))
                CrowdGroups.Remove(quality);
        }
    }

    /// <summary>
    /// Arguments of SetBodyLookAt calls made before the initial scenes finished loading;
    /// DelayedSetBodyLookAt replays them in order.
    /// </summary>
    private List<KeyValuePair<string, bool>> delayedSetBodyLookAts = new List<KeyValuePair<string, bool>>();
    /// <summary>
    /// Turns body look-at on or off for a conversation handler or for the player, matched by
    /// GameObject name. A handler match wins over the player, and a name that matches neither is
    /// ignored without a log.
    /// </summary>
    public void SetBodyLookAt(string name, bool enable)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            // Queues the call and makes sure the replay method is subscribed once; every deferred
            // command below follows this shape.
            delayedSetBodyLookAts.Add(new KeyValuePair<string, bool>(name, enable));
            AddCommandOnLoaded(DelayedSetBodyLookAt);
            return;
        }

        var handler = ConversationHandlers.Find(x => x.name == name);
        if (handler != null)
        {
            // The handler's ignore flag is the inverse of enable, so enable=false stores true
            // before LookAtDestination(false) is called.
            handler.IgnoreLookAt = !enable;
            handler.LookAtDestination(false);
            return;
        }

        if (handler == null && name == PlayerManager.Instance.PlayerController.name)
        {
            PlayerManager.Instance.PlayerController.IgnoreLookAt = !enable;
            // Zeroing the model's local rotation undoes any turn a previous look-at left on the
            // body. The LookAt target is dropped only when look-at is being disabled.
            PlayerManager.Instance.PlayerController.PlayerModel.localRotation = Quaternion.Euler(Vector3.zero);

            if (PlayerManager.Instance.PlayerController.IgnoreLookAt)
                PlayerManager.Instance.PlayerController.LookAt = null;
        }
    }

    /// <summary>
    /// Replays queued SetBodyLookAt calls once loading finishes. The method stays subscribed to
    /// OnGameLoaded afterwards, and on later loads it finds an empty list.
    /// </summary>
    void DelayedSetBodyLookAt()
    {
        foreach (var item in delayedSetBodyLookAts)
        {
            SetBodyLookAt(item.Key, item.Value);
        }
        delayedSetBodyLookAts.Clear();
    }

    List<KeyValuePair<string, string>> delayedSetBodyLookAtTargets = new List<KeyValuePair<string, string>>();
    /// <summary>
    /// Points one party's body at another. Both name and other may be a conversation handler or the
    /// player, matched by GameObject name, and each handler/player combination takes its own branch
    /// below.
    /// </summary>
    public void SetBodyLookAtTarget(string name, string other)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedSetBodyLookAtTargets.Add(new KeyValuePair<string, string>(name, other));
            AddCommandOnLoaded(DelayedSetBodyLookAtTarget);
            return;
        }

        var handler = ConversationHandlers.Find(x => x.name == name);
        var other_handler = ConversationHandlers.Find(x => x.name == other);

        // Both names are handlers: the first is aimed at the second's transform with its ignore
        // flag cleared.
        if (handler != null && other_handler != null)
        {
            handler.IgnoreLookAt = false;
            handler.LookAtDestination(other_handler.transform, false);
        }

        // Only the looker is a handler. It is aimed at the player when other is the player's name;
        // for any other unmatched target it calls LookAtDestination(true) and clears its ignore
        // flag.
        if (handler != null && other_handler == null)
        {
            if (other == PlayerManager.Instance.PlayerController.name)
            {
                handler.IgnoreLookAt = false;
                handler.LookAtDestination(PlayerManager.Instance.PlayerController.transform, false);

                if (debug)
                {
                    Debug.Log($"Found player {PlayerManager.Instance.PlayerController.name}, starting to look at {PlayerManager.Instance.PlayerController.transform.position}");
                }
            }
            else
            {
                handler.LookAtDestination(true);
                handler.IgnoreLookAt = false;
            }
        }

        // The looker is the player: it faces the named handler, or, when no handler matches other,
        // the player's target is cleared and its model rotation reset.
        if (handler == null && name == PlayerManager.Instance.PlayerController.name)
        {
            if (other_handler != null)
            {
                PlayerLookAtNPC(other_handler);
            }
            else
            {
                PlayerManager.Instance.PlayerController.IgnoreLookAt = false;
                PlayerManager.Instance.PlayerController.PlayerModel.localRotation = Quaternion.Euler(Vector3.zero);
                PlayerManager.Instance.PlayerController.LookAt = null;
            }
        }
    }

    /// <summary>
    /// Lua-callable; makes the named handler the ConversationManager's active conversation. Nothing
    /// changes when the handler list is empty, no ConversationManager exists or the name is not
    /// found, and only the last case logs an error.
    /// </summary>
    void SetActiveConversation(string handlerName)
    {
        if (string.IsNullOrEmpty(handlerName))
        {
            Debug.LogError($"SetActiveConversation called with empty or invalid string({handlerName}. Please make sure to specify a Character/ConversationHandler.", gameObject);
        }
        if (ConversationHandlers != null && ConversationHandlers.Count > 0 &&
    ConversationManager.HasInstance)
        {
            var handler = ConversationHandlers.Find(x => x.name == handlerName);
            if (handler != null)
            {
                ConversationManager.Instance.ActiveConversation = handler;
                if (debug)
                {
                    Debug.Log($"Set conversationHandler {handler.gameObject.name} as ActiveConversation", gameObject);
                }
            }
            else
            {
                Debug.LogError("Unable to find ConversationHandler with name: " + handlerName);
            }

        }
    }

    /// <summary>
    /// Replays queued SetBodyLookAtTarget calls after loading and clears the queue.
    /// </summary>
    void DelayedSetBodyLookAtTarget()
    {
        foreach (var item in delayedSetBodyLookAtTargets)
        {
            SetBodyLookAtTarget(item.Key, item.Value);
        }
        delayedSetBodyLookAtTargets.Clear();
    }

    /// <summary>
    /// Only assigns the target, leaving the player's IgnoreLookAt flag and model rotation as they
    /// are.
    /// </summary>
    void PlayerLookAtNPC(ConversationHandler handler)
    {
        PlayerManager.Instance.PlayerController.LookAt = handler.transform;
    }

    /// <summary>
    /// Adds a handler once. The call is ignored while the application or the session is shutting
    /// down, so destroy-time calls do not modify the list.
    /// </summary>
    public void RegisterCharacterConversationHandler(ConversationHandler character)
    {
        if (!GameManager.applicationIsQuitting && !GameManager.IsQuittingToMenu && HasInstance)
        {
            if (ConversationHandlers != null && !ConversationHandlers.Contains(character))
            {
                ConversationHandlers.Add(character);
            }
        }
    }

    public void UnregisterCharacterConversationHandler(ConversationHandler character)
    {
        if (!GameManager.applicationIsQuitting && !GameManager.IsQuittingToMenu && HasInstance)
        {
            if (ConversationHandlers != null && ConversationHandlers.Contains(character))
            {
                ConversationHandlers.Remove(character);
            }
        }
    }

    /// <summary>
    /// Registers each character once under the same shutdown guard; their GameObject names are what
    /// every Lua command matches against.
    /// </summary>
    public void RegisterCharacter(CharacterMonitor character)
    {
        if (!GameManager.applicationIsQuitting && !GameManager.IsQuittingToMenu && HasInstance)
        {
            if (Characters != null && !Characters.Contains(character))
            {
                Characters.Add(character);
            }
        }
    }

    public void UnregisterCharacter(CharacterMonitor character)
    {
        if (!GameManager.applicationIsQuitting && !GameManager.IsQuittingToMenu && HasInstance)
        {
            if (Characters != null && Characters.Contains(character))
            {
                Characters.Remove(character);
            }
        }
    }

    /// <summary>
    /// Keyed by the GameObject name at registration time. A null teleport is ignored, and a
    /// duplicate name keeps the earlier entry.
    /// </summary>
    public void RegisterTeleport(ArticyTeleport teleport)
    {
        if (!GameManager.applicationIsQuitting && !GameManager.IsQuittingToMenu && HasInstance)
        {
            if (teleport != null && Teleports != null)
            {
                if (!Teleports.ContainsKey(teleport.gameObject.name))
                    Teleports.Add(teleport.gameObject.name, teleport);
            }
        }
    }

    /// <summary>
    /// Removes by the teleport's current GameObject name, which must equal the key used when it was
    /// registered.
    /// </summary>
    public void UnregisterTeleport(ArticyTeleport teleport)
    {
        if (!GameManager.applicationIsQuitting && !GameManager.IsQuittingToMenu && HasInstance)
        {
            if (Teleports != null && Teleports.ContainsKey(teleport.gameObject.name))
            {
                Teleports.Remove(teleport.gameObject.name);
            }
        }
    }

    /// <summary>
    /// Queued outfit calls; the index stays a double as the Lua command passes it.
    /// </summary>
    List<KeyValuePair<string, double>> delayedSetCharacterOutfits = new List<KeyValuePair<string, double>>();

    /// <summary>
    /// For each of the character's skinned mesh renderers, swaps every shared material whose name
    /// contains cloth (case-insensitive) for the entry at index in its campaign-dependent clothes
    /// array. An index of -1 picks a random entry, and an index past the end falls back to 0.
    /// </summary>
    public void SetCharacterOutfit(string characterName, double index)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedSetCharacterOutfits.Add(new KeyValuePair<string, double>(characterName, index));
            AddCommandOnLoaded(DelayedSetCharacterOutfit);
            return;
        }

        var tmp = Characters.Find(x => x != null && x.gameObject.name == characterName);
        if (tmp != null)
        {
            var objArray = tmp.CampaignDependentClothesArray.GetValue();
            if ((int)index == -1)
            {
                // Random.Range with integer bounds excludes the upper bound, so for a 3-entry
                // array this yields 0, 1 or 2.
                index = UnityEngine.Random.Range(0, objArray.Length);
            }
            // Example: with 3 entries, index 5 resets to 0, and the error is only logged in the
            // Classic campaign. Fractional indices are compared as doubles here and truncated when
            // read, so 2.5 reads entry 2.
            if (index >= objArray.Length)
            {
                if (GameManager.CurrentCampaign == Campaign.Classic)
                {
                    Debug.LogError("Index could not be found in clothing array, use a clothing index that can be found in the Clothes Array");
                }
                index = 0;
            }

            // With an empty clothes array even index 0 is out of range, so no material changes.
            if (index < objArray.Length)
            {
                var mat = objArray[(int)index];

                Material[] mats = default;
                for (int i = 0; i < tmp.SkinnedMeshRendererArray.Length; i++)
                {
                    // sharedMaterials hands back a copy of the array, so the edited array must be
                    // assigned back for the renderer to use it.
                    mats = tmp.SkinnedMeshRendererArray[i].sharedMaterials;
                    for (int matId = 0; matId < mats.Length; matId++)
                    {
                        // Every matching slot is replaced, so a renderer with several cloth slots
                        // gets the same material in each.
                        if (mats[matId].name.ToLower().Contains("cloth"))
                        {
                            mats[matId] = mat;
                        }
                    }
                    tmp.SkinnedMeshRendererArray[i].sharedMaterials = mats;
                }
            }
            objArray = null;
        }
    }

    /// <summary>
    /// Replays queued outfit calls after loading and clears the queue.
    /// </summary>
    void DelayedSetCharacterOutfit()
    {
        foreach (var item in delayedSetCharacterOutfits)
        {
            SetCharacterOutfit(item.Key, item.Value);
        }
        delayedSetCharacterOutfits.Clear();
    }

    /// <summary>
    /// Returns the first clothing type i, counting from 0, whose variant objects are all active in
    /// the hierarchy. It returns 0 when scenes are not loaded, the list is empty, the character is
    /// missing or no variant qualifies, so 0 also stands for unknown.
    /// </summary>
    public int GetCharacterModelIndex(string characterName)
    {
        if (UILoadingStreamer.LoadedInitialScenes && Characters != null && Characters.Count > 0)
        {
            var character = Characters.Find(x => x != null && x.gameObject.name == characterName);
            if (character == null)
            {
                Debug.LogError("Missing character " + characterName + " in list Characters", gameObject);
            }
            if (character != null)
            {
                for (int i = 0; i < character.CharacterModelVariants.Count; i++)
                {
                    // Variants are matched by their ClothingType value rather than by list
                    // position, so their order in the list does not matter.
                    GameObject[] modelObjects = character.CharacterModelVariants.Find(x => (int)x.ClothingType == i).GameObjects;

                    // A variant with no GameObjects leaves this true and is reported as active.
                    bool isCheckActive = true;
                    for (int gameObjectIdx = 0; gameObjectIdx < modelObjects.Length; gameObjectIdx++)
                    {
                        if (modelObjects[gameObjectIdx].activeInHierarchy == false)
                        {
                            isCheckActive = false;
                        }
                    }

                    if (isCheckActive)
                    {
                        return i;
                    }
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Queued model changes, plus the names set directly while the game is still loading. Those
    /// names are skipped on replay, so an earlier queued value cannot overwrite a later direct
    /// call.
    /// </summary>
    List<KeyValuePair<string, double>> delayedSetCharacterModelObjects = new List<KeyValuePair<string, double>>();
    List<string> alreadySetCharacterModelObjects = new List<string>();

    /// <summary>
    /// Shows one clothing variant of a character, chosen by ClothingType equal to (int)index. It
    /// deactivates the objects of every variant, then activates the chosen variant's objects, so an
    /// object shared between variants ends up active.
    /// </summary>
    public void SetCharacterModel(string characterName, double index)
    {


        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedSetCharacterModelObjects.Add(new KeyValuePair<string, double>(characterName, index));
            AddCommandOnLoaded(DelayedSetCharacterModel);
            return;
        }

        // Example: one call for a character is queued before the scenes load, then a second call
        // arrives directly during game loading. The name is marked here, and
        // DelayedSetCharacterModel skips the queued call.
        if (GameManager.IsGameLoading && delayedSetCharacterModelObjects.Count > 0)
        {
            alreadySetCharacterModelObjects.Add(characterName);
        }

        if (Characters == null || Characters.Count == 0)
        {
            return;
        }

        var tmp = Characters.Find(x => x != null && x.gameObject.name == characterName);
        if (tmp == null)
        {
            if (debug)
            {
                Debug.LogError("Missing character " + characterName + " in list Characters", gameObject);
            }

            return;
        }

        if (tmp != null)
        {
            // A missing variant aborts before anything is disabled, so the current model stays
            // visible.
            CharacterMonitor.CharacterModelVariant model = tmp.CharacterModelVariants.Find(x => (int)x.ClothingType == (int)index);
            if (model == null)
            {
                Debug.LogError("Index could not be found in clothing array, use a clothing index that can be found in the Clothes Array");
                return;
            }

            //Disable all models that our character supports before enabling the one we want to show
            if (tmp.CharacterModelVariants != null)
            {
                foreach (CharacterMonitor.CharacterModelVariant m in tmp.CharacterModelVariants)
                {
                    foreach (GameObject g in m.GameObjects)
                    {
                        if (g != null)
                        {
                            g.SetActive(false);
                        }
                        else
                        {
                            Debug.LogError($"Could not disable previous model. Object was null for character: {characterName}", tmp.gameObject);
                        }
                    }
                }

                if (model.GameObjects != null && model.GameObjects.Length > 0)
                {
                    foreach (GameObject g in model.GameObjects)
                    {
                        if (g != null)
                        {
                            g.SetActive(true);
                        }
                        else
                        {
                            Debug.LogError($"Could not enable model. Object was null for character:{characterName}", tmp.gameObject);
                        }
                    }
                }

            }
        }
    }

    /// <summary>
    /// Replays queued model calls except those already applied directly, then clears both lists.
    /// Unlike most replay methods, it unsubscribes itself from OnGameLoaded.
    /// </summary>
    void DelayedSetCharacterModel()
    {
        foreach (var item in delayedSetCharacterModelObjects)
        {
            if (!alreadySetCharacterModelObjects.Contains(item.Key))
                SetCharacterModel(item.Key, item.Value);
        }
        delayedSetCharacterModelObjects.Clear();
        alreadySetCharacterModelObjects.Clear();
        GameManager.OnGameLoaded -= DelayedSetCharacterModel;
    }

    /// <summary>
    /// Hooks the Dialogue System's static subtitle-skipped event. The hook is removed in OnDestroy,
    /// not OnDisable, so it stays active while the component is disabled.
    /// </summary>
    void Start()
    {
        PixelCrushers.DialogueSystem.ConversationView.SubtitleSkippedHandler += SkipPhoneRingOnSkip;
    }

    private void OnDestroy()
    {

        PixelCrushers.DialogueSystem.ConversationView.SubtitleSkippedHandler -= SkipPhoneRingOnSkip;

    }

    /// <summary>
    /// Stops the phone-ring event whenever a subtitle is skipped. The event reference is resolved
    /// from its path on first use and cached in EventReferencePhoneRing, and StopAudio only acts
    /// when a subscriber for that GUID is registered.
    /// </summary>
    private void SkipPhoneRingOnSkip(object caller, System.EventArgs args)
    {
        // Resolving the path needs FMOD's runtime, so the call gives up until the runtime is
        // initialized.
        if (RuntimeManager.IsInitialized == false)
        {
            Debug.LogError($"Attempted to call StopAudio while FMOD RuntimeManager was not initialized.", gameObject);
            return;
        }

        if (EventReferencePhoneRing.IsNull)
        {
            EventReferencePhoneRing = new EventReference() { Guid = EVENT_PHONE_RING.PathToGUID() };
        }

        if (EventReferencePhoneRing.IsNull)
        {
            Debug.LogError("Failed to find FMOD Event Referencewith path: event:/days/evening_phone_ringing_pickup_parentshouse", gameObject);
            return;
        }

        StopAudio(EventReferencePhoneRing);
    }

    /// <summary>
    /// Registers the Lua commands and all event hooks that OnDisable later removes. It also
    /// resolves the start-of-day spot before anything queries it.
    /// </summary>
    void OnEnable()
    {
        RegisterLuaFunctions();

        if (!GameManager.applicationIsQuitting && DialogueManager.HasInstance && !GameManager.IsQuittingToMenu)
        {
            DialogueManager.instance.conversationEnded += OnEndConversation;
        }
        Extensions.RemoveNull(Characters);

        FindStartOfDayLocation();

        DialogueManager.Events.conversationEvents.onConversationLineEnd.AddListener(OnConversationLineEnd);
        DialogueManager.Events.conversationEvents.onConversationLineShowContinueButton.AddListener(OnConversationShowContinueButton);

        // Game pause and resume reuse the continue-button audio pause logic.
        GameManager.OnPaused += PauseActiveAudioInstances;
        GameManager.OnResume += UnpauseActiveAudioInstances;

        GameTimer.OnNextDay += OnNextDay;
        CompleteDayInteractable.OnEndWorkday += OnEndWorkday;

        // Endless mode always uses the automatic camera, and SetAutoCamera enforces the same rule.
        if (GameManager.EndlessMode)
        {
            UseAutoCamera = true;
        }
    }

    /// <summary>
    /// Resolves the start-of-day spot only when it is not already set. A registered teleport with
    /// the key name wins; otherwise GameObject.Find is used, which finds active objects only. If
    /// neither exists the field stays null and the next call tries again.
    /// </summary>
    public void FindStartOfDayLocation()
    {
        if (mailtruckStartOfDaySpot == null)
        {
            GameObject obj;
            if (Teleports != null && Teleports.Count > 0)
            {
                if (Teleports.ContainsKey(KEY_START))
                {
                    mailtruckStartOfDaySpot = Teleports[KEY_START].transform;
                    return;
                }
                else
                {
                    obj = GameObject.Find(KEY_START);
                    mailtruckStartOfDaySpot = obj?.transform;
                    return;
                }
            }
            else
            {
                obj = GameObject.Find(KEY_START);
                mailtruckStartOfDaySpot = obj?.transform;
            }
        }
    }

    /// <summary>
    /// Skipped during application quit; otherwise removes the Lua commands and event hooks added in
    /// OnEnable.
    /// </summary>
    void OnDisable()
    {
        if (!GameManager.applicationIsQuitting)
        {
            if (CharacterManager.HasInstance)
            {
                UnregisterLuaFunctions();

                if (!GameManager.applicationIsQuitting && DialogueManager.HasInstance && !GameManager.IsQuittingToMenu)
                {
                    DialogueManager.instance.conversationEnded -= OnEndConversation;
                }
                if (DialogueManager.HasInstance)
                {
                    DialogueManager.Events.conversationEvents.onConversationLineEnd.RemoveListener(OnConversationLineEnd);
                    DialogueManager.Events.conversationEvents.onConversationLineShowContinueButton.RemoveListener(OnConversationShowContinueButton);
                }
                GameManager.OnPaused -= PauseActiveAudioInstances;
                GameManager.OnResume -= UnpauseActiveAudioInstances;
                GameTimer.OnNextDay -= OnNextDay;
                CompleteDayInteractable.OnEndWorkday -= OnEndWorkday;
            }
        }
    }

    /// <summary>
    /// A new day resets every character animator to index 0 and records the day.
    /// </summary>
    void OnNextDay(int day, bool isNormalDay)
    {
        ResetAnimatorOnNextDay(day, isNormalDay);
    }

    /// <summary>
    /// The end of a workday also resets animators, but it passes endOfWorkday, so LastResetDay
    /// keeps its previous value.
    /// </summary>
    void OnEndWorkday()
    {
        ResetAnimatorOnNextDay(TimeManager.Instance.Timer.GameTime.Day, false, true);
    }

    /// <summary>
    /// Sets animator index 0 on every registered CharacterAnimatorController. LastResetDay is
    /// updated only for a day change, not at the end of a workday.
    /// </summary>
    void ResetAnimatorOnNextDay(int day, bool isNormalDay, bool endOfWorkday = false)
    {
        if (CharacterAnimatorControllers != null)
        {
            foreach (var entry in CharacterAnimatorControllers)
            {
                if (entry.Value != null)
                {
                    if (!endOfWorkday)
                    {
                        entry.Value.LastResetDay = day;
                    }
                    entry.Value.SetAnimator(0);

                }
            }
        }
    }

    /// <summary>
    /// Removes the Lua command names registered in RegisterLuaFunctions, so scripts cannot call
    /// into this manager while it is disabled.
    /// </summary>
    void UnregisterLuaFunctions()
    {
        Lua.UnregisterFunction("SetBodyLookAt");
        Lua.UnregisterFunction("SetBodyLookAtTarget");
        Lua.UnregisterFunction("SetNPCState");
        Lua.UnregisterFunction("SetNPCWalkCycle");
        Lua.UnregisterFunction("SetCharacterModel");
        Lua.UnregisterFunction("SetHeadLookAt");
        Lua.UnregisterFunction("SetHeadLookAtTarget");
        Lua.UnregisterFunction("ResetHeadLookAt");
        Lua.UnregisterFunction("ResetAllHeadLookAt");
        Lua.UnregisterFunction("SetActive");
        Lua.UnregisterFunction("TeleportCharacter");
        Lua.UnregisterFunction("TeleportObject");
        Lua.UnregisterFunction("RouteCharacter");
        Lua.UnregisterFunction("EnableNPCBehaviour");
        Lua.UnregisterFunction("DisableNPCBehaviour");
        Lua.UnregisterFunction("ExitAnimation");
        Lua.UnregisterFunction("SetCharacterOutfit");
        Lua.UnregisterFunction("SetAutoCamera");
        Lua.UnregisterFunction("ParentToObject");
        Lua.UnregisterFunction("ResetParent");
        Lua.UnregisterFunction("TransitionToConversation");
        Lua.UnregisterFunction("UpdateCameras");
        Lua.UnregisterFunction("SetLineOfAction");
        Lua.UnregisterFunction("SetAnimationTrigger");
        Lua.UnregisterFunction("SetAnimationBool");
        Lua.UnregisterFunction("SetAnimationInt");
        Lua.UnregisterFunction("SetAnimationFloat");
        Lua.UnregisterFunction("ResetAnimationTrigger");
        Lua.UnregisterFunction("RouteCharacterWithAction");
        Lua.UnregisterFunction("PlaySound");
        Lua.UnregisterFunction("StopSound");
        Lua.UnregisterFunction("PauseSound");
        Lua.UnregisterFunction("SetActiveConversation");
        Lua.UnregisterFunction("SetConversationState");
        Lua.UnregisterFunction("SetIgnoreLookAt");
        Lua.UnregisterFunction("EnableDinerCrowd");
        Lua.UnregisterFunction("DisableDinerCrowd");
        Lua.UnregisterFunction("ForceLookAt");
        Lua.UnregisterFunction("PlayDinerRadio");
        Lua.UnregisterFunction("StopDinerRadio");
        Lua.UnregisterFunction("ResetHeadLookAt");
        Lua.UnregisterFunction("SetAnimator");
        Lua.UnregisterFunction("ResetAnimator");
        Lua.UnregisterFunction("SetColdBreath");
        Lua.UnregisterFunction("AddCloseupHeight");
    }

    /// <summary>
    /// Exposes the commands to Dialogue System Lua. Each lambda only identifies the target method,
    /// and its placeholder arguments select the overload; this is how SetAnimationTrigger and
    /// SetAnimationBool reach the two SetAnimation overloads. Some Lua names differ from the method
    /// names, for example ForceLookAt, PlaySound and AddCloseupHeight.
    /// </summary>
    void RegisterLuaFunctions()
    {
        Lua.RegisterFunction("SetColdBreath", this, SymbolExtensions.GetMethodInfo(() => SetColdBreath(string.Empty, true)));
        Lua.RegisterFunction("SetAnimator", this, SymbolExtensions.GetMethodInfo(() => SetAnimator(string.Empty, 0)));
        Lua.RegisterFunction("ResetAnimator", this, SymbolExtensions.GetMethodInfo(() => ResetAnimator(string.Empty)));
        Lua.RegisterFunction("SetLineOfAction", this, SymbolExtensions.GetMethodInfo(() => SetLineOfAction(string.Empty, 0)));
        Lua.RegisterFunction("UpdateCameras", this, SymbolExtensions.GetMethodInfo(() => UpdateCameras(string.Empty)));
        Lua.RegisterFunction("ParentToObject", this, SymbolExtensions.GetMethodInfo(() => ParentToObject(string.Empty, string.Empty)));
        Lua.RegisterFunction("ResetParent", this, SymbolExtensions.GetMethodInfo(() => ResetParent(string.Empty)));
        Lua.RegisterFunction("TeleportCharacter", this, SymbolExtensions.GetMethodInfo(() => TeleportCharacter(string.Empty, string.Empty)));
        Lua.RegisterFunction("TeleportObject", this, SymbolExtensions.GetMethodInfo(() => TeleportObject(string.Empty, string.Empty)));
        Lua.RegisterFunction("RouteCharacter", this, SymbolExtensions.GetMethodInfo(() => RouteCharacter(string.Empty, string.Empty)));
        Lua.RegisterFunction("RouteCharacterWithAction", this, SymbolExtensions.GetMethodInfo(() => RouteCharacterWithAction(string.Empty, string.Empty, string.Empty, 0d)));
        Lua.RegisterFunction("EnableNPCBehaviour", this, SymbolExtensions.GetMethodInfo(() => EnableNPCBehaviour(string.Empty)));
        Lua.RegisterFunction("DisableNPCBehaviour", this, SymbolExtensions.GetMethodInfo(() => DisableNPCBehaviour(string.Empty)));
        Lua.RegisterFunction("SetNPCState", this, SymbolExtensions.GetMethodInfo(() => SetNPCState(string.Empty, 0)));
        Lua.RegisterFunction("SetNPCWalkCycle", this, SymbolExtensions.GetMethodInfo(() => SetNPCWalkCycle(string.Empty, 0)));
        Lua.RegisterFunction("ExitAnimation", this, SymbolExtensions.GetMethodInfo(() => ExitAnimation(string.Empty)));
        Lua.RegisterFunction("ResetAnimationTrigger", this, SymbolExtensions.GetMethodInfo(() => ResetAnimationTrigger(string.Empty, string.Empty)));
        Lua.RegisterFunction("SetAnimationTrigger", this, SymbolExtensions.GetMethodInfo(() => SetAnimation(string.Empty, string.Empty)));
        Lua.RegisterFunction("SetAnimationBool", this, SymbolExtensions.GetMethodInfo(() => SetAnimation(string.Empty, string.Empty, false)));
        Lua.RegisterFunction("SetAnimationInt", this, SymbolExtensions.GetMethodInfo(() => SetAnimationInt(string.Empty, string.Empty, 0)));
        Lua.RegisterFunction("SetAnimationFloat", this, SymbolExtensions.GetMethodInfo(() => SetAnimationFloat(string.Empty, string.Empty, 0d)));

        Lua.RegisterFunction("SetBodyLookAt", this, SymbolExtensions.GetMethodInfo(() => SetBodyLookAt(string.Empty, false)));
        Lua.RegisterFunction("SetBodyLookAtTarget", this, SymbolExtensions.GetMethodInfo(() => SetBodyLookAtTarget(string.Empty, string.Empty)));

        Lua.RegisterFunction("SetCharacterOutfit", this, SymbolExtensions.GetMethodInfo(() => SetCharacterOutfit(string.Empty, 0)));
        Lua.RegisterFunction("SetCharacterModel", this, SymbolExtensions.GetMethodInfo(() => SetCharacterModel(string.Empty, 0)));

        Lua.RegisterFunction("SetHeadLookAt", this, SymbolExtensions.GetMethodInfo(() => SetHeadLookAt(string.Empty, false)));
        Lua.RegisterFunction("SetHeadLookAtTarget", this, SymbolExtensions.GetMethodInfo(() => SetHeadLookAtTarget(string.Empty, string.Empty)));
        // ResetHeadLookAt resets one named character, while ResetAllHeadLookAt resets every head
        // look-at target at once.
        Lua.RegisterFunction("ResetHeadLookAt", this, SymbolExtensions.GetMethodInfo(() => ResetLookAt(string.Empty)));
        Lua.RegisterFunction("ResetAllHeadLookAt", this, SymbolExtensions.GetMethodInfo(() => ResetAllLookAt()));

        Lua.RegisterFunction("SetAutoCamera", this, SymbolExtensions.GetMethodInfo(() => SetAutoCamera(false)));
        Lua.RegisterFunction("TransitionToConversation", this, SymbolExtensions.GetMethodInfo(() => TransitionToConversationCommand(string.Empty)));

        Lua.RegisterFunction("SetActive", this, SymbolExtensions.GetMethodInfo(() => SetActive(string.Empty, false)));

        Lua.RegisterFunction("PlaySound", this, SymbolExtensions.GetMethodInfo(() => PlayAudio(string.Empty)));
        Lua.RegisterFunction("StopSound", this, SymbolExtensions.GetMethodInfo(() => StopAudio(string.Empty)));
        Lua.RegisterFunction("PauseSound", this, SymbolExtensions.GetMethodInfo(() => PauseAudio(string.Empty, false)));

        Lua.RegisterFunction("SetActiveConversation", this, SymbolExtensions.GetMethodInfo(() => SetActiveConversation(string.Empty)));
        Lua.RegisterFunction("SetConversationState", this, SymbolExtensions.GetMethodInfo(() => SetConversationState(string.Empty, false)));
        Lua.RegisterFunction("SetIgnoreLookAt", this, SymbolExtensions.GetMethodInfo(() => SetIgnoreLookAt(string.Empty, false)));

        Lua.RegisterFunction("EnableDinerCrowd", this, SymbolExtensions.GetMethodInfo(() => EnableCrowdGroupCommand()));
        Lua.RegisterFunction("DisableDinerCrowd", this, SymbolExtensions.GetMethodInfo(() => DisableCrowdGroupCommand()));

        Lua.RegisterFunction("ForceLookAt", this, SymbolExtensions.GetMethodInfo(() => ForcePlayerLookAt(string.Empty)));

        Lua.RegisterFunction("PlayDinerRadio", this, SymbolExtensions.GetMethodInfo(() => PlayDinerRadio()));
        Lua.RegisterFunction("StopDinerRadio", this, SymbolExtensions.GetMethodInfo(() => StopDinerRadio()));

        Lua.RegisterFunction("AddCloseupHeight", this, SymbolExtensions.GetMethodInfo(() => AddCloseupCameraHeight(string.Empty, 0)));

    }

    /// <summary>
    /// Adds height to the character's close-up camera point, and repeated calls accumulate: two
    /// calls with 0.2 raise it by 0.4. While the game is loading the call is dropped, not deferred
    /// like the queued commands.
    /// </summary>
    public void AddCloseupCameraHeight(string name, float height)
    {
        if (Characters == null || Characters.Count == 0)
        {
            Debug.LogError("Missing Characters, unable to proceed", gameObject);
            return;
        }

        var character = Characters.Find(x => x != null && x.name == name);

        if (GameManager.IsGameLoading)
            return;

        if (character != null)
        {
            if (debug)
            {
                Debug.Log($"Calling SetCloseupHeight for character: {character.name}", character);
            }

            var cameraController = character.GetComponent<ConversationCameraController>();
            if (cameraController == null)
            {
                Debug.LogError($"Unable to find ConversationCameraController attached to {name}");
                return;
            }
            cameraController.CloseUpPointHeight += height;
            return;
        }

        if (character == null)
        {
            Debug.LogError("Character " + name + " not found", gameObject);
        }
    }

    /// <summary>
    /// Defers SetColdBreath by two smoothed frame durations, about 0.033 seconds at a steady 60
    /// frames per second, through a coroutine on this component.
    /// </summary>
    public void SetColdBreathDelayed(string name, bool state)
    {
        float time = Time.smoothDeltaTime * 2;
        StartCoroutine(Extensions.WaitCallback(time, () => SetColdBreath(name, state)));
    }

    /// <summary>
    /// Allows or disallows the breath effect of the controller registered under name. An empty name
    /// is only logged, and an unknown or destroyed controller logs an error.
    /// </summary>
    public void SetColdBreath(string name, bool state)
    {
        if (string.IsNullOrEmpty(name))
        {
            Debug.Log("SetColdBreath command: parameter Name cannot be empty");
            return;
        }
        if (CharacterSmokeControllers.TryGetValue(name, out BreathSmokeController breathSmokeController) && breathSmokeController != null)
        {
            if (state)
            {
                breathSmokeController.AllowEffect();
            }
            else
            {
                breathSmokeController.DisallowEffect();
            }
            return;
        }

        Debug.LogError($"Unable to find character {name}. Ensure that character has component CharacterAnimatorController attached to the object containing its Animator.", gameObject);
    }

    void DelayedSetAnimator()
    {
        foreach (var item in delayedSetAnimator)
        {
            SetAnimator(item.Key, item.Value);
        }
        delayedSetAnimator.Clear();
    }

    /// <summary>
    /// Queued animator indices, replayed by DelayedSetAnimator after loading.
    /// </summary>
    List<KeyValuePair<string, float>> delayedSetAnimator = new List<KeyValuePair<string, float>>();
    /// <summary>
    /// Switches the named CharacterAnimatorController to an animator index. Convert.ToInt32 rounds
    /// to the nearest integer with ties to even, so 1.4 becomes 1, 1.5 becomes 2 and 2.5 becomes 2.
    /// </summary>
    public void SetAnimator(string name, float singleIndex)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedSetAnimator.Add(new KeyValuePair<string, float>(name, singleIndex));
            AddCommandOnLoaded(DelayedSetAnimator);
            return;
        }

        int index = Convert.ToInt32(singleIndex);
        if (CharacterAnimatorControllers.TryGetValue(name, out CharacterAnimatorController animatorController) && animatorController != null)
        {
            animatorController.SetAnimator(index);
            return;
        }

        Debug.LogError($"Unable to find character {name}. Check the CharacterAnimatorController component of the object to ensure you are using the correct name", gameObject);
    }

    /// <summary>
    /// Lua ResetAnimator uses index 0, the same index the daily reset applies.
    /// </summary>
    private void ResetAnimator(string name)
    {
        SetAnimator(name, 0);
    }

    void DelayedForceBodyLookatTargets()
    {
        foreach (var item in delayedForceBodyLookatTargets)
        {
            ForcePlayerLookAt(item);
        }
        delayedForceBodyLookatTargets.Clear();
    }

    /// <summary>
    /// Names queued by ForceLookAt calls made before loading finished.
    /// </summary>
    List<string> delayedForceBodyLookatTargets = new List<string>();
    /// <summary>
    /// Forces the player to face a conversation handler, first clearing the player's ignore flag
    /// and model rotation; an unknown name does nothing.
    /// </summary>
    void ForcePlayerLookAt(string name)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedForceBodyLookatTargets.Add(name);
            AddCommandOnLoaded(DelayedForceBodyLookatTargets);
            return;
        }

        var handler = ConversationHandlers.Find(x => x.name == name);
        if (handler != null)
        {
            PlayerManager.Instance.PlayerController.IgnoreLookAt = false;
            PlayerManager.Instance.PlayerController.PlayerModel.localRotation = Quaternion.Euler(Vector3.zero);
            PlayerManager.Instance.PlayerController.LookAt = handler.transform;          
            PlayerManager.Instance.PlayerController.LookAtDestination(null);
        }
    }

    /// <summary>
    /// Assigned in the inspector, or looked up with FindObjectOfType on first use by PlayDinerRadio
    /// or StopDinerRadio.
    /// </summary>
    public DinerRadio DinerRadio;

    public void PlayDinerRadio()
    {
        if (DinerRadio == null)
            DinerRadio = FindObjectOfType<DinerRadio>();

        DinerRadio.Play();
    }

    public void StopDinerRadio()
    {
        if (DinerRadio == null)
            DinerRadio = FindObjectOfType<DinerRadio>();

        DinerRadio.Stop();
    }

    /// <summary>
    /// Queued SetIgnoreLookAt calls, replayed by DelayedSetLookAtBeforeConversation.
    /// </summary>
    List<KeyValuePair<string, bool>> delayedSetBodyLookAtsBeforeConversation = new List<KeyValuePair<string, bool>>();
    /// <summary>
    /// Sets a handler's IgnoreLookAtBeforeConversation, which OnEndConversation copies back into
    /// IgnoreLookAt. The value therefore decides the look-at state after each conversation rather
    /// than taking effect at once.
    /// </summary>
    public void SetIgnoreLookAt(string name, bool value)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedSetBodyLookAtsBeforeConversation.Add(new KeyValuePair<string, bool>(name, value));
            AddCommandOnLoaded(DelayedSetLookAtBeforeConversation);
            return;
        }

        var handler = ConversationHandlers.Find(x => x.name == name);
        if (handler != null)
        {
            handler.IgnoreLookAtBeforeConversation = value;
        }
    }

    /// <summary>
    /// Forwards a conversation override flag to the character's NPCBehaviour. The call is not
    /// deferred, so before loading finishes it only works if the character is already registered.
    /// </summary>
    public void SetConversationState(string name, bool active)
    {
        if (Characters == null || Characters.Count == 0)
        {
            return;
        }

        var character = Characters.Find(x => x != null && x.name == name);

        if (character == null)
        {
            Debug.LogError("Missing character " + name + " in list Characters", gameObject);
            return;
        }

        var behaviour = character.GetComponent<NPCBehaviour>();
        if (behaviour)
        {
            behaviour.SetConversationOverride(active);
        }
        else
        {
            Debug.LogError("Failed to get component: NPCBehaviour, from object: " + character.name, character);
        }
    }

    /// <summary>
    /// Removing before adding keeps a single subscription, because method-group delegates with the
    /// same target and method compare equal. Ten queued calls still produce one replay that walks
    /// all ten entries.
    /// </summary>
    void AddCommandOnLoaded(GameManager.GameEvent act)
    {
        GameManager.OnGameLoaded -= act;
        GameManager.OnGameLoaded += act;
    }

    /// <summary>
    /// Casts side to the LineOfAction enum, so 1 selects the member whose value is 1 and a fraction
    /// is truncated, then forces a camera update.
    /// </summary>
    void SetLineOfAction(string name, double side)
    {
        if (Characters == null || Characters.Count == 0)
        {
            Debug.LogError("Missing Characters, unable to proceed", gameObject);
            return;
        }

        var character = Characters.Find(x => x != null && x.name == name);

        // The character is looked up first, but nothing is applied while the game loads, and the
        // call is not queued.
        if (GameManager.IsGameLoading)
            return;

        if (character != null)
        {
            if (debug)
            {
                Debug.Log($"Calling SetLineOfAction for character: {character.name}", character);
            }

            var cameraController = character.GetComponent<ConversationCameraController>();
            if (cameraController == null)
            {
                Debug.LogError($"Unable to find ConversationCameraController attached to {name}");
                return;
            }

            cameraController.lineOfAction = (ConversationCameraController.LineOfAction)side;
            cameraController.ForceUpdate();
            return;
        }

        if (character == null)
        {
            Debug.LogError("Character " + name + " not found", gameObject);
        }
    }

    /// <summary>
    /// Forces the named character's conversation cameras to update, using the same lookup and
    /// loading rules as SetLineOfAction.
    /// </summary>
    void UpdateCameras(string name)
    {
        if (Characters == null || Characters.Count == 0)
        {
            Debug.LogError("Missing Characters, unable to proceed", gameObject);
            return;
        }

        var character = Characters.Find(x => x != null && x.name == name);

        if (GameManager.IsGameLoading)
            return;

        if (character != null)
        {
            if (debug)
            {
                Debug.Log($"Calling UpdateCameras for character: {character.name}", character);
            }

            var cameraController = character.GetComponent<ConversationCameraController>();
            if (cameraController == null)
            {
                Debug.LogError($"Unable to find ConversationCameraController attached to {name}");
                return;
            }

            cameraController.ForceUpdate();
            return;
        }

        if (character == null)
        {
            Debug.LogError("Character " + name + " not found", gameObject);
        }
    }

    /// <summary>
    /// Starts the camera transition into conversation on the named character's
    /// ConversationCameraController, under the same loading rule.
    /// </summary>
    void TransitionToConversationCommand(string name)
    {
        if (Characters == null || Characters.Count == 0)
        {
            Debug.LogError("Missing Characters, unable to proceed", gameObject);
            return;
        }

        var character = Characters.Find(x => x != null && x.name == name);

        if (GameManager.IsGameLoading)
            return;

        if (character != null)
        {
            if (debug)
            {
                Debug.Log($"Calling TransitionToConversationCommand for character: {character.name}", character);
            }

            var cameraController = character.GetComponent<ConversationCameraController>();
            if (cameraController == null)
            {
                Debug.LogError($"Unable to find ConversationCameraController attached to {name}");
                return;
            }

            cameraController.TransitionToConversation();
            return;
        }

        if (character == null)
        {
            Debug.LogError("Character " + name + " not found", gameObject);
        }
    }

    /// <summary>
    /// Resolves a name to a GameObject in this order: registered characters, registered objects,
    /// GameObject.Find (active objects only), then GameObjectUtility.GameObjectHardFind. Because
    /// the registries are checked first, registered objects are found even when inactive.
    /// </summary>
    GameObject findObject(string obj)
    {
        GameObject search = null;

        // Unity's bool conversion on the found component makes this false both for a missing match
        // and for a destroyed one.
        if (Characters.Find(x => x != null && x.name == obj))
        {
            search = Characters.Find(x => x != null && x.name == obj).gameObject;
            return search;
        }

        if (Objects.Find(x => x.name == obj))
        {
            search = Objects.Find(x => x.name == obj).gameObject;
        }
        else
        {
            search = GameObject.Find(obj);
            if (search == null)
                search = GameObjectUtility.GameObjectHardFind(obj);
        }
        return search;
    }

    List<KeyValuePair<string, string>> delayedParentToObjects = new List<KeyValuePair<string, string>>();
    /// <summary>
    /// Reparents child under parent, both resolved through findObject. SetParent with one argument
    /// keeps the child's world position, rotation and scale.
    /// </summary>
    void ParentToObject(string child, string parent)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedParentToObjects.Add(new KeyValuePair<string, string>(child, parent));
            AddCommandOnLoaded(DelayedParentToObject);
            return;
        }

        GameObject childObj = findObject(child);
        GameObject parentObj = findObject(parent);

        if (childObj == null)
        {
            Debug.LogError("Unable to find " + child, gameObject);
            return;
        }

        if (parentObj == null)
        {
            Debug.LogError("Unable to find " + parent, gameObject);
            return;
        }

        childObj.transform.SetParent(parentObj.transform);
    }

    void DelayedParentToObject()
    {
        foreach (var item in delayedParentToObjects)
        {
            ParentToObject(item.Key, item.Value);
        }
        delayedParentToObjects.Clear();
    }

    /// <summary>
    /// Reparents a registered GrabbableGameObject and can animate it into place. A null parent
    /// returns it to baseParent and starts LerpToPosition toward basePosition's position and
    /// rotation; otherwise it starts LerpToPosition with zero position and identity rotation under
    /// the new parent. A negative lerpTime reparents without the coroutine, while 0 still starts
    /// it.
    /// </summary>
    public void AnimatedParentToObject(string child, Transform parent, float lerpTime)
    {
        var childObj = Objects.Find(x => x.name == child) as GrabbableGameObject;

        if (childObj == null)
        {
            Debug.LogError("Unable to find " + child + " as GrabbableGameObject", gameObject);
            return;
        }

        if (parent == null)
        {
            childObj.transform.SetParent(childObj.baseParent);
            if (lerpTime >= 0)
            {
                // The coroutine runs on the grabbable itself, so it stops if that object is
                // deactivated.
                childObj.StartCoroutine(childObj.LerpToPosition(childObj.basePosition.position, childObj.basePosition.rotation, lerpTime, false));
            }
        }
        else
        {
            childObj.transform.SetParent(parent);
            if (lerpTime >= 0)
            {
                childObj.StartCoroutine(childObj.LerpToPosition(Vector3.zero, Quaternion.identity, lerpTime, true));
            }
        }

    }

    List<string> delayedResetParents = new List<string>();
    /// <summary>
    /// Detaches the object to the scene root while keeping its world pose.
    /// </summary>
    void ResetParent(string child)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedResetParents.Add(child);
            AddCommandOnLoaded(DelayedResetParent);
            return;
        }

        var childObj = findObject(child);
        if (childObj == null)
        {
            Debug.LogError("Unable to find " + child, gameObject);
            return;
        }

        childObj.transform.SetParent(null);
    }

    void DelayedResetParent()
    {
        foreach (var item in delayedResetParents)
        {
            ResetParent(item);
        }
        delayedResetParents.Clear();
    }

    /// <summary>
    /// Conversation key and teleport name used by the endless-mode branch of OnEndConversation.
    /// </summary>
    private readonly string CONVERSATION_KEY_BETH = "Beth Parker - Main";
    private readonly string TELEPORT_KEY_THOMAS = "Bookstore - Thomas Counter Spot";

    /// <summary>
    /// Runs when any Dialogue System conversation ends. In endless mode of the SeasonsGreetings
    /// campaign, ending the conversation with the key above moves the player to the teleport above
    /// and clears the active conversation. Every character then has head look-at re-enabled and eye
    /// targets reset, handlers restore their pre-conversation ignore flag, and the player's look-at
    /// is released unless a musing is playing.
    /// </summary>
    void OnEndConversation(Transform t)
    {
        if (GameManager.EndlessMode && GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            if (ConversationManager.Instance.ActiveConversation != null && ConversationManager.Instance.ActiveConversation.DialogueKey == CONVERSATION_KEY_BETH)
            {
                if (Teleports.ContainsKey(TELEPORT_KEY_THOMAS))
                {
                    PlayerManager.Instance.PlayerController.transform.position = Teleports[TELEPORT_KEY_THOMAS].transform.position;
                    // Clearing the active conversation here also makes every handler pass the
                    // ActiveConversation == null test below, so all of them are refreshed.
                    ConversationManager.Instance.ActiveConversation = null;
                }
            }
        }

        if (Characters == null || Characters.Count == 0)
        {
            Debug.LogError("Missing Characters, unable to proceed", gameObject);
            return;
        }

        foreach (var c in Characters)
        {
            Component comp = c;
            var controller = comp.GetComponentInChildren<HeadLookControllerExtension>();
            if (controller != null)
            {
                if (controller.HeadLookController != null)
                {
                    controller.EnableLookAt(true);
                }
            }

            var controller_eyes = comp.GetComponentInChildren<EyeControllerExtension>();
            if (controller_eyes != null)
            {
                if (controller_eyes.EyeController != null)
                {
                    controller_eyes.ResetLookAtTarget();
                }
            }
        }

        foreach (var handler in ConversationHandlers)
        {
            if (ConversationManager.HasInstance)
            {
                // Only the handler that just ended is refreshed, or every handler when no
                // conversation is active; the other handlers keep their state.
                if (ConversationManager.Instance.ActiveConversation == null || ConversationManager.Instance.ActiveConversation == handler)
                {
                    handler.RefreshArticyInteractivity();
                    handler.IgnoreLookAt = handler.IgnoreLookAtBeforeConversation;
                    handler.LookAtDestination(false);
                }
            }
        }

        // While a musing is playing, the player's look-at is left as it is.
        if (!CustomDialogueManager.IsPlayingMusing)
        {
            PlayerManager.Instance.PlayerController.IgnoreLookAt = false;
            PlayerManager.Instance.PlayerController.PlayerModel.localRotation = Quaternion.Euler(Vector3.zero);
            if (PlayerManager.Instance.PlayerController.IgnoreLookAt)
                PlayerManager.Instance.PlayerController.LookAt = null;
        }
    }

    /// <summary>
    /// Forced to true in endless mode by both OnEnable and SetAutoCamera.
    /// </summary>
    public bool UseAutoCamera = true;

    public void SetAutoCamera(bool setActive)
    {
        if (GameManager.EndlessMode)
        {
            UseAutoCamera = true;
            return;
        }
        UseAutoCamera = setActive;
    }

    /// <summary>
    /// Queued trigger sets and trigger resets, each replayed by its own method.
    /// </summary>
    List<KeyValuePair<string, string>> delayedSetAnimationTriggers = new List<KeyValuePair<string, string>>();
    List<KeyValuePair<string, string>> delayedResetAnimationTriggers = new List<KeyValuePair<string, string>>();

    /// <summary>
    /// Fires an animator trigger on the first Animator found on the named character or its
    /// children. A pending Trigger_Exit is cleared first, so an earlier exit request does not also
    /// fire.
    /// </summary>
    void SetAnimation(string characterName, string animationKey)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedSetAnimationTriggers.Add(new KeyValuePair<string, string>(characterName, animationKey));
            AddCommandOnLoaded(DelayedSetAnimation);
            return;
        }

        var character = Characters.Find(x => x != null && x.gameObject.name == characterName);
        if (character != null)
        {
            var anim = character.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                if (debug)
                {
                    Debug.LogFormat(this, "Set animation {0} for {1}", animationKey, anim.name);
                }
                anim.ResetTrigger(KEY_EXIT_ANIMATION);
                anim.SetTrigger(animationKey);
            }
        }
    }

    void DelayedSetAnimation()
    {
        foreach (var item in delayedSetAnimationTriggers)
        {
            SetAnimation(item.Key, item.Value);
        }
        delayedSetAnimationTriggers.Clear();
    }

    void DelayedResetAnimation()
    {
        foreach (var item in delayedResetAnimationTriggers)
        {
            ResetAnimationTrigger(item.Key, item.Value);
        }
        delayedResetAnimationTriggers.Clear();
    }

    /// <summary>
    /// Bool overload, registered as SetAnimationBool; it also clears Trigger_Exit before setting
    /// the parameter.
    /// </summary>
    public void SetAnimation(string characterName, string animationKey, bool value)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedSetAnimationBools.Add(new SetAnimationDictionary(characterName, animationKey, value));
            AddCommandOnLoaded(DelayedSetAnimationBool);
            return;
        }

        var character = Characters.Find(x => x != null && x.gameObject.name == characterName);
        if (character != null)
        {
            var anim = character.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                if (debug)
                {
                    Debug.LogFormat(this, "Set animation {0} for {1} with value: {2}", animationKey, anim.name, value);
                }
                anim.ResetTrigger(KEY_EXIT_ANIMATION);
                anim.SetBool(animationKey, value);
            }
        }
    }

    /// <summary>
    /// Holds the arguments of a queued bool, int or float animator call. Each constructor leaves
    /// the other value at its default (false or 0), and each replay method reads only the field its
    /// command uses.
    /// </summary>
    class SetAnimationDictionary
    {
        public string characterName;
        public string animationKey;
        public bool boolValue;
        public double numberValue;

        public SetAnimationDictionary(string characterName, string animationKey, bool boolValue)
        {
            this.characterName = characterName;
            this.animationKey = animationKey;
            this.boolValue = boolValue;
        }

        public SetAnimationDictionary(string characterName, string animationKey, double numberValue)
        {
            this.characterName = characterName;
            this.animationKey = animationKey;
            this.numberValue = numberValue;
        }
    }

    void DelayedSetAnimationBool()
    {
        foreach (var item in delayedSetAnimationBools)
        {
            SetAnimation(item.characterName, item.animationKey, item.boolValue);
        }
        delayedSetAnimationBools.Clear();
    }

    /// <summary>
    /// Sets an integer animator parameter. Convert.ToInt32 rounds the Lua number with ties to even,
    /// so 3.5 becomes 4 and 4.5 becomes 4.
    /// </summary>
    void SetAnimationInt(string characterName, string animationKey, double value)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedSetAnimationInts.Add(new SetAnimationDictionary(characterName, animationKey, value));
            AddCommandOnLoaded(DelayedSetAnimationInt);
            return;
        }

        var character = Characters.Find(x => x != null && x.gameObject.name == characterName);
        if (character != null)
        {
            var anim = character.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                if (debug)
                {
                    Debug.LogFormat(this, "Set animation {0} for {1} with value: {2}", animationKey, anim.name, value);
                }
                anim.ResetTrigger(KEY_EXIT_ANIMATION);
                anim.SetInteger(animationKey, Convert.ToInt32(value));
            }
        }
    }

    void DelayedSetAnimationInt()
    {
        foreach (var item in delayedSetAnimationInts)
        {
            SetAnimationInt(item.characterName, item.animationKey, item.numberValue);
        }
        delayedSetAnimationInts.Clear();
    }

    /// <summary>
    /// Sets a float animator parameter; the double is narrowed to float.
    /// </summary>
    void SetAnimationFloat(string characterName, string animationKey, double value)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedSetAnimationFloats.Add(new SetAnimationDictionary(characterName, animationKey, value));
            AddCommandOnLoaded(DelayedSetAnimationFloat);
            return;
        }

        var character = Characters.Find(x => x != null && x.gameObject.name == characterName);
        if (character != null)
        {
            var anim = character.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                if (debug)
                {
                    Debug.LogFormat(this, "Set animation {0} for {1} with value: {2}", animationKey, anim.name, value);
                }
                anim.ResetTrigger(KEY_EXIT_ANIMATION);
                anim.SetFloat(animationKey, (float)value);
            }
        }
    }

    void DelayedSetAnimationFloat()
    {
        foreach (var item in delayedSetAnimationFloats)
        {
            SetAnimationFloat(item.characterName, item.animationKey, item.numberValue);
        }
        delayedSetAnimationFloats.Clear();
    }

    List<SetAnimationDictionary> delayedSetAnimationBools = new List<SetAnimationDictionary>();
    List<SetAnimationDictionary> delayedSetAnimationInts = new List<SetAnimationDictionary>();
    List<SetAnimationDictionary> delayedSetAnimationFloats = new List<SetAnimationDictionary>();

    /// <summary>
    /// Fires Trigger_Exit on every registered character through SetAnimation, so it is deferred the
    /// same way before loading.
    /// </summary>
    public void ResetAllAnimations()
    {
        foreach (var chars in Characters)
        {
            SetAnimation(chars.name, KEY_EXIT_ANIMATION);
        }
    }

    /// <summary>
    /// Clears a trigger that has been set but not yet consumed by the named character's animator.
    /// </summary>
    void ResetAnimationTrigger(string characterName, string key)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedResetAnimationTriggers.Add(new KeyValuePair<string, string>(characterName, key));
            AddCommandOnLoaded(DelayedResetAnimation);
            return;
        }

        var character = Characters.Find(x => x != null && x.gameObject.name == characterName);
        if (character != null)
        {
            var anim = character.GetComponentInChildren<Animator>();
            if (anim != null)
            {
                if (debug)
                {
                    Debug.LogFormat(this, "Reset animation trigger {0} for {1}", key, anim.name);
                }
                anim.ResetTrigger(key);
            }
        }
    }

    /// <summary>
    /// Fires Trigger_Exit. SetAnimation resets that same trigger first, so repeated calls leave it
    /// set only once.
    /// </summary>
    void ExitAnimation(string characterName)
    {
        SetAnimation(characterName, KEY_EXIT_ANIMATION);
    }

    /// <summary>
    /// Turns the NPC's behaviour and NavMeshAgent back on, then calls EnableNPCBehaviour with the
    /// character's name. No error is logged when the component is missing.
    /// </summary>
    void EnableNPCBehaviour(string character)
    {
        if (Characters == null || Characters.Count == 0)
        {
            return;
        }

        var chars = Characters.Find(x => x != null && x.name == character);
        if (chars == null)
        {
            Debug.LogError("Missing character " + character + " in list Characters", gameObject);
            return;
        }

        var behaviour = chars.GetComponent<NPCBehaviour>();
        if (behaviour)
        {
            behaviour.enabled = true;
            behaviour.Agent.enabled = true;
            behaviour.EnableNPCBehaviour(character);
        }
    }

    /// <summary>
    /// Stops the NPC by disabling both NPCBehaviour and its agent; the call is not deferred before
    /// loading.
    /// </summary>
    void DisableNPCBehaviour(string character)
    {
        if (Characters == null || Characters.Count == 0)
        {
            return;
        }

        var chars = Characters.Find(x => x != null && x.name == character);
        if (chars == null)
        {
            Debug.LogError("Missing character " + character + " in list Characters", gameObject);
            return;
        }

        var behaviour = chars.GetComponent<NPCBehaviour>();
        if (behaviour)
        {
            behaviour.enabled = false;
            behaviour.Agent.enabled = false;
        }
    }

    /// <summary>
    /// Writes the Lua variable named after the character with spaces removed plus .Active, storing
    /// the state truncated to int: Mail Clerk becomes MailClerk.Active, and 2.9 becomes 2. The
    /// variable is written before the loading check so the state survives deferral. Before loading,
    /// only RefreshAgents is scheduled, and it checks every character.
    /// </summary>
    public void SetNPCState(string character, double state)
    {
        DialogueLua.SetVariable(character.Replace(" ", string.Empty) + ".Active", (int)state);

        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            AddCommandOnLoaded(RefreshAgents);
            return;
        }

        if (Characters == null || Characters.Count == 0)
        {
            return;
        }

        var chars = Characters.Find(x => x != null && x.name == character);
        if (chars == null)
        {
            // Endless mode tolerates missing characters without logging.
            if (!GameManager.EndlessMode)
            {
                Debug.LogError("Missing character " + character + " in list Characters", gameObject);
            }
            return;
        }

        var behaviour = chars.GetComponent<CharacterMonitor>();
        if (behaviour)
        {
            behaviour.Refresh();
        }
    }

    /// <summary>
    /// Queued walk-cycle calls.
    /// </summary>
    List<KeyValuePair<string, double>> delayesSetNPCWalkCycles = new List<KeyValuePair<string, double>>();
    /// <summary>
    /// Forces an NPC onto a walk cycle and records the choice in the Lua variable named after the
    /// character without spaces plus .Path.
    /// </summary>
    void SetNPCWalkCycle(string characterName, double index)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayesSetNPCWalkCycles.Add(new KeyValuePair<string, double>(characterName, index));
            AddCommandOnLoaded(DelayedSetNPCWalkCycle);
            return;
        }

        if (Characters == null || Characters.Count == 0)
        {
            return;
        }

        var character = Characters.Find(x => x != null && x.gameObject.name == characterName);
        if (character == null)
        {
            Debug.LogError("Missing character " + characterName + " in list Characters", gameObject);
            return;
        }

        // -1 picks a random cycle. Random.Range excludes the upper bound, so with 4 cycles the
        // result is 0 to 3.
        if (index == -1)
        {
            index = UnityEngine.Random.Range(0, character.Behaviour.WalkCycles.Length);
        }

        // Out-of-range indices are clamped with a warning: with 4 cycles, 7 becomes 3 and -2
        // becomes 0. A fraction such as 2.6 passes the check and is truncated to 2 when stored and
        // applied.
        if (index > character.Behaviour.WalkCycles.Length - 1 || index < 0)
        {
            index = (index < 0) ? 0 : character.Behaviour.WalkCycles.Length - 1;
            Debug.LogWarning($"Given index could not be found in walkcycles array, continuing on Path: {character.Behaviour.WalkCycles[(int)index].name}", character.gameObject);
        }
        DialogueLua.SetVariable($"{characterName.Replace(" ", string.Empty)}.Path", (int)index);
        character.Behaviour.ForceSetWalkCycle((int)index);
    }

    void DelayedSetNPCWalkCycle()
    {
        foreach (var item in delayesSetNPCWalkCycles)
        {
            SetNPCWalkCycle(item.Key, item.Value);
        }
        delayesSetNPCWalkCycles.Clear();
    }

    List<KeyValuePair<string, bool>> delayedActivationObjects = new List<KeyValuePair<string, bool>>();
    /// <summary>
    /// Activates or deactivates an object found through findObject; registered characters and
    /// objects are found even when inactive.
    /// </summary>
    public void SetActive(string objName, bool active)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedActivationObjects.Add(new KeyValuePair<string, bool>(objName, active));
            AddCommandOnLoaded(DelayedSetActive);
            return;
        }

        GameObject obj = findObject(objName);
        if (obj == null)
        {
            Debug.LogError("Unable to find " + objName, gameObject);
            return;
        }

        obj.SetActive(active);
    }

    void DelayedSetLookAtBeforeConversation()
    {
        foreach (var item in delayedSetBodyLookAtsBeforeConversation)
        {
            SetIgnoreLookAt(item.Key, item.Value);
        }
        delayedSetBodyLookAtsBeforeConversation.Clear();
    }

    void DelayedSetActive()
    {
        foreach (var item in delayedActivationObjects)
        {
            SetActive(item.Key, item.Value);
        }
        delayedActivationObjects.Clear();
    }

    /// <summary>
    /// Queued head look-at toggles.
    /// </summary>
    List<KeyValuePair<string, bool>> delayedSetHeadLookAts = new List<KeyValuePair<string, bool>>();

    /// <summary>
    /// Enables or disables the HeadLookControllerExtension under the named character. Both
    /// characters and objects must be registered, and in endless mode an unknown character is not
    /// logged.
    /// </summary>
    public void SetHeadLookAt(string name, bool enable)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedSetHeadLookAts.Add(new KeyValuePair<string, bool>(name, enable));
            AddCommandOnLoaded(DelayedSetHeadLookAt);
            return;
        }

        if (Characters == null || Characters.Count == 0 || Objects == null || Objects.Count == 0)
        {
            Debug.LogError("Missing Characters and objects, unable to proceed", gameObject);
            return;
        }

        var character = Characters.Find(x => x != null && x.name == name)?.transform;
        if (character != null)
        {
            var controller = character.GetComponentInChildren<HeadLookControllerExtension>();
            if (controller != null)
            {
                controller.EnableLookAt(enable);
                return;
            }
            Debug.LogError("Character does not contain HeadLookControllerExtension script", character.gameObject);
            return;
        }

        if (character == null && !GameManager.EndlessMode)
        {
            Debug.LogError("Character " + name + " not found", gameObject);
        }
    }

    void DelayedSetHeadLookAt()
    {
        foreach (var item in delayedSetHeadLookAts)
        {
            SetHeadLookAt(item.Key, item.Value);
        }
        delayedSetHeadLookAts.Clear();
    }

    List<KeyValuePair<string, string>> delayedSetHeadLookAtTargets = new List<KeyValuePair<string, string>>();
    /// <summary>
    /// Points a character's head at any object findObject can resolve. An empty target, or the
    /// literal string null, clears the target instead.
    /// </summary>
    void SetHeadLookAtTarget(string name, string targetName)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedSetHeadLookAtTargets.Add(new KeyValuePair<string, string>(name, targetName));
            AddCommandOnLoaded(DelayedSetHeadLookAtTarget);
            return;
        }

        if (Characters == null || Characters.Count == 0 || Objects == null || Objects.Count == 0)
        {
            Debug.LogError("Missing Characters and objects, unable to proceed", gameObject);
            return;
        }


        var character = Characters.Find(x => x != null && x.name == name)?.transform;
        if (character != null)
        {
            var controller = character.GetComponentInChildren<HeadLookControllerExtension>();
            if (string.IsNullOrEmpty(targetName) || targetName == "null")
            {
                controller.SetLookAtTarget(null);
                return;
            }


            GameObject targetObj = findObject(targetName);
            // The target comes from findObject's result, so it does not have to be a character.
            Transform t = targetObj != null ? targetObj.transform : null;
            if (t != null)
            {
                if (controller != null)
                {
                    controller.SetLookAtTarget(t.transform);
                    return;
                }
                Debug.LogError("Character does not contain HeadLookControllerExtension script", character.gameObject);
                return;
            }
            else
            {
                Debug.LogError("Target " + targetName + " not found", gameObject);
                return;
            }
        }

        if (character == null && !GameManager.EndlessMode)
        {
            Debug.LogError("Character " + name + " not found", gameObject);
        }
    }

    void DelayedSetHeadLookAtTarget()
    {
        foreach (var item in delayedSetHeadLookAtTargets)
        {
            SetHeadLookAtTarget(item.Key, item.Value);
        }
        delayedSetHeadLookAtTargets.Clear();
    }

    /// <summary>
    /// Names queued by ResetHeadLookAt calls made before loading finished.
    /// </summary>
    List<string> delayedResetHeadLookAtTargets = new List<string>();
    void DelayedResetAllLookAt()
    {
        ResetAllLookAt();
    }

    /// <summary>
    /// Resets every head look-at target through the static
    /// HeadLookControllerExtension.ResetAllTargets, but only once both characters and objects are
    /// registered.
    /// </summary>
    void ResetAllLookAt()
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            AddCommandOnLoaded(DelayedResetAllLookAt);
            return;
        }

        if (Characters == null || Characters.Count == 0 || Objects == null || Objects.Count == 0)
        {
            Debug.LogError("Missing Characters and objects, unable to proceed", gameObject);
            return;
        }
        HeadLookControllerExtension.ResetAllTargets();
    }

    void DelayedResetHeadLookAtTarget()
    {
        foreach (var item in delayedResetHeadLookAtTargets)
        {
            ResetLookAt(item);
        }
        delayedResetHeadLookAtTargets.Clear();
    }

    /// <summary>
    /// Resets the head look-at of the named character through its HeadLookControllerExtension.
    /// </summary>
    void ResetLookAt(string targetName)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedResetHeadLookAtTargets.Add(targetName);
            AddCommandOnLoaded(DelayedResetHeadLookAtTarget);
            return;
        }

        if (Characters == null || Characters.Count == 0 || Objects == null || Objects.Count == 0)
        {
            Debug.LogError("Missing Characters and objects, unable to proceed", gameObject);
            return;
        }

        var character = Characters.Find(x => x != null && x.name == targetName)?.transform;

        if (character != null)
        {
            var controller = character.GetComponentInChildren<HeadLookControllerExtension>();
            if (controller != null)
            {
                controller.ResetTargetLookAt();
                return;
            }
            Debug.LogError($"Target {targetName} does not have a HeadLookControllerExtension component or GetComponent failed.", gameObject);
            return;
        }
        else
        {
            Debug.LogError($"Character {targetName} not found", gameObject);
            return;
        }
    }

    /// <summary>
    /// Non-character scene objects registered by GameObjectMonitor. findObject searches them, as do
    /// the object teleport and grabbable commands.
    /// </summary>
    List<GameObjectMonitor> Objects = new List<GameObjectMonitor>();

    /// <summary>
    /// Adds the monitor once; there is no quitting check here, unlike character registration.
    /// </summary>
    public void RegisterObject(GameObjectMonitor obj)
    {
        if (!Objects.Contains(obj))
        {
            Objects.Add(obj);
        }
    }

    public void UnregisterObject(GameObjectMonitor obj)
    {
        if (Objects.Contains(obj))
        {
            Objects.Remove(obj);
        }
    }

    List<KeyValuePair<string, string>> delayedTeleportObjects = new List<KeyValuePair<string, string>>();
    List<KeyValuePair<string, string>> delayedTeleportCharacters = new List<KeyValuePair<string, string>>();

    /// <summary>
    /// Moves a registered object to a teleport's position and rotation. Objects tagged StaticPlayer
    /// are not moved while the game is loading. A missing object is logged only in debug mode,
    /// while a missing teleport is always logged.
    /// </summary>
    void TeleportObject(string objectName, string teleportName)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedTeleportObjects.Add(new KeyValuePair<string, string>(objectName, teleportName));
            AddCommandOnLoaded(DelayedTeleportObject);
            return;
        }

        if (Objects == null || Objects.Count == 0 || Teleports == null || Teleports.Count == 0)
        {
            Debug.LogError("Missing Characters or Teleports, unable to proceed", gameObject);
            return;
        }

        var character = Objects.Find(x => x.name == objectName);
        if (character != null && character.CompareTag("StaticPlayer"))
        {
            if (GameManager.IsGameLoading)
            {
                if (debug)
                {
                    Debug.LogError("Attempted to teleport player during loading");
                }
                return;
            }
        }

        ArticyTeleport loc = null;
        if (Teleports.ContainsKey(teleportName) && character != null)
        {
            loc = Teleports[teleportName];
            if (debug)
            {
                Debug.Log($"Object: {character.name} teleporting to location: {loc.name}", loc.gameObject);
            }
            character.transform.position = loc.transform.position;
            character.transform.rotation = loc.transform.rotation;

            return;
        }

        if (character == null)
        {
            if (debug)
            {
                Debug.LogError("Character " + objectName + " not found", gameObject);
            }
        }
        else if (!Teleports.ContainsKey(teleportName))
        {
            Debug.LogError("Unable to find teleport with name: " + teleportName, gameObject);
        }
    }

    void DelayedTeleportObject()
    {
        foreach (var item in delayedTeleportObjects)
        {
            TeleportObject(item.Key, item.Value);
        }
        delayedTeleportObjects.Clear();
    }

    /// <summary>
    /// Moves a character to a teleport, choosing the mover by type: the player goes through
    /// PlayerController.TeleportToCustomDestination, an NPC through its NPCBehaviour, and anything
    /// else has its transform set directly. The player is not moved while the game is loading.
    /// </summary>
    public void TeleportCharacter(string characterName, string teleportName)
    {
        if (!UILoadingStreamer.LoadedInitialScenes)
        {
            delayedTeleportCharacters.Add(new KeyValuePair<string, string>(characterName, teleportName));
            AddCommandOnLoaded(DelayedTeleportCharacter);
            return;
        }

        if (Characters == null || Characters.Count == 0 || Teleports == null || Teleports.Count == 0)
        {
            Debug.LogError("Missing Characters or Teleports, unable to proceed", gameObject);
            return;
        }

        var character = Characters.Find(x => x != null && x.name == characterName);
        if(character != null && character.CompareTag("Player"))
        {
            if(GameManager.IsGameLoading)
            {
                if(debug)
                {
                    Debug.LogError("Attempted to teleport player during loading");
                }
                return;
            }
        }

        ArticyTeleport loc = null;
        if (Teleports.ContainsKey(teleportName) && character != null)
        {
            loc = Teleports[teleportName];
            if (debug)
            {
                Debug.Log($"Character: {character.name} teleporting to location: {loc.name}", loc.gameObject);
            }
            if (character.CompareTag("Player"))
            {
                PlayerManager.Instance.PlayerController.TeleportToCustomDestination(loc.transform);
                return;
            }
            var behaviour = character.GetComponent<NPCBehaviour>();
            if (behaviour != null)
            {
                behaviour.TeleportToCustomDestination(loc.gameObject);
                return;
            }

            if (debug)
            {
                Debug.Log($"Character is not an NPC, moving directly", character.gameObject);
            }
            character.transform.position = loc.transform.position;
            character.transform.rotation = loc.transform.rotation;
            return;
        }

        if (character == null)
        {
            if (debug)
            {
                Debug.LogError("Character " + characterName + " not found", gameObject);
            }
        }
        else if (!Teleports.ContainsKey(teleportName))
        {
            Debug.LogError("Unable to find teleport with name: " + teleportName, gameObject);
        }
    }

    void DelayedTeleportCharacter()
    {
        foreach (var item in delayedTeleportCharacters)
        {
            TeleportCharacter(item.Key, item.Value);
        }
        delayedTeleportCharacters.Clear();
    }

    /// <summary>
    /// Sends a character walking to a teleport point instead of placing it there: the player uses
    /// StartNavigationToTarget, and an NPC needs both a NavMeshAgent and an NPCBehaviour. The call
    /// is not deferred and does nothing when the character or teleport registries are empty.
    /// </summary>
    void RouteCharacter(string characterName, string destinationName)
    {
        if (debug)
        {
            Debug.Log("RouteCharacter(" + characterName + ", " + destinationName + ")");
        }

        if (Characters == null || Characters.Count == 0 || Teleports == null || Teleports.Count == 0)
        {
            return;
        }

        var character = Characters.Find(x => x != null && x.name == characterName);
        if (character == null)
        {
            Debug.LogError("Missing character " + characterName + " in list Characters", gameObject);
            return;
        }
        ArticyTeleport loc = null;

        if (Teleports.ContainsKey(destinationName))
        {
            loc = Teleports[destinationName];
            if (debug)
            {
                Debug.Log($"Character: {character.name} would route to location: {loc.name}", loc.gameObject);
            }
            if (character.CompareTag("Player"))
            {
                PlayerManager.Instance.PlayerController.StartNavigationToTarget(loc.transform, null);
                return;
            }

            var agent = character.GetComponent<NavMeshAgent>();
            var behaviour = character.GetComponent<NPCBehaviour>();
            if (agent != null && behaviour != null)
            {
                // The agent is enabled before SetDestination, since Unity rejects a destination
                // set on an inactive agent; the behaviour is then given the target object.
                agent.enabled = true;
                agent.SetDestination(loc.transform.position);
                behaviour.NavigateToCustomDestination(loc.gameObject);
                return;
            }
            Debug.LogError($"Unable to retrieve agent from character: {character.name}");

            return;
        }
        Debug.LogError($"Unable to find teleport with name: {destinationName}. Please check if it has been registered successfully");
    }

    /// <summary>
    /// Routes a character, then queues an NPCState on its behaviour, passing time as a float.
    /// queuedAction must be the exact, case-sensitive name of an NPCState member, because
    /// Enum.Parse throws for unknown names. For the player the route still runs, but no action is
    /// queued.
    /// </summary>
    void RouteCharacterWithAction(string characterName, string destinationName, string queuedAction, double time)
    {
        RouteCharacter(characterName, destinationName);

        if (Characters == null || Characters.Count == 0)
        {
            return;
        }

        var character = Characters.Find(x => x != null && x.name == characterName);
        if (character == null)
        {
            Debug.LogError("Missing character " + characterName + " in list Characters", gameObject);
            return;
        }

        if (debug)
        {
            Debug.Log($"Character: {character.name} queueing action: {queuedAction}", character);
        }

        if (!character.CompareTag("Player"))
        {

            var agent = character.GetComponent<NavMeshAgent>();
            var behaviour = character.GetComponent<NPCBehaviour>();

            if (behaviour != null)
            {
                behaviour.QueueAction((NPCState)System.Enum.Parse(typeof(NPCState), queuedAction), (float)time);
                return;
            }
            Debug.LogError($"Unable to find character: {character.name}");
        }
    }

    /// <summary>
    /// Refreshes every character whose ObserveCondition check on its .Active variable returns true.
    /// It then unsubscribes from OnGameLoaded, and it also unsubscribes when there are no
    /// characters.
    /// </summary>
    public void RefreshAgents()
    {
        if (Characters == null || Characters.Count == 0)
        {
            GameManager.OnGameLoaded -= RefreshAgents;
            return;
        }
        for (int i = 0; i < Characters.Count; i++)
        {
            // Builds the same variable name that SetNPCState writes, for example MailClerk.Active
            // for Mail Clerk.
            StringBuilder sb = new StringBuilder(Characters[i].gameObject.name);
            sb.Replace(" ", "");
            sb.Append(".Active");
            if (Characters[i].ObserveCondition(sb.ToString()))
            {
                Characters[i].Refresh();
            }
        }
        GameManager.OnGameLoaded -= RefreshAgents;
    }

    /// <summary>
    /// Lip-sync events that the continue-button pause may interrupt; other lip-sync events keep
    /// playing while the button is shown.
    /// </summary>
    [FMODUnity.EventRef]
    [Tooltip("List of Fmod events that should be paused when continue button is active")]
    [SerializeField]
    List<FMODUnity.EventReference> ContinueButtonInteruptableLipsync = new List<FMODUnity.EventReference>();

    /// <summary>
    /// Registered audio subscribers keyed by event GUID. The first subscriber registered for a GUID
    /// handles every play, stop and pause for that GUID.
    /// </summary>
    public Dictionary<FMOD.GUID, AudioEventSubscriber> audioEvents = new Dictionary<FMOD.GUID, AudioEventSubscriber>();

    private const string EVENT_PHONE_RING = "event:/days/evening_phone_ringing_pickup_parentshouse";

    public List<AudioEventSubscriber> activeAudioEvents = new List<AudioEventSubscriber>();

    /// <summary>
    /// Cached reference to the phone-ring event, filled from EVENT_PHONE_RING the first time a
    /// subtitle is skipped.
    /// </summary>
    public EventReference EventReferencePhoneRing;

    /// <summary>
    /// Subscribers with a null event reference are rejected with an error, and a duplicate GUID
    /// keeps the earlier subscriber.
    /// </summary>
    public void RegisterAudioEvent(AudioEventSubscriber obj)
    {
        if (obj.EventReference.IsNull)
        {
            Debug.LogError($"Registering NULL EventReference for object {obj.gameObject.name} in scene {obj.gameObject.scene.name}.", obj.gameObject);
            return;
        }

        if (!audioEvents.ContainsKey(obj.EventReference.Guid))
        {
            audioEvents.Add(obj.EventReference.Guid, obj);
        }
    }

    public void UnregisterAudioEvent(FMOD.GUID guid)
    {
        if (audioEvents.ContainsKey(guid))
        {
            audioEvents.Remove(guid);
        }
    }

    /// <summary>
    /// Plays an event given by path: the path is turned into a GUID, and the GUID overload chooses
    /// how to play it.
    /// </summary>
    void PlayAudio(string path = "")
    {
        if (string.IsNullOrEmpty(path))
        {
            Debug.LogError($"Attempted to play audio by passing an empty path. Path can not be null or empty.", gameObject);
            return;
        }

        FMOD.GUID guid = path.PathToGUID();

        if (guid.IsNull == false)
        {
            PlayAudio(guid);
            return;
        }

        Debug.LogError($"Attempted to play audio with EventReference being null.", gameObject);
    }

    /// <summary>
    /// Plays through a registered subscriber when one exists. Otherwise it plays a one-shot
    /// attached to the GameManager's listener object, or an unattached one-shot when there is no
    /// listener. One-shots cannot be stopped or paused through this manager later, because those
    /// commands only search the registry.
    /// </summary>
    void PlayAudio(FMOD.GUID guid)
    {
        if (guid.IsNull)
            return;

        //First check if we have the Event Registered
        if (audioEvents.ContainsKey(guid))
        {
            audioEvents[guid].Play();
            return;
        }

        // If we dont play the sound attached to the GameManager object
        if (GameManager.HasInstance && GameManager.Instance.FMODListenerObject != null)
        {
            RuntimeManager.PlayOneShotAttached(guid, GameManager.Instance.FMODListenerObject);
            return;
        }

        RuntimeManager.PlayOneShot(guid);
        return;
    }

    /// <summary>
    /// Uses the same fallback order as the GUID overload, for a full EventReference.
    /// </summary>
    void PlayAudio(EventReference eventReference)
    {
        if (eventReference.IsNull)
            return;

        if (audioEvents.ContainsKey(eventReference.Guid))
        {
            audioEvents[eventReference.Guid].Play();
            return;
        }
        if (GameManager.HasInstance && GameManager.Instance.FMODListenerObject != null)
        {
            RuntimeManager.PlayOneShotAttached(eventReference, GameManager.Instance.FMODListenerObject);
            return;
        }
        RuntimeManager.PlayOneShot(eventReference);
    }

    /// <summary>
    /// Wraps the GUID of path in an EventReference; the overload below checks it and does the
    /// stopping.
    /// </summary>
    public void StopAudio(string path = "")
    {
        EventReference eventReference = new EventReference() { Guid = path.PathToGUID() };

        StopAudio(eventReference);
    }

    /// <summary>
    /// Stops only registered subscribers, so a one-shot started by PlayAudio is unaffected. A
    /// missing GUID is logged only in debug mode.
    /// </summary>
    public void StopAudio(EventReference reference)
    {
        if (reference.IsNull)
        {
            Debug.LogError($"Attempted to stop audio with EventReference being null, path: {reference.Guid.GUIDToPath()}, Guid: {reference.Guid}", gameObject);
            return;
        }

        if (audioEvents.ContainsKey(reference.Guid))
        {
            audioEvents[reference.Guid].Stop();
            return;
        }

        if (debug)
        {
            Debug.LogError($"AudioEvent (Path: {reference.Guid.GUIDToPath()}, Guid: {reference.Guid} was not found in collection.", gameObject);
        }
    }

    /// <summary>
    /// Pauses or resumes a registered subscriber by event path; an empty path returns silently.
    /// </summary>
    void PauseAudio(string fmodEvent, bool pause)
    {
        if (string.IsNullOrEmpty(fmodEvent))
        {
            return;
        }

        FMOD.GUID guid = fmodEvent.PathToGUID();

        if (guid.IsNull == false)
        {
            if (audioEvents.ContainsKey(guid))
            {
                audioEvents[guid].Pause(pause);
                return;
            }
            if (debug)
            {
                Debug.LogError($"AudioEvent {fmodEvent} was not found in collection.", gameObject);
            }
        }
        else
        {
            Debug.LogError($"Could not convert path {fmodEvent} to GUID.", gameObject);
        }
    }

    /// <summary>
    /// When a line ends, audio paused for its continue button is resumed.
    /// </summary>
    void OnConversationLineEnd(PixelCrushers.DialogueSystem.Subtitle sub)
    {
        UnpauseActiveAudioInstances();
    }

    void OnConversationShowContinueButton(PixelCrushers.DialogueSystem.Subtitle sub)
    {
        PauseActiveAudioInstances();
    }

    /// <summary>
    /// Pauses the audio that should wait while a continue button is shown or the game is paused:
    /// playing subscribers flagged PauseDuringContinueButton, the timeline event instance tracked
    /// by FMODEventPlayableBehavior, and the active lip-sync source if its event is listed in
    /// ContinueButtonInteruptableLipsync. The bool parameter lets the method subscribe to
    /// GameManager's pause and resume events.
    /// </summary>
    void PauseActiveAudioInstances(bool kek = true)
    {
        bool paused;

        foreach (var entry in audioEvents)
        {
            entry.Value.Emitter.EventDescription.isOneshot(out bool isOneShot);

            if (entry.Value.PauseDuringContinueButton == true && entry.Value.Emitter.IsPlaying())
            {
                entry.Value.Pause(true);
            }
        }
        if (FMODEventPlayableBehavior.ActiveEventInstance.isValid())
        {
            FMODEventPlayableBehavior.ActiveEventInstance.getPaused(out paused);
            // Checking first leaves an instance that is already paused untouched.
            if (!paused)
                FMODEventPlayableBehavior.ActiveEventInstance.setPaused(true);
        }

        // Pausing Lipsync
        if (SequencerCommandLipSync.ActiveAudioSource != null && ContinueButtonInteruptableLipsync.Contains(SequencerCommandLipSync.ActiveAudioSource.EventReference) && SequencerCommandLipSync.ActiveAudioSource.IsPlaying())
        {
            if (SequencerCommandLipSync.ActiveAudioSource.EventInstance.isValid())
                SequencerCommandLipSync.ActiveAudioSource.EventInstance.setPaused(true);
        }
    }

    /// <summary>
    /// Reverses the pause: it resumes flagged subscribers that report playing, the timeline
    /// instance if paused, and the listed lip-sync instance whenever it is valid.
    /// </summary>
    void UnpauseActiveAudioInstances(bool kek = true)
    {
        foreach (var entry in audioEvents)
        {
            entry.Value.Emitter.EventDescription.isOneshot(out bool isOneShot);

            if (entry.Value.PauseDuringContinueButton == true && entry.Value.Emitter.IsPlaying())
            {
                entry.Value.Pause(false);
            }
        }
        if (FMODEventPlayableBehavior.ActiveEventInstance.isValid())
        {
            FMODEventPlayableBehavior.ActiveEventInstance.getPaused(out bool paused);
            if (paused)
                FMODEventPlayableBehavior.ActiveEventInstance.setPaused(false);
        }

        // UnPausing Lipsync
        if (SequencerCommandLipSync.ActiveAudioSource != null)
        {
            if (SequencerCommandLipSync.ActiveAudioSource.EventInstance.isValid() == true && ContinueButtonInteruptableLipsync.Contains(SequencerCommandLipSync.ActiveAudioSource.EventReference))
                SequencerCommandLipSync.ActiveAudioSource.EventInstance.setPaused(false);

        }
    }
}

#pragma warning restore S1066
#pragma warning restore S2292
#pragma warning restore S907
#pragma warning restore IDE0053
