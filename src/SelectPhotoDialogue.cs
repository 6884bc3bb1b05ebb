/*
 * Shows the player's photos as a horizontal carousel during a conversation, either just for
 * viewing (ShowPhotos) or for choosing one (StartPhotoSelection); both are exposed to Dialogue
 * System Lua while the component is enabled. Opening builds one UI card per photo from a Lua photo
 * count, requests each card's sprite from save data, and lays the cards out around the selected
 * index. Update then reads left and right input to move the selection with an eased animation, one
 * step per switchingPhotoDelay, and Interact closes the view. The static flags tell other code
 * which mode is active, and closing in selection mode writes the chosen photo back to Lua.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lanmevia;
using InControl;
using PixelCrushers.DialogueSystem;
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class SelectPhotoDialogue : MonoBehaviour
{
    /// <summary>
    /// Dialogue System Lua variable that gives how many photo cards FillOptions builds.
    /// </summary>
    private const string CURRENT_FOTO_KEY = "MeredithWeiss.CurrentPhoto";
    private const string MAX_FOTO_KEY = "MeredithWeiss.MaxPhoto";
    private const string CURRENT_ROLL_KEY = "MeredithWeiss.CurrentRoll";
    /// <summary>
    /// Lua variable that receives the 1-based index of the photo chosen in selection mode.
    /// </summary>
    private const string SELECTED_PHOTO_KEY = "MeredithWeiss.SelectedPhoto";

    [FormerlySerializedAs("InterfaceParcelPrefab")]
    [SerializeField]
    private GameObject interfaceParcelPrefab;

    [SerializeField]
    private GameObject uiHolder;

    [SerializeField]
    private GameObject selectTooltip;

    [SerializeField]
    private GameObject continueTooltip;

    [SerializeField]
    private GameObject blurPostProcessing;

    [SerializeField]
    private Transform contentParent;

    [FormerlySerializedAs("ArrowLeft")]
    [SerializeField]
    private GameObject arrowLeft;

    [FormerlySerializedAs("ArrowRight")]
    [SerializeField]
    private GameObject arrowRight;

    /// <summary>
    /// UI open and can select photo with input.
    /// </summary>
    public static bool IsSelectingPhoto = false;


    /// <summary>
    /// UI is open but player cannot scroll over photographs.
    /// </summary>
    public static bool IsShowingPhoto = false;

    private ReadOnlyCollection<BindingSource> storedSkipDialogueBinding;


    /// <summary>
    /// Index of the centred card; it is reset to 0 each time the view opens.
    /// </summary>
    private int selected = 0;

    /// <summary>
    /// Card that was selected before the last step, used as the starting layout of the eased move;
    /// -1 before any step.
    /// </summary>
    private int previousSelected = -1;

    private List<GameObject> interfacePhotographs = new List<GameObject>();

    [SerializeField]
    private float baseScaleMultiplier = 0.75f;

    [SerializeField]
    private float selectedScale = 1f;

    private bool hasFilledPhotos = false;

    /// <summary>
    /// False while a step's cool-down runs; IncrementLerped refuses to move until SwitchDelay sets
    /// it back to true.
    /// </summary>
    private bool readyForSwitch = true;

    [SerializeField]
    private EasingFunctions.EaseFunction easingFunction = EasingFunctions.EaseFunction.CubicEaseInOutLong;

    /// <summary>
    /// Spacing between neighbouring cards: each card sits at this offset times its distance from
    /// the selected index.
    /// </summary>
    [SerializeField]
    private Vector3 positionOffset;

    [SerializeField]
    private float switchingPhotoDelay = .5f;

    /// <summary>
    /// Scale of an unselected card, taken from a built card's scale times baseScaleMultiplier in
    /// FillOptions.
    /// </summary>
    private Vector3 baseScale;
    /// <summary>
    /// Lua functions are registered here and removed in OnDisable, so dialogue can call ShowPhotos
    /// or PickPhoto only while this component is enabled.
    /// </summary>
    private void OnEnable()
    {
        CheckArrows();
        RegisterLuaFunctions();
    }

    private void OnDisable()
    {
        UnregisterLuaFunctions();
    }

    private void RegisterLuaFunctions()
    {
        Lua.RegisterFunction("ShowPhotos", this, SymbolExtensions.GetMethodInfo(() => ShowPhotos()));
        Lua.RegisterFunction("PickPhoto", this, SymbolExtensions.GetMethodInfo(() => StartPhotoSelection()));
    }

    private void UnregisterLuaFunctions()
    {
        Lua.UnregisterFunction("ShowPhotos");
        Lua.UnregisterFunction("PickPhoto");
    }

    /// <summary>
    /// View-only mode: Update still moves the selection, but nothing is written back to Lua on
    /// close, and the continue tooltip is shown instead of the select one.
    /// </summary>
    public void ShowPhotos()
    {
        selected = 0;
        IsShowingPhoto = true;
        FillOptions();

        uiHolder.SetActive(true);
        continueTooltip.SetActive(true);
        blurPostProcessing.SetActive(true);
    }

    public void StartPhotoSelection()
    {
        selected = 0;
        IsSelectingPhoto = true;

        // Turns off InControl cancel input for the dialogue so pressing cancel while choosing does
        // not cancel the current subtitle; FinishSelection restores it from the saved preference.
        DialogueManager.instance.displaySettings.inputSettings.cancel.useInControlSupport = false;


        FillOptions();

        uiHolder.SetActive(true);
        selectTooltip.SetActive(true);

        blurPostProcessing.SetActive(true);
    }

    private void FinishSelection()
    {
        // Moves the conversation past the subtitle that was waiting on the carousel, then hides
        // the carousel, its tooltips and the blur.
        DialogueManager.instance.conversationView.OnCancelSubtitle();
        uiHolder.SetActive(false);

        selectTooltip.SetActive(false);
        continueTooltip.SetActive(false);

        blurPostProcessing.SetActive(false);

        if (IsSelectingPhoto)
        {
            // selected is 0-based and the Lua variable is 1-based: choosing the third card stores
            // 3.
            DialogueLua.SetVariable(SELECTED_PHOTO_KEY, selected + 1);
        }

        IsSelectingPhoto = false;

        // Restores cancel input to the player's SkipDialogueButton preference (1 enables it); this
        // runs in both modes.
        DialogueManager.instance.displaySettings.inputSettings.cancel.useInControlSupport = PlayerPrefsWrapper.GetInt("SkipDialogueButton", 0) == 1;

        IsShowingPhoto = false;
    }

    /// <summary>
    /// Rebuilds the cards from scratch; earlier cards are destroyed first so reopening does not
    /// stack duplicates.
    /// </summary>
    private void FillOptions()
    {
        if (hasFilledPhotos)
        {
            return;
        }

        foreach (GameObject go in interfacePhotographs)
        {
            Destroy(go);
        }

        interfacePhotographs.Clear();

        GameObject inst = null;

        // The count is read from Lua on each loop check; a count of 0 builds no cards and leaves
        // baseScale unchanged.
        for (int i = 0; i < DialogueLua.GetVariable(CURRENT_FOTO_KEY).AsInt; i++)
        {
            inst = Instantiate(interfaceParcelPrefab, contentParent);

            inst.SetActive(true);
            inst.transform.position = Vector3.zero;

            inst.transform.localPosition = new Vector3(0, 0, -.1f);

            interfacePhotographs.Add(inst);
        }

        // Sprites are requested in a second pass, once the list is complete, so each callback's
        // index points at an existing card.
        for (int i = 0; i < interfacePhotographs.Count; i++)
        {
            GetPhotoSprite(i);
        }

        if (inst != null)
        {
            // The last card stands in for all of them, since every card comes from the same
            // prefab.
            baseScale = inst.transform.localScale * baseScaleMultiplier;
        }

        SetPositions();
    }

    /// <summary>
    /// Uses the current save's data when it has a timestamp, otherwise the loaded save's; the
    /// callback sets the Image on the card's child named Photo whenever the sprite arrives.
    /// </summary>
    private void GetPhotoSprite(int index = 0)
    {
        DataManager.RequestPhotoSprite(string.IsNullOrEmpty(DataManager.CurrentSave.SaveData.Timestamp) ? DataManager.CurrentLoad.SaveData : DataManager.CurrentSave.SaveData, 0, index,
            (sprite) =>
            {
                interfacePhotographs[index].transform.FindRecursive("Photo").GetComponent<Image>().sprite = sprite;
            });
    }

    private void SetPositions()
    {
        SetPositions(1f);
    }

    /// <summary>
    /// Places each card between its layout for previousSelected (t = 0) and for selected (t = 1)
    /// through easingFunction. Example: positionOffset (200,0,0) and a step from 1 to 2 moves card
    /// 3 from 400 to 200 and card 2 from 200 to 0, while card 2 grows to baseScale times
    /// selectedScale and card 1 shrinks back.
    /// </summary>
    private void SetPositions(float t)
    {
        for (int i = 0; i < interfacePhotographs.Count; i++)
        {
            int j = i - previousSelected;
            int k = i - selected;

            Vector3 prev = positionOffset * j;
            Vector3 current = positionOffset * k;

            interfacePhotographs[i].transform.localPosition = prev.Ease(current, t, easingFunction);

            Vector3 prevScale = i == previousSelected ? baseScale * selectedScale : baseScale;
            Vector3 currentScale = i == selected ? baseScale * selectedScale : baseScale;
            interfacePhotographs[i].transform.localScale = prevScale.Ease(currentScale, t, easingFunction);

            if (i == selected && t > .5f)
            {
                // Past the halfway point the newly selected card becomes the last sibling, so
                // under a UI canvas it draws over its neighbours.
                interfacePhotographs[i].transform.SetAsLastSibling();
            }
        }
    }

    /// <summary>
    /// Animates one step over switchingPhotoDelay in unscaled time, so it also runs while timeScale
    /// is 0, then snaps to the final layout at t = 1.
    /// </summary>
    private IEnumerator LerpPositions()
    {
        float elapsedTime = 0f;

        while (elapsedTime < switchingPhotoDelay)
        {
            SetPositions(elapsedTime / switchingPhotoDelay);
            elapsedTime += Time.unscaledDeltaTime;
            yield return null;
        }

        SetPositions();
    }
    private void Update()
    {
        if (IsSelectingPhoto || IsShowingPhoto)
        {
            if(readyForSwitch)
            {
                // The controls are cast to InControl's OneAxisInputControl and read as booleans
                // for their pressed state, so holding a direction repeats a step every
                // switchingPhotoDelay. If right and left are held together, right wins, because
                // its coroutine clears readyForSwitch before the left check runs.
                if ((InControl.OneAxisInputControl)InputManager.Instance.PlayerInput.VehiclePlayerActions.SteerAxisRight ||
                    (InControl.OneAxisInputControl)InputManager.Instance.PlayerInput.InventoryPlayerActions.InventoryTabRight)
                {
                    StartCoroutine(SwitchDelay(false));
                }

                if ((InControl.OneAxisInputControl)InputManager.Instance.PlayerInput.VehiclePlayerActions.SteerAxisLeft ||
                    (InControl.OneAxisInputControl)InputManager.Instance.PlayerInput.InventoryPlayerActions.InventoryTabLeft)
                {
                    StartCoroutine(SwitchDelay(true));
                }
            }

            // Interact closes the carousel in either mode.
            if (InputManager.Instance.PlayerInput.Interact.WasPressed)
            {
                FinishSelection();
            }
        }
    }

    /// <summary>
    /// The step is taken before readyForSwitch is cleared, because IncrementLerped ignores calls
    /// while it is false.
    /// </summary>
    private IEnumerator SwitchDelay(bool previous)
    {
        if(previous)
        {
            Previous();
        }
        else
        {
            Next();
        }

        readyForSwitch = false;

        yield return new WaitForSecondsRealtime(switchingPhotoDelay);

        readyForSwitch = true;
    }

    public void Next()
    {
        IncrementLerped(1);
    }

    public void Previous()
    {
        IncrementLerped(-1);
    }

    private void Increment(int inc = 1)
    {
        previousSelected = selected;

        selected = Mathf.Clamp(selected + inc, 0, interfacePhotographs.Count - 1);

        CheckArrows();

        if (previousSelected != selected)
        {
            SetPositions();
        }
    }

    /// <summary>
    /// Clamps to the card range, so stepping past either end leaves the selection unchanged and
    /// starts no animation.
    /// </summary>
    private void IncrementLerped(int inc = 1)
    {
        if(!readyForSwitch)
        {
            return;
        }

        previousSelected = selected;

        selected = Mathf.Clamp(selected + inc, 0, interfacePhotographs.Count - 1);

        CheckArrows();

        if (previousSelected != selected)
        {
            StartCoroutine(LerpPositions()); 
        }
    }

    /// <summary>
    /// Hides the left arrow on the first card and the right arrow on the last.
    /// </summary>
    private void CheckArrows()
    {
        if(selected == 0)
        {
            arrowLeft.SetActive(false);
        }
        else
        {
            arrowLeft.SetActive(true);
        }

        if (selected == interfacePhotographs.Count - 1)
        {
            arrowRight.SetActive(false);
        }
        else
        {
            arrowRight.SetActive(true);
        }
    }
}
