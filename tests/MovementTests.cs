using System;
using System.Collections.Generic;
using System.Reflection;
using Cinemachine;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// A started game's world, built in code as its scene would hold it: the managers, the player (loaded
/// by GameManager from its addressable prefab), cameras and a truck; the workday running.
/// </summary>
public abstract class WorldTest : GameTest, IDisposable
{
    /// <summary>Puts back the game's static flags that LoadWorld changed, for the tests that follow.</summary>
    public new void Dispose()
    {
        GameManager.IsGameStarted = false;
        GameManager.IsIntroActive = true;
        GameManager.IsPauseAllowed = false;
        base.Dispose();
    }

    protected const string TestWorldScene = "TestWorld";

    protected GameManager Game;
    protected PlayerManager Players;
    protected CameraManager Cameras;
    protected PlayerMovementController Player => Players.PlayerController;

    protected static T Add<T>(string name, Transform parent = null) where T : Component
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            gameObject.transform.SetParent(parent, false);
        return gameObject.AddComponent<T>();
    }

    protected static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    /// <summary>Presses and releases a key over two frames.</summary>
    protected static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Step();
        Input.SetKey(key, false);
        Engine.Step();
    }

    /// <summary>Loads the world scene, lets it start and puts the game in the workday of day 2.</summary>
    protected void LoadWorld(Action extra = null)
    {
        Engine.SceneBuilders[TestWorldScene] = () => { BuildWorld(); extra?.Invoke(); };
        SceneManager.LoadScene(TestWorldScene);
        Engine.Step();
        Game = GameManager.Instance;
        Players = PlayerManager.Instance;
        Cameras = CameraManager.Instance;
        SetField(Game.FlowHandler, "_curState", FlowHandler.State.Workday);
        TimeManager.Instance.Timer.GameTime.Day = 2;
        GameManager.IsGameStarted = true;
        GameManager.IsIntroActive = false;
        GameManager.IsPauseAllowed = true;
        Game.hasDoneFirstTransition = true;
        // The day starts with the player put out beside the truck, as NewDayTransition does.
        Game.VehicleController.GetComponentInChildren<WorldTransition>().TransitionToPlayer(true, false, true, true, true);
        UILoadingStreamer.Instance.gameObject.SetActive(false);
        // Past the day start's fade from black and InputManager's input block after (un)pausing.
        for (int i = 0; i < 300 && Cameras.IsFadeActive; i++)
            Engine.Step();
        Engine.Run(15);
    }

    private static GameObject PlayerPrefab()
    {
        GameObject player = Engine.NewPrefab("Player");
        player.tag = "Player";
        // No solver holds the player up on the flat ground here, so its height is kept fixed.
        player.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
        player.AddComponent<CapsuleCollider>();
        player.AddComponent<NavMeshAgent>();
        player.AddComponent<NavMeshObstacle>();
        player.AddComponent<Character>();
        GameObject model = new GameObject("Model");
        model.transform.SetParent(player.transform, false);
        Animator animator = model.AddComponent<Animator>();
        PlayerAnimationController animation = model.AddComponent<PlayerAnimationController>();
        animation.CameraLookTarget = Child("CameraLookTarget", model.transform);
        animation.MailBag = Child("MailBag", model.transform);
        animation.LetterParent = Child("LetterParent", model.transform);
        animation.PackageParent = Child("PackageParent", model.transform);
        animation.MovieboxParent = Child("MovieboxParent", model.transform);
        PlayerMovementController movement = player.AddComponent<PlayerMovementController>();
        movement.PlayerModel = model.transform;
        movement.PlayerAnimator = animator;
        movement.ConversationCameras = new CinemachineVirtualCamera[0];
        return player;
    }

    private static GameObject Child(string name, Transform parent)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent, false);
        return child;
    }

    private static void BuildWorld()
    {
        Addressables.Register("ClassicPlayer", PlayerPrefab());

        DialogueSystemController dialogue = Add<DialogueSystemController>("Dialogue Manager");
        DialogueSystemEvents dialogueEvents = dialogue.gameObject.AddComponent<DialogueSystemEvents>();
        foreach (string key in new[] { "E", "M", "Escape", "Tab", "X" })
        {
            Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = key;
            Addressables.Register("ButtonImages", sprite);
        }
        foreach (string label in new[] { "Xbox", "Playstation" })
        {
            Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            sprite.name = "Action1";
            Addressables.Register("ButtonImages", sprite);
            Addressables.Register(label, sprite);
        }
        Add<InputManager>("InputManager");
        Add<PersistentLoadingManager>("PersistentLoadingManager");

        Camera main = Add<Camera>("Main Camera");
        main.tag = "MainCamera";
        main.gameObject.AddComponent<CinemachineBrain>();
        CameraManager cameras = Add<CameraManager>("CameraManager");
        cameras.MainCamera = main;
        cameras.BackgroundCamera = Add<Camera>("Background Camera");
        cameras.CameraFade = Add<CanvasGroup>("CameraFade");
        Add<Image>("Black", cameras.CameraFade.transform);

        Add<FlowHandler>("FlowHandler");
        Add<TimeManager>("TimeManager");

        UILoadingStreamer streamer = Add<UILoadingStreamer>("UILoadingStreamer");
        streamer.progressImg = Add<Image>("Progress", streamer.transform);
        streamer.loadingImage = Add<Image>("Image", streamer.transform);
        streamer.loadingWheel = Add<Image>("Wheel", streamer.transform);
        streamer.loadingText = Add<TMPro.TextMeshProUGUI>("Text", streamer.transform);
        streamer.loadingTexts = new[] { "Loading" };
        SetField(streamer, "loadingImagesClassic", new Sprite[] { null });
        streamer.AddressableSceneList = ScriptableObject.CreateInstance<AddressableSceneList>();
        foreach (SceneList list in streamer.AddressableSceneList.AdditionalScenesCollection)
            list.AdditionalScenes.Clear();

        Transform worldMain = new GameObject("WorldMain").transform;
        BoxCollider ground = Add<BoxCollider>("Ground", worldMain);
        ground.center = new Vector3(0f, -0.5f, 0f);
        ground.size = new Vector3(400f, 1f, 400f);
        GameManager game = Add<GameManager>("GameManager");
        game.worldMainParent = worldMain;
        game.classicPlayer = new AssetReference("ClassicPlayer");

        PlayerManager players = Add<PlayerManager>("PlayerManager");
        PlayerAgenda agenda = Add<PlayerAgenda>("PlayerAgenda");
        agenda.DialogueEvents = dialogueEvents;
        agenda.Root = Add<RectTransform>("Root", agenda.transform);
        agenda.UIDays = new UIAgendaDay[7];
        for (int i = 0; i < 7; i++)
            agenda.UIDays[i] = new UIAgendaDay
            {
                HighlightImage = Add<Image>("Day", agenda.Root),
                TextDayOfTheMonthNumber = Add<TMPro.TextMeshProUGUI>("Number", agenda.Root),
                NotesText = Add<TMPro.TextMeshProUGUI>("Notes", agenda.Root)
            };
        agenda.TextMonthLeft = Add<TMPro.TextMeshProUGUI>("MonthLeft", agenda.Root);
        agenda.TextMonthLeftLocalizer = agenda.TextMonthLeft.gameObject.AddComponent<PixelCrushers.LocalizeUI>();
        agenda.TextMonthRight = Add<TMPro.TextMeshProUGUI>("MonthRight", agenda.Root);
        agenda.TextMonthRightLocalizer = agenda.TextMonthRight.gameObject.AddComponent<PixelCrushers.LocalizeUI>();
        agenda.TextWeekNumber = Add<TMPro.TextMeshProUGUI>("Week", agenda.Root);
        agenda.TextWeekNumberLocalizer = agenda.TextWeekNumber.gameObject.AddComponent<PixelCrushers.LocalizeUI>();
        agenda.AdditionalNotesText = Add<TMPro.TextMeshProUGUI>("AdditionalNotes", agenda.Root);
        agenda.Root.gameObject.SetActive(false);
        Add<ControllerImageLibrary>("ControllerImageLibrary");
        Add<InputTypeBroadcaster>("InputTypeBroadcaster");
        Add<InteractableManager>("InteractableManager");
        Add<AutoPilotManager>("AutoPilotManager");
        UserInterfaceManager ui = Add<UserInterfaceManager>("UserInterfaceManager");
        ui.OptionPositive.root = Add<RectTransform>("Positive", ui.transform).gameObject;
        ui.OptionPositive.text = Add<TMPro.TextMeshProUGUI>("Text", ui.OptionPositive.root.transform);
        ui.OptionPositive.image = Add<Image>("Image", ui.OptionPositive.root.transform);
        ui.OptionNegative.root = Add<RectTransform>("Negative", ui.transform).gameObject;
        ui.OptionNegative.text = Add<TMPro.TextMeshProUGUI>("Text", ui.OptionNegative.root.transform);
        ui.OptionNegative.image = Add<Image>("Image", ui.OptionNegative.root.transform);
        ui.elementsGroup = ui.gameObject.AddComponent<CanvasGroup>();
        game.FMODListenerObject = Add<Transform>("FMOD Listener").gameObject;
        game.FadeAnimator = Add<Animator>("FadeAnimator", Add<RectTransform>("FadeCanvas")).gameObject.AddComponent<DisableAnimator>();
        game.PauseMenu = Add<RectTransform>("PauseMenu").gameObject;
        game.PauseMenu.SetActive(false);

        // The truck: the driven (EVP) truck with its exit transition, and the parked static truck
        // with its door.
        EVP.VehicleController truck = Add<EVP.VehicleController>("MailTruck");
        truck.gameObject.AddComponent<Rigidbody>();
        truck.gameObject.AddComponent<BoxCollider>();
        truck.transform.position = new Vector3(0f, 0f, 20f);
        VehicleInputHandler input = truck.gameObject.AddComponent<VehicleInputHandler>();
        input.target = truck;
        input.SteerInputCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        truck.gameObject.AddComponent<NavMeshObstacle>();
        Add<WorldTransition>("WorldTransition", truck.transform).boxCasts = new WorldTransition.BoxCastGizmo[2];
        game.VehicleController = truck;
        players.Vehicle = truck;

        GameObject parked = Add<Rigidbody>("MailTruck - Static").gameObject;
        parked.GetComponent<Rigidbody>().isKinematic = true;
        parked.AddComponent<BoxCollider>();
        parked.transform.position = new Vector3(0f, 0f, 20f);
        Transform door = Add<SphereCollider>("Door", parked.transform).transform;
        door.localPosition = new Vector3(-1.5f, 0f, 0f);
        door.GetComponent<SphereCollider>().isTrigger = true;
        door.GetComponent<SphereCollider>().radius = 1f;
        door.gameObject.layer = 2; // Ignore Raycast: the ground checks pass through trigger volumes
        door.gameObject.AddComponent<PlayerInteractable>().PlayerTarget = Child("PlayerTarget", door).transform;
        door.gameObject.AddComponent<VanTransitionTrigger>();
        players.MailTruckStatic = parked;
        players.DeliveryTruckMailBag = Child("MailBag", truck.transform);
        players.DeliveryTruckItem = Child("Item", truck.transform);
        players.DeliveryTruckParkedMailBag = Child("MailBag", parked.transform);
        players.DeliveryTruckParkedItem = Child("Item", parked.transform);
        players.gameObject.AddComponent<Animator>(); // the delivery list's animator

        MapBehaviour map = Add<Animator>("Map").gameObject.AddComponent<MapBehaviour>();
        map.MapAnimator = map.GetComponent<Animator>();
        map.LoadingObject = Child("Loading", map.transform);
        map.MapController = Add<MapController>("MapController", map.transform);
        map.MapController.Cursor = Add<Image>("Cursor", map.MapController.transform);
        map.MapController.MapImage = Add<Image>("MapImage", Add<RectTransform>("Content", map.MapController.transform));
        map.MapController.CanvasGroup = map.MapController.gameObject.AddComponent<CanvasGroup>();
        SetField(map, "blurPostProcessing", Child("Blur", map.transform));
        SetField(map, "openDeliveryListUI", Child("OpenList", map.transform));
        SetField(map, "closeDeliveryListUI", Child("CloseList", map.transform));
        SetField(map, "closeMapUI", Child("CloseMap", map.transform));
        SetField(map, "openDeliveryListImage", Add<Image>("OpenListImage", map.transform));
        SetField(map, "closeDeliveryListImage", Add<Image>("CloseListImage", map.transform));
        SetField(map, "closeMapImage", Add<Image>("CloseMapImage", map.transform));

        CinemachineVirtualCamera vehicleCamera = Add<CinemachineVirtualCamera>("Vehicle Camera");
        game.VehicleCamera = vehicleCamera;
        game.VehicleCameraController = vehicleCamera.gameObject.AddComponent<CustomCameraController>();
        game.VehicleCameraController.target = truck.transform;
        game.VehicleCameraController.enabled = false;

        CinemachineVirtualCamera playerCamera = Add<CinemachineVirtualCamera>("Player Camera");
        playerCamera.gameObject.AddComponent<CinemachineCollider>();
        game.PlayerCamera = playerCamera;
        game.PlayerCameraController = playerCamera.gameObject.AddComponent<PlayerCameraController>();
    }
}

