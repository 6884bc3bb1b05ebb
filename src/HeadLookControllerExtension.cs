/*
 * Keeps a character's head turned toward the nearest object carrying a configured tag and sets the
 * animator's close-by flag. Each LateUpdate, when auto targeting is on, it picks the closest
 * cached candidate within range, drops the target while a listed animation state plays, and then
 * either passes the target position to the HeadLookController or clears it. The candidate list is
 * rebuilt by FindTargets on Start, when the list is empty, when a player or character enters the
 * trigger, and through the static refresh event. SetLookAtTarget and EnableLookAt turn auto
 * targeting off or on, and the static reset event turns it back on for every instance.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Lanmevia;
using IxlaVio;

public class HeadLookControllerExtension : MonoBehaviour
{
    /// <summary>
    /// Each name is checked against layer 0 and layer 1; a match clears the target for that frame.
    /// </summary>
    [SerializeField, Tooltip("All the animation states where the head look is not allowed to affect the animations")]
    private string[] unallowedAnimationStates;

    private HeadLookController _headLookController;
    private EyeController eyeController;
    private Animator animator;

    public Transform target;

    /// <summary>
    /// Looks the controller up on first access, so it works even before OnEnable has run.
    /// </summary>
    public HeadLookController HeadLookController
    {
        get
        {
            if (_headLookController == null)
            {
                _headLookController = GetComponent<HeadLookController>();
            }

            return _headLookController;
        }
        private set
        {
            _headLookController = value;
        }
    }

    /// <summary>
    /// Static events shared by all instances; each instance subscribes its own handlers.
    /// </summary>
    public static RefreshTargetEvent OnRefreshTargets;
    public static ResetTargetEvent OnResetTarget;

    // Events
    public delegate void RefreshTargetEvent();

    public delegate void ResetTargetEvent();

    public static void ResetAllTargets()
    {
        OnResetTarget();
    }

    private void Awake()
    {
        // Subscribed for the object's whole lifetime, so a global reset also reaches disabled
        // instances.
        OnResetTarget += ResetTargetLookAt;
    }

    private void OnDestroy()
    {
        OnResetTarget -= ResetTargetLookAt;
    }

    private void OnEnable()
    {
        GetComponents();
        // Subscribed only while enabled, so disabled instances ignore refresh requests.
        OnRefreshTargets += FindTargets;
    }

    private void OnDisable()
    {
        OnRefreshTargets -= FindTargets;
    }

    private void GetComponents()
    {
        if (HeadLookController == null)
        {
            HeadLookController = GetComponent<HeadLookController>();
        }

        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
    }

    public static void InvokeTargetRefresh()
    {
        if (OnRefreshTargets != null)
        {
            OnRefreshTargets.Invoke();
        }
    }

    [SerializeField] private bool autoTarget = true;
    [SerializeField] private string autoTargetTag = "EyeControllerTarget";
    [SerializeField] private float autoTargetDistance = 10f;

    /// <summary>
    /// Cache of candidate transforms, filled by FindTargets and scanned every LateUpdate.
    /// </summary>
    private List<Transform> markedTargets = new List<Transform>();

    private void Start()
    {
        if (autoTarget)
        {
            FindTargets();
        }
    }

    const string KEY_CLOSEBY = "CharacterCloseBy";
    private const string TAG_PLAYER = "Player";
    private const string TAG_CHARACTER = "InteractableCharacter";
    private void LateUpdate()
    {
        bool awayFromWall = true;
        if (autoTarget)
        {
            float distance = autoTargetDistance;
            float tempDistance = Mathf.Infinity;

            // With an empty list, a rescan happens only once the initial scenes are loaded, and
            // that frame skips the animator update; before then the previous target stays.
            if (markedTargets == null || markedTargets.Count == 0 && UILoadingStreamer.LoadedInitialScenes)
            {
                FindTargets();
                return;
            }

            if (markedTargets != null && markedTargets.Count > 0)
            {
                // Cleared every frame so a target that goes out of range or inactive is dropped.
                // For example, with range 10 and candidates at 12 and 4, the one at 4 wins; if all
                // are past 10, no target is chosen.
                target = null;

                for (int i = 0; i < markedTargets.ToList().Count; i++)
                {
                    if (markedTargets[i] && markedTargets[i] != null && markedTargets[i] != null && markedTargets[i].gameObject.activeInHierarchy)
                    {
                        tempDistance = Vector3.Distance(transform.position, markedTargets[i].position);
                        if (tempDistance < distance)
                        {
                            distance = tempDistance;
                            target = markedTargets[i];
                        }
                    }


                }
            }
        }

        if (target != null)
        {
            foreach (string animationState in unallowedAnimationStates)
            {
                // && binds tighter than ||: a match means layer 1 is idle ("Empty" or "New State")
                // while layer 0 plays the state, or layer 1 itself plays it.
                if (
                    (animator.GetCurrentAnimatorStateInfo(1).IsName("Empty") || animator.GetCurrentAnimatorStateInfo(1).IsName("New State")) &&
                    animator.GetCurrentAnimatorStateInfo(0).IsName(animationState) ||

                    animator.GetCurrentAnimatorStateInfo(1).IsName(animationState)
                )
                {
                    awayFromWall = false;
                    break;
                }
            }

            // A target set by hand (autoTarget off) is kept but not applied while a listed state
            // plays.
            if (!awayFromWall && autoTarget)
            {
                target = null;
            }
        }

        if (awayFromWall && target != null)
        {
            animator.SetBool(KEY_CLOSEBY, true);
            HeadLookController.target = target.transform.position;
        }
        else
        {
            animator.SetBool(KEY_CLOSEBY, false);
            HeadLookController.target = Vector3.zero;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") || other.CompareTag("InteractableCharacter"))
        {
            FindTargets();
        }
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Only while the player is on foot; it prefers the player controller's animator and
            // otherwise uses the first Animator under the collider.
            if (GameManager.Instance.playerIsOnFoot)
            {
                if (PlayerManager.Instance.PlayerController.PlayerAnimator != null)
                {
                    PlayerManager.Instance.PlayerController.PlayerAnimator.SetBool(KEY_CLOSEBY, true);
                }
                else
                {
                    Animator animator = other.GetComponentInChildren<Animator>();
                    if (animator != null) animator.SetBool(KEY_CLOSEBY, true);
                }
            }
        }
        else
        {
            // Reached for non-player colliders, so in practice only interactable characters set
            // this character's own flag.
            if (animator != null && (other.CompareTag("InteractableCharacter") || other.CompareTag("Player")))
            {
                animator.SetBool(KEY_CLOSEBY, true);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Leaving on foot clears the player's flag and then also this character's flag below;
        // leaving while not on foot returns early, so this character's flag stays set.
        if (other != null && other.CompareTag("Player"))
        {
            if (GameManager.Instance.playerIsOnFoot)
            {
                Animator animator = other.GetComponentInChildren<Animator>();
                if (animator != null)
                {
                    animator.SetBool(KEY_CLOSEBY, false);
                }
                else
                {
                    Debug.LogError("Failed to get component \"Animator\" from object: " + other.name, gameObject);
                }
            }
            else return;
        }

        if (animator != null && (other.CompareTag("InteractableCharacter") || other.CompareTag("Player")))
            animator.SetBool(KEY_CLOSEBY, false);
    }

    public void FindTargets()
    {
        if (autoTarget)
        {
            GameObject[] targets = GameObject.FindGameObjectsWithTag(autoTargetTag);
            markedTargets.Clear();
            markedTargets.AddRange(
                targets.Where(x => !x.transform.IsChildOf(transform)).Select(t => t.transform)
            );
        }
    }

    public void SetLookAtTarget(Transform target = null)
    {
        if (target == null)
        {
            ResetTargetLookAt();
            return;
        }

        // Prefers whatever GetChildObjectWithTag returns under the given transform and uses the
        // transform itself otherwise; auto targeting is turned off in either case so LateUpdate
        // does not replace the target.
        Transform newTarget = target.GetChildObjectWithTag(autoTargetTag);

        if (newTarget != null)
        {
            this.target = newTarget;
            autoTarget = false;
        }
        else
        {
            this.target = target;
            autoTarget = false;
        }
    }

    public void EnableLookAt(bool enable)
    {
        target = null;
        autoTarget = enable;
    }

    public void ResetTargetLookAt()
    {
        target = null;
        autoTarget = true;
    }
}
