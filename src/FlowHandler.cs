/*
 * Drives the day's sequence of game states and the full-screen overlay that hides each switch.
 * Continue picks the next state and starts a fade-in; once the overlay is opaque, PrepareState
 * sets that state up. StateFinishedLoading then runs the fade-out, optionally showing a date text
 * on the covered screen. RequestTransition covers the screen without changing state. The two
 * coroutine handles, _transitionEnabled and transitionShown are shared by all these paths and
 * decide whether a call starts a fade, reuses the covered screen or is ignored.
 */
using System;
using System.Collections;
using Lanmevia;
using ObjectPooling;
using PixelCrushers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;

public class FlowHandler : MonoBehaviour
{
    /// <summary>
    /// Continue is not a real state: as an argument it means following the normal sequence, and as
    /// _transitionStateOn it marks a fade-in with no state switch.
    /// </summary>
    public enum State { Intro, MorningEvent, Workday, AfternoonEvent, EveningCall, EveningEvent, NextDay, Continue }

    /// <summary>
    /// Only the three event states return true; PrepareState routes those to the event handlers.
    /// </summary>
    private bool StateIsEvent(State state)
    {
        switch (state)
        {
            case State.MorningEvent:
                return true;
            case State.AfternoonEvent:
                return true;
            case State.EveningEvent:
                return true;
        }

        return false;
    }

    private State _curState;
    public State CurrentState { get { return _curState; } }

    [SerializeField] private NewDayTransition _dayTransition;
    [SerializeField] private SpecialEventHandler _specialEventHandler;

    Coroutine _transitionRoutineOn = null;
    Coroutine _transitionRoutineOff = null;
    // The state the latest fade-in sets up once the screen is covered; Continue for no state.
    State _transitionStateOn;

    bool _transitionEnabled;
    public bool TransitionEnabled { get { return _transitionEnabled; } }

    bool transitionShown;
    public bool TransitionShown { get { return transitionShown; } }

    [SerializeField] private CanvasGroup _fadeGroup;
    [SerializeField] private TMP_Text _text;
    [SerializeField] private LocalizeUI _textLocalizer;
    [SerializeField] private GameObject _loadIndicator;

    public UnityEvent OnFaded;
    [FormerlySerializedAs("FadeDone")] public UnityEvent OnFadeDone;

    [SerializeField] private bool _debug;

    #region Timings
    string cuedDateText = string.Empty;
    float _dateTextDuration = 2.4f;
    float _textFadeDuration = 0.6f; //How long the text takes to fade in and out
    const float _fadeSpeedInSeconds = 0.6f; //How long it takes to switch off to on screen again
    const float _secondsBeforeLoadscreen = 5f;
    #endregion
    /// <summary>
    /// Each progress value starts at 0 and grows by Time.deltaTime times a rate of 1/duration until
    /// it passes 1. Lerp clamps, so the last frame's overshoot still gives exactly the end alpha.
    /// </summary>
    float _screenFadeProgress, _waitTime, _textFadeProgress;

    /// <summary>
    /// A loaded game or endless mode starts in Workday, skipping the intro.
    /// </summary>
    void Start()
    {
        if (GameManager.IsGameLoading || GameManager.EndlessMode)
        {
            _curState = State.Workday;
        }
        else
        {
            _curState = State.Intro;
        }
    }

    void OnDestroy()
    {
        // RemoveAllListeners clears only listeners added from code; ones set in the inspector
        // stay.
        OnFaded.RemoveAllListeners();
    }

    #region Transitions

