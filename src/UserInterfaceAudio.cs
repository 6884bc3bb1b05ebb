using FMODUnity;
using UnityEngine;

/// <summary>
/// Plays the menu's click sounds.
/// </summary>
public class UserInterfaceAudio : MonoBehaviour
{
    public EventReference clickNext;

    public void PlayClickNext()
    {
        if (!clickNext.IsNull)
            RuntimeManager.PlayOneShot(clickNext);
    }
}
