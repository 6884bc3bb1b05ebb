/*
 * Builds and queries the road graph formed by the scene's AINodes. FillLists or ResetConnections
 * gather the nodes into category lists and AvailableNodes. GetAllNodes then links them by walking
 * out from each spawn node, taking the nearest fitting node at each step and branching at
 * junctions. CheckNeighborNodes pairs nodes too close to chain as lane neighbors. FindPathToAStar
 * searches the special nodes only, using each fork's NextJunctions and DistanceToNextJunction.
 * CreatePath and GetGuideNodes then fill in the plain nodes between them. Search state lives on
 * the nodes and is cleared before each search.
 */
using System.Collections.Generic;
using UnityEngine;
using Lanmevia;
using System.Linq;
using GraphLogger;

public class NodeManager : SimpleSingleton<NodeManager>
{
    #region Variables
    public List<AINode> AllNodes = new List<AINode>();
    /// <summary>
    /// Nodes not yet consumed by the linking walk. CheckConnectionsFrom removes each node as it
    /// leaves it and keeps looping while this list has entries.
    /// </summary>
    public List<AINode> AvailableNodes = new List<AINode>();
    /// <summary>
    /// The nodes the A* search works over: junctions, forks, destinations and parking nodes. Plain
    /// road nodes are reached only through GetGuideNodes.
    /// </summary>
    public List<AINode> SpecialNodes = new List<AINode>();
    public List<JunctionNode> JunctionNodes = new List<JunctionNode>();
    public List<ForkNode> ForkNodes = new List<ForkNode>();
    /// <summary>
    /// Nodes flagged ConnectedToJunction. They are never chosen as a nearest next node; they are
    /// attached to a junction by the junction's radius search instead.
    /// </summary>
    public List<AINode> JunctionEndNodes = new List<AINode>();
    public List<SpawnCarNode> StartNodes = new List<SpawnCarNode>();
    public List<ParkingNode> ParkingNodes = new List<ParkingNode>();
    public List<DestinationNode> Destinations = new List<DestinationNode>();

    public bool ShowAdjustmentNodes = true;
    public bool ShowReachRadiusOfNodes = true;
    public bool ShowTooCloseRadiusNodes = true;
    public bool ShowJunctionRadius = true;
    public bool ShowCarRadius = true;
    public bool ShowSigns = true;
    public bool ShowNeighborConnection = true;
    public bool ShowCurvesForJunction = true;
    public bool ShowSpawnable;
    public bool ShowNodeConnections = true;
    public bool ShowNames;
    public bool ShowNothing;
    public bool ShowNodes = true;

    /// <summary>
    /// Separates the two kinds of nearby node: closer than this distance (or a node's nonzero
    /// TooCloseDistanceOverride) makes a lane neighbor, farther makes a candidate next node.
    /// </summary>
    public const int TOO_CLOSE_DISTANCE = 7;
    /// <summary>
    /// Default radius in which a junction gathers its end nodes when its own override is 0.
    /// </summary>
    public const int DISTANCE_TO_CHECK_FOR_JUNCTION = 20;
    /// <summary>
    /// Starting search radius for a next node. It shrinks to the nearest candidate accepted so far.
    /// </summary>
    public const int MAX_DISTANCE_FOR_NODES = 30;
    public const int MIN_SPAWN_RANGE = 50;

    private int CheckPlayerRangeTimer = 10;
    private int CHECK_RANGE_TIME = 10;

    #endregion

    #region Node creation
    /// <summary>
    /// Links the network by starting a walk at each spawn node in turn, so AvailableNodes must be
    /// filled first. An empty AvailableNodes afterwards means every node was consumed by some walk.
    /// </summary>
    void GetAllNodes()
    {
        foreach (SpawnCarNode SN in StartNodes)
        {
            CheckConnectionsFrom(SN);
        }

        if (AvailableNodes.Count == 0)
        {
            Debug.Log("Node network updated, if there were spawn and destination nodes added, save the AICarManager prefab aswell");
        }
    }

