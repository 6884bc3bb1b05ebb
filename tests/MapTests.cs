using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Map, minimap and fast travel, in the start program's world.</summary>
public class MapTests : GameTest
{
    /// <summary>Uninstalls the add-on again (its set lives on the platform object, not in a static).</summary>
    public override void Dispose()
    {
        PlatformFunc.PlatformFunctionality.Instance.ActivePlatform.Apps.installed.Clear();
        base.Dispose();
    }

    /// <summary>
    /// The Toggle Map key (M) opens the map over the frozen player: its show clip opens it and
    /// pauses the game; the key closes it again and the hide clip hides it.
    /// </summary>
    [Fact]
    public void ToggleMapKeyOpensTheMapAndFreezesThePlayerThenClosesIt()
    {
        MapBehaviour map = StartOnFoot();

        Press(KeyCode.M);
        Assert.True(map.IsOpening);
        Assert.True(map.MapAnimator.GetBool("Open"));
        Assert.True(GameManager.IsMenuOpen);
        Assert.False(PlayerMovementController.AllowInput);
        Assert.True(map.MapController.Cursor.gameObject.activeSelf);
        Assert.True(Scenes.RunUntil(() => MapBehaviour.IsOpen && !MapBehaviour.IsTransistioning, 60));
        Assert.Equal(0f, Time.timeScale);
        Assert.True(map.MapController.CanvasGroup.gameObject.activeSelf);

        Press(KeyCode.M);
        Assert.False(map.IsOpening);
        Assert.False(map.MapAnimator.GetBool("Open"));
        Assert.False(GameManager.IsMenuOpen);
        Assert.True(PlayerMovementController.AllowInput);
        Assert.True(Scenes.RunUntil(() => !MapBehaviour.IsOpen, 60));
        Assert.Equal(1f, Time.timeScale);
        Assert.False(map.MapController.CanvasGroup.gameObject.activeSelf);
    }

    /// <summary>
    /// The Close Map key (Escape) acts only on an open map whose show animation has ended; the
    /// map's show clip raises its events on the map object (AnimationEvents).
    /// </summary>
    [Fact]
    public void CloseMapKeyClosesTheMapOnlyAfterItsShowAnimationHasEnded()
    {
        MapBehaviour map = StartOnFoot();
        Press(KeyCode.M);
        Assert.True(MapBehaviour.IsOpen);

        Press(KeyCode.Escape);
        Assert.True(map.IsOpening);

        Assert.True(Scenes.RunUntil(() => !MapBehaviour.IsTransistioning, 60));
        Press(KeyCode.Escape);
        Assert.False(map.IsOpening);
        Assert.True(PlayerMovementController.AllowInput);
    }

    /// <summary>On the open map the Toggle Delivery List key (Tab) hides the delivery list that opened with it and shows it again.</summary>
    [Fact]
    public void TabOnTheOpenMapTogglesTheDeliveryList()
    {
        OpenMap(StartOnFoot());
        PlayerManager players = PlayerManager.Instance;
        Assert.True(players.showingDeliveryList);

        Press(KeyCode.Tab);
        Assert.False(players.showingDeliveryList);
        Assert.False(players.GetComponent<Animator>().GetBool("Open"));

        Press(KeyCode.Tab);
        Assert.True(players.showingDeliveryList);
        Assert.True(players.GetComponent<Animator>().GetBool("Open"));
    }

    /// <summary>On the open map the zoom key (=) scales the map up a level, the arrow keys pan it, and the cursor follows the mouse.</summary>
    [Fact]
    public void ZoomKeyScalesTheMapArrowKeysPanItAndTheCursorFollowsTheMouse()
    {
        MapController view = OpenMap(StartOnFoot());

        Press(KeyCode.Equals);
        Engine.Run(30);
        Assert.Equal(Vector3.one * 2, view.Content.localScale);

        float left = view.ScrollRect.horizontalNormalizedPosition;
        Input.SetKey(KeyCode.RightArrow, true);
        Engine.Run(30);
        Input.SetKey(KeyCode.RightArrow, false);
        Assert.True(view.ScrollRect.horizontalNormalizedPosition > left);

        Input.SetMousePosition(new Vector3(120f, -80f, 0f));
        Engine.Run(3);
        Assert.Equal(new Vector3(120f, -80f, 0f), view.Cursor.transform.position);
    }

