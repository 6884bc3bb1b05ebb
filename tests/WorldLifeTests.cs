// Ambience, weather, sky, traffic and pedestrians, in the start program's world.
using System;
using System.Collections.Generic;
using Atmos;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WorldLifeTests : GameTest
{
    /// <summary>
    /// Expression-bodied, so the singleton is fetched again on every access and each test reads the
    /// instance of the world it built, not one cached from an earlier test.
    /// </summary>
    private static WeatherController Sky => WeatherController.Instance;
    private static TimeManager Clock => TimeManager.Instance;
    private static Transform Player => PlayerManager.Instance.PlayerController.transform;

    /// <summary>Uninstalls the add-on again (its set lives on the platform object, not in a static).</summary>
    public override void Dispose()
    {
        // Cleared after every test, not only the one that adds to it, so no later test starts with
        // the add-on counted as installed.
        PlatformFunc.PlatformFunctionality.Instance.ActivePlatform.Apps.installed.Clear();
        base.Dispose();
    }

    [Fact]
    public void NextDayAppliesTheDaysScheduledWeatherAndTheWeatherControllerRains()
    {
        // Day two is the known sunny starting point that the next increment moves on from.
        SkipToDayTwo();
        Assert.Equal(WeatherType.Sunny, WeatherControllerManager.CurrentWeather);
        Assert.False(Sky.isRaining);

        // Day 3 of the story's schedule starts in heavy rain.
        Clock.IncrementDay();
        // A few frames let the new day's scheduled weather reach the sky controller before it is
        // checked.
        Engine.Run(5);

        Assert.Equal(WeatherType.HeavyRain, WeatherControllerManager.CurrentWeather);
        // The sky timeline is the weather's number divided by 7, the same rule the endless-mode
        // test checks against the drawn weather; heavy rain is expected at 5 / 7 ≈ 0.714.
        Assert.Equal(5 / 7f, Sky.timeline, 3);
        Assert.True(Sky.isRaining);
        Assert.True(Sky.rainDropsFX.isPlaying);
        Assert.Equal(22, Sky.temperature);
        Assert.Equal(SeasonController.Season.Summer, SeasonController.Instance.season);
    }

    [Fact]
    public void ScheduledWeatherTurnsToItsEndWeatherOnceAnHourPassesOne()
    {
        // Day 2 of the story's schedule starts sunny and turns rainy at 13:00.
        SkipToDayTwo();
        Assert.Equal(WeatherType.Sunny, WeatherControllerManager.CurrentWeather);

        // Seven hours carry the clock past the 13:00 change.
        Lua.Run("AddTime(0, 7, 0)");
        Engine.Step();

        Assert.Equal(WeatherType.Rainy, WeatherControllerManager.CurrentWeather);
        // One frame applies the end weather, but the sky is still blending towards it.
        Assert.True(Sky.transitioning);
    }

    [Fact]
    public void DialogueSetWeatherHoldsOffTheScheduleForTheRestOfTheDay()
    {
        SkipToDayTwo();

        // Weather 7 puts the timeline at 7 / 7 = 1, the value checked below.
        Lua.Run("SetWeather(7, 0.0001)");
        Engine.Run(3);
        // The same seven hours that turn day two rainy in the test above.
        Lua.Run("AddTime(0, 7, 0)");
        Engine.Run(3);

        Assert.Equal(1f, Sky.timeline, 3);
        // The manager still reports the morning's sunny weather, so the 13:00 change was held off,
        // while the sky keeps the value the dialogue set.
        Assert.Equal(WeatherType.Sunny, WeatherControllerManager.CurrentWeather);
    }

    [Fact]
    public void EndlessModeDrawsEachDaysWeatherFromItsWeightedListAndIgnoresSetWeather()
    {
        StartEndlessOnFoot();
        // Past the session's first weather, which the clock blends in over 100 s.
        Engine.FrameDelta = 1f;
        Assert.True(Scenes.RunUntil(() => !Sky.transitioning, 150));

        Clock.IncrementDay();
        Engine.Run(3);
        // Both the drawn weather and the sky's timeline are read before the dialogue call, so the
        // asserts can compare the state before and after it.
        Weather drawn = TimeManager.DailyRandomWeather;
        float timeline = Sky.timeline;
        Lua.Run("SetWeather(7, 0.0001)");
        Engine.Run(3);

        // The only start weathers the endless list may draw.
        Assert.Contains(drawn.StartWeather, new[] { WeatherType.Sunny, WeatherType.Cloudy, WeatherType.HeavyRain });
        Assert.Equal((int)drawn.StartWeather / 7f, timeline, 3);
        // Exact equality: the dialogue call did not move the sky at all.
        Assert.Equal(timeline, Sky.timeline);
    }

    [Fact]
    public void AddOnCampaignDaysAreWinterBelowFreezingWithSnowInsteadOfRain()
    {
        // The add-on installed: the menu's first opening with it switches to its campaign.
        PlatformFunc.PlatformFunctionality.Instance.ActivePlatform.Apps.installed.Add(0);
        // The data gives the add-on's days no mail, without which the workday ends at once: the
        // letter its own database would set.
        SkipToDayTwo(() => DialogueLua.SetVariable("Addresses.Heron_Circle_203", "1"));
        // Holds only because the add-on was marked installed before the day was reached.
        Assert.Equal(Campaign.SeasonsGreetings, GameManager.CurrentCampaign);

        // The schedule's third gameplay day brings rain, which falls as snow here.
        Clock.IncrementDay();
        Engine.Run(3);

        Assert.Equal(SeasonController.Season.Winter, SeasonController.Instance.season);
        // Below zero, which is why the rain falls as snow.
        Assert.Equal(-1, Sky.temperature);
        // Snow cover is already full on the first frames of the day, not built up over time.
        Assert.Equal(1f, Sky.snowAccumulation);
        Assert.True(Sky.isSnowing);
        Assert.False(Sky.isRaining);
    }

    [Fact]
    public void SkyBlendsTheTimeOfDayProfilesAndRaisesTheSunTowardsNoon()
    {
        StartEndlessOnFoot();
        Light sun = DirectionalLightController.Sun.Light;
        // Keeps the current day and moves only the hour, so no day change runs alongside the
        // blend.
        Clock.Timer.SetCurrentTime(Clock.Timer.GameTime.Day, 6, 0);
        Engine.Run(3);
        float morningHeight = sun.transform.position.y;
        Assert.Equal(0.5f, sun.intensity, 3);

        Clock.Timer.SetCurrentTime(Clock.Timer.GameTime.Day, 12, 0);
        Engine.Run(3);

        Assert.Equal(1.5f, sun.intensity, 3);
        // Only compares heights, so any climb between 6:00 and 12:00 passes.
        Assert.True(sun.transform.position.y > morningHeight);
    }

    [Fact]
    public void WalkingIntoTheLakeRegionAndATunnelSetsTheAmbienceAndReverbParameters()
    {
        StartEndlessOnFoot();
        // The parameter carries the region enum's value as a float.
        Assert.Equal((float)AmbienceRegion.Town, Parameter(AmbienceEvent, "ambience_par"));
        // Global reads a Studio-wide parameter, not one belonging to an event instance.
        Assert.Equal(1f, Global("Reverb_Town"));

        Player.position = Scenes.LakeRegionPosition;
        Engine.Run(3);

        // Reaching the lake swaps the town reverb for the plain reverb, and the tunnel reverb
        // stays off until the tunnel is reached.
        Assert.Equal((float)AmbienceRegion.Lake, Parameter(AmbienceEvent, "ambience_par"));
        Assert.Equal(0f, Global("Reverb_Town"));
        Assert.Equal(1f, Global("Reverb_Plain"));
        Assert.Equal(0f, Global("Reverb_Tunnel"));

        Player.position = Scenes.TunnelPosition;
        Engine.Run(3);
        Assert.Equal(1f, Global("Reverb_Tunnel"));
        // Leaving the tunnel must switch its reverb off again.
        Player.position = Vector3.zero;
        Engine.Run(3);
        Assert.Equal(0f, Global("Reverb_Tunnel"));
    }

    [Fact]
    public void DialogueSetInteriorTakesTheAmbienceInsideAndSetExteriorBackOut()
    {
        StartEndlessOnFoot();
        // Each call gets two frames before its parameters are checked.
        Lua.Run("SetInterior('Diner')");
        Engine.Run(2);
        Assert.Equal(1f, Parameter(InteriorEvent, "inside"));
        Assert.Equal(1f, Global("Reverb_Inside"));
        // Inside the diner the outside parameter reads 1 as well, and SetExterior returns all
        // three values to 0.
        Assert.Equal(1f, Global("parameter:/VCP_Outside"));

        Lua.Run("SetExterior()");
        Engine.Run(2);

        Assert.Equal(0f, Parameter(InteriorEvent, "inside"));
        Assert.Equal(0f, Global("Reverb_Inside"));
        Assert.Equal(0f, Global("parameter:/VCP_Outside"));
    }

    [Fact]
    public void TimeOfDayCurvesSetTheirAmbienceParameterFromTheGameClock()
    {
        StartEndlessOnFoot();
        // Day 2 at 6:00; both expected values equal the hour over 24 (6 / 24 = 0.25, 21 / 24 =
        // 0.875).
        Clock.Timer.SetCurrentTime(2, 6, 0);
        Engine.Run(2);
        Assert.Equal(0.25f, Parameter(CricketsEvent, "night"), 3);

        Clock.Timer.SetCurrentTime(2, 21, 0);
        Engine.Run(2);

        Assert.Equal(0.875f, Parameter(CricketsEvent, "night"), 3);
    }

    [Fact]
    public void TrafficSpawnsACarOnTheSpawnNodeAndItDrivesTheRoadToItsDestination()
    {
        StartEndlessOnFoot();
        NodeManager nodes = UnityEngine.Object.FindObjectOfType<NodeManager>();
        SpawnCarNode spawn = nodes.StartNodes[0];
        DestinationNode end = nodes.Destinations[0];
        // The road holds one car at a time: the next one spawns once the first is back in the pool.
        GameObject first = Assert.Single(AICarManager.Instance.Cars);
        // Waits up to 600 frames for the first car to be pooled; one more step lets the next car
        // spawn.
        Assert.True(Scenes.RunUntil(() => !first.activeSelf, 600));
        Engine.Step();

        // Cars lists only cars on the road, so this is the car that has just spawned.
        CarScript car = Assert.Single(Cars());
        Assert.Same(spawn, car.StartNode);
        Assert.Same(end, car.EndNode);
        Engine.Run(60);
        // After 60 frames the car has moved more than 5 units along z while staying at x = 100 to
        // two decimals.
        Assert.True(car.transform.position.z > spawn.transform.position.z + 5f);
        Assert.Equal(100f, car.transform.position.x, 2);

        Assert.True(Scenes.RunUntil(() => !car.gameObject.activeSelf, 600));

        // A pooled car keeps the destination as its current node and leaves the manager's list.
        Assert.Same(end, car.CurrentNode);
        Assert.DoesNotContain(car.gameObject, AICarManager.Instance.Cars);
    }

    [Fact]
    public void StartOfDayParksCarsOnTheParkingSpotsAndTheyStayUntilTheirWaitIsOver()
    {
        StartEndlessOnFoot();
        ParkingNode parking = UnityEngine.Object.FindObjectOfType<NodeManager>().ParkingNodes[0];
        Clock.IncrementDay();
        // Finishes the start of the day; the 60 frames that follow give the parked cars time to
        // appear.
        Lua.Run("StartOfDayComplete()");
        Engine.Run(60);

        // Exactly one car is parked, and its spot is marked taken.
        CarScript car = Assert.Single(Cars(), c => c.isParked);
        Assert.False(parking.isAvailable);
        Engine.Run(60);
        // Another 60 frames later the car has not moved off the spot.
        Assert.Equal(parking.transform.position, car.transform.position);

        // One hour ends the car's wait; the spot is freed and the car moves away.
        Lua.Run("AddTime(0, 1, 0)");
        Engine.Run(30);

        Assert.False(car.isParked);
        Assert.True(parking.isAvailable);
        Assert.NotEqual(parking.transform.position, car.transform.position);
    }

    [Fact]
    public void PedestriansSpawnInTheirZoneWalkTheirStopsAndGoOutAgainFromThePool()
    {
        StartEndlessOnFoot();
        AICharacterManager people = AICharacterManager.Instance;
        // A single pooled walker is expected here and is reused for each walk.
        AICharacter walker = Assert.Single(people.Characters);
        // The walker set out while the day loaded: its next walk is followed from the spawn point.
        Transform firstWalk = walker.SpawnPoint;
        Assert.Equal(Scenes.PedestrianSpawn, firstWalk.position);
        // A new spawn point marks a new walk; up to 400 frames are allowed for it to begin.
        Assert.True(Scenes.RunUntil(() => walker.SpawnPoint != firstWalk, 400));
        // Unity's overloaded == reports a destroyed object as null, which Assert.Null would not
        // see, so the old walk's transform must have been destroyed.
        Assert.True(firstWalk == null);
        Assert.Same(walker, Assert.Single(people.Characters));
        Transform walk = walker.SpawnPoint;
        Assert.Equal(Scenes.PedestrianSpawn, walk.position);

        var reached = new HashSet<Vector3>();
        // Steps until the walk ends or 400 frames pass, noting each stop the walker comes within 1
        // unit of.
        for (int frame = 0; frame < 400 && walker.SpawnPoint == walk; frame++)
        {
            Engine.Step();
            foreach (Vector3 stop in Scenes.PedestrianStops)
                if (Vector3.Distance(walker.transform.position, stop) < 1f)
                    reached.Add(stop);
        }

        Assert.Equal(Scenes.PedestrianStops, reached);
        // The finished walk's transform is destroyed, just like the first one.
        Assert.True(walk == null);
    }

    [Fact]
    public void NoPedestrianSpawnsOnADayTheManagerHasNoEntryFor()
    {
        StartEndlessOnFoot();
        Clock.IncrementDay();
        // Thirty frames are allowed for a spawn that must not happen.
        Engine.Run(30);

        Assert.Empty(AICharacterManager.Instance.Characters);
    }

    [Fact]
    public void AnAnimalOfTheDaysWildlifeEventAppearsAsThePlayerComesNearAndWalksToItsDestination()
    {
        StartEndlessOnFoot();
        WildlifeEvent wildlife = UnityEngine.Object.FindObjectOfType<WildlifeEvent>();
        Transform destination = wildlife.destinationPoints[0];
        // No animal exists before the player comes near.
        Assert.Null(wildlife.GetComponentInChildren<AIAnimal>());

        // Eight units away along z is close enough to set the event off.
        Player.position = wildlife.transform.position + new Vector3(0f, 0f, 8f);
        Engine.Run(3);
        AIAnimal deer = wildlife.GetComponentInChildren<AIAnimal>();
        Assert.NotNull(deer);
        // The event switches itself off once its animal appears.
        Assert.False(wildlife.IsEventEnabled);
        float start = Vector3.Distance(deer.transform.position, destination.position);
        Engine.Run(60);

        // The deer must close more than 1 unit of its distance to the destination within 60
        // frames.
        Assert.True(Vector3.Distance(deer.transform.position, destination.position) < start - 1f);
        // Staying near the event does not spawn a second animal.
        Assert.Single(wildlife.GetComponentsInChildren<AIAnimal>());
    }

    [Fact]
    public void BirdAndInsectEmittersPlayAroundThePlayerOnceTheWorldHasLoaded()
    {
        SkipToDayTwo();
        // Loading has finished before the emitters are given 60 frames to start.
        Assert.Equal(1f, PersistentLoadingManager.Instance.SceneLoadingProgress);
        Engine.Run(60);

        foreach (AmbienceController ambience in new AmbienceController[] { Birds, Insects })
        {
            string prefix = ambience is BirdAmbienceController ? "event:/ambience/birds/" : "event:/ambience/insects/";
            // GetRange(0, 1) throws on an empty list, so a controller with no emitter fails here;
            // Single then unwraps the first emitter.
            GameObject emitter = Assert.Single(ambience.objectsAlive.GetRange(0, 1));
            PersistentAudioEmitter audio = emitter.GetComponent<PersistentAudioEmitter>();
            Assert.True(audio.Emitter.IsPlaying());
            // Maps the event's GUID back to its path so the bird or insect folder can be checked.
            Assert.StartsWith(prefix, audio.Emitter.EventReference.Guid.GUIDToPath());
            Assert.InRange(audio.Distance, ambience.MinKillDistance, ambience.MaxKillDistance);
        }
        // Full intensity in dry weather; rain halves it to 0.5 in the next test.
        Assert.Equal(1f, Global("parameter:/Bird_Intensity"));
    }

    [Fact]
    public void RainSilencesTheInsectsAndLowersTheBirds()
    {
        SkipToDayTwo();
        // Day 3 of the story's schedule starts in heavy rain.
        Clock.IncrementDay();
        Engine.Run(60);

        Assert.True(Sky.isRaining);
        Assert.Empty(Insects.objectsAlive);
        Assert.NotEmpty(Birds.objectsAlive);
        Assert.Equal(0.5f, Global("parameter:/Bird_Intensity"));
    }

    [Fact]
    public void EmittersOfAnEarlierTimeOfDayStopAndTheNextOnesPlayTheNewTime()
    {
        SkipToDayTwo();
        Engine.Run(60);
        GameObject morning = Birds.objectsAlive[0];
        // Six hours move the clock into the afternoon; a single step must already retire the
        // morning emitter.
        Lua.Run("AddTime(0, 6, 0)");
        Engine.Step();
        Assert.False(morning.activeSelf);
        Assert.DoesNotContain(morning, Birds.objectsAlive);
        Engine.Run(60);

        // Sixty frames later, at least one new emitter plays the afternoon variant.
        Assert.Contains(Birds.objectsAlive, bird => bird.GetComponent<PersistentAudioEmitter>().TimeOfDay == AmbienceController.TimeOfDay.Afternoon);
    }

    [Fact]
    public void ANewDaySwitchesTheWildlifeEventBackOnOnlyOnItsActiveDays()
    {
        StartEndlessOnFoot();
        WildlifeEvent wildlife = UnityEngine.Object.FindObjectOfType<WildlifeEvent>();
        Player.position = wildlife.transform.position + new Vector3(0f, 0f, 8f);
        Engine.Run(3);
        Assert.False(wildlife.IsEventEnabled);

        // The day that follows is an active day again, so the event is switched back on.
        Clock.IncrementDay();
        Engine.Step();
        Assert.True(wildlife.IsEventEnabled);

        // Example: on day 4 tomorrow is 5 and the field becomes {6}, so the increment reaches day
        // 5, which is not listed and leaves the event off.
        int tomorrow = Clock.Timer.GameTime.Day + 1;
        // The field is private, so it is set through reflection.
        typeof(WildlifeEvent).GetField("daysActive", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(wildlife, new[] { tomorrow + 1 });
        Clock.IncrementDay();
        Engine.Step();
        Assert.False(wildlife.IsEventEnabled);
    }

    /// <summary>
    /// Looked up anew on each access, with nothing cached between tests.
    /// </summary>
    private static BirdAmbienceController Birds => UnityEngine.Object.FindObjectOfType<BirdAmbienceController>();
    private static InsectAmbienceController Insects => UnityEngine.Object.FindObjectOfType<InsectAmbienceController>();

    /// <summary>
    /// Static readonly, so each path is resolved to an event reference once, when the class is
    /// first used.
    /// </summary>
    private static readonly FMODUnity.EventReference AmbienceEvent = FMODUnity.RuntimeManager.PathToEventReference("event:/ambience/ambience");
    private static readonly FMODUnity.EventReference InteriorEvent = FMODUnity.RuntimeManager.PathToEventReference("event:/ambience/interior");
    private static readonly FMODUnity.EventReference CricketsEvent = FMODUnity.RuntimeManager.PathToEventReference("event:/ambience/crickets");


    private static List<CarScript> Cars()
    {
        // ConvertAll builds a new list, so cars pooled afterwards do not change a list a test is
        // holding.
        return AICarManager.Instance.Cars.ConvertAll(car => car.GetComponent<CarScript>());
    }

    private static float Global(string name)
    {
        // Takes either a plain name or a full parameter path, as the callers show.
        FMODUnity.RuntimeManager.StudioSystem.getParameterByName(name, out float value);
        return value;
    }

    private static float Parameter(FMODUnity.EventReference ambienceEvent, string name)
    {
        // Weak references let collected instances drop out; destroyed ones are skipped, and the
        // first live instance of the event is used.
        foreach (WeakReference<FMOD.Studio.InstanceState> live in FMOD.Studio.StudioState.Live)
        {
            if (live.TryGetTarget(out FMOD.Studio.InstanceState state) && !state.destroyed && state.description.id == ambienceEvent.Guid)
            {
                state.parameters.TryGetValue(name, out float value);
                return value;
            }
        }
        // Thrown when no live instance of the event exists, so a stopped ambience fails the test
        // instead of reading as zero.
        throw new InvalidOperationException("The event is not playing.");
    }
}
