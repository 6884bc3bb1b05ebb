/*
 * Drives a post office's minimap marker. On enable it registers the waypoint and icon with the
 * MinimapWaypoint singleton and hides the icon. Activate and Deactivate switch the icon and both
 * range sprites of its scaling component between the available and default sprites, and notify
 * that singleton.
 */
using UnityEngine;

public class PostOfficeWaypoint : MonoBehaviour
{
    public SpriteRenderer Icon;
    public Sprite defaultIcon;
    public Sprite availableIcon;
    public GameObject Waypoint;
    public MinimapIconScaling scaling;
    
    public void OnEnable()
    {
        SimpleSingleton<MinimapWaypoint>.Instance.RegisterPostOffice(Waypoint, Icon);
        Icon.enabled = false;
    }

    public void Activate()
    {
        if(PlayerManager.Instance.Debugging) Debug.Log("Enable post office waypoint. Set Icon: " + Icon.sprite.name, this.gameObject);
        Icon.sprite = availableIcon;
        scaling.IconInRange = availableIcon;
        scaling.IconOutOfRange = availableIcon;
        Icon.enabled = true;
        SimpleSingleton<MinimapWaypoint>.Instance.ActivatePostOffice();
    }

    public void Deactivate()
    {
        Icon.sprite = defaultIcon;
        Icon.enabled = false;
        scaling.IconInRange = defaultIcon;
        scaling.IconOutOfRange = defaultIcon;
        SimpleSingleton<MinimapWaypoint>.Instance.DeactivatePostOffice();
    }
}
