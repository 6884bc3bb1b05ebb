/*
 * Orients a footprint particle effect to the walking direction and emits it once per step. Play
 * turns forward into a yaw about world up and writes it as the start Y rotation. It flips the
 * start Z rotation by 180 degrees for the left foot and turns the first sub-emitter's shape to the
 * same yaw. Module handles are fetched at Start, or lazily on the first Play.
 */
using UnityEngine;

namespace Atmos
{
    /// <summary>
    /// Attached to many FX assets, updates the rotation of the footprints
    /// </summary>

    public class SnowFootstepParticleEmitter : MonoBehaviour
    {
        public ParticleSystem particleSystem;
        public ParticleSystem.MainModule particleSystemMain;
        ParticleSystem.MinMaxCurve rotationProp;
        ParticleSystem.SubEmittersModule subEmitterProp;
        ParticleSystem.ShapeModule subShapeProp;
        const int SUB_EMITTER_INDEX = 0;

        float lastRotation;
        bool initialized;

        private void Reset()
        {
            particleSystem = GetComponent<ParticleSystem>();
        }

        void Start()
        {
            GetModules();
        }

        public void Play(bool rightFoot)
        {
            Play(transform.forward, rightFoot);
        }

        public void Play(Vector3 position, Vector3 forward, bool rightFoot)
        {
            particleSystem.transform.SetPositionAndRotation(position, Quaternion.Euler(forward));
            Play(forward, rightFoot);
        }

        public void Play(Vector3 forward, bool rightFoot)
        {
            // When the global switch is off, nothing is initialised or played.
            if (!PlayerAudioCollisionHandler.AllowFootstepEmission)
            {
                return;
            }

            if (!initialized)
            {
                GetModules();
            }

            lastRotation = GetRotationAngle(forward);
            // The same curve struct is reused: assigning it copies the value, so setting Z
            // afterwards leaves Y unchanged.
            rotationProp.constant = lastRotation * Mathf.Deg2Rad;
            particleSystemMain.startRotationY = rotationProp;
            rotationProp.constant = (rightFoot ? 0 : 180) * Mathf.Deg2Rad;
            particleSystemMain.startRotationZ = rotationProp;
            subShapeProp.rotation = new Vector3(-90f, lastRotation, 0f);
            particleSystem.Play(true);
            particleSystem.Emit(1);
        }

        void GetModules()
        {
            particleSystemMain = particleSystem.main;
            subEmitterProp = particleSystem.subEmitters;
            ParticleSystem targetSubParticle = subEmitterProp.GetSubEmitterSystem(SUB_EMITTER_INDEX);
            subShapeProp = targetSubParticle.shape;
            initialized = true;
        }

        /// <summary>
        /// Signed yaw in degrees from world forward, positive clockwise when seen from above; for
        /// example, +X gives 90.
        /// </summary>
        public static float GetRotationAngle(Vector3 forward)
        {
            return Vector3.SignedAngle(Vector3.forward, forward, Vector3.up);
        }
    }
}
