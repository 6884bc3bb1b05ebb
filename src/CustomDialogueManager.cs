/*
 * Loads the dialogue database for the current campaign at startup and keeps static flags that
 * mirror whether a conversation or a short parallel musing is running. It also starts
 * conversations and musings on request. Starting a conversation fades the minimap out, and
 * ShowMinimap, bound to conversation end by DialogueSystemEventSubscriber, fades it back in under
 * gameplay conditions. Musings hook ResetMusing onto the end and cancel events and hide the
 * continue button, and ResetMusing unhooks itself and restores the button settings. LateUpdate
 * refreshes the static conversation flag each frame, and Update copies it into the instance field.
 */
using System;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine.UI;
using Lanmevia;
using UnityEngine.AddressableAssets;
using PixelCrushers;
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine.Events;

/// <summary>
/// A negative order makes this Awake run before the Awake of default-order scripts, so the database
/// is set first.
/// </summary>
[DefaultExecutionOrder(-11)]
public class CustomDialogueManager : MonoBehaviour
{
    public AssetReference classicDialogueDatabase;
    public AssetReference dlcDialogueDatabase;

    public float UIFadeDuration = 0.5f;
    /// <summary>
    /// Lua variable written by the address-taking StartMusing before a musing starts, holding
    /// Street_Number or an empty string.
    /// </summary>
    private const string CURRENT_ADDRESS_VARIABLE = "GameState.CurrentDeliveryAddress";

    public GameObject DialogueWindowParent;
    public Transform PCSubtitleLineParent;

    public TextMeshProUGUI DialogueText;

    public Image Portrait;
    public Sprite PlayerPortrait;

    public TextMeshProUGUI PlayerPortraitName;
    public TextMeshProUGUI PlayerSubtitleLine;
    public TextMeshProUGUI NPCPortraitName;

    public bool DialogueActive = false;

    public static bool IsPlayingMusing = false;
    /// <summary>
    /// Cached copy of the dialogue manager's state, refreshed in LateUpdate and in SetDialogueText
    /// after a musing is stopped.
    /// </summary>
    public static bool IsConversationActive = false;

    private void Awake()
    {

        // Seasons Greetings loads the DLC database, while Classic and any other campaign load the
        // classic one.
        var classicDialogueDatabaseHandle = GameManager.CurrentCampaign switch
        {
            Campaign.Classic => classicDialogueDatabase.LoadAssetAsync<DialogueDatabase>(),
            Campaign.SeasonsGreetings => dlcDialogueDatabase.LoadAssetAsync<DialogueDatabase>(),
            _ => classicDialogueDatabase.LoadAssetAsync<DialogueDatabase>(),
        };

        // WaitForCompletion blocks until the asset loads, so initialDatabase is set before Awake
        // returns.
        var value = classicDialogueDatabaseHandle.WaitForCompletion() as DialogueDatabase;
        DialogueManager.instance.initialDatabase = value;

        SetDialogueWindow(false);
    }

    private void OnDestroy()
    {
        // Repeats Awake's campaign switch so that the reference loaded there is the one released.
        switch (GameManager.CurrentCampaign)
        {
            case Campaign.Classic:
                classicDialogueDatabase.ReleaseAsset();
                break;
            case Campaign.SeasonsGreetings:
                dlcDialogueDatabase.ReleaseAsset();
                break;
            default:
                classicDialogueDatabase.ReleaseAsset();
                break;
        }
    }

    void Start()
    {
    }

    private void Update()
    {
        // DialogueActive can lag the static flag by a frame, because LateUpdate refreshes that
        // flag after this runs.
        if (IsConversationActive && !DialogueActive)
        {
            this.DialogueActive = true;
        }
        
        if (!IsConversationActive && DialogueActive)
        {
            this.DialogueActive = false;
        }
    }

    private void LateUpdate()
    {
        IsConversationActive = DialogueManager.isConversationActive;
        // A musing flag still set after its conversation has ended is cleared here.
        if (!IsConversationActive && IsPlayingMusing)
        {
            IsPlayingMusing = false;
        }
    }

