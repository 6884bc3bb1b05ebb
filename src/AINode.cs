/*
 * A waypoint in the road graph that NodeManager links and searches. Each node keeps an outgoing
 * NextNode, incoming PreviousNodes, a side-by-side NeighborNode used for overtaking, and A* fields
 * that NodeManager's search overwrites.
 */
using System.Collections.Generic;
using UnityEngine;

public class AINode : MonoBehaviour
{
    #region Variables

    protected NodeManager Manager;

    [HideInInspector] public float Radius = 0.5f;

    public RoadSign RoadType = RoadSign.KM_50;

    public bool RestrictedRoad = false;

    public int AmountOfCarsBoundToThisNode = 0;
    public bool IsBeingUsedForOvertake = false;

    public List<JunctionDirection> CurrentJunctionDirection = new List<JunctionDirection>();

    public int NodesForOvertaking = 1;

    public List<AINode> PreviousNodes = new List<AINode>();
    /// <summary>
    /// These four fields (through ClosestNodeToStart) are search state, written by NodeManager's
    /// path search and cleared before each run.
    /// </summary>
    public float CostFromStart = 0; //or juction
    public float StraightLineCost = 0;
    public bool VisitedByAlgorithme = false;
    public AINode ClosestNodeToStart;

    public bool ConnectedToJunction;
    public float TooCloseDistanceOverride = 0;
    public AINode NeighborNode;
    public JunctionNode JunctionNodeNeighbor;


    public bool Debug = true;
    public AINode NextNode;
    public Vector3 DirectionVectorIn = Vector3.zero;
    public bool CheckedConnectionFromThisNode = false;
    #endregion

    /// <summary>
    /// Walking back from NeighborNode through PreviousNodes[0], NodesForOvertaking + 1 nodes must
    /// have no bound cars, have a predecessor, have no junction link and have a neighbor not used
    /// for overtaking. The node reached after that walk needs a neighbor not tied to a junction.
    /// With NodesForOvertaking = 1, two neighbor-lane nodes are checked.
    /// </summary>
    public bool CanOvertake()
    {
        if (ConnectedToJunction == false && NeighborNode != null)
        {
            if (NeighborNode.AmountOfCarsBoundToThisNode == 0)
            {
                if (!(this is ForkNode) && !(this is DestinationNode) && !(this is SpawnCarNode))
                {
                    AINode Node = NeighborNode;

                    for (int i = 0; i < NodesForOvertaking + 1; i++)
                    {
                        if (Node.AmountOfCarsBoundToThisNode > 0 || Node.PreviousNodes.Count == 0 || Node.ConnectedToJunction || Node.NeighborNode == null || Node.NeighborNode.IsBeingUsedForOvertake)
                        {
                            return false;
                        }
                        else
                        {
                            Node = Node.PreviousNodes[0];
                        }
                    }

                    if (Node.NeighborNode != null && Node.NeighborNode.ConnectedToJunction == false)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    protected virtual void Awake()
    {
        CostFromStart = 0;

        // The radius is derived from the road sign's backing value; for example, a value of 100
        // would give a radius of 5.
        Radius = (int)RoadType / 20f;
    }

    protected virtual void OnDrawGizmos()
    {
        if (Manager == null)
        {
            Manager = GetComponentInParent<NodeManager>();
        }
    }

    protected virtual void OnDrawGizmosSelected()
    {
    }
}
