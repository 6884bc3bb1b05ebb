/*
 * Pools tire-trail objects and hands them to the tire controllers. A throttled Update gives a
 * grounded tire a new track while the vehicle moves, and fades and releases tracks when a tire
 * leaves the ground or the vehicle stops. The static AllowTrackEmission flag gates both this and
 * the controllers' ground checks. Fast travel, autopilot, a new day and loading drop all active
 * tracks at once. In the SeasonsGreetings campaign, graphics settings decide whether the pool
 * exists.
 */
using System.Collections.Generic;
using UnityEngine;
using Lanmevia;
using PlayerPrefsWrapping;
using System.Collections;

public class TireTrackManager : MonoBehaviour
{
    /// <summary>
    /// Static, so it holds across instances and scene loads. UpdateQualitySettings sets it.
    /// </summary>
    public static bool AllowTrackEmission = true;

    public bool debugging = false;

    [SerializeField]
    private GameObject tireTrackPrefab;
    [SerializeField] private Transform poolContainer;
    [SerializeField] private TireTrackController[] tireTrackControllers;

    private int initialPoolSize = 40;
    private List<GameObject> objectPool = new List<GameObject>();
    private float timeSinceLastUpdate;
    private float minMoveUpdateDelay = 0.2f;
    private float speedApproximationThreshold = 0.5f;

    public bool IsMoving => !Lanmevia.Extensions.FastApproximately(Singleton<PlayerManager>.Instance.Vehicle.SpeedAsPercentage, 0, speedApproximationThreshold);

    private const string QUALITY_KEY = "GraphicsQualityPreset";
    private const int MIN_QUALITY_LEVEL_SNOW = 2;

    //Pooling
    private void WarmPool(int size)
    {
        // Cleaning first means the pool is rebuilt to exactly size objects, each inactive under
        // poolContainer.
        CleanPool();

        for (int i = 0; i < size; i++)
        {
            var instance = Instantiate(tireTrackPrefab, Vector3.zero, Quaternion.identity);
            instance.transform.SetParent(poolContainer);
            instance.SetActive(false);
            objectPool.Add(instance);
        }
    }

    private void CleanPool()
    {
        if (objectPool.Count > 0)
        {
            // Spawn leaves handed-out objects in the list, so this also destroys tracks that
            // controllers currently hold.
            foreach (var item in objectPool)
            {
                Destroy(item);
            }
        }

        objectPool.Clear();
    }

    private void Start()
    {
        WarmPool(initialPoolSize);
    }

    private void OnDestroy()
    {
        CleanPool();
    }

    private void OnSettingsChanged(string key)
    {
        if (key == QUALITY_KEY)
        {
            UpdateQualitySettings();
        }
    }

    private IEnumerator UpdateQualitySettingsDelayed()
    {
        // Settings are read two frames after OnEnable, not during it.
        yield return null;
        yield return null;
        UpdateQualitySettings();
    }

    /// <summary>
    /// A GraphicsManager profile is applied when present; otherwise the preset check below sets
    /// AllowTrackEmission and the imprint setting.
    /// </summary>
    private void UpdateQualitySettings()
    {
        //New system
        if (Singleton<GraphicsManager>.HasInstance == true)
        {
            GraphicsProfile profile = Singleton<GraphicsManager>.Instance.CurrentProfile;
            TireTrackManager.AllowTrackEmission = profile.allowTrackEmission;

            if (Atmos.WeatherController.Instance != null) { Atmos.WeatherController.Instance.enableShowImprints = profile.enableShowImprints; }

            if (TireTrackManager.AllowTrackEmission == false)
            {
                this.DisableTireTracks();
            }
            else
            {
                this.InitializePool();
            }
            return;
        }

        //Old system
        bool allowTrackEmission = false;
        //Only emit if PlayerPrefsWrapper is >= 2.
        if (PlayerPrefsWrapper.GetInt(QUALITY_KEY, 0) >= MIN_QUALITY_LEVEL_SNOW)
        {
            allowTrackEmission = true;
            this.InitializePool();
        }
        else
        {
            this.DisableTireTracks();
        }
        TireTrackManager.AllowTrackEmission = allowTrackEmission;
        if (Atmos.WeatherController.Instance != null) { Atmos.WeatherController.Instance.enableShowImprints = allowTrackEmission; }
    }

    private void DisableTireTracks()
    {
        this.DisableActiveTireTracks();
        this.CleanPool();
    }

    private void InitializePool()
    {
        // WarmPool empties the pool first, so a pool below 40, including one emptied by
        // DisableTireTracks, is refilled to exactly 40.
        if (objectPool.Count < initialPoolSize)
        {
            this.WarmPool(initialPoolSize);
        }
    }

