/*
 * Holds one public string, empty by default, on a Unity component.
 */
using UnityEngine;

public class ConversationTeleportButtonID : MonoBehaviour
{
    public string input = string.Empty;
}
