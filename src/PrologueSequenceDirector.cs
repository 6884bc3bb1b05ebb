/*
 * On enable, registers PrologueDirector on the GameManager singleton. It logs an error and
 * registers nothing when GameManager does not exist yet or no director is assigned.
 */
using Lanmevia;
using UnityEngine;
using UnityEngine.Playables;

public class PrologueSequenceDirector : MonoBehaviour
{
    public PlayableDirector PrologueDirector;

    private void OnEnable() {
        if(GameManager.HasInstance) {
            if (PrologueDirector == null) {
                Debug.LogError("PrologueDirector NullReferenceException", gameObject);
                return;
            }

            GameManager.Instance.PrologueDirector = PrologueDirector;
        } else {
            Debug.LogError("PrologueDirector registered before GameManager", gameObject);
        }
        
    }
}
