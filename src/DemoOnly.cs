/*
 * Sets this object's active state when it is enabled, based on build flags or on an expiration
 * date, and can then make it the current UI selection. The date comes from the ButtonExpiration
 * maximum constants. The None mode, or any value without a case, leaves the active state as it is.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using PlayerPrefsWrapping;
using System;

public class DemoOnly : MonoBehaviour
{
    /// <summary>
    /// Each member has an explicit number, so a stored value stays tied to the same member even
    /// though the list is not in numeric order.
    /// </summary>
    public enum Mode
    {
        Demo = 0,
        Playtest = 1,
        Both = 2,
        Full = 5,
        Expiration = 3,
        None = 4,
    }

    public Mode DemoMode;

    public bool updateSelection = true;

    private DateTime _expiration = new DateTime(ButtonExpiration.MAX_YEAR, ButtonExpiration.MAX_MONTH, ButtonExpiration.MAX_DAY);

    public DateTime ExpirationDate { get { return _expiration; } }

    /// <summary>
    /// Only calendar dates are compared, so the object first counts as expired on the day after the
    /// expiration date.
    /// </summary>
    private bool Expired { get { return System.DateTime.Now.Date > ExpirationDate.Date; } }

    private void OnEnable()
    {
        switch (DemoMode)
        {
            case Mode.Demo:
                gameObject.SetActive(BuildManager.DEMO_BUILD);
                break;

            case Mode.Playtest:
                gameObject.SetActive(BuildManager.PLAYTEST_BUILD);
                break;

            case Mode.Both:
                gameObject.SetActive(BuildManager.PLAYTEST_OR_DEMO_BUILD);
                break;

            case Mode.Full:
                gameObject.SetActive(!BuildManager.PLAYTEST_OR_DEMO_BUILD);
                break;

            case Mode.Expiration:
                gameObject.SetActive(Expired);
                break;
        }

        // The selection is cleared first so that selecting this object still goes through even if
        // it is already selected; otherwise the second call would return early. This runs even
        // when the switch above has just deactivated the object.
        if (EventSystem.current != null && updateSelection)
        {
            EventSystem.current.SetSelectedGameObject(null);
            EventSystem.current.SetSelectedGameObject(this.gameObject);
        }


    }
}
