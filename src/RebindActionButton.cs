/*
 * Drives one row of a controls-rebinding menu: a button for a single PlayerAction plus several
 * slot buttons (RebindSourceButton), each showing one binding as a sprite or label for the current
 * input family (controller versus keyboard and mouse). Init and the Register* methods wire in the
 * shared popup widgets; clicking a slot calls EnableRebindPrompt, which opens the popup and starts
 * InControl listening. While listening, Update tracks hold-to-cancel, hold-to-clear and
 * hold-to-reset timers, and the ListenOptions callbacks finish the rebind. UpdateInputDisplay
 * redraws every slot from Action.Bindings. Conflict and missing-binding state lives on the slots,
 * in HasMissingBindings and in static ControlsRebindWindow flags.
 */
using System;
using System.Collections.Generic;
using InControl;
using TMPro;
using PixelCrushers.DialogueSystem.TextMeshProSupport;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class RebindActionButton : MonoBehaviour
{
	/// <summary>
	/// Scratch list reused by OnBindingRejected; it is cleared at the start of each rejection so
	/// only the current source's owners are listed.
	/// </summary>
	private List<PlayerAction> actionsWithBinding = new List<PlayerAction>();
	private string actionName;
	/// <summary>
	/// Popup root shared with other rows; shown by EnableRebindPrompt and hidden by
	/// DisableRebindPrompt, always swapped with buttonsBottom.
	/// </summary>
	private Transform popupRebind;
	private TextMeshProUGUI popupRebindText;
	private TextMeshProUGUI popupRebindRejectedText;
	private Transform buttonsBottom;
	/// <summary>
	/// The cancel, clear and reset images are radial fill bars whose fillAmount shows hold progress
	/// from 0 to 1; they are set through the Register* methods, not Init.
	/// </summary>
	private Image cancelImage;
	private Image clearImage;
	private Image resetImage;
	private Image inputImage;
	private TextMeshProUGUI inputText;
	/// <summary>
	/// Cached lazily by the Localization property below, because LabelName is only assigned from
	/// the inspector.
	/// </summary>
	private LocalizeTextMeshPro _localization;
	public TextMeshProUGUI LabelName;
	public RebindSourceButton[] RebindButtons;
	/// <summary>
	/// Looks up the LocalizeTextMeshPro on LabelName on first use and caches it; it may stay null,
	/// so callers check it before use.
	/// </summary>
	private LocalizeTextMeshPro Localization	{
		get
		{
			if (_localization == null)
			{
				_localization = LabelName.gameObject.GetComponent<LocalizeTextMeshPro>();
			}

			return _localization;
		}
	}
	/// <summary>
	/// Raised around the popup's lifetime; the events are static, so a subscriber hears every row's
	/// prompt opening and closing.
	/// </summary>
	public delegate void EventPrompt();

	public static event EventPrompt OnDisablePrompt;
	public static event EventPrompt OnEnablePrompt;

	/// <summary>
	/// The InControl action this row edits; assigned once in Init and read by nearly every method,
	/// so Init must run first.
	/// </summary>
	public PlayerAction Action { get; private set; }

	/// <summary>
	/// Sprite lookup key last built by EnableRebindPrompt or ShowImage; it is reset to empty each
	/// time the prompt opens.
	/// </summary>
	private string currentImageKey = string.Empty;

	/// <summary>
	/// Input family the row is drawn for. A mouse type is stored as KeyBindingSource in most paths,
	/// so keyboard and mouse share one family.
	/// </summary>
	private BindingSourceType lastInputType;

	/// <summary>
	/// Seconds the matching hold input has been held this press; each counter returns to 0 when the
	/// input is released or its action fires.
	/// </summary>
	private float currentPressCountCancel = 0;
	private float currentPressCountClear = 0;
	private float currentPressCountReset = 0;

	private const float CANCEL_HOLD_SECONDS = 1.0f;
	private const float CLEAR_HOLD_SECONDS = 1.0f;
	private const float RESET_HOLD_SECONDS = 1.0f;

	/// <summary>
	/// Per-frame gates for Update; ListenForBinding sets them when the prompt opens and ResetFlags
	/// clears all three.
	/// </summary>
	private bool listenForBindingCancel = false;
	private bool listenForBindingClear  = false;
	private bool listenForBindingReset  = false;

	/// <summary>
	/// Set by hold-to-cancel and hold-to-reset so LateUpdate redraws the slots once after this
	/// frame's Update work is done.
	/// </summary>
	private bool shouldUpdateUI = false;

	/// <summary>
	/// Binding the open prompt replaces, or null when the prompt adds a new binding; hold-to-clear
	/// removes this binding.
	/// </summary>
	private BindingSource currentListeningBinding;
    /// <summary>
    /// Colour sets for slot buttons; Init copies both from the first slot's current colours and
    /// sets only the conflict set's normalColor.
    /// </summary>
    public UnityEngine.UI.ColorBlock normalTransition;
    public UnityEngine.UI.ColorBlock conflictingTransition;
    public const string LABEL_NONE = "None";
    /// <summary>
    /// True when the current family has fewer bindings than the action's minimum; recomputed
    /// through HasMinimumBindings while slots redraw.
    /// </summary>
    public bool HasMissingBindings = false;

    /// <summary>
    /// Lazily fetches the required Button component, so the property works before Init has run.
    /// </summary>
    public Button Button {
	    get {
	        if (_button == null)
	        {
	            _button = GetComponent<Button>();
	        }

	        return _button;
	    }
	}

	private ControlsRebindWindow RebindWindow;

	private Button _button;
	/// <summary>
	/// Slot the prompt was last opened from; OnBindingAdded uses it to pick which conflicting
	/// controller slot takes the new binding.
	/// </summary>
	private RebindSourceButton lastUsedButton;
	/// <summary>
	/// Must run before any other method here: it stores the popup references and the action, tags
	/// the GameObject name with the action name, and subscribes to device changes and duplicate
	/// unsetting. RemoveListeners undoes the subscriptions.
	/// </summary>
	public void Init(Transform popup, TextMeshProUGUI popupText, TextMeshProUGUI rejectedText, Transform buttons, string actionName, PlayerAction action,
		Color conflictColor)
	{
		popupRebind         = popup;
		popupRebindText     = popupText;
		popupRebindRejectedText = rejectedText;
		buttonsBottom       = buttons;
		Action              = action;
		this.actionName = actionName;
		name += " - " + actionName;

		// Fetched here directly because Init can run before anything has touched the Button
		// property.
		if(_button == null)
		{
			_button = GetComponent<Button>();
		}
		_button.onClick.AddListener(EnableRebindPrompt);

		InputTypeBroadcaster.Instance.LastInputTypeChanged += OnActiveDeviceChanged;
		PlayerAction.OnUnsetDuplicateBinding               += OnUnsetDuplicateBinding;

		// Colour sets are taken only when the first slot exists; otherwise they keep their
		// inspector values.
		if (RebindButtons != null && RebindButtons[0] != null)
		{
			normalTransition              = RebindButtons[0].Button.colors;
			conflictingTransition         = RebindButtons[0].Button.colors;
			conflictingTransition.normalColor = conflictColor;
		}

		// Starts in the library's current family when one is known; otherwise lastInputType keeps
		// its default value.
		if (ControllerImageLibrary.lastInputType != BindingSourceType.None)
  		{
  			lastInputType = ControllerImageLibrary.lastInputType;
		}
	}

	/// <summary>
	/// Listen-option callbacks go first, then the button, device and duplicate subscriptions, so
	/// nothing calls into this row after it is destroyed.
	/// </summary>
	private void OnDestroy()
	{
		ClearEvents();
		RemoveListeners();
	}

	/// <summary>
	/// Skipped while the game is quitting or no InputManager exists, so teardown does not touch
	/// singletons that may already be gone.
	/// </summary>
	public void RemoveListeners()
	{
		if (GameManager.applicationIsQuitting || !InputManager.HasInstance)
		{
			return;
		}
		Button.onClick.RemoveListener(EnableRebindPrompt);
		if(InputTypeBroadcaster.HasInstance && !InputTypeBroadcaster.applicationIsQuitting)
		{
			InputTypeBroadcaster.Instance.LastInputTypeChanged -= OnActiveDeviceChanged;
		}
		PlayerAction.OnUnsetDuplicateBinding               -= OnUnsetDuplicateBinding;

        foreach(RebindSourceButton button in RebindButtons) button.Button.onClick.RemoveAllListeners();
	}

	/// <summary>
	/// Called through a static event for every action; only this row's action is handled. The slot
	/// holding the unset source records it as a device or keyboard conflict, the row is redrawn,
	/// and the global conflict flag is raised.
	/// </summary>
	private void OnUnsetDuplicateBinding(PlayerAction action, BindingSource source)
	{
        if(action == Action)
		{
            if(lastInputType == BindingSourceType.DeviceBindingSource) {
                DeviceBindingSource device = (source as DeviceBindingSource);
                Debug.Log("Unset binding: " + action.Name + ": " + device.Control.ToString(), gameObject);
			}
			else {
                Debug.Log("Unset binding: " + action.Name + ": " + source.Name, gameObject);
			}

            foreach(RebindSourceButton button in RebindButtons) {
                if(button.Binding == source) {
                    // Device conflict only when both this row and the action last used a
                    // controller; every other case is stored as a keyboard conflict.
                    if(lastInputType == action.LastInputType && lastInputType == BindingSourceType.DeviceBindingSource) button.ConflictBindingDevice = source;
                    else button.ConflictBindingKeyboard = source;
                    UpdateInputDisplay();
                    // Applied after the redraw so the conflict colour is what the slot ends up
                    // showing.
                    button.Button.colors = conflictingTransition;
                }
            }
            ControlsRebindWindow.UserHasConflicts = true;
        }
	}

    /// <summary>
    /// Reacts only when the player crosses between controller and keyboard/mouse. Any open prompt
    /// is cancelled, listen options switch family, the window menu is closed, and the new family is
    /// stored.
    /// </summary>
    private void OnActiveDeviceChanged(BindingSourceType type)
	{
		//Obsolete unknown type
		if (type == BindingSourceType.None || type == BindingSourceType.UnknownDeviceBindingSource)
		{
			// None and unknown-device changes are ignored, so the row keeps its current family.
			return;
		}

		//From device to non device
		if ((lastInputType == BindingSourceType.DeviceBindingSource && type != BindingSourceType.DeviceBindingSource)
		    //From non device to device
		    || lastInputType > BindingSourceType.DeviceBindingSource && type == BindingSourceType.DeviceBindingSource)
		{
			// Cancel is on for as long as a prompt is open, so this flag shows a prompt is active
			// and must be closed before the family changes.
			if (listenForBindingCancel)
			{
				Action.StopListeningForBinding();
				DisableRebindPrompt();
				currentPressCountCancel = 0f;
			}

			UpdateListenOptions(type);

			if (RebindWindow != null)
			{
				RebindWindow.CloseMenu();
			}

			//This is here to make sure the left and right mouse triggers still work as they should.
			if (type == BindingSourceType.MouseBindingSource)
			{
				type = BindingSourceType.KeyBindingSource;
			}

			// Stored after the mouse-to-key mapping, so keyboard and mouse count as one family
			// here.
			lastInputType = type;
		}
	}

	/// <summary>
	/// Creates default listen options if the action has none, then limits listening to the given
	/// family: controllers only, or keys plus scroll wheel. Mouse buttons stay excluded by the
	/// defaults.
	/// </summary>
	private void UpdateListenOptions(BindingSourceType type)
	{
		var useDevice = type == BindingSourceType.DeviceBindingSource;
		if(Action.ListenOptions == null) Action.ListenOptions      = new BindingListenOptions
		{
			IncludeUnknownControllers          = true,
			IncludeModifiersAsFirstClassKeys   = true,
			AllowDuplicateBindingsPerSet       = true,
			IncludeMouseButtons                = false,
			IncludeMouseScrollWheel            = true,
			UnsetDuplicateBindingsOnSet        = false,
			MaxAllowedBindingsPerType          = 2
		};
		Action.ListenOptions.IncludeControllers = useDevice;
		Action.ListenOptions.IncludeKeys        = !useDevice;
		Action.ListenOptions.IncludeMouseScrollWheel = !useDevice;
	}

	public void UpdateLabel()
	{
		SetLabelText(actionName);
	}

	/// <summary>
	/// Sets the raw text first and then lets the localizer, when present, translate it in place.
	/// </summary>
	private void SetLabelText(string txt)
	{
		LabelName.text = txt;
		if (Localization != null)
		{
			Localization.UpdateText();
		}
	}

	/// <summary>
	/// Redraws all slots for the given family in two passes. Pass one writes this family's
	/// Action.Bindings into slots in order; pass two walks the slots again so filled slots redraw
	/// and empty ones get null for missing-binding colouring. Example in keyboard mode with
	/// bindings [W, pad A, Up]: slot 0 gets W, slot 1 gets Up, pad A is skipped, and slot 2 gets
	/// null in pass two.
	/// </summary>
	public void UpdateInputDisplay(BindingSourceType type)
	{
		//This is here to make sure the left and right mouse triggers still work as they should.
		if (type == BindingSourceType.MouseBindingSource)
		{
			type = BindingSourceType.KeyBindingSource;
		}
		switch (type)
		{
			// None and unknown types leave lastInputType unchanged, so the redraw uses the
			// previous family.
			case BindingSourceType.None: break;
			case BindingSourceType.UnknownDeviceBindingSource: break;
			default:
				lastInputType = type;
				break;
		}

		UpdateListenOptions(lastInputType);

		// Wipes each slot's text, sprite and binding first so stale values from the other family
		// do not remain.
		foreach(RebindSourceButton item in RebindButtons)
		{
			if (item != null && item.Label != null)
			{

				item.Label.text  = string.Empty;
				item.Image.sprite = null;
				item.Image.gameObject.SetActive(false);
				item.Binding = null;
				UpdateConflictColor(item);
			}
		}


		// Separate counters per family, so controller and keyboard bindings each fill slots from
		// index 0.
		int controllerIterator = 0;
		int keyboardIterator   = 0;


        foreach(var source in Action.Bindings)
		{
			if (lastInputType == source.BindingSourceType && lastInputType == BindingSourceType.DeviceBindingSource)
			{
				SetControllerValue(controllerIterator, source);
				controllerIterator++;
			}
			else if (lastInputType.IsMouseOrKeyboard(source.BindingSourceType))
			{
				SetKeyboardValue(keyboardIterator, source);
				keyboardIterator++;
			}
		}

		// Pass two restarts both counters, so slot i is redrawn at index i from the binding stored
		// in pass one.
		controllerIterator =       0;
		keyboardIterator = 0;
		foreach(var button in RebindButtons)
		{
			if (button.Binding != null)
			{
				if (lastInputType == button.Binding.BindingSourceType && lastInputType == BindingSourceType.DeviceBindingSource)
				{
					SetControllerValue(controllerIterator, button.Binding);
					controllerIterator++;
				}
				else if (lastInputType.IsMouseOrKeyboard(button.Binding.BindingSourceType))
				{
					SetKeyboardValue(keyboardIterator, button.Binding);
					keyboardIterator++;
				}
			}
			else
			{
				if (lastInputType == BindingSourceType.DeviceBindingSource)
				{
					SetControllerValue(controllerIterator, null);
					controllerIterator++;
				}
				else if (lastInputType == BindingSourceType.MouseBindingSource || lastInputType == BindingSourceType.KeyBindingSource)
				{
					SetKeyboardValue(keyboardIterator, null);
					keyboardIterator++;
				}
			}
		}

		UpdateButtonEvents();
	}

    /// <summary>
    /// Chooses the device or keyboard conflict flag by the row's current family and sets the
    /// matching colour set.
    /// </summary>
    void UpdateConflictColor(RebindSourceButton item)
    {
        if(lastInputType == BindingSourceType.DeviceBindingSource) {
            if(item.HasConflictDevice) item.Button.colors = conflictingTransition;
		    else item.Button.colors = normalTransition;
        } else {
            if(item.HasConflictKeyboard) item.Button.colors = conflictingTransition;
            else item.Button.colors = normalTransition;
        }
    }

    /// <summary>
    /// Same two-pass redraw, but skips the removed source, which hold-to-clear uses before the
    /// action's list is refreshed. Unlike the one-argument overload, a mouse type is stored as is
    /// and listen options are built from the raw type.
    /// </summary>
    public void UpdateInputDisplay(BindingSourceType type, BindingSource removed)
	{
		switch (type)
		{
			case BindingSourceType.None: break;
			case BindingSourceType.UnknownDeviceBindingSource: break;
			default:
				lastInputType = type;
				break;
		}

		UpdateListenOptions(type);

		foreach(RebindSourceButton item in RebindButtons)
		{
			if (item != null && item.Label != null)
			{

				item.Label.text  = string.Empty;
				item.Image.sprite = null;
				item.Image.gameObject.SetActive(false);
				item.Binding = null;
                UpdateConflictColor(item);
            }
		}

		int controllerIterator = 0;
		int keyboardIterator   = 0;


		foreach(var source in Action.Bindings)
		{
			if (source == removed)
			{
				continue;
			}

			if (lastInputType == source.BindingSourceType && lastInputType == BindingSourceType.DeviceBindingSource)
			{
				SetControllerValue(controllerIterator, source);
				controllerIterator++;
			}
			else if (lastInputType.IsMouseOrKeyboard(source.BindingSourceType))
			{
				SetKeyboardValue(keyboardIterator, source);
				keyboardIterator++;
			}
		}

		controllerIterator =       0;
		keyboardIterator = 0;
		foreach(var button in RebindButtons)
		{
			if (button.Binding != null)
			{
				if (lastInputType == button.Binding.BindingSourceType && lastInputType == BindingSourceType.DeviceBindingSource)
				{
					SetControllerValue(controllerIterator, button.Binding);
					controllerIterator++;
				}
				else if (lastInputType.IsMouseOrKeyboard(button.Binding.BindingSourceType))
				{
					SetKeyboardValue(keyboardIterator, button.Binding);
					keyboardIterator++;
				}
			}
			else
			{
				if (lastInputType == BindingSourceType.DeviceBindingSource)
				{
					SetControllerValue(controllerIterator, null);
					controllerIterator++;
				}
				else if (lastInputType == BindingSourceType.MouseBindingSource || lastInputType == BindingSourceType.KeyBindingSource)
				{
					SetKeyboardValue(keyboardIterator, null);
					keyboardIterator++;
				}
			}
		}

		UpdateButtonEvents();
	}
	/// <summary>
	/// Redraw for the library's current family that hides one binding.
	/// </summary>
	public void UpdateInputDisplay(BindingSource source)
	{
		UpdateInputDisplay(ControllerImageLibrary.lastInputType, source);
	}

	public void UpdateInputDisplay()
	{
		UpdateInputDisplay(ControllerImageLibrary.lastInputType);
	}

	/// <summary>
	/// Rewires every slot click; the slot still holding the cleared binding opens an add prompt
	/// (null binding) instead of a replace prompt. Each delegate captures its own loop variable, so
	/// it targets its own slot.
	/// </summary>
	private void UpdateButtonEvents(BindingSource clearedBinding)
	{
		foreach (RebindSourceButton buttonItem in RebindButtons)
		{
			buttonItem.Button.onClick.RemoveAllListeners();
			if (buttonItem.Binding == clearedBinding)
			{
				buttonItem.Button.onClick.AddListener(delegate
				{
					EnableRebindPrompt(null, buttonItem);
				});
			}
			else
			{
				buttonItem.Button.onClick.AddListener(delegate
				{
					EnableRebindPrompt(buttonItem.Binding, buttonItem);
				});
			}
		}
	}
	/// <summary>
	/// Rewires slot clicks for the current family: a slot with a same-family binding opens a
	/// replace prompt, an empty slot opens an add prompt, and a slot showing another family's
	/// binding gets no listener. A null entry ends the loop, so later slots keep their old
	/// listeners.
	/// </summary>
	private void UpdateButtonEvents()
	{
		foreach (RebindSourceButton item in RebindButtons)
		{
			if (item == null)
			{
				return;
			}
			item.Button.onClick.RemoveAllListeners();
			if (item.Binding != null)
			{
				if (lastInputType == item.Binding.BindingSourceType)
				{
					item.Button.onClick.AddListener(delegate
					{
						EnableRebindPrompt(item.Binding, item);
					});
				}
				else if ((lastInputType == BindingSourceType.MouseBindingSource ||
				          lastInputType == BindingSourceType.KeyBindingSource) &&
				         (item.Binding.BindingSourceType == BindingSourceType.MouseBindingSource || item.Binding.BindingSourceType == BindingSourceType.KeyBindingSource))
				{
					item.Button.onClick.AddListener(delegate
					{
						EnableRebindPrompt(item.Binding, item);
					});
				}
			}
			else
			{
				item.Button.onClick.AddListener(delegate
				{
					EnableRebindPrompt(null, item);
				});
			}
		}
	}

	/// <summary>
	/// Stores the source in the slot and handles the cases drawn without the normal sprite or label
	/// path, returning true so SetKeyboardValue stops. Checked in order: a stored keyboard
	/// conflict, a binding named "None", then an empty slot while the minimum is unmet. Otherwise
	/// it clears the keyboard conflict state and returns false.
	/// </summary>
	private bool SetValueIncludingNoneKeyboard(int index, BindingSource source)
	{
		if (RebindButtons == null || RebindButtons[index] == null)
		{
			return false;
		}
		RebindButtons[index].Binding = source;
        if(RebindButtons[index].ConflictBindingKeyboard != null) {
            RebindButtons[index].Image.gameObject.SetActive(true);
            RebindButtons[index].Label.gameObject.SetActive(false);
            RebindButtons[index].Label.text = "";
            // The conflicting key is drawn only outside controller mode; in controller mode the
            // image is activated with whatever sprite it already has.
            if(lastInputType != BindingSourceType.DeviceBindingSource) ShowImage(RebindButtons[index], RebindButtons[index].ConflictBindingKeyboard);
            RebindButtons[index].Button.colors = conflictingTransition;
            RebindButtons[index].HasConflictKeyboard = true;
            return true;
        }
		if(source != null && source.Name == LABEL_NONE)
		{
			RebindButtons[index].Image.gameObject.SetActive(false);
			RebindButtons[index].Label.gameObject.SetActive(true);
			RebindButtons[index].Label.text = "";
            RebindButtons[index].Button.colors = conflictingTransition;
            RebindButtons[index].HasConflictKeyboard = true;
            return true;
        }

        // HasMinimumBindings also colours empty required slots, so this call has side effects
        // before its result is used.
        HasMissingBindings = !HasMinimumBindings();
        if(HasMissingBindings && source == null)
        {
          RebindButtons[index].Button.colors = conflictingTransition;
          HasMissingBindings = true;
          return true;
        }

        RebindButtons[index].Button.colors = normalTransition;
        RebindButtons[index].HasConflictKeyboard = false;
        RebindButtons[index].ConflictBindingKeyboard = null;
        return false;
	}

	/// <summary>
	/// Controller twin of SetValueIncludingNoneKeyboard, with the same check order and return
	/// meaning but using the device conflict fields.
	/// </summary>
	private bool SetValueIncludingNoneDevice(int index, BindingSource source)
	{
		if (RebindButtons == null || RebindButtons[index] == null)
		{
			return false;
		}
		RebindButtons[index].Binding = source;
        if(RebindButtons[index].ConflictBindingDevice != null) {
            RebindButtons[index].Image.gameObject.SetActive(true);
            RebindButtons[index].Label.gameObject.SetActive(false);
            RebindButtons[index].Label.text = "";
            if(lastInputType == BindingSourceType.DeviceBindingSource) {
                ShowImage(RebindButtons[index], RebindButtons[index].ConflictBindingDevice);
            }
            RebindButtons[index].Button.colors = conflictingTransition;
            RebindButtons[index].HasConflictDevice = true;
            return true;
        }
		if(source != null && source.Name == LABEL_NONE)
		{
			RebindButtons[index].Image.gameObject.SetActive(false);
			RebindButtons[index].Label.gameObject.SetActive(true);
			RebindButtons[index].Label.text = "";
            RebindButtons[index].Button.colors = conflictingTransition;
            RebindButtons[index].HasConflictDevice = true;
            return true;
        }

        HasMissingBindings = !HasMinimumBindings();
        if (HasMissingBindings && source == null)
        {
            RebindButtons[index].Button.colors = conflictingTransition;
            HasMissingBindings = true;
            return true;
        }

        RebindButtons[index].Button.colors = normalTransition;
        RebindButtons[index].HasConflictDevice = false;
        RebindButtons[index].ConflictBindingDevice = null;
        return false;
	}

	/// <summary>
	/// Gives this row the window it closes on device change and scans in OnBindingAdded to
	/// recompute the global conflict flag.
	/// </summary>
	internal void RegisterWindow(ControlsRebindWindow controlsRebindWindow)
	{
		RebindWindow = controlsRebindWindow;
	}

	/// <summary>
	/// Counts the action's controller bindings and its other non-None bindings, then compares the
	/// count for the current family with the action's minimum. When short, it sets
	/// HasMissingBindings and colours each empty slot below the minimum. Example: MinBindingsDevice
	/// 2 with one controller binding returns false, and empty slots at index 0 or 1 turn the
	/// conflict colour.
	/// </summary>
	public bool HasMinimumBindings()
	{
		int device   = 0;
		int keyboard = 0;

		foreach (var binding in Action.Bindings)
		{
			if (binding.BindingSourceType == BindingSourceType.DeviceBindingSource)
			{
				device++;
			}
			else if (binding.BindingSourceType != BindingSourceType.None)
			{
				keyboard++;
			}
		}

		if (lastInputType == BindingSourceType.DeviceBindingSource)
		{
			if (device < Action.MinBindingsDevice)
			{
				HasMissingBindings = true;
				for (int i = 0; i < RebindButtons.Length; i++)
				{
					if (RebindButtons [i].Binding == null && Action.MinBindingsDevice - 1 >= i)
					{
						RebindButtons[i].Button.colors = conflictingTransition;
					}
				}
			}
			return device >= Action.MinBindingsDevice;
		}
		else
		{
			if (keyboard < Action.MinBindingKeyboard)
			{
				HasMissingBindings = true;
				for (int i = 0; i < RebindButtons.Length; i++)
				{
					if (RebindButtons [i].Binding == null && Action.MinBindingKeyboard - 1 >= i)
					{
						RebindButtons[i].Button.colors = conflictingTransition;
					}
				}
			}
			return keyboard >= Action.MinBindingKeyboard;
		}
	}

	/// <summary>
	/// Draws a keyboard or mouse binding in a slot: a sprite when the image library has one under
	/// the binding's name, otherwise the name as localized text. Conflict, "None" and missing cases
	/// are handled before this in SetValueIncludingNoneKeyboard.
	/// </summary>
	private void SetKeyboardValue(int index, BindingSource source)
	{
		if (SetValueIncludingNoneKeyboard(index, source))
		{
			return;
		}
		if (source == null)
		{
			return;
		}
		if (HasButtonSprite(source.Name))
		{
			RebindButtons[index].Image.sprite = GetSprite(source.Name);
			RebindButtons[index].Image.gameObject.SetActive(true);
			RebindButtons[index].Label.gameObject.SetActive(false);
		}
		else
		{
			RebindButtons[index].Image.gameObject.SetActive(false);
			RebindButtons[index].Label.gameObject.SetActive(true);
			if (source as KeyBindingSource != null)
			{
				RebindButtons[index].Label.text  = source.Name;
				RebindButtons[index].Localization.UpdateText();
			}
			else if (source as MouseBindingSource != null)
			{
				RebindButtons[index].Label.text  = source.Name;
				RebindButtons[index].Localization.UpdateText();
			}
		}
	}

	/// <summary>
	/// Draws a controller binding; the sprite key is the controller prefix plus the
	/// InputControlType name, with the binding's name as a text fallback.
	/// </summary>
	private void SetControllerValue(int index, BindingSource source)
	{
		if (SetValueIncludingNoneDevice(index, source))
		{
			return;
		}

		if (source == null)
		{
			return;
		}

		var device = source as DeviceBindingSource;


		if (HasButtonSprite(LakeExtensions.GetControllerPrefix() + device.Control.ToString()))
		{
			RebindButtons[index].Image.sprite = GetSprite(LakeExtensions.GetControllerPrefix() + device.Control.ToString());
			RebindButtons[index].Image.gameObject.SetActive(true);
			RebindButtons[index].Label.gameObject.SetActive(false);
		}
		else
		{
			RebindButtons[index].Label.text = source.Name;
			RebindButtons[index].Localization.UpdateText();
			RebindButtons[index].Image.gameObject.SetActive(false);
			RebindButtons[index].Label.gameObject.SetActive(true);
		}
	}
	/// <summary>
	/// Returns false when no image library exists, so callers fall back to text labels.
	/// </summary>
	private bool HasButtonSprite(string key)
	{
		if (!ControllerImageLibrary.HasInstance)
		{
			return false;
		}

		return ControllerImageLibrary.Instance.HasKey(key);
	}

	/// <summary>
	/// Dictionary lookup guarded by HasKey, giving null for unknown keys; it reads the library
	/// instance directly, so callers check HasButtonSprite first.
	/// </summary>
	private Sprite GetSprite(string key)
	{
		if (ControllerImageLibrary.Instance.HasKey(key))
		{
			return ControllerImageLibrary.Instance.images[key];
		}

		return null;
	}

	/// <summary>
	/// Opens the rebind popup for one slot. It refuses bindings from the other input family,
	/// applies the conflict rules, starts listening, fills the popup text, and previews the current
	/// binding. Init and every Register* method must have run first, as this reads all of their
	/// references.
	/// </summary>
	public void EnableRebindPrompt(BindingSource binding, RebindSourceButton source)
	{
		if (binding != null)
		{
			// Only the library's current family may be edited, so a controller binding cannot open
			// while keys are active and the reverse.
			if (binding.BindingSourceType == BindingSourceType.DeviceBindingSource && ControllerImageLibrary.lastInputType != BindingSourceType.DeviceBindingSource)
			{
				Debug.Log("Opening rebind prompt for different device type.", gameObject);
				return;
			}
			else if ((int) binding.BindingSourceType > (int) BindingSourceType.DeviceBindingSource && ControllerImageLibrary.lastInputType == BindingSourceType.DeviceBindingSource)
					{
						Debug.Log("Opening rebind prompt for different device type.", gameObject);
						return;
					}
		}
		bool buttonHasConflicts = false;
		// While conflicts exist, a slot with a conflict is opened with reset turned off; clicking
		// a slot without one returns, so the prompt does not open.
		if (ControlsRebindWindow.UserHasConflicts)
		{
			foreach (var rebindSourceButton in RebindButtons)
			{
				if (rebindSourceButton.HasConflictDevice || rebindSourceButton.HasConflictKeyboard)
				{
					if (rebindSourceButton == source)
					{
						listenForBindingReset = false;
						buttonHasConflicts    = true;
						break;
					}
				}
				if(rebindSourceButton == source && !rebindSourceButton.HasConflictKeyboard && !rebindSourceButton.HasConflictDevice)
				return;

			}
		}

		if (OnEnablePrompt != null)
		{
			OnEnablePrompt();
		}

		SettingsMenu.IsPopupOpen = true;
		buttonsBottom.gameObject.SetActive(false);
		popupRebind.gameObject.SetActive(true);
		// Hold bars start empty on every open.
		UpdateCancelUI(0);
		UpdateClearUI(0);
		UpdateResetUI(0);

		lastUsedButton = source;
		currentListeningBinding = binding;
		ListenForBinding(binding, buttonHasConflicts);
		// Reset is hidden for a conflicting slot, matching the reset flag that is left off in the
		// conflict branch above.
		resetImage.transform.parent.gameObject.SetActive(!buttonHasConflicts);
		popupRebindRejectedText.text = string.Empty;
		// The localized template receives the localized action name through its {0} placeholder.
		string tuguiText = Localization.GetTextUGUI("Press a key to bind to \n<b>{0}</b>");
		string                     action     = Localization.GetTextUGUI(Action.Name);
		popupRebindText.text = string.Format(tuguiText, action);
		currentImageKey         = string.Empty;
		inputText.text          = string.Empty;
		inputImage.sprite       = null;
		inputImage.gameObject.SetActive(false);

		EventSystem.current.SetSelectedGameObject(null);
		if (EventSystem.current != null)
		{
			// Navigation events are turned off while the popup is open, so held inputs do not move
			// the menu selection behind it.
			EventSystem.current.sendNavigationEvents = false;
			EventSystem.current.UpdateModules();
		}

		// Previews what is being replaced, using the same key rule as ShowImage: prefix plus
		// control name in controller mode, the plain name otherwise.
		if (binding != null)
		{
			if (lastInputType == BindingSourceType.DeviceBindingSource)
			{
				var device = binding as DeviceBindingSource;
				if (device != null)
				{
					currentImageKey = LakeExtensions.GetControllerPrefix() + device.Control.ToString();
				}
				else
				{
					currentImageKey = LakeExtensions.GetControllerPrefix() + binding.Name;
				}
			}
			else
			{
				currentImageKey = binding.Name;
			}
			if (HasButtonSprite(currentImageKey))
			{
				inputImage.sprite = GetSprite(currentImageKey);
				inputImage.gameObject.SetActive(true);

				inputText.gameObject.SetActive(false);
			}
			else
			{
				inputText.text = binding.Name;
				inputText.gameObject.SetActive(true);
				inputImage.gameObject.SetActive(false);
			}
		}

	}
	/// <summary>
	/// Puts the sprite for a given binding on a slot and hides its label; the key is built as in
	/// EnableRebindPrompt and is also written to currentImageKey.
	/// </summary>
	private void ShowImage(RebindSourceButton button, BindingSource source)
	{
		if (lastInputType == BindingSourceType.DeviceBindingSource)
		{
			var device = source as DeviceBindingSource;
			if (device != null)
			{
				currentImageKey = LakeExtensions.GetControllerPrefix() + device.Control.ToString();
			}
			else
			{
				currentImageKey = LakeExtensions.GetControllerPrefix() + source.Name;
			}
		}
		else
		{
			currentImageKey = source.Name;
		}
		button.Image.sprite = GetSprite(currentImageKey);
		button.Image.gameObject.SetActive(true);
		button.Label.gameObject.SetActive(false);
	}

	/// <summary>
	/// Runs each active hold timer every frame; the gates are set only while a prompt is open.
	/// </summary>
	private void Update()
	{
		if (listenForBindingCancel)
		{
			UpdateCancel();
		}
		if (listenForBindingClear)
		{
			UpdateClear();
		}
		if (listenForBindingReset)
		{
			UpdateReset();
		}
	}

	/// <summary>
	/// Redraws after hold-cancel or hold-reset here instead of inside Update, so it happens once
	/// per frame after all Update work.
	/// </summary>
	private void LateUpdate()
	{
		if (shouldUpdateUI)
		{
			UpdateInputDisplay();
			shouldUpdateUI = false;
		}
	}

	/// <summary>
	/// Adds unscaled frame time while CancelRebind is held, so it keeps counting even when game
	/// time is paused, and drops to zero on release. At 60 fps about 60 held frames reach one
	/// second, which stops listening and closes the prompt.
	/// </summary>
	private void UpdateCancel()
	{
		if (InputManager.Instance.PlayerInput.RebindingActions.CancelRebind.IsPressed)
		{
			currentPressCountCancel += Time.unscaledDeltaTime;
			UpdateCancelUI(currentPressCountCancel / CANCEL_HOLD_SECONDS);
		}
		else
		{
			currentPressCountCancel = 0;
			UpdateCancelUI(0);
		}

		if (currentPressCountCancel >= CANCEL_HOLD_SECONDS)
		{
			Action.StopListeningForBinding();
			DisableRebindPrompt();
			currentPressCountCancel = 0;
			UpdateCancelUI(0);
			shouldUpdateUI = true;
		}
	}

	/// <summary>
	/// On a one-second hold of ClearRebind: stops listening, removes the binding being replaced,
	/// clears all conflict marks and the global conflict flag on this row's slots, empties the
	/// matching slot, recolours required empty slots, then rewires clicks and redraws without the
	/// removed binding.
	/// </summary>
	private void UpdateClear()
	{
		if (InputManager.Instance.PlayerInput.RebindingActions.ClearRebind.IsPressed)
		{
			currentPressCountClear += Time.unscaledDeltaTime;
			UpdateClearUI(currentPressCountClear / CLEAR_HOLD_SECONDS);
		}
		else
		{
			currentPressCountClear = 0;
			UpdateClearUI(0);
		}

		if (currentPressCountClear >= CLEAR_HOLD_SECONDS)
		{
			Action.StopListeningForBinding();
			DisableRebindPrompt();
			currentPressCountClear = 0;
			UpdateClearUI(0);

			ResetFlags();
			Action.RemoveBinding(currentListeningBinding);
            foreach(RebindSourceButton item in RebindButtons)
			{
				if (item.ConflictBindingDevice != null || item.ConflictBindingKeyboard != null)
				{
					item.ConflictBindingKeyboard =  null;
					item.ConflictBindingDevice   = null;
                    item.HasConflictKeyboard = false;
                    item.HasConflictDevice = false;

                    ControlsRebindWindow.UserHasConflicts = false;
				}
				if (item.Binding == currentListeningBinding)
				{
					ResetItem(item);
				}
			}

            HasMissingBindings = !HasMinimumBindings();
            // Slots that are empty or held the removed binding, at indices below
            // MinBindingsDevice, get the conflict colour.
            for (int i = 0; i < RebindButtons.Length; i++)
            {
                if(RebindButtons[i].Binding == null || RebindButtons[i].Binding == currentListeningBinding) {
                    if (Action.MinBindingsDevice - 1 >= i)
                    {
                        RebindButtons[i].Button.colors = conflictingTransition;
                        HasMissingBindings = true;
                        continue;
                    }
                }
                HasMissingBindings = false;
            }

            ControlsRebindWindow.UserModifiedSettings = true;
            // Rewired before the redraw so the cleared slot's click opens an add prompt.
            UpdateButtonEvents(currentListeningBinding);
			UpdateInputDisplay(currentListeningBinding);
		}
	}

    /// <summary>
    /// Returns a slot to its blank, non-conflicting, normally coloured state.
    /// </summary>
    private void ResetItem(RebindSourceButton button)
    {
        button.Image.sprite = null;
		button.Image.gameObject.SetActive(false);
		button.Label.text = string.Empty;
		button.Binding = null;
		button.ConflictBindingKeyboard = null;
		button.ConflictBindingDevice = null;
        button.HasConflictKeyboard = false;
        button.HasConflictDevice = false;
        button.Button.colors = normalTransition;
    }

	/// <summary>
	/// On a one-second hold of ResetRebind: stops listening, clears conflicts on this row's slots,
	/// empties the slot being edited, restores the action's default bindings, and asks LateUpdate
	/// to redraw.
	/// </summary>
	private void UpdateReset()
	{
		if (InputManager.Instance.PlayerInput.RebindingActions.ResetRebind.IsPressed)
		{
			currentPressCountReset += Time.unscaledDeltaTime;
			UpdateResetUI(currentPressCountReset / RESET_HOLD_SECONDS);
		}
		else
		{
			currentPressCountReset = 0;
			UpdateResetUI(0);
		}

		if (currentPressCountReset >= RESET_HOLD_SECONDS)
		{
			currentPressCountReset = 0;
			Action.StopListeningForBinding();
			DisableRebindPrompt();

            foreach(RebindSourceButton item in RebindButtons) {
                if(item.ConflictBindingDevice != null || item.ConflictBindingKeyboard != null) {
                    item.ConflictBindingKeyboard =  null;
                    item.ConflictBindingDevice   = null;
                    item.HasConflictKeyboard = false;
                    item.HasConflictDevice = false;

                    ControlsRebindWindow.UserHasConflicts = false;
                }
                if(item.Binding == currentListeningBinding) {
                    ResetItem(item);
                }
            }

			UpdateResetUI(0);
			ResetFlags();
			Action.ResetBindings();
            ControlsRebindWindow.UserModifiedSettings = true;
			shouldUpdateUI = true;
		}
	}

	private void ResetFlags()
	{
		listenForBindingCancel = false;
		listenForBindingClear  = false;
		listenForBindingReset  = false;
	}

	private void UpdateCancelUI(float progress)
	{
		cancelImage.fillAmount = progress;
	}

	private void UpdateClearUI(float progress)
	{
		clearImage.fillAmount = progress;
	}


	private void UpdateResetUI(float progress)
	{
		resetImage.fillAmount = progress;
	}

	/// <summary>
	/// Click handler for the row's main button; it opens the prompt for the first slot and its
	/// current binding.
	/// </summary>
	public void EnableRebindPrompt()
	{
		var binding = RebindButtons[0].Binding;
		EnableRebindPrompt(binding, RebindButtons[0]);
	}
	/// <summary>
	/// Closes the popup: restores menu navigation, shows the bottom buttons, stops all hold timers,
	/// rewires slot clicks and gives selection back to this row's button.
	/// </summary>
	public void DisableRebindPrompt()
	{

		if (EventSystem.current != null)
		{
			EventSystem.current.sendNavigationEvents = true;
			EventSystem.current.UpdateModules();
		}
		popupRebind.gameObject.SetActive(false);
		buttonsBottom.gameObject.SetActive(true);
		ResetFlags();
		UpdateButtonEvents();
		if (Button != null)
		{
			// Clearing selection first makes the following select take effect even when this
			// button was already selected.
			EventSystem.current.SetSelectedGameObject(null);
			EventSystem.current.SetSelectedGameObject(Button.gameObject);
		}

		if (OnDisablePrompt != null)
		{
			OnDisablePrompt();
		}
	}

	/// <summary>
	/// Starts InControl listening: a null binding adds a new one and a non-null one is replaced in
	/// place. It falls back to the shared player-input options when the action has none. Cancel is
	/// always active; clear follows Action.AllowClear and reset is only enabled for slots without a
	/// conflict.
	/// </summary>
	private void ListenForBinding(BindingSource binding = null, bool buttonHasConflicts = false)
	{
		if (Action.ListenOptions == null && InputManager.HasInstance)
		{
			Action.ListenOptions = InputManager.Instance.PlayerInput.ListenOptions;
		}

		AddListenOptionEvents();

		if (binding == null)
		{
			Action.ListenForBinding();
		}
		else
		{
			Action.ListenForBindingReplacing(binding);
		}

		listenForBindingCancel = true;
		if (Action.AllowClear)
		{
			listenForBindingClear = true;
			clearImage.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			listenForBindingClear = false;
			clearImage.transform.parent.gameObject.SetActive(false);

		}

		if (!buttonHasConflicts)
		{
			listenForBindingReset = true;
		}
	}

	public void RegisterClearButton(Image clearImagePopupRebind)
	{
		clearImage = clearImagePopupRebind;
	}

	public void RegisterResetButton(Image resetImageRebind)
	{
		resetImage = resetImageRebind;
	}

	public void RegisterCancelButton(Image img)
	{
		cancelImage = img;
	}
	public void RegisterInputImage(Image img)
	{
		inputImage = img;
	}
	public void RegisterInputTextComponent(TextMeshProUGUI text)
	{
		inputText = text;
	}


	/// <summary>
	/// Unsubscribes the four callbacks before resubscribing, so each handler stays attached only
	/// once.
	/// </summary>
	private void RefreshEvents()
	{
		// then re-subscribe with new listen options
		Action.ListenOptions.OnBindingFound -= OnBindingFound;
		Action.ListenOptions.OnBindingAdded -= OnBindingAdded;
		Action.ListenOptions.OnBindingRejected -= OnBindingRejected;
		Action.ListenOptions.OnBindingEnded -= OnBindingEnded;
		AddListenOptionEvents();

	}

	/// <summary>
	/// Subscribes the four listen callbacks and then limits the options to the current family;
	/// ListenOptions must already exist.
	/// </summary>
	private void AddListenOptionEvents()
	{
		Action.ListenOptions.OnBindingFound += OnBindingFound;
		Action.ListenOptions.OnBindingAdded += OnBindingAdded;
		Action.ListenOptions.OnBindingRejected += OnBindingRejected;
		Action.ListenOptions.OnBindingEnded += OnBindingEnded;
		UpdateListenOptions(lastInputType);
	}

	/// <summary>
	/// Detached after each rebind ends or a binding is added, so the next prompt attaches them
	/// again through ListenForBinding.
	/// </summary>
	private void ClearEvents()
	{
		if (Action != null && Action.ListenOptions != null)
		{
			Action.ListenOptions.OnBindingFound    -= OnBindingFound;
			Action.ListenOptions.OnBindingAdded    -= OnBindingAdded;
			Action.ListenOptions.OnBindingRejected -= OnBindingRejected;
			Action.ListenOptions.OnBindingEnded    -= OnBindingEnded;
		}
	}

	/// <summary>
	/// Closes the prompt and stops any listening still running before the callbacks are removed.
	/// </summary>
	private void OnBindingEnded(PlayerAction obj)
	{
		DisableRebindPrompt();
		if(obj != null && obj.IsListeningForBinding) obj.StopListeningForBinding();
		ClearEvents();
	}

	/// <summary>
	/// Fills the popup's rejection text with every action in the player input that already has the
	/// rejected source, one per line, and logs the same list comma-separated.
	/// </summary>
	private void OnBindingRejected(PlayerAction arg1, BindingSource arg2, BindingSourceRejectionType arg3)
	{
		actionsWithBinding.Clear();
		popupRebindRejectedText.text = "Input: " + arg2.Name + " is already reserved by actions: " + "\n";
		popupRebindRejectedText.gameObject.SetActive(true);
		for (int i = 0; i < InputManager.Instance.PlayerInput.Actions.Count; i++)
		{
			if (InputManager.Instance.PlayerInput.Actions[i].FindBinding(arg2) != null)
			{
				actionsWithBinding.Add(InputManager.Instance.PlayerInput.Actions[i]);
			}
		}
		var temp = arg2.Name + " is already in use by actions: " + "\n" + "\n";
		foreach (var bindings in actionsWithBinding)
		{
			temp += bindings.Name + ", ";
			 popupRebindRejectedText.text = popupRebindRejectedText.text + bindings.Name + "\n";
		}
		Debug.Log(temp);
	}

	/// <summary>
	/// For this row's action, places the new binding in the slot holding a None placeholder
	/// (keyboard) or a None/conflicting last-used slot (controller). Clearing a conflict recomputes
	/// the global flag by scanning every slot of every row in the window. Then listening ends, the
	/// row redraws, and the window is marked as edited rather than reset.
	/// </summary>
	private void OnBindingAdded(PlayerAction arg1, BindingSource arg2)
	{
		if (arg1.Name == Action.Name)
		{
			foreach (var rebindSourceButton in RebindButtons)
			{
				if (rebindSourceButton.Binding == new KeyBindingSource(Key.None))
				{
					// Swaps the placeholder in the action when it is present there, otherwise adds
					// the new binding.
					if(Action.HasBinding(new KeyBindingSource(Key.None))) Action.ReplaceBinding(new KeyBindingSource(Key.None), arg2);
					else Action.AddBinding(arg2);
					if (rebindSourceButton.ConflictBindingKeyboard != null)
					{
						rebindSourceButton.ConflictBindingKeyboard = null;
						rebindSourceButton.HasConflictKeyboard = false;
						ControlsRebindWindow.UserHasConflicts      = false;
						foreach (var rebindActionButtonsArray in RebindWindow.rebindButtons)
						{
							foreach(var rebindActionButton in rebindActionButtonsArray.Value)
							{
								foreach (var rebindSourceButtonC in rebindActionButton.RebindButtons)
								{
									if (rebindSourceButtonC.ConflictBindingDevice != null || rebindSourceButtonC.ConflictBindingKeyboard != null)
									{
										ControlsRebindWindow.UserHasConflicts = true;
									}
								}
							}
						}
					}
					rebindSourceButton.Binding = arg2;
				}
				else if (rebindSourceButton.Binding == new DeviceBindingSource(InputControlType.None) || (rebindSourceButton.ConflictBindingDevice != null && lastUsedButton == rebindSourceButton))
				{
					rebindSourceButton.Binding = arg2;
					if (rebindSourceButton.ConflictBindingDevice != null)
					{
						rebindSourceButton.ConflictBindingDevice = null;
						rebindSourceButton.HasConflictDevice        = false;
						ControlsRebindWindow.UserHasConflicts       = false;
						foreach (var rebindActionButtonsArray in RebindWindow.rebindButtons)
						{
							foreach(var rebindActionButton in rebindActionButtonsArray.Value)
							{
								foreach (var rebindSourceButtonC in rebindActionButton.RebindButtons)
								{
									if (rebindSourceButtonC.ConflictBindingDevice != null || rebindSourceButtonC.ConflictBindingKeyboard != null)
									{
										ControlsRebindWindow.UserHasConflicts = true;
									}
								}
							}
						}
					}
				}
			}
		}

		ClearEvents();
		UpdateInputDisplay();
		DisableRebindPrompt();
		ControlsRebindWindow.HasResetToDefaultControls = false;
		ControlsRebindWindow.UserModifiedSettings      = true;
	}

	/// <summary>
	/// Returning true lets each found binding proceed to be added.
	/// </summary>
	private bool OnBindingFound(PlayerAction action, BindingSource source)
	{
		return true;
	}
}