    /// <summary>
    /// The Place Waypoint key (X) drops a waypoint icon under the cursor and its tracker at the
    /// matching world point; with the cursor on the waypoint the same key removes both.
    /// </summary>
    [Fact]
    public void WaypointKeyPlacesAWaypointUnderTheCursorAndRemovesItWhenOnIt()
    {
        OpenMap(StartOnFoot());
        MapIconManager icons = MapIconManager.Instance;
        Input.SetMousePosition(new Vector3(135f, 0f, 0f));
        Engine.Run(3);

        Press(KeyCode.X);
        MapIconController waypoint = icons.WaypointIcon;
        Assert.True(waypoint.gameObject.activeInHierarchy);
        Assert.Contains(waypoint, icons.icons);
        // The map is 1080 canvas units across for 4096 world units: 135 units right is 512 east.
        Assert.Equal(new Vector3(512f, 0f, 0f), icons.Tracker.transform.position);

        Engine.Run(2);
        Press(KeyCode.X);
        Assert.Null(icons.WaypointIcon);
        Assert.True(waypoint == null);
        Assert.Null(GameObject.Find("Waypoint World Object"));
    }

    /// <summary>Walking into a point of interest discovers it: the Lua flag is set and its map icon shows.</summary>
    [Fact]
    public void EnteringAPointOfInterestDiscoversItAndShowsItsMapIcon()
    {
        StartOnFoot();
        FastTravelPoint diner = Object.FindObjectOfType<FastTravelPoint>();
        TravelIcon icon = MapIconManager.Instance.GetResidenceIcon(diner.transform);
        Assert.False(icon.gameObject.activeSelf);

        Discover(diner);

        Assert.True(diner.IsDiscovered);
        Assert.True(DialogueLua.GetVariable("Waypoints.Diner").asBool);
        Assert.True(icon.gameObject.activeSelf);
        Assert.True(icon.AllowTravel);
    }

    /// <summary>
    /// In the truck, the Interact key (E) on a discovered point's map icon advances the clock by
    /// the distance and moves the truck there behind the loading screen.
    /// </summary>
    [Fact]
    public void InteractOnADiscoveredPointsIconFastTravelsTheTruckAndAdvancesTheClock()
    {
        StartOnFoot();
        FastTravelPoint diner = Object.FindObjectOfType<FastTravelPoint>();
        Discover(diner);
        DriveOff();
        Transform truck = PlayerManager.Instance.Vehicle.transform;
        int ticks = (int)Vector3.Distance(truck.position, diner.transform.position) / 20;
        int minutes = ticks * (int)TimeManager.Instance.Timer.GameTime.GeneralTimeSpeed / 60;
        int before = ClockMinutes();

        OpenMap(MapBehaviour.Instance);
        PointAt(diner.transform);
        Press(KeyCode.E);

        Assert.True(minutes > 0);
        Assert.Equal(before + minutes, ClockMinutes());
        Assert.True(MapBehaviour.IsTeleporting);
        Assert.True(Scenes.RunUntil(() => !MapBehaviour.IsTeleporting, 300));
        Assert.Equal(diner.transform.position, truck.position);
        Assert.True(PlayerManager.Instance.IsInVehicle);
        Assert.False(MapBehaviour.Instance.IsOpening);
    }

    /// <summary>An undiscovered point's icon stays hidden, so Interact there neither moves the truck nor the clock.</summary>
    [Fact]
    public void InteractWhereAnUndiscoveredPointIsDoesNotTravel()
    {
        StartOnFoot();
        FastTravelPoint diner = Object.FindObjectOfType<FastTravelPoint>();
        DriveOff();
        Vector3 truck = PlayerManager.Instance.Vehicle.transform.position;
        int before = ClockMinutes();

        OpenMap(MapBehaviour.Instance);
        PointAt(diner.transform);
        Press(KeyCode.E);
        Engine.Run(30);

        Assert.Equal(before, ClockMinutes());
        Assert.Equal(truck, PlayerManager.Instance.Vehicle.transform.position);
        Assert.False(MapBehaviour.IsTeleporting);
    }

