using UnityEngine;
using Lanmevia;

/// <summary>
/// Handles finding PhotoCamera and setting its "PlayerPOV" transform
/// to the position of this script
/// </summary>
public class PhotoCameraPlayerPOV : MonoBehaviour
{
    /// <summary>
    /// This reassigns the POV each time the object is enabled, so the camera follows a re-spawned
    /// player object.
    /// </summary>
    void OnEnable()
    {
        // We need to add this check for it to function on re-entry
        if(GameManager.CurrentCampaign == Campaign.Classic)
            Singleton<PhotoCamera>.Instance.playerPOV = transform;
    }
}
