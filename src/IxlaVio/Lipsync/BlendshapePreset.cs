/*
 * Obsolete, superseded by LipSyncPreset; as a ScriptableObject asset it only stores serialized
 * lists of phoneme shapes and emotion shapes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxlaVio.Lipsync
{
    [System.Obsolete(
        "BlendshapePresets have been deprecated in favour of the new LipSyncPreset class in LipSync Pro 1.0.")]
    public class BlendshapePreset : ScriptableObject
    {
        [SerializeField] public List<PhonemeShape> phonemeShapes;
        [SerializeField] public List<EmotionShape> emotionShapes;
    }
}
