/*
 * Applies the player's dialogue preferences to the Dialogue System's DialogueManager and to the
 * dialogue text objects: subtitle visibility, font and size, continue-button mode, skip input and
 * language. It also swaps response-timeout presets for conversations and for inspecting. OnEnable
 * applies the stored preferences once, then subscribes handlers to
 * SetPlayerPrefs.OnSettingsChanged and LocalizeUI.OnLanguageChanged, and OnDisable removes them
 * again. SetSettings keeps the current and the previous preset, so RestoreLastSettings can return
 * to the prior one. The dialogue UI found on enable is cached so that SetSettings can reattach it
 * if DialogueManager's reference has been cleared.
 */
using Lanmevia;
using PixelCrushers.DialogueSystem;
using PlayerPrefsWrapping;
using TMPro;
using UnityEngine;

/// <summary>
/// A preset of response-menu behaviour. SetSettings applies its timeout, timeout action and
/// forced-menu flag, but not its ContinueButtonMode; the continue mode comes from the manager's
/// player-preference value.
/// </summary>
[System.Serializable]
public class DialogueManagerSettings
{
    public DialogueManagerSettings()
    {
        TimeOut = 0;
        TimeOutAction = ResponseTimeoutAction.ChooseFirstResponse;
        AlwaysForceResponse = true;
        ContinueButtonMode = DisplaySettings.SubtitleSettings.ContinueButtonMode.NotForPC;
    }

    public DialogueManagerSettings(int timeOut, ResponseTimeoutAction timeOutAction, bool alwaysForceResponse, DisplaySettings.SubtitleSettings.ContinueButtonMode continueMode)
    {
        TimeOut = timeOut;
        TimeOutAction = timeOutAction;
        AlwaysForceResponse = alwaysForceResponse;
        ContinueButtonMode = continueMode;
    }

    public int TimeOut;
    public ResponseTimeoutAction TimeOutAction;
    public bool AlwaysForceResponse = true;
    public DisplaySettings.SubtitleSettings.ContinueButtonMode ContinueButtonMode = DisplaySettings.SubtitleSettings.ContinueButtonMode.NotForPC;
}

public class DialogueManagerSettingsManager : Singleton<DialogueManagerSettingsManager>
{
    private DisplaySettings.SubtitleSettings.ContinueButtonMode ContinueButtonMode;

    /// <summary>
    /// In the conversation preset, responseTimeout is zero, so the response menu has no timeout.
    /// The inspect preset waits four seconds and then chooses the first response.
    /// </summary>
    private DialogueManagerSettings DefaultConversationSettings = new DialogueManagerSettings(0, ResponseTimeoutAction.ChooseFirstResponse, false, DisplaySettings.SubtitleSettings.ContinueButtonMode.Never);
    private DialogueManagerSettings DefaultInspectSettings = new DialogueManagerSettings(4, ResponseTimeoutAction.ChooseFirstResponse, false, DisplaySettings.SubtitleSettings.ContinueButtonMode.Never);
    /// <summary>
    /// This holds only one step of history. After SetSettings(A) and then SetSettings(B),
    /// RestoreLastSettings applies A and records B as previous, so calling it again switches back
    /// to B.
    /// </summary>
    private DialogueManagerSettings previousSettings;
    private DialogueManagerSettings currentSettings;
    private GameObject DialogUI;
    [SerializeField] private TextMeshProUGUI[] subtitleText;
    [SerializeField] private TextMeshProUGUI[] characterText;
    [SerializeField] private Transform responsesParent;
    [SerializeField] private RectTransform tutorialButtonImage;

    //font assets
    [SerializeField] private TMP_FontAsset DropShadowAsset;
    [SerializeField] private TMP_FontAsset OutlineAsset;

    /// <summary>
    /// Runs a fresh search on every access, including inactive children, so response buttons
    /// created later are found. Each loop that reads it searches the hierarchy again.
    /// </summary>
    private TextMeshProUGUI[] responsesTexts => responsesParent.GetComponentsInChildren<TextMeshProUGUI>(true);

