/*
 * Hands its GameObject back to the pool when disabled, unless the application is quitting or
 * returning to menu.
 */
using UnityEngine;


namespace ObjectPooling
{
    public class ObjectPoolRelease : MonoBehaviour
    {
        private void OnDisable()
        {
            if (!ObjectPoolManager.applicationIsQuitting && !GameManager.IsQuittingToMenu)
            {
                ObjectPoolManager.StaticReleaseObject(gameObject);
            }
        }
    }
}
