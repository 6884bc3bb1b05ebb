using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Map, minimap and fast travel (issue 19, K1–K3), in the start program's world.</summary>
public class MapTests : GameTest
{
    /// <summary>K1: the Toggle Map key (M) opens the map over the frozen player and closes it again.</summary>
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

        Press(KeyCode.M);
        Assert.False(map.IsOpening);
        Assert.False(map.MapAnimator.GetBool("Open"));
        Assert.False(GameManager.IsMenuOpen);
        Assert.True(PlayerMovementController.AllowInput);
    }

    /// <summary>
    /// The Close Map key (Escape) acts only on an open map whose show animation has ended. The
    /// map's show clip raises its events on the map object (AnimationEvents), sent here as the
    /// clip would: no animator controller is built in this world.
    /// </summary>
    [Fact]
    public void CloseMapKeyClosesTheMapOnlyAfterItsShowAnimationHasEnded()
    {
        MapBehaviour map = StartOnFoot();
        Press(KeyCode.M);
        map.SendMessage("OnStartMapShow");
        Assert.True(MapBehaviour.IsOpen);

        Press(KeyCode.Escape);
        Assert.True(map.IsOpening);

        map.SendMessage("OnMapShown");
        Press(KeyCode.Escape);
        Assert.False(map.IsOpening);
        Assert.True(PlayerMovementController.AllowInput);
    }


    [Fact]
    public void Probe()
    {
        MapBehaviour map = StartOnFoot();
        System.Console.WriteLine("PROBE minimap panel " + MinimapWaypoint.Instance.Minimap.Panel.activeSelf + " alpha " + MinimapWaypoint.Instance.Minimap.PanelCanvasGroup.alpha+ " allow " + MinimapBehaviour.AllowShowMinimap);
        Press(KeyCode.M);
        map.SendMessage("OnStartMapShow");
        map.SendMessage("OnMapShown");
        System.Console.WriteLine("PROBE open frames");
        Engine.Run(3);
        System.Console.WriteLine("PROBE end");
    }

    /// <summary>An endless-mode game from the menu: the workday of day 2, the player on foot.</summary>
    private static MapBehaviour StartOnFoot()
    {
        Assert.True(Scenes.LoadWorld(menu =>
        {
            menu.InitEndlessMode();
            menu.ButtonEndlessNewGame.GetComponent<Button>().onClick.Invoke();
        }));
        Assert.True(Scenes.RunUntil(() => GameManager.IsPauseAllowed && !GameManager.Instance.FlowHandler.TransitionShown, 600));
        Engine.Run(100);
        return MapBehaviour.Instance;
    }

    private static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Step();
        Input.SetKey(key, false);
        Engine.Step();
    }
}
