/*
 * A Button for one entry in a save list that reports itself to a UILoadingManager when it becomes
 * the selected object. Hover and select both go through SetSelected, which passes the screenshot
 * sprite, the location text and the entry's sibling index to Manager.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using PixelCrushers;
using TMPro;
public class UISaveGameEntry : Button
{
    [Tooltip("Text field that shows the name of the save (date).")]
    public TextMeshProUGUI LabelTitle;

    public LocalizeUI LabelTitleLocalizer;

    [Tooltip("Text field used to display type of save (autosave/regular).")]
    public TextMeshProUGUI AutosaveText;

    public LocalizeUI AutosaveTextLocalizer;

    public Image AutosaveImage;

    public Sprite SpriteAutosave;
    public Sprite SpriteRegularSave;

    [Tooltip("Text field that shows the game time of the save.")]
    public TextMeshProUGUI LabelTime;

    [Tooltip("Text field that shows the location (ingame) of the save.")]
    public TextMeshProUGUI LabelLocation;

    public LocalizeUI LabelLocationLocalizer;

    [Tooltip("Text field that shows the actual date (real life time) of the save.")]
    public TextMeshProUGUI LabelRealtime;

    [Tooltip("Image that shows the screenshot associated with the save")]
    public Image Image;

    public Image Outline;

    [HideInInspector]
    public Sprite Sprite;


    [HideInInspector]
    public int SaveSlot;
    [HideInInspector] public UILoadingManager Manager;

    protected override void OnEnable()
    {
        base.OnEnable();
        // navigation is a struct property, so it is copied, changed and assigned back to force
        // vertical movement.
        var nav = navigation;
        nav.mode = Navigation.Mode.Vertical;
        navigation = nav;
    }

    public override void OnPointerEnter(PointerEventData pointerEventData)
    {
        base.OnPointerEnter(pointerEventData);
        SetSelected(pointerEventData);
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        SetSelected(eventData);
    }
    public void SetSelected(BaseEventData data )
    {
        // Reports only when the event system's selected object is this entry, so hovering over an
        // unselected entry changes nothing. Entries without a screenshot sprite or a Manager are
        // skipped, and LabelLocation must be set.
        if (data.selectedObject == gameObject && Image != null && Image.sprite != null && Manager != null)
        {
            Manager.UpdateSelection(Image.sprite, LabelLocation.text, transform.GetSiblingIndex());
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Clears every click listener when the entry is hidden, so whoever enables it again has to
        // add the listeners anew.
        onClick.RemoveAllListeners();
    }
}
