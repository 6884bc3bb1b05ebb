// Stand-in for the PixelCrushers localization layer (Localization, UILocalizationManager, TextTable, LocalizeUI,
// LocalizeTextMeshPro): the current language, and UI texts looked up in a small table from Data/dialogue.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using UnityEngine.Events;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>The current language code; empty means the default language.</summary>
    public static class Localization
    {
        private static string current = string.Empty;

        /// <summary>Setting another language refreshes the enabled localized UI texts.</summary>
        public static string language
        {
            get => current;
            set
            {
                if (current == value) return;
                current = value;
                LanguageChanged?.Invoke();
            }
        }

        internal static event Action LanguageChanged;
        public static string Language { get => language; set => language = value; }
        public static bool isDefaultLanguage => string.IsNullOrEmpty(language);
        public static bool IsDefaultLanguage => isDefaultLanguage;
    }
}

namespace PixelCrushers
{
    /// <summary>Localized UI texts: field name -> language code ("default" for the default language) -> text.</summary>
    public class TextTable
    {
        private readonly Dictionary<string, Dictionary<string, string>> fields = new Dictionary<string, Dictionary<string, string>>();

                /// <summary>The text for the language, else the default text, else the field name itself.</summary>
        internal string GetFieldTextForLanguage(string fieldName, string language)
        {
            if (fieldName == null || !fields.TryGetValue(fieldName, out var texts)) return fieldName;
            if (!string.IsNullOrEmpty(language) && texts.TryGetValue(language, out var text) && !string.IsNullOrEmpty(text)) return text;
            return texts.TryGetValue("default", out var fallback) ? fallback : fieldName;
        }

        /// <summary>Reads the "textTable" object of the shipped data file.</summary>
        internal static TextTable LoadFromFile(string path)
        {
            var table = new TextTable();
            if (!File.Exists(path)) return table;
            using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
            {
                if (!doc.RootElement.TryGetProperty("textTable", out var root) || root.ValueKind != JsonValueKind.Object) return table;
                foreach (var field in root.EnumerateObject())
                {
                    var texts = new Dictionary<string, string>();
                    foreach (var lang in field.Value.EnumerateObject()) texts[lang.Name] = lang.Value.GetString();
                    table.fields[field.Name] = texts;
                }
            }
            return table;
        }
    }

    /// <summary>Holds the UI text table and the current UI language.</summary>
    public class UILocalizationManager : MonoBehaviour
    {
        private static UILocalizationManager m_instance;

        public static UILocalizationManager instance
        {
            get
            {
                if (m_instance == null) m_instance = FindObjectOfType<UILocalizationManager>();
                if (m_instance == null) m_instance = new GameObject("UI Localization Manager").AddComponent<UILocalizationManager>();
                return m_instance;
            }
        }

        public string currentLanguagePlayerPrefsKey = "Language";
        public TextTable textTable;

        public string currentLanguage
        {
            get => DialogueSystem.Localization.language;
            set => DialogueSystem.Localization.language = value;
        }

        internal TextTable table => textTable ?? (textTable = TextTable.LoadFromFile(DialogueSystem.DialogueDatabase.DataFilePath));
    }

    /// <summary>
    /// Sets its object's Text/TMP text to the localized text of fieldName (the text itself when fieldName is blank), when
    /// enabled and again whenever the language changes. A text that a caller has put in since the last update is the new
    /// key, unless the caller has set fieldName too.
    /// </summary>
    public class LocalizeUI : MonoBehaviour
    {
        /// <summary>Project-added: raised (by the game) when the language changes.</summary>
        public static UnityEvent OnLanguageChanged = new UnityEvent();

        public string fieldName = string.Empty;
        public UnityEvent OnUpdateText = new UnityEvent();
        private string lastFieldName, lastText;

        protected virtual void OnEnable()
        {
            DialogueSystem.Localization.LanguageChanged += UpdateText;
            UpdateText();
        }

        protected virtual void OnDisable() => DialogueSystem.Localization.LanguageChanged -= UpdateText;

        public string GetLocalizedText(string fieldName)
        {
            var manager = UILocalizationManager.instance;
            return manager.table.GetFieldTextForLanguage(fieldName, manager.currentLanguage);
        }

        public virtual void UpdateText()
        {
            var tmp = GetComponent<TMPro.TMP_Text>();
            var text = GetComponent<UnityEngine.UI.Text>();
            var current = tmp != null ? tmp.text : text != null ? text.text : string.Empty;
            if (string.IsNullOrEmpty(fieldName) || (lastText != null && current != lastText && fieldName == lastFieldName)) fieldName = current;
            var localized = GetLocalizedText(fieldName);
            if (tmp != null) tmp.text = localized;
            if (text != null) text.text = localized;
            lastFieldName = fieldName;
            lastText = localized;
            OnUpdateText.Invoke();
        }

        /// <summary>With resetFieldName the current text becomes the key before it is localized.</summary>
        public void UpdateText(bool resetFieldName)
        {
            if (resetFieldName) ResetLocalizedFieldName();
            UpdateText();
        }

        /// <summary>Forgets fieldName (unless false is passed) so the next UpdateText takes the current text as its key.</summary>
        public void ResetLocalizedFieldName(bool clearFieldName = true)
        {
            if (clearFieldName) fieldName = string.Empty;
        }
    }
}

namespace PixelCrushers.DialogueSystem.TextMeshProSupport
{
    public class LocalizeTextMeshPro : LocalizeUI
    {
        /// <summary>Project-added: the localized text of a field name.</summary>
        public string GetTextUGUI(string fieldName) => GetLocalizedText(fieldName);
    }

    /// <summary>Bark UI: Bark(subtitle) shows the text on the object's TMP text for `duration` seconds.</summary>
    public class TextMeshProBarkUI : MonoBehaviour
    {
        public float duration = 4f;
        private float hideTime;

        public bool isPlaying { get; private set; }
        public bool IsPlaying => isPlaying;

        public void Bark(Subtitle subtitle)
        {
            var tmp = GetComponentInChildren<TMPro.TMP_Text>();
            if (tmp != null) tmp.text = subtitle.formattedText.text;
            isPlaying = true;
            hideTime = Time.time + duration;
        }

        private void Update()
        {
            if (!isPlaying || Time.time < hideTime) return;
            isPlaying = false;
            var tmp = GetComponentInChildren<TMPro.TMP_Text>();
            if (tmp != null) tmp.text = string.Empty;
        }
    }
}
