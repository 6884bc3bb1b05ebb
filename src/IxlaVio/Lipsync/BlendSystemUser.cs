/*
 * Base for components that use a BlendSystem, unregistering from it on destroy.
 * CleanUpBlendSystems unregisters from every BlendSystem on the same GameObject whose users list
 * contains this component.
 */
using UnityEngine;

namespace IxlaVio.Lipsync
{
    public class BlendSystemUser : MonoBehaviour
    {
        public BlendSystem blendSystem;

        protected void OnDestroy()
        {
            blendSystem.Unregister(this);
        }

        protected void CleanUpBlendSystems()
        {
            //Find any existing BlendSystem components and remove this BlendSystemUser from them
            BlendSystem[] blendSystems = GetComponents<BlendSystem>();
            for (int i = 0; i < blendSystems.Length; i++)
            {
                if (blendSystems[i].users != null)
                {
                    for (int j = 0; j < blendSystems[i].users.Length; j++)
                    {
                        // Unregister runs once for each matching entry, so duplicate entries cause
                        // repeated calls.
                        if (blendSystems[i].users[j] == this)
                        {
                            blendSystems[i].Unregister(this);
                        }
                    }
                }
            }
        }
    }
}