    /// <summary>
    /// Completion handler for an asynchronous load. On success the asset becomes the initial and
    /// default database and is added to the manager, and on failure only the runtime key is logged.
    /// </summary>
    private void HandleDatabaseAssetLoadedClassic(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle obj)
    {
        Debug.Log("HandleDatabaseAssetLoadedClassic LDSHGKDHG");
        if (obj.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
        {
            var dialogueDatabase = classicDialogueDatabase.Asset as DialogueDatabase;
            DialogueManager.instance.initialDatabase = dialogueDatabase;
            DialogueManager.instance.databaseManager.defaultDatabase = dialogueDatabase;
            DialogueManager.instance.AddDatabase(dialogueDatabase);
        }
        else
        {
            Debug.LogError($"AssetReference {classicDialogueDatabase.RuntimeKey} failed to load.");
        }
    }

    private void HandleDatabaseAssetLoadedDlc(UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle obj)
    {
        Debug.Log("HandleDatabaseAssetLoadedDlc LDSHGKDHG");
        if (obj.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
        {
            var dialogueDatabase = dlcDialogueDatabase.Asset as DialogueDatabase;
            DialogueManager.instance.initialDatabase = dialogueDatabase;
            DialogueManager.instance.databaseManager.defaultDatabase = dialogueDatabase;
            DialogueManager.instance.AddDatabase(dialogueDatabase);
        }
        else
        {
            Debug.LogError($"AssetReference {dlcDialogueDatabase.RuntimeKey} failed to load.");
        }
    }

    /// <summary>
    /// textToShow is passed as the conversation title. A running musing is stopped first so it
    /// can't block the new conversation, and any other active conversation makes the call do
    /// nothing.
    /// </summary>
    public void SetDialogueText(string textToShow, Color labelColor)
    {
        if (IsPlayingMusing)
        {
            DialogueManager.instance.StopConversation();
            IsConversationActive = DialogueManager.isConversationActive;
        }

        if (!IsConversationActive)
        {
            DialogueActive = true;
            try
            {
                DialogueManager.StartConversation(textToShow);
                FadeMinimap(UIFadeDuration, 1, 0);
                TimeManager.AllowSaveEndOfDialogue = AllowSaveEndOfDialogue;
            }
            catch (Exception e)
            {
                Debug.Log(e.ToString() ?? "");
            }
        }
    }

    /// <summary>
    /// Starts an NPC conversation that probably only has one blurb. This is a musing made to run parallel to other conversations.
    /// </summary>
    /// <param name="key"></param>
    public static void StartMusing(string key)
    {
        // A call with only a key binds here, not to the optional-address overload, under C#
        // overload rules.
        if (!IsConversationActive)
        {
            if (DialogueManager.Events != null)
            {
                DialogueManager.Events.conversationEvents.onConversationEnd.AddListener(ResetMusing);
                DialogueManager.Events.conversationEvents.onConversationCancelled.AddListener(ResetMusing);
            }

            ConversationCameraController.SkipDepthOfField = true;
            IsPlayingMusing = true;
            DialogueManager.Instance.StartConversation(key);
            // Set after StartConversation, and restored by ResetMusing through the settings
            // manager.
            DialogueManager.Instance.displaySettings.subtitleSettings.continueButton = DisplaySettings.SubtitleSettings.ContinueButtonMode.Never;
        }
    }

    /// <summary>
    /// Starts an NPC conversation that probably only has one blurb. This is a musing made to run parallel to other conversations.
    /// </summary>
    /// <param name="key"></param>
    public static void StartMusing(string key, Address address = null)
    {
        // The variable is written even when a conversation is active and no musing starts. For
        // example, street A with number 3 gives A_3, and no address gives an empty string.
        string addressString = string.Empty;
        if (address != null)
        {
            addressString = $"{address.Street.ToString()}_{address.Number.ToString()}";
        }

        DialogueLua.SetVariable(CURRENT_ADDRESS_VARIABLE, addressString);

        if (!IsConversationActive)
        {
            ConversationCameraController.SkipDepthOfField = true;
            IsPlayingMusing = true;
            DialogueManager.Instance.StartConversation(key);
            SequencerCommandTimeline.ActivePlayableDirector = null;
            DialogueSystemEvents dse = DialogueManager.Instance.gameObject.GetComponent<DialogueSystemEvents>();
            dse.conversationEvents.onConversationEnd.AddListener(ResetMusing);
            dse.conversationEvents.onConversationCancelled.AddListener(ResetMusing);
            DialogueManager.Instance.displaySettings.subtitleSettings.continueButton = DisplaySettings.SubtitleSettings.ContinueButtonMode.Never;
        }
    }

    // Needed because some musings have a continue button set and it needs to be restored when the conversation ends.
    static void ResetMusing(Transform t)
    {
        IsPlayingMusing = false;
        DialogueSystemEvents dse = DialogueManager.Instance.gameObject.GetComponent<DialogueSystemEvents>();

        // Unhooking here keeps listeners from piling up, because every musing start adds both
        // again.
        dse.conversationEvents.onConversationEnd.RemoveListener(ResetMusing);
        dse.conversationEvents.onConversationCancelled.RemoveListener(ResetMusing);
        Singleton<DialogueManagerSettingsManager>.Instance.SetContinueButtonSettings(string.Empty);
    }

    /// <summary>
    /// True only when saving is wanted, it isn't the intro day, the first transition is done and
    /// game time is 7:02 or later. For example, 7:01 fails, while 7:02 and 8:00 pass.
    /// </summary>
    bool AllowSaveEndOfDialogue => Singleton<TimeManager>.Instance.ShouldSaveEndOfDialogue &&
        !Singleton<TimeManager>.Instance.IsIntroDay &&
        (Singleton<TimeManager>.Instance.Timer.GameTime.Hour > 7 ||
         (Singleton<TimeManager>.Instance.Timer.GameTime.Hour == 7 &&
          Singleton<TimeManager>.Instance.Timer.GameTime.Minute >= 2)) &&
        Singleton<GameManager>.Instance.hasDoneFirstTransition;

    public void SequenceStart(Transform boop)
    {

    }

    public void SequenceStart(string boop)
    {

    }

    public void ShowMinimap(string i)
    {
        if (!GameManager.IsIntroActive)
        {
            if (MinimapBehaviour.AllowShowMinimap == false)
            {
                MinimapBehaviour.AllowShowMinimap = true;
            }
        }

        if (Singleton<GameManager>.Instance.DidSkipIntro)
        {
            Singleton<GameManager>.Instance.DidSkipIntro = false;
        }

        // Fades in only when the player is on foot, outside interiors, and the minimap is
        // currently hidden.
        if (Singleton<GameManager>.Instance.playerIsOnFoot && InteractableDoor.IsInsideInterior == false)
        {
            if (Singleton<TimeManager>.Instance.Minimap != null && Singleton<TimeManager>.Instance.Minimap.IsVisible == false)
            {
                FadeMinimap(UIFadeDuration, 0, 1);
            }
        }
    }

    /// <summary>
    /// Overload matching the conversation-end event's Transform argument, which also requires no
    /// end-of-day event and no arcade play before fading in.
    /// </summary>
    public void ShowMinimap(Transform t)
    {
        if (!GameManager.IsIntroActive)
        {
            if (MinimapBehaviour.AllowShowMinimap == false)
            {
                MinimapBehaviour.AllowShowMinimap = true;
            }
        }
        if (Singleton<GameManager>.Instance.DidSkipIntro)
        {
            Singleton<GameManager>.Instance.DidSkipIntro = false;
        }

        if (Singleton<GameManager>.Instance.playerIsOnFoot && InteractableDoor.IsInsideInterior == false)
        {
            if (Singleton<TimeManager>.Instance.Minimap != null)
            {
                if (Singleton<TimeManager>.Instance.Minimap.IsVisible == false && EndDayEvent.EndDayEventActive == false && ArcadeInteractable.IsPlayerPlaying == false)
                {
                    FadeMinimap(UIFadeDuration, 0, 1);
                }
            }
        }
    }

    private void FadeMinimap(float duration, float fromAlpha, float toAlpha)
    {
        // Unity's bool conversion treats a missing or destroyed minimap as false, so no fade is
        // requested then.
        if (Singleton<TimeManager>.Instance.Minimap)
            Singleton<TimeManager>.Instance.Minimap.FadeMinimap(duration, fromAlpha, toAlpha);
    }

    public void SetDialogueWindow(bool visibility)
    {
    }
}
