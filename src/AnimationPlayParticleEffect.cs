/*
 * Plays the assigned ParticleSystem whenever PlayParticleEffect is invoked.
 */
using UnityEngine;

public class AnimationPlayParticleEffect : MonoBehaviour
{
    public ParticleSystem ParticleSystem;

    public void PlayParticleEffect()
    {
        ParticleSystem.Play();
    }
}