    /// <summary>
    /// Walks from StartingNode for at most 200 steps, linking each node to its nearest fitting
    /// successor and removing it from AvailableNodes. A destination ends the walk. A junction
    /// instead collects its end nodes, recursively walks out of each one not walked before, records
    /// the road lengths and returns.
    /// </summary>
    void CheckConnectionsFrom(AINode StartingNode)
    {
        AINode CurrentNode = StartingNode;

        int Tries = 0;
        int MaxTries = 200;

        if (AvailableNodes != null && StartingNode != null)
        {

            while (AvailableNodes.Count > 0)
            {
                Tries++;

                if (Tries > MaxTries)
                {
                    break;
                }

                if (!(CurrentNode is DestinationNode))
                {
                    

                    float Distance = MAX_DISTANCE_FOR_NODES;

                    AINode ClosestNode = null;
                    JunctionNode Junction = null;

                    if (CurrentNode is JunctionNode)
                    {
                        Junction = CurrentNode as JunctionNode;

                        // A per-junction override of 0 means the default radius of 20 is used.
                        Distance = (Junction.DISTANCE_TO_CHECK_FOR_JUNCTION_OVERRIDE == 0) ? DISTANCE_TO_CHECK_FOR_JUNCTION : Junction.DISTANCE_TO_CHECK_FOR_JUNCTION_OVERRIDE;

                        foreach (AINode Node in JunctionEndNodes)
                        {
                            float Dist = Vector3.Distance(Junction.transform.position, Node.transform.position);

                            Vector3 Dir = Node.transform.position - CurrentNode.transform.position;
                            Vector3 DirNorm = Dir.normalized;

                            // DirectionVectorIn is a unit vector, so a distance of 1.5 between
                            // unit vectors is an angle of about 97 degrees. End nodes lying
                            // farther round than that from the incoming direction are skipped, and
                            // a zero vector turns the check off.
                            if (!(CurrentNode.DirectionVectorIn != Vector3.zero && Vector3.Distance(DirNorm, CurrentNode.DirectionVectorIn) > 1.5f))
                            {
                                if (Dist < Distance && Node.ConnectedToJunction)
                                {
                                    Junction.RoadConnections.Add(Node);
                                    Node.PreviousNodes.Add(Junction);
                                }
                            }
                        }
                    }
                    else if (CurrentNode != null)
                    {
                        foreach (AINode NewNode in AvailableNodes)
                        {
                            // The start is never chosen as a next node; it is only linked back to
                            // when a walk finds no successor.
                            if (CurrentNode.Equals(NewNode) || NewNode.Equals(StartingNode))
                            {
                                continue;
                            }

                            // A node with both an outgoing and an incoming link is already part of
                            // a chain.
                            if (NewNode.NextNode != null && NewNode.PreviousNodes.Count > 0)
                            {
                                continue;
                            }

                            // Keeps a spawn node from linking straight to a destination.
                            if (CurrentNode is SpawnCarNode && NewNode is DestinationNode)
                            {
                                continue;
                            }

                            // Junction end nodes are attached only through a junction's radius
                            // search above.
                            if(NewNode.ConnectedToJunction)
                            {
                                continue;
                            }

                            if (CurrentNode.ConnectedToJunction && NewNode is JunctionNode)
                            {
                                continue;
                            }

                            Vector3 Direction = NewNode.transform.position - CurrentNode.transform.position;
                            float DistanceToNode = Vector3.Distance(CurrentNode.transform.position, NewNode.transform.position);

                            NewNode.DirectionVectorIn = Vector3.zero;

                            // Distance is lowered to each accepted candidate, so the last one
                            // accepted is the nearest. For example, after a candidate at 12 is
                            // accepted, one at 9 replaces it, while a later one at 15 no longer
                            // fits.
                            if (DistanceToNode < Distance)
                            {
                                // Candidates within the too-close distance (7 unless overridden)
                                // are lane neighbors handled by CheckNeighborNodes, not
                                // successors.
                                if (DistanceToNode > (CurrentNode.TooCloseDistanceOverride == 0 ? TOO_CLOSE_DISTANCE : CurrentNode.TooCloseDistanceOverride))
                                {
                                    Vector3 Dir = Direction.normalized;

                                    // Unit vectors sqrt(2) apart are 90 degrees apart, so a
                                    // successor may not bend more than a right angle from the
                                    // direction this node was entered.
                                    if (CurrentNode.DirectionVectorIn != Vector3.zero && Vector3.Distance(Dir, CurrentNode.DirectionVectorIn) > Mathf.Sqrt(2))
                                    {
                                        continue;
                                    }

                                    Distance = DistanceToNode;
                                    ClosestNode = NewNode;
                                    // Stored so the next step can apply the same turn limit from
                                    // the chosen node.
                                    NewNode.DirectionVectorIn = Dir;
                                }
                            }
                        }
                    }

                    if (Junction == null)
                    {

                        // Links forward and records the reverse link that backward walks such as
                        // GetGuideNodes and CanOvertake follow.
                        if (ClosestNode != null)
                        {

                            CurrentNode.NextNode = ClosestNode;
                            ClosestNode.PreviousNodes.Add(CurrentNode);
                        }
                        else if (CurrentNode != null)
                        {

                            // No successor was found, so the dead end is linked back to the walk's
                            // start node.
                            StartingNode.PreviousNodes.Add(CurrentNode);
                            CurrentNode.NextNode = StartingNode;
                        }

                        AvailableNodes.Remove(CurrentNode);
                        // When no successor was found, CurrentNode becomes null. Later iterations
                        // then change nothing until AvailableNodes is empty or the 200-try cap
                        // ends the loop.
                        CurrentNode = ClosestNode;

                        continue;
                    }
                    else if (Junction != null)
                    {

                        AvailableNodes.Remove(Junction);

                        foreach (AINode RoadNode in Junction.RoadConnections)
                        {
                            // The flag keeps a road out of a junction from being walked twice when
                            // several junctions reach it.
                            if (!RoadNode.CheckedConnectionFromThisNode)
                            {
                                RoadNode.CheckedConnectionFromThisNode = true;

                                CheckConnectionsFrom(RoadNode);
                            }

                            // Appended in RoadConnections order, so DistanceToNextJunction[i] is
                            // the road length out through RoadConnections[i].
                            Junction.DistanceToNextJunction.Add(GetNextSpecialNodeDistance(Junction, RoadNode, 0));
                        }

                        Junction.SortOptions();
                        Junction.CreateCurveAdjustment();
                        Junction.CalculateCurveLengths();

                        // Each exit was walked in the recursive calls above, so this walk ends
                        // here.
                        return;
                    }

                }
                else
                {

                    // A destination is consumed without a successor, and the walk stops.
                    AvailableNodes.Remove(CurrentNode);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Compares every pair in AllNodes and links any two closer than the first node's too-close
    /// distance as mutual neighbors. Each match overwrites earlier ones, so a node near several
    /// others keeps whichever pairing was set last.
    /// </summary>
    void CheckNeighborNodes()
    {
        foreach (AINode Node in AllNodes)
        {
            foreach (AINode NeighborNode in AllNodes)
            {
                if (NeighborNode.Equals(Node))
                {
                    continue;
                }

                if (Vector3.Distance(Node.transform.position, NeighborNode.transform.position) < (Node.TooCloseDistanceOverride == 0 ? TOO_CLOSE_DISTANCE : Node.TooCloseDistanceOverride))
                {
                    Node.NeighborNode = NeighborNode;
                    NeighborNode.NeighborNode = Node;
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the lists from the nodes found in the scene and leaves the links on the nodes
    /// untouched. Type tests run most-derived first, since a JunctionNode is a ForkNode and a
    /// ParkingNode is a DestinationNode, and the else-if chain puts each node in one category.
    /// Special nodes are kept out of AllNodes and AvailableNodes, so the linking walk never selects
    /// them as successors.
    /// </summary>
    void FillLists()
    {
        SpecialNodes.Clear();
        AllNodes.Clear();
        AvailableNodes.Clear();
        Destinations.Clear();
        JunctionNodes.Clear();
        ForkNodes.Clear();
        JunctionEndNodes.Clear();
        StartNodes.Clear();
        ParkingNodes.Clear();

        AINode[] FoundNodes = FindObjectsOfType<AINode>();

        foreach (AINode Node in FoundNodes)
        {
            
            if (Node is JunctionNode)
            {

                JunctionNodes.Add(Node as JunctionNode);
                SpecialNodes.Add(Node);



            }
            else if (Node is ForkNode)
            {

                ForkNodes.Add(Node as ForkNode);
                SpecialNodes.Add(Node);



            }
            else if (Node is ParkingNode)
            {

                Destinations.Add(Node as ParkingNode);
                SpecialNodes.Add(Node);

                // Only parking nodes with a nonzero priority enter ParkingNodes, while every
                // parking node counts as a destination.
                if ((Node as ParkingNode).DestinationPriority != 0)
                {
                    ParkingNodes.Add(Node as ParkingNode);
                }

            }
            else if (Node is DestinationNode)
            {

                Destinations.Add(Node as DestinationNode);
                SpecialNodes.Add(Node);



            }
            else
            {

                if (Node is SpawnCarNode)
                {
                    StartNodes.Add(Node as SpawnCarNode);
                }

                if (Node.ConnectedToJunction)
                {
                    JunctionEndNodes.Add(Node);
                }

                AllNodes.Add(Node);
                AvailableNodes.Add(Node);
            }
        }

        // Needs a scene object named AICarManager that carries an AICarManager component;
        // otherwise the next line throws.
        GameObject AICarManager = GameObject.Find("AICarManager");
        AICarManager.GetComponent<AICarManager>().SortNodesOnPrio(this);
    }

    /// <summary>
    /// Recomputes, for every junction and fork, the special node reached along each road and that
    /// road's length. The A* search reads these as its edges.
    /// </summary>
    void CheckJunctions()
    {
        foreach (JunctionNode Node in JunctionNodes)
        {
            Node.GetClosestJunctionNodes();
            Node.CalculateCurveLengths();
        }

        foreach (ForkNode Node in ForkNodes)
        {
            Node.GetClosestJunctionNodes();
        }
    }

    /// <summary>
    /// Makes one-sided neighbor links mutual. Links that already point elsewhere are left as they
    /// are.
    /// </summary>
    void TempNeighbors()
    {
        foreach (AINode Node in AllNodes)
        {
            if (Node.NeighborNode != null && Node.NeighborNode.NeighborNode == null)
            {
                Node.NeighborNode.NeighborNode = Node;
            }
        }
    }

    /// <summary>
    /// Clears every link and per-node state and refills the lists, readying the scene for a fresh
    /// GetAllNodes. Unlike FillLists, every node goes into AllNodes and AvailableNodes, and a
    /// junction is added to both JunctionNodes and ForkNodes.
    /// </summary>
    void ResetConnections()
    {

        SpecialNodes.Clear();
        AllNodes.Clear();
        AvailableNodes.Clear();
        Destinations.Clear();
        ForkNodes.Clear();
        JunctionNodes.Clear();
        JunctionEndNodes.Clear();
        StartNodes.Clear();

        AINode[] FoundNodes = FindObjectsOfType<AINode>();

        foreach (AINode Node in FoundNodes)
        {
            if (Node is ForkNode)
            {
                if (Node is JunctionNode)
                {
                    JunctionNodes.Add(Node as JunctionNode);
                    SpecialNodes.Add(Node);
                }

                ForkNodes.Add(Node as ForkNode);
            }

            if (Node is DestinationNode)
            {
                Destinations.Add(Node as DestinationNode);
                SpecialNodes.Add(Node);
            }

            // A ParkingNode also passes the DestinationNode test above, so it is added to these
            // lists twice. The Distinct calls in RemoveNullFromAllArrays collapse such repeats.
            if (Node is ParkingNode)
            {
                Destinations.Add(Node as ParkingNode);
                SpecialNodes.Add(Node);
            }

            if (Node is SpawnCarNode)
            {
                StartNodes.Add(Node as SpawnCarNode);
            }

            if (Node.ConnectedToJunction)
            {
                JunctionEndNodes.Add(Node);
            }

            AllNodes.Add(Node);
            AvailableNodes.Add(Node);


            Node.NextNode = null;
            Node.CheckedConnectionFromThisNode = false;
            Node.PreviousNodes.Clear();
            Node.DirectionVectorIn = Vector3.zero;
            Node.CurrentJunctionDirection.Clear();
            Node.JunctionNodeNeighbor = null;
            Node.NeighborNode = null;
            Node.AmountOfCarsBoundToThisNode = 0;
        }

        GameObject AICarManager = GameObject.Find("AICarManager");
        AICarManager.GetComponent<AICarManager>().SortNodesOnPrio(this);

        foreach (JunctionNode Node in JunctionNodes)
        {
            Node.RoadConnections.Clear();
            Node.DistanceToNextJunction.Clear();
            Node.DirectionJuntionNodes.Clear();
            Node.RoadRestrictions.Clear();
            Node.NextJunctions.Clear();

            // Adjustment nodes the user has not moved are destroyed, while moved ones are kept.
            foreach (AdjustmentNode AN in Node.AdjustmentNodes)
            {
                if (AN != null && AN.HasBeenAdjusted == false)
                {
                    DestroyImmediate(AN.gameObject);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Adds up straight-line segment lengths along NextNode links from CurrentNode until a special
    /// node is reached. It returns the sum there, or at a missing link. For example, CurrentNode at
    /// x 0 with a plain NextNode at x 10 whose NextNode is a junction at x 25 gives 10 + 15 = 25.
    /// </summary>
    public float GetNextSpecialNodeDistance(AINode CurrentNode, AINode NextNode, float StartDistance = 0)
    {
        float TotalDistance = StartDistance;

        if (NextNode == null)
        {
            return TotalDistance;
        }

        TotalDistance += Vector3.Distance(CurrentNode.transform.position, NextNode.transform.position);
        if (NextNode is DestinationNode || NextNode is JunctionNode || NextNode is ForkNode || NextNode is ParkingNode)
        {

            return TotalDistance;
        }
        else
        {
            return GetNextSpecialNodeDistance(NextNode, NextNode.NextNode, TotalDistance);
        }
    }

    /// <summary>
    /// Follows NextNode links until it reaches a junction, fork, destination or parking node and
    /// returns that node. If the chain ends in null, the call on null throws and its catch throws
    /// again. The call one level up then logs and returns the last real node.
    /// </summary>
    public AINode GetNextSpecialNode(AINode NextNode)
    {
        if (NextNode is DestinationNode || NextNode is JunctionNode || NextNode is ForkNode || NextNode is ParkingNode)
        {
            return NextNode;
        }
        else
        {
            try
            {
                return GetNextSpecialNode(NextNode.NextNode);
            }
            catch
            {
                Debug.LogError("Next special node could not be found. " + NextNode.gameObject);
                return NextNode;
            }
        }
    }

    #region Remove null arrays
    /// <summary>
    /// Runs RemoveNull and Distinct on every list, replacing each with a new list. It then hands
    /// the manager to AICarManager.SortNodesOnPrio, as FillLists does.
    /// </summary>
    void RemoveNullFromAllArrays()
    {
        AllNodes.RemoveNull();
        AllNodes = AllNodes.Distinct().ToList();
        AvailableNodes.RemoveNull();
        AvailableNodes = AvailableNodes.Distinct().ToList();
        SpecialNodes.RemoveNull();
        SpecialNodes = SpecialNodes.Distinct().ToList();
        ForkNodes.RemoveNull();
        ForkNodes = ForkNodes.Distinct().ToList();
        JunctionNodes.RemoveNull();
        JunctionNodes = JunctionNodes.Distinct().ToList();
        JunctionEndNodes.RemoveNull();
        JunctionEndNodes = JunctionEndNodes.Distinct().ToList();
        StartNodes.RemoveNull();
        StartNodes = StartNodes.Distinct().ToList();
        ParkingNodes.RemoveNull();
        ParkingNodes = ParkingNodes.Distinct().ToList();
        Destinations.RemoveNull();
        Destinations = Destinations.Distinct().ToList();

        GameObject AICarManager = GameObject.Find("AICarManager");
        AICarManager.GetComponent<AICarManager>().SortNodesOnPrio(this);
    }
    #endregion

    #region Pathfinding
    /// <summary>
    /// A* over the special-node graph: g is CostFromStart, h is the straight-line distance to
    /// SearchNode, and each fork's edges are its NextJunctions weighted by DistanceToNextJunction.
    /// StartingJunctionNode must be non-null, and CheckJunctions or the linking walk must have
    /// filled those lists. Any VehiclePath returned without a found route has a null Path.
    /// </summary>
    public VehiclePath FindPathToAStar(AINode CurrentNode, AINode StartingJunctionNode, AINode SearchNode, bool RestrictedVehicle = true)
    {
        // No destination was found (GetDestinationNode gave up), so there is nothing to reach.
        if (SearchNode == null)
            return new VehiclePath();

        ResetPreviousPathData();

        VehiclePath PathNodes = new VehiclePath();
        PathNodes.Init();
        List<AINode> UnvisitedNodes = new List<AINode>();


        foreach (AINode Node in SpecialNodes)
        {
            Node.StraightLineCost = Vector3.Distance(Node.transform.position, SearchNode.transform.position);
        }

        AINode FirstNode = StartingJunctionNode;
        UnvisitedNodes.Add(FirstNode);

        // The first node's cost is the road length from the vehicle's node to it. A ForkNode as
        // CurrentNode is measured along its first road.
        FirstNode.CostFromStart = GetNextSpecialNodeDistance(CurrentNode, (CurrentNode is ForkNode) ? (CurrentNode as ForkNode).RoadConnections[0] : CurrentNode.NextNode);
        FirstNode.VisitedByAlgorithme = false;

        do
        {
            // Re-sorting by g + h puts the most promising node first.
            UnvisitedNodes = UnvisitedNodes.OrderBy(Node => (Node.CostFromStart + Node.StraightLineCost)).ToList();

            ForkNode ForkNode = null;
            AINode Node = null;

            if (UnvisitedNodes[0] is ForkNode)
            {
                ForkNode = UnvisitedNodes.First() as ForkNode;
                UnvisitedNodes.Remove(ForkNode);
            }
            else
            {
                Node = UnvisitedNodes.First();
                UnvisitedNodes.Remove(Node);
            }

            if (ForkNode != null)
            {
                for (int i = 0; i < ForkNode.RoadConnections.Count; i++)
                {
                    if (ForkNode is JunctionNode)
                    {
                        JunctionNode JN = ForkNode as JunctionNode;

                       // A junction road is skipped when it is a forbidden U-turn, or when it is
                       // restricted and the vehicle counts as restricted. The & binds tighter than
                       // ||, so it pairs only the last two tests.
                       if ((JN.DirectionJuntionNodes[i] == JunctionDirection.U_TURN && JN.U_TurnAllowed == false) || JN.RoadRestrictions[i] & RestrictedVehicle)
                       {
                            continue;
                       }
                    }

                    AINode RoadNode = ForkNode.NextJunctions[i];

                    if (RoadNode.VisitedByAlgorithme)
                    {
                        continue;
                    }

                    // A cost of 0 is treated as not yet reached. For example, a fork at cost 40
                    // with a road of 25 gives 65. That value replaces an unset cost or any larger
                    // one, and the fork becomes that node's parent.
                    if (RoadNode.CostFromStart == 0 || ForkNode.CostFromStart + ForkNode.DistanceToNextJunction[i] < RoadNode.CostFromStart)
                    {
                        RoadNode.CostFromStart = ForkNode.CostFromStart + ForkNode.DistanceToNextJunction[i];
                        RoadNode.ClosestNodeToStart = ForkNode;

                        if (!UnvisitedNodes.Contains(RoadNode))
                        {
                            UnvisitedNodes.Add(RoadNode);
                        }
                    }
                }

                ForkNode.VisitedByAlgorithme = true;
            }
            else
            {
                // Nodes that are not forks have no roads to expand, so they are only marked
                // visited.
                Node.VisitedByAlgorithme = true;
            }

            // Node is set only for nodes that are not forks, so the goal test succeeds only when
            // SearchNode is not a ForkNode or JunctionNode.
            if (Node == SearchNode)
            {
                PathNodes = CreatePath(PathNodes, SearchNode, CurrentNode);
                PathNodes.PathLength = Node.CostFromStart;
                return PathNodes;
            }

        } while (UnvisitedNodes.Count > 0);

        return new VehiclePath();
    }

    /// <summary>
    /// Walks the parent chain from the goal back to the first node, pushing each special node and,
    /// through GetGuideNodes, the plain nodes that lead to it. The finished stack therefore pops in
    /// driving order from the vehicle's side. At the first node, which has no parent, the plain
    /// nodes are gathered back toward CurrentNode.
    /// </summary>
    VehiclePath CreatePath(VehiclePath PathNodes, AINode StartNode, AINode CurrentNode)
    {
        PathNodes.Path.Push(StartNode);

        if (StartNode.ClosestNodeToStart == null)
        {
            //go to final node and get necessary nodes
            return GetGuideNodes(PathNodes, StartNode, CurrentNode);
        }

        PathNodes = GetGuideNodes(PathNodes, StartNode, StartNode.ClosestNodeToStart);

        return CreatePath(PathNodes, StartNode.ClosestNodeToStart, CurrentNode);
    }

    /// <summary>
    /// Steps back from StartNode through PreviousNodes[0], pushing each node not already on top. It
    /// stops at a node whose predecessors include SearchNode, whose only predecessor is a ForkNode,
    /// or that has several predecessors, unless the second of those is a SpawnCarNode, which is
    /// stepped past. A null node or one with no predecessors returns an empty VehiclePath in place
    /// of the path built so far.
    /// </summary>
    VehiclePath GetGuideNodes(VehiclePath PathNodes, AINode StartNode, AINode SearchNode)
    {
        if(StartNode == null || StartNode.PreviousNodes.Count < 1)
        {
            return new VehiclePath();
        }

        if (PathNodes.Path.Peek() != StartNode)
        {
            PathNodes.Path.Push(StartNode);
        }

        if (StartNode.PreviousNodes.Contains(SearchNode) || StartNode.PreviousNodes.Count > 1 || StartNode.PreviousNodes[0] is ForkNode)
        {
            if (StartNode.PreviousNodes.Contains(SearchNode) || StartNode.PreviousNodes.Count <= 1 || !(StartNode.PreviousNodes[1] is SpawnCarNode))
            {
                return PathNodes;
            }
        }

        return GetGuideNodes(PathNodes, StartNode.PreviousNodes[0], SearchNode);
    }

    /// <summary>
    /// Clears the per-search fields on every special node, so costs left from an earlier search
    /// cannot block relaxation.
    /// </summary>
    void ResetPreviousPathData()
    {
        foreach (AINode Node in SpecialNodes)
        {
            Node.CostFromStart = 0;
            Node.StraightLineCost = 0;
            Node.VisitedByAlgorithme = false;
            Node.ClosestNodeToStart = null;
        }
    }
    #endregion

    /// <summary>
    /// An object counts as visible when its position projects strictly inside the viewport, lies in
    /// front of the camera (z &gt; 0), and a ray from the camera toward it hits no collider within
    /// that distance. A null camera gives false.
    /// </summary>
    public bool CheckIfObjectIsInView(Camera RenderCamera, GameObject Object)
    {
        if (RenderCamera != null)
        {
            Vector3 ScreenPos = RenderCamera.WorldToViewportPoint(Object.transform.position);
            float DistanceToObject = Vector3.Distance(Object.transform.position, RenderCamera.transform.position);

            Vector3 Dir = Object.transform.position - RenderCamera.transform.position;
            Dir.Normalize();

            if (ScreenPos.x < 1 && ScreenPos.x > 0 && ScreenPos.y < 1 && ScreenPos.y > 0 && ScreenPos.z > 0 && !Physics.Raycast(new Ray(RenderCamera.transform.position, Dir), DistanceToObject))
            {
                return true;
            }
        }
        return false;
    }
}
