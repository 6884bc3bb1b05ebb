/*
 * Asset holding lighting profiles for a day, four slots by default.
 */
using UnityEngine;
namespace Atmos
{
    public class DayProfile : ScriptableObject
    {
        [UnityEngine.Serialization.FormerlySerializedAs("environmentProfiles")]
        public LightingProfile[] lightingProfiles = new LightingProfile[4];
    }
}
