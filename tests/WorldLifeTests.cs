// Ambience, weather, sky, traffic and pedestrians (issue 21, M1–M5).
using System;
using System.Collections.Generic;
using Atmos;
using ObjectPooling;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

public class WorldLifeTests : WorldTest, IDisposable
{
    public new void Dispose()
    {
        GameManager.EndlessMode = false;
        WeatherControllerManager.CurrentWeather = WeatherType.None;
        GameManager.CurrentCampaign = Campaign.Classic;
        PlatformFunc.PlatformFunctionality.Instance.ActivePlatform.Apps.installed.Clear();
        base.Dispose();
    }

    [Fact]
    public void NextDayAppliesTheDaysScheduledWeatherAndTheWeatherControllerRains()
    {
        Sky sky = new Sky(new Weather { StartWeather = WeatherType.Sunny },
            new Weather { StartWeather = WeatherType.HeavyRain, EndWeather = WeatherType.Sunny, Time = 13 });
        Engine.Run(5);
        Assert.False(sky.Weather.isRaining);

        sky.Time.IncrementDay();
        Engine.Run(5);

        Assert.Equal(WeatherType.HeavyRain, WeatherControllerManager.CurrentWeather);
        Assert.Equal(5 / 7f, sky.Weather.timeline, 3);
        Assert.True(sky.Weather.isRaining);
        Assert.True(sky.Weather.rainDropsFX.isPlaying);
        Assert.Equal(22, sky.Weather.temperature);
        Assert.Equal(SeasonController.Season.Summer, sky.Season.season);
    }

    [Fact]
    public void ScheduledWeatherTurnsToItsEndWeatherOnceAnHourPassesOne()
    {
        Sky sky = new Sky(null, new Weather { StartWeather = WeatherType.Sunny, EndWeather = WeatherType.Rainy, Time = 13 });
        Engine.Run(3);
        sky.Time.IncrementDay();
        Engine.Run(3);
        Assert.Equal(WeatherType.Sunny, WeatherControllerManager.CurrentWeather);

        Lua.Run("AddTime(0, 7, 0)");
        Engine.Step();

        Assert.Equal(WeatherType.Rainy, WeatherControllerManager.CurrentWeather);
        Assert.True(sky.Weather.transitioning);
    }

    [Fact]
    public void DialogueSetWeatherHoldsOffTheScheduleForTheRestOfTheDay()
    {
        Sky sky = new Sky(null, new Weather { StartWeather = WeatherType.Sunny, EndWeather = WeatherType.Rainy, Time = 13 });
        Engine.Run(3);
        sky.Time.IncrementDay();
        Engine.Run(3);

        Lua.Run("SetWeather(7, 0.0001)");
        Engine.Run(3);
        Lua.Run("AddTime(0, 7, 0)");
        Engine.Run(3);

        Assert.Equal(1f, sky.Weather.timeline, 3);
        Assert.Equal(WeatherType.Sunny, WeatherControllerManager.CurrentWeather);
    }

    [Fact]
    public void EndlessModeDrawsEachDaysWeatherFromItsWeightedListAndIgnoresSetWeather()
    {
        GameManager.EndlessMode = true;
        Sky sky = new Sky();
        Engine.FrameDelta = 1f;
        Engine.Run(120);

        sky.Time.IncrementDay();
        Engine.Run(3);
        Weather drawn = TimeManager.DailyRandomWeather;
        float timeline = sky.Weather.timeline;
        Lua.Run("SetWeather(7, 0.0001)");
        Engine.Run(3);

        Assert.Contains(drawn.StartWeather, new[] { WeatherType.Sunny, WeatherType.Cloudy, WeatherType.HeavyRain });
        Assert.Equal((int)drawn.StartWeather / 7f, timeline, 3);
        Assert.Equal(timeline, sky.Weather.timeline);
    }

    [Fact]
    public void AddOnCampaignDaysAreWinterBelowFreezingWithSnowInsteadOfRain()
    {
        PlatformFunc.PlatformFunctionality.Instance.ActivePlatform.Apps.installed.Add(0);
        GameManager.CurrentCampaign = Campaign.SeasonsGreetings;
        Sky sky = new Sky(new Weather { StartWeather = WeatherType.Sunny }, new Weather { StartWeather = WeatherType.Drizzle });
        Engine.Run(3);

        sky.Time.IncrementDay();
        Engine.Run(3);

        Assert.Equal(SeasonController.Season.Winter, sky.Season.season);
        Assert.Equal(-1, sky.Weather.temperature);
        Assert.Equal(1f, sky.Weather.snowAccumulation);
        Assert.True(sky.Weather.isSnowing);
        Assert.False(sky.Weather.isRaining);
    }

