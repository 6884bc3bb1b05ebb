/*
 * A rebinding control for one named InControl action. OnEnable looks up the action by
 * actionString, installs listen options and subscribes to input-type changes. ChangeBinding then
 * starts listening for a new input. When a binding is added, the other bindings of the same kind
 * are removed, all player bindings are saved to preferences under "Bindings", and the icon is
 * refreshed. Update refreshes the icon every frame from the sprite matching the first binding of
 * the last-used input type.
 */
using System;
using Lanmevia;
using InControl;
using PlayerPrefsWrapping;
using UnityEngine;
using UnityEngine.UI;

public class SetPlayerPrefsInput : MonoBehaviour
    {
    [SerializeField]
    private string actionString;
    [SerializeField]
    private Image inputImage;
    
    private PlayerAction actionObject;

    private void OnEnable()
    {
        actionObject = InputManager.Instance.PlayerInput.GetPlayerActionByName(actionString); 
        
        BindingListenOptions listenOptions = new BindingListenOptions();
        // Pressing Escape while listening stops the listen and rejects that input, which returning
        // false signals. Any other input is accepted.
        listenOptions.OnBindingFound = (action, binding) =>
        {
            if (binding == (BindingSource)new KeyBindingSource(Key.Escape))
            {
                action.StopListeningForBinding();
                return false;
            }

            return true;
        };
        listenOptions.OnBindingAdded += OnBindingChanged;
        listenOptions.OnBindingRejected += (action, source, arg3) =>
        {
            Debug.Log("Binding Rejected " + arg3.ToString());
        };

        listenOptions.IncludeControllers = true;
        listenOptions.IncludeKeys = true;
        listenOptions.IncludeMouseButtons = true;
        listenOptions.IncludeMouseScrollWheel = true;
        listenOptions.IncludeNonStandardControls = true;
        // Allowing duplicates lets a control already used by another action in the set be bound
        // here too.
        listenOptions.AllowDuplicateBindingsPerSet = true;
        listenOptions.IncludeUnknownControllers = false;
        actionObject.ListenOptions = listenOptions;

        // This handler is added on each enable and removed in OnDisable.
        actionObject.OnLastInputTypeChanged += UpdateUI;

        UpdateUI();


    }

    private void OnDisable()
    {
        // Clearing the options on disable means a later listen uses no handlers from this
        // component until it is enabled again.
        actionObject.ListenOptions = null;
        actionObject.OnLastInputTypeChanged -= UpdateUI;
        
    }

    private void Update()
    {
        UpdateUI();
    }

    public void ChangeBinding()
    {
        actionObject.ListenForBinding();
    }

    private void OnBindingChanged()
    {
        // The newest binding is taken to be the last one in the list.
        OnBindingChanged(actionObject, actionObject.Bindings[ actionObject.Bindings.Count - 1]);
    }

    private void OnBindingChanged(PlayerAction action, BindingSource binding)
    {
        

        // Device and non-device bindings are handled separately. For example, with key E and
        // gamepad A bound, adding key F removes E and keeps A.
        RemoveBindingsBut(binding);
        // The whole PlayerInput set is saved, not just this action.
        PlayerPrefsWrapper.SetString("Bindings", InputManager.Instance.PlayerInput.Save());
        UpdateUI();
    }

    private void UpdateUI(BindingSourceType lastInputType)
    {
        BindingSource binding = GetFirstBindingWithType(lastInputType);
        if(binding != null)
        {
            // If no matching binding exists, the previous sprite stays in place.
            inputImage.sprite = ControllerImageLibrary.Instance.FindKeyInDictionary(CorrectBindingName(binding));
            
        }
        
    }
    private void UpdateUI()
    {
        UpdateUI(InputManager.Instance.PlayerInput.RebindingActions.LastInputType);
        
    }

    private string CorrectBindingName(BindingSource binding)
    {
        string name = binding.Name;
        DeviceBindingSource deviceBinding = binding as DeviceBindingSource;
        KeyBindingSource keyBinding = binding as KeyBindingSource;

        if (deviceBinding != null)
        {
            // Device controls are named by their control enum with spaces removed, to match the
            // sprite dictionary keys.
            return deviceBinding.Control.ToString().Replace(" ", "");
        }
        else if (keyBinding != null)
        {
            return keyBinding.Name;
            
        }
        else
        {
            // Types other than device and key get an empty key.
            return "";
        }
        
    }

    private void RemoveBindingsBut(BindingSource bindingException)
    {
        bool isDeviceBinding = bindingException.BindingSourceType == BindingSourceType.DeviceBindingSource;

        for (int i = 0; i < actionObject.Bindings.Count; i++)
        {
            var binding= actionObject.Bindings[i];
            bool isDeviceBindingOnList = binding.BindingSourceType == BindingSourceType.DeviceBindingSource;
            if((isDeviceBinding == isDeviceBindingOnList)  && !binding.Equals(bindingException))
            {
                actionObject.RemoveBinding(binding);
            }

        }
    }

    private BindingSource GetFirstBindingWithType(BindingSourceType type)
    {
        for (int i = 0; i < actionObject.Bindings.Count; i++)
        {
            // Only bindings the action still reports holding count.
            if (actionObject.Bindings[i].BindingSourceType == type && actionObject.HasBinding(actionObject.Bindings[i]))
            {
                return actionObject.Bindings[i];
            }
        }

        // Types other than device and key, such as mouse input, fall back to the first key
        // binding. The recursion ends there because the key type returns null when nothing is
        // found.
        if (type != BindingSourceType.DeviceBindingSource && type != BindingSourceType.KeyBindingSource)
        {
            return GetFirstBindingWithType(BindingSourceType.KeyBindingSource);
        }
        else
        {
            return null;
        }
    }
}
