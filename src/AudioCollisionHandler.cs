/*
 * Sets the footstep ground type on a CharacterAudioControllerFMOD in one of two ways. On trigger
 * entry it reads an AudioSurfaceIdentifier from the volume; through UpdateRaycastRoads it reads
 * the layers hit by a downward ray. The raycast path ranks stone over road over terrain, and
 * trigger exits can reset the type to asphalt. UpdateRaycastRoads is not a Unity message and runs
 * only when called, as the character subclass does.
 */
using Lanmevia;
using UnityEngine;

// In order to trigger, colliding object requires rigidbody and non-trigger-collider.
[RequireComponent(typeof(Collider))]
public class AudioCollisionHandler : MonoBehaviour
{
    public CharacterAudioControllerFMOD AudioController;

    public LayerMask layerMask;
    public LayerMask roadLayerMask;
    public LayerMask terrainLayerMask;
    public LayerMask woodFloorLayerMask;
    public LayerMask roadTerrainLayerMask;
    public LayerMask stoneLayerMask;

    [Tooltip("When the player (or npc) exits the volume should the surface be reset to a default value?")]
    public bool AssignDefaultOnExit;

    public bool UseRaycastForSurface;

    public Transform RaycastOrigin;
    private float lastTerrainHeight = float.NegativeInfinity;

    /// <summary>
    /// Builds a mask with both layer bits set, so layers 3 and 5 give 8 | 32 = 40.
    /// </summary>
    private LayerMask CombineLayermasks(int layer1, int layer2)
    {
        int combinedLayer = 1 << layer1 | 1 << layer2;
        return new LayerMask {value = combinedLayer};
    }

    void OnEnable()
    {
        Initialize();
    }

    /// <summary>
    /// Falls back to the first CharacterAudioControllerFMOD on this object or its children when
    /// none is assigned.
    /// </summary>
    private void Initialize()
    {
        if (AudioController == null)
        {
            AudioController = transform.GetComponentInChildren<CharacterAudioControllerFMOD>();
        }
    }

    /// <summary>
    /// Rank of the best surface seen in the last raycast pass: 0 for terrain or nothing, 1 for
    /// road, 2 for stone.
    /// </summary>
    internal int lastHitSurface;

    private const int RESULT_BUFFER_SIZE = 4;

    internal RaycastHit[] m_Results = new RaycastHit[RESULT_BUFFER_SIZE];

    public virtual void UpdateRaycastRoads()
    {
        if (RaycastOrigin == null)
        {
            RaycastOrigin = AudioController.transform;
        }

        // RaycastAll casts along this transform's down direction with no distance limit and
        // returns hits in no set order, so the loop ranks surfaces instead of picking the nearest
        // hit. A stone hit ends the loop at once. A road hit blocks later terrain hits, and a road
        // hit seen after terrain overwrites Grass. With no hits the ground type is left unchanged.
        m_Results = Physics.RaycastAll(RaycastOrigin.position, -transform.up, Mathf.Infinity, roadTerrainLayerMask);
        lastHitSurface = 0;

        if (m_Results != null && m_Results.Length > 0)
        {
            for (int i = 0; i < m_Results.Length; i++)
            {
                if (m_Results[i].collider != null)
                {
                    if (m_Results[i].collider.gameObject.layer.IsIncludedInLayer(stoneLayerMask))
                    {
                        AudioController.GroundType = CharacterAudioControllerFMOD.FootstepGroundType.StoneTile;
                        if (lastHitSurface <= 2)
                        {
                            lastHitSurface = 2;
                        }
                        return;
                    }

                    if (m_Results[i].collider.gameObject.layer.IsIncludedInLayer(roadLayerMask))
                    {
                        AudioController.GroundType = CharacterAudioControllerFMOD.FootstepGroundType.Asphalt;
                        if (lastHitSurface <= 1)
                        {
                            lastHitSurface = 1;
                        }
                    }

                    // Terrain only sets the surface when no road has been hit, so road takes
                    // precedence.
                    if (m_Results[i].collider.gameObject.layer.IsIncludedInLayer(terrainLayerMask) && lastHitSurface < 1)
                    {
                        AudioController.GroundType = CharacterAudioControllerFMOD.FootstepGroundType.Grass;
                        if (lastHitSurface <= 0)
                        {
                            lastHitSurface = 0;
                        }
                    }
                }
            }
        }
    }

    protected virtual void OnTriggerExit(Collider other)
    {
        // This uses the same mask check as OnTriggerEnter.
        if ((other.gameObject.layer.IsIncludedInLayer(layerMask) || other.gameObject.layer.IsLayerInMask(layerMask)) && AssignDefaultOnExit)
        {
            // Asphalt is the default surface applied on exit.
            AudioController.GroundType = CharacterAudioControllerFMOD.FootstepGroundType.Asphalt;
        }
    }

    /// <summary>
    /// If either mask check passes, an AudioSurfaceIdentifier on the entered collider sets the
    /// ground type; colliders without one change nothing.
    /// </summary>
    protected virtual void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer.IsIncludedInLayer(layerMask) || other.gameObject.layer.IsLayerInMask(layerMask))
        {
            var identifier = other.GetComponent<AudioSurfaceIdentifier>();
            if (identifier != null)
            {
                AudioController.GroundType = identifier.Surface;
            }
        }

        if (other.gameObject.layer == layerMask.value)
        {
            var identifier = other.GetComponent<AudioSurfaceIdentifier>();
            if (identifier != null)
            {
                AudioController.GroundType = identifier.Surface;
            }
        }
    }
}
