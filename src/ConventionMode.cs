/*
 * Provides developer hotkeys for convention builds through a persistent singleton: one combo
 * toggles convention mode, one ends the game with credits and one quits to the menu. Each KeyCombo
 * needs both modifiers held and fires on the frame its main key is released. The manager survives
 * scene loads and removes itself as a duplicate when the first scene in the build is loaded again.
 */
using Lanmevia;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class KeyCombo
{
    public KeyCode PrimaryModifier = KeyCode.LeftShift;
    public KeyCode SecondaryModifier = KeyCode.LeftShift;
    public KeyCode Key = KeyCode.C;

    public KeyCombo() { }
    public KeyCombo(KeyCode primaryModifier, KeyCode secondaryModifier, KeyCode key)
    {
        PrimaryModifier = primaryModifier;
        SecondaryModifier = secondaryModifier;
        Key = key;
    }

    public bool IsPressed => GetKey(PrimaryModifier) && GetKey(SecondaryModifier) && Input.GetKeyUp(Key);

    private bool GetKey(KeyCode code)
    {
        // KeyCode.None counts as held, so a combo can use fewer than two modifiers; setting both
        // modifiers to the same key needs only that one key.
        if (code == KeyCode.None) return true;
        return Input.GetKey(code);
    }
}

public class ConventionModeManager : Singleton<ConventionModeManager>
{
    public bool IsConventionMode = true;

    public KeyCombo PlayCreditsHotkey = new KeyCombo(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.C);
    public KeyCombo RestartToMenuHotkey = new KeyCombo(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.M);
    /// <summary>
    /// Here C acts as a modifier and M as the main key, so holding Ctrl and C and then releasing M
    /// toggles the mode.
    /// </summary>
    public KeyCombo ToggleConventionModeHotkey = new KeyCombo(KeyCode.LeftControl, KeyCode.C, KeyCode.M);

    private bool ListenForCreditsHotkey = true;
    private bool ListenForRestartHotkey = true;
    public bool ListenForHotkeysEnabled = true;

    private void OnEnable()
    {
        DontDestroyOnLoad(this);

        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
    }

    private void SceneManager_sceneLoaded(Scene arg0, LoadSceneMode arg1)
    {
        if (arg0.buildIndex == 0 && arg1 == LoadSceneMode.Single)
        {
            SceneManager.sceneLoaded -= SceneManager_sceneLoaded;
            // If another ConventionModeManager is found first, this copy destroys itself, leaving
            // a single instance.
            if (FindObjectOfType<ConventionModeManager>() != this) Destroy(gameObject);
        }
    }

    public void ListenForHotkeys()
    {
        if (ToggleConventionModeHotkey.IsPressed)
        {
            IsConventionMode = !IsConventionMode;
            Debug.Log("Convention mode " + (IsConventionMode ? "enabled" : "disabled"));
            // Returning here stops the other hotkeys from firing on the same frame as a toggle.
            return;
        }

        if (ListenForCreditsHotkey && PlayCreditsHotkey.IsPressed)
        {
            TriggerCredits();
        }

        if (ListenForRestartHotkey && RestartToMenuHotkey.IsPressed)
        {
            TriggerMenu();
        }
    }

    void Update()
    {
        // Hotkeys are only read in scenes after the first two in the build order.
        if (ListenForHotkeysEnabled && SceneManager.GetActiveScene().buildIndex > 1)
            ListenForHotkeys();
    }

    private void TriggerCredits()
    {
        if (SceneManager.GetActiveScene().buildIndex == 1) return;
        ListenForHotkeysEnabled = true;
        Singleton<GameManager>.Instance.EndGameWithCredits();
    }

    private void TriggerMenu()
    {
        if (SceneManager.GetActiveScene().buildIndex == 1) return;
        ListenForHotkeysEnabled = true;
        Singleton<GameManager>.Instance.QuitToMenu();
    }
}
