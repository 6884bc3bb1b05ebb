/*
 * Stores the current season and exposes it to shaders as the global _IsWinter, which is 1 in
 * winter and 0 in every other season. Enabling the component reapplies the stored season, so the
 * global matches the inspector value.
 */
using UnityEngine;

namespace Atmos
{
    [ExecuteInEditMode]
    public class SeasonController : MonoBehaviour
    {

        public enum Season
        {
            Winter,
            Spring,
            Summer,
            Autumn
        }

        #region SINGLETON
        private static SeasonController _Instance;
        public static SeasonController Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = FindObjectOfType<SeasonController>();
                }
                return _Instance;
            }
            private set
            {
                _Instance = value;
            }
        }
        #endregion

        public Season season = Season.Summer;

        void OnEnable()
        {
            // The private setter writes the backing field; OnDisable clears it, and the getter
            // then searches the scene again.
            Instance = this;

            SetSeason(season);
        }

        void OnDisable()
        {
            Instance = null;
        }

        public void SetSeason(Season targetSeason)
        {
            season = targetSeason;

            // Only winter is visible to shaders; spring, summer and autumn all give 0.
            Shader.SetGlobalFloat(_IsWinterID, (season == Season.Winter ? 1 : 0));
        }

        private static readonly int _IsWinterID = Shader.PropertyToID("_IsWinter");
    }
}
