/*
 * Links this virtual camera to the Cinemachine brain's camera-activated event. When this camera,
 * or a ClearShot group it belongs to, goes live, it sends its depth-of-field settings to
 * ConversationManager and moves to the top of its priority queue. OnEnable subscribes straight
 * away if GameManager has a brain. If there is no GameManager yet, it waits for
 * initializationComplete and then runs AddCameraListener, which can also search the scene for a
 * brain. OnCameraChanged picks one of three outcomes: the ClearShot path, the direct-match path,
 * or dropping this camera's priority to 0 when another camera went live.
 */
using UnityEngine;
using Cinemachine;
using UnityEngine.Rendering.PostProcessing;
 
/// <summary>
/// Sets the depth of field properties.
/// </summary>
[RequireComponent(typeof(CinemachineVirtualCamera))]
public class CameraDepthOfFieldController : MonoBehaviour
{
    /// <summary>
    /// Reset this camera's priority when another camera is activated.
    /// </summary>
    [Tooltip("Reset this camera's priority when another camera is activated.")]
    public bool ResetCameraPriority = true;
 
    [SerializeField]
    private bool debugging = false;
 
    /// <summary>
    /// Enable or disable the Depth of Field effect when this camera is activated/switched to.
    /// </summary>
    [Tooltip("Enable or disable the Depth of Field effect when this camera is activated/switched to.")]
    [SerializeField]
    private bool enableDepthOfField;
    [SerializeField]
    public float focusDistance;
    [SerializeField]
    public float focalLength;
    [SerializeField]
    public float aperature;
    [SerializeField]
    public KernelSize maxBlurSize;
 
    private CinemachineVirtualCamera _camera;
    private CinemachineVirtualCamera Camera
    {
        get
        {
            if (_camera == null)
            {
                // Fetched on first use, so the property also works if it is read before Awake has
                // run.
                _camera = GetComponent<CinemachineVirtualCamera>();
            }
 
            return _camera;
        }
    }
 
    private void Awake()
    {
        _camera = GetComponent<CinemachineVirtualCamera>();
    }
 
    private void OnEnable()
    {
        // No listener is added while the application is quitting or returning to the menu.
        if (GameManager.applicationIsQuitting || GameManager.IsQuittingToMenu)
        {
            return;
        }
 
        if (GameManager.HasInstance && GameManager.Instance.cinemachineBrain != null && GameManager.Instance.cinemachineBrain.m_CameraActivatedEvent != null)
        {
            GameManager.Instance.cinemachineBrain.m_CameraActivatedEvent.AddListener(OnCameraChanged);
        }
        else if (!GameManager.HasInstance)
        {
            // Subscription is deferred until GameManager reports that initialization is complete.
            GameManager.initializationComplete += AddCameraListener;
        }
        else if(GameManager.HasInstance && GameManager.Instance.cinemachineBrain == null)
        {
            Debug.LogError("DepthOfFieldController.OnEnable() was called while cinemachineBrain was null", gameObject);
        }
    }
 
    private void AddCameraListener()
    {
        // Unsubscribes first, so each deferral runs this method at most once.
        GameManager.initializationComplete -= AddCameraListener;
 
        if (GameManager.HasInstance && GameManager.Instance.cinemachineBrain != null && GameManager.Instance.cinemachineBrain.m_CameraActivatedEvent != null)
        {
            GameManager.Instance.cinemachineBrain.m_CameraActivatedEvent.AddListener(OnCameraChanged);
        }
        else if (!GameManager.HasInstance)
        {
            // Passing true lets the search include inactive objects.
            CinemachineBrain cinemachineBrain = FindObjectOfType<CinemachineBrain>(true);
 
            if (cinemachineBrain)
            {
                cinemachineBrain.m_CameraActivatedEvent.AddListener(OnCameraChanged);
            }
            else
            {
                Debug.LogError("DepthOfFieldController.OnEnable() was called while gameManager instance was null. Searching for component yielded null.", gameObject);
            }
        }
        else if (GameManager.HasInstance && GameManager.Instance.cinemachineBrain == null)
        {
            Debug.LogError("DepthOfFieldController.OnEnable() was called while cinemachineBrain was null", gameObject);
        }
    }
 
