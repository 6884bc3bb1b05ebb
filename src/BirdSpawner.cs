using System.Collections;
using System.Collections.Generic;
using Lanmevia;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using Atmos;

/// <summary>
/// Spawns a flock at one random spawn point on a random interval, then plays a call from each bird
/// at a random moment before it despawns.
/// </summary>
public class BirdSpawner : MonoBehaviour
{
	private static Camera cam;

	public ParticleSystem particleSys;

	private SpawnPoint curSpawnPoint;

	/// <summary>
	/// Spawn points farther than this from the main camera are skipped for that cycle instead of
	/// retried.
	/// </summary>
	private const float MAX_RANGE = 400.0f;

	// Timing
	[Space]
	[Header("Spawning intervals in seconds (random between values)")]
	public float minInterval = 10.0f;
	public float maxInterval = 120.0f;

	// Timing
	[Range(0f, 1f)]	public float minTime = 0.25f;
	[Range(0f, 1f)]	public float maxTime = 0.75f;
	[Range(0f, 1f)]	public float maxWeatherThreshold = 0.6f;

	[Header("Sound")]
	public EventReference SoundEventReference;

	// Amount
	[Space]
	[Range(1, 100)] public int minBirds = 10;
	[Range(1, 100)] public int maxBirds = 30;
	[HideInInspector] public List<SpawnPoint> spawnPoints = new List<SpawnPoint>();

	[System.Serializable]
	public class SpawnPoint
	{
		public Vector3 position;
		public Vector3 direction;
		public Quaternion rotation = Quaternion.identity;
	}

	[Header("Debugging")]
	public bool debugging;
	[Tooltip("Time to take off the remaining lifetime to ensure we dont spawn sounds right when the particle despawns")]
	public float despawnTimeCutoff = 0.5f;
	[Tooltip("Spawn an object at sound origin position for debugging. Keep it alive for this many seconds")]
	public float debugLifeDuration = 10f;

	private Coroutine spawnCoroutine;

	private void OnEnable()
	{
		if (cam == null)
			cam = Camera.main;
		// The routine restarts itself after each wait, so one chain runs while the component is
		// enabled.
		spawnCoroutine = StartCoroutine(SpawnRoutine());
	}

	private void OnDisable()
	{
		if (spawnCoroutine != null)
			StopCoroutine(spawnCoroutine);
		spawnCoroutine = null;
	}

	private IEnumerator SpawnRoutine()
	{
		// Spawns immediately on enable, before the first wait.
		Spawn();

		// Pick a random spawn interval
		yield return new WaitForSeconds(Random.Range(minInterval, maxInterval));
		spawnCoroutine = StartCoroutine(SpawnRoutine());
	}

	private bool m_isSpawnAllowed;

	IEnumerator SpawnSoundRoutine(ParticleSystem.Particle particle)
	{
		// Keeps the call inside the particle's life; with 3s remaining and a 0.5 cutoff the delay
		// falls in 0 to 2.5s.
		var da = Random.Range(0, particle.remainingLifetime - despawnTimeCutoff);

		yield return Lanmevia.Yielders.Get(da);

		PlaySound(particle);
	}

	// Play sound from particle
	public void PlaySound(ParticleSystem.Particle particle)
	{
		RuntimeManager.PlayOneShot(SoundEventReference, particle.position);
		
		if(debugging)
		{
			// spawn in scene for debugging
			GameObject obj = new GameObject("Sound");
			obj.transform.position = particle.position;
			Debug.Log("Playing bird sound: " + SoundEventReference, obj);
			Destroy(obj, debugLifeDuration);
		}
	}

	private bool SpawnAllowed()
	{
		m_isSpawnAllowed = true;
		// Check if within timespan of day/night
		if(TimeController.Instance)
		{
			// Both bounds are exclusive, so with defaults birds appear only while the day timeline
			// is strictly between 0.25 and 0.75.
			m_isSpawnAllowed = TimeController.Instance.DayTimeline > minTime && TimeController.Instance.DayTimeline < maxTime;
		}
		// Check weather timeline against weather threshold
		if(WeatherController.Instance)
		{
			// Time window and weather must both pass; with no controller present that check is
			// treated as passing.
			m_isSpawnAllowed = m_isSpawnAllowed && WeatherController.Instance.timeline <= maxWeatherThreshold;
		}

		// In this campaign, day 22 blocks spawning whatever the time and weather.
		if(GameManager.CurrentCampaign == Campaign.SeasonsGreetings && TimeManager.HasInstance && TimeManager.Instance.Timer.GameTime.Day == 22)
		{
			return false;
		}

		return m_isSpawnAllowed;
	}

	// Take a spawnpoint, spawn some particles, play a sound from each particle after a random delay
	public void Spawn()
	{
		if(!SpawnAllowed())
			return;

		// May leave curSpawnPoint null when the pick is out of range, which skips this cycle.
		SelectRandomSpawnpoint();
		
		if (particleSys && curSpawnPoint != null)
		{
			var particles = SpawnAt(curSpawnPoint);

			// Spawn sounds from spawned particles with random delays or person will hear bunch of start sounds
			foreach (var p in particles)
				StartCoroutine(SpawnSoundRoutine(p));
		}
	}

	/// <summary>
	/// Spawn particles at a spawn point
	/// </summary>
	/// <param name="p">Spawnpoint</param>
	/// <returns>The particles spawned</returns>
	public ParticleSystem.Particle[] SpawnAt(SpawnPoint p)
	{
		// Set particle sys transform based on spawnpoint
		particleSys.transform.position = p.position;
		particleSys.transform.rotation = p.rotation;

		// Set random seed
		if (particleSys.particleCount == 0)
		{
			// The seed can only be changed on a stopped system, so it is only reseeded when no
			// birds are alive.
			particleSys.Stop();
			particleSys.randomSeed = (uint)(Random.Range(0, 9999));
		}

		// Emit particles
		var amount = Random.Range(minBirds, maxBirds);
		particleSys.Emit(amount);

		// Get the spawned particles
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[amount];
		// Reads the first amount particles in the system, which are not necessarily the ones just
		// emitted if others are still alive.
		particleSys.GetParticles(particles, amount);

		return particles;
	}

	private void SelectRandomSpawnpoint()
	{
		if (spawnPoints.Count > 0)
		{
			curSpawnPoint = spawnPoints[Random.Range(0, spawnPoints.Count)];
			if (cam)
			{
				if ((curSpawnPoint.position - cam.transform.position).magnitude > MAX_RANGE)
					curSpawnPoint = null;
			}
		}
	}
}
