/*
 * Alternates how strongly the eyes follow their target, switching between looking at it and
 * looking away for random durations, using two coroutines that each start the other when their
 * wait ends. LateUpdate turns random looking on only while a conversation is active. It also
 * restarts the cycle when a target first appears, stops it when the target is lost, and resumes it
 * when the target is in view with no cycle running. SetLookAtTarget and ResetLookAtTarget switch
 * between a manually chosen target and automatic targeting.
 */
using System.Collections;
using Cinemachine;
using Lanmevia;
using UnityEngine;

namespace IxlaVio
{
    [RequireComponent(typeof(EyeController))]
    public class EyeControllerExtension : MonoBehaviour
    {
        [HideInInspector] public EyeController EyeController;

        /// <summary>
        /// x and y are the minimum and maximum seconds passed to Random.Range; with the defaults,
        /// each look lasts 2 to 4 seconds and each look-away 0.5 to 1.5 seconds.
        /// </summary>
        [SerializeField] Vector2 LookAtTime = new Vector2(2, 4);
        [SerializeField] Vector2 LookAwayTime = new Vector2(0.5f, 1.5f);

        bool hasTarget => EyeController.target != null;
        bool hadTarget;
        /// <summary>
        /// Only true on the first LateUpdate after the target changes from null to set, because
        /// hadTarget is refreshed at the end of LateUpdate.
        /// </summary>
        bool hasNewTarget => hasTarget && !hadTarget;
        bool isRunning = false;

        private void OnEnable()
        {
            EyeController = GetComponent<EyeController>();

            StartCoroutine(StartRandomLook(Random.Range(LookAtTime.x, LookAtTime.y)));

            isRunning = true;
        }
        void LateUpdate()
        {
            if (CustomDialogueManager.IsConversationActive)
            {
                EyeController.randomLookingEnabled = true;
            }
            else
             {
                EyeController.randomLookingEnabled = false;
            }
            
            if (hasNewTarget)
            {
                StopAllCoroutines();
                isRunning = false;
                
                // A fresh target is always held for the upper bound, 4 seconds by default, rather
                // than a random time.
                StartCoroutine(StartRandomLook(LookAtTime.y));
                isRunning = true;
            }
            else if (!hasTarget)
            {
                StopAllCoroutines();
                isRunning = false;
            }

            // Resumes the cycle after it was stopped, but only once the target is in view.
            if (hasTarget && EyeController.targetInView && !isRunning)
            {
                StartCoroutine(StartRandomLook(Random.Range(LookAtTime.x, LookAtTime.y)));
                isRunning = true;
            }
            hadTarget = hasTarget;
        }
        IEnumerator StartRandomLook(float waitTime)
        {
            EyeController.targetWeight = 1;
            yield return new WaitForSeconds(waitTime);
            EyeController.targetWeight = 0;
            EyeController.lookTimer = 0;
            // Clears any other running phase so that only the look-away phase started next drives
            // targetWeight.
            StopAllCoroutines();
            isRunning = false;
            
            StartCoroutine(StopRandomLook(Random.Range(LookAwayTime.x, LookAwayTime.y)));
            isRunning = true;
        }

        IEnumerator StopRandomLook(float waitTime)
        {
            EyeController.targetWeight = 0;
            yield return new WaitForSeconds(waitTime);
            EyeController.targetWeight = 1;
            StopAllCoroutines();
            isRunning = false;
            
            StartCoroutine(StartRandomLook(Random.Range(LookAtTime.x, LookAtTime.y)));
            isRunning = true;
        }

        public void SetLookAtTarget(Transform target)
        {
            // If the given transform has no child with the controller's auto-target tag, an error
            // is logged and the current target is left unchanged.
            Transform LookAtTarget = Extensions.GetChildObjectWithTag(target, EyeController.autoTargetTag);

            if (LookAtTarget != null)
            {
                EyeController.target = LookAtTarget;
                EyeController.viewTarget = LookAtTarget;
                EyeController.autoTarget = false;
            }
            else
            {
                Debug.LogError("Could not find target: " + target, gameObject);
            }
        }

        public void ResetLookAtTarget()
        {
            EyeController.target = null;
            EyeController.viewTarget = null;
            // Re-enables automatic targeting before FindTargets, so the controller picks its own
            // target again.
            EyeController.autoTarget = true;
            EyeController.FindTargets();
        }
    }
}
