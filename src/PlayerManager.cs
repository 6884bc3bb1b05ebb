/*
 * Holds the player's delivery state for the current day and drives the day from mail generation to
 * delivery completion. Initialize starts a coroutine that waits one frame, then builds the day's
 * mail: campaign mode takes it from the address manager, and endless mode draws it at random from
 * weighted addresses. Generation clears and refills the shared DeliveryData lists, places map
 * icons, and continues with camera, time and clipboard setup. Mail moves between MailInTruck and
 * MailInventory through PickupPackage and StorePackage, and DeliverMail moves it into
 * MailDelivered. When the truck and hands are empty and no required quest remains,
 * OnDayDeliveriesComplete shows the post office icon and the return tutorial. Save and Load write
 * and read this state through GameManager events.
 */
using Cinemachine;
using FMOD.Studio;
using FMODUnity;
using Lanmevia;
using InControl;
using PixelCrushers;
using PixelCrushers.DialogueSystem;
using Prime31.TransitionKit;
using ObjectPooling;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Lake;

/// <summary>
/// Scene-wide singleton. Many methods reach state through PlayerManager.Instance rather than this,
/// so they act on whichever instance the singleton currently holds.
/// </summary>
public class PlayerManager : Singleton<PlayerManager>, ISaveLoadHandler {

	/// <summary>
	/// When true, UpdatePackageVisuals leaves the hand-held object and all holding animator
	/// parameters untouched, so other code can drive them.
	/// </summary>
	public bool OverrideItemAnimations = false;

    /// <summary>
    /// While true, Update adds each frame's deltaTime to InteractionDelay. While false, Update
    /// resets the delay to zero every frame.
    /// </summary>
    public static bool IsInteracting = false;
	[HideInInspector]
	public static GameObject LastInteractedObject;

	public static bool IsParkInEndBox = false;

	public PostOfficeWaypoint postoffice;
	public PointOfInterest postofficePOI;

	protected PlayerManager() {
	}

	public GameObject TeleportStreamerTarget { get; set; }

	/// <summary>
	/// Picks the object other systems should follow, in priority order. A teleport streamer target
	/// wins first. Next comes the intro player, while it is tracked or the end-of-day event runs.
	/// Then the vehicle, if the player is in it. Otherwise the on-foot controller is used.
	/// </summary>
	public GameObject ActivePlayer {
		get
		{
			if(TeleportStreamerTarget != null)
			{
				return TeleportStreamerTarget;
			}

			if(IntroPlayerReference.GetValue() != null && (TrackIntroPlayer || EndDayEvent.EndDayEventActive))
			{
				// The intro player is skipped only when all three hold: Seasons Greetings, day 26,
				// and the evening call state. For example, Seasons Greetings on day 25 during the
				// evening call still returns the intro player.
				if(GameManager.CurrentCampaign != Campaign.SeasonsGreetings || TimeManager.Instance.Timer.GameTime.Day != 26 || GameManager.Instance.FlowHandler.CurrentState != FlowHandler.State.EveningCall)
				{
					return IntroPlayerReference.GetValue();
				}
			}

			if(IsInVehicle && Vehicle != null)
			{
				return Vehicle.gameObject;
			}

			return PlayerController.gameObject;
		}
	}

	private Street mLastStreet;
	/// <summary>
	/// The setter raises OnStreetChanged on every assignment, even when the value does not change.
	/// </summary>
	public Street LastStreet {
		get { return mLastStreet; }
		set {
			mLastStreet = value;
			if(OnStreetChanged != null) {
				OnStreetChanged(mLastStreet);
			}
		}
	}

	private int mLastStreetNumber;
	/// <summary>
	/// Like LastStreet, every assignment raises OnAddressChanged, including repeats of the same
	/// number.
	/// </summary>
	public int LastStreetNumber {
		get { return mLastStreetNumber; }
		set {
			mLastStreetNumber = value;
			if(OnAddressChanged != null) {
				OnAddressChanged(mLastStreetNumber);
			}
		}
	}

	public delegate void LocationChangedEvent(Street street);
	public static event LocationChangedEvent OnStreetChanged;

	public delegate void LocationAddressChangedEvent(int number);
	public static event LocationAddressChangedEvent OnAddressChanged;

	[HideInInspector]
	public InteractableDoorbell ActiveDoorbell;

	[HideInInspector]
	public QuestDoor ActiveQuestDoorbell;

	public delegate void DoorbellEvent(Address address);
	public static DoorbellEvent OnRingDoorbell;
	/// <summary>
	/// Sends the ring to listeners with the regular doorbell's address if one is active, else with
	/// the quest door's address. Nothing is raised when no listener is attached or neither door is
	/// set.
	/// </summary>
	public void InvokeRingDoorbell() {
		if(OnRingDoorbell != null) {
			if(ActiveDoorbell != null) {
				OnRingDoorbell(ActiveDoorbell.Address);
			} else if(ActiveQuestDoorbell != null) {
				OnRingDoorbell(ActiveQuestDoorbell.Address);
			}
		}
	}

	[Tooltip("Layermask used to check if the exits of the vehicle are clear.")]
	public LayerMask ExitVehicleLayerMask;

    public float SphereCastRadius = 1.0f;
    public float SphereCastHeightOffset = 1.0f;
    public float SphereCastSideOffset = 1.0f;
    public float SphereCastDistance = 1.875f;
    public float SphereCastForwardOffset = 0.5f;

	[Tooltip("Mail bag that is on the drivers seat when the player enters a vehicle with a bag equipped (currently full & empty are the same")]
	public GameObject DeliveryTruckMailBag, DeliveryTruckItem;
	[Tooltip("Mail bag that is on the drivers seat when the player enters a vehicle with a bag equipped (currently full & empty are the same")]
	public GameObject DeliveryTruckParkedMailBag, DeliveryTruckParkedItem;
	[Tooltip("Object to visualize that we're holding something. ")]
	public GameObject MailBag {
		get {
			return PlayerAnimationController.MailBag;
		}
	}
	[Tooltip("Object used to hold a letter.")]
	public GameObject LetterParent {
		get {
			return PlayerAnimationController.LetterParent;
		}
	}

	[Tooltip("Object used to hold the package.")]
	public GameObject PackageParent {
		get {
			return PlayerAnimationController.PackageParent;
		}
	}

    [Tooltip("Object used to hold the moviebox package")]
    public GameObject MovieboxParent {
        get {
            return PlayerAnimationController.MovieboxParent;
        }
    }

    public bool IsInVehicle;

    [HideInInspector]
    public float baseTruckMaxSpeed = 0f;

	public PlayerMovementController PlayerController;
	public PlayerAnimationController PlayerAnimationController;
    public EVP.VehicleController Vehicle;
	/// <summary>
	/// Static and true by default. The endless branch of initialization clears it, so ActivePlayer
	/// stops preferring the intro player unless the end-of-day event is active.
	/// </summary>
	public static bool TrackIntroPlayer = true;
	public CharacterAudioControllerFMOD PlayerAudioController;
	public StudioEventEmitter DoorSoundEmitter;

	private void ValidateVariables() {
		if(MailTruckStatic == null) {
			MailTruckStatic = GameObject.Find("MailTruck - Static");
		}
	}

	/// <summary>
	/// Read by ActivePlayer through GetValue. The endless start overwrites a non-null value with
	/// the on-foot player's object.
	/// </summary>
	public CampaignDependentReference<GameObject> IntroPlayerReference = new CampaignDependentReference<GameObject>();

	/// <summary>
	/// Vehicle must be assigned by Start. The language-change listener is added here and removed in
	/// OnDestroy rather than in OnEnable and OnDisable, so it stays attached while the component is
	/// disabled.
	/// </summary>
	private void Start() {
		baseTruckMaxSpeed = Vehicle.maxSpeedForward;

		PixelCrushers.LocalizeUI.OnLanguageChanged.AddListener(UpdateMailUI);
	}

	private Coroutine InitRoutine = null;
	/// <summary>
	/// Only one initialization runs at a time: further calls are ignored while InitRoutine is set.
	/// The coroutine clears the handle at its end, so a later call can run the whole sequence
	/// again.
	/// </summary>
	public void Initialize() {
		if (InitRoutine == null) {
			InitRoutine = StartCoroutine(IntializeAfterWait());
		}
	}

	/// <summary>
	/// Acts only when the prologue scene is loaded. The phone receiver is detached from the
	/// prologue character before the scene is unloaded.
	/// </summary>
	private void UnloadPrologueScene()
    {
		if (SceneManager.GetSceneByName(GameManager.Instance.PrologueSceneName).isLoaded)
        {
			CharacterManager.Instance.ObjectManager.RemoveObjectFromCharacter("Phone Receiver", "Meredith Weiss Prologue");

			GameManager.Instance.UnloadPrologueScene();
        }
    }

	IEnumerator IntializeAfterWait()
    {
		// Yielding first lets StartCoroutine return and InitRoutine be stored before the
		// coroutine's final line clears it. Without the yield, the handle would be cleared before
		// it was set and would then block every later Initialize call.
		yield return null;
		PlayerController.IgnoreLookAt = true;
		// The endless branch runs ContinueAfterGeneratedMail directly, then
		// ContinueAfterGeneratedMailEndless as the generation callback. The campaign branch runs
		// ContinueAfterGeneratedMail only as a callback, so it is skipped whenever GenerateMailSet
		// returns early.
		if (GameManager.EndlessMode)
        {
			// A fresh endless game enables the player after the intro. Loading an endless save
			// skips this step.
			if (!GameManager.IsGameLoadingEndlessMode)
			{
				Singleton<GameManager>.Instance.EnablePlayerPostIntro();
			}
			
			Streamer.RangeMultiplier = 1f;
			GameManager.IsIntroActive = false;


			UnloadPrologueScene();

			TrackIntroPlayer = false;
			// Only a reference that is already set is replaced. Afterwards ActivePlayer gets the
			// on-foot player from it whenever the intro branch is taken.
			if (IntroPlayerReference.GetValue() != null) {
				IntroPlayerReference.SetValue(PlayerController.gameObject);
			}
			EndDayEvent.EndDayEventActive = false;
			VCPController.ResetIntro();
			VCPController.EnableAmbience();
			Singleton<GameManager>.Instance.ResetIntroSettings();
			ContinueAfterGeneratedMail();

			// The check only logs. The next line still dereferences TimeManager.Instance.Timer, so
			// a missing timer fails there.
			LogTimeManagerNullReferenceExceptions();
			// The callback runs only if generation actually happens. GenerateMailSetEndlessMode
			// returns without calling it when mail was already generated since the last day
			// change.
			GenerateMailSetEndlessMode(TimeManager.Instance.Timer.GameTime.Day, GameManager.IsGameLoadingEndlessMode, () => {
				ContinueAfterGeneratedMailEndless();
			});
		} else
        {
			
			LogNullReferenceExceptions();
			// Passes the current day and the loading flag. On a load, GenerateMailSet replaces the
			// day with the saved one.
			GenerateMailSet(TimeManager.Instance.Timer.GameTime.Day, GameManager.IsGameLoading, () => {
				ContinueAfterGeneratedMail();
			});
		}

		// Cleared last, so another Initialize call is accepted only after this whole sequence has
		// finished.
		InitRoutine = null;
	}

