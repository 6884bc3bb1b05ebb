// Stand-in for LipSync Pro and its Eye Controller, under the IxlaVio names the project gave them:
// blend systems hold their users and readiness, the eye controller holds its look target; no
// face is animated here. The in-src IxlaVio files (BlendSystemUser, managers, presets) build on it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxlaVio.Lipsync
{
    public abstract class BlendSystem : MonoBehaviour
    {
        public bool isReady;

        public MonoBehaviour[] users = new MonoBehaviour[0];

        public virtual void OnVariableChanged()
        {
        }

        public void Unregister(MonoBehaviour user)
        {
            List<MonoBehaviour> remaining = new List<MonoBehaviour>(users);
            remaining.Remove(user);
            users = remaining.ToArray();
        }
    }

    public class AdvancedBlendshapeBlendSystem : BlendSystem
    {
    }

    public class SpriteBlendSystem : BlendSystem
    {
    }

    [Serializable]
    public class PhonemeShape
    {
    }

    [Serializable]
    public class EmotionShape
    {
    }
}

namespace IxlaVio
{
    public class EyeController : MonoBehaviour
    {
        public Transform target;
        public Transform viewTarget;
        public float targetWeight;
        public float lookTimer;
        public bool randomLookingEnabled = true;
        public bool autoTarget = true;
        public string autoTargetTag = "EyeControllerTarget";
        public float viewAngle = 60f;

        /// <summary>
        /// True while the target lies within the view angle ahead of the eyes.
        /// </summary>
        public bool targetInView => target != null && Vector3.Angle(transform.forward, target.position - transform.position) <= viewAngle;

        /// <summary>
        /// Picks the nearest object tagged autoTargetTag as the target.
        /// </summary>
        public void FindTargets()
        {
            if (!autoTarget)
                return;
            float nearest = float.MaxValue;
            foreach (GameObject candidate in GameObject.FindGameObjectsWithTag(autoTargetTag))
            {
                float distance = Vector3.Distance(transform.position, candidate.transform.position);
                if (distance < nearest)
                {
                    nearest = distance;
                    target = candidate.transform;
                }
            }
        }
    }
}
