// Stand-in for NGSS (Next-Gen Soft Shadows) contact shadows: holds its settings; renders nothing.
// Instance and isRendering are the project's additions, read by the developer window.
using UnityEngine;

public class NGSS_ContactShadows : MonoBehaviour
{
    public static NGSS_ContactShadows Instance { get; private set; }

    /// <summary>
    /// True while an enabled instance would draw contact shadows.
    /// </summary>
    public static bool isRendering => Instance != null && Instance.isActiveAndEnabled && Instance.ContactShadowsLight != null;

    public Light ContactShadowsLight;
    public int m_raySamples = 16;

    private void OnEnable()
    {
        Instance = this;
    }

    private void OnDisable()
    {
        if (Instance == this)
            Instance = null;
    }
}
