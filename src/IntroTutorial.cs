using System;
using System.Collections;
using System.Collections.Generic;
using Lanmevia;
using InControl;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

/// <summary>
/// One tutorial prompt: its text, the action it refers to, and per-device images picked from the
/// last input type.
/// </summary>
[Serializable]
public class IntroTutorialStep
{
    public string Text;
    public ActionIdentifier.Action InputKey;
    
    
    public Sprite SpriteKeyboard;
    public Sprite SpriteAzerty;
    public Sprite SpriteDeviceXB;
    public Sprite SpriteDevicePS;

    [Tooltip("Use <sprite index=0> to show these images in text")]
    public bool UseImageInText;

    public TMP_SpriteAsset TMPSpriteKeyboard;
    public TMP_SpriteAsset TMPSpriteDevice;
    public TMP_SpriteAsset TMPSpriteDevicePS;
    public GameObject Listener;

    [Tooltip("Fade the text out. Only applies to day 3 and onwards.")]
    public bool FadeText = false;
    /// <summary>
    /// Shared by every step, so an input change seen by one step changes the images chosen by all
    /// of them.
    /// </summary>
    public static BindingSourceType LastInputType;

    public PlayerAction Action;

    public Sprite Sprite
    {
        get
        {
            // A bound player action from the image library takes priority over the hand-assigned
            // sprites below.
            var action = ControllerImageLibrary.Instance.GetTutorialPlayerAction(InputKey);
            if (null != action)
            {
                return ControllerImageLibrary.Instance.FindSpriteForPlayerAction(action);
            }
            if (LastInputType != BindingSourceType.DeviceBindingSource)
            {
                // The AZERTY sprite is optional; without it the QWERTY keyboard sprite is shown.
                if (PlayerActions.IsAzerty && SpriteAzerty != null)
                {
                    return SpriteAzerty;
                }
                return SpriteKeyboard;
            }
            else 
            {
                if (LakeExtensions.GetControllerType() ==
                    LakeExtensions.ControllerType.Playstation)
                {
                    return SpriteDevicePS;
                }
                return SpriteDeviceXB;
            }
        }
    }

    public TMP_SpriteAsset TMPSprite
    {
        get
        {
            if (LastInputType != BindingSourceType.DeviceBindingSource)
            {
                return TMPSpriteKeyboard;
            }
            else 
            {
                if (LakeExtensions.GetControllerType() ==
                    LakeExtensions.ControllerType.Playstation)
                {
                    return TMPSpriteDevicePS;
                }
                return TMPSpriteDevice;
            }
        }
    }

    public bool UseImage = true;
    public float FadeTextAfterSeconds = 5f;
    public float FadeTextDuration = 1f;
}

/// <summary>
/// Steps advance when a listener clears WaitForStepCompletion; Update then waits
/// currentWaitDuration before hiding this step and showing the next.
/// </summary>
public class IntroTutorial : MonoBehaviour
{
    
    public GameObject TutorialUI;
    public TextMeshProUGUI Text;
    private LocalizeUI _localizeUI = null;
    public LocalizeUI LocalizeUI
    {
        get
        {
            if (_localizeUI == null)
            {
                Text.TryGetComponent(out _localizeUI);
            }
            return _localizeUI;
        }
    }

    public Image Image;
    [SerializeField]
    [Tooltip("Number of seconds to wait before proceeding to the next step")]
    private float defaultWaitDuration = 1f;
    [HideInInspector]
    public static float currentWaitDuration = .5f;
    public List<IntroTutorialStep> TutorialSteps;
    /// <summary>
    /// Static so listener objects can clear it without holding a reference to this component.
    /// </summary>
    public static bool WaitForStepCompletion = false;
    public int currentTutorialStep = 0;
    private Coroutine tutorialRoutine;
    private bool IsTutorialRunning;
    private float currentDelay = 0;
    private Coroutine FadeRoutine;
    
    private void OnEnable()
    {
        currentWaitDuration = defaultWaitDuration;
        StartTutorial();

        // The handlers are added on every enable, so OnDisable must remove them or later enables
        // would call UpdateImage and OnSkipTutorial twice.
        InputTypeBroadcaster.Instance.LastInputTypeChanged += UpdateImage;
        GameManager.OnSkipTutorial += OnSkipTutorial;
        
        LocalizeUI.OnLanguageChanged.AddListener(OnLanguageChanged);

    }
    

    private void UpdateImage(BindingSourceType type)
    {
        if (IsTutorialRunning && currentTutorialStep < TutorialSteps.Count)
        {
            if (TutorialSteps[currentTutorialStep] is IntroTutorialStep step)
            {
                IntroTutorialStep.LastInputType = type;

                if (!step.UseImage || step.UseImageInText)
                {
                    Image.enabled = false;
                }
                else
                {
                    Image.enabled = true;
                }

                Image.sprite = step.Sprite;

                UpdateTextImage(step);
            }
        }
    }

