/*
 * Ends the intro when the player releases interact at the house. It clears the tutorial wait,
 * hides the Disable objects and starts a coroutine for the next day. After one second, that
 * coroutine shows the Enable objects, pauses time, hooks suitcase removal to the next fade,
 * continues the flow handler and hides this object.
 */
using Lanmevia;
using InControl;
using System.Collections;
using UnityEngine;

public class IntroEnterHouseListener : MonoBehaviour
{
    public GameObject[] Disable;
    public GameObject[] Enable;
    public EndDayEvent EndDayEventScript;

    void Update()
    {
        if (Singleton<InputManager>.Instance.PlayerInput.Interact.WasReleased)
        {
            // Turned off first so that later frames cannot start the sequence again.
            enabled = false;
            EnterHouse();
        } 
    }

    public void EnterHouse()
    {
        Singleton<PlayerManager>.Instance.OverrideItemAnimations = false;
        IntroTutorial.WaitForStepCompletion = false;

        StartCoroutine(TriggerNextDay());

        foreach (GameObject GAM in Disable)
        {
            // Detaches this object to the scene root before a listed object is hidden, so hiding a
            // parent cannot deactivate it and stop TriggerNextDay. This only happens when Disable
            // is non-empty.
            transform.SetParent(null);
            GAM.gameObject.SetActive(false);
        }
    }

    private IEnumerator TriggerNextDay()
    {
        //This keeps the first day the same, no matter how fast the intro finished.
        PlayerManager.HasDeliveredMailForToday = false;
        Singleton<PlayerManager>.Instance.postoffice.Icon.enabled = false; //Remove symbol on map
        SimpleSingleton<MinimapWaypoint>.Instance.mailboxObjects.Clear();
        yield return Yielders.Get(1f);

        foreach (GameObject GA in Enable)
        {
            GA.gameObject.SetActive(true);
        }

        Singleton<TimeManager>.Instance.ForcedPause = true;  // Stop time while loading next day.
        // RemoveSuitcase removes itself from OnFaded, so it runs on the first fade only.
        Singleton<GameManager>.Instance.FlowHandler.OnFaded.AddListener(RemoveSuitcase);
        Debug.Log("IntroEnterHouseListener calling FlowHandler.Continue()");
        Singleton<GameManager>.Instance.FlowHandler.Continue(FlowHandler.State.Continue);
        gameObject.SetActive(false);

        AudioControllerFMOD fmod = Singleton<GameManager>.Instance.FMODListenerObject.GetComponent<AudioControllerFMOD>();
        if (fmod == null)
        {
            Debug.LogError("Failed to find Audio Controller", gameObject);
            yield break;
        }
        fmod.PlayMusic();
    }

    void RemoveSuitcase()
    {
        Singleton<CharacterManager>.Instance.ObjectManager.RemoveObjectFromCharacter("Suitcase", "Meredith Weiss");
        Singleton<GameManager>.Instance.FlowHandler.OnFaded.RemoveListener(RemoveSuitcase);
    }
}
