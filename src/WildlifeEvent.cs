/*
 * Acts as a trigger zone that spawns a single animal. On each new game day it turns itself on if
 * that day is listed, or if none are listed, optionally after a roll against SpawnChance. While
 * on, AIWildlifeManager resizes its sphere trigger every frame to grow with the player's speed. A
 * player inside the trigger who meets the mode requirement spawns a random prefab at a random
 * spawn point as a child. Activation turns the event off until a later day enables it, and blocks
 * activation until the player leaves the trigger.
 */
using EVP;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class WildlifeEvent : MonoBehaviour
{
    public int SpawnChance = 100;

    [Header("Activation Requirements")]
    public bool UseSpawnChance;
    /// <summary>
    /// An empty array means every day.
    /// </summary>
    [SerializeField, Tooltip("Days the wildlife event can be activated")] private int[] daysActive;
    [SerializeField] private ActivationsStateRequirement activationStateRequirement;
    private enum ActivationsStateRequirement { Always, OnFoot, InVehicle, Never }

    [Header("Prefabs")]
    public GameObject[] Animals;

    [Header("Points")]
    public Transform[] spawnPoints;

    [Header(" ")]
    public Transform[] destinationPoints;

    public bool IsEventEnabled;
    [SerializeField] private float colliderSizeMultiplier = 5.0f;
    [SerializeField] private float colliderMaxSize = 130.0f;
    [SerializeField] private bool isReadyForActivation = true;
    private SphereCollider collider;

    [SerializeField] bool debug = false;

    /// <summary>
    /// Averages the vehicle's current and maximum forward speed, never going below the on-foot
    /// speed. Speed 10 with max 30 gives 20. Returns 14 when no VehicleController has been found.
    /// </summary>
    private float playerInVehicleSpeed
    {
        get
        {
            if (playerInVehicle == null && PlayerManager.Instance.IsInVehicle && PlayerManager.Instance.ActivePlayer)
            {
                // Cached on the first call made while the player is in a vehicle, and kept
                // afterwards.
                playerInVehicle = PlayerManager.Instance.ActivePlayer.GetComponent<VehicleController>();
            }
            if (playerInVehicle)
            {
                return Mathf.Max(((playerInVehicle.Speed / 2.0f) + (playerInVehicle.MaxSpeedForward / 2.0f)), playerOnFootSpeed);
            }
            return 14.0f;
        }
    }
    private const float DEFAULT_VEHICLE_MAXSPEED = 28.0f;
    private VehicleController playerInVehicle;
    private float playerOnFootSpeed
    {
        get
        {
            if (PlayerManager.HasInstance && playerOnFoot == null)
            {
                playerOnFoot = PlayerManager.Instance.PlayerController;
            }
            if (playerOnFoot != null && !PlayerManager.Instance.IsInVehicle)
            {
                return playerOnFoot.MaxSpeed;
            }
            return DEFAULT_FOOT_MAXSPEED;
        }
    }
    private const float DEFAULT_FOOT_MAXSPEED = 2.333f;
    private PlayerMovementController playerOnFoot;

    private float playerSpeed
    {
        get
        {
            if (PlayerManager.Instance.IsInVehicle == false)
            {
                return playerOnFootSpeed;
            }
            return playerInVehicleSpeed;
        }
    }
    private float colliderRadius;

    private void Awake()
    {
        this.collider = GetComponent<SphereCollider>();
    }

    private void OnEnable()
    {
        GameTimer.OnNextDay += this.OnNextDay;

        if (!AIWildlifeManager.Instance.Wildlife.Contains(this))
        {
            AIWildlifeManager.Instance.Wildlife.Add(this);
        }
    }

    private void OnDisable()
    {
        GameTimer.OnNextDay -= this.OnNextDay;

        if (!GameManager.applicationIsQuitting && AIWildlifeManager.HasInstance && AIWildlifeManager.Instance.Wildlife.Contains(this))
        {
            AIWildlifeManager.Instance.Wildlife.Remove(this);
        }
    }

    private void OnNextDay(int day, bool kek)
    {
        if (daysActive.Contains(day) || daysActive.Length == 0)
        {
            if (UseSpawnChance == true)
            {
                // Range(0,101) yields 0 to 100 inclusive, so a SpawnChance of 100 always passes. A
                // failed roll leaves IsEventEnabled as it was on the previous day.
                if(UnityEngine.Random.Range(0,101) <= SpawnChance)
                {
                    this.IsEventEnabled = true;
                }
            }
            else
            {
                this.IsEventEnabled = true;
            }
        }
        else
        {
            this.IsEventEnabled = false;
        }
    }


    public void UpdateCollider()
    {
        if (this.IsEventEnabled)
        {
            // No resizing happens before GameManager reports its first transition.
            if (GameManager.Instance.hasDoneFirstTransition)
            {
                this.CalculateColliderSize(this.collider);
            }
        }
    }

    /// <summary>
    /// The radius is m + speed*m. With multiplier 5, the on-foot default of 2.333 gives about 16.7,
    /// and a vehicle value of 20 gives 105. The result is capped at colliderMaxSize, 130 by
    /// default.
    /// </summary>
    private void CalculateColliderSize(SphereCollider collider, ActivationsStateRequirement playerState = ActivationsStateRequirement.Always)
    {
        if (playerState == ActivationsStateRequirement.Always)
        {
            colliderRadius = colliderSizeMultiplier + (playerSpeed * colliderSizeMultiplier);
        }
        else if (playerState == ActivationsStateRequirement.OnFoot)
        {
            colliderRadius = colliderSizeMultiplier + (playerOnFootSpeed * colliderSizeMultiplier);
        }
        else if (playerState == ActivationsStateRequirement.InVehicle)
        {
            colliderRadius = colliderSizeMultiplier + (playerInVehicleSpeed * colliderSizeMultiplier);
        }
        collider.radius = Mathf.Min(colliderRadius, colliderMaxSize);
    }

    private void OnTriggerStay(Collider other)
    {
        // Fires on every physics step the player overlaps, so a spawn happens as soon as the
        // conditions hold while the player is inside.
        if (isReadyForActivation && other.CompareTag("Player"))
        {
            this.ActivateEvent();

        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!isReadyForActivation) { 
            if (other.tag == "Player")
            {
                isReadyForActivation = true;
            }
        }
    }

    public void ActivateEvent()
    {
        if (this.IsEventEnabled)
        {
            // A player-mode mismatch returns without using up the enabled event, and Never blocks
            // spawning entirely.
            if (this.activationStateRequirement == ActivationsStateRequirement.Never || (PlayerManager.Instance.IsInVehicle && this.activationStateRequirement == ActivationsStateRequirement.OnFoot)
            || (PlayerManager.Instance.IsInVehicle == false && this.activationStateRequirement == ActivationsStateRequirement.InVehicle)) return;

            this.IsEventEnabled = false;

            isReadyForActivation = false;

            // Stored so that GetDestination returns the destination with the same index, which
            // needs destinationPoints to be at least as long as spawnPoints.
            this.pointIndex = UnityEngine.Random.Range(0, this.spawnPoints.Length);

            // Parented to this event so that the spawned AIAnimal finds it through
            // GetComponentInParent.
            Instantiate(this.Animals[UnityEngine.Random.Range(0, this.Animals.Length)], transform).transform.SetPositionAndRotation(this.spawnPoints[pointIndex].position, this.spawnPoints[pointIndex].rotation);
        }
    }

    private int pointIndex;
    public Transform GetDestination()
    {
        return this.destinationPoints[pointIndex];
    }
}