    [Fact]
    public void SkyBlendsTheTimeOfDayProfilesAndRaisesTheSunTowardsNoon()
    {
        Sky sky = new Sky();
        sky.Time.Timer.SetCurrentTime(1, 6, 0);
        Engine.Run(3);
        float morningHeight = sky.Sun.Light.transform.position.y;
        Assert.Equal(0.5f, sky.Sun.Light.intensity, 3);

        sky.Time.Timer.SetCurrentTime(1, 12, 0);
        Engine.Run(3);

        Assert.Equal(1.5f, sky.Sun.Light.intensity, 3);
        Assert.True(sky.Sun.Light.transform.position.y > morningHeight);
    }

    [Fact]
    public void TrafficSpawnsACarOnTheSpawnNodeAndItDrivesTheRoadToItsDestination()
    {
        Road road = null;
        LoadWorld(() => road = new Road(1));
        Engine.Run(2);

        CarScript car = Assert.Single(road.Cars.Cars).GetComponent<CarScript>();
        Assert.Same(road.Spawn, car.StartNode);
        Assert.Same(road.End, car.EndNode);
        Engine.Run(60);
        Assert.True(car.transform.position.z > road.Spawn.transform.position.z + 5f);
        Assert.Equal(road.Spawn.transform.position.x, car.transform.position.x, 1);

        Engine.Run(300);

        Assert.Same(road.End, car.CurrentNode);
        Assert.False(car.gameObject.activeSelf);
        Assert.DoesNotContain(car.gameObject, road.Cars.Cars);
    }

    [Fact]
    public void StartOfDayParksCarsOnTheParkingSpotsAndTheyStayUntilTheirWaitIsOver()
    {
        Road road = null;
        LoadWorld(() => road = new Road(0, parking: true));
        Lua.Run("StartOfDayComplete()");
        Engine.Run(60);

        CarScript car = Assert.Single(road.Cars.Cars).GetComponent<CarScript>();
        Assert.True(car.isParked);
        Assert.False(road.Parking.isAvailable);
        Engine.Run(60);
        Assert.Equal(road.Parking.transform.position, car.transform.position);

        Lua.Run("AddTime(0, 1, 0)");
        Engine.Run(30);

        Assert.False(car.isParked);
        Assert.True(road.Parking.isAvailable);
        Assert.NotEqual(road.Parking.transform.position, car.transform.position);
    }

    /// <summary>
    /// A straight road as the AI scene holds it, linked the way the editor's node tool leaves it
    /// (a spawn node, two road nodes, a destination and, if asked, a parking spot joining the road),
    /// with the traffic manager, its population curves and its car prefab.
    /// </summary>
    private class Road
    {
        public readonly NodeManager Nodes;
        public readonly AICarManager Cars;
        public readonly SpawnCarNode Spawn;
        public readonly DestinationNode End;
        public readonly ParkingNode Parking;

        public Road(int cars, bool parking = false)
        {
            if (ObjectPoolManager.Instance == null)
                new GameObject("ObjectPoolManager").AddComponent<ObjectPoolManager>();
            Nodes = new GameObject("NodeManager").AddComponent<NodeManager>();
            Spawn = Node<SpawnCarNode>("Spawn", 0f);
            Spawn.SpawnPriority = PathPrio.HIGH;
            Spawn.SpawnableWhenVisible = true;
            AINode first = Node<AINode>("Road 1", 20f);
            AINode second = Node<AINode>("Road 2", 40f);
            End = Node<DestinationNode>("End", 60f);
            End.DestinationPriority = PathPrio.HIGH;
            Link(Spawn, first);
            Link(first, second);
            Link(second, End);
            Nodes.StartNodes.Add(Spawn);
            Nodes.Destinations.Add(End);
            Nodes.SpecialNodes.Add(End);
            if (parking)
            {
                Parking = Node<ParkingNode>("Parking", 30f);
                Parking.transform.position += new Vector3(8f, 0f, 0f);
                Parking.TimeRange = new Vector2(30f, 50f);
                Parking.SpawnableWhenVisible = true;
                Parking.DestinationPriority = PathPrio.LOW;
                Link(Parking, second);
                Nodes.ParkingNodes.Add(Parking);
                Nodes.Destinations.Add(Parking);
                Nodes.SpecialNodes.Add(Parking);
            }

            GameObject carPrefab = Engine.NewPrefab("Sedan");
            carPrefab.SetActive(false);
            carPrefab.AddComponent<CarScript>().EngineEventReference = FMODUnity.RuntimeManager.PathToEventReference("event:/vehicles/car_engine");

            GameObject manager = new GameObject("AICarManager");
            manager.SetActive(false);
            Cars = manager.AddComponent<AICarManager>();
            Cars.CarPrefabs.Add(carPrefab);
            Cars.SpawnRates.Add(1);
            Cars.AmountOfCars = cars;
            Cars.MaxSpawnTime = 0f;
            Cars.TrafficAmountDensity = AnimationCurve.Constant(0f, 24f, cars);
            Cars.TrafficSpawnTimer = AnimationCurve.Constant(0f, 24f, 0f);
            SetField(Cars, "StartOfDayPopulation", 0);
            Cars.AmountHighPrioSpawns = 1;
            Cars.AmountHighPrioDestination = 1;
            Cars.AmountLowPrioDestination = parking ? 1 : 0;
            manager.SetActive(true);
        }

