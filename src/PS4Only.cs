/*
 * Sets the object active on Awake and on each enable when AllowDesktop is true, and inactive when
 * it is false.
 */
using UnityEngine;

public class PS4Only : MonoBehaviour
{
    [Tooltip("Flag true to allow playstation only to also work on desktop platforms. Useful for controller related scripts, for example.")]
    public bool AllowDesktop = false;

    void Awake()
    { 
        UpdateActiveState();
    }

    private void OnEnable()
    {
        UpdateActiveState();
    }

    private void UpdateActiveState()
    {
        if (AllowDesktop)
        {
            UpdateDesktopActiveState();
        }
        else
        {
            UpdatePS4ActiveState();
        }
    }

    private void UpdatePS4ActiveState()
    {
        // Once inactive, OnEnable does not run again until something else re-enables the object.
        gameObject.SetActive(false);
    }

    private void UpdateDesktopActiveState()
    {
        gameObject.SetActive(true);
    }
}
