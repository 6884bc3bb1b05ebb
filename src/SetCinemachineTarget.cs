/*
 * Sets the attached virtual camera's Follow target to the player when enabled, and to the active
 * player after every world transition. SetTargets uses the player manager's active player when
 * UseActivePlayer is set, otherwise it looks up the first object tagged PlayerTag if
 * AutoFindPlayer is set; with both flags off, enabling leaves Follow as it is. LookAt is never
 * changed here.
 */
using Cinemachine;
using Lanmevia;
using UnityEngine;

[RequireComponent(typeof(CinemachineVirtualCamera))]
public class SetCinemachineTarget : MonoBehaviour
{
    public bool AutoFindPlayer = true;
    public string PlayerTag = "Player";
    private CinemachineVirtualCamera mCamera;

    public bool UseActivePlayer;

    private CinemachineVirtualCamera Camera
    {
        get
        {
            if (mCamera == null)
            {
                mCamera = GetComponent<CinemachineVirtualCamera>();
            }
            return mCamera;
        }
    }

    private bool ShowActivePlayer => !AutoFindPlayer;

    private bool ShowFindPlayer => !UseActivePlayer;
    private void OnEnable()
    {
        SetTargets();
        WorldTransition.OnTransition += UpdateTarget;
    }

    private void OnDisable()
    {
        WorldTransition.OnTransition -= UpdateTarget;
    }

    /// <summary>
    /// Ignores both flags and always follows the active player, if one exists, after any
    /// transition, whichever way it goes.
    /// </summary>
    private void UpdateTarget(bool transitioningToPlayer)
    {
        if (Camera != null && Singleton<PlayerManager>.HasInstance && Singleton<PlayerManager>.Instance.ActivePlayer != null)
        {
            Camera.Follow = Singleton<PlayerManager>.Instance.ActivePlayer.transform;
        }
    }

    public void SetTargets()
    {
        if(UseActivePlayer)
        {
            if (Singleton<PlayerManager>.HasInstance && Singleton<PlayerManager>.Instance.ActivePlayer != null)
            {
                Camera.Follow = Singleton<PlayerManager>.Instance.ActivePlayer.transform;
            }
            // Returns even when no active player exists, so the tag lookup never runs while
            // UseActivePlayer is set.
            return;
        }

        if (AutoFindPlayer)
        {
            // Only one tagged object is returned; if none exists, Follow is left as it is.
            GameObject player = GameObject.FindGameObjectWithTag(PlayerTag);
            if (player)
            {
                Camera.Follow = player.transform;
            }
        }
    }
}