    /// <summary>
    /// In the add-on's campaign fast travel is story-locked once the crew's fourth meeting is
    /// done and Gabe's fourth meeting is not: Interact on a discovered point refuses until Gabe's
    /// meeting is done.
    /// </summary>
    [Fact]
    public void AddOnCampaignStoryLockRefusesFastTravelUntilGabesFourthMeeting()
    {
        // The add-on installed: the menu's first opening with it switches to its campaign.
        PlatformFunc.PlatformFunctionality.Instance.ActivePlatform.Apps.installed.Add(0);
        StartOnFoot();
        Assert.Equal(Campaign.SeasonsGreetings, GameManager.CurrentCampaign);
        FastTravelPoint diner = Object.FindObjectOfType<FastTravelPoint>();
        Discover(diner);
        DriveOff();
        DialogueLua.SetVariable("ConnorPrice.CrewMeeting4Done", true);
        int before = ClockMinutes();
        MapBehaviour map = MapBehaviour.Instance;

        OpenMap(map);
        PointAt(diner.transform);
        Press(KeyCode.E);
        Assert.Equal(before, ClockMinutes());
        Assert.False(MapBehaviour.IsTeleporting);
        Assert.False(map.IsOpening);

        DialogueLua.SetVariable("GabeSerrano.Meeting4Done", true);
        // The refused press closed the map as any press on a travel icon does; it is opened again.
        Assert.True(Scenes.RunUntil(() => !MapBehaviour.IsOpen, 60));
        OpenMap(map);
        PointAt(diner.transform);
        Press(KeyCode.E);
        Assert.True(MapBehaviour.IsTeleporting);
        Assert.True(ClockMinutes() > before);
    }

    /// <summary>
    /// The minimap follows the player; the Show Minimap setting hides and shows it, the Map
    /// Rotation setting turns it with the player's heading.
    /// </summary>
    [Fact]
    public void MinimapSettingsShowAndRotateTheMinimap()
    {
        StartOnFoot();
        MinimapBehaviour minimap = TimeManager.Instance.Minimap;
        Transform player = PlayerManager.Instance.PlayerController.transform;
        player.rotation = Quaternion.Euler(0f, 30f, 0f);
        Transform settings = GeneralSettings();
        Toggle rotation = settings.Find("Map Rotation").GetComponent<Toggle>();
        rotation.isOn = false;
        Engine.Step();
        Assert.True(minimap.Panel.activeSelf);
        Assert.Equal(90f, minimap.transform.eulerAngles.y, 2);

        Toggle show = settings.Find("Minimap").GetComponent<Toggle>();
        show.isOn = false;
        Engine.Step();
        Assert.False(minimap.Panel.activeSelf);

        show.isOn = true;
        rotation.isOn = true;
        Engine.Step();
        Assert.True(minimap.Panel.activeSelf);
        Assert.Equal(120f, minimap.transform.eulerAngles.y, 2);
        Assert.Equal(new Vector2(player.position.x, player.position.z), new Vector2(minimap.transform.position.x, minimap.transform.position.z));
    }

    /// <summary>Driving zooms the minimap out with the truck's speed.</summary>
    [Fact]
    public void DrivingZoomsTheMinimapOut()
    {
        StartOnFoot();
        DriveOff();
        MinimapBehaviour minimap = TimeManager.Instance.Minimap;
        float parked = minimap.MinimapCamera.orthographicSize;

        Input.SetKey(KeyCode.W, true);
        Engine.Run(60);
        Input.SetKey(KeyCode.W, false);

        Assert.True(PlayerManager.Instance.Vehicle.SpeedKMPH > 1f);
        Assert.True(minimap.MinimapCamera.orthographicSize > parked + 50f);
    }

    /// <summary>A waypoint beyond the minimap's range shows at the minimap's edge, in its direction.</summary>
    [Fact]
    public void AFarWaypointShowsAtTheMinimapsEdge()
    {
        MapBehaviour map = StartOnFoot();
        OpenMap(map);
        Input.SetMousePosition(new Vector3(135f, 0f, 0f));
        Engine.Run(3);
        Press(KeyCode.X);
        Press(KeyCode.M);
        Assert.True(Scenes.RunUntil(() => !MapBehaviour.IsOpen, 60));

        MinimapWaypoint minimap = MinimapWaypoint.Instance;
        SpriteRenderer icon = minimap.minimapWaypoint;
        Vector3 centre = minimap.Minimap.PlayerIcon.transform.position;
        Vector3 toIcon = icon.transform.position - centre;
        Vector3 toWaypoint = MapIconManager.Instance.Tracker.transform.position - centre;
        toIcon.y = toWaypoint.y = 0f;
        Assert.True(icon.gameObject.activeInHierarchy);
        Assert.Equal(minimap.radius, toIcon.magnitude, 2);
        Assert.InRange(Vector3.Angle(toIcon, toWaypoint), 0f, 0.5f);
    }

