/*
 * Builds and runs the controls rebinding screen. On enable it groups the input manager's actions
 * by UserData into titled blocks, creates one RebindActionButton per action and wires wrap-around
 * navigation. It then snapshots the bindings through BindingsManager so they can be restored.
 * CloseMenu blocks on conflicts, then on missing minimum bindings, then asks to save if anything
 * changed; ConfirmSave and DiscardChanges commit or roll back and hide the window. Static flags
 * carry modification and reset state between these steps, and the "CustomBindings" preference
 * stores 1 for custom or 0 for default.
 */
using System.Collections.Generic;
using System.Linq;
using Lanmevia;
using InControl;
using PixelCrushers.DialogueSystem.TextMeshProSupport;
using PlayerPrefsWrapping;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ControlsRebindWindow : MonoBehaviour
{
    public GameObject prefabControlBlock;
    public GameObject prefabTitle;
    public GameObject prefabControlButton;

    public const string REBIND_TEXT_BIND = "Press a key to bind to \n<b>{0}</b>";
    public Color ColorConflict;
    public Transform ContainerControls;
    public ScrollRect ScrollRect;

    public Transform PopupRebind;
    public TextMeshProUGUI PopupRebindText;
    public TextMeshProUGUI PopupRebindRejectedText;

    public Transform PopupConfirmSave;
    public Transform PopupConfirmConflicts;
    public Transform PopupConfirmMinBindings;
    [Tooltip("Buttons at the bottom of the rebind screen. To be disabled when popup is active")]
    public Transform ButtonsBottom;

    [Tooltip("Image to indicate progress on cancel (button held down)")]
    public Image CancelImagePopupRebind;
    [Tooltip("Image to indicate progress on clear (button held down)")]
    public Image ClearImagePopupRebind;
    [Tooltip("Image to indicate progress on clear (button held down)")]
    public Image ResetImagePopupRebind;
    public Image ImageInputToRebind;
    public TextMeshProUGUI TextInputToRebind;

    public GameObject[] EnableOnClose;

    /// <summary>
    /// Maps a group title, the actions' UserData as text, to its actions; it is rebuilt each time
    /// the window opens or refreshes.
    /// </summary>
    private Dictionary<string, PlayerAction[]> playerActionGroups = new Dictionary<string, PlayerAction[]>();
    /// <summary>
    /// Uses the same keys, holding the buttons created for each group; CloseMenu, the Select
    /// methods and StopListeningForBinding walk it.
    /// </summary>
    public Dictionary<string, RebindActionButton[]> rebindButtons = new Dictionary<string, RebindActionButton[]>();
    /// <summary>
    /// Scratch list reused by CreateBlock; ToArray copies it out before the next block clears it.
    /// </summary>
    private List<RebindActionButton> tempButtons = new List<RebindActionButton>();
    /// <summary>
    /// Saved when a rebind prompt opens and put back when it closes, so the list returns to where
    /// the user was.
    /// </summary>
    private Vector2 lastRecordedScrollPosition;

    private BindingsManager _bindingsManager;
    /// <summary>
    /// Looked up on the InputManager's game object on first use and cached.
    /// </summary>
    private BindingsManager BindingsManager
    {
        get
        {
            if (_bindingsManager == null)
                _bindingsManager = Singleton<InputManager>.Instance.gameObject.GetComponent<BindingsManager>();
            return _bindingsManager;
        }
    }
    
    private PlayerActions PlayerInput => BindingsManager.PlayerInput;
    public static bool UserModifiedSettings;
    public static bool UserHasConflicts;
    public static bool HasResetToDefaultControls;
    public const string KEY_CUSTOM_BINDINGS = "CustomBindings";

    /// <summary>
    /// Order matters: groups must exist before CreateButtons, and the snapshot is taken before any
    /// edit, so DiscardChanges returns to the bindings as they were when the window opened.
    /// </summary>
    public void OnEnable()
    {
        UserModifiedSettings = false;
        UserHasConflicts = false;
        SettingsMenu.IsPopupOpen = true;
        CreateActionGroups();
        CreateButtons();
        RebindActionButton.OnDisablePrompt += OnDisablePrompt;
        RebindActionButton.OnEnablePrompt += OnEnablePrompt;
        RecordCurrentBindings();
    }

    void OnDisable()
    {
        RebindActionButton.OnDisablePrompt -= OnDisablePrompt;
        RebindActionButton.OnEnablePrompt -= OnEnablePrompt;
        // Disable destroys the generated rows and clears the dictionaries, so reopening always
        // rebuilds from the current bindings.
        Disable();
    }

    public void Disable()
    {
        SettingsMenu.IsPopupOpen = false;
        CleanObjects();
        foreach (var g in EnableOnClose)
        {
            g.SetActive(true);
        }
    }

    void CleanObjects()
    {
        foreach (Transform t in ContainerControls.transform)
            Destroy(t.gameObject);
        playerActionGroups.Clear();
        rebindButtons.Clear();
        tempButtons.Clear();
    }

    void OnDisablePrompt()
    {
        ScrollRect.normalizedPosition = lastRecordedScrollPosition;
    }

    void OnEnablePrompt()
    {
        lastRecordedScrollPosition = ScrollRect.normalizedPosition;
    }

    void RecordCurrentBindings()
    {
        BindingsManager.SaveSnapshot();
    }

    void RestoreCurrentBindings()
    {
        BindingsManager.RestoreSnapshot();
    }

    /// <summary>
    /// Rebuilds every row from the current bindings, then redraws each button's prompt for the last
    /// input type; used after a reset to defaults or a clear.
    /// </summary>
    public void RefreshWindow()
    {
        CleanObjects();
        SettingsMenu.IsPopupOpen = true;
        CreateActionGroups();
        CreateButtons();
        foreach (var pair in rebindButtons)
        foreach (var actionButton in pair.Value)
            actionButton.UpdateInputDisplay(ControllerImageLibrary.lastInputType);
    }

    /// <summary>
    /// Checks run in priority order and each stops at the first hit, selecting the offending row
    /// and showing its popup: conflicts first, then missing minimum bindings, then the
    /// unsaved-changes prompt. Only when none apply are this window and its parent hidden.
    /// </summary>
    public void CloseMenu()
    {
        foreach (var pair in rebindButtons)
        foreach (var actionButton in pair.Value)
            foreach (var button in actionButton.RebindButtons)
                if (button.HasConflictKeyboard || button.HasConflictDevice)
                {
                    SetSelected(actionButton.Button.gameObject);
                    UserHasConflicts = true;
                    ShowPopupConfirmConflicts();
                    return;
                }

        UserHasConflicts = false;

        foreach (var pair in rebindButtons)
        foreach (var actionButton in pair.Value)
            if (!actionButton.HasMinimumBindings())
            {
                SetSelected(actionButton.Button.gameObject);
                UserHasConflicts = true;
                ShowPopupMissingBindings();
                return;
            }

        if (UserModifiedSettings)
        {
            ShowPopupConfirmSave();
            return;
        }

        transform.parent.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    void SetSelected(GameObject obj)
    {
        // Clearing the selection first makes the EventSystem treat the next call as a fresh
        // selection even if the object was already selected.
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(obj);
    }

    void ShowPopupMissingBindings()
    {
        Debug.Log("Action(s) missing bindings. Showing popup.");
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(PopupConfirmMinBindings.gameObject);
        PopupConfirmMinBindings.gameObject.SetActive(true);
    }

    void ShowPopupConfirmConflicts()
    {
        Debug.Log("Conflicts unresolved. Showing popup.");
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(PopupConfirmConflicts.gameObject);
        PopupConfirmConflicts.gameObject.SetActive(true);
    }

    /// <summary>
    /// Selects the row owning the first conflicting rebind button, in dictionary enumeration order.
    /// </summary>
    void SelectFirstConflict()
    {
        foreach (var button in rebindButtons.Values.SelectMany(buttons => buttons))
        foreach (var rebindButton in button.RebindButtons)
            if (rebindButton.HasConflictKeyboard || rebindButton.HasConflictDevice)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(button.gameObject);
                return;
            }
    }

    void SelectFirstMissingBinding()
    {
        foreach (var button in rebindButtons.Values.SelectMany(buttons => buttons))
            if (button.HasMissingBindings)
            {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(button.gameObject);
                return;
            }
    }

    void ShowPopupConfirmSave()
    {
        PopupConfirmSave.gameObject.SetActive(true);
        ButtonsBottom.gameObject.SetActive(false);
    }

    /// <summary>
    /// Saves, then ResetModifiedState hides the window. After a reset to defaults the preference is
    /// set to 0 and the bindings are reloaded; otherwise it is set to 1. The reset flag is cleared
    /// either way.
    /// </summary>
    public void ConfirmSave()
    {
        BindingsManager.SaveAndUpdateBindings();
        ResetModifiedState();
        ButtonsBottom.gameObject.SetActive(true);
        
        if (HasResetToDefaultControls == false)
            SaveModifiedState(1);
        else
        {
            SaveModifiedState(0);
            BindingsManager.LoadBindings();
        }
        
        HasResetToDefaultControls = false;
    }

    public void ConfirmConflicts()
    {
        SelectFirstConflict();
    }

    public void ConfirmMinBindings()
    {
        SelectFirstMissingBinding();
    }

    /// <summary>
    /// Writes the custom-bindings flag and notifies listeners such as DisplayControlRebindingState,
    /// which shows [custom] for any nonzero value.
    /// </summary>
    void SaveModifiedState(int state)
    {
        PlayerPrefsWrapper.SetInt(KEY_CUSTOM_BINDINGS, state);
        SetPlayerPrefs.InvokeOnSettingsChanged(KEY_CUSTOM_BINDINGS);
    }

    /// <summary>
    /// Rolls back to the snapshot taken on enable and hides the window; the preference value is
    /// left unchanged, but listeners are still told to re-read it.
    /// </summary>
    public void DiscardChanges()
    {
        HasResetToDefaultControls = false;
        RestoreCurrentBindings();
        ButtonsBottom.gameObject.SetActive(true);
        ResetModifiedState();
        
        SetPlayerPrefs.InvokeOnSettingsChanged(KEY_CUSTOM_BINDINGS);
    }

    /// <summary>
    /// If no action set has a stored "Bindings " plus set-name entry, the bindings fall back to
    /// defaults and are marked default. Otherwise the stored bindings are loaded and marked custom,
    /// unless a reset to defaults is pending.
    /// </summary>
    void RestoreSavedSettings()
    {
        var anyBindingsFound = false;

        foreach (var actionSet in Singleton<InputManager>.Instance.ActionSets)
        {
            if (PlayerPrefsWrapper.HasKey("Bindings " + actionSet.SetName)) anyBindingsFound = true;
        }

        if (!anyBindingsFound)
        {
            Singleton<InputManager>.Instance.ResetToDefault();
            SaveModifiedState(0);
            return;
        }

        BindingsManager.LoadBindings();

        if (HasResetToDefaultControls == false)
            SaveModifiedState(1);
        else
            SaveModifiedState(0);
    }

    /// <summary>
    /// Resetting marks the settings as modified, so the next CloseMenu shows the save prompt;
    /// ConfirmSave then records the defaults as 0.
    /// </summary>
    public void ResetBindingsToDefault()
    {
        RestoreDefaultSettings();
        HasResetToDefaultControls = true;
        RefreshWindow();
    }

    public void ClearBindings()
    {
        ClearSettings();
        RefreshWindow();
    }

    void ClearSettings()
    {
        Debug.Log("Clear all controls");
    }

    void RestoreDefaultSettings()
    {
        Singleton<InputManager>.Instance.ResetToDefault();
        UserModifiedSettings = true;
        UserHasConflicts = false;
        HasResetToDefaultControls = true;
    }

    /// <summary>
    /// Clears both flags and hides this window and its parent.
    /// </summary>
    void ResetModifiedState()
    {
        UserModifiedSettings = false;
        UserHasConflicts = false;
        transform.parent.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Actions are grouped by UserData within each action set. A group is skipped if its UserData
    /// is null or its first action's DisplayIndex is 0 or less. Groups with the same UserData text
    /// in different sets are merged, appending later sets' actions; e.g. two "Driving" actions in
    /// one set and one in another give a three-action "Driving" group.
    /// </summary>
    void CreateActionGroups()
    {
        playerActionGroups.Clear();
        foreach (var actionSet in Singleton<InputManager>.Instance.ActionSets)
        {
            var list = actionSet.Actions
                .GroupBy(x => x.UserData)
                .Select(x => x.ToList()).ToList();
            foreach (var action in list)
            {
                // Only the group's first action is checked; the other actions in the group are not
                // filtered one by one.
                if (action[0].UserData == null)
                {
                    continue;
                }

                if (action[0].DisplayIndex <= 0)
                {
                    continue;
                }

                if (playerActionGroups.ContainsKey(action[0].UserData.ToString()))
                {
                    var newList = playerActionGroups[action[0].UserData.ToString()].ToList();
                    newList.AddRange(action.ToArray());
                    playerActionGroups[action[0].UserData.ToString()] = newList.ToArray();
                }
                else
                {
                    playerActionGroups.Add(action[0].UserData.ToString(), action.ToArray());
                }
            }
        }
    }

    /// <summary>
    /// Blocks are ordered by the DisplayIndex of each group's first action, and index 0 marks the
    /// first block for initial selection. rebindButtons.Add throws on a duplicate key, so the
    /// dictionary must be cleared, as CleanObjects does, before this runs.
    /// </summary>
    public void CreateButtons()
    {
        var index = 0;
        foreach (var entry in playerActionGroups.OrderBy(entry => entry.Value[0].DisplayIndex))
        {
            rebindButtons.Add(entry.Key, CreateBlock(entry.Key, entry.Value, index));
            index++;
        }

        SetButtonNavigation();
    }

    /// <summary>
    /// Gives each row explicit up and down links that wrap: row 0 goes up to the last row and the
    /// last row goes down to row 0. With three rows, row 1 links up to row 0 and down to row 2. All
    /// three buttons in a row point at the neighbours' main Button, and each row needs at least two
    /// RebindButtons.
    /// </summary>
    private void SetButtonNavigation()
    {
        var actionButtons = ContainerControls.transform.GetComponentsInChildren<RebindActionButton>();

        for (var i = 0; i < actionButtons.Length; i++)
        {
            // Navigation is a struct, so each value is copied, edited and assigned back below.
            var buttonNav = actionButtons[i].Button.navigation;
            var rebindButton1Nav = actionButtons[i].RebindButtons[0].Button.navigation;
            var rebindButton2Nav = actionButtons[i].RebindButtons[1].Button.navigation;
            {
                buttonNav.mode = Navigation.Mode.Explicit;
                buttonNav.selectOnUp = i == 0 ? actionButtons[actionButtons.Length - 1].Button : actionButtons[i - 1].Button;
                rebindButton1Nav.selectOnUp = i == 0 ? actionButtons[actionButtons.Length - 1].Button : actionButtons[i - 1].Button;
                rebindButton2Nav.selectOnUp = i == 0 ? actionButtons[actionButtons.Length - 1].Button : actionButtons[i - 1].Button;
                
                buttonNav.selectOnDown = i == actionButtons.Length - 1 ? actionButtons[0].Button : actionButtons[i + 1].Button;
                rebindButton1Nav.selectOnDown = i == actionButtons.Length - 1 ? actionButtons[0].Button : actionButtons[i + 1].Button;
                rebindButton2Nav.selectOnDown = i == actionButtons.Length - 1 ? actionButtons[0].Button : actionButtons[i + 1].Button;
                
                actionButtons[i].Button.navigation = buttonNav;
                actionButtons[i].RebindButtons[0].Button.navigation = rebindButton1Nav;
                actionButtons[i].RebindButtons[1].Button.navigation = rebindButton2Nav;
            }
        }
    }

    /// <summary>
    /// Closes every row's prompt and stops any pending listen, so no input is captured as a binding
    /// after leaving.
    /// </summary>
    public void StopListeningForBinding()
    {
        foreach (var buttanGroup in rebindButtons)
        {
            buttanGroup.Value[0].DisableRebindPrompt();
            if (buttanGroup.Value[0].Action.IsListeningForBinding) buttanGroup.Value[0].Action.StopListeningForBinding();
            foreach (var button in buttanGroup.Value)
            {
                button.DisableRebindPrompt();
                button.Action.StopListeningForBinding();
            }
        }
    }

    /// <summary>
    /// Creates one block: the title, then one button per action in the given order. Each button is
    /// wired to the shared popup, progress images and input display widgets before it first draws
    /// its label and prompt.
    /// </summary>
    public RebindActionButton[] CreateBlock(string title, PlayerAction[] actions, int index)
    {
        tempButtons.Clear();
        var block = Instantiate(prefabControlBlock);
        block.transform.SetParent(ContainerControls, false);
        SetControlBlockTitle(block.transform, title);
        for (var i = 0; i < actions.Length; i++)
        {
            var actionButton = Instantiate(prefabControlButton);
            actionButton.transform.SetParent(block.transform, false);
            actionButton.transform.SetAsLastSibling();
            var button = actionButton.GetComponent<RebindActionButton>();
            button.Init(PopupRebind, PopupRebindText, PopupRebindRejectedText, ButtonsBottom, actions[i].Name, actions[i], ColorConflict);
            button.RegisterWindow(this);
            button.RegisterCancelButton(CancelImagePopupRebind);
            button.RegisterClearButton(ClearImagePopupRebind);
            button.RegisterResetButton(ResetImagePopupRebind);
            button.RegisterInputImage(ImageInputToRebind);
            button.RegisterInputTextComponent(TextInputToRebind);
            button.UpdateLabel();
            button.UpdateInputDisplay();
            // The very first button in the window gets the selection helpers and focus, so
            // controller navigation has a starting point.
            if (index == 0 && i == 0)
            {
                button.gameObject.AddComponent<SetSelectedObject>();
                button.gameObject.AddComponent<ForceSelection>();
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(button.gameObject);
            }

            tempButtons.Add(button);
        }

        return tempButtons.ToArray();
    }

    /// <summary>
    /// Sets the raw group title first, then has the localizer update the text.
    /// </summary>
    void SetControlBlockTitle(Transform parent, string title)
    {
        var titleObj = Instantiate(prefabTitle);
        titleObj.transform.SetParent(parent, false);
        titleObj.GetComponent<TextMeshProUGUI>().text = title;
        titleObj.GetComponent<LocalizeTextMeshPro>().UpdateText();
    }
}