    /// <summary>
    /// The stored font size is clamped to 30–48. Character names use 0.75 of that size. The
    /// tutorial button image is scaled by size divided by 32.
    /// </summary>
    private const int DEFAULT_FONT_SIZE = 36;
    private const int MIN_FONT_SIZE = 30;
    private const int MAX_FONT_SIZE = 48;
    private const float CHARACTER_FONT_SCALE_FACTOR = 0.75f;
    private const float FONT_SIZE_TUTORIAL_IMAGES = 32f;

    private int currentLanguagePosition;

    private LocalizedFontSettings currentLocalizedFontSettings => LocalizedFontManager.Instance.CurrentFontSettings;

    public void SetDefaultConversationSettings()
    {
        SetSettings(DefaultConversationSettings);
    }

    public void SetDefaultInspectSettings()
    {
        SetSettings(DefaultInspectSettings);
    }

    public void RestoreLastSettings()
    {
        if (previousSettings != null)
        {
            SetSettings(previousSettings);
        }

    }

    private void OnEnable()
    {
        if (DialogueManager.Instance.displaySettings.dialogueUI != null)
        {
            DialogUI = DialogueManager.Instance.displaySettings.dialogueUI;
        }

        SetSubtitleSettings();
        SetLanguage();
        SetContinueButtonSettings();

        // Each handler receives the key that changed. The subtitle and continue-button handlers
        // ignore it, so every settings change re-applies them.
        SetPlayerPrefs.OnSettingsChanged += SetSubtitleSettings;
        SetPlayerPrefs.OnSettingsChanged += SetContinueButtonSettings;
        SetPlayerPrefs.OnSettingsChanged += UpdateDialogueLine;
        PixelCrushers.LocalizeUI.OnLanguageChanged.AddListener(SetLanguage);

        SetPlayerPrefs.OnSettingsChanged += SetDialogueSkip;

        // When the skip preference exists, the cancel input is bound to the SkipDialogueLine
        // action. Its InControl flag follows the preference (1 means on), and its key is cleared.
        if (PlayerPrefsWrapper.HasKey("SkipDialogueButton"))
        {
            DialogueManager.instance.displaySettings.inputSettings.cancel.useInControlSupport = PlayerPrefsWrapper.GetInt("SkipDialogueButton", 0) == 1 ? true : false;
            DialogueManager.Instance.displaySettings.inputSettings.cancel.input = InputManager.Instance.PlayerInput.DialogPlayerActions.SkipDialogueLine;
            DialogueManager.Instance.displaySettings.inputSettings.cancel.key = KeyCode.None;
        }

        // Cancelling the whole conversation is switched off entirely: it has no InControl flag, no
        // input and no button name. The cancel key is cleared again whether or not the skip
        // preference exists.
        DialogueManager.instance.displaySettings.inputSettings.cancelConversation.useInControlSupport = false;
        DialogueManager.Instance.displaySettings.inputSettings.cancelConversation.input = null;
        DialogueManager.Instance.displaySettings.inputSettings.cancelConversation.buttonName = string.Empty;
        DialogueManager.Instance.displaySettings.inputSettings.cancel.key = KeyCode.None;
    }

    private void OnDisable()
    {
        SetPlayerPrefs.OnSettingsChanged -= SetSubtitleSettings;
        SetPlayerPrefs.OnSettingsChanged -= SetContinueButtonSettings;
        SetPlayerPrefs.OnSettingsChanged -= UpdateDialogueLine;
        SetPlayerPrefs.OnSettingsChanged -= SetDialogueSkip;
        PixelCrushers.LocalizeUI.OnLanguageChanged.RemoveListener(SetLanguage);

    }

