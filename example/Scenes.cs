// The scenes, built in code: each builder makes the objects that the scene would hold, with their
// fields set. Scene loading (SceneManager and Addressables) calls the builder of the scene it loads.
using System.Collections.Generic;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

public static class Scenes
{
    public const string Boot = "Boot";
    public const string MainMenu = "MainMenu";
    public const string WorldMain = "WorldMain";

    public static void Register()
    {
        Engine.BuildScenes.Clear();
        Engine.BuildScenes.AddRange(new[] { Boot, MainMenu, WorldMain });
        Engine.SceneBuilders[Boot] = BuildBoot;
        Engine.SceneBuilders[MainMenu] = BuildMainMenu;
    }

    private static T Add<T>(string name, Transform parent = null) where T : Component
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform));
        if (parent != null)
            gameObject.transform.SetParent(parent, false);
        return gameObject.AddComponent<T>();
    }

    private static void BuildBoot()
    {
        Add<PlatformHandler>("PlatformHandler");

        PersistentLoadingManager loading = Add<PersistentLoadingManager>("PersistentLoadingManager");
        loading.MainMenuScene = new AssetReference(MainMenu);
        loading.LoadingWorldMainScene = new AssetReference(WorldMain);

        FMODAddressableBankLoader banks = Add<FMODAddressableBankLoader>("FMODAddressableBankLoader");
        banks.MasterBank = new AssetReference("Master");
        banks.MasterStringBank = new AssetReference("Master.strings");
        banks.Banks = new List<AssetReference> { new AssetReference("Music"), new AssetReference("SFX") };
        banks.BanksClassic = new List<AssetReference> { new AssetReference("Classic") };
        banks.BanksSegr = new List<AssetReference> { new AssetReference("Segr") };
        banks.LoadEvent = LoaderGameEvent.ObjectStart;
        banks.UnloadEvent = LoaderGameEvent.ObjectDestroy;

        Add<AddressablePreloader>("AddressablePreloader").assetsToPreload = new List<AssetReference>();

        Canvas canvas = Add<Canvas>("StartupCanvas");
        StartupScreen startup = canvas.gameObject.AddComponent<StartupScreen>();
        startup.MainMenuScene = new AssetReference(MainMenu);
        startup.lanmeviaLogo = Add<Image>("Logo", canvas.transform);
        startup.lanmeviaDot = Add<Image>("Dot", canvas.transform);
        startup.splashScreens = new[]
        {
            Splash("Splash FMOD", canvas.transform),
            Splash("Splash Publisher", canvas.transform)
        };
    }

    private static StartupScreen.CustomSplashScreen Splash(string name, Transform parent)
    {
        Image image = Add<Image>(name, parent);
        image.gameObject.SetActive(false);
        return new StartupScreen.CustomSplashScreen
        {
            image = image,
            durationIn = 0.5f,
            durationVisible = 1f,
            durationOut = 0.5f,
            targetColor = Color.white
        };
    }

    private static void BuildMainMenu()
    {
        Add<InputTypeBroadcaster>("InputTypeBroadcaster");

        Canvas canvas = Add<Canvas>("MenuCanvas");
        MainMenuController menu = canvas.gameObject.AddComponent<MainMenuController>();
        menu.Menu = Add<RectTransform>("Menu", canvas.transform).gameObject;
        Transform buttons = menu.Menu.transform;
        menu.NewGameButton = Add<Button>("NewGameButton", buttons);
        menu.ContinueGameButton = Add<Button>("ContinueGameButton", buttons);
        menu.LoadGameButton = Add<Button>("LoadGameButton", buttons);
        menu.CampaignButton = Add<Button>("CampaignButton", buttons);
        menu.CampaignButtonText = Add<TextMeshProUGUI>("CampaignButtonText", menu.CampaignButton.transform);
        menu.CampaignButtonClassicIcon = Add<Image>("ClassicIcon", menu.CampaignButton.transform).gameObject;
        menu.CampaignButtonSegrIcon = Add<Image>("SegrIcon", menu.CampaignButton.transform).gameObject;
        menu.SegrPostcardAd = Add<Image>("SegrPostcardAd", canvas.transform).gameObject;
        menu.SegrAdPopup = Hidden("SegrAdPopup", canvas.transform);
        menu.SegrWelcomePopup = Hidden("SegrWelcomePopup", canvas.transform);
        SetField(menu, "classicLogo", Add<Image>("ClassicLogo", canvas.transform).gameObject);
        SetField(menu, "segrLogo", Add<Image>("SegrLogo", canvas.transform).gameObject);
        SetField(menu, "slidersToReset", new OptionSlider[0]);
    }

    private static GameObject Hidden(string name, Transform parent)
    {
        GameObject gameObject = Add<RectTransform>(name, parent).gameObject;
        gameObject.SetActive(false);
        return gameObject;
    }

    /// <summary>
    /// Sets a [SerializeField] private field, as the scene file would.
    /// </summary>
    private static void SetField(object target, string field, object value)
    {
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
    }
}
