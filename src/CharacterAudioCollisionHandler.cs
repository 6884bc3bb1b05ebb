/*
 * Character variant of the surface handler that always uses raycasts and adds itself to
 * AICharacterManager's CharacterAudioHandlers list. Surface updates happen only when ManualUpdate
 * is called, which either mirrors the player's surface or runs the raycast.
 */
using System.Collections;
using Lanmevia;
using UnityEngine;

public class CharacterAudioCollisionHandler : AudioCollisionHandler
{
    [Tooltip("Prevent Character from checking surface type and use player surface. " +
        "When enabled the Character will simply use the surface type the player has detected.")] 
    public bool MirrorPlayerSurface;

    void OnEnable()
    {
        UseRaycastForSurface = true;

        // Registration waits 0.2 seconds, then checks every frame until AICharacterManager exists.
        StartCoroutine(WaitForAICharacterManager(0.2f, () => {
            AICharacterManager.Instance.CharacterAudioHandlers.Add (this);
        }));
    }

    IEnumerator WaitForAICharacterManager(float delay, System.Action callback)
    {
        yield return Yielders.Get(delay);
        while (!AICharacterManager.HasInstance)
        {
            yield return null;
        }

        callback?.Invoke();
    }

    void OnDisable()
    {
        if (!Singleton<GameManager>.applicationIsQuitting && 
            AICharacterManager.HasInstance && AICharacterManager.Instance.CharacterAudioHandlers != null &&
            AICharacterManager.Instance.CharacterAudioHandlers.Contains (this))
        {
            AICharacterManager.Instance.CharacterAudioHandlers.Remove(this);
        }
    }

    public void ManualUpdate()
    {
        if (MirrorPlayerSurface)
        {
            MirrorPlayerSurfaceType();

            return;
        }

        if (UseRaycastForSurface)
        {
            UpdateRaycastRoads();
        }
    }

    /// <summary>
    /// Snow replaces the player's surface only when the player is in a vehicle during the
    /// SeasonsGreetings campaign.
    /// </summary>
    void MirrorPlayerSurfaceType()
    {
        if (PlayerManager.Instance.IsInVehicle && GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            AudioController.GroundType = CharacterAudioControllerFMOD.FootstepGroundType.Snow;
        }
        else
        {
            AudioController.GroundType = PlayerManager.Instance.PlayerAudioController.GroundType;
        }
    }
}
