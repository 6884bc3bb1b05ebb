/*
 * When the player enters a trigger collider, moves the player camera's orbit and follow distance
 * smoothly to CameraDistanceOnEnter over TransitionTime seconds. When the player leaves, moves it
 * to CameraDistanceOnExit. A shrinking distance counts as going inside and sets the interior
 * ambience and AudioControllerFMOD.IsInside. With multipleColliders, a count of entered colliders
 * holds back the exit transition until the last collider is left. Only one transition runs at a
 * time: each new request stops the previous one and starts from the current distance. Fast travel
 * and autopilot events clear the interior audio state and the count.
 */
using System.Collections;
using UnityEngine;
 
[RequireComponent(typeof(Collider))]
public class CameraDistanceTrigger : MonoBehaviour
{
    public const string PLAYER_TAG = "Player";
 
    [Tooltip("Time it takes to lerp the camera from A to B")]
    public float TransitionTime = 1f;
	public bool UseCustomExitDistance;
    public bool CompareTag = true;
    public float CameraDistanceOnEnter = 4.25f;
    private float cameraDistanceOriginal = -1;
    public float CameraDistanceOnExit = 4.25f;
    /// <summary>
    /// Unless UseCustomExitDistance is set, OnEnable replaces the inspector exit value with this
    /// one on every enable.
    /// </summary>
    private const float DEFAULT_EXIT_DISTANCE = 4.25f;
    private Coroutine cameraTransitionRoutine;
    public bool multipleColliders;
    private int enteredCollidersCount = 0;
    private Collider _collider = null;
 
    [Tooltip("Flag to update the InteriorAmbienceController when entering/exiting buildings. Leave ticked off if the building handles its own ambience (such as the diner).")]
    public bool UseInteriorAmbience;
 
    private Collider Collider
    {
        get
        {
            if (_collider == null)
            {
                _collider = GetComponent<Collider>();
            }
            return _collider;
        }
    }
 
    private void OnEnable()
    {
        if (Collider != null && Collider.isTrigger == false)
        {
            Debug.LogWarning(gameObject.name + " does not have a trigger collider. Please ensure this object has at least 1 collider set as trigger for this script to function.", gameObject);
        }
 
		if (!UseCustomExitDistance)
		{
			CameraDistanceOnExit = DEFAULT_EXIT_DISTANCE;
		}
 
        FastTravelPoint.OnPlayerFastTravel += OnFastTravel;
        AutoPilotPoint.OnPlayerAutoPilot += OnAutoPilot;
    }
 
    private void OnDisable()
    {
        FastTravelPoint.OnPlayerFastTravel -= OnFastTravel;
        AutoPilotPoint.OnPlayerAutoPilot -= OnAutoPilot;
    }
 
    private void OnFastTravel()
    {
        ResetInteriorAudioState();
    }
 
    private void OnAutoPilot()
    {
        ResetInteriorAudioState();
    }
 
    private void ResetInteriorAudioState()
    {
        if (GameManager.Instance.InteriorAmbienceController != null)
        {
            GameManager.Instance.InteriorAmbienceController.SetInterior(false);
        }
 
        AudioControllerFMOD.IsInside = false;
 
        // The count is reset so that a count left over from an exit that never fired cannot hold
        // back the next exit transition.
        if (multipleColliders)
        {
            enteredCollidersCount = 0;
        }
    }
 
    private void OnTriggerEnter(Collider other)
    {
        // With CompareTag off, any collider, not just the player's, triggers the transition.
        if (CompareTag && other.CompareTag(PLAYER_TAG) == false)
        {
            return;
        }
 
        if (multipleColliders)
        {
            enteredCollidersCount++;
        }
        StartCameraTransition(CameraDistanceOnEnter);
    }
 
    private void OnTriggerStay(Collider other)
    {
        if (CompareTag && other.CompareTag(PLAYER_TAG) == false)
        {
            return;
        }
 
        //fix for issue where userPlayerCameraController is disabled while we're driving in/out of an area with this trigger.
        if (cameraTransitionRoutine == null && GameManager.Instance.PlayerCameraController.mouseOrbit.Distance > CameraDistanceOnEnter)
        {
            if (multipleColliders)
            {
                enteredCollidersCount++;
            }
            StartCameraTransition(CameraDistanceOnEnter);
        }
    }
 
    private void OnTriggerExit(Collider other)
    {
        if (CompareTag && other.CompareTag(PLAYER_TAG) == false)
        {
            return;
        }
 
        if (multipleColliders)
        {
            enteredCollidersCount--;
        }
 
        // Example: entering two colliders gives a count of 2. Leaving one drops it to 1 and
        // returns here. Leaving the second drops it to 0 and starts the exit transition.
        if (multipleColliders && enteredCollidersCount > 0)
        {
            return;
        }
        StartCameraTransition(CameraDistanceOnExit);
    }
 
    private void StartCameraTransition(float distance)
    {
        // Stopping the running coroutine keeps two transitions from writing the distance at the
        // same time.
        if (cameraTransitionRoutine != null)
        {
            StopCoroutine(cameraTransitionRoutine);
            cameraTransitionRoutine = null;
        }
        cameraTransitionRoutine = StartCoroutine(TransitionCamera(distance));
    }
 
    private IEnumerator TransitionCamera(float distance)
    {
        float i = 0;
        float rate = 1 / TransitionTime;
        float start = GameManager.Instance.PlayerCameraController.mouseOrbit.Distance;
        float end = distance;
        float newDistance = 0;
 
        if (GameManager.Instance.InteriorAmbienceController != null)
        {
            if (UseInteriorAmbience)
            {
                // A start distance greater than the end distance means the camera is moving
                // closer, which is treated as entering an interior.
                GameManager.Instance.InteriorAmbienceController.SetInterior(start > end);
            }
            else if (start <= end) // only run when going outside
            {
                GameManager.Instance.InteriorAmbienceController.SetInterior(false);
            }
        }
        AudioControllerFMOD.IsInside = start > end;
 
        // Example: with TransitionTime 1 and a frame time of 0.02, i reaches about 1 after 50
        // frames. Mathf.Lerp clamps t, so the last step lands exactly on the end distance.
        while (i <= 1f)
        {
            i += Time.deltaTime * rate;
            newDistance = Mathf.Lerp(start, end, i);
            GameManager.Instance.PlayerCameraController.mouseOrbit.Distance = newDistance;
            GameManager.Instance.PlayerCameraController.smoothFollow.Distance = newDistance;
            yield return null;
        }
        yield return null;
        // Clearing the handle lets OnTriggerStay and later triggers see that no transition is
        // running.
        cameraTransitionRoutine = null;
    }
}
