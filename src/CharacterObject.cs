/*
 * Hands its game object back to the object pool whenever it is disabled, except while quitting or
 * going back to the menu.
 */
using Lanmevia;
using UnityEngine;

public class CharacterObject : MonoBehaviour
{
    public string objectName;

    public void OnDisable()
    {
        if (!Singleton<ObjectPooling.ObjectPoolManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu)
            ObjectPooling.ObjectPoolManager.StaticReleaseObject(this.gameObject);
    }

}
