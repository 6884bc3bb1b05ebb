/*
 * Swaps the font of a TextMeshPro or TextMeshProUGUI on the same object to the asset that the
 * current LocalizedFontSettings gives for the chosen FontFaceType. It can also set a per-language
 * font size and strip capitalization styles. ChangeFont runs on enable and on each
 * CurrentFontChanged event. If the manager or its settings aren't ready, a coroutine waits and
 * retries. Settings whose CountryCode is "en" restore the font captured in Awake.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using Lanmevia;
using UnityEngine.Events;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;

/// <summary>
/// Makes Awake and OnEnable run before scripts that have the default execution order.
/// </summary>
[DefaultExecutionOrder(-100)]
public class TMProLocalizedFontChanger : MonoBehaviour
{
    private TextMeshPro textMeshPro;
    private TextMeshProUGUI textMeshProUGUI;
    public FontFaceType FontToUse;
    private TMP_FontAsset originalFont;
    public bool OverrideFontStyle = true;
    public bool CheckCaseSensitiveLanguage;
    private FontStyles regularFontStyle;
    public UnityEvent OnFontChanged;
    public bool UseCustomFontSize;
    [Tooltip("Font size to assign when language is not found.")]
    public float DefaultFontSize = 32f;
    public List<LanguageFontSize> languageFontSizes = new List<LanguageFontSize>();
    /// <summary>
    /// These initializer entries are discarded, because Awake clears the dictionary and refills it
    /// from languageFontSizes.
    /// </summary>
    public Dictionary<string, float> languageFontSizesDictionary = new Dictionary<string, float>()
    {
        {"en", 32f},
        {"ru", 24.5f},
        {"hu", 22f}
    };

    [System.Serializable]
    public class LanguageFontSize
    {
        public float size;
        public string language;
    }

    public enum FontFaceType
    {
        UI,
        RockSaltReplacement,
        SubtitleFont,
        AddressTexts,
        VerdanaReplacement,
        LiberationSansReplacement,
        SignPainterHouseScriptReplacement,
        RobotoReplacement,
        AlbertusReplacement
    }

    /// <summary>
    /// Prefers the world-space TextMeshPro and falls back to the UI component, which is null when
    /// neither exists.
    /// </summary>
    private TMP_Text currentText => textMeshPro == null ? (TMP_Text)textMeshProUGUI : textMeshPro;

    private bool hasTMProComponent =>
        textMeshPro != null || textMeshProUGUI != null;

    private void Awake()
    {
        textMeshPro = GetComponent<TextMeshPro>();
        if (textMeshPro == null)
        {
            textMeshProUGUI = GetComponent<TextMeshProUGUI>();

            if (!hasTMProComponent)
            {
                Debug.LogWarning(gameObject.name + " has no TextMeshPro component", gameObject);
            }

            else
            {
                originalFont = textMeshProUGUI.font;
            }
        }
        else
        {
            originalFont = textMeshPro.font;
        }
        // This Awake-time style is what OverrideFontStyle restores when capitalization styles
        // aren't stripped.
        if (hasTMProComponent)
            regularFontStyle = currentText.fontStyle;

        LocalizedFontManager.CurrentFontChanged.AddListener(ChangeFont);
        UpdateLanguageSizeDictionary();
    }

    void UpdateLanguageSizeDictionary()
    {
        languageFontSizesDictionary.Clear();

        for (int i = 0; i < languageFontSizes.Count; i++)
        {
            // Dictionary.Add throws on a repeated key, so each languageFontSizes entry needs a
            // distinct language.
            languageFontSizesDictionary.Add(languageFontSizes[i].language, languageFontSizes[i].size);
        }
    }

    private void OnEnable()
    {
        ChangeFont();
    }

    private void OnDestroy()
    {
        if (waitingRoutine != null)
            StopCoroutine(waitingRoutine);

        LocalizedFontManager.CurrentFontChanged.RemoveListener(ChangeFont);
    }

    private void ChangeFont()
    {
        if (!hasTMProComponent)
        {
            return;
        }

        // Any earlier waiting coroutine is stopped first, so only one retry is ever pending.
        if (LocalizedFontManager.Instance == null || LocalizedFontManager.Instance.CurrentFontSettings == null)
        {
            if (waitingRoutine != null)
                StopCoroutine(waitingRoutine);

            waitingRoutine = StartCoroutine(ChangeFontWhenReady());
            return;
        }

        TMP_FontAsset replacementAsset;
        // Compares CountryCode, not the language key LocalizedFontManager used to choose the
        // settings.
        if (LocalizedFontManager.Instance.CurrentFontSettings.CountryCode == "en")
        {
            replacementAsset = originalFont;
        }
        else
        {
            switch (FontToUse)
            {
                case FontFaceType.UI:
                    replacementAsset = LocalizedFontManager.Instance.CurrentFontSettings.UIFontAsset;
                    break;
                case FontFaceType.RockSaltReplacement:
                    replacementAsset = LocalizedFontManager.Instance.CurrentFontSettings.RockSaltReplacementAsset;
                    break;
                case FontFaceType.SubtitleFont:
                    replacementAsset = LocalizedFontManager.Instance.CurrentFontSettings.OutlineFontAsset;
                    break;
                case FontFaceType.AddressTexts:
                    replacementAsset = LocalizedFontManager.Instance.CurrentFontSettings.AddressFontAsset;
                    break;
                case FontFaceType.VerdanaReplacement:
                    replacementAsset = LocalizedFontManager.Instance.CurrentFontSettings.VerdanaReplacement;
                    break;
                case FontFaceType.LiberationSansReplacement:
                    replacementAsset = LocalizedFontManager.Instance.CurrentFontSettings.LiberationSansReplacement;
                    break;
                case FontFaceType.SignPainterHouseScriptReplacement:
                    replacementAsset = LocalizedFontManager.Instance.CurrentFontSettings.SignPaintHouseScriptReplacement;
                    break;
                case FontFaceType.RobotoReplacement:
                    replacementAsset = LocalizedFontManager.Instance.CurrentFontSettings.RobotoReplacement;
                    break;
                case FontFaceType.AlbertusReplacement:
                    replacementAsset = LocalizedFontManager.Instance.CurrentFontSettings.AlbertusReplacement;
                    break;
                default:
                    // Reached only by a FontFaceType value outside the named members.
                    replacementAsset = LocalizedFontManager.Instance.CurrentFontSettings.DropShadowFontAsset;
                    break;
            }
        }

        currentText.font = replacementAsset;

        if (UseCustomFontSize)
        {
            // Keyed by Localization.language, which LocalizedFontManager sets from the saved
            // language. A language missing from languageFontSizes gets DefaultFontSize.
            if (languageFontSizesDictionary.ContainsKey(Localization.language))
            {
                currentText.fontSize = languageFontSizesDictionary[Localization.language];
            }
            else
            {
                currentText.fontSize = DefaultFontSize;
            }
        }

        if (LocalizedFontManager.Instance.CurrentFontSettings.IgnoreCapitalizationStyling
            || (CheckCaseSensitiveLanguage && LocalizedFontManager.Instance.CurrentFontSettings.CaseSensitiveLanguage))
        {
            // Either flag strips Lowercase, SmallCaps and Uppercase instead of restoring the Awake
            // style.
            CheckCapitalization();
        }
        else if (OverrideFontStyle)
        {
            currentText.fontStyle = regularFontStyle;
        }

        // TextMeshPro renders glyphs from other font or sprite assets in submesh children. These
        // are destroyed so none from the previous font remain, and Unity defers the destruction to
        // the end of the frame.
        foreach (var item in gameObject.GetComponentsInChildren<TMP_SubMesh>())
        {
            Destroy(item.gameObject);
        }

        foreach (var item in gameObject.GetComponentsInChildren<TMP_SubMeshUI>())
        {
            Destroy(item.gameObject);
        }

        currentText.ForceMeshUpdate(false, false);

        textMeshProUGUI?.UpdateFontAsset();
        textMeshPro?.UpdateFontAsset();

        OnFontChanged?.Invoke();
    }

    private void CheckCapitalization()
    {
        // XOR runs only after the bit is confirmed set, so it always clears that style and never
        // adds it.
        if ((currentText.fontStyle & FontStyles.Lowercase) == FontStyles.Lowercase)
        {
            currentText.fontStyle = currentText.fontStyle ^ FontStyles.Lowercase; //removes lowercase styling
        }

        if ((currentText.fontStyle & FontStyles.SmallCaps) == FontStyles.SmallCaps)
        {
            currentText.fontStyle = currentText.fontStyle ^ FontStyles.SmallCaps;
        }

        if ((currentText.fontStyle & FontStyles.Uppercase) == FontStyles.Uppercase)
        {
            currentText.fontStyle = currentText.fontStyle ^ FontStyles.Uppercase;
        }
    }

    IEnumerator ChangeFontWhenReady()
    {
        // Waits first for the singleton to exist, then for its first settings load, before
        // retrying.
        yield return new WaitUntil(() => LocalizedFontManager.Instance != null);
        yield return new WaitUntil(() => LocalizedFontManager.Instance.CurrentFontSettings != null);
        ChangeFont();
        // Cleared so that a later ChangeFont or OnDestroy doesn't try to stop a finished
        // coroutine.
        waitingRoutine = null;
    }

    private Coroutine waitingRoutine;
}
