/*
 * Calls ManualUpdate once per frame on every registered PlayerInteractable in one shared static
 * list, skipping destroyed entries and inactive objects.
 */
using System.Collections.Generic;
using Lanmevia;
using UnityEngine;

public class InteractableManager : MonoBehaviour
{
    public static List<PlayerInteractable> Interactables = new List<PlayerInteractable>();

    void Update()
    {
        for (int i = 0; i < Interactables.Count; i++)
        {
            var t = Interactables[i];
            if (t && t.gameObject.activeInHierarchy)
            {
                t.ManualUpdate();
            }
        }
    }

    private void OnDisable()
    {
        // The shared list is cleared on disable unless the application is quitting.
        if(!Singleton<GameManager>.applicationIsQuitting)
            Interactables.Clear();   
    }
}
