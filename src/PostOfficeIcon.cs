/*
 * Handles the map icon for the post office. Its sprite shows whether today's mail has been
 * delivered, selecting it shows its title, and pressing it starts travel to the post office point
 * held by the PlayerManager. Activate and Deactivate switch travel permission and sprite together.
 */
using Lanmevia;

/// <summary>
/// Simple class that only enables and disable the map's post office icon
/// </summary>
public class PostOfficeIcon : MapIconController
{
    public string title = "Post Office"; // Hardcoded text
    public UnityEngine.Sprite defaultIcon;
    public UnityEngine.Sprite availableIcon;
    

    public PointOfInterest PostOfficePoint
    {
        get
        {
            // Looked up on every access rather than cached.
            return Singleton<PlayerManager>.Instance.postofficePOI;
        }
    }

#region Unity Functions 

    [UnityEngine.HideInInspector]
    private void OnEnable()
    {
        if (Image.sprite != PlayerManager.HasDeliveredMailForToday ? availableIcon : defaultIcon)
        {
            // The available sprite is used once today's mail has been delivered, and the default
            // sprite otherwise.
            Image.sprite = PlayerManager.HasDeliveredMailForToday ? availableIcon : defaultIcon;
        }        

        Title = title;
        SubTitle = string.Empty;
        // The action offered for this icon is labelled "Auto Pilot".
        ActionText = "Auto Pilot";

        OnIconPressed.AddListener(Pressed);
        OnIconDeselected.AddListener(Deselect);
        OnIconSelected.AddListener(Select);
    }

    #endregion

    #region Custom functions

    /// <summary>
    /// Changes the sprite and sets it as active
    /// </summary>
    public void Activate()
    {
        AllowTravel = true;
        Image.sprite = availableIcon;
        if (Singleton<PlayerManager>.Instance.Debugging)
            UnityEngine.Debug.Log("Update sprite PostOfficeIcon (map)", gameObject);
    }

    /// <summary>
    /// Changes the sprite and sets it as deactive
    /// </summary>
    public void Deactivate()
    {
        AllowTravel = false;
        Image.sprite = defaultIcon;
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
        // The info panel is hidden before travel is attempted, so it closes even when travel is
        // refused.
        Deselect();

        // Presses made during a teleport or a map open or close animation are ignored.
        if (!MapBehaviour.IsTeleporting && !MapBehaviour.IsTransistioning)
        {
            PostOfficePoint.InitiateTravel(icon);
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