    /// <summary>
    /// With Continue as the argument, the next state follows from the current one. For example,
    /// Workday leads to AfternoonEvent, and Intro leads to NextDay for SeasonsGreetings or to
    /// EveningCall otherwise. Since Continue has no successor, resolving from a current state of
    /// Continue throws.
    /// </summary>
    public void Continue(State nextState = State.Continue)
    {
        if (nextState == State.Continue)
        {
            switch (_curState)
            {
                case State.Intro:
                    switch (GameManager.CurrentCampaign)
                    {
                        case Campaign.Classic:
                            nextState = State.EveningCall;
                            break;
                        case Campaign.SeasonsGreetings:
                            nextState = State.NextDay;
                            break;
                        default:
                            nextState = State.EveningCall;
                            break;
                    }
                    break;
                case State.MorningEvent:
                    nextState = State.Workday;
                    break;
                case State.Workday:
                    nextState = State.AfternoonEvent;
                    break;
                case State.AfternoonEvent:
                    nextState = State.EveningCall;
                    break;
                case State.EveningCall:
                    nextState = State.EveningEvent;
                    break;
                case State.EveningEvent:
                    nextState = State.NextDay;
                    break;
                case State.NextDay:
                    nextState = State.MorningEvent;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        // Stops a running fade-out so it cannot lift the overlay under the new fade-in; its handle
        // is dropped, so the new state's StateFinishedLoading starts the next fade-out.
        if (_transitionRoutineOff != null)
        {
            StopCoroutine(_transitionRoutineOff);
            _transitionRoutineOff = null;
        }

        // A call for the state that a fade-in still covering the screen will set up is the same
        // request, e.g. a double click, and would set that state up twice.
        if (_transitionRoutineOn != null && !_transitionEnabled && nextState == _transitionStateOn)
            return;
        _transitionStateOn = nextState;

        // With a fade-in already stored, the new one runs untracked, so the stored handle still
        // points at the first one.
        if (_transitionRoutineOn != null)
        {
            StartCoroutine(TransitionScreenOn(nextState, _fadeSpeedInSeconds));
        }
        else
        {
            _transitionRoutineOn = StartCoroutine(TransitionScreenOn(nextState, _fadeSpeedInSeconds));
        }
    }

    bool _preparingState;
    public bool PreparingState { get { return _preparingState; } }
    /// <summary>
    /// Records the new state and runs its setup. _preparingState stays true until
    /// StateFinishedLoading clears it. The event handler and day transition are looked up in the
    /// scene only when their serialized fields are empty.
    /// </summary>
    void PrepareState(State state)
    {
        _preparingState = true;
        _curState = state;
        if (_debug)
            Debug.Log(("Switching to state: " + _curState.ToString()));

        if (StateIsEvent(state))
        {
            if (_specialEventHandler == null)
                _specialEventHandler = FindObjectOfType<SpecialEventHandler>();

            if (state == State.MorningEvent)
                _specialEventHandler.TryStartMorningEvent();

            if (state == State.AfternoonEvent)
                _specialEventHandler.TryStartAfternoonEvent();

            if (state == State.EveningEvent)
                GameManager.Instance.EndDayEventScript.EveningEvent.gameObject.SetActive(true);
        }
        else
        {
            if (state == State.EveningCall)
            {
                GameManager.Instance.EndDayEventScript.StartEndDayEvent();
            }
            else if (state == State.Workday || state == State.Intro)
            {
                PlayerManager.Instance.Initialize();
            }
            else if (state == State.NextDay)
            {
                if (_dayTransition == null)
                    _dayTransition = FindObjectOfType<NewDayTransition>();

                _dayTransition.GoToNextDay();
            }
        }
    }

    /// <summary>
    /// Ignored while a fade-out is running. An empty argument falls back to the text from
    /// CueTransitionText, and the cue is cleared either way, so each cue serves one transition
    /// only.
    /// </summary>
    public void StateFinishedLoading(string dateText = "")
    {
        if (_transitionRoutineOff != null)
        {
            Debug.Log("FlowHandler.StateFinishedLoading early out. _transitionRoutineOff == null: " + (_transitionRoutineOff == null));
            return;
        }

        _preparingState = false;

        if (string.IsNullOrEmpty(dateText))
        {
            dateText = cuedDateText;
        }

        cuedDateText = string.Empty;

        Debug.Log("Starting transition with text: " + dateText);
        _transitionRoutineOff = StartCoroutine(TransitionScreenOff(dateText));
    }

    /// <summary>
    /// Rejects null or empty text; the cue waits until the next StateFinishedLoading consumes it.
    /// </summary>
    public void CueTransitionText(string dateText)
    {
        if (string.IsNullOrEmpty(dateText))
            throw new System.ArgumentException("Can't cue an empty string for transition.");

        cuedDateText = dateText;
    }

    /// <summary>
    /// Covers the screen without a state switch. It is ignored while the screen is already covered
    /// or a fade-in is still tracked.
    /// </summary>
    public void RequestTransition(float fadeSpeed = _fadeSpeedInSeconds)
    {
        if (_transitionEnabled || _transitionRoutineOn != null)
        {
            Debug.Log("FlowHandler.RequestTransition early out. Variables -> _transitionEnabled: " + _transitionEnabled + ", _transitionRoutineOn==null: " + (_transitionRoutineOn == null));
            return;
        }

        _transitionStateOn = State.Continue;
        _transitionRoutineOn = _transitionRoutineOn ?? StartCoroutine(TransitionScreenOn(State.Continue, fadeSpeed));
    }

    public float FadeSpeedInSeconds { get { return _fadeSpeedInSeconds; } }

    /// <summary>
    /// If the overlay is already opaque, it just repeats OnFaded and the state setup, then ends.
    /// Otherwise it fades the overlay in over fadeSpeed seconds: at 0.6 s the rate is about 1.67
    /// per second. It then waits one more frame, marks the screen covered and runs the setup. After
    /// a further 5 s (rate 0.2 per second) it shows the loading streamer, unless a fade-out has
    /// started.
    /// </summary>
    IEnumerator TransitionScreenOn(State switchTo, float fadeSpeed = _fadeSpeedInSeconds)
    {
        bool stateSwitch = (switchTo != State.Continue);

        if (_transitionEnabled)
        {
            OnFaded?.Invoke();
            if (stateSwitch)
            {
                PrepareState(switchTo);
            }

            Debug.Log("TransitionScreenOn calling yield break, stopping coroutine.");
            yield break;
        }

        _loadIndicator.SetActive(true);

        transitionShown = true;
        _screenFadeProgress = 0;

        float rate = 1f / fadeSpeed;

        while (_screenFadeProgress <= 1)
        {
            _screenFadeProgress += Time.deltaTime * rate;
            // On these two days of the SeasonsGreetings campaign, the overlay jumps to full alpha
            // whenever the camera fade is active or the screen is already obscured.
            if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && (TimeManager.Instance.Timer.GameTime.Day == 29 || TimeManager.Instance.Timer.GameTime.Day == 26))
            {
                _fadeGroup.alpha = CameraManager.Instance.IsFadeActive || CameraManager.Instance.ActualScreenObscured ? 1 : Mathf.Lerp(0, 1, _screenFadeProgress);
            }
            else
                _fadeGroup.alpha = Mathf.Lerp(0, 1, _screenFadeProgress);

            yield return null;
        }

        yield return null;

        _transitionEnabled = true;
        OnFaded?.Invoke();
        if (stateSwitch)
        {
            PrepareState(switchTo);
        }
        _waitTime = 0f;
        float notLoadingRate = 1f / _secondsBeforeLoadscreen;
        while (_waitTime <= 1)
        {
            _waitTime += Time.deltaTime * notLoadingRate;
            yield return null;
        }

        if (!UILoadingStreamer.Instance.Showing && _transitionRoutineOff == null)
        {
            UILoadingStreamer.Instance.Show();
        }
        // The handle is cleared only after the 5 s wait, so RequestTransition keeps refusing for
        // that whole time.
        _transitionRoutineOn = null;
    }

    /// <summary>
    /// Takes over from the tracked fade-in, waits for loading, shows the optional date text and
    /// lifts the overlay. Outside endless mode it first waits until the loading streamer is hidden
    /// and scene loading progress has reached 1.
    /// </summary>
    IEnumerator TransitionScreenOff(string dateText)
    {
        if (_transitionRoutineOn != null)
        {
            StopCoroutine(_transitionRoutineOn);
            _transitionRoutineOn = null;
        }

        if (!GameManager.EndlessMode)
            yield return new WaitUntil(() => { return !UILoadingStreamer.Instance.Showing && SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress >= 1; });

        CameraManager.Instance.CameraFadeFromBlack(0);
        if (_transitionRoutineOn != null)
        {
            StopCoroutine(_transitionRoutineOn);
        }

        _fadeGroup.alpha = 1f;

        // Needs one continuous second with loading progress at 1. Any frame below 1 resets the
        // timer, so the count starts over.
        float streamerTimer = 0;
        while (streamerTimer < 1f)
        {
            streamerTimer += Time.deltaTime;

            if (SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress < 1f)
            {
                streamerTimer = 0;
            }

            yield return null;
        }

        _loadIndicator.SetActive(false);
        // The text fades in over 0.6 s, holds for 2.4 s and fades out over 0.6 s, about 3.6 s in
        // all. Texts containing the residence name keep their commas in the localization field
        // name; all others have commas removed.
        if (!string.IsNullOrEmpty(dateText))
        {
            _textFadeProgress = 0f;
            _text.text = dateText;
            if (dateText.Contains("Weiss Residence"))
                _textLocalizer.fieldName = dateText;
            else
                _textLocalizer.fieldName = dateText.Replace(",", string.Empty);
            _textLocalizer.UpdateText();
            float rate = 1 / _textFadeDuration;
            while (_textFadeProgress <= 1)
            {
                _textFadeProgress += Time.deltaTime * rate;
                _text.alpha = Mathf.Lerp(0, 1, _textFadeProgress);
                yield return null;
            }

            yield return new WaitForSeconds(_dateTextDuration);

            _textFadeProgress = 0f;
            rate = 1 / _textFadeDuration;
            while (_textFadeProgress <= 1)
            {
                _textFadeProgress += Time.deltaTime * rate;
                _text.alpha = Mathf.Lerp(1, 0, _textFadeProgress);
                yield return null;
            }
        }
        // Cleared before the overlay lifts. From here on, a Continue starts a new fade-in instead
        // of reusing the covered screen, and it also stops this routine.
        _transitionEnabled = false;

        OnFadeDone?.Invoke();

        yield return Yielders.Get(0.2f);

        // On day 1 of SeasonsGreetings, any running camera fade is cancelled and the camera fade
        // is held fully opaque while the overlay lifts.
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && TimeManager.Instance.Timer.GameTime.Day == 1)
        {

            if (CameraManager.Instance.FadeRoutine != null)
                CameraManager.Instance.CancelFade();
            CameraManager.Instance.CameraFade.alpha = 1f;
        }

        // The overlay fades from 1 to 0 over 0.6 s. Only then are transitionShown and the fade-out
        // handle cleared, which lets StateFinishedLoading run again.
        _screenFadeProgress = 0;

        float lerpRate = 1 / _fadeSpeedInSeconds;

        while (_screenFadeProgress <= 1)
        {
            _screenFadeProgress += Time.deltaTime * lerpRate;
            _fadeGroup.alpha = Mathf.Lerp(1, 0, _screenFadeProgress);
            yield return null;
        }

        transitionShown = false;
        _transitionRoutineOff = null;
    }

    #endregion

    /// <summary>
    /// These wrappers take no arguments, so a parameterless UnityEvent can call them.
    /// </summary>
    public void ContinueButton()
    {
        Continue(State.Continue);
    }

    public void FinishLoading()
    {
        StateFinishedLoading("");
    }

    public void FinishLoadingWithText()
    {
        // The current state's name is passed as the date text, so it is shown on screen and also
        // used as the localization field name.
        StateFinishedLoading("Currently in state:" + _curState.ToString());
    }
}
