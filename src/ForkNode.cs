/*
 * A branching node whose outgoing roads are listed in RoadConnections instead of NextNode.
 * GetClosestJunctionNodes follows each road with NodeManager's helpers and fills NextJunctions and
 * DistanceToNextJunction in the same order. Index i therefore describes one road in all three
 * lists, and NodeManager's path search reads them by that shared index.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForkNode : AINode
{
    #region Variables
    public List<AINode> RoadConnections = new List<AINode>();

    public List<float> DistanceToNextJunction = new List<float>();
    public List<AINode> NextJunctions = new List<AINode>();
    #endregion

    #region Functions

    protected override void Awake()
    {
        base.Awake();
    }
    protected override void OnDrawGizmos()
    {
        if (Manager == null)
        {
            Manager = GetComponentInParent<NodeManager>();
        }
    }

    public void GetClosestJunctionNodes()
    {
        NextJunctions.Clear();
        DistanceToNextJunction.Clear();
        int CurrentIndex = 0;

        foreach (AINode Node in RoadConnections)
        {
            NextJunctions.Add(GetComponentInParent<NodeManager>().GetNextSpecialNode(RoadConnections[CurrentIndex]));
            DistanceToNextJunction.Add(GetComponentInParent<NodeManager>().GetNextSpecialNodeDistance(this, RoadConnections[CurrentIndex]));
            CurrentIndex++;
        }
    }
    #endregion
}
