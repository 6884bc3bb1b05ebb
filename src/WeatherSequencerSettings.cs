/*
 * Asset holding the minimum and maximum stay and transition times, created from the Atmos/Weather
 * Sequencer menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName ="New Weather Sequencer", menuName = "Atmos/Weather Sequencer")]
public class WeatherSequencerSettings : ScriptableObject
{
    public float minStayTime = 60f;
    public float maxStayTime = 120f;
    public float minTransitionTime = 30f;
    public float maxTransitionTime = 60f;
}
