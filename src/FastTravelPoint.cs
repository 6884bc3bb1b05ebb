/*
 * Turns a point of interest into a fast travel target. When the point is discovered and travel is
 * allowed, selecting it stops any autopilot, advances game time by an amount derived from the
 * distance, and teleports the player through the required PlayerTeleport while TeleportLoad covers
 * the scene load.
 */
using Lanmevia;
using PixelCrushers.DialogueSystem;
using UnityEngine;

[RequireComponent(typeof(PlayerTeleport))]
public class FastTravelPoint : PointOfInterest
{
    [UnityEngine.Tooltip("Wheter or not this POI can be fast traveled to.")]
    public bool AllowFastTravel = true;
    public UnityEngine.Sprite defaultIcon;

    private PlayerTeleport _teleport;

    protected PlayerTeleport Teleport
    {
        get
        {
            // Looked up on first use, searching this object and its children, then cached.
            if (_teleport == null)
                _teleport = GetComponentInChildren<PlayerTeleport>();
            return _teleport;
        }
    }

    public delegate void PlayerFastTravel();
    public static event PlayerFastTravel OnPlayerFastTravel;

    protected override void OnEnable()
    {
        ActionText = "Fast Travel";
        IconSprite = defaultIcon;

        base.OnEnable();

        iconMinimap.icon.gameObject.SetActive(false);
    }

    public override void InitiateTravel(MapIconController icon)
    {
        if(GameManager.CurrentCampaign == Campaign.SeasonsGreetings && DialogueLua.GetVariable("GabeSerrano.Meeting4Done").asBool == false && DialogueLua.GetVariable("ConnorPrice.CrewMeeting4Done").asBool)
            return;

        if (AllowFastTravel && IsDiscovered)
        {
            if (Singleton<AutoPilotManager>.Instance.AutoPilotActive)
                Singleton<AutoPilotManager>.Instance.DisableAutoPilot();

            base.InitiateTravel(icon);

            // Invoke Actions
            AnalyticsEventDispatcher.InvokeFastTravel(TimeManager.Instance.Timer.GameTime.Day);
            OnPlayerFastTravel?.Invoke();

            int ticksPerSecond = 20;
            // The float distance is cast to int before the integer division: 450.7 units gives 450
            // / 20 = 22, and a GeneralTimeSpeed of 120 turns that into 22 * 120 / 60 = 44, which
            // is passed as SetCurrentTimeDelta's third argument.
            int ticks = (int)Vector3.Distance(Singleton<PlayerManager>.Instance.Vehicle.transform.position, transform.position) / ticksPerSecond;

            int finalTicks = ticks * (int)Singleton<TimeManager>.Instance.Timer.GameTime.GeneralTimeSpeed / 60;
            Singleton<TimeManager>.Instance.Timer.SetCurrentTimeDelta(0, 0, finalTicks, null);

            Teleport.Teleport(false, true, true);
            StartCoroutine(Singleton<MapBehaviour>.Instance.TeleportLoad());
        }
    }

}
