/*
 * Holds posing settings for a character in edit mode; in the code shown, only OnValidate does any
 * work.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PoseCharacter : MonoBehaviour
{
    public bool freeze = true;
    public Animator animatorController;
    public AnimationClip clip;
    [Range(0f, 1f)] public float timeline;
    
    float time;

    void OnValidate()
    {
        // Falls back to the Animator on the same object when none is assigned.
        if (!animatorController) animatorController = gameObject.GetComponent<Animator>();
    }

    void OnEnable()
    {

    }

    void OnDisable()
    {

    }

    void UpdateAnimator()
    {
    }
}
