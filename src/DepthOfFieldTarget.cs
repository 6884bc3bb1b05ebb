/*
 * Places a focus target in front of the main camera and drives a depth-of-field override from it,
 * in the editor as well as in play. OnEnable parents this object to the camera and registers a
 * priority-999 quick volume holding its own DepthOfField settings. Update copies the inspector
 * values into those settings each frame and ties the focus distance to this object's local z
 * offset. OnDisable destroys the volume.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[ExecuteInEditMode]
public class DepthOfFieldTarget : MonoBehaviour
{
    [Range(0, 50)]
    public float distance = 5;
    [Range(0.05f, 32.0f)]
    public float aperture = 5;
    [Range(1f, 300f)]
    public float focalLength = 70;
    public KernelSize bokeh = KernelSize.Large;

    PostProcessVolume dofVolume;
    DepthOfField dof;

    [HideInInspector] public Camera cam;

    void OnEnable()
    {
        cam = Camera.main;
        transform.parent = cam.transform;
        transform.hideFlags = HideFlags.HideInInspector;

        dof = ScriptableObject.CreateInstance<DepthOfField>();
        dof.enabled.Override(true);

        dof.aperture.overrideState = true;
        dof.focalLength.overrideState = true;
        dof.focusDistance.overrideState = true;
        dof.kernelSize.overrideState = true;

        dofVolume = PostProcessManager.instance.QuickVolume(gameObject.layer, 999, dof);
    }

    // Update is called once per frame
    void Update()
    {
        if (!cam) return;

        dof.aperture.value = aperture;
        dof.focalLength.value = focalLength;
        dof.kernelSize.value = bokeh;
        transform.TransformDirection(cam.transform.forward);
        transform.localPosition = new Vector3(0, 0, distance);
        dof.focusDistance.value = distance;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = new Color(1, 1, 1, 0.5f);
        Gizmos.DrawWireSphere(transform.position, 0.2f);
    }

    void OnDisable()
    {
        if (dofVolume)
        {
            RuntimeUtilities.DestroyVolume(dofVolume, false, false);
        }

        // Undoes the HideInInspector flag set on enable, so the transform can be edited again.
        transform.hideFlags = HideFlags.None;
    }
}
