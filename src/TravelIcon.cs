using Lanmevia;
using UnityEngine;

/// <summary>
/// Main class used for travel icons. The POI script creates 
/// it's travel icon child and assign it a reference to self
/// </summary>
public class TravelIcon : MapIconController
{

    #region Public Variables

    public Sprite Icon;

    public Vector2 IconSize = new Vector2(15, 15);


    [HideInInspector]
    public PointOfInterest PointOfInterest;

    #endregion
 

    #region Unity Functions

    private void OnEnable()
    {
        if (PointOfInterest != null)
        {
            // ActionText, sprite and size are copied from the point of interest every time the
            // icon is enabled.
            gameObject.name = "Travel Icon: " + PointOfInterest.ActionText;
            ActionText = PointOfInterest.ActionText;
            Icon = PointOfInterest.IconSprite;
            IconSize = PointOfInterest.IconSize;

            MailboxIcon mailboxIcon = GetComponent<MailboxIcon>();

            // Only set the sprite if there is no mailbox (mailbox icons set their own sprite)
            if (Image.sprite != Icon && mailboxIcon == null) {
                SetIcon();
            }
            Title = PointOfInterest.Name;

            OnIconPressed.AddListener(Pressed);
            OnIconDeselected.AddListener(Deselect);
            OnIconSelected.AddListener(Select);

            AllowTravel = true;

            // An undiscovered point keeps this component disabled; the GameObject stays visible
            // only when an enabled mailbox icon is attached.
            if (!PointOfInterest.IsDiscovered)
            {
                enabled = false;

                if (mailboxIcon == null || !mailboxIcon.enabled)
                {
                    gameObject.SetActive(false);
                    // hide the minimap object when undiscovered
                    if (PointOfInterest != null)
                    {
                        if (PointOfInterest.iconMinimap != null) { 
                            PointOfInterest.iconMinimap.icon.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Functions
    /// <summary>
    /// Sets the icon sprite and size
    /// </summary>
    public void SetIcon()
    {
        Image.sprite = Icon;
        Image.rectTransform.sizeDelta = IconSize;
    }

    private void Select()
    {
        Singleton<MapIconManager>.Instance.ShowInfo(Title, SubTitle);
    }

    private void Deselect()
    {
        Singleton<MapIconManager>.Instance.HideInfo();
    }

    private void Pressed(MapIconController icon)
    {
        if (!MapBehaviour.IsTeleporting && !MapBehaviour.IsTransistioning)
        {
            // After travel starts the map is closed.
            PointOfInterest.InitiateTravel(icon);
            // close map
            Singleton<MapBehaviour>.Instance.ToggleShowMap(false);
        }
        else
        {
            Deselect();
        }
    }

    #endregion

    #region Private Functions

    private void OnDisable()
    {
        OnIconPressed.RemoveListener(Pressed);
        OnIconDeselected.RemoveListener(Deselect);
        OnIconSelected.RemoveListener(Select);
    }

    #endregion
}
