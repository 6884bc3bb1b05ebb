using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AwesomeTechnologies.VegetationStudio;
using Cinemachine;
using FMODUnity;
using Lanmevia;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Steamworks;
using Testing;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using DialogueManager = PixelCrushers.DialogueSystem.DialogueManager;
using Lake;

/// <summary>
/// IMGUI developer window. It is toggled with Shift+backquote and has tabs for locations, time,
/// narrative, graphics, quests, AI counts and input.
/// </summary>
public class DeveloperTools : MonoBehaviour
{
	private const string STATE_ENABLED = "<color=green> Enabled </color>";
	private const string STATE_DISABLED = "<color=red> Disabled </color>";
	private Rect windowRect = new Rect(0, 0, 450, 850);
	private Rect photoModeWindowRect = new Rect(1000, 0, 300, 320);
	private Vector2 oldMousePosition = Vector2.zero;
	private Vector2 currentMousePosition = new Vector2(-999, -999);
	private WindowMode Mode;
	private string windowTitle = "Debug Tools";
	private bool resizingWindow;
	private bool displayWindow;
	public static bool DisplayWindow;
	private float mouseDelta;
	private const float ResizeButtonWidth = 25;
	private const float Spacing = 10;
	public delegate void SettingsChanged();
	public static event SettingsChanged OnSettingsChanged;
	private List<Canvas> canvases = new List<Canvas>();
	private EVP.VehicleController _vehicle;
	/// <summary>
	/// Looked up lazily and fetched again whenever the cached controller has been destroyed,
	/// because Unity's null check is true for destroyed objects.
	/// </summary>
	private EVP.VehicleController Vehicle
	{
		get
		{
			if (_vehicle == null)
			{
				_vehicle = GameManager.Instance.VehicleController;
			}
			return _vehicle;
		}
	}
	
	private void UpdateMouseDelta()
	{
		currentMousePosition = Event.current.mousePosition;
		// Only the vertical delta is kept, because width follows the absolute mouse x in
		// ResizeWindow. Event.current is only valid inside OnGUI, so this must be called there.
		mouseDelta = currentMousePosition.y - oldMousePosition.y;
		oldMousePosition = currentMousePosition;
	}
	
	private void ResizeWindow()
	{
		// rawType is read so a mouse release is seen even if another control has used the event.
		if (Event.current.rawType == EventType.MouseUp)
			resizingWindow = false;

		if (resizingWindow)
		{
			// Width tracks the mouse x relative to the window's left edge, plus half the handle
			// width so the cursor stays over the handle. With x 0 and the mouse at 500, width is
			// 512.5.
			windowRect.width = Event.current.mousePosition.x - windowRect.x + ResizeButtonWidth / 2;
			// Height grows by this event's vertical mouse movement, so it relies on
			// UpdateMouseDelta having run first.
			windowRect.height += mouseDelta;
		}         
	}
	
	private void DrawWindowTabButtons()
	{
		if (GUILayout.Button("Locations"))
		{
			Mode = WindowMode.Locations;
			windowTitle = "Locations";
		}
		
		if (GUILayout.Button("Time"))
		{
			Mode = WindowMode.Time;
			windowTitle = "Time";
		}

		if (GUILayout.Button("Narrative"))
		{
			Mode = WindowMode.Narrative;
			windowTitle = "Narrative";
		}
		if (GUILayout.Button("Graphics"))
		{
			Mode = WindowMode.Graphics;
			windowTitle = "Graphics";
		}
		
		if (GUILayout.Button("Quests"))
		{
			Mode = WindowMode.Quests;
			windowTitle = "Quests";
		}
		
		if (GUILayout.Button("AI"))
		{
			Mode = WindowMode.AI;
			windowTitle = "AI (Cars & Characters)";
		}
		
		if (GUILayout.Button("Input"))
		{
			Mode = WindowMode.Input;
			windowTitle = "Input";
		}
	}

	private void DrawCharactersUI()
	{
		
	}

	private void DrawCarsUI()
	{
		
	}
	
	private void DrawCarCount()
	{
		if (AICarManager.HasInstance && AICarManager.Instance.Cars != null)
		{
			GUILayout.Label("AI Car count: " + AICarManager.Instance.Cars.Count);
		}
		else
		{
			GUILayout.Label("AI Car count: 0");			
		}
	}
	
	
	private void DrawCharacterCount()
	{
		if (AICharacterManager.HasInstance && AICharacterManager.Instance.Characters != null)
		{
			GUILayout.Label("Character count: " + AICharacterManager.Instance.Characters.Count);
		}
		else
		{
			GUILayout.Label("Character count: 0");			
		}
	}
	
	private void DrawWindow(int ID)
	{
		// The handle is a 25 by 25 square in window-local coordinates at the bottom-right corner.
		Rect ResizeRect = new Rect(windowRect.width - ResizeButtonWidth, windowRect.height - ResizeButtonWidth, ResizeButtonWidth, ResizeButtonWidth);
		
		if (Event.current.type == EventType.MouseDown)
			if (ResizeRect.Contains(Event.current.mousePosition))
				resizingWindow = true;
		
		// Vehicle must resolve through GameManager, because the speed label is read on every draw.
		GUILayout.Label("Speed: " + Vehicle.SpeedKMPH + " km/h");

		GUILayout.BeginHorizontal();
		DrawWindowTabButtons();
		GUILayout.EndHorizontal();
		
		GUILayout.Space(Spacing);
		
		// Draws the body for the selected tab. Modes without a case draw nothing.
		DrawWindow(Mode);
		
		GUI.Label(ResizeRect, "`∆");
		// Only the top 20 pixels drag the window. The 10000 width covers any window size.
		GUI.DragWindow(new Rect(0, 0, 10000, 20));
	}

	private void DrawWindow(WindowMode mode)
	{
		switch (mode)
		{
			default:
				break;
			case WindowMode.Locations:
				DrawTeleportButtons();
				break;
			case WindowMode.Graphics:
				DrawGraphicsButtons();
				break;
			case WindowMode.Time:
				DrawDaysGrid();
				break;
			case WindowMode.Narrative:
				DrawArticyButtons();
				break;
			case WindowMode.Quests:
				DrawQuestUI();
				break;
			case WindowMode.AI:
				DrawCharactersUI();
				DrawCarsUI();
				break;
			case WindowMode.Input:
				DrawInputButtons();
				break;
		}
	}
	
