using PixelCrushers.DialogueSystem;
using UnityEngine.UI;
using Cinemachine;
using UnityEngine;
using Xunit;

/// <summary>On foot and in the truck, in the start program's world.</summary>
public class MovementTests : GameTest
{
    private GameManager Game => GameManager.Instance;
    private PlayerManager Players => PlayerManager.Instance;
    private CameraManager Cameras => CameraManager.Instance;
    private PlayerMovementController Player => Players.PlayerController;

    /// <summary>The Walk axis (W) and the sprint modifier (left shift).</summary>
    [Fact]
    public void WalkKeyMovesPlayerAwayFromCameraAndSprintMovesFaster()
    {
        StartEndlessOnFoot();
        Vector3 start = Player.transform.position;
        Vector3 away = Vector3.ProjectOnPlane(Cameras.MainCamera.transform.forward, Vector3.up).normalized;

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
        // with the prefab's values the walk settles at a walking pace.
        Assert.InRange(walked.magnitude, 1.2f, 1.8f);
        Assert.InRange(Vector3.Angle(walked, away), 0f, 1f);
        Assert.InRange(sprinted.magnitude / walked.magnitude, 1.3f, 1.5f);
    }

    /// <summary>
    /// An endless game starts on Main Street's ground, a few steps from the parked truck, with no
    /// prompt on screen.
    /// </summary>
    [Fact]
    public void EndlessGameStartsOnTheStreetBesideTheTruckWithNoPrompt()
    {
        StartEndlessOnFoot();

        Assert.False(UserInterfaceManager.Instance.OptionPositive.IsShown);
        Assert.True(Physics.Raycast(Player.transform.position + Vector3.up, Vector3.down, 2f));
        Assert.InRange(Vector3.Distance(Player.transform.position, Players.MailTruckStatic.transform.position), 3f, 10f);
    }