    private void OnEnable()
    {
        FastTravelPoint.OnPlayerFastTravel += DisableActiveTireTracks;
        AutoPilotPoint.OnPlayerAutoPilot += DisableActiveTireTracks;
        GameTimer.OnNextDay += OnNextDay;

        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings)
        {
            // Only this campaign reacts to graphics settings; otherwise AllowTrackEmission keeps
            // its current value.
            SetPlayerPrefs.OnSettingsChanged += OnSettingsChanged;
            StartCoroutine(this.UpdateQualitySettingsDelayed());
        }
    }

    private void OnDisable()
    {
        FastTravelPoint.OnPlayerFastTravel -= DisableActiveTireTracks;
        AutoPilotPoint.OnPlayerAutoPilot -= DisableActiveTireTracks;
        GameTimer.OnNextDay -= OnNextDay;

        if (Singleton<GameManager>.applicationIsQuitting == false)
        {
            // Removing a handler that was never added, as happens outside SeasonsGreetings, does
            // nothing in C#.
            SetPlayerPrefs.OnSettingsChanged -= OnSettingsChanged;
        }
    }

    private void OnNextDay(int day, bool isNormalDay)
    {
        DisableActiveTireTracks();
    }

    private void DisableActiveTireTracks()
    {
        if (debugging) Debug.Log("DisableActiveTireTracks");

        for (int i = 0; i < tireTrackControllers.Length; i++)
        {
            if (tireTrackControllers[i].tireTrack == null) continue;
            // Fades the track instantly, then returns it inactive under poolContainer.
            tireTrackControllers[i].FadeTrack(0f);
            tireTrackControllers[i].ReleaseTrack(poolContainer);
        }

    }

    private GameObject GetAvailableObject()
    {
        if (objectPool != null && objectPool.Count > 0)
        {
            foreach (var item in objectPool)
            {
                // A fading track stays active until its coroutine deactivates it, so it is not
                // reused mid-fade.
                if (item.activeSelf == false) return item;
            }
        }

        return null;
    }

    public void Spawn(TireTrackController controller, Vector3 position, Quaternion rotation, Transform parent)
    {
        GameObject res = GetAvailableObject();

        // With no free object, a new one is made under parent. It is not added to objectPool, so
        // the pool list never grows.
        if (res == null)
        {
            if (debugging) Debug.Log("Spawning new track, parenting to " + parent.name, this.gameObject);
            res = Instantiate(tireTrackPrefab, position, rotation, parent);
            res.GetComponent<TrailRenderer>()?.Clear();
            res.transform.SetParent(parent);
        }
        else
        {
            if (debugging) Debug.Log("Reusing track, parenting to " + parent.name, this.gameObject);
            // Clearing drops old trail points, so the reused trail doesn't draw a line from its
            // previous spot.
            res.GetComponent<TrailRenderer>()?.Clear();
            res.transform.position = position;
            res.transform.rotation = rotation;
            res.transform.SetParent(parent);
        }



        // Assigned before activation; activating runs TireTrack.OnEnable, which resets opacity to
        // 1.
        controller.tireTrack = res.GetComponent<TireTrack>();

        res.SetActive(true);
    }

    public void Despawn(TireTrackController controller, bool fade)
    {
        // A faded track is released still active, so it finishes fading in place under
        // poolContainer and then deactivates itself. Without a fade it goes inactive at once.
        if (fade)
        {
            if (debugging) Debug.Log("Fading track", this.gameObject);
            controller.FadeTrack();
            controller.ReleaseTrack(poolContainer, true);
        }
        else
        {
            controller.ReleaseTrack(poolContainer, false);
        }
    }

    private void Update()
    {
        if (TireTrackManager.AllowTrackEmission == false) return;

        if (GameManager.IsGameLoading)
        {
            DisableActiveTireTracks();
            return;
        }

        // Controllers are checked only once the timer passes minMoveUpdateDelay (0.2 s). At 60 fps
        // that is every 13th frame, after which the timer resets.
        timeSinceLastUpdate += Time.deltaTime;

        for (int i = 0; i < tireTrackControllers.Length; i++)
        {
            if (timeSinceLastUpdate > minMoveUpdateDelay)
            {

                if (IsMoving)
                {
                    // While moving, a track on an airborne tire is faded and released, and a
                    // grounded tire without a track gets a new one at its position, parented to
                    // the controller.
                    if (tireTrackControllers[i].HasTrack && !tireTrackControllers[i].isGrounded)
                    {
                        Despawn(tireTrackControllers[i], true);
                    }

                    if (tireTrackControllers[i].HasTrack == false && tireTrackControllers[i].isGrounded)
                    {
                        Spawn(tireTrackControllers[i], tireTrackControllers[i].TrackPosition, tireTrackControllers[i].TrackRotation, tireTrackControllers[i].transform);
                    }
                }
                else
                {
                    // This condition reduces to HasTrack, so when the vehicle is stopped every
                    // held track is faded and released.
                    if (tireTrackControllers[i].HasTrack || (!tireTrackControllers[i].isGrounded && tireTrackControllers[i].HasTrack))
                    {
                        Despawn(tireTrackControllers[i], true);
                    }
                }
            }
        }

        if (timeSinceLastUpdate > minMoveUpdateDelay)
        {
            this.timeSinceLastUpdate = 0;
        }
    }

}
