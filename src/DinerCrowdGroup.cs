/*
 * Registers this crowd with the character manager under its quality level, then hides it, and
 * unregisters it on destroy.
 */
using UnityEngine;
using Lanmevia;

public class DinerCrowdGroup : MonoBehaviour
{
    public QualityLevels.Quality quality;

    void Start()
    {
        Singleton<CharacterManager>.Instance.RegisterCrowd(quality, this);
        this.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        // Skips unregistering while the application quits or when no manager instance exists.
        if (Singleton<GameManager>.applicationIsQuitting == false && Singleton<CharacterManager>.HasInstance)
        {
            Singleton<CharacterManager>.Instance.UnregisterCrowd(quality);
        }
    }
}
