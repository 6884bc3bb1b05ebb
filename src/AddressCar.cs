/*
 * An AI car with a fixed home: at the leave time it plans an A* path from its current node to a
 * random destination, and at the return time it plans one back to its parking spot. The AtHome
 * flag decides which check runs and where the car starts when enabled.
 */
using Lanmevia;
using System.Collections.Generic;
using UnityEngine;

public class AddressCar : CarScript
{
    public float HourLeaveTime;
    public float MinuteLeaveTime;
    public float HourReturnTime;
    public float MinuteReturnTime;

    public DestinationNode AddressParkingSpot;
    public SpawnCarNode AddressLeaveSpot;
    public List<DestinationNode> Destinations = new List<DestinationNode>();
    public List<SpawnCarNode> SpawnNodes = new List<SpawnCarNode>();

    private bool AtHome = false;

    protected override void OnEnable()
    {
        // AtHome starts false, so a first enable starts the car at a random spawn node. Later
        // enables start it at the leave spot if it last went home.
        if (AtHome)
        {
            StartNode = AddressLeaveSpot;
        }
        else
        {
            StartNode = SpawnNodes[Random.Range(0, SpawnNodes.Count)];
        }
        base.OnEnable();
    }

    void Update()
    {
        if (isActiveAndEnabled)
        {
            ManualUpdate();
        }
    }

    public override void ManualUpdate()
    {
        base.ManualUpdate();

        if (AtHome)
        {
            // Minute-exact match: if a frame does not land on the leave minute, the departure is
            // missed that day. The path is planned once, on the first frame of that minute.
            if (Singleton<TimeManager>.Instance.Timer.GameTime.Hour == HourLeaveTime && Singleton<TimeManager>.Instance.Timer.GameTime.Minute == MinuteLeaveTime)
            {
                AtHome = false;
                EndNode = Destinations[Random.Range(0, Destinations.Count)];
                Path = SimpleSingleton<NodeManager>.Instance.FindPathToAStar(CurrentNode, SimpleSingleton<NodeManager>.Instance.GetNextSpecialNode(CurrentNode.NextNode), EndNode, true);
            }
            return;
        }

        // This check matches on every frame of the return minute, but once AtHome is true the
        // branch above returns first, so the trip home is planned once.
        if (Singleton<TimeManager>.Instance.Timer.GameTime.Hour == HourReturnTime && Singleton<TimeManager>.Instance.Timer.GameTime.Minute == MinuteReturnTime)
        {
            AtHome = true;
            EndNode = AddressParkingSpot;
            Path = SimpleSingleton<NodeManager>.Instance.FindPathToAStar(CurrentNode, SimpleSingleton<NodeManager>.Instance.GetNextSpecialNode(CurrentNode.NextNode), EndNode, true);
        }
    }
}
