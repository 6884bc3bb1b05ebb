using Cinemachine;
using UnityEngine;
 
[RequireComponent(typeof(CinemachineVirtualCamera))]
public class CameraFovSetter : MonoBehaviour
{
    [SerializeField] private Vector2 baseAspectRatio = new Vector2(16, 9);
    [SerializeField] [Range(0f, 1f)] private float lerp = 0.5f;
    [SerializeField] private Vector2 fovRange = new Vector2(40, 70);
    // Note: Since each camera has a different Field Of View, we need to individually record the original Field Of View so we
    //       do not average out our Field Of View once multiple cameras are available
    private CinemachineVirtualCamera _virtualCamera;
    private float originalFov;
    private float originalHorizontalFov;
 
    public CinemachineVirtualCamera VirtualCamera
    {
        get
        {
            if (_virtualCamera == null)
            {
                _virtualCamera = GetComponent<CinemachineVirtualCamera>();
            }
 
            return _virtualCamera;
        }
    }
 
    void Awake()
    {
        // Stores the authored vertical FOV and its horizontal value at the base aspect, so later
        // updates do not stack.
        originalFov = VirtualCamera.m_Lens.FieldOfView;
        originalHorizontalFov = Camera.VerticalToHorizontalFieldOfView(originalFov, baseAspectRatio.x / baseAspectRatio.y);
    }
 
    private void OnEnable()
    {
        UpdateFov();
    }
 
    private void LateUpdate()
    {
        UpdateFov();
    }
 
    private void UpdateFov()
    {
        UpdateFov(string.Empty);
    }
 
    private void UpdateFov(string key)
    {
        // Blends the authored vertical FOV with the one that keeps the base horizontal FOV at the
        // current aspect, then clamps. E.g. with lerp 0.5 the result is the midpoint, limited to
        // 40..70.
        VirtualCamera.m_Lens.FieldOfView = Mathf.Clamp(Mathf.Lerp(originalFov, Camera.HorizontalToVerticalFieldOfView(originalHorizontalFov, CameraManager.Instance.MainCamera.aspect), lerp), fovRange.x, fovRange.y);
    }
}
