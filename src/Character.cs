/*
 * Registers each character with the character manager's object manager when it is enabled, and
 * removes it from that manager's character list when it is destroyed. If the manager does not
 * exist yet, a coroutine waits for it and then registers. Both paths do nothing while the game is
 * quitting or going back to the menu.
 */
using Lanmevia;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Character : MonoBehaviour
{
    public List<CharacterObjectHolder> bones = new List<CharacterObjectHolder>();

    private void OnEnable()
    {
        if (GameManager.IsQuittingToMenu || Singleton<GameManager>.applicationIsQuitting)
            return;

        if (!Singleton<CharacterManager>.HasInstance)
        {
            // Registration is deferred until the manager exists rather than skipped, so characters
            // enabled before the manager still end up registered.
            StartCoroutine(AddCharacterDelayed());
            return;
        }

        if (Singleton<CharacterManager>.HasInstance && Singleton<CharacterManager>.Instance.ObjectManager != null && this != null)
        {
            Singleton<CharacterManager>.Instance.ObjectManager.AddCharacter(this);
        }
    }

    void OnDestroy()
    {
        if (GameManager.IsQuittingToMenu && !Singleton<GameManager>.applicationIsQuitting)
            this.StopAllCoroutines();

        // Removal only happens during normal play, and only when the manager, its object manager
        // and its list all exist and the list holds this character.
        if (!Singleton<GameManager>.applicationIsQuitting && Singleton<CharacterManager>.HasInstance && !GameManager.IsQuittingToMenu && Singleton<CharacterManager>.Instance.ObjectManager != null && Singleton<CharacterManager>.Instance.ObjectManager.Characters != null && Singleton<CharacterManager>.Instance.ObjectManager.Characters.Contains(this))
            Singleton<CharacterManager>.Instance.ObjectManager.Characters.Remove(this);
    }

    IEnumerator AddCharacterDelayed()
    {
        yield return new WaitUntil(() =>
        {
            return Singleton<CharacterManager>.HasInstance;
        });

        // The coroutine may resume after this component was destroyed; Unity's overloaded equality
        // makes a destroyed component compare equal to null, so it is not registered then.
        if (Singleton<CharacterManager>.Instance.ObjectManager != null && this != null)
        {
            Singleton<CharacterManager>.Instance.ObjectManager.AddCharacter(this);
        }
    }
}
