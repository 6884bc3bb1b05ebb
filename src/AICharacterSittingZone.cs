/*
 * Spawns and removes sitting characters around this zone as the player comes and goes. After
 * registering with AICharacterManager in Start, it runs a loop on enable that compares the
 * player's XZ distance with DistanceThreshold at each interval. On crossing in, it asks the
 * manager to populate its box collider with a count from its own time-of-day curve; on crossing
 * out, it asks the manager to depopulate it. PlayerIsInArea records which side it last acted on,
 * and the manager also resets it.
 */
using System.Collections;
using Lanmevia;
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class AICharacterSittingZone : MonoBehaviour
{
    [Tooltip("Distance from player. Any closer than this ambient characters will be spawned, otherwise despawned.")]
    public float DistanceThreshold = 100;
    public float DistanceCheckInterval = 1;
    
    [SerializeField, Tooltip("Curve which determines the amount of people that are spawned around a specific time")] 
    private AnimationCurve PopulationAmountDensity;

    private BoxCollider _collider;
    private Coroutine distanceCheckRoutine;
    /// <summary>
    /// Reused holders for ground-plane positions; Player and Position fill them with x and z, so
    /// height is ignored.
    /// </summary>
    private Vector2 _player = Vector2.zero;
    private Vector2 _position = Vector2.zero;

    public bool PlayerIsInArea = false;
    
    public BoxCollider Collider
    {
        get
        {
            if(_collider == null)
                _collider = GetComponent<BoxCollider>();
            return _collider;
        }
    }

    private void Start()
    {
        if (!Lanmevia.Singleton<GameManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu)
        {
            AICharacterManager.Instance.RegisterSittingZone(this);
        }
    }

    private void OnEnable()
    {
        distanceCheckRoutine = StartCoroutine(CheckDistance());
    }

    private void OnDisable()
    {
        if (!Lanmevia.Singleton<GameManager>.applicationIsQuitting && distanceCheckRoutine is not null)
        {
            StopCoroutine(distanceCheckRoutine);
        }
    }

    private Vector2 Player
    {
        get
        {
            _player.x = PlayerManager.Instance.ActivePlayer.transform.position.x;
            _player.y = PlayerManager.Instance.ActivePlayer.transform.position.z;

            return _player;
        }
    }

    private Vector2 Position
    {
        get
        {
            _position.x = transform.position.x;
            _position.y = transform.position.z;

            return _position;
        }
    }

    private IEnumerator CheckDistance()
    {
        while (true)
        {
            // The wait comes first, so the first check happens one interval after the zone is
            // enabled.
            yield return Yielders.Get(DistanceCheckInterval);
            
            // Using yield return here instead of yield break to avoid empty while true loops if case not met
            if (Vector2.Distance(Player, Position) > DistanceThreshold)
            {
                if (Singleton<AICharacterManager>.HasInstance)
                {
                    if (Singleton<AICharacterManager>.Instance.SittingCharactersEnabled)
                    {
                        // Only the change from inside to outside depopulates, so the area is
                        // cleared once per departure.
                        if (PlayerIsInArea)
                        {
                            PlayerIsInArea = false;
                            AICharacterManager.Instance.DepopulateSittingArea(Collider);
                        }
                    }
                }
            }
            else
            {
                if (Singleton<AICharacterManager>.HasInstance)
                {
                    if (Singleton<AICharacterManager>.Instance.SittingCharactersEnabled)
                    {
                        if (!PlayerIsInArea)
                        {
                            if (!GameManager.IsGameLoading)
                            {
                                // When the game is not loading and benches are registered, the
                                // zone populates; otherwise the flag stays false and the next tick
                                // tries again.
                                if (AICharacterManager.Instance.RegisteredSittingPoints.Count > 0)
                                {
                                    PlayerIsInArea = true;
                                    // Fractional hours, so 8:45 gives 8.75; the curve value is
                                    // truncated, so 3.9 seats 3 characters.
                                    float time = TimeManager.Instance.Timer.GameTime.Hour +
                                                 (TimeManager.Instance.Timer.GameTime.Minute / 60f);

                                    AICharacterManager.Instance.PopulateSittingArea(Collider,
                                        (int)PopulationAmountDensity.Evaluate(time));
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        if (!Lanmevia.Singleton<GameManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu &&
            Singleton<AICharacterManager>.HasInstance)
        {
            AICharacterManager.Instance.UnregisterSittingZone(this);
        }
    }
}
