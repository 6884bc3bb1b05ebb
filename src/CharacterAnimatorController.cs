/*
 * Swaps the Animator's runtime controller among a serialized list chosen by index, and registers
 * itself with the character manager under a character name. In the editor, OnValidate defaults the
 * name to the root object's name and the list to the Animator's current controller. SetAnimator
 * applies the controller at once and, if LastResetDay is behind the current game day, also starts
 * a coroutine that waits for LastResetDay to catch up and then applies it again, so the choice
 * survives the day's reset.
 */
using UnityEngine;
using Lanmevia;
using System.Collections;

[RequireComponent(typeof(Animator))]
public class CharacterAnimatorController : MonoBehaviour
{
    [SerializeField] private string characterName = string.Empty;
    private Animator _animator;
    public RuntimeAnimatorController[] AnimatorControllers;

    /// <summary>
    /// -1 is below any game day, so the first SetAnimator call on an active object always schedules
    /// a reapply.
    /// </summary>
    public int LastResetDay = -1;

    private Animator Animator
    {
        get
        {
            if (_animator == null)
            {
                _animator = GetComponent<Animator>();
            }
            return _animator;
        }
    }

    private void OnValidate()
    {
        if(string.IsNullOrEmpty(characterName))
        {
            characterName = transform.root.name;
        }

        if(Animator != null)
        {
            if(AnimatorControllers == null || AnimatorControllers.Length == 0)
            {
                AnimatorControllers = new RuntimeAnimatorController[] { Animator.runtimeAnimatorController };
            }
        }
    }

    void Start()
    {
        RegisterSelf();
    }

    void OnDestroy()
    {
        UnregisterSelf();
    }

    void RegisterSelf()
    {
        // Start assumes CharacterManager already exists; the entry is keyed by characterName, so
        // controllers on objects with the same root name share one key.
        Singleton<CharacterManager>.Instance.CharacterAnimatorControllers.Add(characterName, this);
    }

    void UnregisterSelf()
    {
        if (Singleton<CharacterManager>.HasInstance && !Singleton<GameManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu)
        {
            Singleton<CharacterManager>.Instance.CharacterAnimatorControllers.Remove(characterName);
        }
    }

    public void SetAnimator(int index)
    {
        // Example: LastResetDay 3 and game day 4 starts the wait; once something sets LastResetDay
        // to 4, the repeated call finds 4 < 4 false and does not schedule again. Inactive objects
        // cannot run coroutines, so they get no reapply.
        if(LastResetDay < Singleton<TimeManager>.Instance.Timer.GameTime.Day && base.gameObject.activeInHierarchy)
        {
            StartCoroutine(WaitForReset(index));
        }

        // The range check runs after scheduling, so an out-of-range index still starts the wait
        // and logs the error again when it reruns.
        if (index < 0 || index >= AnimatorControllers.Length)
        {
            Debug.LogError($"SetAnimator was called with index out of bounds {index}, expected index between 0 and {AnimatorControllers.Length}", gameObject);
            return;
        }
        Animator.runtimeAnimatorController = AnimatorControllers[index];
    }

    private IEnumerator WaitForReset(int index)
    {
        yield return new WaitUntil(() => LastResetDay >= Singleton<TimeManager>.Instance.Timer.GameTime.Day);
        SetAnimator(index);
    }
}