        private T Node<T>(string name, float z) where T : AINode
        {
            GameObject node = new GameObject(name);
            node.transform.SetParent(Nodes.transform, false);
            node.transform.position = new Vector3(100f, 0f, z);
            return node.AddComponent<T>();
        }

        private static void Link(AINode from, AINode to)
        {
            from.NextNode = to;
            to.PreviousNodes.Add(from);
            to.DirectionVectorIn = (to.transform.position - from.transform.position).normalized;
        }
    }

    private class Sky
    {
        public readonly TimeManager Time;
        public readonly WeatherControllerManager Manager;
        public readonly WeatherController Weather;
        public readonly SeasonController Season;
        public readonly EnvironmentController Environment;
        public readonly DirectionalLightController Sun;
        public readonly LightingProfile[] Lighting;

        public Sky(params Weather[] schedule)
        {
            using (Engine.DeferLifecycle())
            {
                new GameObject("Dialogue Manager").AddComponent<DialogueSystemController>();
                Time = new GameObject("TimeManager").AddComponent<TimeManager>();
                Time.Timer = new GameTimer();

                GameObject atmos = new GameObject("Atmos");
                atmos.AddComponent<TimeController>();
                Lighting = new[] { Lit("Night", 0f, 0.1f, 0f), Lit("Morning", 0.1f, 0.25f, 0.5f), Lit("Noon", 0.3f, 0.5f, 1.5f), Lit("Evening", 0.6f, 0.8f, 0.4f) };
                DayProfile day = ScriptableObject.CreateInstance<DayProfile>();
                day.lightingProfiles = Lighting;
                Environment = atmos.AddComponent<EnvironmentController>();
                Environment.dayProfiles = new[] { day };
                Environment.settings = ScriptableObject.CreateInstance<AtmosSettings>();
                Season = atmos.AddComponent<SeasonController>();
                Weather = atmos.AddComponent<WeatherController>();
                Weather.seasonController = Season;
                Weather.settings = Settings();
                Weather.rainDropsFX = new GameObject("Rain").AddComponent<ParticleSystem>();
                GameObject sun = new GameObject("Sun");
                Sun = sun.AddComponent<DirectionalLightController>();
                Sun.Light = sun.AddComponent<Light>();
                Sun.type = DirectionalLightController.Type.Sun;

                Manager = new GameObject("WeatherControllerManager").AddComponent<WeatherControllerManager>();
                Manager.Weather = new List<Weather>(schedule);
            }
        }

        private static LightingProfile Lit(string name, float start, float end, float sun)
        {
            LightingProfile profile = ScriptableObject.CreateInstance<LightingProfile>();
            profile.name = name;
            profile.blendStart = start;
            profile.blendEnd = end;
            profile.sunIntensity = sun;
            return profile;
        }

        private static WeatherSettings Settings()
        {
            WeatherSettings settings = ScriptableObject.CreateInstance<WeatherSettings>();
            string[] names = { "Sunny", "Cloudy", "Overcast", "Drizzle", "Rainy", "Heavy Rain", "Storm", "Thunderstorm" };
            for (int i = 0; i < names.Length; i++)
                settings.keyframes.Add(new WeatherSettings.Keyframe { name = names[i], position = i / 7f });
            WeatherProfile clear = ScriptableObject.CreateInstance<WeatherProfile>();
            clear.blendEnd = 0f;
            WeatherProfile storm = ScriptableObject.CreateInstance<WeatherProfile>();
            storm.blendStart = 0.3f;
            storm.blendEnd = 1f;
            storm.directLightMultiplier = 0.25f;
            settings.profiles = new[] { clear, storm };
            return settings;
        }
    }
}
