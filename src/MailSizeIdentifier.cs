/*
 * Tags a GameObject with a mail size chosen in the Inspector.
 */
using UnityEngine;

public class MailSizeIdentifier : MonoBehaviour
{
    public enum MailSize
    {
        Small, Medium, Large,
    }

    public MailSize size;
}
