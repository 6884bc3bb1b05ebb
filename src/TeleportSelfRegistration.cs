/*
 * Registers this object's PlayerTeleport as GameManager's reusable teleport in Awake, and again on
 * enable only when that slot is empty.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerTeleport))]
public class TeleportSelfRegistration : MonoBehaviour
{
    public PlayerTeleport teleport;
    public void Awake()
    {
        GameManager.Instance.ReusableTeleport = teleport;
    }

    public void OnEnable()
    {
        if (GameManager.Instance.ReusableTeleport == null)
        {
            GameManager.Instance.ReusableTeleport = teleport;
        }
    }
}