	/// <summary>
	/// Hands the view to the player camera. It gets priority 19 and becomes PreviousCamera, and the
	/// end-of-day camera drops to 0 unless it is the same camera object.
	/// </summary>
	private void ContinueAfterGeneratedMailEndless()
    {
		LogNullReferenceExceptions();

		if (FrankMailTruckStatic != null) {
			FrankMailTruckStatic.gameObject.SetActive(false);
		}
		GameManager.Instance.PlayerCameraController.enabled = true;
		GameManager.Instance.PlayerCamera.Priority = 19;
		GameManager.Instance.PreviousCamera = GameManager.Instance.PlayerCamera;

		// Skipping the identical-camera case keeps the player camera from being lowered to 0 right
		// after it was raised.
		if (GameManager.Instance.EndDayEventScript.Camera != GameManager.Instance.PlayerCamera) {
			GameManager.Instance.EndDayEventScript.Camera.Priority = 0;
		}

		GameManager.IsIntroActive = false;
		GameManager.Instance.SkipIntroButton.interactable = false;
		GameManager.Instance.FMODListenerObject.gameObject.SetActive(true);
		AICarManager.AllowSpawningCars = true;

		// Reactivates every static truck door trigger listed by the GameManager.
		foreach (VanTransitionTrigger tube in GameManager.Instance.StaticTruckDoors) {
			tube.gameObject.SetActive(true);
		}

		// The Bear Creek transition becomes active only when that key exists in TransitionList.
		// Otherwise ActiveWorldTransition keeps its previous value.
		if (GameManager.Instance.TransitionList != null && GameManager.Instance.TransitionList.Count > 0 && GameManager.Instance.TransitionList.ContainsKey("Bear Creek - WorldTransition")) {
			GameManager.Instance.ActiveWorldTransition = GameManager.Instance.TransitionList["Bear Creek - WorldTransition"].gameObject;
		}

		GameManager.IsIntroActive = false;
		GameManager.Instance.SkipIntroButton.interactable = false;
		GameManager.IsMenuOpen = false;

		// A loaded endless game restores the saved clock; a new one, still on its first workday,
		// starts at a fixed day and 8:00 that depends on the campaign; a later day keeps the clock
		// the day change set.
		if (GameManager.IsGameLoadingEndlessMode)
		{
			// On a load the timer may not exist yet, so one is created before Load and SetTime
			// write into it.
			if (TimeManager.Instance.Timer == null)
			{
				TimeManager.Instance.Timer = new GameTimer();
			}
			TimeManager.Instance.Load();
			TimeManager.Instance.SetTime(DataManager.CurrentLoad.SaveData.Time.Day, DataManager.CurrentLoad.SaveData.Time.Hour, DataManager.CurrentLoad.SaveData.Time.Minute);
		}
		else if (TimeManager.Instance.Timer.GameTime.Day <= TimeManager.INTRO_DAY + 1)
        {
			if (GameManager.CurrentCampaign == Campaign.Classic)
			{
				TimeManager.Instance.SetTime(2, 8, 0);
			}
			else
			{
				TimeManager.Instance.SetTime(23, 8, 0);
			}
		}

		// Speed is set, time unpaused and the clock initialised only after the day and hour above
		// are final.
		TimeManager.Instance.SetTimeSpeed(10, 0.01);
		TimeManager.Instance.PauseTime(false);
		TimeManager.Instance.InitTime();

		// In endless mode the clipboard list is refreshed here, because ContinueAfterGeneratedMail
		// skips those three steps when EndlessMode is set.
		UpdateMailUI();
		ListAnimator.SetBool("Open", showingDeliveryList);
		UpdateClipboardAlpha();
	}

	/// <summary>
	/// Only reports problems to the log. Callers continue regardless of what it finds.
	/// </summary>
	private void LogTimeManagerNullReferenceExceptions()
    {
		if (!TimeManager.HasInstance)
		{
			Debug.LogError("TimeManager instance is null.");
		}

		if (TimeManager.Instance.Timer == null || TimeManager.Instance.Timer.GameTime == null)
		{
			Debug.LogError("TimeManager Timer/Gametime null.");
		}
	}

	/// <summary>
	/// Only logs. Callers go on to use GameManager.Instance, PlayerCamera and EndDayEventScript
	/// whether or not these checks fired.
	/// </summary>
	private void LogNullReferenceExceptions()
    {
		if (!GameManager.HasInstance)
		{
			Debug.LogError("Called GenerateMailSetEndlessMode with GameManager instance being null.");
		}

		if (GameManager.Instance.PlayerCamera == null)
		{
			Debug.LogError("GameManager PlayerCamera is null.");
		}

		if (GameManager.Instance.EndDayEventScript == null)
		{
            Debug.LogError("Called GenerateMailSetEndlessMode with EndDayEventScript being null.");
		}
	}

