/*
 * Runs the day's special events: it picks a morning, afternoon or evening event from dialogue
 * options, finds the matching registered event object, activates it under a fade, and afterwards
 * either hands control back to the game flow or starts the next day. Events are kept in a list
 * filled by RegisterSpecialEvent, and a chosen dialogue entry is matched to one of them first by
 * an Articy id field and then by name. The static CurrentEventType and the Lua-stored TimeSlot are
 * shared state: the TryStart methods set the type, and FinishEvent reads both to choose between
 * chaining into the afternoon event, ending the evening and continuing the flow. Several steps
 * wait for FlowHandler fade callbacks; each handler removes its own listener so it runs once per
 * registration. Lua functions registered in OnEnable let dialogue scripts start and end evening
 * events and show or hide the hub.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Lanmevia;
using Lanmevia.CommonExtensions;
using Interfaces;
using InControl;
using JetBrains.Annotations;
using PixelCrushers.DialogueSystem;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.Serialization;
using UnityEngine.UI;

/// <summary>
/// Handles special events. Get's events from <see cref="EditorSpecialEvent"/>. Brings events back in visibility.
/// Fires <see cref="SpecialEvent"/> script with the specific dialogue.
/// </summary>
public class SpecialEventHandler : MonoBehaviour
{
    public enum EventTypes
    {
        AfternoonEvent,
        EveningEvent,
        MorningEvent,
        None
    }

    public delegate void SpecialeventEvent();

    /// <summary>
    /// Static so any code can read the running event type. It goes back to None on disable, in
    /// Reset, and whenever a start fails, and ResetTimeSlot reads it so that a new day does not
    /// clear TimeSlot while an event runs.
    /// </summary>
    public static EventTypes CurrentEventType { get; private set; } = EventTypes.None;

    [SerializeField] private DialogueDatabase database => DialogueManager.instance.masterDatabase;
    
    private GameObject activeEvent;

    [SerializeField] private EventDialogueReader eventReader;
    [SerializeField] private float fadeCanvasDuration = 1f;
    public UIFader fadeCanvas;

    /// <summary>
    /// Created lazily by RegisterSpecialEvent; SpecialEvents wraps it directly, so an event must be
    /// registered before any lookup reads it.
    /// </summary>
    private List<RegisteredEvent> specialEvents;

    /// <summary>
    /// When true, DelayedEventStart and OnFlowHandlerDone leave the fade canvas alone and the fade
    /// is left to other code.
    /// </summary>
    public static bool overrideFade = false;

    public static event SpecialeventEvent OnFiringEvent;
    public static event SpecialeventEvent OnEndEvent;

    public IReadOnlyList<RegisteredEvent> SpecialEvents => specialEvents.AsReadOnly();
    public string afternoonEventMenuTitle = "Afternoon Event";
    public string morningEventMenuTitle = "Morning Event";
    public string eveningEventMenuTitle = "Evening Event";
    /// <summary>
    /// Field title searched by FindArticyId; the value found is compared with the id given to
    /// RegisterSpecialEvent.
    /// </summary>
    private string _articyIdFieldTitle = "Articy Id";
    private readonly float waitFadeEndDay = 1f;
    private readonly float waitResetEndDay = 3f;
    public GameObject InteractionTextAgenda;

    #region TimeSlot
    /// <summary>
    /// What time of the day it is. Use to disable or enable specific scenes that are the same day, but separated by events.
    /// Set to 0 in <see cref="ResetTimeSlot"/> by <see cref="GameTimer.OnNextDay"/>.
    /// </summary>
    public static int TimeSlot
    {
        // Kept as a Lua variable so dialogue conditions and scripts can read and change the slot;
        // every get and set goes through the Lua environment.
        get { return DialogueLua.GetVariable("GameState.TimeSlot").asInt; }
        set {DialogueLua.SetVariable("GameState.TimeSlot", value);}
    }

    #endregion TimeSlot


    private void OnEnable() {
        GameTimer.OnNextDay += ResetTimeSlot;
        // Also resets right away, so the first day starts at slot 0 unless an event is already
        // running.
        ResetTimeSlot();

        // The lambdas only supply a MethodInfo; the empty string is never used. Dialogue Lua can
        // then call these methods by name, and OnDisable unregisters the same names.
        Lua.RegisterFunction("StartEveningEvent", this, SymbolExtensions.GetMethodInfo(() => StartEveningEvent(string.Empty)));
        Lua.RegisterFunction("EndEveningEvent", this, SymbolExtensions.GetMethodInfo(() => EndEveningEvent()));

        Lua.RegisterFunction("EnableHUB", this, SymbolExtensions.GetMethodInfo(() => EnableHUB()));
        Lua.RegisterFunction("DisableHUB", this, SymbolExtensions.GetMethodInfo(() => DisableHUB()));
    }
    private void OnDisable() {
        GameTimer.OnNextDay -= ResetTimeSlot;

        CurrentEventType = EventTypes.None;
        Lua.UnregisterFunction("StartEveningEvent");
        Lua.UnregisterFunction("EndEveningEvent");

        Lua.UnregisterFunction("EnableHUB");
        Lua.UnregisterFunction("DisableHUB");
        
    }
    
    private void EnableHUB()
    {
        // Without an enabled transition, setup waits for the next OnFaded; DelayedEnableHub then
        // retries and registers again if the transition is still not enabled.
        if (!GameManager.Instance.FlowHandler.TransitionEnabled)
        {
            GameManager.Instance.FlowHandler.OnFaded.AddListener(DelayedEnableHub);
            return;
        }
        
        EveningMenu.EveningEventHubActive = true;

        InteractionTextAgenda.SetActive(true);

        // The hub camera takes over the active camera's priority while that camera drops to 0, so
        // Cinemachine switches to the hub without priorities growing. Example: active camera at 10
        // becomes 0 and the hub becomes 10; MoveToTopOfPrioritySubqueue makes it win over any
        // other camera also at 10.
        if (GameManager.Instance.cinemachineBrain.ActiveVirtualCamera.VirtualCameraGameObject != GameManager.Instance.EndDayEventScript.CameraHUB.VirtualCameraGameObject)
        {
            int oldCamPriority = GameManager.Instance.cinemachineBrain.ActiveVirtualCamera.Priority;
            GameManager.Instance.cinemachineBrain.ActiveVirtualCamera.Priority = 0;
            GameManager.Instance.EndDayEventScript.CameraHUB.Priority = oldCamPriority;
            GameManager.Instance.EndDayEventScript.CameraHUB.MoveToTopOfPrioritySubqueue();
            if (PlayerManager.Instance.Debugging)
                Debug.Log("Enable camera: " + GameManager.Instance.EndDayEventScript.CameraHUB.Name, GameManager.Instance.EndDayEventScript.CameraHUB
                    .VirtualCameraGameObject);
        }
        
        GameManager.Instance.FlowHandler.StateFinishedLoading();
    }

    private void DelayedEnableHub()
    {
        // Removed before EnableHUB runs, so a fresh registration made inside it is not stacked on
        // this one.
        GameManager.Instance.FlowHandler.OnFaded.RemoveListener(DelayedEnableHub);
        EnableHUB();
    }

    private void DisableHUB()
    {
        EveningMenu.EveningEventHubActive = false;

        InteractionTextAgenda.SetActive(false);
    }

    /// <summary>
    /// Sets timeslot back to zero on first day or a new day. Function has 2 arguments unused to satisfy interface.
    /// </summary>
    private void ResetTimeSlot(int dont = 0, bool need = false) {
        // Leaves the slot untouched while an event runs, so a day change mid-event does not reset
        // the slot that event depends on.
        if (!CurrentEventType.Equals(EventTypes.None))
            return;
            
        TimeSlot = 0;
    }

    #region Register Events
    /// <summary>
    /// Registers a special event.
    /// </summary>
    public void RegisterSpecialEvent(SpecialEvent toRegister, string id = "") {
        // The id defaults to empty, and duplicates are accepted; TryFindRegisteredEvent returns
        // the first match in registration order.
        var regisEvent = new RegisteredEvent(id, toRegister);

        if (specialEvents == null) specialEvents = new List<RegisteredEvent>();

        specialEvents.Add(regisEvent);
    }
    

    #endregion Register Events
    
    /// <summary>
    /// Clears only the static event type; TimeSlot and the registered events keep their values.
    /// </summary>
    internal static void Reset()
    {
        CurrentEventType = EventTypes.None;
    }

    #region Starting Event
    public bool TryStartAfternoonEvent()
    {
        DialogueEntry[] validOptions =
            eventReader.GetOptions(EventDialogueReader.AfternoonEventConversationString);

        GameManager.Instance.AudioController.playMusic = false;

        // No valid afternoon event. Continue..
        if (validOptions == null || validOptions.Length == 0) {
            Debug.LogWarningFormat(gameObject, "No valid events found for TimeSlot {0} on day {1}", TimeSlot,
                Singleton<TimeManager>.Instance.Timer.GameTime.Day);
            
            // Ok a morning options might not be found if there are no paths. Mainly egg day (zon).
            if (TimeSlot.Equals(0))
            {
                // With nothing at slot 0, the slot moves to 1 and the search runs once more. At
                // slot 1 the check fails, so an empty result ends in Continue and the recursion
                // never goes deeper than one call.
                TimeSlot = 1;
                return TryStartAfternoonEvent();
            }
            
            CurrentEventType = EventTypes.None;
            GameManager.Instance.FlowHandler.Continue(FlowHandler.State.Continue);
            return false; 
        }
        
        CurrentEventType = EventTypes.AfternoonEvent;
        
        // A single option starts without a menu. If it can't start, the type is cleared and the
        // flow continues, so the game does not wait on an event that never runs.
        if (validOptions.Length == 1) {
            if (StartEventConversation(validOptions[0])) {
                return true;
            }

            CurrentEventType = EventTypes.None;
            GameManager.Instance.FlowHandler.Continue(FlowHandler.State.Continue);
            return false;
        }
        else {
            // With several options a menu is shown and the method returns true at once; the chosen
            // entry starts later through DelayStartEvent.
            eventReader.ShowOptions(validOptions, delegate(DialogueEntry entry) {
                GameManager.Instance.StartCoroutine(DelayStartEvent(entry, true, false));
            }, afternoonEventMenuTitle);
        }

        return true;
    }

    public bool TryStartMorningEvent()
    {
        DialogueEntry[] validOptions =
            eventReader.GetOptions(EventDialogueReader.MorningEventConversationString);

        // No valid morning event. Continue..
        if (validOptions == null || validOptions.Length == 0) {
            Debug.LogWarningFormat(gameObject, "No valid morning event for day {0}",
                Singleton<TimeManager>.Instance.Timer.GameTime.Day);
            
            GameManager.Instance.FlowHandler.Continue(FlowHandler.State.Continue);
            return false;
        }

        CurrentEventType = EventTypes.MorningEvent;
        
        if (validOptions.Length == 1) {
            if (StartEventConversation(validOptions[0])) {
                return true;
            }

            // Like the afternoon path, a failed single morning option calls Continue here, so the
            // flow is advanced by this method.
            CurrentEventType = EventTypes.None;
            GameManager.Instance.FlowHandler.Continue(FlowHandler.State.Continue);
            return false;

        }


        {
            // Only the entry is passed, so DelayStartEvent runs with afternoonEvent and finishDay
            // both false.
            void OnEntrySelected(DialogueEntry entry) => GameManager.Instance.StartCoroutine(DelayStartEvent(entry));

            eventReader.ShowOptions(validOptions, OnEntrySelected, title: morningEventMenuTitle);
        }

        return true;
    }

    public bool TryStartEveningEventSelection()
    {
        // The evening choice is made inside a conversation, not an option menu; any running
        // conversation is stopped first. The chosen event comes back through the Lua function
        // StartEveningEvent.
        CurrentEventType = EventTypes.EveningEvent;

        GameManager.Instance.AudioController.playMusic = false;

        if (CustomDialogueManager.IsConversationActive)
            DialogueManager.instance.StopConversation();
        DialogueManager.instance.StartConversation(EventDialogueReader.EveningEventConversationString);
        return true;
    }

    [UsedImplicitly]
    private void StartEveningEvent(string eveningEventTitle)
    {
        EveningMenu.EveningEventHubActive = false;

        if (CustomDialogueManager.IsConversationActive)
            DialogueManager.StopConversation();
        // Starts from the entry titled "input" in the named conversation. finishDay is true, so a
        // failed start is finished as an evening event and ends the day.
        GameManager.Instance.StartCoroutine(DelayStartEvent(database.GetConversation(eveningEventTitle).GetDialogueEntry("input"), false, true));
    }

    [UsedImplicitly]
    private void EndEveningEvent() {
        // Called from Lua. EndEvening waits until the custom manager reports no active
        // conversation before the next-day sequence starts.
        if (DialogueManager.isConversationActive)
            DialogueManager.StopConversation();

        StartCoroutine(EndEvening());
    }

    private IEnumerator EndEvening() {
        yield return new WaitUntil(() => !CustomDialogueManager.IsConversationActive);
        StartCoroutine(FadeAndNextDay(activeEvent));
    }

    /// <summary>
    /// Fades to black and waits until the option menu has closed and the canvas alpha reaches 0.95,
    /// so the event is swapped in while the screen is dark. On a failed start, finishDay forces the
    /// evening type, which sends FinishEvent down the EndEvening path.
    /// </summary>
    private IEnumerator DelayStartEvent(DialogueEntry startPoint, bool afternoonEvent = false, bool finishDay = false) {
        fadeCanvas.FadeIn();

        GameManager.Instance.AudioController.playMusic = false;
        
        yield return new WaitUntil(() => !eventReader.MenuVisible);

        yield return new WaitUntil(() => fadeCanvas.uiElement.alpha >= 0.95f);

        Singleton<CharacterManager>.Instance.ResetAllAnimations();

        if (!StartEventConversation(startPoint)) {
            if (finishDay)
                CurrentEventType = EventTypes.EveningEvent;
            FinishEvent(finishDay, afternoonEvent);
        }
    }

    private bool StartEventConversation(DialogueEntry startPoint) {
        // The entry's script runs before the lookup, so it can set Lua state first. The
        // conversation comes from the first outgoing link, so the entry needs at least one link.
        if (!string.IsNullOrEmpty(startPoint.userScript))
            Lua.Run(startPoint.userScript);
        
        Conversation conversation = database.GetConversation(startPoint.outgoingLinks[0].destinationConversationID);

        var foundEvent = TryFindRegisteredEvent(FindArticyId(conversation), conversation.Title);

        // Cleared before the lookup, so the hub stays inactive even when no event is found.
        EveningMenu.EveningEventHubActive = false;
        
        if (foundEvent == null) {
            Debug.LogWarningFormat(this, "Event <i>{0} <b>({1})</b></i> not found. Can't start event.", conversation.Title,
                conversation.id);
            CurrentEventType = EventTypes.None;

            return false;
        }

        // Kept so FinishEvent can deactivate the event object later.
        activeEvent = foundEvent.gameObject;
        
        StartCoroutine(DelayedEventStart(activeEvent));

        return true;
    }

    /// <summary>
    /// Returns the value of the first field with the Articy id title, or an empty string; an empty
    /// result matches any event registered without an id, because that is RegisterSpecialEvent's
    /// default.
    /// </summary>
    private string FindArticyId(Conversation conversation)
    {
        for (var i = 0; i < conversation.fields.Count; i++)
        {
            if (conversation.fields[i].title.Equals(_articyIdFieldTitle)) return conversation.fields[i].value;
        }

        return "";
    }

    private IEnumerator DelayedEventStart(GameObject specialEvent) {
        Debug.Log("Start event: " + specialEvent.name, gameObject);

        if (!overrideFade)
            fadeCanvas.FadeIn();

        GameManager.Instance.AudioController.playMusic = false;

        // The listener and OnFiringEvent are set up before the event object is activated, so
        // subscribers can change the scene before that object's OnEnable runs.
        GameManager.Instance.FlowHandler.OnFadeDone.AddListener(OnFlowHandlerDone);
        
        // Invoke OnFiringEvent so changes to scene can be made immediately after fade to black.
        OnFiringEvent?.Invoke();

        activeEvent.gameObject.SetActive(true);

        yield break;
    }

    /// <summary>
    /// Runs once per DelayedEventStart: it removes itself, fades the canvas out unless overrideFade
    /// is set, and fades the camera from black if a camera fade is active.
    /// </summary>
    private void OnFlowHandlerDone()
    {
        GameManager.Instance.FlowHandler.OnFadeDone.RemoveListener(OnFlowHandlerDone);
        if (!overrideFade)
            fadeCanvas.FadeOut(false);
        
        if (Singleton<CameraManager>.Instance.ActualFadeActive)
            Singleton<CameraManager>.Instance.CameraFadeFromBlack(0.5f);
    }

    /// <summary>
    /// Tries to find a registered special event. Is first called with ID and then tries by name.
    /// </summary>
    private SpecialEvent TryFindRegisteredEvent(string id, string name = "")
    {
        // First pass matches the registered id, second pass the event GameObject's name against
        // the conversation title; null after both logs a warning.
        for (int i = 0; i < SpecialEvents.Count; i++) {
            if (SpecialEvents[i].id.Equals(id))
                return SpecialEvents[i].specialEvent;
        }
        
        // in theory could not work if old id's are used!
        Debug.LogWarning("Can't find special event by ID, trying by name " + name, this);

        for (int i = 0; i < SpecialEvents.Count; i++) {
            if (SpecialEvents[i].specialEvent.name.Equals(name))
                return SpecialEvents[i].specialEvent;
        }
        
        Debug.LogWarningFormat(this, "Fallback hasn't worked with title {0} and ID {1}.", name, id);
        return null;
    }
    
    #endregion Starting Event

    #region Finishing Event

    /// <summary>
    /// Deactivates the event and queues FinishOnFade, which fades the canvas out and raises
    /// OnEndEvent on the next OnFaded. The listener is added before the early return, so it is
    /// queued on every path.
    /// </summary>
    public void FinishEvent(bool finishDay = true, bool afternoonEvent = true) {
        if (activeEvent)
            activeEvent.SetActive(false);

        GameManager.Instance.FlowHandler.OnFaded.AddListener(FinishOnFade);

        if (CurrentEventType == EventTypes.EveningEvent) {
            StartCoroutine(EndEvening());
        }
        else {
            // Uses a non-short-circuit '&' here, but both operands are plain bools, so the result
            // is the same as '&&'. A slot 0 event moves straight to the afternoon event and
            // returns early, which leaves CurrentEventType to TryStartAfternoonEvent: set while an
            // afternoon event starts or is offered, None when there is none.
            if (TimeSlot == 0 & afternoonEvent) {
                TimeSlot = 1;
                Singleton<PlayerManager>.Instance.specialEventHandler.TryStartAfternoonEvent();
                return;
            }
            else {
                GameManager.Instance.FlowHandler.Continue(FlowHandler.State.Continue);
            }
        }

        // Also reached after EndEvening is started, so the type is already None while that
        // coroutine waits.
        CurrentEventType = EventTypes.None;
    }

    private void FinishOnFade()
    {
        GameManager.Instance.FlowHandler.OnFaded.RemoveListener(FinishOnFade);
        
        fadeCanvas.FadeOut(false);

        OnEndEvent?.Invoke();
    }

    private IEnumerator FadeAndNextDay(GameObject lastEvent, bool skipEvening = true) {
        // Registered before the next-day coroutine starts, so the fade it triggers is caught.
        GameManager.Instance.FlowHandler.OnFaded.AddListener(FinishFadeNextDay);
            
        StartCoroutine(GameManager.Instance.EndDayEventScript.EveningEvent.StartNextDay());

        yield return null;
    }

    private void FinishFadeNextDay()
    {
        GameManager.Instance.FlowHandler.OnFaded.RemoveListener(FinishFadeNextDay);

        OnEndEvent?.Invoke();

        // Skips the animation reset while quitting or when no CharacterManager exists.
        if (!Singleton<CharacterManager>.applicationIsQuitting && Singleton<CharacterManager>.HasInstance)
            Singleton<CharacterManager>.Instance.ResetAllAnimations();
        
        fadeCanvas.FadeOut(false);
        fadeCanvas.FadeOut(false);
        // Cleared so the next day's evening event is not skipped.
        GameManager.Instance.EndDayEventScript.EveningEvent.SkipEveningEvent = false;
    }

    #endregion Finishing Event
}
