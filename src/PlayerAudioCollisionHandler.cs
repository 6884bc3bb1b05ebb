/*
 * Chooses the player's footstep ground type and controls the footstep snow particle effects. In
 * the Seasons Greetings campaign, Update uses the inside and tunnel flags of AudioControllerFMOD,
 * a snow occlusion sample and quality settings to pick snow, carpet or asphalt and to start or
 * stop the particles. Otherwise, and when no snow is found, UpdateRaycastRoads casts down and maps
 * hit layers or road materials to stone, wood, asphalt or grass. The trigger callbacks keep the
 * static IsInsideVolume flag, which turns the raycast check off while the player is inside such a
 * volume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lanmevia;
using PlayerPrefsWrapping;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class PlayerAudioCollisionHandler : AudioCollisionHandler
{
    [Tooltip("Assume the surface is snow as long as the player is marked as Outside (not inside an interior)")]
    public bool AssumeOutsideIsSnow;

    public ParticleSystem[] particleEffects;

    private const string QUALITY_KEY        = "GraphicsQualityPreset";
    /// <summary>
    /// Quality preset indices below 2 turn off snow particles and imprints.
    /// </summary>
    private const int MIN_QUALITY_LEVEL_SNOW = 2; // Snow displays from index 2 and up

    /// <summary>
    /// Set by IsObjectRoad to the MeshRenderer of the last object checked.
    /// </summary>
    Renderer lastHitRenderer;

    /// <summary>
    /// Static, set and cleared by the trigger callbacks, and read in Update to skip the raycast
    /// surface check.
    /// </summary>
    public static bool IsInsideVolume     = false;
    /// <summary>
    /// Static, so any player handler's quality check decides whether snow particles may start.
    /// </summary>
    public static bool AllowFootstepEmission = true;

    private void OnEnable()
    {
        // Only this campaign uses snow, so other campaigns never subscribe to settings changes or
        // apply the quality gate.
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            SetPlayerPrefs.OnSettingsChanged += OnSettingsChanged;
            StartCoroutine(UpdateQualitySettingsDelayed());
        }
    }

    /// <summary>
    /// The two-frame wait gives the graphics and weather singletons time to be ready before their
    /// settings are read.
    /// </summary>
    IEnumerator UpdateQualitySettingsDelayed()
    {
        // Wait two frames before applying the quality settings.
        yield return null;
        yield return null;
        UpdateQualitySettings();
    }

    private void OnDisable()
    {
        // Skipped while the application quits, when the settings holder may already be gone.
        if (!GameManager.applicationIsQuitting)
            SetPlayerPrefs.OnSettingsChanged -= OnSettingsChanged;
    }

    private void OnSettingsChanged(string key)
    {
        if (key == QUALITY_KEY)
        {
            UpdateQualitySettings();
        }
    }

    private void UpdateQualitySettings()
    {
        if (GraphicsManager.HasInstance)
        {
            // The profile values are written first, but the quality check below overwrites both,
            // so in the end they follow the stored quality level; the profile only decides whether
            // particles stop early.
            GraphicsProfile profile = GraphicsManager.Instance.CurrentProfile;

            AllowFootstepEmission = profile.allowFootstepEmission;
            if (Atmos.WeatherController.Instance != null)
                Atmos.WeatherController.Instance.enableShowImprints = profile.enableShowImprints;

            if (!profile.enableShowImprints && !profile.allowFootstepEmission)
            {
                DisableSnowParticles();
            }

            // Footsteps and snow displays are gated behind a quality level.
            bool snowAllowed = false;
            // A missing setting reads as 0, which is below the threshold, so snow is off until a
            // quality level of 2 or higher is saved.
            int  quality = PlayerPrefsWrapper.GetInt(QUALITY_KEY, 0);
            if (quality >= MIN_QUALITY_LEVEL_SNOW)
            {
                snowAllowed = true;
            }
            else
            {
                DisableSnowParticles();
            }

            AllowFootstepEmission = snowAllowed;
            if (Atmos.WeatherController.Instance != null)
                Atmos.WeatherController.Instance.enableShowImprints = snowAllowed;
        }
    }

    private void DisableSnowParticles()
    {
        // StopEmitting lets existing particles live out their time; null slots in the array are
        // skipped.
        for (int i = 0; i < particleEffects.Length; i++)
        {
            if (particleEffects[i] != null)
                particleEffects[i].Stop(false, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    private void Update()
    {
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            // With this option the player counts as on snow whenever outside and not in a tunnel,
            // and the return skips the rest of Update, including the particle handling.
            if (AssumeOutsideIsSnow && PlayerManager.HasInstance && !AudioControllerFMOD.IsInside && !AudioControllerFMOD.IsInTunnel)
            {
                AudioController.GroundType = CharacterAudioControllerFMOD.FootstepGroundType.Snow;
                return;
            }

            // Check if the player is inside a room/tunnel, where there can't be snow.
            // Only applies to non-raycast mode. Because raycast mode needs to check for wood floors as well.
            // We're checking this here because we want to override the surface type, whenever the Player is "inside".
            if (!UseRaycastForSurface && PlayerManager.HasInstance)
            {
                if (AudioControllerFMOD.IsInside)
                {
                    AudioController.GroundType = CharacterAudioControllerFMOD.FootstepGroundType.Carpet;//Carpet
                }
                else if (AudioControllerFMOD.IsInTunnel)
                {
                    AudioController.GroundType = CharacterAudioControllerFMOD.FootstepGroundType.Asphalt;//Asphalt
                }
            }

            // Check for snow occlusion
            float snowOcclusion = 1.0f;
            // In non-raycast mode snowOcclusion stays 1, so the particles below are always
            // stopped.
            if (UseRaycastForSurface)
            {
                // Raycast snow occlusion (actually, it's reverse occlusion, since higher value means less snow)
                snowOcclusion = GetSnowOcclusion();

                // A sample below 1 means snow is present, so snow overrides any surface; at 1 or
                // above the raycast check runs unless the player is inside a trigger volume.
                if (snowOcclusion < 1.0f)
                {
                    AudioController.GroundType = CharacterAudioControllerFMOD.FootstepGroundType.Snow;
                }
                else if (!IsInsideVolume)
                {
                    UpdateRaycastRoads();
                }
            }

            if (snowOcclusion >= 1.0f)
            {
                // No snow: playing particles stop and are cleared at once.
                for (int i = 0; i < particleEffects.Length; i++)
                {
                    if (particleEffects[i] != null && particleEffects[i].isPlaying)
                        particleEffects[i].Stop(false, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }
            else
            {
                // On snow the particles start only if quality allows footstep emission.
                if (AllowFootstepEmission)
                {
                    for (int i = 0; i < particleEffects.Length; i++)
                    {
                        if (particleEffects[i] != null && !particleEffects[i].isPlaying)
                            particleEffects[i].Play(false);
                    }
                }
            }
        }
        else
        {
            // Just use regular surface type check when not playing Seasons Greetings
            if (UseRaycastForSurface && !IsInsideVolume)
                UpdateRaycastRoads();
        }
    }

    private float GetSnowOcclusion()
    {
        // Sets a default RaycastOrigin even though the sample uses this object's own position.
        if (RaycastOrigin == null)
        {
            RaycastOrigin = AudioController.transform;
        }

        return Atmos.SnowOcclusionSampler.Sample(transform.position);
    }

    public override void UpdateRaycastRoads()
    {
        if (RaycastOrigin == null)
        {
            RaycastOrigin = AudioController.transform;
        }

        // Casts straight down with no distance limit and keeps every hit on the road and terrain
        // mask.
        m_Results = Physics.RaycastAll(RaycastOrigin.position, -transform.up, Mathf.Infinity, roadTerrainLayerMask);

        // Records the surface: stone 2, road 1, wood and grass 0; a later grass hit does not lower
        // an earlier road 1.
        lastHitSurface = 0;
        if (m_Results != null && m_Results.Length > 0)
        {
            for (int i = 0; i < m_Results.Length; i++)
            {
                if (m_Results[i].collider != null)
                {
                    // The first stone or wood hit decides at once and ends the scan; road and
                    // terrain hits keep scanning, so a later hit can replace the ground type.
                    if (m_Results[i].collider.gameObject.layer.IsIncludedInLayer(stoneLayerMask))
                    {
                        AudioController.GroundType = CharacterAudioControllerFMOD.FootstepGroundType.StoneTile;
                        if (lastHitSurface <= 2)
                            lastHitSurface = 2;
                        return;
                    }
                    else if (m_Results[i].collider.gameObject.layer.IsIncludedInLayer(woodFloorLayerMask))
                    {
                        AudioController.GroundType = CharacterAudioControllerFMOD.FootstepGroundType.WoodFloor;
                        if (lastHitSurface <= 0)
                            lastHitSurface = 0;
                        return;
                    }
                    else
                    {
                        if (m_Results[i].collider.gameObject.layer.IsIncludedInLayer(roadLayerMask) || IsObjectRoad(m_Results[i].collider.gameObject))
                        {
                            AudioController.GroundType = CharacterAudioControllerFMOD.FootstepGroundType.Asphalt;
                            if (lastHitSurface <= 1)
                                lastHitSurface = 1;
                        }

                        if (m_Results[i].collider.gameObject.layer.IsIncludedInLayer(terrainLayerMask))
                        {
                            AudioController.GroundType = CharacterAudioControllerFMOD.FootstepGroundType.Grass;
                            if (lastHitSurface <= 0)
                                lastHitSurface = 0;
                        }
                    }
                }
            }
        }
    }

    bool IsObjectRoad(GameObject obj)
    {
        lastHitRenderer = obj.GetComponent<MeshRenderer>();

        // A road is any mesh whose material or shader name contains "Road", for objects not on the
        // road layer.
        return lastHitRenderer != null && 
               (lastHitRenderer.material.name.Contains("Road") || 
                lastHitRenderer.material.shader.name.Contains("Road"));
    }

    /// <summary>
    /// Re-asserted every physics step while overlapping, so the flag stays set even after another
    /// trigger's exit cleared it.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.layer.IsIncludedInLayer(layerMask))
        {
            IsInsideVolume = true;
        }

        // Compares the layer index to the raw mask bits, which is a separate test from the mask
        // inclusion above.
        if (other.gameObject.layer == layerMask.value)
        {
            IsInsideVolume = true;
        }
    }

    protected override void OnTriggerExit(Collider other)
    {
        // The base class handles its own exit logic first; the flag is then cleared if the
        // volume's layer matches.
        base.OnTriggerExit(other);

        if(other.gameObject.layer.IsIncludedInLayer(layerMask))
        {
            IsInsideVolume = false;
        }
        if(other.gameObject.layer == layerMask.value)
        {
            IsInsideVolume = false;
        }
    }

    protected override void OnTriggerEnter(Collider other)
    {
        // The base class handles entry first; a matching layer then marks the player as inside a
        // volume.
        base.OnTriggerEnter(other);

        if(other.gameObject.layer.IsIncludedInLayer(layerMask))
        {
            IsInsideVolume = true;
        }

        if(other.gameObject.layer == layerMask.value)
        {
            IsInsideVolume = true;
        }
    }
}
