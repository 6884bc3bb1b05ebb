/*
 * Drives a streaming benchmark that lives in an additively loaded scene. Open disables player
 * input and loads that scene. The scene's StreamingBenchmarker registers itself as Instance in
 * OnEnable, and OnDestroy clears Instance, restores input and reactivates the streamers. UI
 * callbacks play, pause, resume or stop a PlayableDirector timeline, and the Unity Profiler is
 * turned on while the timeline runs and off when it is paused or stopped. A terrain-only toggle
 * turns off every Streamer whose name lacks "Terrains". BenchmarkInputListener only declares input
 * fields.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.Profiling;
using Unity.Profiling;
using InControl;

namespace Testing
{
    public class BenchmarkInputListener : MonoBehaviour
    {
        private PlayerActions actions;
        private PlayerAction leftStickPress;
        private PlayerAction rightStickPress;
    }

    public class StreamingBenchmarker : MonoBehaviour
    {
        public static StreamingBenchmarker Instance;

        public PlayableDirector director;
        /// <summary>
        /// The same scene name is used for both loading and unloading.
        /// </summary>
        private const string SCENE_NAME = "StreamingBenchmark";
        private TimelineAsset timeline;

        [Header("UI")]
        public Button startButton;
        public Text startButtonText;
        public Slider progressSlider;
        public Text loadingText;
        public Toggle terrainOnlyToggle;


        [Space]
        [Range(0, 100)]
        public float progress;

        public static void Open()
        {
            // Once a benchmarker is live, the scene is not loaded a second time.
            if (Instance) return;

            PhotoModeCamera.TogglePlayerInput(false);
            SceneManager.LoadScene(SCENE_NAME, LoadSceneMode.Additive);
        }

        public static void Close()
        {
            // Only the scene is unloaded here; input is restored by OnDestroy when the scene's
            // benchmarker is destroyed.
            SceneManager.UnloadSceneAsync(SCENE_NAME);
        }

        void OnEnable()
        {
            Instance = this;
        }

        void OnDestroy()
        {
            Instance = null;
            PhotoModeCamera.TogglePlayerInput(true);
            // Passing false reactivates the non-terrain streamers, so terrain-only mode does not
            // outlast the benchmark.
            ToggleTerrainOnly(false);
        }

        public void StartBenchmark()
        {
            // Rewinding before Play makes every run start from the beginning of the timeline.
            director.time = 0f;
            director.Play();
            ToggleProfiling(true);
        }

        void ToggleProfiling(bool state)
        {
            Profiler.enabled = state;
        }

        public void StartButton()
        {
            // A progress above zero counts as a run in progress, so the button toggles between
            // pause and resume. At zero, the director is stopped and restarted from time zero.
            if (progress > 0)
            {
                if (director.state == PlayState.Playing)
                {
                    PauseBenchmark();
                } else
                {
                    ResumeBenchmark();
                }
            } else
            {
                StopBenchmark();
                StartBenchmark();
            }
        }

        public void StopButton()
        {
            // The time is reset before stopping, so the next start begins at zero.
            director.time = 0f;
            StopBenchmark();
        }

        public void ResumeBenchmark()
        {
            director.Resume();
            ToggleProfiling(true);
        }

        public void PauseBenchmark()
        {
            director.Pause();
            ToggleProfiling(false);
        }

        public void StopBenchmark()
        {
            director.Stop();
            ToggleProfiling(false);
        }

        public void ToggleTerrainCheckbox()
        {
            ToggleTerrainOnly(terrainOnlyToggle.isOn);
        }

        public void ToggleTerrainOnly(bool state)
        {
            Streamer[] streamers = FindObjectsOfType<Streamer>();
            foreach(Streamer streamer in streamers)
            {
                // Streamers whose name contains "Terrains" are skipped and keep their state. For
                // example, state true turns off every other streamer.
                if (streamer.name.Contains("Terrains"))
                {
                    continue;
                }
                streamer.streamerActive = !state;
            }
        }

        bool IsLoading()
        {
            // This is false when no loading manager exists, and true only while its scene progress
            // is below 1.
            return (SimpleSingleton<PersistentLoadingManager>.HasInstance && SimpleSingleton<PersistentLoadingManager>.Instance.SceneLoadingProgress < 1);
        }
    }
}
