using System;
using System.Collections;
using Atmos;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using Lanmevia;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class AudioManager : MonoBehaviour
{

	public EventReference EventReferenceRain;

	private const string PARAM_RAIN_INTENSITY = "parameter:/rain_intensity";
	private const string PARAM_RAIN_TRUCK_SPEED = "parameter:/rain_truck_movement";

	// Keep a direct reference so we dont have to set parameters by path and strings.
	private EventInstance rainEventInstance;
	
	private float rainMovementSpeed;

	private Coroutine updateRainRoutine;

	private void OnEnable()
	{
		// Register lua functions so we can update the audio from Dialogue System.
		if (DialogueManager.Instance.isInitialized)
		{
			RegisterLuaFunctions();
		}
		else
		{
			DialogueManager.Instance.initializationComplete += RegisterLuaFunctions;
		}

	    // Created right away but stopped, so the rain only starts when UpdateRainAudio sees that
	    // it is raining.
	    CreateAudioInstances();
	}

	private void CreateAudioInstances()
	{
		// Create an instance of rain events
		if (!rainEventInstance.isValid())
		{
			rainEventInstance = RuntimeManager.CreateInstance(EventReferenceRain);
			// Stops the new instance immediately so it stays silent until rain is detected.
			rainEventInstance.stop(STOP_MODE.IMMEDIATE);
		}

	}

	private void OnDisable()
	{

		UnregisterLuaFunctions();

		// During quit the Dialogue Manager may already be gone, so no unsubscribe is attempted
		// then.
		if (!Singleton<GameManager>.applicationIsQuitting && DialogueManager.HasInstance)
		{
			DialogueManager.Instance.initializationComplete -= RegisterLuaFunctions;
		}
		
		if (rainEventInstance.isValid())
		{
			rainEventInstance.stop(STOP_MODE.ALLOWFADEOUT);
			rainEventInstance.release();
		}

		// The handle is cleared even when it is invalid, so isValid fails and the next enable
		// creates a fresh instance.
		rainEventInstance.clearHandle();

	}

	private void UnregisterLuaFunctions()
	{
		Lua.UnregisterFunction(nameof(SetGlobalParameter));
		Lua.UnregisterFunction(nameof(SetParameter));
	}

	private void RegisterLuaFunctions()
	{
		// Register the function that sets a global parameter value
		Lua.RegisterFunction(nameof(SetGlobalParameter), this,
			SymbolExtensions.GetMethodInfo(() =>
				AudioManager.SetGlobalParameter(string.Empty, 0d)));

		// Register the function that sets the parameter on an event path.
		Lua.RegisterFunction(nameof(SetParameter), this,
			SymbolExtensions.GetMethodInfo(() =>
				SetParameter(string.Empty, string.Empty, 0d)));
	}

	/// <summary>
	/// Set this parameter globally (can be used for periods of the game where you know the event is going to be use.
	/// Remember to reset it so the other lua functions don't run areas without having to set the parameter every single time.
	/// </summary>
	/// <param name="parameter"></param>
	/// <param name="value"></param>
	public static void SetGlobalParameter(string parameter, double value)
	{
		RESULT result =
			RuntimeManager.StudioSystem.setParameterByName(parameter, Convert.ToSingle(value));
		if (result != RESULT.OK)
		{
			Debug.LogError("FMOD setParameterByName result: " + result);
		}
	}

	/// <summary>
	/// provide this with the parameter id (the name of the parameter, in this case in Dialogue System.
	/// </summary>
	/// <param name="param"></param>
	/// <returns></returns>
	public static float GetGlobalParameter(string param)
	{
		float value;
		// The FMOD result is ignored, so a missing parameter returns whatever FMOD wrote to value.
		RuntimeManager.StudioSystem.getParameterByName(param, out value);
		return value;
	}

	/// <summary>
	/// Set this parameter on an event by path.
	/// </summary>
	/// <param name="eventPath"></param>
	/// <param name="parameter"></param>
	/// <param name="value"></param>
	public void SetParameter(string eventPath, string parameter, double value)
	{
		GUID guid = eventPath.PathToGUID();
		// Logs the failure but continues; a null GUID is then looked up in audioEvents like any
		// other key.
		if (guid.IsNull)
		{
			Debug.LogError("Could not convert path " + eventPath + " to GUID.", gameObject);
		}

		// Events that CharacterManager has not registered are skipped silently.
		if (Singleton<CharacterManager>.Instance.audioEvents.ContainsKey(guid))
		{
			Singleton<CharacterManager>.Instance.audioEvents[guid].Emitter.EventInstance.setParameterByName(parameter,
				Convert.ToSingle(value));
		}
	}


	private void Update()
	{
		UpdateWeatherAudio();
	}

	private bool IsPlayingRainAudio()
	{
		if (rainEventInstance.isValid())
		{
			PLAYBACK_STATE playbackState;
			rainEventInstance.getPlaybackState(out playbackState);
			// STOPPING counts as not playing, so rain that is fading out is started again if the
			// weather turns back to rain.
			return playbackState != PLAYBACK_STATE.STOPPED && playbackState != PLAYBACK_STATE.STOPPING;

		}

		return false;
	}

	/// <summary>
	/// Update all parameters for weather
	/// </summary>
	private void UpdateWeatherAudio()
	{


		if (WeatherController.Instance == null)
		{
			return;
		}

		if (!rainEventInstance.isValid())
		{
			CreateAudioInstances();
		}

		// In endless mode, rain is updated only after the fade and the loading screen have ended,
		// and a newer request replaces the pending coroutine.
		if (GameManager.EndlessMode)
		{
			if (Singleton<CameraManager>.Instance.ActualFadeActive ||
			    (UILoadingStreamer.Instance != null && UILoadingStreamer.Instance.Showing))
			{
				if (updateRainRoutine != null)
				{
					StopCoroutine(updateRainRoutine);
				}

				updateRainRoutine = StartCoroutine(ExecuteAfterFade(UpdateRainAudio));
				return;
			}
		}

		UpdateRainAudio();
	}

	private IEnumerator ExecuteAfterFade(System.Action action)
	{
		yield return new WaitUntil(() =>
			!Singleton<CameraManager>.Instance.ActualFadeActive && (UILoadingStreamer.Instance != null &&
			                                                        !UILoadingStreamer.Instance.Showing));
		action?.Invoke();
	}

	private void UpdateRainAudio()
	{
		var isInstancePlaying = IsPlayingRainAudio();

		if (WeatherController.Instance.isRaining && !isInstancePlaying)
		{
			rainEventInstance.start();
		}
		else if(!WeatherController.Instance.isRaining &&  isInstancePlaying)
		{
			rainEventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		}

		// Update the rain intensity parameter
		if (WeatherController.Instance != null)
		{
			rainEventInstance.setParameterByName(PARAM_RAIN_INTENSITY, WeatherController.Instance.rainAmount);
		}

		// Let's let the truck attach to this event and update its RPM
		rainMovementSpeed = 0;
		if (Singleton<PlayerManager>.Instance.IsInVehicle)
		{
			// RainRPM is divided by 100 for the parameter, so an RPM of 250 gives 2.5.
			rainMovementSpeed = Singleton<GameManager>.Instance.VehicleController.AudioController.RainRPM / 100;
		}

		// Update the rain movement speed (basically if the truck is moving or not).
		rainEventInstance.setParameterByName(PARAM_RAIN_TRUCK_SPEED, rainMovementSpeed);
	}
}