    private void OnDisable()
    {
        if (GameManager.HasInstance && !GameManager.applicationIsQuitting)
        {
            GameManager.Instance.cinemachineBrain.m_CameraActivatedEvent.RemoveListener(OnCameraChanged);
        }
    }
 
    private void OnCameraChanged(ICinemachineCamera newCamera, ICinemachineCamera oldCamera)
    {
        // The ClearShot path is taken when the new camera has a ClearShot, is a sibling of this
        // camera, or is this camera's parent.
        if (newCamera.VirtualCameraGameObject.GetComponent<CinemachineClearShot>() ||
            newCamera.VirtualCameraGameObject.transform.parent == transform.parent ||
            newCamera.VirtualCameraGameObject.transform == transform.parent)
        {
            // Unity's GetComponentInParent also checks the object itself before walking up to its
            // parents.
            CinemachineClearShot clearshot = newCamera.VirtualCameraGameObject.GetComponentInParent<CinemachineClearShot>();
 
            if (clearshot == null)
            {
                clearshot = newCamera.VirtualCameraGameObject.GetComponent<CinemachineClearShot>();
 
            }
            if (clearshot != null)
            {
                foreach (var child in clearshot.ChildCameras)
                {
                    // Because && binds tighter than ||, this matches one of three cases. The child
                    // is this camera and has positive priority. The child's parent is this camera
                    // and that parent has positive priority. Or this camera is a live child of the
                    // ClearShot and the child's parent has positive priority. The first match
                    // applies depth of field and ends the handler, which skips the checks below.
                    if (child.VirtualCameraGameObject == Camera.VirtualCameraGameObject && child.Priority > 0 || child.ParentCamera.VirtualCameraGameObject == Camera.VirtualCameraGameObject && child.ParentCamera.Priority > 0 || clearshot.IsLiveChild(Camera, false) && child.ParentCamera.Priority > 0)
                    {
                        if (debugging)
                        {
                            Debug.Log("Update DepthOfField for Clearshot child " + Camera.VirtualCameraGameObject.name, Camera.VirtualCameraGameObject);
                        }
                        SetDepthOfField();
                        return;
                    }
                }
            }
        }
 
        // Direct match: this camera itself just went live.
        if (newCamera.VirtualCameraGameObject == Camera.VirtualCameraGameObject)
        {
            if (debugging)
            {
                Debug.Log("Updating DepthOfField for " + Camera.VirtualCameraGameObject.name, Camera.VirtualCameraGameObject);
            }
            SetDepthOfField();
            CinemachineClearShot clearshot = GameManager.Instance.cinemachineBrain.ActiveVirtualCamera.VirtualCameraGameObject.GetComponentInParent<CinemachineClearShot>();
 
            // A ClearShot above the active camera that still has positive priority is set to 0 so
            // it stops competing, unless it is the new camera's own parent.
            if (clearshot != null && clearshot.Priority > 0 && clearshot.transform != newCamera.VirtualCameraGameObject.transform.parent)
            {
                clearshot.Priority = 0;
            }
            // Ranks this camera first among cameras that share its priority.
            Camera.MoveToTopOfPrioritySubqueue();
        }
        else if (ResetCameraPriority && Camera != GameManager.Instance.VehicleCamera)
        {
            Camera.Priority = 0;
        }
    }
 
    public void UpdateCameraChanged(CinemachineVirtualCamera vCam)
    {
        // Passing null as the old camera works because OnCameraChanged never reads that argument.
        OnCameraChanged(vCam, null);
    }
 
    private void SetDepthOfField()
    {
        ConversationManager.Instance.SetDepthOfField(enableDepthOfField, focusDistance, focalLength, aperature, maxBlurSize, gameObject);
    }
}
