/*
 * Advances specialEvent to its next part when FinishStep runs, starting GoToNextPart as a
 * coroutine here.
 */
using UnityEngine;

public class SpecialEventFreeroam : MonoBehaviour
{
    [SerializeField] private SpecialEvent specialEvent;

    void FinishStep()
    {
        StartCoroutine(specialEvent.GoToNextPart());
    }
}
