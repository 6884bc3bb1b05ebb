/*
 * Marks the end of a route. Each gizmo redraw clears NextNode, so a destination keeps no outgoing
 * link and NodeManager's linking walk stops on reaching one.
 */
using UnityEngine;

public class DestinationNode : AINode
{
    public PathPrio DestinationPriority = PathPrio.MEDIUM;

    #region Functions

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnDrawGizmos()
    {
        if (NextNode != null)
        {
            NextNode = null;
        }

        if (Manager == null)
        {
            Manager = GetComponentInParent<NodeManager>();
        }
    }
    #endregion
}