    /// <summary>
    /// Acts only when the changed key is SkipDialogueButton, so calling it with the default empty
    /// key does nothing. It repeats the input setup from OnEnable.
    /// </summary>
    public void SetDialogueSkip(string key = "")
    {
        if (key == "SkipDialogueButton")
        {
            if (PlayerPrefsWrapper.HasKey("SkipDialogueButton"))
            {
                DialogueManager.instance.displaySettings.inputSettings.cancel.useInControlSupport = PlayerPrefsWrapper.GetInt("SkipDialogueButton", 0) == 1 ? true : false;
                DialogueManager.Instance.displaySettings.inputSettings.cancel.input = InputManager.Instance.PlayerInput.DialogPlayerActions.SkipDialogueLine;
                DialogueManager.Instance.displaySettings.inputSettings.cancel.key = KeyCode.None;
            }

            DialogueManager.instance.displaySettings.inputSettings.cancelConversation.useInControlSupport = false;
            DialogueManager.Instance.displaySettings.inputSettings.cancelConversation.input = null;
            DialogueManager.Instance.displaySettings.inputSettings.cancelConversation.buttonName = string.Empty;
            DialogueManager.Instance.displaySettings.inputSettings.cancel.key = KeyCode.None;
        }
    }

    public void SetSubtitleSettings(string key = "")
    {
        // Visibility is only overridden if the preference was ever saved. A stored 1 shows both
        // NPC and PC subtitles; any other value hides both. The fonts below are refreshed in every
        // case.
        if (PlayerPrefsWrapper.HasKey("DisplaySubtitles"))
        {
            DialogueManager.Instance.displaySettings.subtitleSettings.showNPCSubtitlesDuringLine = PlayerPrefsWrapper.GetInt("DisplaySubtitles", 0) == 1 ? true : false;
            DialogueManager.Instance.displaySettings.subtitleSettings.showPCSubtitlesDuringLine = PlayerPrefsWrapper.GetInt("DisplaySubtitles", 0) == 1 ? true : false;
        }

        UpdateSubtitleFontSize();
        UpdateSubtitleFont();
        SetCharacterFont(GetDialogueFontAsset());
        SetResponsesFont(GetDialogueFontAsset());
    }

    private void UpdateSubtitleFontSize()
    {
        int size = PlayerPrefsWrapper.GetInt("SubtitleFontSize", DEFAULT_FONT_SIZE);
        // A stored size of 60 becomes 48, and 10 becomes 30.
        size = Mathf.Clamp(size, MIN_FONT_SIZE, MAX_FONT_SIZE);

        for (int i = 0; i < subtitleText.Length; i++)
        {
            subtitleText[i].fontSize = size;
        }

        for (int i = 0; i < characterText.Length; i++)
        {
            characterText[i].fontSize = size * CHARACTER_FONT_SCALE_FACTOR;
        }

        UpdateResponseFontSize(size);
        // The integer size is divided by a float, so the result is not truncated. The default size
        // 36 gives 1.125, and 48 gives 1.5. The two-argument Vector3 sets z to 0.
        float scale = (size / FONT_SIZE_TUTORIAL_IMAGES);
        tutorialButtonImage.localScale = new Vector3(scale, scale);
    }

    private void UpdateResponseFontSize(int size)
    {
        if (responsesTexts == null)
        {
            return;
        }
        if (responsesTexts.Length == 0)
        {
            return;
        }

        for (int i = 0; i < responsesTexts.Length; i++)
        {
            responsesTexts[i].fontSize = size;
        }
    }

    private TMP_FontAsset GetDialogueFontAsset()
    {
        // A stored 0 selects the drop-shadow font for the current language. A stored 1, or any
        // other value, selects the outline font.
        switch (PlayerPrefsWrapper.GetInt("SubtitleFont", 0))
        {
            case 0:
                return currentLocalizedFontSettings.DropShadowFontAsset;
            case 1:
                return currentLocalizedFontSettings.OutlineFontAsset;
            default:
                return currentLocalizedFontSettings.OutlineFontAsset;
        }
    }

    private void UpdateSubtitleFont()
    {
        SetSubtitleFont(GetDialogueFontAsset());
    }

