/*
 * Holds a dialogue key and label colour for an inspectable item and shows them through the scene's
 * CustomDialogueManager. Before the text is set, either this item's own settings or the default
 * inspect settings are applied.
 */
using Lanmevia;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class ItemInteractable : MonoBehaviour
{
    public string Key = string.Empty;
    public Color LabelColor = Color.white;

    public bool OverrideSettings;
    public DialogueManagerSettings Settings;

    CustomDialogueManager mDialogueManager;
    public CustomDialogueManager DialogueManager
    {
        get
        {
            // Found by GameObject name and cached; if no such object exists it stays null and is
            // searched for again on the next read.
            if (mDialogueManager == null && GameObject.Find("Custom Dialogue Manager"))
            {
                mDialogueManager = GameObject.Find("Custom Dialogue Manager").GetComponent<CustomDialogueManager>();
            }
            return mDialogueManager;
        }
    }

    public void SetDialogue()
    {
        SetDialogueSettings();
        DialogueManager.SetDialogueText(Key, LabelColor);
    }

    private void SetDialogueSettings()
    {
        if (OverrideSettings)
        {
            DialogueManagerSettingsManager.Instance.SetSettings(Settings);
        }
        else
        {
            DialogueManagerSettingsManager.Instance.SetDefaultInspectSettings();
        }
    }

    public bool HasKey() => !string.IsNullOrEmpty(Key);
}
