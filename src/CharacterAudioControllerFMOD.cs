/*
 * Drives a character's movement sounds and related effects through FMOD. Footsteps, plus bag,
 * clothing and carried-box sounds for the player, are instanced oneshots attached to origin
 * transforms and the Rigidbody, each given GroundType as the Surface parameter. Snow footprint
 * particles, knocks and doorbell rings are separate entry points. StartEvent and StopEvent keep a
 * per-reference registry of long-running instances, which OnDisable stops and empties and
 * TrySetChainsawParameter adjusts.
 */
using FMOD.Studio;
using FMODUnity;
using Lanmevia;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CharacterAudioControllerFMOD : BasicAudioControllerFMOD
{
    /// <summary>
    /// List for all the StudioEventEmitters used by this object.
    /// Call methods on these listed instances to have more control over the single audio type.
    /// Example: This character uses EventReference MyEvent, you can stop that example event with eventReferences[MyEvent].Stop 
    /// </summary>
    public Dictionary<EventReference, EventInstance> eventReferences = new Dictionary<EventReference, EventInstance>();

    [Tooltip("Use an outdated way to trigger a footstep. This simply fires a oneshot audio from a position.")]
    public bool UseLegacy = true;
    public bool Debugging;

    [Tooltip("Set this to true to also enable clothing & mailbag sounds when moving.")]
    public bool IsPlayer;

    private const string PARAM_SURFACE = "Surface";

    [Tooltip("Optional Rigidbody to be used for updating audio position.")]
    public Rigidbody Rigidbody;

    public Transform FootstepLocation;
    public Transform Audio_BagOrigin;
    public Transform Audio_ClothingOrigin;
    public Transform Audio_BoxOrigin;
    public Transform Audio_LetterOrigin;
    public Transform Audio_RingOrigin;
    public Transform Audio_KnockOrigin;

    public EventReference FootstepEventReference;
    public EventReference BagEventReference;
    public EventReference ClothingEventReference;
    public EventReference BoxWalkEventReference;
    public EventReference BoxDropEventReference;
    public EventReference LetterEventReference;
    public EventReference[] KnockEventReferences;
    public EventReference[] RingEventReferences;

    /// <summary>
    /// Is a 3D particle FX to create footstep imprints with.
    /// </summary>
    public Atmos.SnowFootstepParticleEmitter snowFootprintLeft;
    public Atmos.SnowFootstepParticleEmitter snowFootprintRight;

    /// <summary>
    /// Sets the parameter value for Surface
    /// </summary>
    public enum FootstepGroundType
    {
        Asphalt,
        Grit,
        Grass,
        Wood,
        StoneTile,
        Carpet,
        WoodFloor,
        Snow = 8
    }

    public FootstepGroundType GroundType;

    #region Chainsaw

    /// <summary>
    /// Default event used by chainsaw loop
    /// </summary>
    private const string CHAINSAW_EVENT = "event:/days/day9_chainsaw_forrest";

    /// <summary>
    /// Reference to the above event
    /// </summary>
    private EventReference eventReferenceChainsaw;

    #endregion

    /// <summary>
    /// Order matters here: for the player, the player controller's Rigidbody replaces any assigned
    /// or found one. Without a FootstepLocation, footsteps come from this transform.
    /// </summary>
    void Start()
    {
        if (Rigidbody == null)
        {
            Rigidbody = GetComponent<Rigidbody>();
        }

        if (IsPlayer)
        {
            Rigidbody = Singleton<PlayerManager>.Instance.PlayerController.Rigidbody;
        }

        if (FootstepLocation == null)
        {
            FootstepLocation = transform;
        }
    }

    private void OnEnable()
    {
        UseLegacy = false;
    }

    public void PlayfootStepVFXLeft()
    {
        PlayfootStepVFX(false);
    }

    public void PlayfootStepVFXRight()
    {
        PlayfootStepVFX(true);
    }

    /// <summary>
    /// Plays a snow footprint effect for the given foot
    /// </summary>
    /// <param name="rightFoot">Plays left or right foot effect</param>
    private void PlayfootStepVFX(bool rightFoot)
    {
        // Footprints play for the player only, and only while WeatherController has imprints
        // enabled.
        if (!enabled || !IsPlayer)
        {
            return;
        }

        if (!Atmos.WeatherController.Instance.enableShowImprints)
        {
            return;
        }

        // Each foot plays only when its emitter is assigned and SnowOcclusionSampler.Sample at
        // that emitter's position returns less than 1.
        if (rightFoot && snowFootprintRight && Atmos.SnowOcclusionSampler.Sample(snowFootprintRight.transform.position) < 1f)
        {
            snowFootprintRight.Play(true);
            if (Debugging) Debug.Log("Playing footprint effect: Right", snowFootprintRight);
        }

        if (!rightFoot && snowFootprintLeft && Atmos.SnowOcclusionSampler.Sample(snowFootprintLeft.transform.position) < 1f)
        {
            snowFootprintLeft.Play(false);
            if (Debugging) Debug.Log("Playing footprint effect: Left", snowFootprintLeft);
        }
    }

    /// <summary>
    /// Plays a footstep as a "FMOD Oneshot" event
    /// </summary>
    public void PlayFootstepOneshot()
    {
        // Nothing plays while the component is disabled or while the game is quitting to the menu.
        if (!enabled || GameManager.IsQuittingToMenu)
        {
            return;
        }

        if (!IsPlayer && Debugging)
        {
            Debug.Log($"Playing footstep for {name}", this);
        }

        if (UseLegacy)
        {
            // The legacy path plays at a fixed point with no Surface parameter and none of the
            // player extras.
            RuntimeManager.PlayOneShot(FootstepEventReference, FootstepLocation.position);
        }
        else
        {
            PlayOneshotInstanced(FootstepEventReference, FootstepLocation, Rigidbody, new Param() { name = PARAM_SURFACE, value = (int) GroundType });

            if (IsPlayer)
            {
                // activeSelf reads only the bag origin's own active flag, not whether its parents
                // are active.
                if (Audio_BagOrigin.gameObject.activeSelf)
                {
                    PlayOneshotInstanced(BagEventReference, Audio_BagOrigin, Rigidbody, new Param() { name = PARAM_SURFACE, value = (int)GroundType });
                }
                PlayOneshotInstanced(ClothingEventReference, Audio_ClothingOrigin, Rigidbody, new Param() { name = PARAM_SURFACE, value = (int)GroundType });

                if (Singleton<PlayerManager>.Instance.IsHoldingPackage)
                {
                    PlayAudioMoveBox();
                }
            }
        }
    }

    public void PlayAudioMoveBox()
    {
        // Always attaches to the player controller's Rigidbody, whatever the Rigidbody field
        // holds.
        PlayOneshotInstanced(BoxWalkEventReference, Audio_BoxOrigin, Singleton<PlayerManager>.Instance.PlayerController.Rigidbody, new Param() { name = PARAM_SURFACE, value = (int)GroundType });
    }

    public void PlayAudioPlaceBox(Vector3 position)
    {
        PlayOneshotInstanced(BoxDropEventReference, Audio_BoxOrigin, Singleton<PlayerManager>.Instance.PlayerController.Rigidbody, new Param() { name = PARAM_SURFACE, value = (int)GroundType });
    }

    public void PlayAudioGrabLetter()
    {
        RuntimeManager.PlayOneShot(LetterEventReference, Audio_LetterOrigin.position);
    }

    public void PlayAudioKnockOnDoor(int index = 0)
    {
        // The index argument is replaced by a random pick from 0 to 3, because Range's integer
        // upper bound is exclusive. With only two knock references, a pick of 2 or 3 plays
        // nothing.
        index = UnityEngine.Random.Range(0, 4);

        if (index >= 0 && index < KnockEventReferences.Length)
        {
            RuntimeManager.PlayOneShot(KnockEventReferences[index], Audio_KnockOrigin.position);
        }
    }

    public void StartEvent(EventReference eventReference)
    {
        // A second start for the same reference is ignored, which keeps one instance per
        // reference.
        if (!eventReferences.ContainsKey(eventReference))
        {
            var eventInstance = RuntimeManager.CreateInstance(eventReference);

            if (eventInstance.isValid())
            {
                // The position is set once from the transform and the instance is not attached, so
                // it does not follow later movement.
                eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform));

                eventInstance.start();
                // The instance is released right away, and the stored handle stays usable while
                // the event plays.
                eventInstance.release();

                eventReferences.Add(eventReference, eventInstance);
            }
            else
            {
                Debug.LogError($"Created event {eventReference} has invalid handle. Unable to start event.", gameObject);
            }
        }
        else
        {
            if (Debugging) Debug.LogError($"Attempted to start event already added to collection. Event will not be started.", gameObject);
        }
    }

    public void StopEvent(EventReference eventReference)
    {
        if (eventReferences.ContainsKey(eventReference))
        {
            var eventInstance = eventReferences[eventReference];

            if (eventInstance.isValid())
            {
                eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                eventInstance.release();
                eventInstance.clearHandle();
            }

            // The entry is removed even when its handle has already become invalid.
            eventReferences.Remove(eventReference);
        }
        else
        {
            if (Debugging) Debug.LogError($"Attempted to stop event not found in collection. GUID: {eventReference.Guid}", gameObject);
        }
    }

    private void OnDisable()
    {
        // Every registered instance is stopped with fade-out and released, then the registry is
        // emptied, so a later StartEvent for the same reference creates a new instance.
        foreach (var e in eventReferences)
        {
            var eventInstance = e.Value;

            eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            eventInstance.release();
            eventInstance.clearHandle();
        }

        eventReferences.Clear();
    }

    public void PlayAudioRingDoorbell(int index = 0)
    {
        // A nonzero ActionSoundIndex on the active doorbell wins, then one on the active quest
        // doorbell, and zero on both keeps the caller's index. For example, doorbell index 0 with
        // quest doorbell index 2 plays RingEventReferences[2].
        if (Singleton<PlayerManager>.Instance.ActiveDoorbell != null && Singleton<PlayerManager>.Instance.ActiveDoorbell.ActionSoundIndex != 0)
        {
            index = Singleton<PlayerManager>.Instance.ActiveDoorbell.ActionSoundIndex;
        }
        else if (Singleton<PlayerManager>.Instance.ActiveQuestDoorbell != null && Singleton<PlayerManager>.Instance.ActiveQuestDoorbell.ActionSoundIndex != 0)
        {
            index = Singleton<PlayerManager>.Instance.ActiveQuestDoorbell.ActionSoundIndex;
        }

        // An out-of-range index plays nothing.
        if (index >= 0 && index < RingEventReferences.Length)
        {
            RuntimeManager.PlayOneShot(RingEventReferences[index], Audio_RingOrigin.position);
        }
    }

    public void TrySetChainsawParameter(int param)
    {
        // The path is converted on every call. Only an instance started earlier through StartEvent
        // with an equal reference is changed; otherwise the call does nothing.
        eventReferenceChainsaw = RuntimeManager.PathToEventReference(CHAINSAW_EVENT);

        if (eventReferences.ContainsKey(eventReferenceChainsaw))
        {
            // Sets the Chainsaw parameter to param and sets the instance's maximum audible
            // distance to 100.
            eventReferences[eventReferenceChainsaw].setParameterByName("Chainsaw", param, false);
            eventReferences[eventReferenceChainsaw].setProperty(EVENT_PROPERTY.MAXIMUM_DISTANCE, 100f);
        }
    }
}
