/*
 * Owns the truck-interior FMOD event instance used during the intro and keeps it attached to a
 * chosen transform. The instance is created stopped on enable and begins playing only when
 * StartEmitter is called. The intro truck enter and exit events move the attachment between the
 * active player and the static mail truck, and they toggle outside snapshots through
 * VCPController. The intro_truck_volume parameter is set to 0 by EnableInterior and to 1 by
 * DisableInterior. car_interior_end goes from 0 at start to 1 when OnEndIntro is called.
 */
using FMODUnity;
using FMOD.Studio;
using Lanmevia;
using UnityEngine;

public class VehicleSignalReceiver : BasicAudioControllerFMOD
{
    /// <summary>
    /// Looked up by PlayIntroSequence, so valid indices are 0 to 2, and any other index throws
    /// IndexOutOfRangeException.
    /// </summary>
    private readonly string[] IntroEvents = new[]
    {
        "event:/ambience/intro/intro_01",
        "event:/ambience/intro/intro_02",
        "event:/ambience/intro/intro_03",
    };

    private const string EVENT = "event:/truck/car_interior";

    private const string PARAM_VOLUME = "parameter:/intro_truck_volume";
    private const string PARAM_END = "parameter:/car_interior_end";

    private const string ParameterAmbience = "parameter:/VCP_Ambience";
    private EventInstance eventInstance;

    private const float interior_endStartValue = 0f;
    private const float interior_endValue = 1f;

    public Transform origin;

    private const string ParameterOutside = "parameter:/VCP_Outside";
    private const string ParameterOutsideIntro = "parameter:/VCP_Outside_02";
    private const string ParameterMenu = "parameter:/VCP_Menu";

    private const string REVERB_INSIDE = "Reverb_Inside";

    public bool debugging = false;

    public void ChangeOrigin(Transform transform)
    {
        origin = transform;
        // Reattaching makes the instance's 3D position follow the new transform, using its
        // Rigidbody when there is one.
        RuntimeManager.AttachInstanceToGameObject(eventInstance, origin, origin.GetComponent<Rigidbody>());
    }

    private void OnEnable()
    {
        if (debugging)
            Debug.Log("CreateInstance: event:/truck/car_interior", gameObject);
        eventInstance = CreateInstance(EVENT, origin, null);
        // Stopped right after creation so it stays silent until StartEmitter.
        eventInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        IntroEnterExitTruckListener.onEnterVehicle += OnEnterVehicle;
        IntroEnterExitTruckListener.onExitVehicle += OnExitVehicle;
    }

    private void OnDisable()
    {
        IntroEnterExitTruckListener.onEnterVehicle -= OnEnterVehicle;
        IntroEnterExitTruckListener.onExitVehicle -= OnExitVehicle;

        // The handle can already be invalid if FMOD freed the released instance, so stop and
        // release run only on a live handle.
        if (eventInstance.isValid())
        {
            eventInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            eventInstance.release();
        }

        // Clearing the handle makes later isValid checks return false.
        eventInstance.clearHandle();
    }

    public void StartEmitter()
    {
        if (debugging)
            Debug.Log("StartEmitter event:/truck/car_interior");
        // Switches the interior ambience parameter to its outside value as the truck audio begins.
        GameManager.Instance.InteriorAmbienceController.SetInterior(false);
        eventInstance.start();
        // Released right after starting, so FMOD frees it once it stops, and the handle stays
        // usable for parameter changes meanwhile.
        eventInstance.release();
        EnableInterior();
        VCPController.SetOutsideIntroEnabled();
        VCPController.SetOutsideDisabled();
        // Resets the end parameter so a new run starts from 0.
        SetParameter(PARAM_END, interior_endStartValue);
    }

    public void OnEndIntro()
    {
        SetParameter(PARAM_END, interior_endValue);
    }

    private void SetParameter(string name, float value)
    {
        var result = eventInstance.setParameterByName(name, value);
        if (debugging)
            Debug.Log("SetParameter: " + name + " to " + value + ", result: " + result);
    }

    public void OnArrivalGasStation()
    {
        if(debugging)
            Debug.Log("OnArrival");
        DisableInterior();
        VCPController.SetOutsideDisabled();
        VCPController.SetOutsideIntroDisabled();
    }

    public void OnArrival()
    {
        if (debugging)
            Debug.Log("OnArrival");
        DisableInterior();
        VCPController.SetOutsideDisabled();
        VCPController.SetOutsideIntroDisabled();
    }

    public void OnTargetChanged(Transform target)
    {
        if (debugging)
            Debug.Log("OnEnterVehicle");


        ChangeOrigin(target);
    }

    public void OnEnterVehicle()
    {
        if (debugging)
            Debug.Log("OnEnterVehicle");

        // While the player is in the truck, the sound follows the active player.
        ChangeOrigin(PlayerManager.Instance.ActivePlayer.transform);

        EnableInterior();
        VCPController.SetOutsideDisabled();
        VCPController.SetOutsideIntroEnabled();
    }

    public void OnExitVehicle()
    {
        if (debugging)
            Debug.Log("OnExitVehicle");

        VCPController.SetOutsideDisabled();
        VCPController.SetOutsideIntroDisabled();

        // After leaving the truck, the sound follows the static mail truck.
        ChangeOrigin(PlayerManager.Instance.MailTruckStatic.transform);
    }

    private void DisableInterior()
    {
        if (debugging)
            Debug.Log("DisableInterior");

        SetParameter(PARAM_VOLUME, interior_endValue);
    }

    private void EnableInterior()
    {
        if (debugging)
            Debug.Log("EnableInterior");

        SetParameter(PARAM_VOLUME, interior_endStartValue);
    }

    public void PlayIntroSequence(int index)
    {
        RuntimeManager.PlayOneShotAttached(IntroEvents[index], origin.gameObject);
    }

}
