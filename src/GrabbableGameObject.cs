/*
 * A GameObjectMonitor that records its starting pose and can move smoothly to a target pose. Start
 * creates a separate empty GameObject that holds the starting world position and rotation, and it
 * stores the original parent in public fields. LerpToPosition is a coroutine that interpolates
 * over a duration, in world or local space.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class GrabbableGameObject : GameObjectMonitor
{
    [HideInInspector]
    public Transform basePosition;
    [HideInInspector]
    public Transform baseParent;

    // Start is called before the first frame update
    void Start()
    {
        // The base startup is called first so the monitor's own setup still runs.
        base.Start();
        //Store position
        basePosition = new GameObject("Base Position " + this.name).transform;
        basePosition.SetPositionAndRotation(this.transform.position, this.transform.rotation);
        baseParent = this.transform.parent;
    }

    public IEnumerator LerpToPosition(Vector3 targetPosition, Quaternion targetRotation, float duration, bool local = false)
    {
        float time = 0;


        // The start pose is captured once, so every frame lerps from a fixed origin rather than
        // from the previous frame's pose.
        Vector3 basePosition = local ? this.transform.localPosition : this.transform.position;
        Quaternion baseRotation = local ? this.transform.localRotation : this.transform.rotation;

        while (time < duration)
        {
            if(local)
            {
                this.transform.localPosition = Vector3.Lerp(basePosition, targetPosition, time / duration);
                this.transform.localRotation = Quaternion.Lerp(baseRotation, targetRotation, time / duration);
            }
            else
            {
                this.transform.position = Vector3.Lerp(basePosition, targetPosition, time / duration);
                this.transform.rotation = Quaternion.Lerp(baseRotation, targetRotation, time / duration);
            }
            
            time += Time.deltaTime;
            yield return null;
        }

        // The loop's last lerp used a fraction below 1, so the pose is snapped to the exact target
        // here; with a duration of 0 or less the loop is skipped and the object snaps at once.
        if(local)
        {
            this.transform.localPosition = targetPosition;
            this.transform.localRotation = targetRotation;
        }
        else
        {
            this.transform.SetPositionAndRotation(targetPosition, targetRotation); 
        }
        yield return null;
    }
}
