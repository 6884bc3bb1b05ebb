/*
 * Each time the object is enabled, clears the EventSystem selection and then reselects this
 * object's Button across several end-of-frame waits, making it the highlighted, navigable UI
 * element.
 */
using InControl;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ForceSelection : MonoBehaviour
{

    void OnEnable()
    {
        StartCoroutine(StartEnableRoutine());
    }

    public IEnumerator StartEnableRoutine()
    {
        EventSystem.current.SetSelectedGameObject(null);
        yield return new WaitForEndOfFrame();
        EventSystem.current.SetSelectedGameObject(gameObject);
        yield return new WaitForEndOfFrame();
        gameObject.GetComponent<Button>().Select();
        yield return new WaitForEndOfFrame();
        gameObject.GetComponent<Button>().OnSelect(null);
        yield return new WaitForEndOfFrame();
    }
}
