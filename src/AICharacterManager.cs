/*
 * Keeps a population of walking ambient characters and fills bench areas with sitting ones. Update
 * ticks every tracked character and audio handler, then, while play is active, resets the target
 * from the time-of-day curve and spawns at most one walker per frame. Each walker starts in a
 * weighted spawn region, at a point that is on the navmesh, far enough from the camera, the player
 * and MailTruckStatic, and out of view. GetDestinations hands out a start and an end from the
 * least-used destination regions and counts the user until DecreaseCharactersBoundToDestination is
 * called. Sitting zones register here and call PopulateSittingArea and DepopulateSittingArea as
 * the player nears or leaves them, and a new day clears both kinds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lanmevia;
using ObjectPooling;
using UnityEngine;
using UnityEngine.AI;

public class AICharacterManager : Singleton<AICharacterManager>
{
    //Walking AI
    [Serializable]
    private class SpawnableDay
    {
        /// <summary>
        /// Each entry turns walking and sitting characters on or off separately for one game day.
        /// </summary>
        public int day = -1;
        public bool walkingCharacters = true;
        public bool sittingCharacters = true;
    }
    
    /// <summary>
    /// Sum of spawnRates, computed once in Awake, so it reflects the weights as they were then.
    /// </summary>
    private float totalSpawnChance;
    private float totalDestinationSpawnChance;

    [SerializeField] private List<SpawnableDay> spawnableDays = new List<SpawnableDay>();
    [SerializeField] private List<SpawnPointWrapper> spawnRegions = new List<SpawnPointWrapper>();
    /// <summary>
    /// Weight of each spawn region, matched to spawnRegions by index, so both lists need the same
    /// length and order.
    /// </summary>
    [SerializeField] private List<float> spawnRates = new List<float>();

    /// <summary>
    /// Weights in destinationSpawnrates pair with these regions by index, and each region's
    /// charactersUsingDestination counter drives the least-used choice in GetDestinations.
    /// </summary>
    [SerializeField] 
    private List<DestinationRegion> destinationRegions = new List<DestinationRegion>();
    [SerializeField] 
    private List<float> destinationSpawnrates = new List<float>();

    /// <summary>
    /// Walking characters currently out; Update ticks them and compares their count with
    /// AmountOfCharacters, and DisableCharacters empties the list.
    /// </summary>
    public List<AICharacter> Characters = new List<AICharacter>();
    /// <summary>
    /// Update ticks each entry and skips null ones.
    /// </summary>
    [HideInInspector] public List<CharacterAudioCollisionHandler> CharacterAudioHandlers = new List<CharacterAudioCollisionHandler>();

    [Space]
    public List<GameObject> CharacterPrefabs = new List<GameObject>();
    public List<GameObject> SittingCharacterPrefabs = new List<GameObject>();
    
    [Space]
    public bool SittingCharactersEnabled = false;
    /// <summary>
    /// When true, sitting characters come from SittingCharacterPrefabs and those prefabs get their
    /// own pools in Awake; otherwise sitting characters reuse CharacterPrefabs.
    /// </summary>
    public bool UseSeperateSittingharaterPrefabs = false;
    
    public float MaxSpawnTime = 2f;
    /// <summary>
    /// Target walker count; Awake splits it across pools, and while
    /// ChangeSpawnerSettingsDependingOnTimeOfDay is on, ChangeSpawnRates overwrites it every active
    /// frame.
    /// </summary>
    public int AmountOfCharacters = 100;
    
    public float spawnTimerMinutes;

    public float DistanceDisableRenderers = 500f;

    [SerializeField, Tooltip("Minimum distance to player before a spawn point can be used")]
    private float minSpawnRange = 10f;

    private Camera renderCamera;

    /// <summary>
    /// Maps the hour of day as a fraction, such as 14.5 for 14:30, to the walker target.
    /// </summary>
    public AnimationCurve PopulationAmountDensity;
    
    public bool ChangeSpawnerSettingsDependingOnTimeOfDay = true;

    [Header("Humanoid Navmesh Surface reference for NPCBehaviours")] 
    public NavMeshSurface HumanoidNavmeshSurface;

    /// <summary>
    /// Spawns a random walking prefab without the day, path-pending or count checks that
    /// SpawnCharacterSafe applies.
    /// </summary>
    public void SpawnCharacter()
    {
        AddCharacter(CharacterPrefabs[UnityEngine.Random.Range(0, CharacterPrefabs.Count)]);
    }

    // Use this for initialization
    private void Awake()
    {
        totalSpawnChance = 0f;
        totalDestinationSpawnChance = 0f;

        foreach (SpawnPointWrapper region in spawnRegions)
        {
            totalSpawnChance += spawnRates[spawnRegions.IndexOf(region)];
        }

        foreach (DestinationRegion region in destinationRegions)
        {
            totalDestinationSpawnChance += destinationSpawnrates[destinationRegions.IndexOf(region)];
        }

        foreach (GameObject characterPrefab in CharacterPrefabs)
        {
            // Integer division spreads the target across prefabs: 100 characters over 3 prefabs
            // warms 33 of each, 99 in all.
            ObjectPoolManager.Instance.WarmPool(characterPrefab, AmountOfCharacters / CharacterPrefabs.Count);
        }

        // Separate sitting pools are warmed only when sitting characters use their own prefabs;
        // otherwise they draw from the walking pools.
        if (UseSeperateSittingharaterPrefabs)
        {
            foreach (GameObject characterPrefab in SittingCharacterPrefabs)
            {
                ObjectPoolManager.Instance.WarmPool(characterPrefab, AmountOfCharacters / SittingCharacterPrefabs.Count);
            }
        }
    }

    private void OnEnable()
    {
        GameTimer.OnNextDay += OnNextDay;
        // The camera is cached on enable; while it is null, IsSpawnUsable skips its distance and
        // view checks and CheckIfObjectIsInView returns false.
        renderCamera = Camera.main;
    }

    private void OnDisable()
    {
        GameTimer.OnNextDay -= OnNextDay;
    }


    // Update is called once per frame
    private void Update()
    {
        // Characters and audio handlers are ticked before the pause check, so they keep updating
        // while the game is paused or loading.
        if (Characters != null && Characters.Count > 0)
        {
            for (int i = 0; i < Characters.Count; i++)
            {
                if (Characters[i] == null)
                {
                    continue;
                }
                
                Characters[i].ManualUpdate();
            }
        }

        if (CharacterAudioHandlers != null && CharacterAudioHandlers.Count > 0)
        {
            for (int i = 0; i < CharacterAudioHandlers.Count; i++)
            {
                if (CharacterAudioHandlers[i] == null)
                {
                    continue;
                }
                
                CharacterAudioHandlers[i].ManualUpdate();
            }
        }

        // Everything below changes the population, and it is held off while paused, loading, in
        // the intro or on the intro day.
        if (GameManager.IsGamePaused
            || GameManager.IsGameLoading
            || GameManager.IsIntroActive
            || TimeManager.Instance.IsIntroDay)
        {
            return;
        }
        
        if (ChangeSpawnerSettingsDependingOnTimeOfDay)
        {
            // The target is refreshed every frame. When the curve drops, extra walkers
            // are not removed here.
            ChangeSpawnRates();
        }

        // At most one walker is added per frame, so the population climbs towards the target over
        // several frames.
        if (Characters.Count < AmountOfCharacters)
        {
            SpawnCharacterSafe();
        }
    }

    /// <summary>
    /// Spawning is skipped on days that bar walkers and while any walker's agent is inactive or
    /// still computing a path, which spaces spawns out until pathfinding settles.
    /// </summary>
    private void SpawnCharacterSafe()
    {
        if (!CanSpawnCharacterToday() || AreAgentsCalculatingPath())
        {
            return;
        }

        int characterPrefabIndex = UnityEngine.Random.Range(0, CharacterPrefabs.Count);

        AddCharacter(CharacterPrefabs[characterPrefabIndex]);
    }

    private bool AreAgentsCalculatingPath()
    {
        // A single walker with a disabled agent or a pending path blocks every further spawn until
        // it resolves.
        return Characters.Any(x => !x.Agent.isActiveAndEnabled || x.Agent.pathPending);
    }

    /// <summary>
    /// Finds the first entry for the current game day and returns its sitting or walking flag; a
    /// day with no entry returns false.
    /// </summary>
    private bool CanSpawnCharacterToday(bool isSittingCharacter = false)
    {
        SpawnableDay day = spawnableDays.Find(x => x.day == TimeManager.Instance.Timer.GameTime.Day);
        
        if(day != null)
        {
            return isSittingCharacter ? day.sittingCharacters : day.walkingCharacters;
        }
        
        return false;
    } 

    /// <summary>
    /// Needs a spawn point from GetSpawnPosition and a navmesh point within 500 units of it; if
    /// either fails, nothing is spawned or tracked.
    /// </summary>
    public void AddCharacter(GameObject Prefab)
    {
        Transform spawnTransform = GetSpawnPosition();
        
        if (spawnTransform == null)
        {
            return;
        }

        if (NavMesh.SamplePosition(spawnTransform.position, out var closestHit, 500f, NavMesh.AllAreas))
        {
            // The pooled object is first placed at the sampled navmesh point.
            GameObject gj = ObjectPoolManager.Instance.SpawnObject(Prefab, closestHit.position, Quaternion.identity, null);

            // Detaches it from any parent it has while keeping its world position.
            gj.transform.SetParent(null, true);

            AICharacter AIperson = gj.GetComponent<AICharacter>();

            Characters.Add(AIperson);

            AIperson.CharacterState = AmbientCharacterState.Move;

            // The agent is then warped to the spawn point's own position, which IsSpawnUsable
            // found within 1 unit of the navmesh.
            AIperson.Agent.Warp(spawnTransform.position);
        }
        else
        {
            Debug.LogError($"Character could not be spawned because it isn't on a navMesh");
        }
    }

    /// <summary>
    /// Turns the game clock into fractional hours and reads the population curve: 14:30 becomes
    /// 14.5, and a curve value of 37.6 rounds to a target of 38.
    /// </summary>
    private void ChangeSpawnRates()
    {
        if (TimeManager.Instance != null && TimeManager.Instance.Timer != null)
        {
            float time = TimeManager.Instance.Timer.GameTime.Hour +
                         (TimeManager.Instance.Timer.GameTime.Minute / 60f);
            
            AmountOfCharacters = Mathf.RoundToInt(PopulationAmountDensity.Evaluate(time));
        }
    }

    /// <summary>
    /// Makes a weighted pick over spawnRegions using spawnRates, then takes a random usable point
    /// in that region. Example: weights [2, 0, 3] total 5 and give a roll of 0 to 4; a roll of 3
    /// passes the cumulative sums 2 and 2 and stops at 5, choosing the third region. Returns null
    /// when that region has no usable point or when no cumulative sum exceeds the roll.
    /// </summary>
    public Transform GetSpawnPosition()
    {
        // The cast truncates the total, so fractional weights are lost. A total of 5.8 gives a
        // roll of 0 to 4. Because the check below is >, a roll of 0 lands on the first region
        // with a positive weight.
        int randomInt = UnityEngine.Random.Range(0, (int)totalSpawnChance);

        float currentValue = 0;

        int CurrentIndex = 0;
        foreach (float spawnRate in spawnRates)
        {
            currentValue += spawnRate;

            if (currentValue > randomInt)
            {
                // Only points passing IsSpawnUsable are candidates, and the region is not rerolled
                // if all of them fail.
                Transform[] transforms = spawnRegions[CurrentIndex].spawnPoints.Where(x => IsSpawnUsable(x)).ToArray();
                
                if (transforms.Length == 0)
                {
                    Debug.LogWarning($"Couldn\'t find suitable spawn position for Ambient character because player is too close");

                    return null;
                }

                return transforms[UnityEngine.Random.Range(0, transforms.Length)];
            }

            CurrentIndex++;
        }

        Debug.LogError($"No spawn position for ambient character found", this.gameObject);

        return null;
    }
    
    /// <summary>
    /// Accepts a point only if the navmesh lies within 1 unit, it is at least minSpawnRange from
    /// the camera, the active player and, outside a vehicle, MailTruckStatic, and the camera cannot
    /// see it. Without a camera only the navmesh check applies.
    /// </summary>
    public bool IsSpawnUsable(Transform transform)
    {
        if (!NavMesh.SamplePosition(transform.position, out var height, 1f, NavMesh.AllAreas))
        {
            return false;
        }
        
        if (renderCamera != null)
        {
            // Check the minimum camera distance first as this is a faster way to instantly cancel
            float distance = Vector3.SqrMagnitude(transform.position - renderCamera.transform.position);

            distance = Mathf.Min(
                Vector3.SqrMagnitude(transform.position - PlayerManager.Instance.ActivePlayer.transform.position),
                distance);

            // The truck's position is kept clear only while PlayerManager reports the player is
            // not in a vehicle.
            if (!PlayerManager.Instance.IsInVehicle)
            {
                distance = Mathf.Min(
                    Vector3.SqrMagnitude(transform.position - PlayerManager.Instance.MailTruckStatic.transform.position),
                    distance);
            }

            // If any close to the camera, cancel early
            if (distance < Mathf.Pow(minSpawnRange, 2))
            {
                return false;
            }

            // A point that passes the distance test is still rejected if it is visible.
            return !CheckIfObjectIsInView(transform);
        }

        return true;
    }

    /// <summary>
    /// Counts a point as seen when it falls strictly inside the viewport, lies in front of the
    /// camera (z &gt; 0), and no collider is hit along the straight line from the camera to it.
    /// Returns false without a camera.
    /// </summary>
    public bool CheckIfObjectIsInView(Transform transform)
    {
        if (renderCamera != null)
        {
            Vector3 onScreen = renderCamera.WorldToViewportPoint(transform.position);

            float distanceBetween = Vector3.Distance(transform.position, renderCamera.transform.position);

            Vector3 dir = transform.position - renderCamera.transform.position;

            dir.Normalize();

            if (onScreen.x < 1 && onScreen.x > 0 &&
                onScreen.y < 1 && onScreen.y > 0 &&
                onScreen.z > 0 &&
                !Physics.Raycast(new Ray(renderCamera.transform.position, dir), distanceBetween))
            {
                return true;
            }
        }

        return false;
    }

    //Returns a queue containing two keyvaluepairs with the first consisting of start and the second of end
    public Queue<KeyValuePair<Transform, NPCState>> GetDestinations(out int regionIndex)
    {
        // Candidates are the regions tied for the fewest charactersUsingDestination. One of them
        // is chosen by weight, its counter is raised and its index is returned, and two of its
        // destinations form the queue.
        Queue<KeyValuePair<Transform, NPCState>> queue = new Queue<KeyValuePair<Transform, NPCState>>(destinationRegions.Count);

        List<DestinationRegion> sortedDestinationList = new List<DestinationRegion>();
        List<float> sortedSpawnRateList = new List<float>();

        int lowestCount = Int32.MaxValue;
        float totalSpawnRate = 0f;

        // Example: counts [2, 1, 1, 3] give lowestCount 1 and candidates at indices 1 and 2; a new
        // lower count clears the lists, and the check below then adds that region as the first
        // candidate.
        for (int i = 0; i < destinationRegions.Count; i++)
        {
            if (destinationRegions[i].charactersUsingDestination < lowestCount)
            {
                lowestCount = destinationRegions[i].charactersUsingDestination;

                sortedDestinationList.Clear();
                sortedSpawnRateList.Clear();
                totalSpawnRate = 0f;
            }

            if (destinationRegions[i].charactersUsingDestination <= lowestCount)
            {
                sortedDestinationList.Add(destinationRegions[i]);
                sortedSpawnRateList.Add(destinationSpawnrates[i]);
                totalSpawnRate += destinationSpawnrates[i];
            }
        }

        // The total is truncated to an int just as in GetSpawnPosition. A roll of 0 picks the
        // first candidate with a positive weight.
        int val = UnityEngine.Random.Range(0, (int)totalSpawnRate);

        // Fallback index when no cumulative weight reaches the roll. It is the last candidate's
        // index in destinationRegions.
        regionIndex = destinationRegions.IndexOf(sortedDestinationList[sortedDestinationList.Count - 1]);

        float currentValue = 0;
        int CurrentIndex = 0;
        // This is the same cumulative walk as in GetSpawnPosition: candidate weights [1, 2] total
        // 3 and give a roll of 0 to 2, and a roll of 1 skips the first (1 is not > 1) and picks
        // the second.
        foreach (float spawnRate in sortedSpawnRateList)
        {
            currentValue += spawnRate;

            if (currentValue > val)
            {
                regionIndex = destinationRegions.IndexOf(sortedDestinationList[CurrentIndex]);
                break;
            }

            CurrentIndex++;
        }
        // If the loop ran to the end, CurrentIndex equals the candidate count, so it is pulled
        // back to the last candidate to match the fallback regionIndex.
        CurrentIndex = Mathf.Min(CurrentIndex, sortedDestinationList.Count - 1);

        // Raise the amount of characters using this destination
        destinationRegions.Find(x => x == sortedDestinationList[CurrentIndex]).charactersUsingDestination++;

        // The chosen region must hold at least two destinations, since the first two entries after
        // Shuffle become the start and the end.
        List<DestinationDictionary> possibleDestinations = sortedDestinationList[CurrentIndex].Destinations;

        possibleDestinations.Shuffle();

        queue.Enqueue(possibleDestinations[0].Destination);
        queue.Enqueue(possibleDestinations[1].Destination);

        return queue;
    }

    /// <summary>
    /// Undoes the increment made by GetDestinations; each regionIndex it hands out should come back
    /// here once for the least-used choice to stay balanced.
    /// </summary>
    public void DecreaseCharactersBoundToDestination(int destinationIndex)
    {
        // This index refers to destinationRegions, as does the regionIndex handed out by
        // GetDestinations.
        destinationRegions[destinationIndex].charactersUsingDestination--;
    }
    

    /// <summary>
    /// The day number and normalDay flag are ignored; every new day clears all ambient characters.
    /// </summary>
    private void OnNextDay(int day, bool normalDay)
    {
        DisableCharacters();
    }
    

    /// <summary>
    /// Walkers go back through SafeDisableObject and the list is emptied, then each zone the player
    /// is in is depopulated and its flag reset, so its own distance check repopulates it on its
    /// next tick.
    /// </summary>
    private void DisableCharacters()
    {
        foreach (AICharacter character in Characters)
        {
            character.SafeDisableObject();
        }
        
        Characters.Clear();

        foreach (AICharacterSittingZone sittingZone in RegisteredSittingZones)
        {
            if (sittingZone.PlayerIsInArea)
            {
                DepopulateSittingArea(sittingZone.Collider);
                sittingZone.PlayerIsInArea = false;
            }
        }
    }

    /// <summary>
    /// Spawn points draw as yellow unit cubes and destinations as red shapes in their own local
    /// space: walking destinations as spheres, others as cubes with a line along their forward
    /// axis.
    /// </summary>
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;

        foreach (SpawnPointWrapper spawnRegion in spawnRegions)
        {
            foreach (Transform spawnPosition in spawnRegion.spawnPoints)
            {
                Gizmos.matrix = spawnPosition.transform.localToWorldMatrix;
                Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
            }
        }

        Gizmos.color = Color.red;
        foreach (DestinationRegion destinationRegion in destinationRegions)
        {
            foreach (var destination in destinationRegion.Destinations)
            {
                Gizmos.matrix = destination.Destination.Key.localToWorldMatrix;

                if(destination.Destination.Value == NPCState.Walking)
                    Gizmos.DrawWireSphere(Vector3.zero, 1);
                else
                {
                    Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
                    Gizmos.DrawLine(Vector3.zero, Vector3.forward);
                }
            }
        }
    }
    
    
    //Sitting
#region SITTING AI
    
    [SerializeField]
    private List<BenchHandler> AvailableSittingPoints = new List<BenchHandler>();

    /// <summary>
    /// Benches added through RegisterBenchHandler; PopulateSittingArea picks from these by
    /// position.
    /// </summary>
    [HideInInspector]
    public List<BenchHandler> RegisteredSittingPoints = new List<BenchHandler>();

    /// <summary>
    /// Zones added through RegisterSittingZone; DisableCharacters and SetAmbientCharacterZone
    /// search this list.
    /// </summary>
    [HideInInspector] public List<AICharacterSittingZone> RegisteredSittingZones = new List<AICharacterSittingZone>();
    
    /// <summary>
    /// Sitting characters currently out; DepopulateSittingArea removes those inside the area it
    /// clears.
    /// </summary>
    [SerializeField] 
    private List<GameObject> ActiveSittingCharacters = new List<GameObject>();

    /// <summary>
    /// Compared against Random.value for each sitting character, so 0.5 gives about half of them an
    /// object and 0 gives none.
    /// </summary>
    [SerializeField, Range(0f,1f), Tooltip("Chance for sitting characters to be holding an object")] 
    private float SittingCharacterObjectHoldChance = 0.5f;
    
    /// <summary>
    /// Keys handed to the object manager to attach a held object.
    /// </summary>
    [SerializeField, Tooltip("Objects for sitting characters to hold (selected randomly)")]
    private List<string> SittingCharacterObjects = new List<string>();
    
    /// <summary>
    /// Adds a bench once, ignoring repeats and any call made while the application or the session
    /// is quitting.
    /// </summary>
    public void RegisterBenchHandler(BenchHandler bench)
    {
        if (!Lanmevia.Singleton<GameManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu && HasInstance &&
            RegisteredSittingPoints != null)
        {
            if (!RegisteredSittingPoints.Contains(bench))
            {
                RegisteredSittingPoints.Add(bench);
            }
        }
    }

    /// <summary>
    /// Mirrors RegisterBenchHandler with the same quitting guards.
    /// </summary>
    public void UnregisterBenchHandler(BenchHandler bench)
    {
        if (!Lanmevia.Singleton<GameManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu && HasInstance &&
            RegisteredSittingPoints != null)
        {
            if (RegisteredSittingPoints.Contains(bench))
            {
                RegisteredSittingPoints.Remove(bench);
            }
        }
    }


    /// <summary>
    /// Same guards and duplicate check as RegisterBenchHandler, applied to zones.
    /// </summary>
    public void RegisterSittingZone(AICharacterSittingZone sittingZone)
    {
        if (!Lanmevia.Singleton<GameManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu && HasInstance &&
            RegisteredSittingZones != null)
        {
            if (!RegisteredSittingZones.Contains(sittingZone))
            {
                RegisteredSittingZones.Add(sittingZone);
            }
        }
    }

    public void UnregisterSittingZone(AICharacterSittingZone sittingZone)
    {
        if (!Lanmevia.Singleton<GameManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu && HasInstance &&
            RegisteredSittingZones != null)
        {
            if (RegisteredSittingZones.Contains(sittingZone))
            {
                RegisteredSittingZones.Remove(sittingZone);
            }
        }
    }

    /// <summary>
    /// Clears the area first so repeated calls never stack characters, then fills up to
    /// amountOfCharacters benches that are flagged for ambient use and lie inside the collider's
    /// world bounds. Example: 5 requested with 3 matching benches spawns 3, since each spawn
    /// removes its bench from the list.
    /// </summary>
    public void PopulateSittingArea(BoxCollider collider, int amountOfCharacters)
    {
        if (!SittingCharactersEnabled)
        {
            return;
        }
        
        DepopulateSittingArea(collider);

        // The day check comes after clearing, so a day without sitting characters still empties
        // the area.
        if (!CanSpawnCharacterToday(true))
        {
            return;
        }

        List<BenchHandler> availableSittingPoints =
            new List<BenchHandler>(RegisteredSittingPoints.FindAll(x => x.availableToAmbientCharacters &&
                                                                        collider.bounds.Contains(x.transform.position)));

        for (int i = 0; i < amountOfCharacters; i++)
        {
            if (availableSittingPoints == null || availableSittingPoints.Count < 1)
            {
                return;
            }

            if (UseSeperateSittingharaterPrefabs)
            {
                AddSittingCharacter(SittingCharacterPrefabs[UnityEngine.Random.Range(0, SittingCharacterPrefabs.Count)],
                    ref availableSittingPoints);
            }
            else
            {
                AddSittingCharacter(CharacterPrefabs[UnityEngine.Random.Range(0, CharacterPrefabs.Count)],
                    ref availableSittingPoints);
            }
        }
    }

    /// <summary>
    /// Disables every tracked sitting character inside the collider's bounds and frees every
    /// registered bench inside them.
    /// </summary>
    public void DepopulateSittingArea(BoxCollider collider)
    {
        if (!SittingCharactersEnabled)
        {
            return;
        }
        
        List<GameObject> charactersToBeDeactivated = new List<GameObject>();
        foreach (GameObject ActiveSittingCharacter in ActiveSittingCharacters)
        {
            if(collider.bounds.Contains(ActiveSittingCharacter.transform.position))
            {
                ActiveSittingCharacter.GetComponent<AICharacter>().SafeDisableObject();
                charactersToBeDeactivated.Add(ActiveSittingCharacter);
            }
        }
        
        // Removal waits until the loop has finished, because changing a List while enumerating it
        // with foreach throws.
        ActiveSittingCharacters.RemoveAll(x => charactersToBeDeactivated.Contains(x));
        
        foreach (BenchHandler sittingPoint in RegisteredSittingPoints)
        {
            if (collider.bounds.Contains(sittingPoint.transform.position))
            {
                sittingPoint.SetAvailability(true);
            }
        }
    }

    /// <summary>
    /// Takes a random bench out of the list, spawns the prefab at its AmbientCharacterTarget pose
    /// under this manager's transform, and starts the bench's sitting animation, switching to the
    /// with-object trigger when an object is attached. The caller's list shrinks by one and must
    /// not be empty.
    /// </summary>
    public void AddSittingCharacter(GameObject Prefab, ref List<BenchHandler> availableSittingPoints)
    {
        BenchHandler bench = GetSpawnPositionSitting(ref availableSittingPoints);

        GameObject gj = ObjectPoolManager.Instance.SpawnObject(Prefab, 
            bench.AmbientCharacterTarget.transform.position, 
            bench.AmbientCharacterTarget.transform.rotation, 
            transform);

        AICharacter AIperson = gj.GetComponent<AICharacter>();
        
        AIperson.CharacterState = AmbientCharacterState.Animate;

        string animationKey = bench.AICharacterAnimationKeyNoMug;

        if (UnityEngine.Random.value < SittingCharacterObjectHoldChance)
        {
            string key = SittingCharacterObjects[UnityEngine.Random.Range(0, SittingCharacterObjects.Count)];

            CharacterManager.Instance.ObjectManager.AddObjectToCharacter(key, AIperson.Character, 0d);

            animationKey = bench.AICharacterAnimationKeyWithMug;
        }

        AIperson.AnimController.SetTrigger(animationKey);

        // The bench stays marked as taken until DepopulateSittingArea frees it.
        bench.SetAvailability(false);
        
        ActiveSittingCharacters.Add(gj);
    }

    /// <summary>
    /// Removing the chosen bench keeps one populate pass from seating two characters on it.
    /// </summary>
    public BenchHandler GetSpawnPositionSitting(ref List<BenchHandler> availableSittingPoints)
    {

        BenchHandler bench = availableSittingPoints[UnityEngine.Random.Range(0, availableSittingPoints.Count)];

        availableSittingPoints.Remove(bench);
        
        return bench;
    }

    /// <summary>
    /// Looks up a zone by GameObject name. Disabling clears its characters and resets its flag
    /// before deactivating it; enabling only reactivates it, and its own distance check then
    /// repopulates it.
    /// </summary>
    public void SetAmbientCharacterZone(string zoneName, bool enabled)
    {
        if (!SittingCharactersEnabled)
        {
            return;
        }
        
        AICharacterSittingZone zone = RegisteredSittingZones.Find(x => x.name == zoneName);

        if (zone != null)
        {
            if (!enabled)
            {
                DepopulateSittingArea(zone.Collider);
                zone.PlayerIsInArea = false;
            }
            zone.gameObject.SetActive(enabled);
        }
        else
        {
            // On a miss, the name of every registered zone is logged so the requested name can be
            // matched against them.
            Debug.LogError($"Sitting Zone {zoneName} couldn't be found. Sitting zones contains: {RegisteredSittingZones.Count}");
            foreach (var sittingZone in RegisteredSittingZones)
            {
                Debug.Log(sittingZone.name);
            }
        }
    }
    
    #endregion
}
