/*
 * Marks a collider's object with the footstep surface type it reports.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class AudioSurfaceIdentifier : MonoBehaviour { public CharacterAudioControllerFMOD.FootstepGroundType Surface;}