    private void OnDisable()
    {
        StopTutorial();

        // During quit or return to menu, these singletons may already be destroyed, so they are
        // not touched.
        if (!InputManager.applicationIsQuitting && InputManager.HasInstance &&
            !GameManager.IsQuittingToMenu)
        {
            if (InputTypeBroadcaster.HasInstance &&
                InputTypeBroadcaster.Instance != null)
            {
                InputTypeBroadcaster.Instance.LastInputTypeChanged -=
                    UpdateImage;
            }

            if (GameManager.OnSkipTutorial != null)
            {
                GameManager.OnSkipTutorial -=
                    OnSkipTutorial;
            }
        }

        if (!InputManager.applicationIsQuitting && LocalizeUI.OnLanguageChanged != null)
        {
            LocalizeUI.OnLanguageChanged.RemoveListener(OnLanguageChanged);
        }
    }

    void Update()
    {
        if (IsTutorialRunning && currentTutorialStep <= TutorialSteps.Count - 1)
        {
            if (!WaitForStepCompletion )
            {
                // With the 1s default, a step closes about one second after its listener reports
                // completion.
                if (currentDelay < currentWaitDuration)
                    currentDelay += Time.deltaTime;
                else
                {
                    currentDelay = 0f;
                    currentWaitDuration = defaultWaitDuration;
                    Hide();
                    ShowNext();
                    return;
                }
            }
        }

        // Prompts are hidden during conversations and camera fades and return afterwards unless
        // Hide set overrideHide.
        if (CustomDialogueManager.IsConversationActive ||
            CameraManager.Instance.ActualFadeActive)
        {
            TutorialUI.SetActive(false);
        }
        else if (!TutorialUI.activeInHierarchy && 
                 currentTutorialStep <= TutorialSteps.Count - 1 && !overrideHide)
        {
            TutorialUI.SetActive(true);
        }

        // None is ignored so that a frame with no input does not reset the images to the keyboard
        // set.
        if (InputManager.Instance.PlayerInput.RebindingActions.LastInputType != BindingSourceType.None &&
             InputManager.Instance.PlayerInput.RebindingActions.LastInputType != IntroTutorialStep.LastInputType)
        {
            IntroTutorialStep.LastInputType = InputManager.Instance.PlayerInput.RebindingActions.LastInputType;
            UpdateImage(IntroTutorialStep.LastInputType);
        }
    }

    bool overrideHide = false;

    public void StopTutorial()
    {
        IsTutorialRunning = false;
        currentTutorialStep = 0;

        Hide();


        // Unity's overloaded null check covers the case where this component is already destroyed
        // during teardown.
        if (!((this == null || this.gameObject == null)))
            this.gameObject.SetActive(false);


    }

    public void OnSkipTutorial()
    {
        StopTutorial();
        WaitForStepCompletion = false;
        AICarManager.AllowSpawningCars = true;
        GameManager.IsIntroActive = false;

        if (GameManager.HasInstance && GameManager.Instance.SkipIntroButton != null)
        {
            GameManager.Instance.SkipIntroButton.interactable = false;
        }

        if (GameManager.HasInstance)
            GameManager.Instance.DisposeIntroDirectors();

        // Every PlayableDirector in the scene is stopped, not only the intro ones, so skipping
        // ends all timelines that are playing.
        PlayableDirector[] directors = GameObject.FindObjectsOfType<PlayableDirector>();

        if (directors != null && directors.Length > 0)
        {
            for(int i =0;i < directors.Length;i++)
            {
                directors[i].Stop();
            }
        }
    }

    public void StartTutorial()
    {
        if (tutorialRoutine != null)
        {
            StopCoroutine(tutorialRoutine);
        }

        tutorialRoutine = StartCoroutine(StartTutorialRoutine());
    }

    IEnumerator StartTutorialRoutine()
    {
        // With no steps, IsTutorialRunning stays false and Update never advances.
        if (TutorialSteps == null || TutorialSteps.Count <= 0)
            yield break;

        yield return new WaitUntil(() => !DialogueManager.Instance.isConversationActive);
        
        // Wait 1 frame so the Dialogue System can move past an entry whose sequence is NONE before
        // the first prompt appears.
        yield return null; // Wait 1 frame to allow DialogueSystem to proceed to the next conversation entry if the DialogueEntry.sequence field is set to NONE. 

        currentTutorialStep = 0;
        var step = TutorialSteps[currentTutorialStep];
        if (step != null)
        {
            Show(step);
        }

        WaitForStepCompletion = true;
        IsTutorialRunning = true;
    }


    public void Test()
    {
        WaitForStepCompletion = false;
    }


