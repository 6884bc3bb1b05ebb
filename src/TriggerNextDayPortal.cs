/*
 * Makes its box collider a trigger and advances the day by one each time any collider enters, with
 * no tag check.
 */
using UnityEngine;
using Lanmevia;

[RequireComponent(typeof(BoxCollider))]
public class TriggerNextDayPortal : MonoBehaviour
{
    private BoxCollider mBox;
    public BoxCollider Box
    {
        get
        {
            if (mBox == null) mBox = GetComponent<BoxCollider>();
            return mBox;
        }
    }
    private void OnEnable()
    {
        if (!Box.isTrigger) Box.isTrigger = true;
    }

    private void OnTriggerEnter(Collider other)
    {
        Singleton<TimeManager>.Instance.IncrementDay();
    }
}