    /// <summary>The Enter Vehicle key at the parked truck's door, then the Exit Vehicle key.</summary>
    [Fact]
    public void EnterAtVanDoorPutsPlayerInTruckAndExitPutsPlayerOutBeside()
    {
        StartEndlessOnFoot();
        StandAtTruckDoor();
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => Brain.ActiveVirtualCamera == (ICinemachineCamera)Game.VehicleCamera, 600));

        Assert.False(Game.playerIsOnFoot);
        Assert.True(Players.IsInVehicle);
        Assert.False(Player.gameObject.activeSelf);

        // Exiting waits for the fade back from black, held 5 s longer on a session's first transition;
        // the fade back, which the fade to black starts, counts as running until the screen is clear.
        Assert.True(Scenes.RunUntil(() => !Cameras.IsFadeActive, 600));
        Assert.Equal(0f, Cameras.CameraFade.alpha);
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => Brain.ActiveVirtualCamera == (ICinemachineCamera)Game.PlayerCamera, 600));

        Assert.True(Game.playerIsOnFoot);
        Assert.False(Players.IsInVehicle);
        Assert.True(Player.gameObject.activeSelf);
        Assert.Equal(1.875f, Vector3.Distance(Player.transform.position, Game.VehicleController.transform.position), 2);
    }

    /// <summary>
    /// The dialogue's camera commands: FadeToBlack and FadeFromBlack run the camera fade over
    /// the given seconds; SwitchToPlayerCamera makes the player camera live from the truck.
    /// </summary>
    [Fact]
    public void DialogueFadeCommandsCoverAndUncoverTheScreenAndSwitchToPlayerCameraGoesLive()
    {
        StartEndlessOnFoot();
        Lua.Run("FadeToBlack(0.5)");
        Engine.Run(15);
        Assert.True(Cameras.IsFadeActive);
        Assert.InRange(Cameras.CameraFade.alpha, 0.3f, 0.8f);
        Engine.Run(20);
        Assert.False(Cameras.IsFadeActive);
        Assert.Equal(1f, Cameras.CameraFade.alpha);

        Lua.Run("FadeFromBlack(0.5)");
        Engine.Run(35);
        Assert.Equal(0f, Cameras.CameraFade.alpha);

        Game.VehicleCamera.enabled = true;
        Game.VehicleCamera.Priority = 30;
        Engine.Step();
        Assert.Same(Game.VehicleCamera, Brain.ActiveVirtualCamera);
        Lua.Run("SwitchToPlayerCamera()");
        Engine.Step();
        Assert.Same(Game.PlayerCamera, Brain.ActiveVirtualCamera);
        Assert.Equal(0, Game.VehicleCamera.Priority);
    }

    /// <summary>The throttle key (W) drives the truck forward through the vehicle controller.</summary>
    [Fact]
    public void ThrottleKeyDrivesTheTruckForward()
    {
        StartEndlessOnFoot();
        StandAtTruckDoor();
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => Players.IsInVehicle && !Cameras.IsFadeActive, 900));
        EVP.VehicleController truck = Game.VehicleController;
        Vector3 start = truck.transform.position;

        Input.SetKey(KeyCode.W, true);
        Engine.Run(60);
        Input.SetKey(KeyCode.W, false);

        Assert.True(truck.throttleInput > 0f);
        Vector3 driven = truck.transform.position - start;
        Assert.True(Vector3.Dot(driven, truck.transform.forward) > 0.5f, driven.ToString());
    }

    /// <summary>The horn key (Q) sounds the truck's horn while it is held.</summary>
    [Fact]
    public void HornKeySoundsTheHornWhileHeld()
    {
        StartEndlessOnFoot();
        EnterTruck();
        VehicleAudioControllerFMOD audio = Game.VehicleController.GetComponent<VehicleAudioControllerFMOD>();
        Engine.Run(2);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.STOPPED, audio.state);

        Input.SetKey(KeyCode.Q, true);
        Engine.Run(3);
        Assert.Equal(FMOD.Studio.PLAYBACK_STATE.PLAYING, audio.state);
        Input.SetKey(KeyCode.Q, false);
    }

    /// <summary>
    /// A truck standing on its wheels offers no Reset; one stopped with its wheels off the
    /// street's end is stuck: Reset shows, and its key (X) puts the truck back on the nearest road,
    /// Main Street's.
    /// </summary>
    [Fact]
    public void ResetIsOfferedOnlyForATruckStuckOffTheGround()
    {
        StartEndlessOnFoot();
        EnterTruck();
        EVP.VehicleController truck = Game.VehicleController;
        UserInterfaceManager prompts = UserInterfaceManager.Instance;
        Engine.Run(10);
        Assert.False(prompts.OptionNegative.IsShown);

        Input.SetKey(KeyCode.W, true);
        Assert.True(Scenes.RunUntil(() => truck.transform.position.z > Scenes.EndlessStartPosition.z + 33f, 600));
        Input.SetKey(KeyCode.W, false);
        Input.SetKey(KeyCode.S, true);
        Assert.True(Scenes.RunUntil(() => EVP.VehicleController.IsStopped, 300));
        Input.SetKey(KeyCode.S, false);
        Engine.Run(3);
        Assert.True(prompts.OptionNegative.IsShown);
        Assert.Equal("Reset", prompts.OptionNegative.text.text);

        Press(KeyCode.X);
        Assert.True(Scenes.RunUntil(() => truck.transform.position == Scenes.MainStreetRoadPosition && !Cameras.IsFadeActive, 600));
        Assert.All(truck.wheels, wheel => Assert.True(wheel.wheelCollider.isGrounded));
    }

    /// <summary>
    /// In the bench's trigger InteractableManager's pass shows "Sit on bench" through
    /// UserInterfaceManager; the Interact key (E) walks the player to the seat and sits the player
    /// down.
    /// </summary>
    [Fact]
    public void InteractAtABenchShowsItsPromptAndSitsThePlayerDown()
    {
        StartEndlessOnFoot();
        BenchHandler bench = StandAtBench();
        UserInterfaceManager prompts = UserInterfaceManager.Instance;
        Assert.True(prompts.OptionPositive.IsShown);
        Assert.Equal("Sit on bench", prompts.OptionPositive.text.text);

        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => bench.IsSatOn, 300));
        // The Sit trigger starts the player's sitting state (its clips don't play here).
        Assert.True(Player.PlayerAnimator.GetBool("Sit"));
        Assert.InRange(Vector3.Distance(Player.transform.position, Scenes.BenchPosition), 0.9f, 1.1f);
    }

    /// <summary>
    /// Prompts fade out after 5 s without input, and none shows while faded; any input
    /// brings the bench's prompt back.
    /// </summary>
    [Fact]
    public void PromptsFadeWithoutInputAndComeBackWithIt()
    {
        StartEndlessOnFoot();
        Engine.Run(310);
        StandAtBench();
        UserInterfaceManager prompts = UserInterfaceManager.Instance;
        Assert.True(prompts.ElementsFaded);
        Assert.False(prompts.OptionPositive.IsShown);

        Press(KeyCode.Space);
        Engine.Step();
        Assert.False(prompts.ElementsFaded);
        Assert.True(prompts.OptionPositive.IsShown);
    }

    /// <summary>With a parcel in hand the bench refuses the Interact key.</summary>
    [Fact]
    public void BenchRefusesToSeatAPlayerHoldingAParcel()
    {
        StartEndlessOnFoot();
        BenchHandler bench = StandAtBench();
        Players.DeliveryData.MailInventory.Add(new Mail { Type = Mail.MailType.SmallParcel });

        Press(KeyCode.E);
        Engine.Run(120);
        Assert.False(bench.IsSatOn);
    }

    /// <summary>
    /// The truck driven into the lake's water is put back at the nearest respawn teleport
    /// (PlayerTeleport, behind a fade), where it stands still.
    /// </summary>
    [Fact]
    public void TruckInTheWaterIsPutBackAtTheRespawnTeleportAndStandsStill()
    {
        StartEndlessOnFoot();
        EnterTruck();
        Input.SetKey(KeyCode.W, true);
        Engine.Run(110);
        Input.SetKey(KeyCode.W, false);
        Game.VehicleController.transform.position = Scenes.WaterPosition;
        Assert.True(Scenes.RunUntil(() => Game.VehicleController.transform.position == Scenes.RespawnPosition, 300));
        Assert.True(Players.IsInVehicle);
        Engine.Run(30);
        Assert.Equal(Scenes.RespawnPosition, Game.VehicleController.transform.position);
    }

    /// <summary>A player on foot who walks into the water is put back into the truck instead, each time.</summary>
    [Fact]
    public void PlayerOnFootInTheWaterIsPutBackInTheTruckEachTime()
    {
        StartEndlessOnFoot();
        Player.transform.position = Scenes.WaterPosition;
        Assert.True(Scenes.RunUntil(() => Players.IsInVehicle, 600));
        Assert.False(Game.playerIsOnFoot);

        Assert.True(Scenes.RunUntil(() => !Cameras.IsFadeActive, 600));
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => Game.playerIsOnFoot && !Cameras.IsFadeActive, 600));
        Player.transform.position = Scenes.WaterPosition;
        Assert.True(Scenes.RunUntil(() => Players.IsInVehicle, 600));
    }

    /// <summary>
    /// The lake's ice puts a player who walks onto it back in the truck, unless a dialogue
    /// script has switched its respawning off.
    /// </summary>
    [Fact]
    public void TheIcePutsThePlayerBackInTheTruckUnlessADialogueScriptSwitchedItOff()
    {
        StartEndlessOnFoot();
        Lua.Run("DisableIceRespawning()");
        Player.transform.position = Scenes.IcePosition;
        Engine.Run(60);
        Assert.False(Players.IsInVehicle);

        Lua.Run("EnableIceRespawning()");
        Assert.True(Scenes.RunUntil(() => Players.IsInVehicle, 600));
    }

    /// <summary>
    /// At the world's edge the musing trigger starts the remark, and the teleport trigger
    /// beyond it puts the player back at the edge's teleport.
    /// </summary>
    [Fact]
    public void WorldEdgeRemarksAndPutsThePlayerBack()
    {
        StartEndlessOnFoot();
        Player.transform.position = Scenes.WorldEndPosition + new Vector3(0f, 0f, 10f);
        Engine.Run(3);
        Assert.True(CustomDialogueManager.IsPlayingMusing);

        Player.transform.position = Scenes.WorldEndPosition;
        Vector3 back = Scenes.WorldEndPosition + new Vector3(0f, 0f, 30f);
        Assert.True(Scenes.RunUntil(() => Player.transform.position == back, 300));
    }

    /// <summary>
    /// An endless game turns the radio on as the player gets in; the Toggle Radio key (R)
    /// turns it off: the dialogue variable and the music's radio parameter follow.
    /// </summary>
    [Fact]
    public void RadioKeyTurnsTheTruckRadioOff()
    {
        StartEndlessOnFoot();
        EnterTruck();
        Assert.True(DialogueLua.GetVariable("GameState.RadioAudio").asBool);
        Assert.Equal(1f, AudioManager.GetGlobalParameter("Radio_param"));

        Press(KeyCode.R);
        Assert.False(DialogueLua.GetVariable("GameState.RadioAudio").asBool);
        Assert.Equal(0f, AudioManager.GetGlobalParameter("Radio_param"));
    }

    /// <summary>
    /// From the truck's spot on Main Street, Interact (E) on a discovered autopilot point's map
    /// icon builds a path over the road nodes and the truck drives itself along it to the point,
    /// where it hands the wheel back.
    /// </summary>
    [Fact]
    public void AutopilotIconDrivesTheTruckFromItsSpotToThePointAndHandsTheWheelBack()
    {
        StartEndlessOnFoot();
        AutoPilotPoint point = Object.FindObjectOfType<AutoPilotPoint>();
        Player.transform.position = point.transform.position;
        Engine.Run(5);
        EnterTruck();
        EVP.VehicleController truck = Game.VehicleController;

        OpenMap();
        PointAt(point.transform);
        Press(KeyCode.E);
        AutoPilotManager autopilot = AutoPilotManager.Instance;
        Assert.True(Scenes.RunUntil(() => autopilot.AutoPilotActive && !MapBehaviour.IsTeleporting, 300));
        Assert.Same(point.destination, System.Linq.Enumerable.Last(autopilot.AutoPilotScript.Path.Path));
        // The destination's icon on the map shows its flag.
        GameObject flag = autopilot.ActivePoint.Flag;
        Assert.True(flag.activeSelf);
        Engine.Run(60);
        // The truck's engine sounds while it drives itself.
        Assert.True(FMOD.Studio.StudioState.Live.Exists(live => live.TryGetTarget(out FMOD.Studio.InstanceState engine)
            && engine.description.id == autopilot.AutoPilotScript.EngineEventReference.Guid && engine.state == FMOD.Studio.PLAYBACK_STATE.PLAYING));

        Assert.True(Scenes.RunUntil(() => !autopilot.AutoPilotActive, 3000));
        Assert.True(Vector3.Distance(truck.transform.position, point.transform.position) < 5f);
        Assert.False(autopilot.AutoPilotScript.enabled);
        Assert.False(flag.activeSelf);
    }

    /// <summary>
    /// The steer-right key (D) held with the throttle turns the truck right; the brake key (S)
    /// then stops it far sooner than coasting would.
    /// </summary>
    [Fact]
    public void SteerKeyTurnsTheTruckAndBrakeKeyStopsIt()
    {
        StartEndlessOnFoot();
        EnterTruck();
        EVP.VehicleController truck = Game.VehicleController;
        Vector3 right = truck.transform.right;

        Input.SetKey(KeyCode.W, true);
        Input.SetKey(KeyCode.D, true);
        Engine.Run(60);
        Input.SetKey(KeyCode.W, false);
        Input.SetKey(KeyCode.D, false);
        Assert.True(Vector3.Dot(truck.transform.forward, right) > 0.1f, truck.transform.forward.ToString());
        Assert.True(truck.Speed > 2f);

        Input.SetKey(KeyCode.S, true);
        Engine.Step();
        Assert.Equal(1f, truck.brakeInput);
        Assert.True(Scenes.RunUntil(() => truck.Speed <= 0.1f, 60), truck.Speed.ToString());
        Input.SetKey(KeyCode.S, false);
    }

    /// <summary>
    /// By the old mailbox its prompt "Look at mailbox" shows; the Interact key (E) opens the
    /// item's description (its conversation).
    /// </summary>
    [Fact]
    public void InteractAtAnItemShowsItsPromptAndOpensItsDescription()
    {
        StartEndlessOnFoot();
        Player.transform.position = Scenes.MailboxPosition + new Vector3(1.5f, 0f, 0f);
        Engine.Run(5);
        Assert.Equal("Look at mailbox", UserInterfaceManager.Instance.OptionPositive.text.text);

        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => DialogueManager.currentConversationState?.subtitle.formattedText.text == "An old mailbox, its flag rusted down.", 300));
        // The walk there ends at the spot in front of it, not on it.
        Assert.Equal(1f, Vector3.Distance(Player.transform.position, Scenes.MailboxPosition), 1);
    }

    /// <summary>
    /// At the house's door the Interact key (E) fades out and puts the player inside, at the
    /// interior door's arrival spot.
    /// </summary>
    [Fact]
    public void InteractAtAHouseDoorTakesThePlayerIntoItsInterior()
    {
        StartEndlessOnFoot();
        Player.transform.position = Scenes.HouseDoorPosition + new Vector3(0.5f, 0f, 0f);
        Engine.Run(5);
        Assert.Equal("Enter Parker House", UserInterfaceManager.Instance.OptionPositive.text.text);

        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => InteractableDoor.IsInsideInterior, 300));
        Assert.Equal(Scenes.InteriorDoorPosition + new Vector3(0f, 0f, 3f), Player.transform.position);
    }

    /// <summary>
    /// The mouse's camera actions orbit the player camera, scaled by the stored mouse
    /// sensitivity and turned round by the stored axis inversion.
    /// </summary>
    [Fact]
    public void MouseOrbitsThePlayerCameraByTheStoredSensitivityAndInversion()
    {
        PlayerPrefs.SetInt("ResetInversion", 1);
        PlayerPrefs.SetFloat(SettingKeys.CameraSensitivityMouse, 2f);
        PlayerPrefs.SetInt(SettingKeys.InvertXAxis, 1);
        StartEndlessOnFoot();
        PlayerCameraMouseOrbit orbit = Game.PlayerCameraController.mouseOrbit;
        float yaw = orbit.OrbitX, pitch = orbit.OrbitY;

        MoveMouse("Mouse X", 0.5f);
        // Vertical mouse deltas under the input manager's dead zone of 1 are dropped.
        MoveMouse("Mouse Y", -0.5f);
        Assert.Equal(pitch, orbit.OrbitY);
        MoveMouse("Mouse Y", -1f);

        // 0.5 * 40 (horizontal speed) * 2, inverted; 1 * 20 (vertical speed) * 2, not inverted.
        Assert.Equal(Lanmevia.Extensions.WrapAngle(yaw - 40f), orbit.OrbitX, 3);
        Assert.Equal(pitch + 40f, orbit.OrbitY, 3);
    }

    /// <summary>
    /// Walking up Main Street onto the footbridge makes its camera zone's camera live, with no
    /// error; walking off the far end gives the player camera back.
    /// </summary>
    [Fact]
    public void CameraTransitionTriggerSwitchesToItsCameraAndBackWhenThePlayerLeaves()
    {
        StartEndlessOnFoot();
        CinemachineVirtualCamera zoneCamera = Object.FindObjectOfType<CameraTransitionTrigger>().Camera;
        var errors = new System.Collections.Generic.List<string>();
        Application.logMessageReceived += (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };

        Input.SetKey(KeyCode.W, true);
        Assert.True(Scenes.RunUntil(() => Brain.ActiveVirtualCamera == (ICinemachineCamera)zoneCamera, 900));
        Assert.True(Scenes.RunUntil(() => Brain.ActiveVirtualCamera == (ICinemachineCamera)Game.PlayerCamera, 600));
        Input.SetKey(KeyCode.W, false);

        Assert.Equal(5, zoneCamera.Priority);
        Assert.Empty(errors);
    }

    /// <summary>Moves the mouse along the axis for one frame.</summary>
    private static void MoveMouse(string axis, float delta)
    {
        Input.SetAxis(axis, delta);
        Engine.Step();
        Input.SetAxis(axis, 0f);
    }

    private CinemachineBrain Brain => Cameras.MainCamera.GetComponent<CinemachineBrain>();


    /// <summary>Puts the player by the world's bench, inside its trigger.</summary>
    private BenchHandler StandAtBench()
    {
        Player.transform.position = Scenes.BenchPosition + new Vector3(1.5f, 0f, 0f);
        Engine.Run(5);
        return Object.FindObjectOfType<BenchHandler>();
    }

    /// <summary>Opens the map with its key and runs frames until its show clip has ended.</summary>
    private static void OpenMap()
    {
        Press(KeyCode.M);
        Assert.True(Scenes.RunUntil(() => MapBehaviour.IsOpen && !MapBehaviour.IsTransistioning, 60));
    }

    /// <summary>Moves the mouse, and with it the map cursor, onto the map icon of a world point.</summary>
    private static void PointAt(Transform target)
    {
        Vector3 local = target.position / MapIconController.RelativeScalar * (MapIconController.CANVAS_LENGTH / 2f);
        Input.SetMousePosition(MapIconManager.Instance.CanvasParent.TransformPoint(new Vector3(local.x, local.z, 0f)));
        Engine.Run(3);
    }

    /// <summary>
    /// In Classic: on mail day (Lori met, day 2) the first ride shows the radio tutorial once
    /// the weather forecast is over; the Toggle Radio key (R) switches the radio and clears it.
    /// </summary>
    [Fact]
    public void ClassicRadioTutorialShowsOnMailDayAndTheRadioKeyClearsIt()
    {
        SkipToDayTwo();
        DialogueLua.SetVariable("LoriYoung.Meeting1Done", true);
        EnterTruck();
        GameObject tutorial = Object.FindObjectOfType<VehicleRadioController>().tutorialCanvas.gameObject;

        Assert.True(Scenes.RunUntil(() => !CustomDialogueManager.IsConversationActive && tutorial.activeSelf, 900));
        bool radioOn = DialogueLua.GetVariable("GameState.RadioAudio").asBool;
        Press(KeyCode.R);

        Assert.False(tutorial.activeSelf);
        Assert.NotEqual(radioOn, DialogueLua.GetVariable("GameState.RadioAudio").asBool);
    }
}
