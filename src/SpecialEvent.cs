/*
 * Drives one scripted event made of ordered child parts. On its first play-mode enable the object
 * registers with the special event handler and deactivates itself. Each later enable fades the
 * screen, takes the player out of any vehicle, moves the player to eventLocation and activates the
 * first part. Dialogue Lua calls NextScene to fire and clear OnEndCurrentPart, and GoToNextPart
 * swaps the active part for the next one. After the last part, FinishEvent teleports the player
 * back, restores the cameras and reports to the handler.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MysteryOf1986;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.Timeline;
using Cinemachine;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
public class SpecialEvent : MonoBehaviour
{
    public delegate void SpecialeventEvent();

    /// <summary>
    /// Will be called if the next part starts
    /// </summary>
    public static SpecialeventEvent OnNextPart;

    /// <summary>
    /// Will be called if the current part ends
    /// </summary>
    public static SpecialeventEvent OnEndCurrentPart;

    [ConversationPopup(true)] public string eventName = "";

    [field: SerializeField]
    public GameObject[] EventParts { get; set; }

    public Transform eventLocation;

    /// <summary>
    /// Priorities are set to zero on every conversation line and again when the event finishes.
    /// </summary>
    [SerializeField] private Cinemachine.CinemachineVirtualCamera[] camerasToReset;

    /// <summary>
    /// Keeps values that were serialized under the earlier field name.
    /// </summary>
    [FormerlySerializedAs("IsWeekendEvent")]
    public bool IsAfternoonEvent = false;
    
    WorldTransition _worldTransition;
    private Vector3 originalPlayerPosition;
    /// <summary>
    /// Not serialized, so it starts false each play session. It tells the registering first enable
    /// apart from the enables that start the event.
    /// </summary>
    private bool hadFirstRun = false;
    
    public static bool DebugLogMessages;

    /// <summary>
    /// Set from the last conversation line shown: the ID of the next entry and the ID of the
    /// conversation. Both stay -1 until a line arrives.
    /// </summary>
    [HideInInspector]
    public int continueDialogueId = -1;
    [HideInInspector]
    public int continueConversationId = -1;

    /// <summary>
    /// Looked up once with FindObjectOfType and cached; a destroyed instance compares equal to null
    /// and triggers a new lookup.
    /// </summary>
    public WorldTransition WorldTransition
    {
        get
        {
            if (_worldTransition == null)
            {
                _worldTransition = FindObjectOfType<WorldTransition>();
            }

            return _worldTransition;
        }
    }

    public const int FRAMES_LOADED_THRESHOLD = 5;

    /// <summary>
    /// Runs only in play mode. A blank eventName takes the GameObject's name.
    /// </summary>
    private void OnEnable()
    {
        if (Application.isPlaying)
        {
            if (string.IsNullOrEmpty(eventName))
            {
                eventName = gameObject.name;
            }

            if (!hadFirstRun)
            {
                hadFirstRun = true;
                RegisterAndDisable();
            }
            else
            {
                // With no parts the event finishes at once instead of starting.
                if (EventParts.Length == 0)
                {
                    Debug.LogErrorFormat("Event <i>{0}</i> does not have any event parts: {1}", eventName,
                        EventParts);
                    FinishEvent();
                    return;
                }

                RegisterLuaFunctions();
                AddListeners();
                Debug.Log("PrepareFirstEvent - Regular", gameObject);
                // Run on GameManager so the coroutine is not stopped when this object is
                // deactivated.
                GameManager.Instance.StartCoroutine(PrepareFirstEventPart());
            }
        }
    }

    /// <summary>
    /// In edit mode the object is reactivated whenever it is disabled, so it is active when play
    /// starts and its first enable can register it. In play mode, including the deactivation inside
    /// RegisterAndDisable, the Lua function and the conversation listener are removed.
    /// </summary>
    private void OnDisable()
    {
        if (!Application.isPlaying && !GameManager.applicationIsQuitting)
        {
            if (!gameObject.activeInHierarchy && DebugLogMessages)
                Debug.Log("SpecialEvent object has to be enabled at first to register", gameObject);
            gameObject.SetActive(true);
        }
        else
        {
            UnregisterLuaFunctions();
            RemoveListeners();
        }
    }

    /// <summary>
    /// If a date or camera fade is already showing, the canvas alpha is set to 1 so the fade-in
    /// starts fully covered. overrideFade is held true while preparing and cleared just before the
    /// first part starts, so StartFirstEventPart then fades out.
    /// </summary>
    private IEnumerator PrepareFirstEventPart(bool StartPart = true)
    {
        if (TimeManager.FadeDateActive || CameraManager.Instance.ActualFadeActive)
        {
            PlayerManager.Instance.specialEventHandler.fadeCanvas.uiElement.alpha = 1f;
        }

        PlayerManager.Instance.specialEventHandler.fadeCanvas.FadeIn();

        SpecialEventHandler.overrideFade = true;

        TimeManager.Instance.FadeMinimap(0, 0, 0);
        
        Debug.Log($"PrepareFirstEventPart - Waiting for fade", gameObject);
        // Waits until a fade is running and the scene is fully loaded before the player is
        // touched.
        yield return new WaitUntil(() => CameraManager.Instance.AnyFadeActive && PersistentLoadingManager.Instance.SceneLoadingProgress >= 1);

        // A running conversation is stopped, and the event waits until it has fully closed and no
        // fade is in progress.
        if (CustomDialogueManager.IsConversationActive)
        {
            DialogueManager.Instance.StopConversation();

            yield return new WaitUntil(() => !CustomDialogueManager.IsConversationActive && !CameraManager.Instance.ActualFadeActive);
        }

        // The player is taken out of the vehicle first. Once on foot, the rigidbody is made
        // kinematic with no interpolation, so neither physics nor smoothing shifts the player
        // placed below.
        if (PlayerManager.Instance.IsInVehicle)
        {
            WorldTransition.TransitionToPlayer(false, false, true, false, false);

            yield return new WaitUntil(() =>
                !PlayerManager.Instance.IsInVehicle && !CameraManager.Instance.ActualFadeActive);
            PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = true;
            PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.None;
        }

        // Captured before the move to eventLocation; ReturnPlayer sends the player back here.
        originalPlayerPosition = PlayerManager.Instance.ActivePlayer.transform.position;

        if (eventLocation)
        {
            Debug.Log(
                "EventLocation update: " + PlayerManager.Instance.ActivePlayer, PlayerManager.Instance.ActivePlayer);
            PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = true;
            PlayerManager.Instance.PlayerController.transform.position = eventLocation.position;
            PlayerManager.Instance.PlayerController.transform.rotation = eventLocation.rotation;
        }

        // Loading must be complete before the date-screen flag and overrideFade are cleared.
        yield return new WaitUntil(() => PersistentLoadingManager.Instance.SceneLoadingProgress >= 1f);
        TimeManager.LoadingOnDateScreen = false;
        SpecialEventHandler.overrideFade = false;
        // Passing false prepares the player and fade without activating a part.
        if (StartPart)
        {
            StartFirstEventPart();
        }
    }

    private void StartFirstEventPart()
    {
        Debug.Log("EnableEventPart - PrepareFirstEventPart", gameObject);
        // Activates part 0, then fades out unless overrideFade has been set again.
        new System.Action(() =>
        {
            Debug.Log("Enable Event " + UILoadingStreamer.Instance.gameObject.activeInHierarchy + ", progress: " + PersistentLoadingManager.Instance.SceneLoadingProgress);
            EventParts[0].SetActive(true);
            if (!SpecialEventHandler.overrideFade)
                PlayerManager.Instance.specialEventHandler.fadeCanvas.FadeOut(false);
        })();
    }
    
    private void OnFadeDate()
    {
        TimeManager.OnFadingDate -= OnFadeDate;
    }

    #region lua

    private void RegisterLuaFunctions()
    {
        // Exposes NextScene to dialogue Lua, bound to this instance; FindEntryWithNextSceneScript
        // looks for this name in entry scripts.
        Lua.RegisterFunction("NextScene", this,
            SymbolExtensions.GetMethodInfo(() => NextScene()));
    }

    private void UnregisterLuaFunctions()
    {
        Lua.UnregisterFunction("NextScene");
    }

    #endregion lua

    #region events

    private void AddListeners()
    {
        if (!DialogueManager.HasInstance)
            return;
        // Listens on the DialogueSystemEvents component of the dialogue manager; nothing is
        // attached when there is no manager.
        DialogueManager.Instance.GetComponent<DialogueSystemEvents>().conversationEvents.onConversationLine
            .AddListener(OnConversationLine);
    }

    private void RemoveListeners()
    {
        if (!DialogueManager.HasInstance)
            return;
        DialogueManager.Instance.GetComponent<DialogueSystemEvents>().conversationEvents.onConversationLine
            .RemoveListener(OnConversationLine);
    }

    #endregion events

    /// <summary>
    /// Registers under the GameObject name, or logs which dependency is missing. The object is
    /// deactivated in every case, which fires OnDisable.
    /// </summary>
    private void RegisterAndDisable()
    {
        // Register this specialEvent with SpecialEventHandler
        if (PlayerManager.HasInstance && PlayerManager.Instance.specialEventHandler != null)
            PlayerManager.Instance.specialEventHandler.RegisterSpecialEvent(this, name);
        else if (!PlayerManager.HasInstance)
            Debug.LogError($"RegisterAndDisable called while playerManager not initialized.", gameObject);
        else if (PlayerManager.HasInstance && PlayerManager.Instance.specialEventHandler == null)
            Debug.LogError($"RegisterAndDisable called while specialEventHandler was null.", gameObject);

        gameObject.SetActive(false);
    }

    /// <summary>
    /// continueDialogueId follows the first outgoing link only, and keeps its old value when the
    /// line has no links. Camera priorities are zeroed on every line, whether or not it has an
    /// entry.
    /// </summary>
    private void OnConversationLine(Subtitle line)
    {
        if (line?.dialogueEntry != null)
        {
            this.continueConversationId = line.dialogueEntry.conversationID;
            if (line.dialogueEntry.outgoingLinks != null && line.dialogueEntry.outgoingLinks.Count > 0)
            {
                this.continueDialogueId = line.dialogueEntry.outgoingLinks[0].destinationDialogueID;
            }
        }

        ResetCameraPriorities();
    }

    /// <summary>
    /// Follows first outgoing links until it reaches an entry with subtitle text or one without
    /// links. For example, empty entry 5 linking to entry 6, which has text, returns 6.
    /// </summary>
    public static int GetNextEntryIdWithSubtitle(Conversation conversation, int entryId)
    {
        DialogueEntry dialogueEntry = conversation.GetDialogueEntry(entryId);
        
        while (string.IsNullOrEmpty(dialogueEntry.subtitleText) && dialogueEntry.outgoingLinks.Count > 0)
        {
            dialogueEntry = conversation.GetDialogueEntry(dialogueEntry.outgoingLinks[0].destinationDialogueID);
        }

        return dialogueEntry.id;
    }

    /// <summary>
    /// Starts at the conversation's first entry when fromEntryId is -1. Follows first links until
    /// an entry's script contains NextScene, an entry has no links, or an ID repeats. The last
    /// entry reached is returned even if it lacks NextScene; -1 comes back only when a link points
    /// to a missing entry.
    /// </summary>
    public static int FindEntryWithNextSceneScript(Conversation conversation, int fromEntryId = -1)
    {
        DialogueEntry dialogueEntry;
        if (fromEntryId == -1)
        {
            dialogueEntry = conversation.GetFirstDialogueEntry();
        }
        else
        {
            dialogueEntry = conversation.GetDialogueEntry(fromEntryId);
        }

        var alreadyFoundIDs = new List<int>();
        while (!dialogueEntry.userScript.Contains("NextScene") && dialogueEntry.outgoingLinks.Count > 0 &&
               !alreadyFoundIDs.Contains(dialogueEntry.id))
        {
            alreadyFoundIDs.Add(dialogueEntry.id);
            dialogueEntry = conversation.GetDialogueEntry(dialogueEntry.outgoingLinks[0].destinationDialogueID);
            if (dialogueEntry == null)
                return -1;
        }

        return dialogueEntry.id;
    }
    
    /// <summary>
    /// Subscribers fire once and are then cleared, so each part must subscribe again to hear the
    /// next end.
    /// </summary>
    public void NextScene()
    {
        OnEndCurrentPart?.Invoke();
        OnEndCurrentPart = null;
    }

    /// <summary>
    /// Waits for the conversation to close, then fades in for half a second unless overrideFade is
    /// set. OnNextPart is raised before the parts are switched.
    /// </summary>
    public IEnumerator GoToNextPart()
    {
        yield return new WaitWhile(() => DialogueManager.IsConversationActive);
        if (!SpecialEventHandler.overrideFade)
        {
            PlayerManager.Instance.specialEventHandler.fadeCanvas.FadeIn();
            yield return new WaitForSeconds(0.5f);// Count 0.5s for the fadeout
        }
        else
            yield return null;
        OnNextPart?.Invoke();
        
        // Finds the first active part, hides it and moves to the next index. With three parts and
        // part 1 active, part 2 is shown. With part 2 active, the index becomes 3 and the event
        // finishes. With no part active, the index passes the end and the event also finishes.
        int indexOfActiveEvenPart = 0;
        for (; indexOfActiveEvenPart < EventParts.Length; indexOfActiveEvenPart++)
        {
            if (EventParts[indexOfActiveEvenPart].activeSelf)
            {
                EventParts[indexOfActiveEvenPart].SetActive(false);
                break;
            }
            
        }
        indexOfActiveEvenPart++;
        
        if (indexOfActiveEvenPart >= EventParts.Length)
        {
            FinishEvent();
            yield break;
        }

        // Activate next part
        EventParts[indexOfActiveEvenPart].SetActive(true);
        if (!SpecialEventHandler.overrideFade)
            PlayerManager.Instance.specialEventHandler.fadeCanvas.FadeOut(false);
    }

    private void FinishEvent()
    {
        ReturnPlayer();
        ResetCameras();
        // Tells the handler whether the current event type is an evening event and whether this is
        // an afternoon event.
        PlayerManager.Instance.specialEventHandler.FinishEvent(SpecialEventHandler.CurrentEventType == SpecialEventHandler.EventTypes.EveningEvent, IsAfternoonEvent);
    }

    public void ReturnPlayer()
    {
        // Reuses the shared teleport, placed at the position recorded in PrepareFirstEventPart.
        GameManager.Instance.ReusableTeleport.transform.position = originalPlayerPosition;
        GameManager.Instance.ReusableTeleport.Teleport(false, false, false, false);
    }

    /// <summary>
    /// Sets each listed camera to priority 0, logging and skipping any missing entries.
    /// </summary>
    private void ResetCameraPriorities()
    {
        if (camerasToReset == null)
            return;
        for (int i = 0; i < camerasToReset.Length; i++)
        {
            if (camerasToReset[i] == null)
            {
                Debug.LogError(
                    $"Cameras to reset list of special event {eventName} contains missing camera reference.", this);
                continue;
            }

            camerasToReset[i].Priority = 0;
        }
    }

    private void ResetCameras()
    {
        if (camerasToReset == null)
            return;

        ResetCameraPriorities();

        // Nothing further is restored once GameManager is gone during shutdown.
        if (!GameManager.HasInstance && GameManager.applicationIsQuitting)
            return;
        
        
        // Falls back to the player camera when no previous camera is stored.
        CinemachineVirtualCamera previousCamera = null;
        if (GameManager.Instance.PreviousCamera)
        {
            previousCamera = GameManager.Instance.PreviousCamera;
        }
        else
        {
            previousCamera = GameManager.Instance.PlayerCamera;
        }

        if (PlayerManager.Instance.Debugging)
            Debug.Log($"SpecialEvent - Reset camera: {previousCamera.Name}",
                previousCamera.VirtualCameraGameObject);

        // Priority 20, together with a move to the top of its priority subqueue, makes this camera
        // win over others of equal priority.
        previousCamera.Priority = 20;
        previousCamera.MoveToTopOfPrioritySubqueue();
    }
}
