using UnityEngine;
using FMODUnity;
 
public class WildlifeAudioController : MonoBehaviour
{
    public EventReference EventReference;
 
    /// <summary>
    /// Call in Mecanim event
    /// </summary>
    public void PlayFootstep()
    {
        // Plays at this object's position and follows it, so the step sounds from the moving
        // animal.
        RuntimeManager.PlayOneShotAttached(EventReference, gameObject);
    }
}
