// Photo camera, arcade game and achievements (issue 20, L1–L3).
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using PlatformFunc;
using UnityEngine;
using Xunit;

public class PhotoArcadeTests : GameTest
{
    private readonly List<string> logs = new List<string>();

    public PhotoArcadeTests()
    {
        PlatformFunctionality.Instance.ActivePlatform.UserStats.ClearAllStatsAndAchievements();
        Application.logMessageReceived += (message, stack, type) => logs.Add(message);
    }

    [Fact]
    public void WalkingIntoAnAchievementTriggerSetsItsAchievementOnce()
    {
        BuildAchievements();
        AchievementTrigger church = Trigger("Church", new Vector3(10, 0, 0), true, Achievements.TriggerAchievement.FindChurch);
        Transform player = Player();
        Engine.Step();

        for (int i = 0; i < 2; i++)
        {
            player.position = church.transform.position;
            Engine.Run(2);
            player.position = Vector3.zero;
            Engine.Run(2);
        }

        Assert.Single(logs, "PlatformFunc: achievement ACH_FINDCHURCH");
    }

    [Fact]
    public void DialogueScriptSetAchievementSetsTriggerOrStatAchievementAndIgnoresUnknownKeys()
    {
        BuildAchievements();
        Engine.Run(2);

        Lua.Run("SetAchievement(\"catquest\")");
        Lua.Run("SetAchievement(\"BRIDGE_CROSS\")");
        Lua.Run("SetAchievement(\"NoSuchAchievement\")");

        Assert.Contains("PlatformFunc: achievement ACH_CATQUEST", logs);
        Assert.Contains("PlatformFunc: achievement ACH_BRIDGE_CROSS", logs);
        Assert.Contains(logs, l => l.Contains("NoSuchAchievement but this achievement does not exist"));
        Assert.Equal(2, logs.Count(l => l.StartsWith("PlatformFunc: achievement ")));
    }

    [Fact]
    public void StatTriggerCountsOnlyAlternatingCrossingsAndUnlocksAtItsMaximum()
    {
        BuildAchievements();
        AchievementTrigger north = Trigger("BridgeNorth", new Vector3(10, 0, 0), false, Achievements.StatAchievement.BRIDGE_CROSS);
        AchievementTrigger south = Trigger("BridgeSouth", new Vector3(-10, 0, 0), false, Achievements.StatAchievement.BRIDGE_CROSS);
        Transform player = Player();
        Engine.Step();

        Visit(player, north);
        Visit(player, north);
        Assert.Equal(1, Stat("stat_ach_cross_bridge_5"));

        Visit(player, south);
        Visit(player, north);
        Visit(player, south);
        Assert.DoesNotContain("PlatformFunc: achievement ACH_BRIDGE_CROSS", logs);
        Visit(player, north);

        Assert.Equal(5, Stat("stat_ach_cross_bridge_5"));
        Assert.Contains("PlatformFunc: achievement ACH_BRIDGE_CROSS", logs);
    }

    private static void BuildAchievements()
    {
        using (Engine.DeferLifecycle())
        {
            new GameObject("Dialogue Manager").AddComponent<DialogueSystemController>();
            GameObject achievements = new GameObject("Achievements");
            achievements.AddComponent<Achievements>();
            achievements.AddComponent<StatsHandler>();
        }
    }

    private static AchievementTrigger Trigger(string name, Vector3 position, bool isTrigger, object achievement)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        gameObject.transform.position = position;
        gameObject.AddComponent<BoxCollider>().isTrigger = true;
        AchievementTrigger trigger = gameObject.AddComponent<AchievementTrigger>();
        SetField(trigger, "_isTriggerAchievement", isTrigger);
        SetField(trigger, isTrigger ? "_triggerAchievement" : "_statAchievement", achievement);
        SetField(trigger, "_triggerLayerName", "Player");
        SetField(trigger, "_dontTriggerInRow", true);
        gameObject.SetActive(true);
        return trigger;
    }

    private static Transform Player()
    {
        GameObject player = new GameObject("Player") { tag = "Player", layer = LayerMask.NameToLayer("Player") };
        player.AddComponent<BoxCollider>();
        player.AddComponent<Rigidbody>().isKinematic = true;
        return player.transform;
    }

    private static void Visit(Transform player, AchievementTrigger trigger)
    {
        player.position = trigger.transform.position;
        Engine.Run(2);
        player.position = Vector3.zero;
        Engine.Run(2);
    }

    private static int Stat(string id)
    {
        int value = -1;
        PlatformFunctionality.Instance.ActivePlatform.UserStats.GetStat(id, v => value = v);
        return value;
    }

    private static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
    }
}
