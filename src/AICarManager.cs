/*
 * Manages the pool of AI traffic cars: it spawns pooled car prefabs over time, places them on
 * spawn, parking and destination nodes, and clears them at each new day. Prefabs come from a
 * shuffled bag of prefab indices weighted by SpawnRates. Spawning in Update is throttled by
 * spawnTimerMinutes against MaxSpawnTime and capped by AmountOfCars, and both limits are
 * recomputed from time-of-day curves. SortNodesOnPrio must run before the node getters, because
 * they index NodeManager's StartNodes and Destinations by the band counts it writes. Each spawn is
 * skipped unless a memory check allows it.
 */
using FMODUnity;
using Lanmevia;
using Lanmevia.EditorTools;
using Lanmevia.Helpers;
using Lanmevia.PlayerPrefsWrapper;
using ObjectPooling;
using PixelCrushers;
using System.Collections.Generic;
using System.Linq;
using Unity.Profiling;
using UnityEngine;
using UnityEngine.Profiling;

public class AICarManager : Singleton<AICarManager>
{
    public static bool AllowSpawningCars = true;
    public static bool IsStartOfDay = false;
    public List<GameObject> Cars = new List<GameObject>();
    public List<GameObject> CarPrefabs = new List<GameObject>();
    public List<int> SpawnRates = new List<int>();
    /// <summary>
    /// Holds SpawnRates[i] copies of each prefab index i and is never popped. It is the template
    /// that spawnStack is refilled from whenever spawnStack runs empty.
    /// </summary>
    private Stack<int> baseSpawnStack = new Stack<int>();
    private Stack<int> spawnStack = new Stack<int>();

    public float spawnTimerMinutes;
    public float MaxSpawnTime = 2;
    public int AmountOfCars = 100;

    [SerializeField]
    [Tooltip("Amount of cars spawned in at the start of every day")]
    private int StartOfDayPopulation = 15;

    private const long CAR_MEMORY = 4194304; //4 MB -> most expensive car in bytes
    private const long MEMORY_SAFETY_MARGIN = 1048576; //1 MB margin if car explodes
    private ProfilerRecorder _totalReservedMemoryRecorder;

    public float DistanceDisableRenderers = 500f;

    /// <summary>
    /// These are the lengths of the high, medium and low bands of NodeManager.StartNodes and
    /// Destinations, in that order, as written by SortNodesOnPrio. The random index ranges in the
    /// node getters rely on them.
    /// </summary>
    public int AmountHighPrioSpawns;
    public int AmountMediumPrioSpawns;
    public int AmountLowPrioSpawns;
    public int AmountHighPrioDestination;
    public int AmountMediumPrioDestination;
    public int AmountLowPrioDestination;

    public float HighPrioritySpawnChance = 65;
    public float MediumPrioritySpawnChance = 25;
    public float LowPrioritySpawnChance = 10;
    public float HighPriorityDestinationChance = 65;
    public float MediumPriorityDestinationChance = 25;
    public float LowPriorityDestinationChance = 10;

    public AnimationCurve HighPrioCurve;
    public AnimationCurve MediumPrioCurve;
    public AnimationCurve LowPrioCurve;

    [Tooltip("Multiplier applied to TrafficAmountDensity on sundays")]
    [Range(0f, 1f)]
    public float TrafficAmountDensitySundayMultiplier = 1f;

    public bool ChangeSpawnerSettingsDependingOnTimeOfDay = true;

    public AnimationCurve TrafficAmountDensity;
    public AnimationCurve TrafficSpawnTimer;

    /// <summary>
    /// Cars in this list are driven from this manager's Update and FixedUpdate through ManualUpdate
    /// and ManualFixedUpdate rather than by their own update calls.
    /// </summary>
    public List<CarScript> AICars = new List<CarScript>();

    public const int MIN_CARS = 0;
    public const int MAX_CARS = 1000;
    public const int MIN_SPAWN_TIME = 1;
    public const int MAX_SPAWN_TIME = 100;

    /// <summary>
    /// Draws prefabs like cards from a shuffled deck: with SpawnRates {3, 1}, every four spawns
    /// give prefab 0 three times and prefab 1 once. If all rates are zero the refilled stack is
    /// still empty and Pop throws.
    /// </summary>
    public void SpawnCar()
    {
        if (spawnStack.Count == 0)
        {
            spawnStack = new Stack<int>(baseSpawnStack.ToList().Shuffle());
        }
        AddCar(CarPrefabs[spawnStack.Pop()]);
    }

