/*
 * Insect variant of AmbienceController. It keeps up to MAX_AMOUNT emitters playing events under
 * INSECT_EVENT_PREFIX, with collections built from the editor context menu and copied into the
 * base properties on enable. Rain sets no parameter here; instead it removes every live insect
 * emitter.
 */
using System.Linq;
using UnityEngine;
using FMODUnity;

public class InsectAmbienceController : AmbienceController 
{
    public int MAX_AMOUNT = 3;

    public GameObject Prefab;

    private const string INSECT_EVENT_PREFIX = "event:/ambience/insects/";

    /// <summary>
    /// These fields hide the base properties of the same name. OnEnable copies them across because
    /// the base code reads only the properties.
    /// </summary>
    public EventCollection EventsMorning;    
    public EventCollection EventsAfternoon;
    public EventCollection EventsEvening;

    /// <summary>
    /// Run from the component's context menu. The serialized fields keep the result, so list edits
    /// take effect only after running it again.
    /// </summary>
    [ContextMenu("Populate Events")]
    public void PopulateEvents()
    {
        EventsMorning = new EventCollection (
            1f,
            0.5f,
            TimeOfDay.Morning, 
            new RegionEventCollection (
                AmbienceRegion.Forest, 
                INSECT_EVENT_PREFIX, 
                new string[]{ 
                    "crickets_day_01", 
                    "crickets_day_02", 
                    "crickets_daynight_04"
                }
            ),
            new RegionEventCollection (
                AmbienceRegion.Town, 
                INSECT_EVENT_PREFIX, 
                new string[]{ 
                    "crickets_day_01", 
                    "crickets_day_03", 
                }
            ),
            new RegionEventCollection (
                AmbienceRegion.Lake, 
                INSECT_EVENT_PREFIX, 
                new string[]{ 
                    "crickets_day_01", 
                    "crickets_day_02", 
                    "crickets_daynight_04"
                }
            )
        );

        EventsAfternoon = new EventCollection (
            1f,
            0.5f,
            TimeOfDay.Afternoon,
            new RegionEventCollection (
                AmbienceRegion.Forest, 
                INSECT_EVENT_PREFIX, 
                new string[]{ 
                    "crickets_day_01", 
                    "crickets_day_02", 
                    "crickets_day_03", 
                    "crickets_daynight_04"
                }
            ),
            new RegionEventCollection (
                AmbienceRegion.Town, 
                INSECT_EVENT_PREFIX, 
                new string[]{ 
                    "crickets_day_01", 
                    "crickets_day_02", 
                    "crickets_day_03",
                }
            ),
            new RegionEventCollection (
                AmbienceRegion.Lake, 
                INSECT_EVENT_PREFIX, 
                new string[]{ 
                    "crickets_day_01", 
                    "crickets_day_03", 
                }
            )
        );

        EventsEvening = new EventCollection (
            0.8f,
            0.5f,
            TimeOfDay.Evening,
            new RegionEventCollection (
                AmbienceRegion.Forest, 
                INSECT_EVENT_PREFIX, 
                new string[]{ 
                    "crickets_daynight_04", 
                    "crickets_night_01", 
                }
            ),
            new RegionEventCollection (
                AmbienceRegion.Town, 
                INSECT_EVENT_PREFIX, 
                new string[]{ 
                    "crickets_night_01", 
                }
            ),
            new RegionEventCollection (
                AmbienceRegion.Lake, 
                INSECT_EVENT_PREFIX, 
                new string[]{ 
                    "crickets_daynight_04", 
                    "crickets_night_01", 
                }
            )
        );
    }
    
    /// <summary>
    /// The base properties must be set before InitEvents and Init, which both read them.
    /// </summary>
    void OnEnable()
    {
        base.EventsMorning = EventsMorning;    
        base.EventsAfternoon = EventsAfternoon;    
        base.EventsEvening = EventsEvening;
        InitEvents();
        
        Init(Prefab, MAX_AMOUNT); 
    }

    internal override void Init(GameObject prefab, int size)
    {
        base.Init(prefab, size);
    }

    public void Update()
    {
        // Spawning runs before the rain check, so an insect spawned during rain is removed in the
        // same frame.
        UpdateSpawning(Prefab, INSECT_EVENT_PREFIX, MAX_AMOUNT);

        if (objectsAlive != null && objectsAlive.Count > 0 && IsRaining)
        {  
            // KillSelf calls back into Kill, which removes the object from objectsAlive. Iterating
            // a copy keeps the list from changing under the foreach, which would throw
            // InvalidOperationException.
            var kill_list = objectsAlive.ToList();
            foreach (GameObject insect in kill_list)
            {
                insect.GetComponent<PersistentAudioEmitter>().KillSelf();
            }
        }
    }
}
