/*
 * Pushes a fixed time of day, sun rotation, weather value and season into the environment
 * singletons, and sets the scene's vegetation storage package to match. Apply runs on Start,
 * OnEnable and OnValidate, so inspector edits take effect at once in the editor. TimeController,
 * EnvironmentController, WeatherController and SeasonController instances must exist.
 */
using AwesomeTechnologies.Vegetation.PersistentStorage;
using UnityEngine;

namespace Atmos
{
    [ExecuteInEditMode]
    public class SetEnvironmentParameters : MonoBehaviour
    {
        [Range(0, 24)]
        public float time = 12;

        [Range(0, 360)]
        public float sunRotation = 180;

        [Range(0, 1)]
        public float weather = 0.2f;

        public SeasonController.Season season = SeasonController.Season.Summer;

        [Space]
        public PersistentVegetationStoragePackage vegetation;

        void Start()
        {
            Apply();
        }

        void OnEnable()
        { 
            Apply();
        }

        void OnValidate()
        {
            Apply();
        }

        void Apply()
        {
            TimeController.Instance.timeMode = TimeController.TimeMode.Timeline;
            TimeController.Instance.timeline = time;
            EnvironmentController.Instance.sunRotation = sunRotation;
            WeatherController.Instance.timeline = weather;

            SeasonController.Instance.SetSeason(season);
            // Summer means no snow and temperature 22; any other season means full snow and -1.
            WeatherController.Instance.SetSnowAccumulation(season == SeasonController.Season.Summer ? 0 : 1);
            WeatherController.Instance.SetTemperature(season == SeasonController.Season.Summer ? 22 : -1);

            var storage = FindObjectOfType<PersistentVegetationStorage>();
            // Only the first storage found is changed, and only when its package differs.
            if(storage != null && storage.PersistentVegetationStoragePackage != vegetation)
            {
                storage.SetPersistentVegetationStoragePackage(vegetation);
            }
        }
    }
}