public class MovementTests : WorldTest
{
    /// <summary>F1: the Walk axis (W) and the sprint modifier (left shift).</summary>
    [Fact]
    public void WalkKeyMovesPlayerAwayFromCameraAndSprintMovesFaster()
    {
        LoadWorld();
        Vector3 start = Player.transform.position;

        Input.SetKey(KeyCode.W, true);
        Engine.Run(60);
        Vector3 walked = Player.transform.position - start;

        Input.SetKey(KeyCode.LeftShift, true);
        Vector3 sprintStart = Player.transform.position;
        Engine.Run(60);
        Vector3 sprinted = Player.transform.position - sprintStart;
        Input.SetKey(KeyCode.W, false);
        Input.SetKey(KeyCode.LeftShift, false);

        // Each fixed step adds Acceleration * dt and then takes Friction * dt of the velocity away:
        // with the defaults the walk settles at 0.2 units a second.
        Assert.InRange(walked.z, 0.2f, 0.25f);
        Assert.Equal(0f, walked.x, 3);
        Assert.InRange(sprinted.z / walked.z, 1.3f, 1.5f);
    }

    /// <summary>G1: the Enter Vehicle key at the parked truck's door, then the Exit Vehicle key.</summary>
    [Fact]
    public void EnterAtVanDoorPutsPlayerInTruckAndExitPutsPlayerOutBeside()
    {
        LoadWorld();
        Press(KeyCode.E);
        Engine.Run(90);

        Assert.False(Game.playerIsOnFoot);
        Assert.True(Players.IsInVehicle);
        Assert.False(Player.gameObject.activeSelf);
        Assert.Same(Game.VehicleCamera, Cameras.MainCamera.GetComponent<CinemachineBrain>().ActiveVirtualCamera);

        Press(KeyCode.E);
        Engine.Run(90);

        Assert.True(Game.playerIsOnFoot);
        Assert.False(Players.IsInVehicle);
        Assert.True(Player.gameObject.activeSelf);
        Assert.Same(Game.PlayerCamera, Cameras.MainCamera.GetComponent<CinemachineBrain>().ActiveVirtualCamera);
        Assert.Equal(1.875f, Vector3.Distance(Player.transform.position, Game.VehicleController.transform.position), 2);
    }
}
