/*
 * Sits at one tire's contact point. FixedUpdate works out isGrounded, and a manager reads
 * isGrounded and HasTrack to attach, fade or release the TireTrack held in tireTrack.
 */
using UnityEngine;

public class TireTrackController : MonoBehaviour
{
    [HideInInspector]
    public TireTrack tireTrack = null;
    [SerializeField]
    private float fadeTime = 1000f;
    [SerializeField]
    private LayerMask groundedLayerMask;
    [SerializeField]
    private float maxGroundedCheckDistance = 1.0f;
    public bool HasTrack => tireTrack != null;
    public bool IsFading => tireTrack != null && tireTrack.fadeRoutine == null;
    public Vector3 TrackPosition => transform.position;
    public Quaternion TrackRotation => transform.rotation;
    public bool isGrounded;

    public bool debugging;

    public void FadeTrack(float timeOverride)
    {
        if (tireTrack == null)
        {
            Debug.LogError("Attempting to call FadeTrack on null", this.gameObject);
            return;
        }
        tireTrack.FadeTrack(timeOverride);
    }

    private void FixedUpdate()
    {
        if (TireTrackManager.AllowTrackEmission == false)
        {
            isGrounded = false;
            return;
        }


        // The tire counts as grounded only when the snow occlusion sample at it is below 1 and a
        // downward raycast within maxGroundedCheckDistance hits groundedLayerMask.
        if (Atmos.SnowOcclusionSampler.Sample(TrackPosition) < 1)
        {
            if (Physics.Raycast(TrackPosition, Vector3.down, maxGroundedCheckDistance, groundedLayerMask , QueryTriggerInteraction.UseGlobal))
            {
                isGrounded = true;
            }
            else
            {
                isGrounded = false;
            }
        }
        else
        {
            isGrounded = false;
        }
    }

    public void FadeTrack()
    {
        if (tireTrack == null)
        {
            Debug.LogError("Attempting to call FadeTrack on null", this.gameObject);
            return;
        }
        // Uses the serialized fadeTime (default 1000 s) instead of a time chosen by the caller.
        tireTrack.FadeTrack(fadeTime);
    }

    /// <summary>
    /// Needs a held track. The track keeps its world pose under the new parent, so the trail stays
    /// where it was laid. Clearing tireTrack makes HasTrack false. state decides whether the track
    /// stays active, for example to finish a fade.
    /// </summary>
    public void ReleaseTrack(Transform parent, bool state = false)
    {
        if (debugging) Debug.Log("Releasing track, resetting parent to " + parent.name, this.gameObject);
        tireTrack.gameObject.SetActive(state);
        tireTrack.transform.SetParent(parent.transform, true);
        tireTrack = null;
    }
}
