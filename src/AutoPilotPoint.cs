/*
 * Turns a map point of interest into an autopilot destination. Selecting it highlights the point's
 * minimap icon, or the undelivered mailboxes of its addresses, and shows the loading screen. Then,
 * either directly or after a world transition back to the vehicle, it disables the AI cars, builds
 * a path to the destination node and starts the autopilot. A point flagged as the post office
 * registers itself with PlayerManager on enable, and it can be travelled to even when undiscovered
 * or with autopilot disallowed.
 */
using Lanmevia;
using PixelCrushers.DialogueSystem;

public class AutoPilotPoint : PointOfInterest
{
    [UnityEngine.Tooltip("Whether or not this is the POI of the Post Office.")]
    public bool IsPostOffice;
    [UnityEngine.Tooltip("Whether or not this POI can be used as destination for the auto pilot.")]
    public bool AllowAutoPilot = true;
    public UnityEngine.Sprite defaultIcon;
    public UnityEngine.Vector2 size = new UnityEngine.Vector2(15, 15);
    public AINode destination;

    public delegate void PlayerAutoPilot();
    public static event PlayerAutoPilot OnPlayerAutoPilot;

    protected override void OnEnable()
    {
        if (IsPostOffice)
        {
            Singleton<PlayerManager>.Instance.postofficePOI = this;

            // Calls the base TriggerDiscovery directly because this class's override returns early
            // for the post office; the return below then skips base.OnEnable and the autopilot
            // label and icon setup.
            if (!IsDiscovered)
                base.TriggerDiscovery();

            return;
        }

        ActionText = "Auto Pilot";
        IconSprite = defaultIcon;
        IconSize = size;

        base.OnEnable();
    }

    protected override void TriggerDiscovery()
    {
        if (IsPostOffice)
            return;

        base.TriggerDiscovery();

        // Once discovered, the minimap icon is shown only while ShouldActivateIcon holds, so a
        // point with outstanding mail keeps its icon hidden.
        if (iconMinimap != null)
            iconMinimap.icon.gameObject.SetActive(ShouldActivateIcon);
    }

    /// <summary>
    /// Any address still waiting for today's mail makes this false; with no addresses this is
    /// false.
    /// </summary>
    public bool ShouldActivateIcon
    {
        get
        {
            bool result = false;
            foreach (var address in Addresses)
            {
                var hasMailToday = Singleton<PlayerManager>.Instance.AddressHasMailToday(address);
                var deliveredToday = Singleton<PlayerManager>.Instance.HasMailForAddressBeenDelivered(address);
                // Example: address A has mail today that was delivered and address B has no mail
                // today; on a discovered point both give true, so the loop ends with true. If A's
                // mail were still undelivered, the first pass would return false.
                result = ((hasMailToday && deliveredToday) || !hasMailToday) && IsDiscovered;
                if (!result)
                    return false;
            }
            return result;
        }
    }

    public void ResetIcon()
    {
        foreach (var address in Addresses)
        {
            // Find returns only the first undelivered mailbox for each address, and that one gets
            // its default colour and distance handling back.
            var mailbox = SimpleSingleton<MinimapWaypoint>.Instance.mailboxObjects.Find(x => x.mail.Address == address && !x.mail.IsDelivered);
            if (mailbox != null)
            {
                mailbox.icon.color = icon.ColorDefault;
                mailbox.IgnoreDistance = false;
            }
        }
    }

    public override void InitiateTravel(MapIconController icon)
    {
        // Travel is blocked in the Seasons Greetings campaign while the first Dialogue System
        // variable is false and the second is true.
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && DialogueLua.GetVariable("GabeSerrano.Meeting4Done").asBool == false && DialogueLua.GetVariable("ConnorPrice.CrewMeeting4Done").asBool)
            return;