    public void ShowNext()
    {
        // Past the last step, the tutorial ends and is hidden, and WaitForStepCompletion is left
        // as it was.
        currentTutorialStep++;
        if (currentTutorialStep > TutorialSteps.Count - 1)
        {
            IsTutorialRunning = false;
            Hide();
            return;
        }

        var step = TutorialSteps[currentTutorialStep];
        if (step != null)
        {
            Show(step);
            // Listener is read without a null check here, unlike in Show, so every step after the
            // first needs one.
            if (step.Listener.activeInHierarchy == false)
                step.Listener.SetActive(true);
        }

        WaitForStepCompletion = true;
    }


    private void OnLanguageChanged()
    {
        if (TutorialSteps != null && currentTutorialStep < TutorialSteps.Count)
            Show(TutorialSteps[currentTutorialStep]);
    }


    public void Show(IntroTutorialStep step)
    {
        if (step.Listener != null)
        {
            step.Listener.SetActive(true);
            // If a conversation or fade is active, the UI is shown after it ends, but the listener
            // is activated now so progress still counts.
            if (CustomDialogueManager.IsConversationActive ||
                CameraManager.Instance.ActualFadeActive)
            {
                StartCoroutine(WaitForConversationAndFade(()=>
                {
                    ShowUI(step);
                }));

                return;
            }
        }

        ShowUI(step);
    }


    private IEnumerator WaitForConversationAndFade(Action ActionToTake)
    {
        yield return new WaitUntil(() => !CustomDialogueManager.IsConversationActive &&
                                         !CameraManager.Instance.ActualFadeActive);

        ActionToTake.Invoke();
    }

    private void UpdateTextImage(IntroTutorialStep step)
    {
        if (step.UseImageInText)
        {
            Text.spriteAsset = step.TMPSprite;

            string text = LocalizeUI.GetLocalizedText(step.Text);

            // English or the default language uses the raw step text, skipping the localized
            // lookup.
            if (Localization.language == "en" || Localization.IsDefaultLanguage)
            {
                text = step.Text;
            }

            var actions = ControllerImageLibrary.Instance.GetTutorialPlayerAction(step.InputKey);

            if (null != actions)
            {
                if (ControllerImageLibrary.lastInputType == BindingSourceType.DeviceBindingSource)
                {
                    LakeExtensions.GetControllerPrefix();

                    foreach (var action in actions.Bindings)
                    {
                        if (action is DeviceBindingSource dev)
                        {
                            // Each matching binding replaces "sprite=0"; after the first
                            // replacement the token is gone, so the first matching binding sets
                            // the image.
                            text = text.Replace("sprite=0",
                                $"sprite=\"{step.TMPSprite.name}\" name=\"{dev.Control.ToString()}\"");
                        }
                    }
                }
                else
                {
                    foreach (var action in actions.Bindings)
                    {
                        if (action is KeyBindingSource key)
                        {
                            text = text.Replace("sprite=0",
                                $"sprite=\"{step.TMPSprite.name}\" name=\"{key.Name}\"");
                        }
                    }
                }
            }

            Text.text = text;
        }
    }

    public void ShowUI(IntroTutorialStep step)
    {
        // Resets the alpha that FadeText may have lowered for an earlier step.
        Text.color = Color.white;
        
        Text.text = step.Text;
        // The raw key is set first so LocalizeUI can translate it; UpdateTextImage may then
        // overwrite it with the sprite markup.
        LocalizeUI.UpdateText();
        Text.gameObject.SetActive(true);

        if (!step.UseImage)
        {
            Image.enabled = false;
        }
        else
        {
            Image.enabled = true;
        }

        Image.sprite = step.Sprite;
        UpdateTextImage(step);

        TutorialUI.SetActive(true);

        overrideHide = false;

        // Day 3+ logic
        if (step.FadeText && TimeManager.Instance.Timer.GameTime.Day > 2 && FadeRoutine == null)
        {
            FadeRoutine = StartCoroutine(FadeText(step, Text));
        }
    }

    private IEnumerator FadeText(IntroTutorialStep step, TextMeshProUGUI text)
    {
        // The fade delay starts only once loading screens and flow transitions have ended.
        yield return new WaitUntil(() => UILoadingStreamer.Instance != null && !UILoadingStreamer.Instance.IsShowing && GameManager.Instance.FlowHandler.TransitionEnabled == false);
        
        yield return new WaitForSeconds(step.FadeTextAfterSeconds);

        Color start = text.color;
        Color end = new Color(start.r, start.g, start.b, 0f);

        float i = 0f;
        // A FadeTextDuration of 0 makes rate infinite, so the text fades out in one frame.
        float rate = 1f / step.FadeTextDuration;

        while (i <= 1f)
        {
            i += Time.deltaTime * rate;
            text.color = Color.Lerp(start, end, i);
            yield return null;
        }

        yield return null;
        FadeRoutine = null;
    }
    
    

    public void Hide()
    {
        if (TutorialUI != null)
            TutorialUI.SetActive(false);
        
        // Keeps Update from reactivating the UI until the next ShowUI.
        overrideHide = true;
    }
}