	/// <summary>
	/// On a fresh day, the autosave and post-fade setup are attached to the flow handler's
	/// fade-done event, and then the flow handler is told loading finished. When loading a save,
	/// look-at is re-enabled at once, and a campaign game autosaves immediately.
	/// </summary>
	private void ContinueAfterGeneratedMail()
    {
		LogNullReferenceExceptions();

		if (!GameManager.IsGameLoading)
        {
			// Both listeners are attached before StateFinishedLoading, so they are already in
			// place when the following fade completes. Each removes itself when it runs.
			GameManager.Instance.FlowHandler.OnFadeDone.AddListener(UpdateAutosave);
			CameraManager.Instance.ResetCamera();
			GameManager.Instance.FlowHandler.OnFadeDone.AddListener(InitializeAfterFlowFade);
			GameManager.Instance.FlowHandler.StateFinishedLoading();
		} else
        {
			PlayerController.IgnoreLookAt = false;
			if (!GameManager.EndlessMode)
            {
				TimeManager.Instance.UpdateAutosave();
            }
        }

		// The day-wrap flag is reset on every continuation, whether the day is fresh or loaded.
		CompleteDayInteractable.WrapUpDay = false;
		TimeManager.Instance.FadeMinimap(1f, 0f, 1f);

		if (!GameManager.EndlessMode)
		{
			UpdateMailUI();
			ListAnimator.SetBool("Open", showingDeliveryList);
			UpdateClipboardAlpha();
		}
		
		UILoadingStreamer.WaitTime = 2f;
		// In Seasons Greetings and endless mode the post office icon and the return tutorial start
		// hidden. The null checks above only log, so postoffice, Tutorial and
		// ReturnToPostOfficeTutorial must still be assigned for these lines to run.
		if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings || GameManager.EndlessMode) {
			
			if (postoffice == null)
			{
				Debug.LogError("ContinueAfterGeneratedMail - postoffice is null.");
			}

			if (Tutorial == null)
			{
				Debug.LogError("ContinueAfterGeneratedMail - Tutorial is null.");
			}

			if(ReturnToPostOfficeTutorial == null)
            {
				Debug.LogError("ContinueAfterGeneratedMail - ReturnToPostOfficeTutorial is null.");
			}

			postoffice.Icon.enabled = false;
			Tutorial.StopTutorial();
			ReturnToPostOfficeTutorial.SetActive(false);
		}
	}

	/// <summary>
	/// Removing itself first makes this a one-shot handler. It then restores look-at and player
	/// input and raises the player camera through OnEndSpecialEvent.
	/// </summary>
	private void InitializeAfterFlowFade() {
		GameManager.Instance.FlowHandler.OnFadeDone.RemoveListener(InitializeAfterFlowFade);
		PlayerController.IgnoreLookAt = false;
		PlayerMovementController.AllowInput = true;
		OnEndSpecialEvent();
	}

	/// <summary>
	/// A one-shot handler like InitializeAfterFlowFade. Endless mode never autosaves through it.
	/// </summary>
	private void UpdateAutosave() {
		GameManager.Instance.FlowHandler.OnFadeDone.RemoveListener(UpdateAutosave);

		if (!GameManager.EndlessMode)
		{
			TimeManager.Instance.UpdateAutosave();
		}
	}

	/// <summary>
	/// Starts a one-second fade only when the clipboard is not fully opaque and no fade is running,
	/// so repeated calls do not restart a fade in progress.
	/// </summary>
	private void UpdateClipboardAlpha() {
		if(ClipboardImage.color.a < 1f && showClipboardRoutine == null) {
			ShowClipboard(1f);
		}
	}

	/// <summary>
	/// Every subscription here is undone in OnDisable. MailBag is forced active on each enable, and
	/// the package visuals are refreshed one frame later.
	/// </summary>
	private void OnEnable() {
		GameTimer.OnNextDay += OnNextDay;

		FadeTransition.OnFullyObscured += ShowClipboard;

		GameManager.OnStartSave += Save;
		GameManager.OnStartLoad += Load;
		WorldTransition.OnTransition += SetPlayerState;

		OnDayDeliveriesComplete += OnCompleteDailyDeliveries;

		MailBag.SetActive(true);
		StartCoroutine(UpdatePackageVisualsDelayed());

		CargoDoorHandler.OnInventoryOpen += UpdateShowDeliveryList;
		MapBehaviour.OnForceToggleMap += OnForceToggleMap;
		GameManager.OnRequestPause += OnPauseRequested;
	}

	/// <summary>
	/// Inverts the map state. Opening the map passes false, which UpdateShowDeliveryList ignores;
	/// closing the map passes true, which closes the delivery list.
	/// </summary>
	private void OnForceToggleMap(bool open) {
		UpdateShowDeliveryList(!open);
	}

	/// <summary>
	/// Whatever the parameter is called, true closes the list: it sets showingDeliveryList to false
	/// and updates the animator and clipboard. False changes nothing.
	/// </summary>
	private void UpdateShowDeliveryList(bool open)
	{
		if (open)
		{
			showingDeliveryList = false;
			ListAnimator.SetBool("Open", showingDeliveryList);
			UpdateClipboardAlpha();
		}
	}

	/// <summary>
	/// Looks in the hand inventory first, then in the truck, and returns the first match or null. A
	/// truck match is also passed to worldSpaceMailTruckInventory.PickupPackage when that inventory
	/// is assigned, so the lookup can change state.
	/// </summary>
	public Mail GetMail(Address address) {
		Mail delivery = DeliveryData.MailInventory.Find(x => x.Address == address);
		if(delivery == null) {
			delivery = DeliveryData.MailInTruck.Find(x => x.Address == address);

			if(worldSpaceMailTruckInventory != null && delivery != null) {
				worldSpaceMailTruckInventory.PickupPackage(delivery, true);
			}
		}
		return delivery;
	}

	/// <summary>
	/// Same two-step search as the address overload, matched by mail type, with the same pickup
	/// side effect for a truck match.
	/// </summary>
	public Mail GetMail(Mail.MailType type) {
		Mail delivery = DeliveryData.MailInventory.Find(x => x.Type == type);
		if(delivery == null) {
			delivery = DeliveryData.MailInTruck.Find(x => x.Type == type);

			if(worldSpaceMailTruckInventory != null && delivery != null) {
				worldSpaceMailTruckInventory.PickupPackage(delivery, true);
			}
		}
		return delivery;
	}

	/// <summary>
	/// Fetched lazily from ReturnToPostOfficeTutorial and cached. It stays null while that object
	/// is unassigned or lacks an IntroTutorial.
	/// </summary>
	public IntroTutorial Tutorial {
		get {
			if(_tutorial == null && ReturnToPostOfficeTutorial != null) {
				_tutorial = ReturnToPostOfficeTutorial.GetComponent<IntroTutorial>();
			}
			return _tutorial;
		}
	}
	private IntroTutorial _tutorial;

	/// <summary>
	/// Completes missing references before activating the post office. A missing Waypoint is found
	/// in the scene, and a missing Icon is taken from the waypoint's SpriteRenderer. Without
	/// postoffice it logs and returns without activating anything.
	/// </summary>
	private void EnablePostOfficeIcon() {

		if (postoffice == null) {
			Debug.LogError("PostOffice was not assigned. Unable to show post office icon.", gameObject);
			return;
		}

		if(postoffice.Waypoint == null) {
			postoffice.Waypoint = FindObjectOfType<PostOfficeWaypoint>().gameObject;
		}
		
		if(postoffice.Icon == null && postoffice.Waypoint != null) {
			if(Debugging) {
				Debug.Log("PostOffice.Icon was null. Attempting to find object of type: PostOfficeWaypoint", gameObject);
			}
			postoffice.Icon = postoffice.Waypoint.GetComponent<SpriteRenderer>();
		}
		else if(postoffice.Waypoint == null) {
			Debug.Log("Failed to assign waypoint to postOfficeIcon.", gameObject);
		}

		postoffice.Activate();
	}

	/// <summary>
	/// Sets the static daily flag. The icon and return tutorial are shown on any day but the intro
	/// day, and on the intro day too when a game is loading.
	/// </summary>
	public void OnCompleteDailyDeliveries() {
		HasDeliveredMailForToday = true;

		if(!TimeManager.Instance.IsIntroDay || GameManager.IsGameLoading) {
			EnablePostOfficeIcon();

			if(Debugging) {
				Debug.Log("Enable \"Return To Post Office\" tutorial.", gameObject);
				Debug.Log("Object: " + ReturnToPostOfficeTutorial.name, ReturnToPostOfficeTutorial);
			}
			// The first child is switched on explicitly before the parent, so it is visible once
			// the parent activates.
			ReturnToPostOfficeTutorial.transform.GetChild(0).gameObject.SetActive(true);
			ReturnToPostOfficeTutorial.SetActive(true);
			StartTutorial();
		}
	}

	/// <summary>
	/// Resets the step to 0, so the tutorial always restarts from its first step instead of
	/// resuming.
	/// </summary>
	private void StartTutorial() {
		if(Tutorial == null) {
			Debug.LogError("Tutorial is null. Unable to start.", gameObject);
			return;
		}
		Tutorial.currentTutorialStep = 0;
		Tutorial.StartTutorial();
	}

	/// <summary>
	/// A transition toward the player means leaving the vehicle; any other transition means
	/// entering it.
	/// </summary>
	private void SetPlayerState(bool transitioningToPlayer) {
		IsInVehicle = !transitioningToPlayer;
	}

	private void OnDisable() {
		GameTimer.OnNextDay -= OnNextDay;

		GameManager.OnStartSave -= Save;
		GameManager.OnStartLoad -= Load;
		FadeTransition.OnFullyObscured -= ShowClipboard;

		WorldTransition.OnTransition -= SetPlayerState;
		OnDayDeliveriesComplete -= OnCompleteDailyDeliveries;

		CargoDoorHandler.OnInventoryOpen -= UpdateShowDeliveryList;

		GameManager.OnRequestPause -= OnPauseRequested;
		MapBehaviour.OnForceToggleMap -= OnForceToggleMap;
	}

	private void OnDestroy() {
		PixelCrushers.LocalizeUI.OnLanguageChanged.RemoveListener(UpdateMailUI);
	}

	/// <summary>
	/// Closes the delivery list only when a pause is requested while it is open. Unpausing never
	/// reopens it.
	/// </summary>
	private void OnPauseRequested(bool wantsToPause) {
		if(wantsToPause && showingDeliveryList) {
			ToggleShowDeliveryList(false);
		}
	}

	/// <summary>
	/// Writes delivery data, positions, camera orbits and dialogue state into the current save.
	/// When the on-foot controller is active, the player is saved outside, with the static parked
	/// truck as the vehicle. Otherwise the player entry is cleared and the driving vehicle's
	/// transform is stored.
	/// </summary>
	public void Save() {
		DataManager.CurrentSave.GameData.SetData(DeliveryData);
		// The in-vehicle branch reads Vehicle.transform, so a missing reference falls back to
		// GameManager's vehicle controller first.
		if (Vehicle == null) {
			Vehicle = GameManager.Instance.VehicleController;
		}

		PersistentTransform cameraData = null;

		if (CameraManager.HasInstance) {
			cameraData = (PersistentTransform)CameraManager.Instance.transform;
		}

		if(PlayerController != null && PlayerController.isActiveAndEnabled) {
			PersistentTransform playerTransform = (PersistentTransform)PlayerController.transform;
			PersistentTransform truckTransform = (PersistentTransform)MailTruckStatic.transform;

			playerTransform.IsPlayer = true;
			// Player is outside of vehicle
			DataManager.CurrentSave.GameData.SetPlayerData(playerTransform);
			DataManager.CurrentSave.GameData.SetVehicleData(truckTransform);
			DataManager.CurrentSave.GameData.IsInVehicle = false;
		}
		else {
			PersistentTransform vehicleTransform = (PersistentTransform)Vehicle.transform;

			DataManager.CurrentSave.GameData.SetPlayerData(null);
			DataManager.CurrentSave.GameData.IsInVehicle = true;
			DataManager.CurrentSave.GameData.SetVehicleData(vehicleTransform);
		}

		// Orbit angles for both the player and the vehicle camera are saved every time, whichever
		// one is active. Only the priority comes from the currently active virtual camera.
		float cameraPlayerX = GameManager.Instance.PlayerCameraController.mouseOrbit.OrbitX;
		float cameraPlayerY = GameManager.Instance.PlayerCameraController.mouseOrbit.OrbitY;
		float cameraVehicleX = GameManager.Instance.VehicleCameraController.mouseOrbit.OrbitX;
		float cameraVehicleY = GameManager.Instance.VehicleCameraController.mouseOrbit.OrbitY;

		CinemachineVirtualCamera activeVCAM = GameManager.Instance.cinemachineBrain.ActiveVirtualCamera as CinemachineVirtualCamera;
		if (cameraData != null) {
			DataManager.CurrentSave.GameData.SetCameraData(cameraData, cameraVehicleX, cameraVehicleY, cameraPlayerX, cameraPlayerY, activeVCAM.Priority);
		}

		DialogueSaveData playerData = new DialogueSaveData(PersistentDataManager.GetSaveData());

		if(playerData == null) {
			Debug.LogError("Failed to create database save data");
		}
		else {
			DataManager.CurrentSave.GameData.SetData(playerData);
		}
		// Campaign, autosave flag and street description go to the save header. GameManager then
		// increments its save counter.
		DataManager.CurrentSave.SaveData.Campaign = GameManager.CurrentCampaign;

		DataManager.CurrentSave.SaveData.IsAutosave = DataManager.saveIsAutosave;

		if (PlayerManager.HasInstance)
		{
			DataManager.CurrentSave.SaveData.SaveLocation = PlayerManager.Instance.LastStreet.Description();
        }

		GameManager.Instance.IncrementSaveData();
	}
	/// <summary>
	/// Restores dialogue state, resetting the database to defaults first, and records the loaded
	/// slot under the campaign's index. The current DeliveryData object is then replaced outright
	/// by the saved one.
	/// </summary>
	public void Load() {
		if(DataManager.CurrentLoad == null) {
			Debug.LogError("Failed to access current loaded save");
		}

		PixelCrushers.DialogueSystem.PersistentDataManager.ApplySaveData(DataManager.CurrentLoad.GameData.DialogueSaveData.Data, PixelCrushers.DialogueSystem.DatabaseResetOptions.RevertToDefault);
		DataManager.SaveSlot[(int)DataManager.CurrentLoad.SaveData.Campaign] = DataManager.CurrentLoad.SaveData.SaveSlot;
		DeliveryData = DataManager.CurrentLoad.GameData.DeliveryData;

		// Saved quests with Day below 1 take their Date from the dialogue item of the same name,
		// or get Day 1 when no such item exists. Other quests are dated in the current game year
		// and month. For example, Day 14 in game month 12 becomes the 14th of month 12.
		for(int i = 0; i < DeliveryData.ActiveQuests.Count; ++i) {
			if(DeliveryData.ActiveQuests[i].Day < 1) {
				Item item = DialogueManager.instance.initialDatabase.GetItem(DeliveryData.ActiveQuests[i].Name);
				if(item != null) {
					DeliveryData.ActiveQuests[i].Date = DeliveryData.ActiveQuests[i].GetDateFromItem(item);
				}
				else {
					DeliveryData.ActiveQuests[i].Day = 1;
				}
			}
			else {
				DeliveryData.ActiveQuests[i].Date = new System.DateTime(TimeManager.Instance.Timer.GameTime.Year, TimeManager.Instance.Timer.GameTime.Month, DeliveryData.ActiveQuests[i].Day);
			}
		}

		// When the loaded hand inventory holds a package, PickupPackage spawns its hand object
		// again.
		if(IsHoldingPackage) {
			PickupPackage(DeliveryData.MailInventory.Find(x => x.IsPackage), false);
		}

		UpdatePassengerItem();
		UpdateMailUI();
	}

	/// <summary>
	/// Both flags are true only in the Classic campaign, when a Mortimer cat box sits in the truck
	/// or in the hands, and endless mode forces both false. The in-truck bag shows only while
	/// driving with no cat box, and the parked bag is always hidden here.
	/// </summary>
	public void UpdatePassengerItem() {
		bool isAllLettersDelivered = GameManager.CurrentCampaign == Campaign.Classic && DeliveryData.MailInTruck.Any(x => x.Type == Mail.MailType.ItemCatBoxMortimer);
		bool isAllLettersDeliveredInventory = GameManager.CurrentCampaign == Campaign.Classic && DeliveryData.MailInventory.Any(x => x.Type == Mail.MailType.ItemCatBoxMortimer);

		if(GameManager.EndlessMode)
        {
			isAllLettersDelivered = false;
			isAllLettersDeliveredInventory = false;
        }

		DeliveryTruckMailBag.SetActive(!isAllLettersDelivered && !isAllLettersDeliveredInventory && IsInVehicle);
		DeliveryTruckParkedMailBag.SetActive(false);

		// Seasons Greetings stops after the bag update and never touches the item objects.
		if(GameManager.CurrentCampaign == Campaign.SeasonsGreetings) {
			return;
		}

		DeliveryTruckItem.SetActive(isAllLettersDelivered || isAllLettersDeliveredInventory && IsInVehicle);
		DeliveryTruckParkedItem.SetActive(isAllLettersDelivered || isAllLettersDeliveredInventory && !IsInVehicle && !IsHoldingItem);
	}

	/// <summary>
	/// Clearing mailGenerated lets the next generator call build a new set. The post office icon is
	/// enabled on any day after INTRO_DAY + 1, or earlier once the day's mail is delivered.
	/// </summary>
	private void OnNextDay(int day, bool isNormalDay) {
		mailGenerated = false;

		GameManager.Instance.EndDayEventScript.EveningEvent.SkipEveningEvent = false;
		if(!GameManager.IsGameLoading && Debugging) {
			Debug.Log("Generating mail set delayed " + GameManager.IsGameLoading);
		}

		if(TimeManager.Instance.Timer.GameTime.Day > TimeManager.INTRO_DAY + 1 || HasDeliveredMailForToday) {
			EnablePostOfficeIcon();
		}
	}

	/// <summary>
	/// Acts only on the live singleton. It clears PreviousCamera and raises the player camera to
	/// priority 20, above the 19 used in the endless continuation. While an endless save is
	/// loading, the priority is left unchanged.
	/// </summary>
	public void OnEndSpecialEvent() {
		if(!HasInstance) {
			return;
		}
		if(Instance != this) {
			return;
		}
		GameManager.Instance.PreviousCamera = null;

		if(Debugging) {
			Debug.Log("OnEndSpecialEvent - Player camera: " + GameManager.Instance.PlayerCamera.Name, GameManager.Instance.PlayerCamera.VirtualCameraGameObject);
		}

		if (!GameManager.IsGameLoadingEndlessMode)
		{
			GameManager.Instance.PlayerCamera.Priority = 20;
			GameManager.Instance.PlayerCamera.MoveToTopOfPrioritySubqueue();
		}
		
	}

	/// <summary>
	/// Waits a frame before generating. forceNotLoading makes generation ignore the loading flag.
	/// The callback hides the post office icon and tutorial only while deliveries remain.
	/// </summary>
	private IEnumerator GenerateMailSetDelayed(bool forceNotLoading = false) {
		yield return null;
		GenerateMailSet(TimeManager.Instance.Timer.GameTime.Day, !forceNotLoading && GameManager.IsGameLoading, delegate () {
			UpdateMailUI();
			if(!HasCompletedDailyDeliveries()) {
				postoffice.Icon.enabled = false;
				Tutorial.StopTutorial();
				ReturnToPostOfficeTutorial.SetActive(false);
			}
		});
	}

	/// <summary>
	/// True only when the player has not paused, the agenda and cargo inventory are closed, and the
	/// map reports both IsOpen and IsOpening.
	/// </summary>
	private bool IsToggleAllowed {
		get {
			return !GameManager.IsGamePausedByPlayer && !PlayerAgenda.Instance.IsOpen && !CargoDoorHandler.InventoryOpen && MapBehaviour.IsOpen && MapBehaviour.Instance.IsOpening;
		}
	}

	/// <summary>
	/// The list toggles when the key is released, never on the intro day. While in the vehicle,
	/// auto-start is cleared every frame.
	/// </summary>
	private void Update() {
		if(InputManager.Instance.PlayerInput.UIPlayerActions.ToggleDeliveryList.WasReleased && IsToggleAllowed && !TimeManager.Instance.IsIntroDay) {
			ToggleShowDeliveryList();
		}

		if(IsInVehicle) {
			PlayerController.IsAutoStarting = false;
		}

		if(IsInteracting) {
			InteractionDelay += Time.deltaTime;
		}
		else {
			ResetInteractionDelay();
		}
	}

	/// <summary>
	/// With Update resetting the delay whenever no interaction is active, a new interaction reads
	/// as cooling down until 0.02 seconds of deltaTime have built up. AllowInteraction jumps to
	/// 1.02, well past the threshold, ending the cooldown at once.
	/// </summary>
	public const float MIN_TIME_FOR_NEXT_INTERACTION = 0.02f;
	public bool IsCooldownActive {
		get {
			return InteractionDelay <= MIN_TIME_FOR_NEXT_INTERACTION;
		}
	}
	public float InteractionDelay = 0f;
	public void ResetInteractionDelay() {
		InteractionDelay = 0f;
	}
	public void ResetInteractionDelay(float value) {
		InteractionDelay = value;
	}
	public void AllowInteraction() {
		InteractionDelay = 1.020f;
	}

	public void ToggleShowDeliveryList()
	{
		ToggleShowDeliveryList(!showingDeliveryList);
	}

	/// <summary>
	/// Runs only when no conversation is active, or the active one is a musing, and only when the
	/// cargo inventory is closed and pausing is allowed. Opening sets IsMenuOpen; closing leaves it
	/// as it is. The open or close sound plays on every accepted call.
	/// </summary>
	public void ToggleShowDeliveryList(bool open) {
		if (!CustomDialogueManager.IsConversationActive || CustomDialogueManager.IsConversationActive && CustomDialogueManager.IsPlayingMusing)
        {
			if (!CargoDoorHandler.InventoryOpen && GameManager.IsPauseAllowed)
			{
				showingDeliveryList = open;
				ListAnimator.SetBool("Open", showingDeliveryList);
				MapBehaviour.Instance.UpdateDeliveryListText(true);
				if (open)
				{
					UpdateClipboardAlpha();
					GameManager.IsMenuOpen = true;
				}
				PlayAudioToggle(open);
			}
		}
	}


	private const string AUDIO_EVENT_OPEN = "event:/ui/ui_task_open";
	private const string AUDIO_EVENT_CLOSE = "event:/ui/ui_task_close";
	private void PlayAudioToggle(bool open) {
		RuntimeManager.PlayOneShot(open ? AUDIO_EVENT_OPEN : AUDIO_EVENT_CLOSE);
	}

	/// <summary>
	/// Random.Range with int arguments excludes its maximum, so callers add 1: letters run from 4
	/// to 10 and parcels from 0 to 3, bounds included.
	/// </summary>
	public const int MIN_LETTERS_PER_DAY = 4;
	public const int MAX_LETTERS_PER_DAY = 10;

	public const int MIN_PARCELS_PER_DAY = 0;
	public const int MAX_PARCELS_PER_DAY = 3;

    /// <summary>
    /// Runs at most once until OnNextDay clears mailGenerated, then clears every delivery list. The
    /// loaded-save path follows GameManager.IsGameLoadingEndlessMode; loadData only changes the log
    /// text. After filling lists and icons, it removes minimap entries for mail already delivered.
    /// mailGenerated is set only after the callback has run.
    /// </summary>
    public void GenerateMailSetEndlessMode(int day = 1, bool loadData = false, Action done = null)
	{
		if (mailGenerated)
		{
			return;
		}

		Debug.Log("Generating mail" + (loadData ? " with saved data" : " for day " + day + ", Endless: " + GameManager.EndlessMode));

		HasDeliveredMailForToday = false;

		if (postoffice != null && postoffice.Icon != null)
		{
			postoffice.Icon.enabled = false;
		}

		ClearDeliveries();

		// Load
		if (GameManager.IsGameLoadingEndlessMode) {
			DeliveryData = DataManager.CurrentLoad.GameData.DeliveryData;

			GameManager.Instance.UpdateDeliveries();
		} else {
			List<Mail> addressesMail = GetEndlessModeMail();
            // A null or empty draw replaces the list only on the intro day. Otherwise the list
            // stays as ClearDeliveries left it, which is empty.
            if (addressesMail != null && addressesMail.Count > 0 || TimeManager.Instance.IsIntroDay) {
                DeliveryData.AddressesMailToDeliver = addressesMail;
            }
        }

		UpdateDeliveries();

		if (!GameManager.EndlessMode)
		{
			AddQuestMail();
		}

		StoreMailInContainers();
		AddMapIcons();

		foreach (var mail in PlayerManager.Instance.DeliveryData.MailDelivered) {
			SimpleSingleton<MinimapWaypoint>.Instance.RemoveMailbox(mail);
		}

		worldSpaceMailTruckInventory.Previous();

		ConversationManager.Instance.HideUI();

		if (done != null) {
			done();
		}
		mailGenerated = true;
    }

	/// <summary>
	/// Reused by every GetEndlessModeMail call, which clears it first. GenerateMailSetEndlessMode
	/// stores this same instance as AddressesMailToDeliver.
	/// </summary>
	private List<Mail> mailList = new List<Mail>();

	/// <summary>
	/// Builds a weighted address pool on each call and draws letters first, removing every address
	/// it uses. Parcels then come from the remaining addresses, so no address receives two pieces.
	/// </summary>
	private List<Mail> GetEndlessModeMail()
    {
		mailList.Clear();

		if (Debugging)
		{
			Debug.Log(GameManager.IsGameLoadingEndlessMode ? "---> Should get mail from save." : "---> Generating random mail.");
		}
		
		WeightedRandomList<Address> addressList = new WeightedRandomList<Address>();
		foreach (var address in EndlessModeAddresses.Addresses)
		{
			addressList.AddEntry(address.Address, address.Weight);
		}

		// For example, a roll of 6 letters and 2 parcels uses eight distinct addresses, unless a
		// parcel draw is skipped below.
		int cardboarCounter = UnityEngine.Random.Range(MIN_LETTERS_PER_DAY, MAX_LETTERS_PER_DAY + 1);
		int parcelCounter = UnityEngine.Random.Range(MIN_PARCELS_PER_DAY, MAX_PARCELS_PER_DAY + 1);

		for (int i = 0; i < cardboarCounter; i++)
		{
			Address address = addressList.GetRandom();
			mailList.Add(new Mail(address, EndlessModeAddresses.GetRandomLetterType(), 0));
			addressList.RemoveEntry(address);
		}

		for (int i = 0; i < parcelCounter; i++)
		{
			Address address = addressList.GetRandom();

			// A draw comparing equal to 400 E_Lakeview_Blvd adds no parcel and stays in the pool.
			// Its iteration still counts, so the day can end up with fewer parcels than rolled.
			if (address != new Address(400, Street.E_Lakeview_Blvd))
			{
				mailList.Add(new Mail(address, EndlessModeAddresses.GetRandomParcelType(), 0));
				addressList.RemoveEntry(address);
			}
		}

		return mailList;
	}

	/// <summary>
	/// Debug check: generates a fresh set through the shared mailList and compares its count with
	/// the number of distinct addresses, using Address equality.
	/// </summary>
	public void CheckEndlessMailContainsDuplicates()
	{
		Debug.Log("Generated mail: ");
		List<Mail> list = GetEndlessModeMail();
		List<Address> checkList = new List<Address>();

		for (int i = 0; i < list.Count; i++)
		{
			checkList.Add(list[i].Address);
		}

		if (list.Count != checkList.Distinct().Count())
		{
			Debug.LogError("List contains duplicates");
		}
		else
        {
			Debug.Log("List does not contain any duplicates");
		}
	}

	/// <summary>
	/// Runs at most once per day and clears all lists first. After the last day of the last year it
	/// quits to the credits without calling done. With no campaign mail on a fresh day, except
	/// Seasons Greetings day 29, it marks the day generated, starts the end-of-workday conversation
	/// and advances the flow, again without done.
	/// </summary>
	public void GenerateMailSet(int day = 1, bool loadData = false, Action done = null) {
		if (mailGenerated) {
			return;
		}

		HasDeliveredMailForToday = false;

		if(postoffice != null && postoffice.Icon != null) {
			postoffice.Icon.enabled = false;
		}

		ClearDeliveries();
		// Load
		if(loadData && DataManager.CurrentLoad != null) {
			// On a load, the saved day replaces the argument; after this only the day-29 check
			// reads it.
			day = DataManager.CurrentLoad.SaveData.Time.Day;
			PixelCrushers.DialogueSystem.PersistentDataManager.ApplySaveData(DataManager.CurrentLoad.GameData.DialogueSaveData.Data, PixelCrushers.DialogueSystem.DatabaseResetOptions.RevertToDefault);

		}
		if(TimeManager.HasInstance && TimeManager.Instance.Timer != null && 
			TimeManager.Instance.Timer.GameTime.Day > TimeManager.LAST_DAY && TimeManager.Instance.Timer.GameTime.Year >= TimeManager.LAST_YEAR)
        {
			if(GameManager.HasInstance)
            {
				GameManager.Instance.QuitToMenuCredits();
            }
			return;
		}
		List<Mail> addressesMail = AddressManager.GetAddressesArticy();
		if(addressesMail != null && addressesMail.Count > 0 || TimeManager.Instance.IsIntroDay) {
			DeliveryData.AddressesMailToDeliver = addressesMail;
		} else if(!loadData)
        {
			// For Seasons Greetings on day 29 with no mail, generation carries on below with the
			// emptied list, so done still runs.
			if (GameManager.CurrentCampaign != Campaign.SeasonsGreetings || day != 29)
			{
				mailGenerated = true;
				DialogueManager.StartConversation("End of Workday Resets");

				if (GameManager.HasInstance)
				{

					Debug.Log("No mail. Flow handler calling Continue() Day: " + TimeManager.Instance.Timer.GameTime.Day);
					GameManager.Instance.FlowHandler.Continue(FlowHandler.State.Continue);
				}
				return;
			}
		}
		UpdateDeliveries();
		AddQuestMail();
		StoreMailInContainers();
		AddMapIcons();

		if(done != null) {
			done();
		}
		mailGenerated = true;
	}

	/// <summary>
	/// Only adds. Each mail not already in Deliveries, by List.Contains equality, is appended, and
	/// nothing is removed.
	/// </summary>
	public void UpdateDeliveries() {
		foreach(Mail thisDelivery in DeliveryData.AddressesMailToDeliver) {
			if(!DeliveryData.Deliveries.Contains(thisDelivery)) {
				DeliveryData.Deliveries.Add(thisDelivery);
			}		

		}
	}

	private void AddQuestMail() {

		// For quests active make sure they have their expected lines of dialogue and mail
		foreach(Quest thisQuest in DeliveryData.ActiveQuests) {
			thisQuest.AddQuestItemToInventory();
		}
	}

	/// <summary>
	/// Undelivered letters go to the hand inventory and packages to the truck; in endless mode the
	/// truck takes packages only. The truck list is then sorted by street and house number. For
	/// example, parcels for 500 and 200 on the same street end up with 200 first.
	/// </summary>
	public void StoreMailInContainers() {
		if(DeliveryData.AddressesMailToDeliver != null && DeliveryData.AddressesMailToDeliver.Count > 0) {
			foreach(Mail mail in DeliveryData.AddressesMailToDeliver) {
				// make sure it hasn't been delivered already
				if(!DeliveryData.MailDelivered.Contains(mail)) {
					if(!mail.IsPackage && !DeliveryData.MailInventory.Contains(mail)) {
						DeliveryData.MailInventory.Add(mail);
					}
					else if(!DeliveryData.MailInTruck.Contains(mail)) {
                        if (GameManager.EndlessMode && mail.IsPackage || !GameManager.EndlessMode)
                        {
							DeliveryData.MailInTruck.Add(mail);
						}						
                    }
				}
			}
			DeliveryData.MailInTruck = DeliveryData.MailInTruck.OrderBy(x => x.Address.Street).ThenBy(x => x.Address.Number).ToList();
		}
	}

	#region Quest Helpers
	/// <summary>
	/// Each quest item gets the next mail GUID from AddressManager's counter. During an active
	/// conversation it goes straight into the player's hands, otherwise into the truck. The
	/// Mortimer box goes to 400 E_Lakeview_Blvd on day 3 and to 200 Lake_Road on any other day.
	/// </summary>
	public void AddQuestItem(string name) {
		switch(GameManager.CurrentCampaign) {
			case Campaign.Classic:
				{
					if(name == quest_name_mortimer) {
						//Account for the hotfix day 3 quest change
						Mail mail = new Mail(Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.Day == 3 ? new Address(400, Street.E_Lakeview_Blvd) : new Address(200, Street.Lake_Road), Mail.MailType.ItemCatBoxMortimer);
						mail.GUID = AddressManager.lastMailGeneratedID;
						AddressManager.lastMailGeneratedID++;
						if (!DeliveryData.AddressesMailToDeliver.Contains(mail)) {
							DeliveryData.AddressesMailToDeliver.Add(mail);
						}
						UpdateDeliveries();
						if (DialogueManager.IsConversationActive) {
							PickupPackage(mail, false);
						} else {
							if (!DeliveryData.MailInTruck.Contains(mail)) {
								DeliveryData.MailInTruck.Add(mail);
							}
						}
						UpdatePassengerItem();
					}
					break;
				}
			case Campaign.SeasonsGreetings:
				if(name == quest_name_package_maureen) {
					Mail mail = new Mail(new Address(500, Street.Lake_Road), Mail.MailType.ParcelLarge_1);
					mail.GUID = AddressManager.lastMailGeneratedID;
					AddressManager.lastMailGeneratedID++;
					if(!DeliveryData.AddressesMailToDeliver.Contains(mail)) {
						DeliveryData.AddressesMailToDeliver.Add(mail);
					}
					UpdateDeliveries();
					if(DialogueManager.IsConversationActive) {
						PickupPackage(mail, false);
					} else {
						if(!DeliveryData.MailInTruck.Contains(mail)) {
							DeliveryData.MailInTruck.Add(mail);
						}
					}
					UpdatePassengerItem();
				} else if(name == quest_name_pie) {
					// The pie has no address and is never added to AddressesMailToDeliver. It
					// reaches the inventory only through PickupPackage during a conversation.
					Mail mail = new Mail(null, Mail.MailType.ParcelPieBox);
					mail.GUID = AddressManager.lastMailGeneratedID;
					AddressManager.lastMailGeneratedID++;
					UpdateDeliveries();
					if(DialogueManager.IsConversationActive) {
						PickupPackage(mail, false);
					}

					UpdatePassengerItem();
				}
				break;
		}
	}

	/// <summary>
	/// The GUID counter advances even when the item is not added. Mortimer is added only if no mail
	/// of any kind targets that address. The movie box checks address and type together, so a
	/// letter already at that address blocks the cat box but not the movie box.
	/// </summary>
	public void PickupQuestItem(string name, Address address) {
		if(name == quest_name_mortimer) {

			Mail mail = new Mail(address, Mail.MailType.ItemCatBoxMortimer);
			mail.GUID = AddressManager.lastMailGeneratedID;
			AddressManager.lastMailGeneratedID++;
			// If it's not already added to the pile then we add it.
			if(DeliveryData.AddressesMailToDeliver.TrueForAll(x => x.Address != mail.Address)) {
				if(!DeliveryData.AddressesMailToDeliver.Contains(mail)) {
					DeliveryData.AddressesMailToDeliver.Add(mail);
				}
				UpdateDeliveries();
				if(DialogueManager.IsConversationActive) {
					PickupPackage(mail, false);
				} else {
					if(!DeliveryData.MailInTruck.Contains(mail)) {
						DeliveryData.MailInTruck.Add(mail);
					}
				}
				UpdatePassengerItem();
			}
		} else if(name == quest_name_moviebox) {
			Mail mail = new Mail(address, Mail.MailType.ItemMovieBox);
			mail.GUID = AddressManager.lastMailGeneratedID;
			AddressManager.lastMailGeneratedID++;
			// If it's not already added to the pile then we add it.
			if(DeliveryData.AddressesMailToDeliver.TrueForAll(x => x.Address != mail.Address || x.Type != mail.Type)) {
				if(!DeliveryData.AddressesMailToDeliver.Contains(mail)) {
					DeliveryData.AddressesMailToDeliver.Add(mail);
				}
				UpdateDeliveries();

				if(DialogueManager.IsConversationActive) {
					PickupPackage(mail, false);
				} else {
					if(!DeliveryData.MailInTruck.Contains(mail)) {
						DeliveryData.MailInTruck.Add(mail);
					}
				}
				UpdatePassengerItem();
			}
		}
	}

	/// <summary>
	/// Finds the quest mail by type in Classic and by the fixed 500 Lake_Road address in Seasons
	/// Greetings. GetMail may also pass a truck match to the truck inventory. The HoldingItem
	/// animator flag is cleared even when no mail is found.
	/// </summary>
	public void DeliverQuestItem(string name) {
		switch(GameManager.CurrentCampaign) {
			case Campaign.Classic:
				if(name == quest_name_mortimer) {
					Mail mail = PlayerManager.Instance.GetMail(Mail.MailType.ItemCatBoxMortimer);
					if(mail != null) {
						PlayerManager.Instance.DeliverMail(mail);
						if(mail.IsPackage) {
							PlayerManager.Instance.RemovePackage();
						}
						PlayerManager.Instance.UpdatePassengerItem();
					}
					PlayerManager.Instance.PlayerController.PlayerAnimator.SetBool("HoldingItem", false);
				}
				break;
			case Campaign.SeasonsGreetings:
				if(name == quest_name_package_maureen) {
					Mail mail = PlayerManager.Instance.GetMail(new Address(500, Street.Lake_Road));
					if(mail != null) {
						PlayerManager.Instance.DeliverMail(mail);
						if(mail.IsPackage) {
							PlayerManager.Instance.RemovePackage();
						}
						PlayerManager.Instance.UpdatePassengerItem();
					}
					PlayerManager.Instance.PlayerController.PlayerAnimator.SetBool("HoldingItem", false);
				}
				break;
		}
	}

	/// <summary>
	/// Same steps as the campaign overload, but both quests look the mail up by the given address.
	/// </summary>
	public void DeliverQuestItem(string name, Address address) {
		if(name == quest_name_mortimer) {
			Mail mail = PlayerManager.Instance.GetMail(address);
			if(mail != null) {
				PlayerManager.Instance.DeliverMail(mail);
				if(mail.IsPackage) {
					PlayerManager.Instance.RemovePackage();
				}
				PlayerManager.Instance.UpdatePassengerItem();
			}
			PlayerManager.Instance.PlayerController.PlayerAnimator.SetBool("HoldingItem", false);
		} else if(name == quest_name_moviebox) {
			Mail mail = PlayerManager.Instance.GetMail(address);
			if(mail != null) {
				PlayerManager.Instance.DeliverMail(mail);
				if(mail.IsPackage) {
					PlayerManager.Instance.RemovePackage();
				}
				PlayerManager.Instance.UpdatePassengerItem();
			}
			PlayerManager.Instance.PlayerController.PlayerAnimator.SetBool("HoldingItem", false);
		}
	}

	/// <summary>
	/// Quest names are matched by exact, case-sensitive string comparison against these values.
	/// </summary>
	public readonly string quest_name_mortimer = "mortimer";
	public readonly string quest_name_moviebox = "moviebox";
	public readonly string quest_name_package_maureen = "package_maureen";
	public readonly string quest_name_pie = "pie";
	#endregion

	private void AddMapIcons() {
		AddMailboxIconsToMaps();
		AddDoorbellIconsToMaps();
	}

	/// <summary>
	/// Hides every doorbell waypoint, then shows it again for each package in the truck that is not
	/// an item. Packages already in the hands get no doorbell icon. In Seasons Greetings only
	/// doorbells whose object is active are registered.
	/// </summary>
	private void AddDoorbellIconsToMaps() {
		// Don't forget to add the doorbells
		foreach(InteractableDoorbell bell in Extensions.GetAllObjectsInScene<InteractableDoorbell>()) {
			
			bell.mailWaypoint.gameObject.SetActive(false);

			foreach(Mail mail in DeliveryData.MailInTruck) {
				// if it's a package, they can be combined
				if(bell.Address == mail.Address && mail.IsPackage && !mail.IsItem) {
					if(GameManager.CurrentCampaign == Campaign.SeasonsGreetings) {
						if(bell.gameObject.activeSelf) {
							SimpleSingleton<MinimapWaypoint>.Instance.RegisterDoorbell(bell.gameObject, mail, bell.mailWaypoint);
							bell.mailWaypoint.gameObject.SetActive(true);
						}
					} else {
						SimpleSingleton<MinimapWaypoint>.Instance.RegisterDoorbell(bell.gameObject, mail, bell.mailWaypoint);
						bell.mailWaypoint.gameObject.SetActive(true);
					}
				}
			}
		}
	}

	/// <summary>
	/// Hides every mailbox icon, then registers letters that are neither packages nor items.
	/// Mailboxes whose object has no scene name are skipped. An address already present in the
	/// minimap list is not registered again, so each address gets at most one mailbox entry.
	/// </summary>
	private void AddMailboxIconsToMaps() {
		// Don't forget to add the mailbox icons
		foreach(Mailbox mailbox in Extensions.GetAllObjectsInScene<Mailbox>()) {
			
			mailbox.mailboxIcon.gameObject.SetActive(false);
			
			foreach(Mail mail in DeliveryData.AddressesMailToDeliver) {
				if(mailbox.Address == mail.Address && !mail.IsPackage && !mail.IsItem) {
					if (string.IsNullOrEmpty(mailbox.gameObject.scene.name)) {
						break;
					}
					if(SimpleSingleton<MinimapWaypoint>.Instance.mailboxObjects.Find(x => x.mail.Address == mail.Address) == null) {
						SimpleSingleton<MinimapWaypoint>.Instance.RegisterMailBoxes(mailbox.gameObject, mail, mailbox.mailboxIcon);
						mailbox.mailboxIcon.gameObject.SetActive(true);
					}
				}
			}
		}
	}

	private void AddCustomIconToMap(Address address, string icon) {
		// Don't forget to add the doorbells
		foreach(InteractableDoorbell bell in Extensions.GetAllObjectsInScene<InteractableDoorbell>()) {
			foreach(Mail mail in DeliveryData.AddressesMailToDeliver) {
				if(bell.Address == mail.Address) {
					SimpleSingleton<MinimapWaypoint>.Instance.RegisterDoorbell(bell.gameObject, mail, bell.mailWaypoint);
					bell.mailWaypoint.gameObject.SetActive(true);
				}
			}
		}
	}

	/// <summary>
	/// Empties all five delivery lists and the daily flag; ActiveQuests is left as it is.
	/// </summary>
	private void ClearDeliveries() {
		HasDeliveredMailForToday = false;
		DeliveryData.Deliveries.Clear();
		DeliveryData.MailDelivered.Clear();
		DeliveryData.AddressesMailToDeliver.Clear();
		DeliveryData.MailInTruck.Clear();
		DeliveryData.MailInventory.Clear();
	}

	/// <summary>
	/// Hide text but don't disable the combo which will destroy the text positioning
	/// </summary>
	private void ResetDeliveryText(TMProImageCombo combo) {
		combo.text.text = string.Empty;
		combo.image.enabled = false;
	}

	/// <summary>
	/// Blanks every row, then fills letter and package rows separately from Deliveries, each sorted
	/// by street and number. Entries beyond the row count are not shown. For example, 12 letters
	/// with 10 rows hide the last two in sort order.
	/// </summary>
	public void UpdateMailUI() {

		for(int i = 0; i < DeliveryTextsLetters.Count; ++i) {
			ResetDeliveryText(DeliveryTextsLetters[i]);
		}

		for(int i = 0; i < DeliveryTextsPackages.Count; ++i) {
			ResetDeliveryText(DeliveryTextsPackages[i]);
		}

		Mail[] listPackages = DeliveryData.Deliveries.Where(x => x.IsPackage).ToList().OrderBy(x => x.Address.Street).ThenBy(x => x.Address.Number).ToArray();
		Mail[] listLetters = DeliveryData.Deliveries.Where(x => !x.IsPackage).ToList().OrderBy(x => x.Address.Street).ThenBy(x => x.Address.Number).ToArray();

		for(int i = 0; i < listLetters.Length; ++i) {
			if(i <= DeliveryTextsLetters.Count - 1) {
				TMProImageCombo combo = DeliveryTextsLetters[i];
				SetDeliveryText(listLetters[i], combo);
			}
		}
		for(int i = 0; i < listPackages.Length; ++i) {
			if(i <= DeliveryTextsPackages.Count - 1) {
				TMProImageCombo combo = DeliveryTextsPackages[i];
				SetDeliveryText(listPackages[i], combo);
			}
		}
	}

	/// <summary>
	/// The localizer is off while the raw address string is written, and its field name is reset
	/// before it is switched back on. The row's image is enabled only for delivered mail.
	/// </summary>
	private void SetDeliveryText(Mail delivery, TMProImageCombo line) {
		line.textLocalizer.enabled = false;
		line.text.transform.parent.gameObject.SetActive(true);
		line.text.text = delivery.Address.ToString();
		line.image.enabled = delivery.IsDelivered;

		line.textLocalizer.ResetLocalizedFieldName();
		line.textLocalizer.enabled = true;
	}

	public List<TMProImageCombo> DeliveryTextsLetters;
    public List<TMProImageCombo> DeliveryTextsPackages;
	/// <summary>
	/// Shared guard for both generators. It is set when generation finishes or is skipped, and
	/// OnNextDay clears it.
	/// </summary>
	public bool mailGenerated = false;

	/// <summary>
	/// True if any of today's deliveries targets the same address, whatever its type or delivered
	/// state.
	/// </summary>
	public bool CanDeliverMail(Mail mail) {
		foreach(Mail d in DeliveryData.Deliveries) {
			if(d.Address == mail.Address) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Complete means truck and hands are both empty and no active quest is marked as required to
	/// finish the day. The Deliveries list itself is not consulted.
	/// </summary>
	public bool HasCompletedDailyDeliveries() {
        if (DeliveryData.MailInTruck.Count == 0 && DeliveryData.MailInventory.Count == 0) {
			return !DeliveryData.ActiveQuests.Exists(q => q.IsRequiredToFinishDay);
		}
		return false;
	}
	public delegate void ClickAction(Mail mail);
	public delegate void AnimationAction();

	public static event ClickAction OnMailDelivered;

	public static event AnimationAction OnAnimateMailbox;
	/// <summary>
	/// Each Animate method from here on raises its static event only when a listener is attached;
	/// with none, the call does nothing.
	/// </summary>
	public void AnimateMailbox() {
		if(OnAnimateMailbox != null) {
			OnAnimateMailbox();
		}
	}
	public static event AnimationAction OnAnimateCargoOpen;
	public static event AnimationAction OnAnimateCargoOpenDone;
	public static event AnimationAction OnAnimateCargoClose;

	public void AnimateCargoOpenDone() {
		if(OnAnimateCargoOpenDone != null) {
			OnAnimateCargoOpenDone();
		}
	}

	public void AnimateCargoOpen() {
		if(OnAnimateCargoOpen != null) {
			OnAnimateCargoOpen();
		}
	}

	public void AnimateCargoClose() {
		if(OnAnimateCargoClose != null) {
			OnAnimateCargoClose();
		}
	}


	public static event AnimationAction OnAnimateDeliver;

	public void AnimateTakeLetter()
    {
		if(LetterObject != null)
        {
			LetterObject.gameObject.SetActive(true);
		}
	}

	public void AnimateDepositLetter()
    {
		if (LetterObject != null)
		{
			LetterObject.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Raises the deliver event first, then hides the held letter object.
	/// </summary>
	public void AnimateDeliver() {
		if(OnAnimateDeliver != null) {
			OnAnimateDeliver();
		}

		AnimateDepositLetter();
	}

	public static event AnimationAction OnAnimateDeliverParcel;

	[Tooltip("Threshold for distance between package and whatever is below it. Anything lower than this value would trigger the higher drop animation.")]
	public float packageDropDistanceThreshold = 0.8f;

	/// <summary>
	/// The recorded hand position is used only by the selection gizmo below.
	/// </summary>
	public void AnimateDeliverParcel() {
		if(OnAnimateDeliverParcel != null) {
			OnAnimateDeliverParcel();
		}
		parcelDropLocation = ParcelParent.position;
	}

	Vector3 parcelDropLocation = Vector3.zero;
	/// <summary>
	/// Draws a unit cube at the last recorded drop position, which stays at the origin until a
	/// parcel is delivered.
	/// </summary>
	void OnDrawGizmosSelected() {
		Gizmos.DrawCube(parcelDropLocation, Vector3.one);
	}

	public static event AnimationAction OnAnimatePickup;
	public void AnimatePickup() {
		if(OnAnimatePickup != null) {
			OnAnimatePickup();
		}
	}

	public GameObject LetterObject;

	public PhysicMaterial PhysicMaterialFriction;

	private const string DELIVERED_ALL_MAIL_MUSING_KEY = "Delivered All Mail Musings";

	[HideInInspector]
	public Mail LastDeliveredParcel;

	/// <summary>
	/// Right now this is used during the scene to mark a delivery as complete
	/// and used to clean it up at the end of the day.
	/// </summary>

	public bool DeliverMail(Mail mail, bool fromConversation = false) {
		// Succeeds only for mail that is in Deliveries (by ==) and also in the hand inventory;
		// otherwise the UI is refreshed and false returned. A success marks the mail delivered and
		// sets the Lua variable Addresses.<Street>_<Number> to 0, for example
		// Addresses.Lake_Road_500. It then moves the mail to MailDelivered, refreshes the list,
		// notifies listeners and removes its minimap entry.
		for(int i = 0; i < DeliveryData.Deliveries.Count; ++i) {
			if(DeliveryData.Deliveries[i] == mail) {
				if(DeliveryData.MailInventory.Any(x => x == mail)) {
					mail.IsDelivered = true;
					DeliveryData.Deliveries[i].IsDelivered = true;

					//set variable
					PixelCrushers.DialogueSystem.DialogueLua.SetVariable("Addresses." + mail.Address.Street.ToString() + "_" + mail.Address.Number, 0);

					// Packages also drop the parcel pose, blend the holding value to 0 over 0.25
					// seconds, and are remembered as LastDeliveredParcel.
					if(mail.IsPackage) {
						PlayerController.PlayerAnimator.SetBool("HoldingParcel", false);
						StartCoroutine(Extensions.SetFloatBlend(PlayerController.PlayerAnimator, "HoldingSomethingBlendValue", 0f, 0.25f));
						LastDeliveredParcel = mail;
					}

					UpdateDelivery(mail);
					UpdateMailUI();

					OnMailDelivered?.Invoke(DeliveryData.Deliveries[i]);
					SimpleSingleton<MinimapWaypoint>.Instance.RemoveMailbox(mail);

					if(HasCompletedDailyDeliveries()) {

                        // Inside a conversation, the completion check waits until the conversation
                        // ends. Otherwise completion fires now and the delivered-all-mail musing
                        // starts.
                        if (fromConversation)
                        {
							GameManager.Instance.OnConversationEnd.AddListener(RefreshDeliveriesComplete);
						}
                        else
                        {
							InvokeOnDayDeliveriesComplete();
							CustomDialogueManager.StartMusing(DELIVERED_ALL_MAIL_MUSING_KEY);
						}

						return true;
					}
					return true;
				}
			}
		}
		UpdateMailUI();
		return false;
	}

	/// <summary>
	/// One-shot: it detaches itself, then checks completion again at the time the conversation
	/// ends.
	/// </summary>
	public void RefreshDeliveriesComplete() {
		GameManager.Instance.OnConversationEnd.RemoveListener(RefreshDeliveriesComplete);
		if(HasCompletedDailyDeliveries()) {
			InvokeOnDayDeliveriesComplete();
		}
	}

	/// <summary>
	/// Also detaches itself from OnConversationEnd, so if it was attached there it fires only once.
	/// </summary>
	public static void InvokeOnDayDeliveriesComplete() {
		GameManager.Instance.OnConversationEnd.RemoveListener(InvokeOnDayDeliveriesComplete);
		OnDayDeliveriesComplete?.Invoke();
	}

	public delegate void MailDeliveryComplete();
	public static event MailDeliveryComplete OnDayDeliveriesComplete;

	/// <summary>
	/// Hides the hand object and drops the reference. Unlike StorePackage, it neither releases the
	/// object to the pool nor changes any mail list.
	/// </summary>
	public void RemovePackage() {
		PackageParent.SetActive(false);
		if(package != null) {
			package.SetActive(false);
		}
		UnlinkPackage();
	}

	/// <summary>
	/// Adds the mail to MailDelivered at most once and takes it out of the hand inventory; the
	/// truck list is not touched.
	/// </summary>
	private void UpdateDelivery(Mail mail) {
		if(!DeliveryData.MailDelivered.Contains(mail)) {
			DeliveryData.MailDelivered.Add(mail);
		}

		if(DeliveryData.MailInventory.Contains(mail)) {
			DeliveryData.MailInventory.Remove(mail);
		}
	}

	/// <summary>
	/// Marks every delivery as done and strips it from truck and hands. Hand visuals and animator
	/// flags are reset inside the loop, once per mail. Completion is broadcast only if the day then
	/// counts as complete, a listener exists and the flag allows it, so a required quest still
	/// blocks it.
	/// </summary>
	public void CheatDeliverAllMail(bool broadcastMailComplete = true) {
		for(int i = 0; i < DeliveryData.Deliveries.Count; ++i) {
			Mail mail = DeliveryData.Deliveries[i];
			mail.IsDelivered = true;
			//set variable
			PixelCrushers.DialogueSystem.DialogueLua.SetVariable("Addresses." + mail.Address.Street.ToString() + "_" + mail.Address.Number, 0);
			if(!DeliveryData.MailDelivered.Contains(mail)) {
				DeliveryData.MailDelivered.Add(mail);
			}
			if(DeliveryData.MailInTruck.Contains(mail)) {
				DeliveryData.MailInTruck.Remove(mail);
			}
			if(DeliveryData.MailInventory.Contains(mail)) {
				DeliveryData.MailInventory.Remove(mail);
			}

			SimpleSingleton<MinimapWaypoint>.Instance.RemoveMailbox(mail);

			if(IsHoldingPackage) {
				RemovePackage();
			}
			PlayerController.PlayerAnimator.SetBool("HoldingItem", false);
			PlayerController.PlayerAnimator.SetBool("HoldingParcel", false);
            StartCoroutine(Extensions.SetFloatBlend(PlayerController.PlayerAnimator, "HoldingSomethingBlendValue", 0f, 0.25f));
        }
		UpdateMailUI();

        if (SimpleSingleton<MinimapWaypoint>.Instance.mailboxObjects != null)
        {
			foreach (var item in SimpleSingleton<MinimapWaypoint>.Instance.mailboxObjects)
			{
				if (item != null)
				{
					item.icon.gameObject.SetActive(false);
					MapIconManager.Instance.RemoveMailIcon(item);
				}
			}
		}

		if(HasCompletedDailyDeliveries() && OnDayDeliveriesComplete != null && broadcastMailComplete) {
			InvokeOnDayDeliveriesComplete();
		}
	}

	private IEnumerator UpdatePackageVisualsDelayed() {
		yield return null;
		UpdatePackageVisuals();
	}

	/// <summary>
	/// With a package that is not an item, HoldingParcel and HoldingItem are both true and the
	/// index is 0. With an item, HoldingParcel is false and the index is 1. Animator parameters
	/// change only while the animator is active and enabled.
	/// </summary>
	public void UpdatePackageVisuals() {
		if(!OverrideItemAnimations) {
			PackageParent.SetActive(IsHoldingPackage);
			if(package != null && IsHoldingPackage) {
				package.SetActive(IsHoldingPackage);
			}

			if(PlayerController.PlayerAnimator.isActiveAndEnabled) {
				PlayerController.PlayerAnimator.SetBool("HoldingParcel", IsHoldingPackage && !IsHoldingItem);
				PlayerController.PlayerAnimator.SetBool("HoldingItem", IsHoldingPackage || IsHoldingItem);
				PlayerController.PlayerAnimator.SetFloat("HoldingSomethingIndex", IsHoldingItem ? 1f : 0f);
				StartCoroutine(Extensions.SetFloatBlend(PlayerController.PlayerAnimator, "HoldingSomethingBlendValue", IsHoldingPackage || IsHoldingItem ? 1f : 0f, 0.25f));
			}
		}
	}

	/// <summary>
	/// Returns true if the player is currently equipped with a package that was meant for this address
	/// </summary>
	public bool HasMailForAddressEquipped(Address address) {
		// Counts only packages in the hands; letters for the same address do not make it true.
		for(int i = 0; i < Instance.DeliveryData.MailInventory.Count; ++i) {
			if(Instance.DeliveryData.MailInventory[i].Address == address && Instance.DeliveryData.MailInventory[i].IsPackage) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True once any mail for that address has been delivered today, whatever its type.
	/// </summary>
	public bool HasMailForAddressBeenDelivered(Address address) {
		for(int i = 0; i < Instance.DeliveryData.MailDelivered.Count; ++i) {
			if(Instance.DeliveryData.MailDelivered[i].Address == address) {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Checks only packages waiting in the truck.
	/// </summary>
	public bool HasMailForThisAddressStored(Address address) {
		for(int i = 0; i < Instance.DeliveryData.MailInTruck.Count; ++i) {
			if(Instance.DeliveryData.MailInTruck[i].Address == address && Instance.DeliveryData.MailInTruck[i].IsPackage) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True if any of today's deliveries, delivered or not, targets the address.
	/// </summary>
	public bool AddressHasMailToday(Address address) {
		for(int i = 0; i < Instance.DeliveryData.Deliveries.Count; ++i) {
			if(Instance.DeliveryData.Deliveries[i].Address == address) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Keeps one package in hand. A held package is first stored back in the truck, and the
	/// previous hand object returns to the pool. A pooled copy of the prefab for this mail type is
	/// then spawned, reset to zero position, unit scale and identity rotation under the right
	/// parent, and the animator is set for an item or a parcel.
	/// </summary>
	public void PickupPackage(Mail mail, bool visualize) {
		if(IsHoldingPackage) {
			StorePackage();
		}

		if(PackageParent != null) {
			PackageParent.SetActive(true);
		}

		if(package != null) {
			package.SetActive(false);
			ObjectPoolManager.StaticReleaseObject(package);
		}

        GameObject prefabData = Instance.PackageManager.GetValue().MailPrefabsList.Find(x => x.MailType == mail.Type).Prefab;
		if (prefabData != null) {
			package = ObjectPoolManager.StaticSpawnObject(prefabData);
			if (package != null){
				package.transform.RecursiveNameToLayer("Default");

				RotateObject rotateObject = package.GetComponent<RotateObject>();
                if (rotateObject != null)
                {
					rotateObject.enabled = false;
                }

				package.SetActive(true);

				if (mail.Type == Mail.MailType.ItemMovieBox && MovieboxParent != null)
				{
					package.transform.SetParent(MovieboxParent.transform);
				}
				else
				{
					package.transform.SetParent(PackageParent.transform);
				}
				
				// Indexes the spawned copy with the prefab's child count, which requires both
				// hierarchies to have the same number of children.
				if (mail.Type == Mail.MailType.ItemCatBoxMortimer) {
					package.transform.GetChild(prefabData.transform.childCount - 1).localPosition = Vector3.zero;
				}
				package.transform.localPosition = Vector3.zero;
				package.transform.localScale = Vector3.one;
				package.transform.localRotation = Quaternion.identity;

				MailSizeIdentifier id = package.GetComponent<MailSizeIdentifier>();
                if (id != null)
                {
					// The size enum is cast to int and then passed on as the float ParcelSize
					// parameter.
					UpdateMailSizeAnimator((int)id.size);
                }
				
                // Renderers showing one of the unlit inventory materials are switched to its base
                // material. Assigning renderer.material gives that renderer its own material
                // instance.
                foreach (var renderer in package.GetComponentsInChildren<MeshRenderer>())
                {
                    foreach (var mat in Instance.InventoryMaterials)
                    {
                        if(renderer.sharedMaterial == mat.unlitMaterial)
						{
							renderer.material = mat.baseMaterial;
						}
                    }
                }
			}
		}
        else {
			Debug.LogError("Failed to find prefab in dictionary: " + mail.Type);
		}
        if (mail.Type == Mail.MailType.ItemCatBoxMortimer || mail.Type == Mail.MailType.ItemMovieBox) {
			PlayerController.PlayerAnimator.SetBool("HoldingItem", true);
			PlayerController.PlayerAnimator.SetBool("HoldingParcel", false);
			PlayerController.PlayerAnimator.SetFloat("HoldingSomethingIndex", 1f);
			StartCoroutine(Extensions.SetFloatBlend(PlayerController.PlayerAnimator, "HoldingSomethingBlendValue", 1f, 0.25f));
        }
        else {
			PlayerController.PlayerAnimator.SetBool("HoldingItem", false);
			PlayerController.PlayerAnimator.SetBool("HoldingParcel", true);
			PlayerController.PlayerAnimator.SetFloat("HoldingSomethingIndex", 0f);
			StartCoroutine(Extensions.SetFloatBlend(PlayerController.PlayerAnimator, "HoldingSomethingBlendValue", 1f, 0.25f));
		}

		// The lists move the mail from truck to hands even when no prefab was found.
		if (!DeliveryData.MailInventory.Contains(mail)) {
			DeliveryData.MailInventory.Add(mail);
		}
		if (DeliveryData.MailInTruck.Contains(mail)) {
			DeliveryData.MailInTruck.Remove(mail);
		}
		// A non-package is logged but still stays in the hand inventory.
		if(!mail.IsPackage) {
			Debug.LogError("Attempted to pick up a package, which was not labeled as one. Please check to see if you passed the wrong object.");
		}
	}

	private const string PARCEL_SIZE_PARAM = "ParcelSize";
	public void UpdateMailSizeAnimator(float size) {
		PlayerController.PlayerAnimator.SetFloat(PARCEL_SIZE_PARAM, size);
	}

	/// <summary>
	/// Takes the first package in the hands, returns its object to the pool, clears the holding
	/// animation and moves the mail back into the truck list.
	/// </summary>
	public void StorePackage() {
		if (DeliveryData.MailInventory.Count > 0 && IsHoldingPackage) {
			Mail mail = DeliveryData.MailInventory.FirstOrDefault(x => x.IsPackage);
			if(mail != null) {
				PackageParent.SetActive(false);
				if(package != null) {
					package.SetActive(false);
					ObjectPoolManager.StaticReleaseObject(package);
					UnlinkPackage();
				}
				PlayerController.PlayerAnimator.SetBool("HoldingParcel", false);
				PlayerController.PlayerAnimator.SetBool("HoldingItem", false);
                StartCoroutine(Extensions.SetFloatBlend(PlayerController.PlayerAnimator, "HoldingSomethingBlendValue", 0f, 0.25f));

				if(!DeliveryData.MailInTruck.Contains(mail)) {
					DeliveryData.MailInTruck.Add(mail);
				}
				if(DeliveryData.MailInventory.Contains(mail)) {
					DeliveryData.MailInventory.Remove(mail);
				}
			}
		}
	}

	/// <summary>
	/// Like StorePackage, but the mail leaves the hands without returning to the truck, so it ends
	/// up in neither list.
	/// </summary>
	public void RemovePackageFull() {
		if(DeliveryData.MailInventory.Count > 0 && IsHoldingPackage) {
			Mail mail = DeliveryData.MailInventory.FirstOrDefault(x => x.IsPackage);
			if(mail != null) {
				PackageParent.SetActive(false);
				if(package != null) {
					package.SetActive(false);
					ObjectPoolManager.StaticReleaseObject(package);
				}
				PlayerController.PlayerAnimator.SetBool("HoldingParcel", false);
				PlayerController.PlayerAnimator.SetBool("HoldingItem", false);
                StartCoroutine(Extensions.SetFloatBlend(PlayerController.PlayerAnimator, "HoldingSomethingBlendValue", 0f, 0.25f));

				if(DeliveryData.MailInventory.Contains(mail)) {
					DeliveryData.MailInventory.Remove(mail);
				}
			}
		}
	}

	/// <summary>
	/// The parked bag copies whether the in-truck bag was visible before the in-truck bag is
	/// hidden.
	/// </summary>
	public void DisableMailbagVisuals() {
		if(DeliveryTruckMailBag != null) {
			DeliveryTruckParkedMailBag.SetActive(DeliveryTruckMailBag.activeInHierarchy);
			DeliveryTruckMailBag.SetActive(false);
		}
	}

	public Transform ParcelParent {
		get {
			return PlayerController.ParcelParent;
		}
	}

	/// <summary>
	/// Derived only from the hand inventory, never from the visuals; it is false when the data or
	/// list is null or empty.
	/// </summary>
	public bool IsHoldingPackage {
		get {
			if(DeliveryData != null && DeliveryData.MailInventory != null && DeliveryData.MailInventory.Count > 0) {
				return DeliveryData.MailInventory.Any(x => x.IsPackage);
			}

			return false;
		}
	}

	public bool IsHoldingItem {
		get {
			if(DeliveryData != null && DeliveryData.MailInventory != null && DeliveryData.MailInventory.Count > 0) {
				return DeliveryData.MailInventory.Any(x => x.IsItem);
			}

			return false;
		}
	}

	/// <summary>
	/// First package in the hands, or null when none is held.
	/// </summary>
	public Mail PackageHeld {
		get {
			return DeliveryData.MailInventory.Find(x => x.IsPackage);
		}
	}

	/// <summary>
	/// Pairs PickupPackage uses to swap an unlit material for its lit base version on the hand-held
	/// copy.
	/// </summary>
	[Serializable]
	public class InventoryMaterialPair {
		public Material baseMaterial;
		public Material unlitMaterial;
	}

	public Material[][] PackageMaterials;
	public InventoryMaterialPair[] InventoryMaterials;
	public Material PackageMaterial;
	public Material PackageMaterialUnlit;

	public void UnlinkPackage() {
		package = null;
	}

	[FormerlySerializedAs("weekendEventHandler")]
	public SpecialEventHandler specialEventHandler;

	[HideInInspector]
	public BreathSmokeController PlayerBreathEffect;
	public static bool IsMouseOverInteractable { get; internal set; }

	/// <summary>
	/// Searched in the scene on first use and cached. The search runs again while the result is
	/// still null.
	/// </summary>
	public AddressManager AddressManager {
		get {
			if (_addressManager == null) {
				_addressManager = FindObjectOfType<AddressManager>();
			}
			return _addressManager;
		}
	}

	private AddressManager _addressManager;
	public Image ClipboardImage;

	private Coroutine showClipboardRoutine;
	/// <summary>
	/// Each call starts a new fade and overwrites the stored handle; it does not stop a fade that
	/// is already running.
	/// </summary>
	public void ShowClipboard() {
		showClipboardRoutine = StartCoroutine(FadeClipboard(5f));
	}

	public void ShowClipboard(float duration = 5f) {
		showClipboardRoutine = StartCoroutine(FadeClipboard(duration));
	}

	[FormerlySerializedAs("MailTruckInventory")]
	public WorldSpaceMailTruckInventory worldSpaceMailTruckInventory;

	public Color clipboardTextColor = new Color(65f / 255f, 61f / 255f, 135f / 255f, 1f);
	/// <summary>
	/// Fades the clipboard to white and the text to blue, starting from clear. Unscaled time keeps
	/// the fade running while timeScale is 0. For example, duration 5 gives a rate of 0.2 per
	/// second, about 300 frames at 60 fps. The colours snap to their final values and the handle
	/// clears at the end.
	/// </summary>
	public IEnumerator FadeClipboard(float duration) {
		ClipboardImage.color = Color.clear;
		MailText.color = Color.clear;
		float i = 0f;
		float inRate = 1f / duration;
		while(i < 1) {
			i += Time.unscaledDeltaTime * inRate;
			ClipboardImage.color = Color.Lerp(Color.clear, Color.white, i);
			MailText.color = Color.Lerp(Color.clear, Color.blue, i);
			yield return null;
		}
		ClipboardImage.color = Color.white;
		MailText.color = Color.blue;
		showClipboardRoutine = null;
	}

	/// <summary>
	/// Object to represent the mail truck so that the player can teleport into the truck
	/// </summary>
	[Tooltip("Static representation of the truck, used to fake parking")]
	public GameObject MailTruckStatic;
	public GameObject FrankMailTruckStatic;

	private Animator mListAnimator;
	/// <summary>
	/// Taken lazily from this GameObject. It needs a bool parameter named Open, which follows
	/// showingDeliveryList.
	/// </summary>
	private Animator ListAnimator {
		get {
			if(mListAnimator == null) {
				mListAnimator = GetComponent<Animator>();
			}
			return mListAnimator;
		}
	}

	/// <summary>
	/// Kept in step with the animator's Open flag by every method that opens or closes the list.
	/// </summary>
	public bool showingDeliveryList = false;

	public float CameraDistanceTransition = 5f;

	private string mailText = string.Empty;
	public TextMeshProUGUI MailText;

	/// <summary>
	/// Load and the endless load path replace this whole instance, so references held to the old
	/// object go stale.
	/// </summary>
	public DeliveryData DeliveryData = new DeliveryData();

	public GameObject ReturnToPostOfficeTutorial;

	public bool Debugging = false;

	public List<PlayerTeleport> RespawnTeleports;

	public CampaignDependentReference<PackagePoolManager> PackageManager;

	/// <summary>
	/// The pooled object currently shown in the player's hands, or null once it is unlinked.
	/// </summary>
	public GameObject package; // package transform that is in player's hands
	public LayerMask packageDropLayer; // package drop layer mask

	/// <summary>
	/// Static daily flag. OnCompleteDailyDeliveries sets it; both generators and ClearDeliveries
	/// clear it.
	/// </summary>
	public static bool HasDeliveredMailForToday = false;
}
