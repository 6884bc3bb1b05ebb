/*
 * Timeline behaviour that, on the first frame it processes in play mode, sets the vehicle
 * controller, its audio controller and that controller's input to enable. It also mutes suspension
 * sound regardless of enable.
 */
using Lanmevia;
using UnityEngine;
using UnityEngine.Playables;

[SerializeField]
public class TimelineEnableVehicleBehaviour : PlayableBehaviour {
    bool firstFrame;
    public bool enable = true;

    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        // firstFrame is never cleared, so each behaviour instance applies this only once.
        if(firstFrame == false && Application.isPlaying)
        {
            GameManager.Instance.VehicleController.enabled = enable;
			GameManager.Instance.VehicleController.AudioController.MuteSuspension = true;
            GameManager.Instance.VehicleController.AudioController.enabled = enable;
			GameManager.Instance.VehicleController.AudioController.Input.enabled = enable;
            firstFrame = true;
        }
    } 
}
