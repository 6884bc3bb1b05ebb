/*
 * Spawns pooled ambient sound emitters at random points around the active player, one attempt per
 * random MinDelay–MaxDelay interval and only while fewer than the caller's limit are alive. The
 * sound comes from the EventCollection for the current game hour and, within it, the
 * RegionEventCollection for the current ambience region, which cycles through its references.
 * Subclasses set the three collections, call InitEvents and Init, then call UpdateSpawning each
 * frame. Emitters leave objectsAlive through Kill.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

using Atmos;
using Lanmevia;
using Lanmevia.GreatOutdoors;
using Lanmevia.Singletons;
using FMOD.Studio;
using System.Linq;

public class AmbienceController : MonoBehaviour
{
    public float MinAngleHorizontal = 0;
    public float MinAngleVertical = 0;
    public float MinDelay = .2f;
    public float MaxDelay = 1f;
    public float MaxAngleHorizontal = 360;
    public float MaxAngleVertical = 360;

    [Tooltip("Minimum distance to the player before object gets \"killed\"")]
    [SerializeField] public float MinKillDistance = 1f;
    [Tooltip("Maximum distance from the player before object gets \"killed\"")]
    [SerializeField] public float MaxKillDistance = 10f;

    /// <summary>
    /// The delay drawn for the current interval and the seconds accumulated toward it; the first
    /// interval is fixed at 1 second.
    /// </summary>
    private float CurrentDelay = 1f;
    private float CurrentDelayTime = 0f;

    internal List<GameObject> objectsAlive = new List<GameObject>();

    public bool debugging;
    /// <summary>
    /// CurrentTime never returns None, so the first UpdateCurrentEventCollection call always
    /// selects a collection and raises OnUpdateCollection.
    /// </summary>
    private TimeOfDay lastUpdatedTime = TimeOfDay.None;

    [System.Serializable]
    public class RegionEventCollection
    {
        public AmbienceRegion region;
        public string[] events;
        public EventReference[] eventReferences;

        /// <summary>
        /// Unity serializes neither auto-properties nor Queue&lt;T&gt;, so this exists only after
        /// the constructor or InitEventQueue has run; GetEvent treats null as empty.
        /// </summary>
        public Queue<EventReference> eventsToConsume { get; private set; }

        /// <summary>
        /// Each reference's GUID comes from PathToGUID on pathPrefix plus the name, e.g.
        /// "event:/ambience/birds/" + "bird_tutu". Names keep the order Shuffle returns, and the
        /// queue follows that order.
        /// </summary>
        public RegionEventCollection(AmbienceRegion _region, string pathPrefix, string[] _events)
        {
            region = _region;
            events = _events.Shuffle().ToArray();

            if (eventReferences == null)
            {
                eventReferences = new EventReference[events.Length];
                for (int i = 0; i < events.Length; i++)
                {
                    eventReferences[i] = new EventReference()
                    {
                        Guid = (pathPrefix + events[i]).PathToGUID()
                    };
                }
            }

            eventsToConsume = new Queue<EventReference> (eventReferences);
        }

        public void InitEventQueue() 
        {
            eventsToConsume = new Queue<EventReference> (eventReferences);
        }

        /// <summary>
        /// Round robin: the front reference is returned and re-queued at the tail, so A, B, C
        /// yields A, B, C, A and so on. An empty or null queue yields a default EventReference
        /// instead of throwing.
        /// </summary>
        public EventReference GetEvent()
        {
            if (eventsToConsume == null || eventsToConsume.Count == 0)
            {
                return new EventReference();
            }

            var eventReference = eventsToConsume.Dequeue();
            eventsToConsume.Enqueue(eventReference);

            return eventReference;
        }
    }

    [System.Serializable]
    public class EventCollection
    {
        public TimeOfDay time;
        public float intensitySun = 1f;
        public float intensityRain = 0.5f;
        public RegionEventCollection eventsForest;
        public RegionEventCollection eventsTown;
        public RegionEventCollection eventsLake;

        public EventCollection(float sun, float rain, TimeOfDay timeOfDay, RegionEventCollection forest, RegionEventCollection town, RegionEventCollection lake)
        {
            intensitySun = sun;
            intensityRain = rain;

            time = timeOfDay;

            eventsForest = forest;
            eventsTown = town;
            eventsLake = lake;
        }

        /// <summary>
        /// Town and Lake get their own lists; any other region value gets the forest list.
        /// </summary>
        public RegionEventCollection GetRegionCollection(AmbienceRegion region)
        {
            if (region == AmbienceRegion.Town)
            {
                return eventsTown;
            }

            if (region == AmbienceRegion.Lake)
            {
                return eventsLake;
            }

            return eventsForest;
        }
    }

    public virtual EventCollection EventsMorning { get; set; }
    public virtual EventCollection EventsAfternoon { get; set; }
    public virtual EventCollection EventsEvening { get; set; }
    public EventCollection CurrentEventCollection;

    /// <summary>
    /// None, or any unmatched value, falls back to the morning collection.
    /// </summary>
    private EventCollection GetEventCollection(TimeOfDay timeOfDay)
    {
        if (timeOfDay == TimeOfDay.Morning)
        {
            return EventsMorning;
        }

        if (timeOfDay == TimeOfDay.Afternoon)
        {
            return EventsAfternoon;
        }

        if (timeOfDay == TimeOfDay.Evening)
        {
            return EventsEvening;
        }

        return EventsMorning;
    }

    /// <summary>
    /// Each of the three collections and each region inside them must be non-null or this throws.
    /// The queues must be rebuilt here because Unity does not serialize them.
    /// </summary>
    public void InitEvents()
    {
        EventsMorning.eventsTown.InitEventQueue();
        EventsMorning.eventsForest.InitEventQueue();
        EventsMorning.eventsLake.InitEventQueue();
        
        EventsAfternoon.eventsTown.InitEventQueue();
        EventsAfternoon.eventsForest.InitEventQueue();
        EventsAfternoon.eventsLake.InitEventQueue();

        EventsEvening.eventsTown.InitEventQueue();
        EventsEvening.eventsForest.InitEventQueue();
        EventsEvening.eventsLake.InitEventQueue();
    }

    public enum TimeOfDay
    {
        Morning,
        Afternoon,
        Evening,
        None,
    }

    /// <summary>
    /// Hours 6–11 are Morning, 12–17 Afternoon and 18 onward Evening. Hours 0–5, or no TimeManager
    /// at all, fall through to Morning, so hour 3 plays the morning set.
    /// </summary>
    public TimeOfDay CurrentTime
    {
        get
        {
            if (TimeManager.HasInstance)
            {
                if (TimeManager.Instance.Timer.GameTime.Hour >= 06 && TimeManager.Instance.Timer.GameTime.Hour < 12)
                {
                    return TimeOfDay.Morning;
                }

                if (TimeManager.Instance.Timer.GameTime.Hour >= 12 && TimeManager.Instance.Timer.GameTime.Hour < 18)
                {
                    return TimeOfDay.Afternoon;
                } 

                if (TimeManager.Instance.Timer.GameTime.Hour >= 18)
                {
                    return TimeOfDay.Evening;
                }
            }

            return TimeOfDay.Morning;
        }
    }

    private AmbienceRegion Region
    {
        get
        {
            return AudioControllerFMOD.AmbienceRegion;
        }
    }

    public bool IsRaining
    {
        get
        {
            if (WeatherController.Instance == null) 
            {
                return false;
            }

            return WeatherController.Instance.isRaining;
        }
    }

    internal virtual void Init(GameObject prefab, int size)
    {
        ObjectPooling.ObjectPoolManager.Instance.WarmPool(prefab, size);
        UpdateCurrentEventCollection();
    }

    internal void UpdateSpawning(GameObject prefab, string eventPrefix, int max)
    {
        // Keep from emitting sounds while player is loading
        if (
            !PlayerManager.HasInstance 
            || PlayerManager.Instance.ActivePlayer == null
            || SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress < 1
        )
        {
            return;
        }

        // In the SeasonsGreetings campaign nothing spawns on game day 22.
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && TimeManager.HasInstance && TimeManager.Instance.Timer.GameTime.Day == 22)
        {
            return;
        }

        // With CurrentDelay 0.5 and 0.2 s frames, the total reaches 0.2, 0.4 and 0.6 over three
        // frames, and the fourth frame spawns. The timer resets and a new delay is drawn even when
        // SpawnEmitter spawns nothing because the limit is reached.
        if (CurrentDelayTime < CurrentDelay)
        {
            CurrentDelayTime += Time.deltaTime;
            return;
        }
        
        CurrentDelayTime = 0;
        SpawnEmitter(prefab, eventPrefix, max);

        CurrentDelay = Random.Range(MinDelay, MaxDelay);
    }

    public delegate void UpdateCollectionEvent(TimeOfDay time);
    /// <summary>
    /// Static, so it is shared by every AmbienceController instance, bird and insect alike.
    /// </summary>
    public static event UpdateCollectionEvent OnUpdateCollection;
    private void UpdateCurrentEventCollection()
    {
        if (lastUpdatedTime != CurrentTime)
        {
            lastUpdatedTime = CurrentTime;
            CurrentEventCollection = GetEventCollection(CurrentTime);
            OnUpdateCollection?.Invoke(CurrentTime);
        }
    }

    /// <summary>
    /// The object is counted before setup. The collection is refreshed so the sound matches the
    /// current hour. The emitter is told its controller and its spawn time of day so it can remove
    /// itself once that time no longer holds.
    /// </summary>
    private void SpawnEmitter(GameObject prefab, string prefix, int size)
    {
        if (objectsAlive.Count < size)
        {
            var obj = ObjectPooling.ObjectPoolManager.Instance.SpawnObject(prefab);
            var controller = obj.GetComponent<PersistentAudioEmitter>();
            objectsAlive.Add(obj);

            UpdateCurrentEventCollection();

            var reference = GetEvent(prefix, CurrentEventCollection);

            controller.Emitter.EventReference = reference;
            controller.Emitter.ChangeEvent(reference);

            controller.Ambience = this;
            controller.TimeOfDay = CurrentTime;

            controller.transform.SetParent(transform, false);
            SetRandomPosition(obj);
            // Positioning comes first because, when the pooled object is still inactive,
            // PersistentAudioEmitter caches its player distance in OnEnable here, and its first
            // kill check uses that cached value.
            controller.gameObject.SetActive(true);

            if (debugging)
            {
                Debug.Log($"Spawning object: {FMODExtensions.GUIDToPath(controller.Emitter.EventReference.Guid)}, at position: {controller.transform.position}", controller);
            }

            controller.Emitter.Play();
        }
    }

    private EventReference GetEvent(string prefix, EventCollection collection)
    {
        return collection.GetRegionCollection(Region).GetEvent();
    }

    /// <summary>
    /// The player's up vector is turned about world X by the vertical angle, then about world Y by
    /// the horizontal one. With up (0,1,0) and both angles 90 it becomes (0,0,1), then (1,0,0), so
    /// at distance 5 the object sits 5 units along +X. Distance is drawn from the kill range and
    /// the kill check is strict, so a fresh spawn starts inside the range.
    /// </summary>
    private void SetRandomPosition(GameObject obj)
    {
        var randomAngleHor = Random.Range(MinAngleHorizontal, MaxAngleHorizontal);
        var randomAngleVert = Random.Range(MinAngleVertical, MaxAngleVertical);

        var playerPosition = PlayerManager.Instance.ActivePlayer.transform.position;
        var randomDirection = PlayerManager.Instance.ActivePlayer.transform.up;

        randomDirection = Quaternion.AngleAxis(randomAngleVert, Vector3.right) * randomDirection;
        randomDirection = Quaternion.AngleAxis(randomAngleHor, Vector3.up) * randomDirection;

        var distance = Random.Range(MinKillDistance, MaxKillDistance);
        obj.transform.position = playerPosition + (randomDirection.normalized * distance);
    }

    /// <summary>
    /// Frees a spawn slot; objects not in the list are ignored.
    /// </summary>
    public void Kill(GameObject birb)
    {
        if (objectsAlive != null && objectsAlive.Contains(birb))
        {
            objectsAlive.Remove(birb);
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (debugging)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(PlayerManager.Instance.ActivePlayer.transform.position, MinKillDistance);

            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(PlayerManager.Instance.ActivePlayer.transform.position, MaxKillDistance);

        }
    }
}
