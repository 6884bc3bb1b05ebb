/*
 * Forces its object active on Start and on enable when EnableForDesktop is set. When the flag is
 * cleared, it never changes the object's state.
 */
using UnityEngine;

public class DesktopOnly : MonoBehaviour
{
    public bool EnableForDesktop = true;

    private void Start()
    {
        Refresh();
    }

    private void OnEnable()
    {
        Refresh();
    }

    private void Refresh()
    {
        if (EnableForDesktop)
        {
            gameObject.SetActive(true);
        }
    }
}
