/*
 * Map icon for a mailbox: on enable it applies its sprite, and with a mailbox assigned it takes
 * the mail's address as title and shows or hides map info on selection.
 */
using Lanmevia;

using UnityEngine;

public class MailboxIcon : MapIconController
{
    public Sprite Icon;
    [HideInInspector]
    public MailBoxObject mailbox;

    private void OnEnable()
    {
        if (Image.sprite != Icon) Image.sprite = Icon;
        if (mailbox != null)
        {
            Title = mailbox.mail.Address.ToString();

            var icon = GetComponent<MapIconController>();
            if (icon != null)
                ColorSelected = icon.ColorSelected;

            OnIconDeselected.AddListener(Singleton<MapIconManager>.Instance.HideInfo);
            OnIconSelected.AddListener(() =>
            {
                var ti = GetComponent<TravelIcon>();
                // Info is shown only when no enabled TravelIcon is on the same object.
                if (ti == null || !ti.enabled) Singleton<MapIconManager>.Instance.ShowInfo(Title, SubTitle);
            });
        }
    }
}
