/*
 * Shows a prompt by writing its text, looking up its input image by key in ControllerImageLibrary
 * and activating its root. Hiding only deactivates the root. Update counts unscaled seconds since
 * the last player input, and past inactivityTime sets the prompts' canvas group alpha to 0. Any
 * input, or a call to ResetInactivityTimer, sets it back to 1. Fading changes only the alpha, so
 * faded prompts stay active and IsHidden does not change.
 */
using System;
using Lanmevia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD's interaction prompts: a positive and a negative option, each a text with the image of
/// its input, and the tutorial panel. The prompts fade out after a while without input.
/// </summary>
public class UserInterfaceManager : Singleton<UserInterfaceManager>
{
    [Serializable]
    public class UIElement
    {
        public GameObject root;
        public TextMeshProUGUI text;
        public Image image;

        /// <summary>
        /// A missing root counts as not shown. activeSelf ignores whether the root's parents are
        /// active.
        /// </summary>
        public bool IsShown => root != null && root.activeSelf;
    }

    public UIElement OptionPositive = new UIElement();
    public UIElement OptionNegative = new UIElement();

    public GameObject TutorialUI;
    public Image TutorialImage;
    public TextMeshProUGUI TutorialText;

    [Tooltip("Fades the prompts")]
    public CanvasGroup elementsGroup;
    /// <summary>
    /// In unscaled seconds.
    /// </summary>
    public float inactivityTime = 5f;

    private float inactiveTime;

    /// <summary>
    /// True once the prompts have faded out for lack of input.
    /// </summary>
    public bool ElementsFaded { get; private set; }

    /// <summary>
    /// True only when neither option prompt is active; the tutorial panel plays no part.
    /// </summary>
    public bool IsHidden => !OptionPositive.IsShown && !OptionNegative.IsShown;

    public void ShowUIElementPositive(string text, string imageKey)
    {
        Show(OptionPositive, text, imageKey);
    }

    public void ShowUIElementNegative(string text, string imageKey)
    {
        Show(OptionNegative, text, imageKey);
    }

    public void UpdateUIElementImagePositive(string imageKey)
    {
        // Changes only the sprite, leaving the text and visibility as they are. Without
        // ControllerImageLibrary, the old sprite stays.
        if (OptionPositive.image != null && ControllerImageLibrary.HasInstance)
            OptionPositive.image.sprite = ControllerImageLibrary.Instance.FindKeyInDictionary(imageKey);
    }

    public void Hide()
    {
        Hide(OptionPositive);
        Hide(OptionNegative);
    }

    public void Hide(UIElement element)
    {
        if (element.root != null)
            element.root.SetActive(false);
    }

    public void ResetInactivityTimer()
    {
        inactiveTime = 0f;
        // Sets the alpha to 1 on every call, even when the prompts were never faded.
        SetFaded(false);
    }

    private void Show(UIElement element, string text, string imageKey)
    {
        if (element.text != null)
            element.text.text = text;
        if (element.image != null && ControllerImageLibrary.HasInstance)
            element.image.sprite = ControllerImageLibrary.Instance.FindKeyInDictionary(imageKey);
        if (element.root != null)
            element.root.SetActive(true);
    }

    private void Update()
    {
        // Input resets the timer before this frame's time is added, so the count restarts from
        // this frame's delta.
        if (InputManager.HasInstance && InputManager.Instance.PlayerInput.HasInput)
            ResetInactivityTimer();
        inactiveTime += Time.unscaledDeltaTime;
        // With inactivityTime 5, the prompts fade on the first frame after more than 5 seconds
        // without input. The ElementsFaded check keeps the alpha from being set again on every
        // later frame.
        if (!ElementsFaded && inactiveTime > inactivityTime)
            SetFaded(true);
    }

    private void SetFaded(bool faded)
    {
        ElementsFaded = faded;
        if (elementsGroup != null)
            elementsGroup.alpha = faded ? 0f : 1f;
    }
}