    private void SpawnTruck()
    {
        AddCar(CarPrefabs[CarPrefabs.Count - 1]);
    }

    void Awake()
    {
        foreach (var Prefab in CarPrefabs)
        {
            // Integer division splits the pool evenly, for example 100 cars over 3 prefabs warms
            // 33 of each. With no prefabs the loop body never runs, so there is no division by
            // zero.
            Lanmevia.Singleton<ObjectPoolManager>.Instance.WarmPool(Prefab, (AmountOfCars / CarPrefabs.Count));
        }
    }

    private void OnEnable()
    {
        GameTimer.OnNextDay += OnNextDay;
        // Each prefab index is pushed into baseSpawnStack here, so SpawnRates needs at least as
        // many entries as CarPrefabs.
        Singleton<AICarManager>.Instance.InitSpawnStack();
        GameManager.OnStartOfDayComplete += SpawnStartOfDay;
        GameManager.OnGameLoaded += OnGameLoaded;
        _totalReservedMemoryRecorder = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "Total Reserved Memory");
    }

    private void OnDisable()
    {
        GameTimer.OnNextDay -= OnNextDay;
        GameManager.OnStartOfDayComplete -= SpawnStartOfDay;
        GameManager.OnGameLoaded -= OnGameLoaded;

        for (var i = Cars.Count - 1; i >= 0; i--)
            Cars.RemoveAt(i);

        _totalReservedMemoryRecorder.Dispose();
    }

    void OnGameLoaded()
    {
        AllowSpawningCars = !Singleton<TimeManager>.Instance.IsIntroDay;
    }

    private void Update()
    {
        // Cars keep getting their updates while the game is paused or spawning is off; only new
        // spawns are blocked below.
        for (var i = 0; i < AICars.Count; i++) AICars[i].ManualUpdate();
        if (GameManager.IsGamePaused || Singleton<TimeManager>.Instance.IsIntroDay || !AllowSpawningCars)
        {
            return;
        }
        // Nothing in this class increases spawnTimerMinutes; it is only compared here and reset
        // after a spawn.
        if (Cars.Count < AmountOfCars && spawnTimerMinutes >= MaxSpawnTime)
        {
            SpawnCar();
            if (ChangeSpawnerSettingsDependingOnTimeOfDay)
            {
                ChangeSpawnRates();
            }
            spawnTimerMinutes = 0f;
        }
    }

    private void FixedUpdate()
    {
        for (var i = 0; i < AICars.Count; i++) AICars[i].ManualFixedUpdate();
    }

    public SpawnCarNode GetSpawnNode(bool canPark = false)
    {
        SpawnCarNode _Node = null;
        var maxTries = 20;
        var tries = 0;

        // Assigning the name to itself leaves it unchanged, so the only effect of this line is the
        // access to Instance before HasInstance is tested again below.
        if (!SimpleSingleton<NodeManager>.HasInstance && !Singleton<GameManager>.applicationIsQuitting)
            SimpleSingleton<NodeManager>.Instance.name = SimpleSingleton<NodeManager>.Instance.name;

        if (SimpleSingleton<NodeManager>.HasInstance && SimpleSingleton<NodeManager>.Instance.StartNodes != null && SimpleSingleton<NodeManager>.Instance.StartNodes.Count > 0)
        {
            // A candidate is accepted only if it is usable from the main camera and no car is
            // bound to it. After 20 rejected candidates the method returns null.
            while (tries < maxTries)
            {
                tries++;
                if (canPark)
                {
                    var n = 0f;
                    if (AmountHighPrioSpawns > 0)
                    {
                        n += HighPrioritySpawnChance;
                    }
                    if (AmountMediumPrioSpawns > 0)
                    {
                        n += MediumPrioritySpawnChance;
                    }
                    if (AmountLowPrioSpawns > 0)
                    {
                        n += LowPrioritySpawnChance;
                    }
                    // The roll only covers the chances of bands that contain nodes, and the
                    // comparisons below skip empty bands. For example, with no medium
                    // nodes, n = 75 and any roll above 65 falls into the low band.
                    var highChance = AmountHighPrioSpawns > 0 ? HighPrioritySpawnChance : 0f;
                    var mediumChance = AmountMediumPrioSpawns > 0 ? MediumPrioritySpawnChance : 0f;
                    // With all bands filled and the default chances, n = 100, and a roll of 70 is
                    // above 65 but at most 90, so a medium node is picked from indices [high, high
                    // + medium).
                    var Chance = Random.Range(0, n);
                    if (AmountHighPrioSpawns > 0 && Chance <= highChance)
                    {
                        _Node = SimpleSingleton<NodeManager>.Instance.StartNodes[Random.Range(0, AmountHighPrioSpawns)];
                    }
                    else
                    {
                        if (AmountMediumPrioSpawns > 0 && Chance <= highChance + mediumChance)
                        {
                            _Node = SimpleSingleton<NodeManager>.Instance.StartNodes[Random.Range(AmountHighPrioSpawns, AmountHighPrioSpawns + AmountMediumPrioSpawns)];
                        }
                        else
                        {
                            _Node = SimpleSingleton<NodeManager>.Instance.StartNodes[Random.Range(AmountHighPrioSpawns + AmountMediumPrioSpawns, AmountHighPrioSpawns + AmountMediumPrioSpawns + AmountLowPrioSpawns)];
                        }
                    }
                }
                else
                {
                    var TruckNodes = SimpleSingleton<NodeManager>.Instance.StartNodes.Where(x => x.SpawnableForTrucks).ToArray();
                    if (TruckNodes.Length == 0)
                        return null;
                    // Truck spawns pick only among the first spawnable-for-trucks nodes, capped at
                    // the high-priority count. If that minimum is 0, index 0 is used. If there
                    // are no truck nodes, no node is returned.
                    _Node = TruckNodes[Random.Range(0, Mathf.Min(AmountHighPrioSpawns, TruckNodes.Length))];
                }

                // Candidates come from the truck-node branch when canPark is false, so that branch
                // is also what GetSpawnNodePark falls back to.
                if (_Node.IsSpawnUsable(Camera.main) && _Node.AmountOfCarsBoundToThisNode < 1)
                {
                    return _Node;
                }
            }
        }
        return null;
    }

    public AINode GetSpawnNodePark()
    {
        ParkingNode _Node = null;
        var maxTries = 20;
        var tries = 0;

        while (tries < maxTries)
        {
            tries++;
            // Without any parking nodes the counter jumps to the limit, so the loop ends on its
            // first pass and the method goes straight to the fallback.
            if (SimpleSingleton<NodeManager>.HasInstance && SimpleSingleton<NodeManager>.Instance.ParkingNodes != null && SimpleSingleton<NodeManager>.Instance.ParkingNodes.Count > 0)
            {
                _Node = SimpleSingleton<NodeManager>.Instance.ParkingNodes[Random.Range(0, SimpleSingleton<NodeManager>.Instance.ParkingNodes.Count)];
                if (_Node.isAvailable && _Node.IsSpawnUsable(Camera.main))
                {
                    return _Node;
                }
            }
            else
            {
                tries = maxTries;
            }
        }

        // The fallback calls GetSpawnNode with canPark false, which selects among truck-capable
        // start nodes, so the result may be a SpawnCarNode instead of a ParkingNode.
        return GetSpawnNode();
    }

    public DestinationNode GetDestinationNode(AINode StartNode, bool canPark)
    {
        return GetDestinationNode(StartNode, canPark, 0);
    }

    private DestinationNode GetDestinationNode(AINode StartNode, bool canPark, int tries)
    {
        var maxTries = 20;
        if (tries >= maxTries)
            return null;
        DestinationNode _Node = null;
        // Unlike GetSpawnNode, the roll spans all three chances even when a band is empty. Empty
        // bands are handled by the fallbacks below: with the defaults and low nodes present, a
        // roll of 95 picks the low band, but with no low nodes it falls to the medium band.
        var Chance = Random.Range(0f, (HighPriorityDestinationChance + MediumPriorityDestinationChance + LowPriorityDestinationChance));
        if (Chance <= HighPriorityDestinationChance || (AmountMediumPrioDestination == 0 && AmountLowPrioDestination == 0))
        {
            _Node = SimpleSingleton<NodeManager>.Instance.Destinations[Random.Range(0, AmountHighPrioDestination)];
        }
        else
        {
            if (Chance <= HighPriorityDestinationChance + MediumPriorityDestinationChance || AmountLowPrioDestination == 0)
            {
                _Node = SimpleSingleton<NodeManager>.Instance.Destinations[Random.Range(
                    AmountHighPrioDestination, AmountHighPrioDestination + AmountMediumPrioDestination)];
            }
            else
            {
                _Node = SimpleSingleton<NodeManager>.Instance.Destinations[Random.Range(
                    AmountHighPrioDestination + AmountMediumPrioDestination,
                    AmountHighPrioDestination + AmountMediumPrioDestination + AmountLowPrioDestination)];
            }
        }
        // These retries recurse up to 20 times. If every candidate gets rejected, no node is
        // returned.
        if (StartNode.NeighborNode == _Node)
        {
            return GetDestinationNode(StartNode, canPark, tries + 1);
        }
        if (_Node is ParkingNode)
        {
            var p = _Node as ParkingNode;
            if (StartNode is ParkingNode || !p.isAvailable || p.isTargetedByAutoPilot || !canPark)
                return GetDestinationNode(StartNode, canPark, tries + 1);
            else
                (_Node as ParkingNode).isAvailable = false;
        }

        return _Node;
    }

    public void AddCar(GameObject Prefab)
    {
        if (Singleton<ObjectPoolManager>.HasInstance && Cars != null)
        {
            var MaxMemory = ((long)SystemInfo.systemMemorySize).ToSize(Extensions.SizeUnits.S);
            var UnusedReserved = Profiler.GetTotalUnusedReservedMemoryLong();
            var carSpawned = false;

            // Two ways allow a spawn: enough unused reserved memory for one car plus the margin (5
            // MB in total), or else a valid total-reserved reading that stays below MaxMemory
            // after adding those 5 MB. If neither holds, no car is spawned and nothing is
            // reported.
            if (UnusedReserved > 0 && UnusedReserved > CAR_MEMORY + MEMORY_SAFETY_MARGIN)
            {
                var _Object = Singleton<ObjectPoolManager>.Instance.SpawnObject(Prefab, transform.position, Quaternion.identity, transform);
                _Object.gameObject.name = Prefab.name + _Object.GetInstanceID().ToString();
                Cars.Add(_Object);
                carSpawned = true;
            }

            // -1 marks an invalid recorder, and the greater-than-zero test below then skips the
            // second path.
            long totalReservedBytes = _totalReservedMemoryRecorder.Valid ? _totalReservedMemoryRecorder.CurrentValue : -1;
            if (totalReservedBytes > 0 && !carSpawned && totalReservedBytes + CAR_MEMORY + MEMORY_SAFETY_MARGIN < MaxMemory)
            {
                var _Object = Singleton<ObjectPoolManager>.Instance.SpawnObject(Prefab, transform.position, Quaternion.identity, transform);
                _Object.gameObject.name = Prefab.name + _Object.GetInstanceID().ToString();
                Cars.Add(_Object);
            }
        }
    }

    public void DeleteCar(GameObject Car)
    {
        Cars.Remove(Car);
    }

    private void OnNextDay(int day, bool normalDay)
    {
        DisableAllCars();
    }

    private void DisableAllCars()
    {
        // Walking from the end keeps the loop valid if an entry is removed from Cars while it
        // runs.
        for (var i = Cars.Count - 1; i >= 0; i--)
        {
            var script = Cars[i].GetComponent<CarScript>();
            script.DisableObject();
            script.ReleaseAudioInstances();
        }
        ResetParkingNodes();
    }

    /// <summary>
    /// Rebuilds both node lists as contiguous high, medium, low bands by inserting each node at the
    /// start of its band. For start nodes in the order LOW, HIGH, MEDIUM the list goes [L], then
    /// [H, L], then [H, M, L]. Within a band the order ends up reversed. NONE nodes are dropped,
    /// and a null or empty list becomes an empty one.
    /// </summary>
    public void SortNodesOnPrio(NodeManager nodeManager)
    {
        var StartNodes = new List<SpawnCarNode>();
        AmountLowPrioSpawns = 0;
        AmountMediumPrioSpawns = 0;
        AmountHighPrioSpawns = 0;

        if (nodeManager.StartNodes != null && nodeManager.StartNodes.Count > 0)
        {
            foreach (var startNode in nodeManager.StartNodes)
            {
                switch (startNode.SpawnPriority)
                {
                    case PathPrio.LOW:
                        StartNodes.Insert(AmountHighPrioSpawns + AmountMediumPrioSpawns, startNode);
                        AmountLowPrioSpawns++;
                        break;
                    case PathPrio.MEDIUM:
                        StartNodes.Insert(AmountHighPrioSpawns, startNode);
                        AmountMediumPrioSpawns++;
                        break;
                    case PathPrio.HIGH:
                        StartNodes.Insert(0, startNode);
                        AmountHighPrioSpawns++;
                        break;
                    case PathPrio.NONE:
                        break;
                }
            }
        }

        nodeManager.StartNodes = StartNodes;
        var Destinations = new List<DestinationNode>();
        AmountLowPrioDestination = 0;
        AmountMediumPrioDestination = 0;
        AmountHighPrioDestination = 0;

        if (nodeManager.Destinations != null && nodeManager.Destinations.Count > 0)
        {
            foreach (var Destination in nodeManager.Destinations)
            {
                switch (Destination.DestinationPriority)
                {
                    case PathPrio.LOW:
                        Destinations.Insert(AmountHighPrioDestination + AmountMediumPrioDestination, Destination);
                        AmountLowPrioDestination++;
                        break;
                    case PathPrio.MEDIUM:
                        Destinations.Insert(AmountHighPrioDestination, Destination);
                        AmountMediumPrioDestination++;
                        break;
                    case PathPrio.HIGH:
                        Destinations.Insert(0, Destination);
                        AmountHighPrioDestination++;
                        break;
                    case PathPrio.NONE:
                        break;
                }
            }
        }

        nodeManager.Destinations = Destinations;
    }

    void ChangeSpawnRates()
    {
        if (Singleton<TimeManager>.Instance != null && Singleton<TimeManager>.Instance.Timer != null)
        {
            var h = Singleton<TimeManager>.Instance.Timer.GameTime.Hour;
            var m = Singleton<TimeManager>.Instance.Timer.GameTime.Minute;

            // Game time becomes a fractional hour for the curves, for example 14:30 gives 14.5.
            var time = h + m / 60f;
            // The curve value is divided by the game's minute interval, so MaxSpawnTime is in the
            // same units that spawnTimerMinutes is compared in.
            MaxSpawnTime = (TrafficSpawnTimer.Evaluate(time) / Singleton<TimeManager>.Instance.Timer.GameTime.minuteInterval);
            var AmountOfAICars =
            TrafficAmountDensity.Evaluate(time);
            // For example, a density of 40 on a Sunday with a multiplier of 0.5 becomes a cap of
            // 20 cars.
            if (Singleton<TimeManager>.Instance.Timer.GameTime.IsSunday) AmountOfAICars *= TrafficAmountDensitySundayMultiplier;

            AmountOfCars = Mathf.RoundToInt(AmountOfAICars);
        }
    }

    private void InitSpawnStack()
    {
        var CarPrefabIndex = 0;
        foreach (var CarPrefab in CarPrefabs)
        {
            for (var i = 0; i < SpawnRates[CarPrefabIndex]; i++)
            {
                baseSpawnStack.Push(CarPrefabIndex);
            }
            CarPrefabIndex++;
        }

        spawnStack = new Stack<int>(baseSpawnStack.ToList().Shuffle());
    }

    private void ResetParkingNodes()
    {
        foreach (var parkingNode in SimpleSingleton<NodeManager>.Instance.ParkingNodes)
        {
            parkingNode.isAvailable = true;
        }
    }

    public void SpawnStartOfDay()
    {
        // Start-of-day spawns ignore the AmountOfCars cap and the spawn timer; they are limited
        // only by the memory check in AddCar.
        if (!UILoadingStreamer.LoadedInitialScenes || Singleton<TimeManager>.Instance.IsIntroDay || !AllowSpawningCars)
        {
            return;
        }
        // The static flag is true only while this loop runs, so code reached from AddCar can tell
        // start-of-day spawns from regular ones.
        IsStartOfDay = true;
        ChangeSpawnRates();
        // The count is whichever is larger, for example 40 with 15 as the population and 40
        // parking nodes.
        for (var i = 0; i < Mathf.Max(StartOfDayPopulation, SimpleSingleton<NodeManager>.Instance.ParkingNodes.Count); i++)
        {
            if (spawnStack.Count == 0)
            {
                spawnStack = new Stack<int>(baseSpawnStack.ToList().Shuffle());
            }
            AddCar(CarPrefabs[spawnStack.Pop()]);
        }
        IsStartOfDay = false;
    }
}
