/*
 * On Awake and on every enable, the object is activated if AllowDesktop is set and deactivated
 * otherwise. The same choice is made on every call.
 */
using UnityEngine;

public class PS5Only : MonoBehaviour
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
            UpdatePS5ActiveState();
            }
        }

    private void UpdatePS5ActiveState()
        {
        // After this the object stays off until external code re-enables it, and enabling it
        // immediately runs the check again.
        gameObject.SetActive(false);
        }

    private void UpdateDesktopActiveState()
        {
        gameObject.SetActive(true);
        }
    }
