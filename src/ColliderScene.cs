/*
 * On start, registers itself with the collider streamer manager found by tag and, if a world mover
 * exists, hands its transform to that mover.
 */
using UnityEngine;

public class ColliderScene : MonoBehaviour
{
    public string sceneName;

	// Use this for initialization
	void Start ()
    {
        GameObject.FindGameObjectWithTag(ColliderStreamerManager.COLLIDERSTREAMERMANAGERTAG).GetComponent<ColliderStreamerManager>().AddColliderScene(this);
        GameObject worldMover = GameObject.FindGameObjectWithTag(WorldMover.WORLDMOVERTAG);
        
        if(worldMover)
        {
            worldMover.GetComponent<WorldMover>().AddObjectToMove(transform);
        }
	}
}
