/*
 * Bird variant of AmbienceController. It keeps up to MAX_AMOUNT emitters playing events under
 * BIRD_EVENT_PREFIX and sets a global FMOD intensity parameter from the current collection. The
 * collections are built from the editor context menu, kept in the serialized fields and copied
 * into the base properties on enable.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class BirdAmbienceController : AmbienceController 
{
    /// <summary>
    /// Cap on live bird emitters, used as both the pool size and the spawn limit.
    /// </summary>
    public int MAX_AMOUNT = 10;

    public GameObject Prefab;

    private const string BIRD_INTENSITY_PARAM = "parameter:/Bird_Intensity";
    private const string BIRD_EVENT_PREFIX = "event:/ambience/birds/";

    /// <summary>
    /// These fields share names with the base properties and hide them inside this class. The base
    /// code reads only its properties, which is why OnEnable copies these across.
    /// </summary>
    public EventCollection EventsMorning;    
    public EventCollection EventsAfternoon;
    public EventCollection EventsEvening;

    /// <summary>
    /// Runs from the component's context menu and overwrites all three collections. The serialized
    /// fields keep the result, so changes to these lists take effect only after the menu item is
    /// run again.
    /// </summary>
    [ContextMenu("Populate Events")]
    private void PopulateEvents()
    {
        EventsMorning = new EventCollection (
            1f,
            0.5f,
            TimeOfDay.Morning, 
            new RegionEventCollection (
                AmbienceRegion.Forest, 
                BIRD_EVENT_PREFIX, 
                new string[]{ 
                    "bird_blackbird_02", 
                    "bird_blackbird_03", 
                    "bird_blackbird_04", 
                    "bird_chirpfake", 
                    "bird_chirpshort_02", 
                    "bird_chirpsing", 
                    "bird_dove_01", 
                    "bird_dove_02", 
                    "bird_tutu", 
                    "bird_woodpeck"
                }
            ),
            new RegionEventCollection (
                AmbienceRegion.Town, 
                BIRD_EVENT_PREFIX, 
                new string[]{ 
                    "bird_blackbird_02", 
                    "bird_blackbird_03", 
                    "bird_blackbird_04",  
                    "bird_chirpshort_02", 
                    "bird_chirpshort_03", 
                    "bird_chirpsing", 
                    "bird_dove_01", 
                    "bird_dove_02", 
                }
            ),
            new RegionEventCollection (
                AmbienceRegion.Lake, 
                BIRD_EVENT_PREFIX, 
                new string[]{ 
                    "bird_blackbird_01", 
                    "bird_blackbird_02", 
                    "bird_blackbird_04",  
                    "bird_chirpshort_01",
                    "bird_chirpshort_02", 
                    "bird_chirpsing",
                    "bird_dove_01", 
                    "bird_dove_02", 
                    "bird_duck_01", 
                    "bird_goose", 
                    "bird_tutu"
                }
            )
        );

        EventsAfternoon = new EventCollection (
            1f,
            0.5f,
            TimeOfDay.Afternoon,
            new RegionEventCollection (
                AmbienceRegion.Forest, 
                BIRD_EVENT_PREFIX, 
                new string[]{ 
                    "bird_blackbird_01", 
                    "bird_blackbird_02", 
                    "bird_blackbird_04", 
                    "bird_caller",
                    "bird_chirpshort_01",
                    "bird_chirpshort_02", 
                    "bird_chirpshort_03", 
                    "bird_chirpslong",
                    "bird_crow",
                    "bird_sing", 
                    "bird_tutu", 
                    "bird_woodpeck"
                }
            ),
            new RegionEventCollection (
                AmbienceRegion.Town, 
                BIRD_EVENT_PREFIX, 
                new string[]{ 
                    "bird_blackbird_02", 
                    "bird_blackbird_04",  
                    "bird_chirpfake",
                    "bird_chirpshort_01", 
                    "bird_chirpshort_03", 
                }
            ),
            new RegionEventCollection (
                AmbienceRegion.Lake, 
                BIRD_EVENT_PREFIX, 
                new string[]{ 
                    "bird_blackbird_01", 
                    "bird_blackbird_02", 
                    "bird_blackbird_04",  
                    "bird_chirpshort_02", 
                    "bird_chirpshort_03", 
                    "bird_chirpsing",
                    "bird_chirpslong",
                    "bird_duck_01", 
                    "bird_goose", 
                    "bird_mouth_01", 
                    "bird_tutu"
                }
            )
        );

        // Evening lowers the dry-weather intensity to 0.8; rain stays at 0.5, as in the morning
        // and afternoon, which use 1 for sun.
        EventsEvening = new EventCollection (
            0.8f,
            0.5f,
            TimeOfDay.Evening,
            new RegionEventCollection (
                AmbienceRegion.Forest, 
                BIRD_EVENT_PREFIX, 
                new string[]{ 
                    "bird_caller",
                    "bird_chirpshort_01",
                    "bird_chirpshort_02", 
                    "bird_chirpshort_03", 
                    "bird_chirpslong",
                    "bird_crow",
                    "bird_woodpeck"
                }
            ),
            new RegionEventCollection (
                AmbienceRegion.Town, 
                BIRD_EVENT_PREFIX, 
                new string[]{ 
                    "bird_chirpshort_02", 
                    "bird_chirpshort_03", 
                    "bird_chirpslong",
                }
            ),
            new RegionEventCollection (
                AmbienceRegion.Lake, 
                BIRD_EVENT_PREFIX, 
                new string[]{ 
                    "bird_duck_01", 
                    "bird_goose", 
                }
            )
        );
    }
    
    /// <summary>
    /// Order matters. The base properties must be set before InitEvents rebuilds the queues, and
    /// Init reads them to select the starting collection after warming the pool.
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
        // The parameter is set only while at least one bird is alive, using the current
        // collection's rain or sun value; in the evening that is 0.5 when raining and 0.8
        // otherwise.
        UpdateSpawning(Prefab, BIRD_EVENT_PREFIX, MAX_AMOUNT);

        if (objectsAlive != null && objectsAlive.Count > 0)
        {
            var system = RuntimeManager.StudioSystem;
            system.setParameterByName(
                BIRD_INTENSITY_PARAM, 
                IsRaining 
                    ? CurrentEventCollection.intensityRain
                    : CurrentEventCollection.intensitySun
            );
        }
    }
}