    /// <summary>
    /// The day's mail registers the mailbox of a letter's address on the minimap; beyond the
    /// minimap's range its icon sits on the edge, in its direction, with the out-of-range sprite.
    /// </summary>
    [Fact]
    public void AFarMailboxForTheDaysMailShowsAtTheMinimapsEdge()
    {
        Assert.True(Scenes.LoadWorld());
        Engine.Run(5);

        // The Residentials' mailbox at Heron Circle 205, far from the start.
        MinimapWaypoint minimap = MinimapWaypoint.Instance;
        Mailbox box = System.Array.Find(Object.FindObjectsOfType<Mailbox>(), m => m.Address == new Address(205, Street.Heron_Circle));
        Assert.Contains(minimap.mailboxObjects, entry => entry.owner == box.gameObject);
        SpriteRenderer icon = box.mailboxIcon;
        Vector3 centre = minimap.Minimap.PlayerIcon.transform.position;
        Vector3 toIcon = icon.transform.position - centre;
        Vector3 toBox = box.transform.position - centre;
        toIcon.y = toBox.y = 0f;
        Assert.True(icon.gameObject.activeInHierarchy);
        Assert.Equal(minimap.radius, toIcon.magnitude, 2);
        Assert.InRange(Vector3.Angle(toIcon, toBox), 0f, 0.5f);
        Assert.NotNull(icon.sprite);
        Assert.Same(minimap.IconOutOfRange, icon.sprite);
    }

    /// <summary>An endless-mode game from the menu: the workday of day 2, the player on foot.</summary>
    private static MapBehaviour StartOnFoot()
    {
        StartEndlessOnFoot();
        return MapBehaviour.Instance;
    }

    /// <summary>Opens the map with its key and runs frames until its show clip has ended.</summary>
    private static MapController OpenMap(MapBehaviour map)
    {
        Press(KeyCode.M);
        Assert.True(Scenes.RunUntil(() => MapBehaviour.IsOpen && !MapBehaviour.IsTransistioning, 60));
        return map.MapController;
    }

    /// <summary>Moves the mouse, and with it the map cursor, onto the map icon of a world point.</summary>
    private static void PointAt(Transform target)
    {
        Vector3 local = target.position / MapIconController.RelativeScalar * (MapIconController.CANVAS_LENGTH / 2f);
        Input.SetMousePosition(MapIconManager.Instance.CanvasParent.TransformPoint(new Vector3(local.x, local.z, 0f)));
        Engine.Run(3);
    }

    /// <summary>Walks the player into a point of interest's trigger.</summary>
    private static void Discover(PointOfInterest point)
    {
        PlayerManager.Instance.PlayerController.transform.position = point.transform.position;
        Engine.Run(5);
    }

    /// <summary>Puts the player at the parked truck's door, gets in with the Enter Vehicle key (E) and waits until the screen has faded back in.</summary>
    private static void DriveOff()
    {
        PlayerManager players = PlayerManager.Instance;
        players.PlayerController.transform.position = players.MailTruckStatic.GetComponentInChildren<VanTransitionTrigger>().transform.position;
        Engine.Run(5);
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => players.IsInVehicle && !CameraManager.Instance.IsFadeActive && CameraManager.Instance.CameraFade.alpha == 0f, 900));
    }

    private static int ClockMinutes()
    {
        var time = TimeManager.Instance.Timer.GameTime;
        return time.Hour * 60 + time.Minute;
    }

    /// <summary>The general tab of the settings that the pause menu's Settings button opens.</summary>
    private static Transform GeneralSettings()
    {
        Press(KeyCode.Escape);
        GameManager.Instance.PauseMenu.transform.Find("Settings Button").GetComponent<Button>().onClick.Invoke();
        return GameManager.Instance.SettingsMenu.transform.Find("General");
    }
}
