/*
 * Handles an animation event that reparents something through
 * CharacterManager.Instance.AnimatedParentToObject.
 */
using System;
using Lanmevia;
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class CharacterAnimationEvents : MonoBehaviour
{
    public void ParentObject(AnimationEvent animationEvent)
    {
        // The string parameter is split on ", ", so Cup, RightHand gives Cup plus a recursively
        // found RightHand transform; with no separator the transform passed is null.
        string[] strParameters = animationEvent.stringParameter.Split(new[] { ", " }, StringSplitOptions.None);
        CharacterManager.Instance.AnimatedParentToObject(strParameters[0], strParameters.Length > 1 ? transform.FindRecursive(strParameters[1]) : null, animationEvent.floatParameter);
    }
}
