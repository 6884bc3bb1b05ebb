/*
 * On Start, finds the object tagged for WorldMover and registers this transform with it.
 */
using UnityEngine;

public class ObjectToMove : MonoBehaviour
{
    void Start()
    {
        GameObject mover = GameObject.FindGameObjectWithTag(WorldMover.WORLDMOVERTAG);
        mover.GetComponent<WorldMover>().AddObjectToMove(this.transform);
    }
}
