/*
 * Maps input bindings to button prompt sprites. PopulateDictionary loads Addressables sprites
 * synchronously and stores each under its binding's control name, with "XB-" or "PS-" before it
 * for controller sprites. FindKeyForInput builds a key for a PlayerAction from the static
 * lastInputType, and FindKeyInDictionary looks it up, reloading once on a miss and falling back to
 * keyNotFoundSprite. lastInputType is read from the input manager on enable. After that it changes
 * only through OnLastInputTypeChanged, which is hooked up once SubscribePlayerActionSet is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanmevia;
using InControl;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class ControllerImageLibrary : Singleton<ControllerImageLibrary>
{
    public Dictionary<string, Sprite> images = new Dictionary<string, Sprite>();
    /// <summary>
    /// Static and shared by every caller, e.g. ControlsRebindWindow.RefreshWindow reads it
    /// directly; mouse input is stored here as the keyboard value.
    /// </summary>
    public static BindingSourceType lastInputType = BindingSourceType.KeyBindingSource;
    public Sprite keyNotFoundSprite;

    private void OnEnable()
    {
        // None means no input has been recorded yet, so the keyboard default is kept.
        if (Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType != BindingSourceType.None)
            lastInputType = Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType;
        
        PopulateDictionary();
        Instance.name = gameObject.name;
    }

    /// <summary>
    /// Maps a tutorial action to the single PlayerAction whose binding is shown for it; Look uses
    /// only the camera's horizontal-left action. Unlisted values log a warning and return null, so
    /// callers must check before using the result.
    /// </summary>
    public PlayerAction GetTutorialPlayerAction(ActionIdentifier.Action action)
    {
        switch (action)
        {
            case ActionIdentifier.Action.ExitVehicle: return Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ExitVehicle;
            case ActionIdentifier.Action.EnterVehicle: return Singleton<InputManager>.Instance.PlayerInput.EnterVehicle;
            case ActionIdentifier.Action.Interact: return Singleton<InputManager>.Instance.PlayerInput.Interact;
            case ActionIdentifier.Action.Look: return Singleton<InputManager>.Instance.PlayerInput.CameraPlayerActions.CameraHorizontalLeft;
            case ActionIdentifier.Action.ToggleMap: return Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.ToggleMap;
            case ActionIdentifier.Action.Drive: return Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.ThrottleAxis;
            case ActionIdentifier.Action.Sprint: return Singleton<InputManager>.Instance.PlayerInput.SprintModifier;
            case ActionIdentifier.Action.Walk: return Singleton<InputManager>.Instance.PlayerInput.WalkForward;
            default:
                Debug.LogWarning($"Action {action} is not handled");
                return null;
        }
    }

    void OnDisable()
    {
        // Only unsubscribes; the matching subscription is made in SubscribePlayerActionSet, not in
        // OnEnable.
        if (!InputTypeBroadcaster.applicationIsQuitting && InputTypeBroadcaster.HasInstance) InputTypeBroadcaster.Instance.LastInputTypeChanged -= OnLastInputTypeChanged;
    }

    Sprite GetSpriteFromList(Sprite[] source, string target)
    {
        // Case-insensitive match on the asset name; the first match wins, and null is returned
        // when nothing matches.
        return source.FirstOrDefault(item => item.name.Equals(target, StringComparison.OrdinalIgnoreCase));
    }

    public Sprite FindSpriteForPlayerAction(PlayerAction playerAction)
    {
        var key = FindKeyForInput(playerAction);

        return FindKeyInDictionary(key);
    }

    /// <summary>
    /// For a controller it returns the prefix plus the first device binding's control, which lines
    /// up with PopulateDictionary's keys when the prefix is "XB-" or "PS-". For keyboard it returns
    /// the first key binding's name. If no binding of the wanted kind exists it falls back to the
    /// first binding's name, and indexing an action with no bindings throws.
    /// </summary>
    public string FindKeyForInput(PlayerAction playerAction)
    {
        if (lastInputType == BindingSourceType.DeviceBindingSource)
        {
            var prefix = LakeExtensions.GetControllerPrefix();

            foreach (var binding in playerAction.Bindings)
                if (binding is DeviceBindingSource)
                    return prefix + (binding as DeviceBindingSource).Control;
        }
        else
        {
            foreach (var binding in playerAction.Bindings)
                if (binding is KeyBindingSource)
                    return binding.Name;
        }

        return playerAction.Bindings[0].Name;
    }

    /// <summary>
    /// A miss triggers a full synchronous reload before giving up, so a key that never exists costs
    /// a reload on every lookup.
    /// </summary>
    public Sprite FindKeyInDictionary(string key)
    {
        if (images.ContainsKey(key)) return images[key];

        PopulateDictionary();

        if (!images.ContainsKey(key)) return keyNotFoundSprite;

        return images[key];
    }

    /// <summary>
    /// Uses the same reload-on-miss as FindKeyInDictionary, but reports whether the key exists
    /// instead of returning a sprite.
    /// </summary>
    public bool HasKey(string key)
    {
        if (images.ContainsKey(key))
            return true;

        PopulateDictionary();

        return images.ContainsKey(key);
    }

    void PopulateDictionary()
    {
        // WaitForCompletion blocks until each load finishes. Intersection keeps only assets
        // carrying every listed label, so the second and third calls return the Xbox and
        // PlayStation subsets of ButtonImages.
        var sprites = Addressables.LoadAssetsAsync<Sprite>(new List<string> { "ButtonImages" }, null, Addressables.MergeMode.Intersection, false).WaitForCompletion().ToArray();
        var spritesXB = Addressables.LoadAssetsAsync<Sprite>(new List<string> { "ButtonImages", "Xbox" }, null, Addressables.MergeMode.Intersection, false).WaitForCompletion().ToArray();
        var spritesPS = Addressables.LoadAssetsAsync<Sprite>(new List<string> { "ButtonImages", "Playstation" }, null, Addressables.MergeMode.Intersection, false).WaitForCompletion().ToArray();
        if (sprites != null)
            foreach (var actionSet in Singleton<InputManager>.Instance.ActionSets)
            foreach (var action in actionSet.Actions)
            foreach (var binding in action.Bindings)
            {
                var keyBinding = binding as KeyBindingSource;
                var deviceBinding = binding as DeviceBindingSource;
                var mouseBinding = binding as MouseBindingSource;

                // Keys are only added, never replaced, so running this again after bindings change
                // just fills in the missing entries.
                if (keyBinding != null)
                {
                    var sprite = GetSpriteFromList(sprites, keyBinding.Control.ToString());
                    if (sprite)
                        if (!images.ContainsKey(keyBinding.Control.ToString())) images.Add(keyBinding.Control.ToString(), sprite);
                }

                // One device control can give two entries; e.g. control Action1 with a sprite in
                // both sets gives "XB-Action1" and "PS-Action1".
                if (deviceBinding != null)
                {
                    var spriteXb = GetSpriteFromList(spritesXB, deviceBinding.Control.ToString());
                    var spritePs = GetSpriteFromList(spritesPS, deviceBinding.Control.ToString());
                    if (spriteXb)
                        if (!images.ContainsKey($"XB-{deviceBinding.Control.ToString()}"))
                            images.Add($"XB-{deviceBinding.Control.ToString()}", spriteXb);

                    if (spritePs)
                        if (!images.ContainsKey($"PS-{deviceBinding.Control.ToString()}"))
                            images.Add($"PS-{deviceBinding.Control.ToString()}", spritePs);
                }

                if (mouseBinding != null)
                {
                    var sprite = GetSpriteFromList(sprites, mouseBinding.Control.ToString());
                    if (sprite)
                        if (!images.ContainsKey(mouseBinding.Control.ToString())) images.Add(mouseBinding.Control.ToString(), sprite);
                }
            }
    }

    public void SubscribePlayerActionSet()
    {
        InputTypeBroadcaster.Instance.LastInputTypeChanged += OnLastInputTypeChanged;
    }

    /// <summary>
    /// None is ignored so the last real input type stays in place; mouse counts as keyboard, so
    /// both share the keyboard lookup path.
    /// </summary>
    public void OnLastInputTypeChanged(BindingSourceType obj)
    {
        if (obj == BindingSourceType.None)
            return;
        
        if (obj == BindingSourceType.MouseBindingSource)
            lastInputType = BindingSourceType.KeyBindingSource;
        else
            lastInputType = obj;
    }
}
