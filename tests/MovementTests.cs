using PixelCrushers.DialogueSystem;
using UnityEngine.UI;
using Cinemachine;
using UnityEngine;
using Xunit;

/// <summary>On foot and in the truck (issue 15, F1–F4, G1–G4), in the start program's world.</summary>
public class MovementTests : GameTest
{
    private GameManager Game => GameManager.Instance;
    private PlayerManager Players => PlayerManager.Instance;
    private CameraManager Cameras => CameraManager.Instance;
    private PlayerMovementController Player => Players.PlayerController;

    /// <summary>F1: the Walk axis (W) and the sprint modifier (left shift).</summary>
    [Fact]
    public void WalkKeyMovesPlayerAwayFromCameraAndSprintMovesFaster()
    {
        StartOnFoot();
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
        // with the defaults the walk settles at 0.2 units a second.
        Assert.InRange(walked.magnitude, 0.2f, 0.25f);
        Assert.InRange(Vector3.Angle(walked, away), 0f, 1f);
        Assert.InRange(sprinted.magnitude / walked.magnitude, 1.3f, 1.5f);
    }

    /// <summary>G1: the Enter Vehicle key at the parked truck's door, then the Exit Vehicle key.</summary>
    [Fact]
    public void EnterAtVanDoorPutsPlayerInTruckAndExitPutsPlayerOutBeside()
    {
        StartOnFoot();
        StandAtTruckDoor();
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => Brain.ActiveVirtualCamera == (ICinemachineCamera)Game.VehicleCamera, 600));

        Assert.False(Game.playerIsOnFoot);
        Assert.True(Players.IsInVehicle);
        Assert.False(Player.gameObject.activeSelf);

        // Exiting waits for the fade back from black, held 5 s longer on a session's first transition.
        Assert.True(Scenes.RunUntil(() => !Cameras.IsFadeActive, 600));
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => Brain.ActiveVirtualCamera == (ICinemachineCamera)Game.PlayerCamera, 600));

        Assert.True(Game.playerIsOnFoot);
        Assert.False(Players.IsInVehicle);
        Assert.True(Player.gameObject.activeSelf);
        Assert.Equal(1.875f, Vector3.Distance(Player.transform.position, Game.VehicleController.transform.position), 2);
    }

    /// <summary>
    /// F2: the dialogue's camera commands: FadeToBlack and FadeFromBlack run the camera fade over
    /// the given seconds; SwitchToPlayerCamera makes the player camera live from the truck.
    /// </summary>
    [Fact]
    public void DialogueFadeCommandsCoverAndUncoverTheScreenAndSwitchToPlayerCameraGoesLive()
    {
        StartOnFoot();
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

    /// <summary>G2: the throttle key (W) drives the truck forward through the vehicle controller.</summary>
    [Fact]
    public void ThrottleKeyDrivesTheTruckForward()
    {
        StartOnFoot();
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

    private CinemachineBrain Brain => Cameras.MainCamera.GetComponent<CinemachineBrain>();

    /// <summary>
    /// An endless-mode game from the menu: the workday of day 2 starts with the player on foot
    /// and the player camera live.
    /// </summary>
    private static void StartOnFoot()
    {
        Assert.True(Scenes.LoadWorld(menu =>
        {
            menu.InitEndlessMode();
            menu.ButtonEndlessNewGame.GetComponent<Button>().onClick.Invoke();
        }));
        Assert.True(Scenes.RunUntil(() => GameManager.IsPauseAllowed && !GameManager.Instance.FlowHandler.TransitionShown, 600));
        Engine.Run(100);
    }

    /// <summary>Puts the player at the parked truck's door, where the truck stands on foot.</summary>
    private void StandAtTruckDoor()
    {
        Player.transform.position = Players.MailTruckStatic.GetComponentInChildren<VanTransitionTrigger>().transform.position;
        Engine.Run(5);
    }

    /// <summary>Presses and releases a key over two frames.</summary>
    private static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Step();
        Input.SetKey(key, false);
        Engine.Step();
    }
}
