/*
 * Reports demo and playtest build flags and mirrors them into two Dialogue System Lua variables,
 * so conversations can branch on the build type. While the application is not quitting, each flag
 * getter writes false to its variable and returns false. While it is quitting, the getter returns
 * false without writing. UpdateDatabase pushes both flags once the dialogue manager is ready. Quit
 * handling runs from both Application.quitting and OnApplicationQuit.
 */
using Lanmevia;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public class BuildManager : Singleton<BuildManager>
{

	private static readonly string DEMO_VARIABLE_NAME = "GameState.Demo";
	private static readonly string PLAYTEST_VARIABLE_NAME = "GameState.Playtest";

	public static bool DEMO_BUILD
	{
		get 
		{
			if (applicationIsQuitting)
			{
				return false;
			}
			DialogueLua.SetVariable(DEMO_VARIABLE_NAME, false);
			return false;
		}
	}

	public static bool PLAYTEST_BUILD
	{
		get
		{
			if (applicationIsQuitting)
			{
				return false;
			}
			DialogueLua.SetVariable(PLAYTEST_VARIABLE_NAME, false);
			return false;
		}
	}

	/// <summary>
	/// With ||, PLAYTEST_BUILD is read, and its Lua write runs, only when DEMO_BUILD is false.
	/// </summary>
	public static bool PLAYTEST_OR_DEMO_BUILD
	{
		get
		{
			return DEMO_BUILD || PLAYTEST_BUILD;
		}
	}

	private void OnEnable()
	{
		if (DialogueManager.Instance.isInitialized)
		{
			UpdateDatabase();
		}
		else
		{
			DialogueManager.instance.initializationComplete += UpdateDatabase;
			GameManager.OnGameLoaded += UpdateDatabase;
		}
	}

	private void UpdateDatabase()
	{
		UpdateDatabaseValue(DEMO_VARIABLE_NAME, DEMO_BUILD);
		UpdateDatabaseValue(PLAYTEST_VARIABLE_NAME, PLAYTEST_BUILD);
	}

	/// <summary>
	/// Writes only to variables already defined in the dialogue database; a missing one is logged
	/// as an error and left unset.
	/// </summary>
	private void UpdateDatabaseValue(string key, bool value)
	{
		if (!DialogueLua.DoesVariableExist(key))
		{
			Debug.LogError("Variable " + key + " does not exist. Are you sure this variable has been added to the database?");
			return;
		}
		DialogueLua.SetVariable(key, value);
	}

	private static void Quit()
	{
		if (Application.isEditor)
		{
			return;
		}

		if (PLAYTEST_BUILD)
		{
			URLHandler.OpenURLStatic();
		}
		

		AnalyticsManager.OnEndApplication();

		Debug.Log("Application quit.");
	}

	/// <summary>
	/// Runs once on load, so Quit is attached to Application.quitting even when no BuildManager is
	/// in the scene.
	/// </summary>
	[RuntimeInitializeOnLoadMethod]
	private static void RunOnStart()
	{
		Application.quitting += Quit;
	}

	protected override void OnApplicationQuit()
	{

		if (!Application.isEditor)
		{
			if (PLAYTEST_BUILD)
			{
				URLHandler.OpenURLStatic();
			}
			if (PLAYTEST_OR_DEMO_BUILD)
			{
				AnalyticsManager.OnEndApplication();
			}
		}
		
		base.OnApplicationQuit();

	}
	
	
}