	private void Update()
	{
		// GetKeyUp fires once per release of the backquote key while Shift is held. Adding Ctrl
		// during a conversation ends it instead of toggling the window.
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyUp(KeyCode.BackQuote))
		{
			if (CustomDialogueManager.IsConversationActive && Input.GetKey(KeyCode.LeftControl))
			{
				EndDialogue();
			}
			else
			{
				displayWindow = !displayWindow;
			}
		}
		// The static copy is refreshed every frame so other scripts can read the window state
		// without a reference to this component.
		DisplayWindow = displayWindow;
	}

	private void OnGUI()
	{
		if (!displayWindow)
			return;
		UpdateMouseDelta();
		ResizeWindow();
		windowRect = GUILayout.Window(0, windowRect, DrawWindow, windowTitle);
	}
	
	private void ToggleUI(bool enabled)
	{
		// The flag is the inverse of the requested state: hiding UI means canvases disabled.
		isHidingUI=!enabled;

		// The canvas list is gathered once and reused. Canvases created later are not affected
		// until the list is empty again.
		if (canvases == null || canvases.Count == 0)
		{
			canvases = FindObjectsOfType<Canvas>().ToList();
		}
		
		foreach (var canvas in canvases)
		{
			canvas.enabled = enabled;
		}
	}
	
	private bool timelapse;
	private bool isHidingUI;
	
	private void DrawGraphicsButtons()
	{
		if (GUILayout.Button("Toggle photo mode [" + (PhotoModeCamera.Instance.enabled? "ON" : "OFF") + "]",GUILayout.MinHeight(35)))
		{
			PhotoModeCamera.SetState(!PhotoModeCamera.Instance.enabled);
			isHidingUI = !PhotoModeCamera.Instance.enabled;
			ToggleUI(isHidingUI);
		}
		if (PhotoModeCamera.Instance.enabled)
		{
			var bEnableControl = PhotoModeCamera.Instance.enableMovement;
			var bPlayerControl = !PhotoModeCamera.Instance.enableMovement;
			using (new GUILayout.HorizontalScope())
			{
				GUILayout.Label("Input controls the:", GUI.skin.label, GUILayout.MaxWidth(150));
				// GUILayout.Toggle returns the state after this frame's input. Comparing the old
				// value with the negated result is true only on the frame the button was clicked.
				if (bEnableControl == !GUILayout.Toggle(bEnableControl, "Camera", GUI.skin.button))
				{
					PhotoModeCamera.Instance.enableMovement = !PhotoModeCamera.Instance.enableMovement;
					PhotoModeCamera.TogglePlayerInput(!PhotoModeCamera.Instance.enableMovement);
				}
				// This is the same click test as above, run against the inverse flag. Either
				// button flips enableMovement once and hands input to whichever side no longer has
				// it.
				if (bPlayerControl == !GUILayout.Toggle(bPlayerControl, "Player/Car", GUI.skin.button))
				{
					PhotoModeCamera.Instance.enableMovement = !PhotoModeCamera.Instance.enableMovement;
					PhotoModeCamera.TogglePlayerInput(!PhotoModeCamera.Instance.enableMovement);
				}
			}
		}
		GUILayout.Label($"Main Light: {(Atmos.DirectionalLightController.MainLight != null ? Atmos.DirectionalLightController.MainLight.name : "null")}");
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			GUILayout.Label("Time", GUI.skin.box);
			var timeString = Atmos.TimeController.TimelineToTimeString(Atmos.TimeController.Instance.DayTimeline);
			GUILayout.Label($"Visual offset ({timeString})", GUI.skin.label);

			using (new GUILayout.HorizontalScope())
			{
				timelapse = GUILayout.Toggle(timelapse, new GUIContent("►"), "Button", GUILayout.Width(25), GUILayout.Height(15));
				Atmos.TimeController.Instance.DayTimeLineOffset = GUILayout.HorizontalSlider(Atmos.TimeController.Instance.DayTimeLineOffset, 0, 1);
			}

			if (Atmos.WeatherController.Instance)
			{
				using (new GUILayout.HorizontalScope())
				{
					GUILayout.Label("Weather (" + Atmos.WeatherController.Instance.timeline + ")", GUI.skin.box);
					if (GUILayout.Button("Sequencer [" + (Atmos.WeatherController.Instance.enableSequencer ? "Enabled" : "Disabled") + "]", GUILayout.MaxWidth(150)))
					{
						Atmos.WeatherController.Instance.enableSequencer = !Atmos.WeatherController.Instance.enableSequencer;
						Atmos.WeatherController.Instance.SetSequencerState(Atmos.WeatherController.Instance.enableSequencer);
					}
				}

				// Manual weather buttons appear only while the sequencer is off.
				if (!Atmos.WeatherController.Instance.enableSequencer)
				{
					using (new GUILayout.HorizontalScope(GUI.skin.box))
					{
						for (int i = 0; i < Atmos.WeatherController.Instance.settings.weatherTypes.Length; i++)
						{
							if (GUILayout.Button(Atmos.WeatherController.Instance.settings.weatherTypes[i]))
							{
								// Spacing, which is 10, is passed as the second argument to
								// TransitionToWeather.
								Atmos.WeatherController.Instance.TransitionToWeather(i, Spacing);
							}
						}
					}
				}

				using (new GUILayout.VerticalScope(GUI.skin.box))
				{
					using (new GUILayout.HorizontalScope())
					{
						GUILayout.Label(new GUIContent($"Temperature ({Atmos.WeatherController.Instance.temperature})"), GUILayout.Width(100));
						// The slider value is rounded to whole degrees within -15 to 40 and is
						// applied on every draw, not only when it changes.
						Atmos.WeatherController.Instance.SetTemperature(Mathf.RoundToInt(GUILayout.HorizontalSlider(Atmos.WeatherController.Instance.temperature, -15, 40)));
					}

					using (new GUILayout.HorizontalScope())
					{
						GUILayout.Label(new GUIContent($"Snow Accumulation ({Atmos.WeatherController.Instance.snowAccumulation})"), GUILayout.Width(140));
						// The snow value is applied on every draw, kept in the 0 to 1 range.
						Atmos.WeatherController.Instance.SetSnowAccumulation(GUILayout.HorizontalSlider((float)Atmos.WeatherController.Instance.snowAccumulation, 0, 1));
					}
				}
			}

			if (Atmos.SeasonController.Instance)
			{
				var isWinter = Atmos.SeasonController.Instance.season == Atmos.SeasonController.Season.Winter;
				var isSummer = Atmos.SeasonController.Instance.season == Atmos.SeasonController.Season.Summer;
				using (new GUILayout.VerticalScope())
				{
					GUILayout.Label("Season", GUI.skin.label);
					// Choosing a season also sets snow and temperature to match: winter gives snow
					// 1 and -1 degrees, summer gives snow 0 and 22 degrees.
					if (isWinter == !GUILayout.Toggle(isWinter, "Winter", GUI.skin.button, GUILayout.MaxWidth(100)))
					{
						Atmos.SeasonController.Instance.SetSeason(Atmos.SeasonController.Season.Winter);
						Atmos.WeatherController.Instance.SetSnowAccumulation(1f);
						Atmos.WeatherController.Instance.SetTemperature(-1);
					}
					if (isSummer == !GUILayout.Toggle(isSummer, "Summer", GUI.skin.button, GUILayout.MaxWidth(100)))
					{
						Atmos.SeasonController.Instance.SetSeason(Atmos.SeasonController.Season.Summer);
						Atmos.WeatherController.Instance.SetSnowAccumulation(0f);
						Atmos.WeatherController.Instance.SetTemperature(22);
					}
				}
			}
		}
		if (timelapse)
		{
			// Advances once per call of this draw method, which runs once per GUI event. The
			// timelapse speed therefore depends on how many GUI events occur, not on frame time.
			Atmos.TimeController.Instance.DayTimeLineOffset += 0.0001f;
		}
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			GUILayout.Label("Presets", GUI.skin.box);

			using (new GUILayout.HorizontalScope())
			{
				int currentQualityLevel = QualitySettings.GetQualityLevel();
				// Indices 0 to 3 follow the order of the project's quality levels. Each change is
				// followed by ForceSettingsUpdate so GraphicsManager picks it up.
				if (GUILayout.Button(currentQualityLevel == 0 ? "[Low]" : "Low"))
				{
					QualitySettings.SetQualityLevel(0);
					Lanmevia.Singleton<GraphicsManager>.Instance.ForceSettingsUpdate();
				}

				if (GUILayout.Button(currentQualityLevel == 1 ? "[Medium]" : "Medium"))
				{
					QualitySettings.SetQualityLevel(1);
					Lanmevia.Singleton<GraphicsManager>.Instance.ForceSettingsUpdate();
				}

				if (GUILayout.Button(currentQualityLevel == 2 ? "[High]" : "High"))
				{
					QualitySettings.SetQualityLevel(2);
					Lanmevia.Singleton<GraphicsManager>.Instance.ForceSettingsUpdate();
				}

				if (GUILayout.Button(currentQualityLevel == 3 ? "[Ultra]" : "Ultra"))
				{
					QualitySettings.SetQualityLevel(3);
					Lanmevia.Singleton<GraphicsManager>.Instance.ForceSettingsUpdate();
				}
			}
		}
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			GUILayout.Label("Setting overrides", GUI.skin.box);
			using (new GUILayout.HorizontalScope())
			{
				GUILayout.Label("Shadow distance (" + QualitySettings.shadowDistance + ")", GUI.skin.label);
				QualitySettings.shadowDistance = GUILayout.HorizontalSlider(QualitySettings.shadowDistance, 0, 1000f);
			}
			// Only the first vegetation system is read and toggled. RefreshMaterials is needed for
			// the LOD debug change to appear.
			if (VegetationStudioManager.Instance && VegetationStudioManager.Instance.VegetationSystemList.Count > 0)
			{
				using (new GUILayout.HorizontalScope())
				{
					GUILayout.Label("Debug vegetation LODs (" + VegetationStudioManager.Instance.VegetationSystemList[0].VegetationRenderSettings.ShowLODDebug + ")", GUI.skin.label);
					if (GUILayout.Button("Toggle"))
					{
						VegetationStudioManager.Instance.VegetationSystemList[0].VegetationRenderSettings.ShowLODDebug = !VegetationStudioManager.Instance.VegetationSystemList[0].VegetationRenderSettings.ShowLODDebug;
						VegetationStudioManager.Instance.VegetationSystemList[0].RefreshMaterials();
					}
				}
			}
			using (new GUILayout.HorizontalScope())
			{
				GUILayout.Label("LOD Bias (" + QualitySettings.lodBias + ")", GUI.skin.label);
				QualitySettings.lodBias = GUILayout.HorizontalSlider(QualitySettings.lodBias, 0, 3f);
			}
			using (new GUILayout.HorizontalScope())
			{
				// The label rounds to two decimals, so 2.346 shows as 2.35.
				GUILayout.Label("Streamer Range Multiplier (" + Mathf.Round(Streamer.RangeMultiplier * 100f)/100f + ")", GUI.skin.label);
				Streamer.RangeMultiplier = GUILayout.HorizontalSlider((int)Streamer.RangeMultiplier, 1, 50);
			}
			using (new GUILayout.HorizontalScope())
			{
				GUILayout.Label("Contact shadows (" + (NGSS_ContactShadows.isRendering ? "Rendering" : "Not rendering") + ")", GUI.skin.label);
				if (NGSS_ContactShadows.Instance)
				{
					NGSS_ContactShadows.Instance.enabled = GUILayout.Toggle(NGSS_ContactShadows.Instance.enabled, " Enabled", GUI.skin.toggle);
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				GUILayout.Label("LightController (" + (Atmos.LightController.Instance.enableLights ? "Enabled" : "Disabled") + ")", GUI.skin.label);
				if (Atmos.LightController.Instance)
				{
					Atmos.LightController.Instance.enableLights = GUILayout.Toggle(Atmos.LightController.Instance.enableLights, " Enabled", GUI.skin.toggle);
				}
			}
		}
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			GUILayout.Label("Weather Info", GUI.skin.box);
			using (new GUILayout.VerticalScope())
			{
				GUILayout.Label("Current Weather: " + WeatherControllerManager.CurrentWeather);
				GUILayout.Label("Ambience Region: " + AudioControllerFMOD.AmbienceRegion);
				GUILayout.Label("Audio Wind Value: " + AudioControllerFMOD.windValue.ToString("N2"));
			}
		}
		if (GUILayout.Button((isHidingUI ? "Show" : "Hide") + " UI"))
		{
			ToggleUI(isHidingUI);
		}

		GUILayout.Space(15);
		
		if (GUILayout.Button("Get Test Achievement"))
		{
			FindObjectOfType<Achievements>().SetAchievement(Achievements.TriggerAchievement.FindChurch);
		}
		
		if (GUILayout.Button("Increase Bridge Stat by 1"))
		{
			FindObjectOfType<Achievements>().IncrementStat(Achievements.StatAchievement.BRIDGE_CROSS, 1);
		}

		if (GUILayout.Button("Clear All Steam Stats & Achievements"))
		{
			FindObjectOfType<Achievements>().ResetAllStatsAndAchievements();
		}
	}

	private void DrawPhotoModeValues(int id)
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			GUILayout.Label("Scroll = Field of view\nCTRL+Scroll = Move speed\nALT+Scroll = Look Speed", GUI.skin.label);
		}
		GUILayout.Label("Move speed (" + PhotoModeCamera.Instance.moveSpeed + ")", GUI.skin.label);
		GUILayout.Label("Look speed (" + PhotoModeCamera.Instance.lookSpeed + ")", GUI.skin.label);
		PhotoModeCamera.Instance.dofEnabled = GUILayout.Toggle(PhotoModeCamera.Instance.dofEnabled, "Depth of Field override (" + (PhotoModeCamera.Instance.dofEnabled ? "On" : "Off") + ")", "Button");
		if (PhotoModeCamera.Instance.dofEnabled)
		{
			using (new GUILayout.VerticalScope(GUI.skin.box))
			{
				GUILayout.Label("CTRL+Left Click = Auto focus\nCTRL+[] = Focus distance\nALT+[] = Focal length\nCTRL+ALT+[] = Focus area size", GUI.skin.label);
			}
			using (new GUILayout.HorizontalScope())
			{	
				GUILayout.Label("Focus dist (" + PhotoModeCamera.Instance.dofFocusDist + ")", GUI.skin.label, GUILayout.Width(150));
				PhotoModeCamera.Instance.dofFocusDist = GUILayout.HorizontalSlider(PhotoModeCamera.Instance.dofFocusDist, 0.1f, 100);
			}
			using (new GUILayout.HorizontalScope())
			{
				GUILayout.Label("Focal length (" + PhotoModeCamera.Instance.dofFocalLength + ")", GUI.skin.label, GUILayout.Width(150));
				PhotoModeCamera.Instance.dofFocalLength = GUILayout.HorizontalSlider(PhotoModeCamera.Instance.dofFocalLength, 18f, 300f);
			}
			using (new GUILayout.HorizontalScope())
			{
				GUILayout.Label("Focus area size (" + PhotoModeCamera.Instance.dofApertureSize + ")", GUI.skin.label, GUILayout.Width(150));
				PhotoModeCamera.Instance.dofApertureSize = GUILayout.HorizontalSlider(PhotoModeCamera.Instance.dofApertureSize, 1.4f, 32);
			}
		}

	}

	/// <summary>
	/// Display various input info for debugging such as joystick names, input names and if the controller should use PS or Xbox input icons
	/// </summary>
	private void DrawInputButtons()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			// The text is rebuilt on every draw. Each joystick name is followed by a comma and a
			// newline.
			System.String inputInfo = "Last input type: " + Lanmevia.Singleton<InputManager>.Instance.PlayerInput.RebindingActions.LastInputType + "\n";
			inputInfo += "Controller type: ";
			inputInfo += LakeExtensions.GetControllerType();
			inputInfo += "\n";
			inputInfo += "Device style: " + InControl.InputManager.ActiveDevice.DeviceStyle;
			inputInfo += "\n";
			inputInfo += "Joystick names: \n";
			// List all joystick names
			foreach (var name in Input.GetJoystickNames())
			{
				inputInfo += name + ",\n";
			}
			GUILayout.BeginVertical();
			GUILayout.Label(inputInfo);
			GUILayout.EndVertical();
			GUILayout.Space(Spacing);
		}
	}
	
	private void OnEnable()
	{
		// Subscribed here and removed in OnDisable so a disabled instance does not keep refreshing
		// teleports.
		SceneManager.sceneLoaded += OnSceneLoaded;
		VerifyRequiredComponents();
	}

	public void VerifyRequiredComponents()
	{
		// Adds AutoSelectResponse to the dialogue manager object at most once. After the flag is
		// set, later calls, including those after scene loads, do nothing.
		if (DialogueManager.instance != null && !HasAutoSelectComponent)
		{
			if (DialogueManager.instance.gameObject.GetComponent<AutoSelectResponse>() == null)
			{
				DialogueManager.instance.gameObject.AddComponent<AutoSelectResponse>();
			}
			HasAutoSelectComponent = true;
		}
	}

	private bool HasAutoSelectComponent;
	private const float MIN_WIDTH = 705;
	private bool useEscapeToSkipDialogueLine;
	public const KeyCode DialogueSkipKeyDisabled = KeyCode.None;
	public const string RESET_DIALOGUE_KEY = "End of Workday Resets";

	private void OnDisable()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}

	private void OnSceneLoaded(Scene arg0, LoadSceneMode arg1)
	{
		// Teleports are gathered again after each scene load because the previous scene's objects
		// are gone.
		FindTeleports();
		VerifyRequiredComponents();
	}

	private List<PlayerTeleport> triggers = new();
	private void DrawTeleportButtons()
	{
		if (GUILayout.Button(StreamingBenchmarker.Instance ? "Close" : "Open streaming benchmark"))
		{
			if (!StreamingBenchmarker.Instance)
				StreamingBenchmarker.Open();

			else
				StreamingBenchmarker.Close();
		}
		
		GUILayout.Space(Spacing);

		if (GameManager.Instance.MailtruckStaticTeleportPosition != null && PlayerManager.Instance.PlayerController.gameObject.activeInHierarchy)
		{
			if (GUILayout.Button("Enter Mail Truck"))
			{
				if (GameManager.Instance.ActiveWorldTransition != null)
				{
					PlayerManager.IsInteracting = false;
					GameManager.Instance.ActiveWorldTransition.GetComponent<WorldTransition>().TransitionToVehicle(null, true);
					UserInterfaceManager.Instance.Hide();
				}
			}

			if (GUILayout.Button("Next to Mail Truck"))
			{
				PlayerManager.Instance.PlayerController.transform.position =
					GameManager.Instance.MailtruckStaticTeleportPosition.transform.position;
			}
		}

		if (triggers.Count > 0)
		{
			if (GUILayout.Button("Preload all teleports"))
			{
				// Fade to black first, then leave any active world transition, preload every
				// teleport and fade back in over 0.6 seconds once all are done.
				CameraManager.Instance.CameraFadeToBlack(() =>
				{
					if (GameManager.Instance.ActiveWorldTransition != null)
					{
						PlayerManager.IsInteracting = false;
						GameManager.Instance.ActiveWorldTransition.GetComponent<WorldTransition>()
						           .TransitionToVehicle(null, false);
						UserInterfaceManager.Instance.Hide();
					}

			
					// Passes a copy because FindTeleports clears and replaces the list on scene
					// load, which could happen while this coroutine is still iterating.
					StartCoroutine(PreloadTeleports(new List<PlayerTeleport>(triggers), () =>
					{
						CameraManager.Instance.CameraFadeFromBlack(0.6f);
					}));
				});
			}
			
			foreach (var t in triggers)
			{
				if (t != null)
				{
					// The button text drops the " (teleport)" suffix and splits camel case, so
					// "OldMill (teleport)" reads "Old Mill".
					if (GUILayout.Button(t.name.Replace(" (teleport)", string.Empty).SplitCamelCase() ?? ""))
					{
						// A preloaded teleport is forced directly. Otherwise the regular Teleport
						// path runs with both flags on.
						if (t.wasTeleportPreloaded)
						{
							t.ForceTeleport(false, false, true);
						}
						else
						{
							t.Teleport(true, true);
						}
						OnPlayerTeleported?.Invoke();
					}
				}
			}
			
		}
	}

	public static event PlayerTeleported OnPlayerTeleported;
	public delegate void PlayerTeleported();

	private void FindTeleports()
	{
		triggers.Clear();
		// OrderBy with an identity key uses the default comparer on PlayerTeleport. If that type
		// is not comparable, this throws when the list is materialised.
		triggers = FindObjectsOfType<PlayerTeleport>().OrderBy(x => x).ToList();
	}

	/// <summary>
	/// Preloads teleports one at a time in list order, skipping destroyed entries, then invokes the
	/// callback after a final delay.
	/// </summary>
	internal static IEnumerator PreloadTeleports(List<PlayerTeleport> teleports, Action callback)
	{
		foreach (var t in teleports)
		{
			if (t != null)
			{
				Debug.Log("Preloading teleport: " + t.name);
				t.PreloadTeleport();
				// Yielding one frame lets PreloadTeleport start before the flag is polled. The
				// wait then holds until that teleport reports it is preloaded.
				yield return null;
				// If a teleport's flag stays false, the coroutine waits here indefinitely and the
				// callback is not reached.
				yield return new WaitUntil(() => t.wasTeleportPreloaded);
			}
		}
		// Uses realtime so the wait still elapses when timeScale is zero.
		yield return new WaitForSecondsRealtime(UILoadingStreamer.WaitTime);
		callback?.Invoke();
	}

	/// <summary>
	/// The name of the player character. Should be either Meredith or Thomas
	/// </summary>
	private string PLAYER_NAME
	{
		get
		{
			// Any campaign other than the two listed uses the Classic player name.
			switch (GameManager.CurrentCampaign)
			{
				case Campaign.Classic:
					return "Meredith Weiss";
				case Campaign.SeasonsGreetings:
					return "Thomas Weiss";
				default:
					return "Meredith Weiss";
			}
		}
	}

	private void DrawArticyButtons()
	{
		DrawButtonsShared();
		// Shared dialogue toggles are drawn for every campaign. Unknown campaigns get the Classic
		// buttons.
		switch (GameManager.CurrentCampaign)
		{
			case Campaign.Classic:
				DrawNarrativeButtonsClassic();
				break;
			case Campaign.SeasonsGreetings:
				DrawNarrativeButtonsSegr();
				break;
			default:
				DrawNarrativeButtonsClassic();
				break;
		}
	}

	/// <summary>
	/// Draw the dialogue setting buttons, which are common to all campaigns
	/// </summary>
	private void DrawButtonsShared()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			DrawAutoPlayDialogueSwitchToggle();
			DrawAutoSelectDialogueToggle();
			DrawAutoSkipDialogueToggle();
		}
	}

	private void DrawNarrativeButtonsClassic()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			DrawGameStateDemo();
			DrawGameStatePlaytest();
			DrawButtonsClassicMeredith();
			DrawButtonsClassicAngie();
			DrawButtonsClassicRobert();
			DrawButtonsClassicKay();
			DrawButtonsClassicLori();
			DrawButtonsClassicMickeyJune();
			DrawButtonsClassicBurt();
		}
	}
	
	private void DrawAutoPlayDialogueSwitchToggle()
	{
		if (PlayerManager.Instance != null && PlayerManager.Instance.PlayerController != null)
		{
			PlayerManager.Instance.PlayerController.AutoPlayDialogueSwitch = GUILayout.Toggle(
				PlayerManager.Instance.PlayerController.AutoPlayDialogueSwitch,
				"Enable dialogue auto play feature", "Button");
		}
	}
	
	private void DrawAutoSelectDialogueToggle()
	{
		if (PlayerManager.Instance != null && PlayerManager.Instance.PlayerController != null)
		{
			PlayerManager.Instance.PlayerController.AutoSelectResponseDialogue = GUILayout.Toggle(
				PlayerManager.Instance.PlayerController.AutoSelectResponseDialogue,
				"Enable dialogue auto select response", "Button");
		}
	}
	
	private void DrawAutoSkipDialogueToggle()
	{
		if (PlayerManager.Instance != null && PlayerManager.Instance.PlayerController != null)
		{
			PlayerManager.Instance.PlayerController.AutoSkipDialogue = GUILayout.Toggle(
				PlayerManager.Instance.PlayerController.AutoSkipDialogue,
				"Enable dialogue auto skip", "Button");
		}
	}

	private void DrawNarrativeButtonsSegr()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			DrawButtonsSegrAngie();
			DrawButtonsSegrBeth();
			DrawButtonsSegrFrank();
			DrawButtonsSegrGabe();
			DrawButtonsSegrIlsa();
			DrawButtonsSegrLori();
			DrawButtonsSegrMaureen();
			DrawButtonsSegrNancy();
			DrawButtonsSegrRobert();
			DrawButtonsSegrThomas();
		}
	}

	private void DrawGameStateDemo()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				// A Lua boolean is shown as index 0 (False) or 1 (True). Only a click that changes
				// the selection changes what is written, though the value is written back on every
				// draw.
				int selGridInt = DialogueLua.GetVariable("GameState.Demo").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Gamestate Demo:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("GameState.Demo", false);
						break;
					case 1:
						DialogueLua.SetVariable("GameState.Demo", true);
						break;
				}
			}
		}
	}
	
	private void DrawGameStatePlaytest()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("GameState.Playtest").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Gamestate Playtest:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("GameState.Playtest", false);
						break;
					case 1:
						DialogueLua.SetVariable("GameState.Playtest", true);
						break;
				}
			}
		}
	}
	
	private void DrawButtonsClassicMeredith()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				// The outfit index is read from CharacterManager and must line up with the three
				// labels: 0 mail carrier, 1 casual, 2 casual with jacket.
				int selGridInt = CharacterManager.Instance.GetCharacterModelIndex(PLAYER_NAME);
				string[] selStrings = { "Mail Carrier", "Casual", "Casual With Jacket" };
				GUILayout.Label("Meredith Outfit:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 3, GUI.skin.button))
				{
					case 0:
						CharacterManager.Instance.SetCharacterModel(PLAYER_NAME, 0);
						break;
					case 1:
						CharacterManager.Instance.SetCharacterModel(PLAYER_NAME, 1);
						break;
					case 2:
						CharacterManager.Instance.SetCharacterModel(PLAYER_NAME, 2);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("MeredithWeiss.HasPhotoCamera").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Meredith Has Photo Camera:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("MeredithWeiss.HasPhotoCamera", false);
						break;
					case 1:
						DialogueLua.SetVariable("MeredithWeiss.HasPhotoCamera", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("MeredithWeiss.GotFishingRodFromBurt").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Meredith Got Fishing Rod From Burt:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("MeredithWeiss.GotFishingRodFromBurt", false);
						break;
					case 1:
						DialogueLua.SetVariable("MeredithWeiss.GotFishingRodFromBurt", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				// The integer variable is used directly as the grid index and written back every
				// draw, so its meaningful range is 0 to 2 here.
				int selGridInt = DialogueLua.GetVariable("MeredithWeiss.RV").asInt;
				string[] selStrings = { "0", "1", "2" };
				GUILayout.Label("Meredith RV:");
				DialogueLua.SetVariable("MeredithWeiss.RV", GUILayout.SelectionGrid(selGridInt, selStrings, 3, GUI.skin.button));
			}
			
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("MeredithWeiss.FinalChoice").asInt;
				string[] selStrings = { "0", "1", "2" };
				GUILayout.Label("Meredith Final Choice:");
				DialogueLua.SetVariable("MeredithWeiss.FinalChoice", GUILayout.SelectionGrid(selGridInt, selStrings, 3, GUI.skin.button));
			}
		}
	}

	private void DrawButtonsClassicAngie()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("AngieEastman.Romance").asInt;
				// Romance is shown as a single row of eight choices, 0 to 7.
				string[] selStrings = { "0", "1", "2", "3", "4", "5", "6", "7" };
				GUILayout.Label("Angie Romance:");
				DialogueLua.SetVariable("AngieEastman.Romance", GUILayout.SelectionGrid(selGridInt, selStrings, 8, GUI.skin.button));
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("AngieEastman.WatchPostmanMovie").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Angie Watch Postman Movie:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("AngieEastman.WatchPostmanMovie", false);
						break;
					case 1:
						DialogueLua.SetVariable("AngieEastman.WatchPostmanMovie", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("AngieEastman.AgreedToPlanMeeting").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Angie Agreed To Plan Meeting:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("AngieEastman.AgreedToPlanMeeting", false);
						break;
					case 1:
						DialogueLua.SetVariable("AngieEastman.AgreedToPlanMeeting", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("AngieEastman.AgreedToDeliverMovieBoxes").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Angie Agreed to delivering movie boxes:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("AngieEastman.AgreedToDeliverMovieBoxes", false);
						break;
					case 1:
						DialogueLua.SetVariable("AngieEastman.AgreedToDeliverMovieBoxes", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("AngieEastman.MovieDeliveryLori").asInt;
				string[] selStrings = { "0", "1", "2", "3" };
				GUILayout.Label("Angie Movie delivery Lori:", GUI.skin.label);
				DialogueLua.SetVariable("AngieEastman.MovieDeliveryLori", GUILayout.SelectionGrid(selGridInt, selStrings, 4, GUI.skin.button));
			}
			
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("AngieEastman.MovieDeliveryBurt").asInt;
				string[] selStrings = { "0", "1", "2", "3" };
				GUILayout.Label("Angie Movie delivery Burt:", GUI.skin.label);
				DialogueLua.SetVariable("AngieEastman.MovieDeliveryBurt", GUILayout.SelectionGrid(selGridInt, selStrings, 4, GUI.skin.button));
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("AngieEastman.AgreedToMovieDate").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Angie Agreed To Movie Date:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("AngieEastman.AgreedToMovieDate", false);
						break;
					case 1:
						DialogueLua.SetVariable("AngieEastman.AgreedToMovieDate", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("AngieEastman.MovieDateKiss").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Angie Movie Date Kiss:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("AngieEastman.MovieDateKiss", false);
						break;
					case 1:
						DialogueLua.SetVariable("AngieEastman.MovieDateKiss", true);
						break;
				}
			}
		}
	}

	private void DrawButtonsClassicRobert()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("RobertHarris.Romance").asInt;
				string[] selStrings = { "0", "1", "2", "3", "4", "5", "6", "7" };
				GUILayout.Label("Robert Romance:");
				DialogueLua.SetVariable("RobertHarris.Romance", GUILayout.SelectionGrid(selGridInt, selStrings, 8, GUI.skin.button));
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("RobertHarris.MeetingAboutPaperwork").asInt;
				string[] selStrings = { "0", "1", "2" };
				GUILayout.Label("Robert Meeting about paperwork:");
				DialogueLua.SetVariable("RobertHarris.MeetingAboutPaperwork", GUILayout.SelectionGrid(selGridInt, selStrings, 3, GUI.skin.button));
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("RobertHarris.AgreedToRecordingSession").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Robert Agreed to Recording Session:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("RobertHarris.AgreedToRecordingSession", false);
						break;
					case 1:
						DialogueLua.SetVariable("RobertHarris.AgreedToRecordingSession", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("RobertHarris.AgreedToDinner").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Robert Agreed to dinner:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("RobertHarris.AgreedToDinner", false);
						break;
					case 1:
						DialogueLua.SetVariable("RobertHarris.AgreedToDinner", true);
						break;
				}
			}
		}
	}

	private void DrawButtonsClassicKay()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("KayEvans.Friendship").asInt;
				string[] selStrings = { "0", "1", "2" };
				GUILayout.Label("Kay Friendship:");
				DialogueLua.SetVariable("KayEvans.Friendship", GUILayout.SelectionGrid(selGridInt, selStrings, 3, GUI.skin.button));
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("KayEvans.InvitedToStompingGround").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Kay Invited To Stomping Ground:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("KayEvans.InvitedToStompingGround", false);
						break;
					case 1:
						DialogueLua.SetVariable("KayEvans.InvitedToStompingGround", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("KayEvans.AgreedToStompingGround").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Kay Agreed To Stomping Ground:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("KayEvans.AgreedToStompingGround", false);
						break;
					case 1:
						DialogueLua.SetVariable("KayEvans.AgreedToStompingGround", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("KayEvans.BeenToStompingGround").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Kay Been To Stomping Ground:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("KayEvans.BeenToStompingGround", false);
						break;
					case 1:
						DialogueLua.SetVariable("KayEvans.BeenToStompingGround", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("KayEvans.AgreedToBabySitting").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Kay Agreed To Baby Sitting:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("KayEvans.AgreedToBabySitting", false);
						break;
					case 1:
						DialogueLua.SetVariable("KayEvans.AgreedToBabySitting", true);
						break;
				}
			}
		}
	}

	private void DrawButtonsClassicLori()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("LoriYoung.InvitedSundayEvent").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Lori Invited sunday event:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("LoriYoung.InvitedSundayEvent", false);
						break;
					case 1:
						DialogueLua.SetVariable("LoriYoung.InvitedSundayEvent", true);
						break;
				}
			}
		}
	}

	private void DrawButtonsClassicMickeyJune()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("MickeyAndJune.AgreedToCampingTrip").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Mickey And June Agreed To Camping Trip:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("MickeyAndJune.AgreedToCampingTrip", false);
						break;
					case 1:
						DialogueLua.SetVariable("MickeyAndJune.AgreedToCampingTrip", true);
						break;
				}
			}
		}
	}

	private void DrawButtonsClassicBurt()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("BurtMackey.GoingOnABoatTrip").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Burt Going On A Boat Trip:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("BurtMackey.GoingOnABoatTrip", false);
						break;
					case 1:
						DialogueLua.SetVariable("BurtMackey.GoingOnABoatTrip", true);
						break;
				}
			}
		}
	}

	#region Campaign 2 NPC's
	private void DrawButtonsSegrAngie()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("AngieEastman.InvitedToChristmasDinner").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Angie Invited to Christmas Dinner:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("AngieEastman.InvitedToChristmasDinner", false);
						break;
					case 1:
						DialogueLua.SetVariable("AngieEastman.InvitedToChristmasDinner", true);
						break;
				}
			}
		}
	}

	private void DrawButtonsSegrBeth()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("BethParker.DiscussedGlaucoma").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Beth Discussed Glaucoma:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("BethParker.DiscussedGlaucoma", false);
						break;
					case 1:
						DialogueLua.SetVariable("BethParker.DiscussedGlaucoma", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("BethParker.InvitedToChristmasDinner").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Beth Invited to Christmas Dinner:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("BethParker.InvitedToChristmasDinner", false);
						break;
					case 1:
						DialogueLua.SetVariable("BethParker.InvitedToChristmasDinner", true);
						break;
				}
			}
		}
	}

	private void DrawButtonsSegrFrank()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("FrankColeman.InvitedToChristmasDinner").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Frank Invited to Christmas Dinner:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("FrankColeman.InvitedToChristmasDinner", false);
						break;
					case 1:
						DialogueLua.SetVariable("FrankColeman.InvitedToChristmasDinner", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("FrankColeman.Meeting2WasDuringTheWorkday").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Frank Meeting 2 Was During Workday:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("FrankColeman.Meeting2WasDuringTheWorkday", false);
						break;
					case 1:
						DialogueLua.SetVariable("FrankColeman.Meeting2WasDuringTheWorkday", true);
						break;
				}
			}
		}
	}

	private void DrawButtonsSegrLori()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("LoriYoung.IsPlayingGhostblasters").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Lori Is Playing Ghostblasters:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("LoriYoung.IsPlayingGhostblasters", false);
						break;
					case 1:
						DialogueLua.SetVariable("LoriYoung.IsPlayingGhostblasters", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("LoriYoung.PlayedGhostblastersTogether").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Lori Played Ghostblasters Together:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("LoriYoung.PlayedGhostblastersTogether", false);
						break;
					case 1:
						DialogueLua.SetVariable("LoriYoung.PlayedGhostblastersTogether", true);
						break;
				}
			}
		}
	}

	private void DrawButtonsSegrMaureen()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("MaureenHennesy.AdvisedToTakeSnacks").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Maureen Advised To Take Snacks:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("MaureenHennesy.AdvisedToTakeSnacks", false);
						break;
					case 1:
						DialogueLua.SetVariable("MaureenHennesy.AdvisedToTakeSnacks", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("MaureenHennesy.GivenAdvice").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Maureen Given Advice:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("MaureenHennesy.GivenAdvice", false);
						break;
					case 1:
						DialogueLua.SetVariable("MaureenHennesy.GivenAdvice", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("MaureenHennesy.HungUpThePhone").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Maureen Hung Up The Phone:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("MaureenHennesy.HungUpThePhone", false);
						break;
					case 1:
						DialogueLua.SetVariable("MaureenHennesy.HungUpThePhone", true);
						break;
				}
			}
		}
	}

	private void DrawButtonsSegrNancy()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("NancyCarlisle.AcceptedSnackBox").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Nancy Accepted Snack Box:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("NancyCarlisle.AcceptedSnackBox", false);
						break;
					case 1:
						DialogueLua.SetVariable("NancyCarlisle.AcceptedSnackBox", true);
						break;
				}
			}

			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("NancyCarlisle.DiscussedSnackBox").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Nancy Discussed Snack Box:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("NancyCarlisle.DiscussedSnackBox", false);
						break;
					case 1:
						DialogueLua.SetVariable("NancyCarlisle.DiscussedSnackBox", true);
						break;
				}
			}
		}
	}

	private void DrawButtonsSegrRobert()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("RobertHarris.AgreedToFishingTrip").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Robert Agreed To Fishing Trip:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("RobertHarris.AgreedToFishingTrip", false);
						break;
					case 1:
						DialogueLua.SetVariable("RobertHarris.AgreedToFishingTrip", true);
						break;
				}
			}
		}
	}

	private void DrawButtonsSegrThomas()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				// Only indices 0 and 1 are offered.
				int selGridInt = DialogueLua.GetVariable("ThomasWeiss.FinalQuoteIndex").asInt;
				string[] selStrings = { "0", "1" };
				GUILayout.Label("Thomas Final Quote Index:");
				DialogueLua.SetVariable("ThomasWeiss.FinalQuoteIndex", GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button));
			}
		}
	}

	private void DrawButtonsSegrIlsa()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("IlsaRichter.ChosenMovie").asInt;
				string[] selStrings = { "0", "1", "2" };
				GUILayout.Label("Ilsa Chosen Movie:");
				DialogueLua.SetVariable("IlsaRichter.ChosenMovie", GUILayout.SelectionGrid(selGridInt, selStrings, 3, GUI.skin.button));
			}
		}
	}

	private void DrawButtonsSegrGabe()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			using (new GUILayout.HorizontalScope())
			{
				int selGridInt = DialogueLua.GetVariable("GabeSerrano.RomanceWithIlsa").asBool ? 1 : 0;
				string[] selStrings = { "False", "True" };
				GUILayout.Label("Gabe Romance With Ilsa:", GUI.skin.label);
				switch (GUILayout.SelectionGrid(selGridInt, selStrings, 2, GUI.skin.button))
				{
					case 0:
						DialogueLua.SetVariable("GabeSerrano.RomanceWithIlsa", false);
						break;
					case 1:
						DialogueLua.SetVariable("GabeSerrano.RomanceWithIlsa", true);
						break;
				}
			}
		}
	}
	#endregion
	
	private void DrawQuestUI()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			// The quest tab widens the window to at least 705 so each state toolbar fits on one
			// row. The width is left widened afterwards.
			if (windowRect.width < MIN_WIDTH)
			{
				windowRect.width = MIN_WIDTH;
			}

			//for each quest...
			foreach (PixelCrushers.DialogueSystem.Item quest in DialogueManager.instance.initialDatabase.items)
			{
				//get the current quest state...
				QuestState state = QuestLog.GetQuestState(quest.Name);

				//the horizontal layout starts now...
				GUILayout.BeginHorizontal();
				string questStateColorCodeString = QuestStateColorCode(state);
				GUILayout.Label(
					//with the title as a bold label...
					String.Format("<b>{0}:</b><i>{1}{2}</color></i>\t",
					quest.Name, questStateColorCodeString, state));
				GUILayout.FlexibleSpace();


				//display the current state and get the new state
				int oldQuestState = QuestStateToInt(state);
				// This stays at -1 when the state has no toolbar index. It then equals
				// oldQuestState (also -1), so the quest is not written for unsupported states.
				int newQuestState = -1;
				if ((int)state >= 0)
				{
					// The toolbar index must follow the same order as QuestButtonContent,
					// QuestStateToInt and IntToQuestState. Reordering any one of them alone sets
					// the wrong state.
					newQuestState = GUILayout.Toolbar(oldQuestState, QuestButtonContent);
				}
				else
				{
					Debug.LogError("Quest state: (" + state + ") is not supported.");
				}
				if (newQuestState != oldQuestState)
				{
					oldQuestState = newQuestState;
					QuestState newState = (IntToQuestState(newQuestState));
					QuestLog.SetQuestState(quest.Name, newState);
				}

				GUILayout.EndHorizontal();
				//the horizontal layout ends now...
			}
		}
	}

	/// <summary>
	/// Returns only the opening tag. The caller's format string closes it with &lt;/color&gt;.
	/// </summary>
	private string QuestStateColorCode(QuestState state)
	{
		switch (state)
		{
			case QuestState.Unassigned: //cyan
				return "<color=cyan>";
			case QuestState.Active: //yellow
				return "<color=yellow>";
			case QuestState.Success: //green
				return "<color=green>";
			case QuestState.Failure: //red
				return "<color=red>";
			default: //white
				return "<color=white>";
		}
	}

	/// <summary>
	/// Maps to the toolbar index. -1 marks a state the toolbar cannot show.
	/// </summary>
	private int QuestStateToInt(QuestState state)
	{
		switch (state)
		{
			case QuestState.Unassigned:
				return 0;
			case QuestState.Active:
				return 1;
			case QuestState.Success:
				return 2;
			case QuestState.Failure:
				return 3;
			default:
				return -1;
		}
	}

	/// <summary>
	/// Any index outside 0 to 3 falls back to Unassigned.
	/// </summary>
	private QuestState IntToQuestState(int selection)
	{
		switch (selection)
		{
			case 0:
				return QuestState.Unassigned;
			case 1:
				return QuestState.Active;
			case 2:
				return QuestState.Success;
			case 3:
				return QuestState.Failure;
			default:
				return QuestState.Unassigned;
		}
	}

	/// <summary>
	/// Order is index 0 to 3 and must match QuestStateToInt and IntToQuestState.
	/// </summary>
	GUIContent[] QuestButtonContent = {
		new GUIContent("Unassigned"),
		new GUIContent("Active"),
		new GUIContent("Success"),
		new GUIContent("Failure")};
	
	/// <summary>
	/// Gets the player agenda from the current scene
	/// </summary>
	public PlayerAgenda Agenda
	{
		get
		{
			// Cached after the first successful scene search. If the agenda is destroyed, the next
			// access searches again.
			if(_agenda == null) 
			{
				_agenda = FindObjectOfType<PlayerAgenda>();
			}
			return _agenda;
		}
	}
	private PlayerAgenda _agenda;
	
	
	private void DrawDaysGrid()
	{
		DrawTimeButtons();
		
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			var culture = new CultureInfo("en-US");
			// The month of the first day of the first week. Agenda.Weeks and its first week's Days
			// must be non-empty, or this indexing throws.
			var month = Agenda.Weeks[0].Days[0].Date.ToString("MMMM", culture);
			var oldMonth = string.Empty;
			
			foreach (var w in Agenda.Weeks)
			{
				// Re-enables GUI before the month label, because the last day of the previous week
				// may have left it disabled.
				GUI.enabled = true;
			
				// draw the month for the week start if it's different from the last drawn month
				month = w.Days[0].Date.ToString("MMMM", culture);
				// A month label is drawn only when a week starts in a different month from the
				// last label.
				if (month != oldMonth)
				{
					GUILayout.Label(month);
					oldMonth = month;
				}
			
				using (new GUILayout.HorizontalScope(GUI.skin.box))
				{
					foreach (var d in w.Days)
					{
						switch(GameManager.CurrentCampaign)
						{
							case Campaign.Classic:
								// Days outside the campaign's playable range are drawn disabled.
								// Both bounds are exclusive, so the boundary dates cannot be
								// picked.
								GUI.enabled = d.Date > new DateTime(1986, 9, 1) && d.Date < new DateTime(1986, 9, 16);
								break;
							case Campaign.SeasonsGreetings:
								GUI.enabled = d.Date > new DateTime(1985, 12, 22) && d.Date < new DateTime(1986, 1, 2);
								break;
							default:
								GUI.enabled = d.Date > new DateTime(1986, 9, 1) && d.Date < new DateTime(1986, 9, 16);
								break;
						}
						if (GUILayout.Button(d.Date.Day.ToString(), GUILayout.MinWidth(50))) {
							SkipToDay(d.Date);
						}
					}
				}
			}
		}
		// Restore GUI.enabled so the controls below stay clickable after the days grid.
		GUI.enabled = true;
		
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			if (GUILayout.Button("Deliver All Mail"))
			{
				DeliverAllMail();
			}
			
			if (GUILayout.Button("End Workday"))
			{
				// Mail is delivered and any transition UI hidden before the conversation stops,
				// then the scene's CompleteDayInteractable is told to end the day.
				DeliverAllMail();
				if (GameManager.Instance.ActiveWorldTransition != null)
				{
					PlayerManager.IsInteracting = false;
					UserInterfaceManager.Instance.Hide();
				}
				DialogueManager.Instance.StopConversation();
				FindObjectOfType<CompleteDayInteractable>().SetEndDay();
			}

			if (GUILayout.Button("Jump to next Day"))
			{
				// Build midnight of the current game date and add one day. AddDays rolls over
				// month and year ends, so 30 September becomes 1 October.
				SkipToDay(new DateTime(TimeManager.Instance.Timer.GameTime.Year, TimeManager.Instance.Timer.GameTime.Month, TimeManager.Instance.Timer.GameTime.Day).AddDays(1));
			}

			if (DialogueManager.HasInstance)
			{
				// The preference is reread on every draw, so changes made elsewhere show here. It
				// is written back only when the toggle actually changes.
				useEscapeToSkipDialogueLine = PlayerPrefs.GetInt("SkipDialogueButton", 0) == 1;
				var prev = useEscapeToSkipDialogueLine;
				useEscapeToSkipDialogueLine = GUILayout.Toggle(useEscapeToSkipDialogueLine, "Use F To Skip Dialogue Line", "Button");
				if (useEscapeToSkipDialogueLine != prev)
				{
					PlayerPrefs.SetInt("SkipDialogueButton", useEscapeToSkipDialogueLine ? 1 : 0);
					// Other listeners are notified by key after the preference is saved.
					SetPlayerPrefs.InvokeOnSettingsChanged("SkipDialogueButton");
				}

				// The cancel input goes through InControl only while the option is on and no photo
				// is being selected. The keyboard key is cleared to KeyCode.None on every draw.
				DialogueManager.instance.displaySettings.inputSettings.cancel.useInControlSupport = useEscapeToSkipDialogueLine && !SelectPhotoDialogue.IsSelectingPhoto;
				DialogueManager.Instance.displaySettings.inputSettings.cancel.input = Lanmevia.Singleton<InputManager>.Instance.PlayerInput.DialogPlayerActions.SkipDialogueLine;
				DialogueManager.Instance.displaySettings.inputSettings.cancel.key = DialogueSkipKeyDisabled;
			}
			
			if (GUILayout.Button("End Dialogue"))
			{
				EndDialogue();
			}
			
			if (GUILayout.Button("Open Steam Overlay"))
			{
				// Opens the Steam overlay on the friends page and needs Steamworks to be
				// initialised.
				SteamFriends.ActivateGameOverlay("friends");
			}
			
			if (GUILayout.Button("Skip prologue"))
			{
				DialogueManager.Instance.StopConversation();
				// The current conversation is stopped before the intro is started so the two do
				// not overlap.
				GameManager.Instance.StartIntroArticy();
			}

			using (new GUILayout.HorizontalScope())
			{
				GUILayout.Label(new GUIContent("Auto Pilot Speed Modifier:"), GUILayout.Width(150));
				// Speed multiplier range is 0 to 1. At 0 the autopilot follows at zero speed.
				AutoPilotManager.Instance.AutoPilotScript.FollowSpeedMultiplier = GUILayout.HorizontalSlider(AutoPilotManager.Instance.AutoPilotScript.FollowSpeedMultiplier, 0, 1);
			}
		}
	}

	private void DrawTimeButtons()
	{
		using (new GUILayout.VerticalScope(GUI.skin.box))
		{
			// Converts the 24-hour clock for display. Hours 13 to 23 lose 12, so 14:05 shows as
			// "2:05 PM" and 12:30 as "12:30 PM".
			string timeString = (Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.Hour < 13? (Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.Hour) : Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.Hour - 12).ToString() + ":";                                
			// Pads minutes below 10 with a leading zero, so 7 minutes shows as "07".
			timeString += (Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.Minute < 10 ? "0" : "") + Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.Minute;                                
			timeString += " " + (Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.Hour < 12 ? "AM" : "PM");
			GUILayout.Box("Time: " + timeString);
			GUILayout.BeginVertical();
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("-01 day"))
			{
				Lanmevia.Singleton<TimeManager>.Instance.AddTime(-1,0,0);
			}
			if (GUILayout.Button("-01 hr"))
			{
				Lanmevia.Singleton<TimeManager>.Instance.AddTime(0,-1,0);
			}
			if (GUILayout.Button("-01 min"))
			{
				Lanmevia.Singleton<TimeManager>.Instance.AddTime(0,0,-1);
			}
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			if (GUILayout.Button("+01 day"))
			{
				Lanmevia.Singleton<TimeManager>.Instance.AddTime(1,0,0);
			}
			if (GUILayout.Button("+01 hr"))
			{
				Lanmevia.Singleton<TimeManager>.Instance.AddTime(0,1,0);
			}
			if (GUILayout.Button("+01 min"))
			{
				Lanmevia.Singleton<TimeManager>.Instance.AddTime(0,0,1);
			}
			GUILayout.EndHorizontal();
			GUILayout.EndVertical();
			GUILayout.Space(Spacing);
		}
	}
	
    private void EndDialogue()
    {
	    if (CustomDialogueManager.IsConversationActive)
	    {
		    DialogueManager.Instance.StopConversation();
	    }

	    // Stops every PlayableDirector in the scene, not only dialogue-related ones.
	    var directors = FindObjectsOfType<PlayableDirector>();
	    if (directors != null && directors.Length > 0)
	    {
		    for (int i = 0; i < directors.Length; i++)
		    {
			    directors[i].Stop();
		    }
	    }

	    // An active end-of-day event takes precedence. The evening path runs only when no
	    // end-of-day event is active.
	    if (EndDayEvent.EndDayEventActive)
	    {
		    GameManager.Instance.EndDayEventScript.StopEndDayEvent();
	    }
	    else if (EveningMenu.EveningEventActive)
	    {
		    StartCoroutine(GameManager.Instance.EndDayEventScript.EveningEvent.StartNextDay());
		    CharacterManager.Instance.ResetAllAnimations();
	    }
    }

	private void SkipToDay(DateTime dateTime)
	{
		Debug.Log("Skip to day: " + dateTime.Day);
		// The window closes first so it is not drawn over the day transition.
		displayWindow = false;
		DeliverAllMail ();
		if (GameManager.Instance.ActiveWorldTransition != null)
		{
			PlayerManager.IsInteracting = false;
			UserInterfaceManager.Instance.Hide();
		}
		// An intro still running is skipped ahead before the tutorial and conversations are shut
		// down.
		if (GameManager.IsIntroActive)
		{
			
			GameManager.Instance.SkipIntroToDayTwo();
		}
		if (GameManager.Instance.Tutorial != null)
		{
			GameManager.Instance.Tutorial.SetActive(false);
		}
		else if (GameManager.Instance.Tutorial == null && GameManager.CurrentCampaign == Campaign.Classic)
		{
			Debug.LogError("Tutorial is not assigned in the GameManager.", GameManager.Instance.gameObject);
		}
		
		
		DialogueManager.StopConversation();
		GameManager.Instance.DisposeIntroDirectors();
		var directors = FindObjectsOfType<PlayableDirector>();
		if (directors != null && directors.Length > 0)
		{
			for (int i = 0; i < directors.Length; i++)
			{
				directors[i].Stop();
			}
		}
			
		if(PlayerManager.Instance.Debugging)
		{
			Debug.Log("Enable camera: "+ GameManager.Instance.PlayerCamera.Name,  GameManager.Instance.PlayerCamera.VirtualCameraGameObject);
		}
		// Priority 21 together with moving to the top of its subqueue makes the player camera win
		// over other Cinemachine cameras of equal priority.
		GameManager.Instance.PlayerCamera.Priority = 21;
		GameManager.Instance.PlayerCamera.MoveToTopOfPrioritySubqueue();
		// The target day number goes to NewDayTransition before the clock is touched. Only the day
		// is passed; the year and month are written to the timer just below.
		FindObjectOfType<NewDayTransition>().OverrideNextDay(dateTime.Day);
		TimeManager.Instance.Timer.GameTime.Year = dateTime.Year;
		TimeManager.Instance.Timer.GameTime.Month = dateTime.Month;
		// The clock is set to the day before the target. The target day itself is handed to
		// OverrideNextDay above, and the flow is then continued with State.NextDay below. For a
		// target of the 10th, GameTime.Day becomes 9.
		TimeManager.Instance.Timer.GameTime.Day = dateTime.Day - 1;
		var gameTime = TimeManager.Instance.Timer.GameTime;
		//update the current day in articy
		DialogueLua.SetVariable("GameState.CurrentDay", gameTime.Day);
		// Runs the conversation titled by RESET_DIALOGUE_KEY, which is started here as a side
		// effect of every day skip.
		DialogueManager.StartConversation(RESET_DIALOGUE_KEY);
		
		//Reset all values to test day within
		PlayerManager.Instance.Tutorial.StopTutorial();
		PlayerManager.Instance.ReturnToPostOfficeTutorial.SetActive(false);
		MinimapWaypoint.Instance.mailboxObjects.Clear();
		CameraManager.Instance.IsFadeActive = true;
		// The quitting check comes first so no CharacterManager instance is touched during
		// application shutdown.
		if (!CharacterManager.applicationIsQuitting && CharacterManager.HasInstance)
		{
			CharacterManager.Instance.ResetAllAnimations();
		}
		
		GameManager.Instance.FlowHandler.Continue(FlowHandler.State.NextDay);
		TimeManager.Instance.TriggerCountdownRoutineDelay();
		TimeManager.Instance.ForcedPause = false;
		PlayerManager.Instance.PlayerController.gameObject.SetActive(true);
		PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = false;
		PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		PlayerManager.Instance.IsInVehicle = false;
		// When the player was driving, the drivable vehicle is hidden and the static mail truck is
		// placed at its exact position and rotation.
		if (!GameManager.Instance.playerIsOnFoot)
		{
			PlayerManager.Instance.Vehicle.gameObject.SetActive(false);
			GameManager.Instance.VehicleCamera.enabled = false;
			var mailtruck = PlayerManager.Instance.MailTruckStatic;
			mailtruck.transform.position = PlayerManager.Instance.Vehicle.transform.position;
			mailtruck.transform.rotation = PlayerManager.Instance.Vehicle.transform.rotation;
			mailtruck.SetActive(true);
		}
		GameManager.Instance.PlayerCameraController.enabled = true;
		GameManager.Instance.PlayerCamera.enabled = true;
		GameManager.Instance.VehicleController.AudioController.enabled = true;
		// Moves the camera manager's transform back to the world origin after the skip.
		CameraManager.Instance.transform.position = Vector3.zero;
	}

	private void DeliverAllMail()
	{
		// All mail delivery goes through PlayerManager's cheat routine so the day-skip paths share
		// one behaviour.
		PlayerManager.Instance.CheatDeliverAllMail();
	}

	/// <summary>
	/// Tab identifiers. The default value is Locations, which is the tab shown first.
	/// </summary>
	private enum WindowMode
	{
		Locations,
		Graphics,
		Time,
		Narrative,
		Quests,
		AI,
		Input
	}
}
