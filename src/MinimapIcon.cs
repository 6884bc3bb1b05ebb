/*
 * Swaps a minimap sprite between on-foot and vehicle images whenever WorldTransition reports a
 * transition, and subscribes only while enabled.
 */
using UnityEngine;

public class MinimapIcon : MonoBehaviour 
{
    public SpriteRenderer Image;
    public Sprite VehicleStateSprite;
    public Sprite PlayerStateSprite;

    public virtual void OnEnable() 
    {
        WorldTransition.OnTransition += SetState;
    }

    public virtual void OnDisable() 
    {
        WorldTransition.OnTransition -= SetState;
    }

    public virtual void SetState(bool transitioningToPlayer)
    {
        // True shows PlayerStateSprite and false shows VehicleStateSprite.
        if (transitioningToPlayer)
        {
            Image.sprite = PlayerStateSprite;
        }
        else
        {
            Image.sprite = VehicleStateSprite;
        }
    }
}