    /// <summary>
    /// Runs only while a conversation is active and only when the changed key is the language
    /// preference key. It rebuilds the state for the current dialogue entry and shows it again, so
    /// the visible line or response menu picks up the new language. The response menu also gets a
    /// fresh timeout.
    /// </summary>
    private void UpdateDialogueLine(string key)
    {
        if (!DialogueManager.IsConversationActive || key != PixelCrushers.UILocalizationManager.instance.currentLanguagePlayerPrefsKey)
        {
            return;
        }

        var conversationState = DialogueManager.instance.ConversationModel.GetState(DialogueManager.CurrentConversationState.subtitle.dialogueEntry);
        var dialogueUI = DialogueManager.instance.dialogueUI;
        var subtitle = conversationState.subtitle;

        if (!DialogueManager.conversationView.isShowingResponseMenu)
        {
            dialogueUI.ShowSubtitle(subtitle);
        }
        else
        {
            dialogueUI.ShowResponses(subtitle, conversationState.pcResponses, DialogueManager.DisplaySettings.GetResponseTimeout());
        }
    }

    public void SetContinueButtonSettings(string key = "")
    {
        // While a musing is playing, the method returns before touching the mode, so the
        // continue-button setting is left unchanged.
        if (DialogueManager.hasInstance && CustomDialogueManager.IsPlayingMusing) return;

        // If the preference was never saved, the last assigned mode (at first, the enum's default
        // value) is still applied below. A stored 0 means Never; any other value means Always.
        if (PlayerPrefsWrapper.HasKey("ContinueButton"))
        {
            if (PlayerPrefsWrapper.GetInt("ContinueButton", 0) == 0)
            {
                ContinueButtonMode = DisplaySettings.SubtitleSettings.ContinueButtonMode.Never;
            }
            else
            {
                ContinueButtonMode = DisplaySettings.SubtitleSettings.ContinueButtonMode.Always;
            }

        }
        DialogueManager.Instance.displaySettings.subtitleSettings.continueButton = ContinueButtonMode;
    }

    private void SetSubtitleFont(TMP_FontAsset font)
    {
        for (int i = 0; i < subtitleText.Length; i++)
        {
            subtitleText[i].font = font;
        }
    }

    private void SetCharacterFont(TMP_FontAsset font)
    {
        for (int i = 0; i < characterText.Length; i++)
        {
            characterText[i].font = font;
        }
    }

    private void SetResponsesFont(TMP_FontAsset font)
    {
        foreach (var responseText in responsesTexts)
        {
            responseText.font = font;
        }
    }

    public void SetSettings(DialogueManagerSettings settings)
    {
        // The old current preset is saved before it is replaced; RestoreLastSettings depends on
        // this order.
        previousSettings = currentSettings;
        currentSettings = settings;

        DialogueManager.Instance.displaySettings.subtitleSettings.continueButton = ContinueButtonMode;
        DialogueManager.Instance.displaySettings.inputSettings.responseTimeout = settings.TimeOut;
        DialogueManager.Instance.displaySettings.inputSettings.responseTimeoutAction = settings.TimeOutAction;
        DialogueManager.Instance.displaySettings.inputSettings.alwaysForceResponseMenu = settings.AlwaysForceResponse;

        // Reattaches the dialogue UI cached in OnEnable if DialogueManager no longer has one.
        if (DialogueManager.Instance.displaySettings.dialogueUI == null && DialogUI != null)
        {
            DialogueManager.Instance.UseDialogueUI(DialogUI);
        }
    }

    public void SetLanguage()
    {
        // A missing preference gives an empty language, which is passed on unchanged. Only the
        // subtitle font is re-applied here, not the character or response fonts.
        string language = PlayerPrefsWrapper.GetString("Language", string.Empty);

        if (DialogueManager.Instance != null)
            DialogueManager.Instance.SetLanguage(language);

        UpdateSubtitleFont();
    }
}
