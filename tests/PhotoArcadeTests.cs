// Photo camera, arcade game and achievements.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cinemachine;
using GhostBlasters;
using PixelCrushers.DialogueSystem;
using PlatformFunc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PhotoArcadeTests : GameTest
{
    /// <summary>
    /// Every message Unity logs during the test; achievements and errors are checked by their log
    /// text.
    /// </summary>
    private readonly List<string> logs = new List<string>();

    public PhotoArcadeTests()
    {
        // xUnit makes a new instance for each test, so each test gets its own list.
        Application.logMessageReceived += (message, stack, type) => logs.Add(message);
    }

    /// <summary>
    /// From the endless start, walking up Main Street (W, with sprint) passes the church, which
    /// sets its achievement, and crosses the bridge, whose two ends count one crossing each.
    /// </summary>
    [Fact]
    public void WalkingPastTheChurchAndAcrossTheBridgeSetsItsAchievementAndCountsTheCrossing()
    {
        StartEndlessOnFoot();
        Transform player = PlayerManager.Instance.PlayerController.transform;

        Input.SetKey(KeyCode.W, true);
        Input.SetKey(KeyCode.LeftShift, true);
        // With W and sprint held, the player runs for up to 900 frames until within 1 unit of the
        // bridge's north end.
        Assert.True(Scenes.RunUntil(() => Vector3.Distance(player.position, Scenes.BridgeNorthEndPosition) < 1f, 900));
        Input.SetKey(KeyCode.W, false);
        Input.SetKey(KeyCode.LeftShift, false);

        Assert.Single(logs, "PlatformFunc: achievement ACH_FINDCHURCH");
        // The church achievement is logged exactly once, and each of the two bridge ends has
        // counted once, so the stat is 2.
        Assert.Equal(2, Stat("stat_ach_cross_bridge_5"));
    }

    [Fact]
    public void DialogueScriptSetAchievementSetsTriggerOrStatAchievementAndIgnoresUnknownKeys()
    {
        Assert.True(Scenes.LoadWorld());

        // Known keys map to their ACH_ names in upper case: "catquest" logs ACH_CATQUEST and
        // "BRIDGE_CROSS" logs ACH_BRIDGE_CROSS.
        Lua.Run("SetAchievement(\"catquest\")");
        Lua.Run("SetAchievement(\"BRIDGE_CROSS\")");
        Lua.Run("SetAchievement(\"NoSuchAchievement\")");

        Assert.Contains("PlatformFunc: achievement ACH_CATQUEST", logs);
        Assert.Contains("PlatformFunc: achievement ACH_BRIDGE_CROSS", logs);
        Assert.Contains(logs, l => l.Contains("NoSuchAchievement but this achievement does not exist"));
        // Only the two known keys produce an achievement log; the unknown key logs only its error.
        Assert.Equal(2, logs.Count(l => l.StartsWith("PlatformFunc: achievement ")));
    }

    /// <summary>
    /// The bridge's stat counts only alternating ends: going back through the same end is not a
    /// crossing; the fifth crossing unlocks the achievement.
    /// </summary>
    [Fact]
    public void StatTriggerCountsOnlyAlternatingCrossingsAndUnlocksAtItsMaximum()
    {
        StartEndlessOnFoot();
        Transform player = PlayerManager.Instance.PlayerController.transform;

        Visit(player, Scenes.BridgeNorthEndPosition);
        Visit(player, Scenes.BridgeNorthEndPosition);
        // Two visits to the same end count once, so the stat is 1.
        Assert.Equal(1, Stat("stat_ach_cross_bridge_5"));

        // South, north and south bring the stat to 4 with no unlock; the next north end makes 5
        // and unlocks the achievement.
        Visit(player, Scenes.BridgeSouthEndPosition);
        Visit(player, Scenes.BridgeNorthEndPosition);
        Visit(player, Scenes.BridgeSouthEndPosition);
        Assert.DoesNotContain("PlatformFunc: achievement ACH_BRIDGE_CROSS", logs);
        Visit(player, Scenes.BridgeNorthEndPosition);

        Assert.Equal(5, Stat("stat_ach_cross_bridge_5"));
        Assert.Contains("PlatformFunc: achievement ACH_BRIDGE_CROSS", logs);
    }

    // ---------------------------------------------------------------- photo camera

    [Fact]
    public void TakingOutTheCameraAndTakingAPhotoWritesTheNumberedPhotoAndCountsIt()
    {
        StartWorkdayOnFoot();
        GivePhotoCamera();

        // C takes the camera out, and three frames let it become enabled.
        Press(KeyCode.C);
        Engine.Run(3);
        Assert.True(PhotoCamera.enabled);
        TakePhoto();

        // The first photo is written as 0-0-1.png, and its first four bytes must be the PNG
        // signature.
        byte[] png = File.ReadAllBytes(Path.Combine(PhotosFolder, "0-0-1.png"));
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, png.Take(4).ToArray());
        Assert.Equal(1, Photo("CurrentPhoto"));
        // The counter shows photos taken out of 24.
        Assert.Equal("1 / 24", GameObject.Find("Photo Counter").GetComponent<TextMeshProUGUI>().text);
    }

    [Fact]
    public void PickPhotoShowsThePhotosTakenAndRecordsTheOnePicked()
    {
        StartWorkdayOnFoot();
        GivePhotoCamera();
        Press(KeyCode.C);
        Engine.Run(3);
        TakePhoto();
        TakePhoto();
        Press(KeyCode.C);
        // The camera is put away before the musing starts.
        StartMusing();

        Lua.Run("PickPhoto()");
        Engine.Run(3);
        // Only images named Photo are counted, so other images in the list are ignored.
        Image[] photos = GameObject.Find("Select Photo/Photos/Content").GetComponentsInChildren<Image>().Where(i => i.name == "Photo").ToArray();
        Assert.Equal(2, photos.Length);
        // Each photo's texture has the screen's height.
        Assert.All(photos, photo => Assert.Equal(Screen.height, photo.sprite.texture.height));
        // D moves the selection to the second photo, and after 40 frames E picks it, so
        // SelectedPhoto is 2, counted from 1.
        Press(KeyCode.D);
        Engine.Run(40);
        Press(KeyCode.E);

        Assert.Equal(2, Photo("SelectedPhoto"));
        Assert.False(GameObject.Find("Select Photo").transform.Find("Photos").gameObject.activeSelf);
        Assert.False(SelectPhotoDialogue.IsSelectingPhoto);
    }

    [Fact]
    public void ShowPhotosClosesOnInteractWithoutRecordingAPick()
    {
        StartWorkdayOnFoot();
        StartMusing();

        Lua.Run("ShowPhotos()");
        Engine.Run(2);
        // The continue tooltip shows while the photos are up; E closes them and SelectedPhoto
        // stays 0.
        Assert.True(GameObject.Find("Continue Tooltip") != null);
        Press(KeyCode.E);

        Assert.Null(GameObject.Find("Continue Tooltip"));
        Assert.Equal(0, Photo("SelectedPhoto"));
        Assert.False(SelectPhotoDialogue.IsShowingPhoto);
    }

    [Fact]
    public void TheCameraStaysAwayUntilThePlayerHasOneAndTheRollsLastPhotoPutsItAway()
    {
        StartWorkdayOnFoot();
        Press(KeyCode.C);
        Engine.Run(3);
        // Before the player has the camera, C leaves it disabled.
        Assert.False(PhotoCamera.enabled);

        GivePhotoCamera();
        // With 23 photos marked as taken, the next shot is the 24th, the last one of the roll.
        Lua.Run("Variable[\"MeredithWeiss.CurrentPhoto\"] = 23");
        Press(KeyCode.C);
        Engine.Run(3);
        Assert.True(PhotoCamera.enabled);
        TakePhoto();

        Assert.True(File.Exists(Path.Combine(PhotosFolder, "0-0-24.png")));
        // After the last photo the camera is put away and C cannot take it out again; the folder
        // holds only that one file.
        Assert.False(PhotoCamera.enabled);
        Press(KeyCode.C);
        Engine.Run(3);
        Assert.False(PhotoCamera.enabled);
        Assert.Single(Directory.GetFiles(PhotosFolder));
    }

    [Fact]
    public void TheCameraCannotBeTakenOutOutsideTheWorkday()
    {
        Assert.True(Scenes.LoadWorld());
        GameManager.Instance.EnablePlayerPostIntro();
        // The player walks and may pause, so only the day's state (the intro) keeps the camera away.
        GameManager.IsPauseAllowed = true;
        GivePhotoCamera();

        Press(KeyCode.C);
        Engine.Run(3);

        Assert.Equal(FlowHandler.State.Intro, GameManager.Instance.FlowHandler.CurrentState);
        Assert.False(PhotoCamera.enabled);
    }

    // ---------------------------------------------------------------- arcade

    [Fact]
    public void PlayingTheArcadeLoadsGhostBlastersWhereClearedWavesScoreAndTheHighScoreIsKept()
    {
        // Seed 20 fixes where the ghosts come from, so the score bound below holds.
        GhostBlasterGame game = PlayArcade(20);
        // Using the cabinet makes the cabinet's own camera the active Cinemachine camera.
        Assert.Same(Object.FindObjectOfType<ArcadeInteractable>().Camera, GameManager.Instance.cinemachineBrain.ActiveVirtualCamera);

        Press(KeyCode.E);
        Assert.True(game.IsGameRunning);
        float start = game.Player.transform.position.x;
        Hold(KeyCode.D, 30);
        // Holding D for 30 frames must move the ship more than 0.2 to the right.
        Assert.True(game.Player.transform.position.x > start + 0.2f);
        ShootNearestGhosts(game, () => game.wave == 2, 3000);
        Assert.Equal(2, game.wave);
        int score = game.Score;
        // 13 × 125 + 1000 = 2625 is the lowest score accepted on reaching wave 2.
        Assert.True(score >= 13 * 125 + 1000, "score " + score);
        // The run then ends by itself within 5000 frames; the score must not change and is kept in
        // the saved table as highscore-MW. followed by the score.
        Assert.True(Scenes.RunUntil(() => !game.IsGameRunning, 5000));

        Assert.Equal(score, game.Score);
        Assert.Contains("highscore-MW." + score, DataManager.CurrentSave.GameData.ArcadeHighscore);
    }

    [Fact]
    public void AScoreIntervalDropsAPickupThatUpgradesTheShipWhenFlownInto()
    {
        GhostBlasterGame game = PlayArcade(7);
        Press(KeyCode.E);

        // With seed 7, shooting yields a pickup within 2000 frames.
        ShootNearestGhosts(game, () => Object.FindObjectOfType<PickupTrigger>() != null, 2000);
        PickupTrigger pickup = Object.FindObjectOfType<PickupTrigger>();
        Assert.NotNull(pickup);
        // Before the pickup the three modifiers multiply to 1; flying into it hides the pickup and
        // raises the product above 1.
        Assert.Equal(1f, GhostBlasterGame.BlasterDamageModifier * GhostBlasterGame.BlasterSpeedModifier * GhostBlasterGame.MultiplierScore);
        FlyTo(game, pickup, 300);

        Assert.False(pickup.gameObject.activeSelf);
        Assert.True(GhostBlasterGame.BlasterDamageModifier * GhostBlasterGame.BlasterSpeedModifier * GhostBlasterGame.MultiplierScore > 1f);
    }

    [Fact]
    public void APickupLeftAloneBlinksOutAndDespawns()
    {
        GhostBlasterGame game = PlayArcade(7);
        Press(KeyCode.E);
        PickupTrigger pickup = null;

        // Shots and ghosts take pickups too, so the game goes on until one has lived to blink.
        ShootNearestGhosts(game, () => (pickup = Object.FindObjectsOfType<PickupTrigger>().FirstOrDefault(p => p.GetComponent<SpriteRenderer>().material.color.a < 1f)) != null, 6000);

        Assert.NotNull(pickup);
        // Unity's == null turns true once the object is destroyed, which must happen within 120
        // frames with no exception logged.
        Assert.True(Scenes.RunUntil(() => pickup == null, 120));
        Assert.DoesNotContain(logs, l => l.Contains("Exception"));
    }

    [Fact]
    public void AShockwaveChargedForASecondDetonatesOnReleaseAndSpendsACharge()
    {
        GhostBlasterGame game = PlayArcade(5);
        Press(KeyCode.E);

        // Space is held for 60 frames and then released; three more frames let the shockwave go
        // off and disappear, leaving one charge fewer than a new game starts with.
        Hold(KeyCode.Space, 60);
        Engine.Run(3);

        Assert.Equal(GhostBlasterGame.ShockwaveChargesNewGame - 1, GhostBlasterGame.ShockwaveCharges);
        Assert.Null(Object.FindObjectOfType<SpectralShockwave>());
    }

    [Fact]
    public void LosingALifeRestartsTheWavesScoreAndAScoreBelowTheTableIsNotKept()
    {
        GhostBlasterGame game = PlayArcade(3);
        Press(KeyCode.E);
        // The score first reaches 250, so its reset to 0 when a life is lost can be seen.
        ShootNearestGhosts(game, () => game.Score >= 250, 2000);

        Assert.True(Scenes.RunUntil(() => game.PlayerScript.lives < 3, 2000));
        Assert.Equal(0, game.Score);
        Assert.True(Scenes.RunUntil(() => !game.IsGameRunning, 5000));

        // The low score does not enter the table, which keeps its five entries.
        Assert.DoesNotContain("MW", DataManager.CurrentSave.GameData.ArcadeHighscore);
        Assert.Equal(5, GhostBlasterGame.Highscores.Count);
    }

    [Fact]
    public void BackEndsTheRunThenLeavesTheCabinetAndUnloadsTheGame()
    {
        GhostBlasterGame game = PlayArcade(1);
        Press(KeyCode.E);
        Engine.Run(10);

        // The first F only stops the run and returns to the game's menu; the second leaves the
        // cabinet.
        Press(KeyCode.F);
        Assert.False(game.IsGameRunning);
        Assert.Equal(ArcadeInteractable.GameState.Menu, ArcadeInteractable.state);
        Press(KeyCode.F);
        Assert.True(Scenes.RunUntil(() => ArcadeInteractable.state == ArcadeInteractable.GameState.Idle, 300));
        Engine.Run(3);

        // Once the player has left, the game instance is gone and the player camera is active
        // again.
        Assert.False(ArcadeInteractable.IsPlayerPlaying);
        Assert.False(GhostBlasterGame.HasInstance);
        Assert.Same(GameManager.Instance.PlayerCamera, GameManager.Instance.cinemachineBrain.ActiveVirtualCamera);
    }

    /// <summary>A free-play workday of the Classic campaign (endless mode): the player on foot.</summary>
    private static void StartWorkdayOnFoot()
    {
        Assert.True(Scenes.LoadWorld(menu =>
        {
            // Endless mode and its new-game button are clicked on the menu before the world loads.
            GameObject.Find("EndlessModeButton").GetComponent<Button>().onClick.Invoke();
            menu.ButtonEndlessNewGame.GetComponent<Button>().onClick.Invoke();
        }));
        // Waits up to 1000 frames for pausing to be allowed and the fade to end.
        Assert.True(Scenes.RunUntil(() => GameManager.IsPauseAllowed && !CameraManager.Instance.IsFadeActive, 1000));
    }

    /// <summary>The story hands the player the camera through a dialogue script.</summary>
    private static void GivePhotoCamera()
    {
        Lua.Run("Variable[\"MeredithWeiss.HasPhotoCamera\"] = true");
    }

    /// <summary>A musing of the player's, the conversation whose script shows the photos.</summary>
    private static void StartMusing()
    {
        Transform player = PlayerManager.Instance.PlayerController.transform;
        // The player is both actor and conversant.
        DialogueManager.StartConversation("Musing Lake View", player, player);
        Engine.Run(2);
    }

    private string PhotosFolder => Path.Combine(DataPath, "lake", "photos");

    private static int Photo(string variable)
    {
        // Reads a dialogue variable as an int, under the prefix the dialogue scripts use.
        return DialogueLua.GetVariable("MeredithWeiss." + variable).AsInt;
    }

    /// <summary>Presses the shutter and waits out its fade.</summary>
    private static void TakePhoto()
    {
        Press(KeyCode.E);
        // 45 frames wait out the shutter's fade before the next step.
        Engine.Run(45);
    }

    private static void Press(KeyCode key)
    {
        // The key is down for one frame and then released, and one more frame runs so the release
        // is seen.
        Hold(key, 1);
        Engine.Step();
    }

    private static void Hold(KeyCode key, int frames)
    {
        Input.SetKey(key, true);
        Engine.Run(frames);
        Input.SetKey(key, false);
    }

    /// <summary>
    /// Stands at the cabinet, presses Interact and waits until the game's menu shows on its screen
    /// (the fade from black done). The seed fixes where the ghosts come from.
    /// </summary>
    private static GhostBlasterGame PlayArcade(int seed)
    {
        StartWorkdayOnFoot();
        // Unity's random generator is seeded after the world loads and before the cabinet starts,
        // which fixes the run.
        Random.InitState(seed);
        // The player stands 1.2 units along z from the cabinet.
        PlayerManager.Instance.PlayerController.transform.position = Scenes.ArcadePosition + new Vector3(0f, 0f, 1.2f);
        Engine.Run(3);
        Press(KeyCode.E);
        // The Menu state means the game's menu is up; the fade then has 120 frames to finish.
        Assert.True(Scenes.RunUntil(() => ArcadeInteractable.state == ArcadeInteractable.GameState.Menu, 600));
        Engine.Step();
        Assert.True(Scenes.RunUntil(() => !CameraManager.Instance.IsFadeActive, 120));
        return GhostBlasterGame.Instance;
    }

    /// <summary>Each frame, aims the arrow keys at the nearest ghost (eight directions, in 2D) until done.</summary>
    private static void ShootNearestGhosts(GhostBlasterGame game, System.Func<bool> done, int frames)
    {
        // done() is checked before each frame, so the loop can stop before using all its frames.
        for (int i = 0; i < frames && !done(); i++)
        {
            Vector3 ship = game.Player.transform.position;
            // Where(g => g) drops destroyed ghosts through Unity's bool conversion, and the
            // nearest ghost by squared distance is taken.
            GameObject ghost = game.ghostInstances.Where(g => g).OrderBy(g => (g.transform.position - ship).sqrMagnitude).FirstOrDefault();
            Vector2 aim = ghost ? ((Vector2)(ghost.transform.position - ship)).normalized : Vector2.zero;
            // Each component above 0.38 presses its key, so both keys of a diagonal can be down:
            // aim (0.6, -0.8) presses Right and Down, and with no ghost every key is up.
            Input.SetKey(KeyCode.RightArrow, aim.x > 0.38f);
            Input.SetKey(KeyCode.LeftArrow, aim.x < -0.38f);
            Input.SetKey(KeyCode.UpArrow, aim.y > 0.38f);
            Input.SetKey(KeyCode.DownArrow, aim.y < -0.38f);
            Engine.Step();
        }
        // All arrow keys are released so none stays held into the rest of the test.
        foreach (KeyCode key in new[] { KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.UpArrow, KeyCode.DownArrow })
            Input.SetKey(key, false);
    }

    /// <summary>Each frame, holds WASD toward the target (the game is 2D: z is ignored) until it is gone.</summary>
    private static void FlyTo(GhostBlasterGame game, Component target, int frames)
    {
        // Stops when the target is deactivated or the frames run out.
        for (int i = 0; i < frames && target.gameObject.activeSelf; i++)
        {
            // The same 0.38 rule as in the aiming, applied to the WASD keys.
            Vector2 way = ((Vector2)(target.transform.position - game.Player.transform.position)).normalized;
            Input.SetKey(KeyCode.D, way.x > 0.38f);
            Input.SetKey(KeyCode.A, way.x < -0.38f);
            Input.SetKey(KeyCode.W, way.y > 0.38f);
            Input.SetKey(KeyCode.S, way.y < -0.38f);
            Engine.Step();
        }
        foreach (KeyCode key in new[] { KeyCode.D, KeyCode.A, KeyCode.W, KeyCode.S })
            Input.SetKey(key, false);
    }

    /// <summary>Steps onto a spot and back off it to the endless start.</summary>
    private static void Visit(Transform player, Vector3 spot)
    {
        // Two frames on the spot let its trigger fire, and going back to the endless start lets
        // the next visit enter it again.
        player.position = spot;
        Engine.Run(2);
        player.position = Scenes.EndlessStartPosition;
        Engine.Run(2);
    }

    private static int Stat(string id)
    {
        // Stays -1 if the callback is not called before GetStat returns.
        int value = -1;
        PlatformFunctionality.Instance.ActivePlatform.UserStats.GetStat(id, v => value = v);
        return value;
    }
}
