/*
 * Deactivates a button, makes it non-interactable, or destroys it once the current date is past a
 * fixed expiration date, according to the chosen mode. The check runs only in OnEnable, so a
 * button shown before expiry stays as it is until it is enabled again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonExpiration : MonoBehaviour
{
    public enum Mode
    {
        Enable,
        Interactable,
        Destroy
    }

    public static int MAX_YEAR = 2021;
    public static int MAX_MONTH = 6;
    public static int MAX_DAY = 21;

    public Mode mode = Mode.Interactable;

    private Button _button;
    private Button Button {
        get
        {
            if (_button == null)
            {
                _button = GetComponent<Button>();
            }

            return _button;
        }
    }

    /// <summary>
    /// Built from the static year, month and day fields when the component is created, so changing
    /// those fields later does not affect existing instances.
    /// </summary>
    private System.DateTime _expiration = new System.DateTime(MAX_YEAR, MAX_MONTH, MAX_DAY);
    public System.DateTime ExpirationDate
    {
        get
        {
            return _expiration;
        }
    }

    private bool Expired
    {
        get
        {
            // Compares whole dates, so the button stays valid through the whole expiration day and
            // expires from the next day on.
            return System.DateTime.Now.Date > ExpirationDate.Date;
        }
    }

    public void OnEnable()
    {
        UpdateState(mode, Expired);
    }

    private void UpdateState(Mode updateMode, bool expired)
    {
        if (mode == Mode.Enable)
        {
            gameObject.SetActive(!expired);
        } 
        else if (mode == Mode.Interactable)
        {
            Button.interactable = !expired;
        }
        else
        {
            if (expired)
                Destroy(gameObject);
        }
    }
}
