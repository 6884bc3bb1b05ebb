// Test helper: a fresh engine, the game's and the stand-ins' static state as before the first
// test, an empty data folder and the start program's scenes for each test.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected readonly string DataPath;

    protected GameTest()
    {
        Engine.Reset();
        StaticState.Restore();
        // The platform's one object keeps the session's achievements and stats.
        PlatformFunc.PlatformFunctionality.Instance.ActivePlatform.UserStats.ClearAllStatsAndAchievements();
        // The snapshot keeps these objects, not their contents, which a test's game changes.
        DataManager.CurrentSave = new SaveFile();
        DataManager.CurrentLoad = new SaveFile();
        DataPath = Path.Combine(Path.GetTempPath(), "lake-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
        PlayerPrefs.Reload();
        Scenes.Register();
    }

    /// <summary>Presses and releases a key over two frames.</summary>
    protected static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        Engine.Step();
        Input.SetKey(key, false);
        Engine.Step();
    }

    /// <summary>Shift+backquote opens the developer window; the tab is then chosen.</summary>
    protected static void OpenDeveloperWindow(string tab)
    {
        Input.SetKey(KeyCode.LeftShift, true);
        Press(KeyCode.BackQuote);
        Input.SetKey(KeyCode.LeftShift, false);
        Assert.True(DeveloperTools.DisplayWindow);
        GUI.SimulateClick(tab);
        Engine.Step();
    }

    /// <summary>Clicks the response button of the dialogue's menu that shows the text.</summary>
    protected static void ChooseResponse(string menuText)
    {
        foreach (Response response in DialogueManager.currentConversationState.pcResponses)
            if (response.formattedText.text == menuText)
                GameObject.Find("Dialogue UI").GetComponent<StandardDialogueUI>().OnClick(response);
    }

    /// <summary>
    /// A new game of the menu's campaign; once the opening fade is over, the skip-intro button,
    /// then frames until the workday of day 2 has started and its fades have lifted.
    /// <paramref name="afterSkip"/> runs right after the click.
    /// </summary>
    protected static void SkipToDayTwo(Action afterSkip = null)
    {
        Assert.True(Scenes.LoadWorld());
        Engine.Run(200);
        GameManager.Instance.SkipIntroButton.onClick.Invoke();
        afterSkip?.Invoke();
        FlowHandler flow = GameManager.Instance.FlowHandler;
        Assert.True(Scenes.RunUntil(() => flow.CurrentState == FlowHandler.State.Workday && !flow.TransitionShown && !CameraManager.Instance.IsFadeActive, 1500));
    }

    /// <summary>
    /// An endless-mode game from the menu: the workday of day 2 starts with the player on foot
    /// and the player camera live.
    /// </summary>
    protected static void StartEndlessOnFoot()
    {
        Assert.True(Scenes.LoadWorld(menu =>
        {
            menu.InitEndlessMode();
            menu.ButtonEndlessNewGame.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        }));
        Assert.True(Scenes.RunUntil(() => GameManager.IsPauseAllowed && !GameManager.Instance.FlowHandler.TransitionShown, 600));
        Engine.Run(100);
    }

    /// <summary>Puts the player at the parked truck's door, where the truck stands on foot.</summary>
    protected static void StandAtTruckDoor()
    {
        PlayerManager.Instance.PlayerController.transform.position = PlayerManager.Instance.MailTruckStatic.GetComponentInChildren<VanTransitionTrigger>().transform.position;
        Engine.Run(5);
    }

    /// <summary>
    /// Gets into the parked truck and waits until the screen has faded back in, and a frame more,
    /// in which the truck's radio sees the fade over.
    /// </summary>
    protected static void EnterTruck()
    {
        StandAtTruckDoor();
        Press(KeyCode.E);
        Assert.True(Scenes.RunUntil(() => PlayerManager.Instance.IsInVehicle && !CameraManager.Instance.IsFadeActive && CameraManager.Instance.CameraFade.alpha == 0f, 900));
        Engine.Step();
    }

    /// <summary>The meta data of every Classic save, newest first.</summary>
    protected static SaveData[] Metas() => DataManager.GetSortedFileNamesFiltered(Campaign.Classic, 1)
        .Select(name => { SaveData data = null; DataManager.RequestMetaData(name, d => data = d); return data; }).ToArray();

    public virtual void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(DataPath, true); } catch (IOException) { }
    }
}

/// <summary>
/// Records every static field of the game and the stand-ins before the first test, and puts those
/// values back before each later one, so no test sees what an earlier one left: flags such as
/// applicationIsQuitting, cached lists, event subscribers of destroyed objects.
/// </summary>
internal static class StaticState
{
    private static List<(FieldInfo field, object value)> snapshot;

    public static void Restore()
    {
        if (snapshot == null)
        {
            snapshot = Fields().Select(field => (field, Copy(field.GetValue(null)))).ToList();
            return;
        }
        foreach ((FieldInfo field, object value) in snapshot)
        {
            object current = field.GetValue(null);
            if (current is IList list && !(current is Array) && value is IList saved)
            {
                list.Clear();
                foreach (object item in saved)
                    list.Add(item);
            }
            else if (current is IDictionary dictionary && value is IDictionary savedDictionary)
            {
                dictionary.Clear();
                foreach (DictionaryEntry entry in savedDictionary)
                    dictionary.Add(entry.Key, entry.Value);
            }
            else if (!field.IsInitOnly)
            {
                field.SetValue(null, Copy(value));
            }
        }
    }

    private static IEnumerable<FieldInfo> Fields()
    {
        Assembly[] assemblies = { typeof(GameManager).Assembly, typeof(Engine).Assembly };
        List<Type> types = assemblies.SelectMany(assembly => assembly.GetTypes()).Where(type => !type.ContainsGenericParameters).ToList();
        // The singletons' statics live in their closed generic types, one per manager type.
        foreach (Type type in types.Where(type => typeof(MonoBehaviour).IsAssignableFrom(type)).ToList())
        {
            types.Add(typeof(Lanmevia.Singleton<>).MakeGenericType(type));
            types.Add(typeof(SimpleSingleton<>).MakeGenericType(type));
        }
        foreach (Type type in types)
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.IsLiteral)
                    yield return field;
            }
        }
    }

    private static object Copy(object value)
    {
        if (value is Array array)
            return array.Clone();
        if (value is IList list && !(value is Array) && value.GetType().GetConstructor(Type.EmptyTypes) != null)
        {
            IList copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (object item in list)
                copy.Add(item);
            return copy;
        }
        if (value is IDictionary dictionary && value.GetType().GetConstructor(Type.EmptyTypes) != null)
        {
            IDictionary copy = (IDictionary)Activator.CreateInstance(value.GetType());
            foreach (DictionaryEntry entry in dictionary)
                copy.Add(entry.Key, entry.Value);
            return copy;
        }
        return value;
    }
}
