/*
 * Singleton that switches the mail truck between player driving and autopilot, builds the path the
 * autopilot follows, and shows the stop prompt. CreatPath takes the nearest node not yet checked,
 * marks its straight chain of nodes as checked, and runs the node manager's A* from that node and
 * from its neighbour node. If neither search finds a path, it recurses to the next nearest chain.
 * SwitchVehicleMode turns the truck's behaviours on or off and sets its physics and speed
 * multiplier, and Update ends autopilot on the Back action.
 */
using Lanmevia;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AutoPilotManager : Singleton<AutoPilotManager>
{
    public bool AutoPilotActive;
    [HideInInspector]
    public MapIconController ActivePoint;
    /// <summary>
    /// Sets the static CurrentSpeedIncrease multiplier: 1 with autopilot off and
    /// (ExtraSpeedPercentage + 100) / 100 with it on, so 50 gives 1.5.
    /// </summary>
    public float ExtraSpeedPercentage = 50;
    [HideInInspector]
    public static float CurrentSpeedIncrease = 1;
    /// <summary>
    /// Nodes that GetClosestNode skips; cleared on a fresh CreatPath call and grown on each retry,
    /// so each retry starts from a different chain.
    /// </summary>
    private List<AINode> AlreadyCheckedNodes = new List<AINode>();

    [Tooltip("Transforms to be used when resetting the mail truck when it's stuck in combination with AutoPilot node network")]
    public List<Transform> MailtruckResetPositions = new List<Transform>();

    #region Cached
    private Rigidbody TruckBody;

    #region Key Names
    const string keyAction2_ControllerPositive = "Action2";
    const string keyAction2_KeyboardPositive = "F";

    const string KEY_STOP = "Stop auto pilot";
    #endregion

   
    /// <summary>
    /// The mailtruck's GameObject
    /// </summary>
    private GameObject MailTruck
    {
        get { 
            // Fetches the truck and its rigidbody again when either cached reference is null or
            // destroyed; TruckBody is filled only here, which is why SwitchVehicleMode reads
            // MailTruck before TruckBody.
            if (m_mailTruck == null || TruckBody == null) 
            {
                m_mailTruck = Singleton<GameManager>.Instance.VehicleController.gameObject;
                TruckBody = m_mailTruck.GetComponent<Rigidbody>();
            }
            return m_mailTruck;
        }
    }
    GameObject m_mailTruck;

    /// <summary>
    /// The mailtruck's AutoPilotScript
    /// </summary>
    public PlayerAutoPilot AutoPilotScript
    {
        get
        {
            // Found lazily on the truck at first use.
            if (m_autoPilotScript == null)
            {
                m_autoPilotScript = MailTruck.GetComponent<PlayerAutoPilot>();
            }
            return m_autoPilotScript;
        }
    }
    PlayerAutoPilot m_autoPilotScript;

    #endregion

    private void OnEnable()
    {
        // Applies the inspector's AutoPilotActive value to the speed multiplier before any switch
        // happens.
        CurrentSpeedIncrease = (AutoPilotActive ? ExtraSpeedPercentage + 100 : 100) / 100;
        Singleton<InputTypeBroadcaster>.Instance.LastInputTypeChanged += OnLastInputTypeChanged;
    }    

    private void OnDisable()
    {
        // Skips unsubscribing when the broadcaster is gone or the application is quitting, so it
        // is not accessed during shutdown.
        if (Singleton<InputTypeBroadcaster>.HasInstance && !Singleton<InputTypeBroadcaster>.applicationIsQuitting && Singleton<InputTypeBroadcaster>.Instance != null)
        {
            Singleton<InputTypeBroadcaster>.Instance.LastInputTypeChanged -= OnLastInputTypeChanged;
        }
    }

    /// <summary>
    /// Handle input type changing. Manual refresh.
    /// </summary>
    private void OnLastInputTypeChanged(InControl.BindingSourceType obj)
    {
        // Shows the stop prompt again with the key image for the new input device.
        if (AutoPilotActive)
        {
            Singleton<UserInterfaceManager>.Instance.Hide();
            Singleton<UserInterfaceManager>.Instance.ShowUIElementPositive(KEY_STOP, Singleton<ControllerImageLibrary>.Instance.FindKeyForInput(Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.Back));
        }
    }

    public VehiclePath CreatPath(AINode destinationNode, AINode previousStartingNode = null)
    {
        // The second argument only marks a retry; any non-null value keeps the checked list.
        if (previousStartingNode == null)
            AlreadyCheckedNodes.Clear();

        VehiclePath path = new VehiclePath();
        VehiclePath path2 = new VehiclePath();
        // Besides finding the node, this also adds its whole chain to AlreadyCheckedNodes.
        AINode currentNode = GetClosestNode();
        AINode nextAIStop = null;

        // No unchecked road piece is left, so no path can be found.
        if (currentNode == null)
            return path;

        // A junction or destination becomes the next stop itself, and the search starts from its
        // first previous node.
        if (currentNode is JunctionNode || currentNode is DestinationNode)
        {
            nextAIStop = currentNode;
            currentNode = nextAIStop.PreviousNodes[0];
        }
        else if (currentNode.ConnectedToJunction)
        {
            if(currentNode.NextNode == null)
            {
                // With NextNode null, the ternary falls back to the current node.
                nextAIStop = SimpleSingleton<NodeManager>.Instance.GetNextSpecialNode(currentNode.NextNode != null ? currentNode.NextNode : currentNode);
            }
            else
            {
                currentNode = currentNode.NextNode;
                nextAIStop = SimpleSingleton<NodeManager>.Instance.GetNextSpecialNode(currentNode.NextNode != null ? currentNode.NextNode : currentNode);
            }

        }
        else
        {
            nextAIStop = SimpleSingleton<NodeManager>.Instance.GetNextSpecialNode(currentNode.NextNode);
        }

        path = SimpleSingleton<NodeManager>.Instance.FindPathToAStar(currentNode, nextAIStop, destinationNode, false);

        // When the neighbour node is an ordinary node with a next node, a second path is tried
        // from it.
        if (currentNode.NeighborNode && !(currentNode.NeighborNode is JunctionNode) && !(currentNode.NeighborNode is DestinationNode) && currentNode.NeighborNode.NextNode != null)
        {
            path2 = SimpleSingleton<NodeManager>.Instance.FindPathToAStar(currentNode.NeighborNode, SimpleSingleton<NodeManager>.Instance.GetNextSpecialNode(currentNode.NeighborNode.NextNode), destinationNode, false);
        }

        // The start node is set first and replaced by the neighbour node only if that node's path
        // wins.
        AutoPilotScript.SetStartNode(currentNode);

        if (path2.Path != null)
        {
            // path2 wins when it is shorter or when the main search found no path.
            if ((path.PathLength > path2.PathLength && path.Path != null) || path.Path == null)
            {
                path = path2;
                AutoPilotScript.SetStartNode(currentNode.NeighborNode);
            }
        }

        // The retry skips every node checked so far; recursion ends when GetClosestNode runs out
        // of nodes and the new empty path is returned.
        if (path.Path == null)
        {
            return CreatPath(destinationNode, currentNode);
        }

        return path;
    }

    private AINode GetClosestNode()
    {
        // Linear scan over every node; destination nodes are never chosen as the start.
        float ShortestDistance = float.MaxValue;
        AINode closestNode = null;

        foreach (AINode node in SimpleSingleton<NodeManager>.Instance.AllNodes)
        {
            if (!AlreadyCheckedNodes.Contains(node) && !(node is DestinationNode))
            {
                float distance = Vector3.Distance(MailTruck.transform.position, node.transform.position);
                if (distance < ShortestDistance)
                {
                    closestNode = node;
                    ShortestDistance = distance;
                }
            }
        }

        if (closestNode == null)
            return null;

        AddPreviousNodesToList(closestNode);
        AddNextNodesToList(closestNode);

        return closestNode;
    }

    private void AddPreviousNodesToList(AINode StartingNode)
    {
        if (!AlreadyCheckedNodes.Contains(StartingNode))
            AlreadyCheckedNodes.Add(StartingNode);

        // Walks backward while a node has exactly one previous node, stopping at a branch, a
        // start, or a node already checked, which also stops loops.
        if (StartingNode.PreviousNodes.Count == 1 && !AlreadyCheckedNodes.Contains(StartingNode.PreviousNodes[0]))
        {
            AddPreviousNodesToList(StartingNode.PreviousNodes[0]);
        }
        else
        {
            return;
        }
    }

    private void AddNextNodesToList(AINode StartingNode)
    {
        if (!AlreadyCheckedNodes.Contains(StartingNode))
            AlreadyCheckedNodes.Add(StartingNode);

        // Walks forward along NextNode until it is null or already checked.
        if (StartingNode.NextNode != null && !AlreadyCheckedNodes.Contains(StartingNode.NextNode))
        {
            AddNextNodesToList(StartingNode.NextNode);
        }
        else
        {
            return;
        }
    }

    public void SwitchVehicleMode(bool PilotSwitchTo)
    {
        // Each Behaviour except VehicleTelemetry is set opposite to the flag, then
        // AutoPilotAudioController is set back to match it, so under autopilot that audio
        // controller and PlayerAutoPilot run and telemetry is left as it was.
        foreach (var script in MailTruck.GetComponents(typeof(Behaviour)))
        {
            Behaviour Comp = (Behaviour)script;

            if (Comp.GetType() != typeof(EVP.VehicleTelemetry))
            {
                Comp.enabled = !PilotSwitchTo;
            }

            if(Comp.GetType() == typeof(AutoPilotAudioController))
            {
                Comp.enabled = PilotSwitchTo;
            }
        }

        // A kinematic body is not moved by physics, so PlayerAutoPilot sets the position.
        TruckBody.isKinematic = PilotSwitchTo;
        AutoPilotScript.enabled = PilotSwitchTo;

        CurrentSpeedIncrease = (PilotSwitchTo ? ExtraSpeedPercentage + 100 : 100) / 100;
        // On leaving autopilot, the truck keeps moving forward at the autopilot's follow speed.
        if(!PilotSwitchTo)
            TruckBody.velocity = (AutoPilotScript.transform.forward * AutoPilotScript.FollowSpeed);

        AutoPilotActive = PilotSwitchTo;
    }

    public void EnableAutoPilot()
    {
        SwitchVehicleMode(true);
    }

    public void DisableAutoPilot()
    {
        // Deselects the chosen map point and puts the minimap and mailbox icon colours back to the
        // default.
        if (ActivePoint != null)
        {
            ActivePoint.OnDeselect(ActivePoint.gameObject);
            ActivePoint.ForceDeselect();

            if (ActivePoint.Flag != null)
            {
                ActivePoint.Flag.SetActive(false);
            }

            if (ActivePoint.MinimapIcon != null)
            {
                ActivePoint.MinimapIcon.IgnoreDistance = true;
                ActivePoint.MinimapIcon.icon.color = ActivePoint.ColorDefault;
            }

            foreach (MailBoxObject m in SimpleSingleton<MinimapWaypoint>.Instance.mailboxObjects)
            {
                m.icon.color = ActivePoint.ColorDefault;
                m.IgnoreDistance = false;
            }

            ActivePoint = null;
        }

        SwitchVehicleMode(false);
        // If the path ends on a parking node, that node is freed for others.
        if (Singleton<AutoPilotManager>.Instance.AutoPilotScript.Path.Path.Count > 0)
        {
            AINode AINodeEnd = Singleton<AutoPilotManager>.Instance.AutoPilotScript.Path.Path.Last();
            if (AINodeEnd is ParkingNode)
            {
                (AINodeEnd as ParkingNode).isTargetedByAutoPilot = false;
                (AINodeEnd as ParkingNode).isAvailable = true;
            }
        }
        Singleton<UserInterfaceManager>.Instance.ResetInactivityTimer();
        Singleton<UserInterfaceManager>.Instance.Hide();
    }

    private void Update()
    {
        if (AutoPilotActive)
        {
            // While paused, the prompt is hidden and Back is not checked.
            if (GameManager.IsGamePausedByPlayer)
            {
                Singleton<UserInterfaceManager>.Instance.Hide();
                return;
            }
            else 
            {
                Singleton<UserInterfaceManager>.Instance.ShowUIElementPositive(KEY_STOP, Singleton<ControllerImageLibrary>.Instance.FindKeyForInput(Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.Back));
            }

            // Back ends autopilot unless a map teleport is in progress.
            if (Singleton<InputManager>.Instance.PlayerInput.UIPlayerActions.Back && !MapBehaviour.IsTeleporting)
            {
                DisableAutoPilot();
            }
        }
    }
}
