/*
 * Turns a press of the ContinueDialogueLine input into a submit event on this object's Selectable.
 * Presses are ignored while the player has paused the game, a check made only when a GameManager
 * exists and no quit is under way.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Lanmevia;

[RequireComponent(typeof(Selectable))]
public class ContinueLineButtonTrigger : MonoBehaviour
{
    private Selectable m_selectable;

    void Awake()
    {
        m_selectable = GetComponent<Selectable>();

        if (m_selectable == null)
        {
            enabled = false;
        }
    }

    void Update()
    {
        if (Singleton<GameManager>.HasInstance && !Singleton<GameManager>.applicationIsQuitting &&
            !GameManager.IsQuittingToMenu && GameManager.IsGamePausedByPlayer)
        {
            return;
        }

        if (GetActionInput())
        {

            // The coroutine runs on the GameManager instance rather than on this component, so it
            // still fires if this object is disabled during the wait. The submit itself is sent
            // one frame later.
            Singleton<GameManager>.Instance.StartCoroutine(ExecuteEventNextFrame());
        }
    }

    IEnumerator ExecuteEventNextFrame()
    {
        yield return null;
        ExecuteEvents.Execute(m_selectable.gameObject,new PointerEventData(EventSystem.current),ExecuteEvents.submitHandler);
    }

    bool GetActionInput()
    {
        return Singleton<InputManager>.Instance.PlayerInput.DialogPlayerActions.ContinueDialogueLine.WasPressed;
    }
}
