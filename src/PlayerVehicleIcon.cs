/*
 * Shows a fixed "Mail Truck" title with an empty subtitle while the vehicle's map icon is
 * selected, and hides it on deselect.
 */
using Lanmevia;

public class PlayerVehicleIcon : MapIconController
{
    private readonly string mapTitle = "Mail Truck";
    private readonly string mapSubtitle = string.Empty;

    #region Unity Functions

    private void OnEnable()
    {
        OnIconDeselected.AddListener(Singleton<MapIconManager>.Instance.HideInfo);
        OnIconSelected.AddListener(() => { Singleton<MapIconManager>.Instance.ShowInfo(mapTitle, mapSubtitle); });
    }

    #endregion
}