        // The post office skips the discovery and AllowAutoPilot checks but still needs a non-null
        // icon.
        if (((AllowAutoPilot && IsDiscovered) || IsPostOffice) && icon != null)
        {
            Singleton<AutoPilotManager>.Instance.ActivePoint = icon;
            if (icon.Flag != null)
                icon.Flag.SetActive(true);
            else
                UnityEngine.Debug.LogError("InitiateTravel was called with icon.Flag being null.", gameObject);

            // When the point's own icon should not show, the first undelivered mailbox of each
            // address is given the selected colour instead.
            if (ShouldActivateIcon && icon.MinimapIcon != null)
            {
                icon.MinimapIcon.IgnoreDistance = false;
                icon.MinimapIcon.icon.color = icon.ColorSelected;
            }
            else
            {
                MailBoxObject mailbox = null;
                if (Addresses != null && Addresses.Length > 0)
                {
                    foreach (var address in Addresses)
                    {
                        if (SimpleSingleton<MinimapWaypoint>.Instance.mailboxObjects != null && SimpleSingleton<MinimapWaypoint>.Instance.mailboxObjects.Count > 0)
                        {
                            mailbox = SimpleSingleton<MinimapWaypoint>.Instance.mailboxObjects.Find(x => x.mail.Address == address && !x.mail.IsDelivered);

                            if (mailbox != null)
                            {
                                mailbox.IgnoreDistance = false;
                                if (mailbox.icon != null)
                                    mailbox.icon.color = icon.ColorSelected;
                            }
                        }
                    }
                }
            }

            base.InitiateTravel(icon);

            // Invoke Events
            OnPlayerAutoPilot?.Invoke();
            AnalyticsEventDispatcher.InvokeAutopilot(TimeManager.Instance.Timer.GameTime.Day);

            // Try to add destination loading screen
            WorldTransition transition = null;
            if (GameManager.Instance.ActiveWorldTransition != null)
                transition = GameManager.Instance.ActiveWorldTransition.GetComponent<WorldTransition>();

            // Initiate Loading Screen
            UILoadingStreamer.Instance.Show();

            // Execute autopilot after loading screen
            if (transition != null)
            {
                // With an active WorldTransition, pathing waits for its callback so it runs after
                // the switch to the vehicle; otherwise it runs at once behind the loading screen
                // shown above.
                transition.TransitionToVehicle(() =>
                {
                    GetAndSetPath();
                }, true, true);
            }
            else
            {
                GetAndSetPath();
            }
        }
        else
        {
            if (icon == null)
                UnityEngine.Debug.LogError("Initiate travel called with icon being null", gameObject);
        }
    }

    // Get path to final destination with given parking position / Parking.
    private void GetAndSetPath()
    {
        // Stops any running autopilot before the new path is set, and TeleportLoad runs as a
        // coroutine on this object while the cars are disabled.
        if (Singleton<AutoPilotManager>.Instance.AutoPilotActive)
            Singleton<AutoPilotManager>.Instance.DisableAutoPilot();

        StartCoroutine(Singleton<MapBehaviour>.Instance.TeleportLoad());

        // ToList iterates a copy, so changes made to Cars while disabling cars cannot invalidate
        // the enumerator.
        foreach (var car in System.Linq.Enumerable.ToList(Singleton<AICarManager>.Instance.Cars))
        {
            var script = car.GetComponent<CarScript>();
            if (script != null)
            {
                script.DisableObject();
                script.ReleaseAudioInstances();
            }
        }

        if (destination != null)
        {
            VehiclePath path = Singleton<AutoPilotManager>.Instance.CreatPath(destination, null);
            if (path.Path != null)
            {
                // The path is set before the autopilot is enabled, and a parking node target is
                // marked unavailable and targeted only when a path was found.
                Singleton<AutoPilotManager>.Instance.AutoPilotScript.SetPath(path);
                Singleton<AutoPilotManager>.Instance.EnableAutoPilot();

                if (destination is ParkingNode)
                {
                    ParkingNode parkingspot = destination as ParkingNode;
                    parkingspot.isAvailable = false;
                    parkingspot.isTargetedByAutoPilot = true;
                }
            }
            else
            {
                UnityEngine.Debug.LogError("Couldn't find a path from this location", gameObject);
            }
        }
        else
        {
            UnityEngine.Debug.LogError("Attempted autopilot with destination being null", gameObject);
        }
    }
}
