/*
 * Trigger-collider door that registers itself in DoorManager.Doors under interiorName, where it
 * pairs with the door on the other side. While the player is in the trigger, an "Enter X" or "Exit
 * X" prompt shows, and releasing Interact calls Teleport, which fades to black and calls
 * TeleportPlayer once the screen is covered. TeleportPlayer, and CommandTeleportPlayer, the
 * instant variant DoorManager uses, rearrange camera priorities and follow distance, set the
 * static IsInsideInterior and the audio flags, record the active interior in save data, and move
 * the player to the opposite door's teleportLocation. Fast travel and autopilot events reset the
 * interior audio state.
 */
using UnityEngine;
using InControl;
using Prime31.TransitionKit;
using Cinemachine;

[RequireComponent(typeof(Collider))]
[System.Serializable]
public class InteractableDoor : MonoBehaviour
{
	/// <summary>
	/// True marks the inside door: using it takes the player out, and false takes the player in.
	/// </summary>
	[Tooltip("Is this door the inside or outside of the interior. This is used to match doors together, amongst other things.")]
	public bool inside;

	[Tooltip("Name of this interior. This value is shown to the player and used as a lookup key in a dictionary. NOTE! Make sure these keys match on both inside and outside doors. This is also displayed to the user.")]
	public string interiorName;

	[Tooltip("Object the player uses to determine position & rotation after teleporting.")]
	public GameObject teleportLocation;

	private string lastPositiveInputKey;

	const string keyAction1_ControllerPositive = "Action1";
	const string keyAction1_KeyboardPositive = "E";

	const string interactionTextPositiveInside = "Enter ";
	const string interactionTextPositiveOutside = "Exit ";

	private Collider _collider;

	public float indoorCamDistance = 2f;

	public CinemachineVirtualCamera sceneCamera;
	/// <summary>
	/// Captured in OnEnable from the follow camera's distance at that moment, and restored when the
	/// player leaves.
	/// </summary>
	private float followCamBackup;

	/// <summary>
	/// Static, so shared by every door and read by RefreshCameraDistance and the audio reset.
	/// </summary>
	public static bool IsInsideInterior;

	/// <summary>
	/// Set by trigger enter and stay, and cleared on exit; Update reacts to input only while it is
	/// true.
	/// </summary>
	bool listenForInput;
	public delegate void DoorTeleport ();
	public event DoorTeleport OnDoorTeleport;

	private void OnEnable ()
    {
		// The first door of a pair creates the entry with the other slot null, and the second
		// fills its own slot. A later door with the same name and side replaces the earlier one.
		if (DoorManager.Instance.Doors.ContainsKey (interiorName))
        {
			if (inside)
            {
				DoorManager.Instance.Doors [interiorName].insideDoor = this;
			}
			else
            {
				DoorManager.Instance.Doors [interiorName].outsideDoor = this;
			}
		}
        else
        {
			// DoorContent takes the inside door first, so each door lands in the slot that matches
			// its side.
			DoorManager.Instance.Doors.Add (interiorName, new DoorContent (inside ? this : null, inside ? null : this));
		}

		// Forced to a trigger so the player walks into it and the OnTrigger callbacks fire.
		if (!Collider.isTrigger)
        {
			Collider.isTrigger = true;
        }

        followCamBackup = GameManager.Instance.PlayerCameraController.smoothFollow.Distance;

		FastTravelPoint.OnPlayerFastTravel += OnFastTravel;
		AutoPilotPoint.OnPlayerAutoPilot   += OnAutoPilot;
	}

    private void OnDisable()
    {
		FastTravelPoint.OnPlayerFastTravel -= OnFastTravel;
		AutoPilotPoint.OnPlayerAutoPilot -= OnAutoPilot;
	}

	void OnFastTravel()
    {
		ResetInteriorAudioState ();
	}

	void OnAutoPilot()
	{
		ResetInteriorAudioState();
	}

	void ResetInteriorAudioState()
    {
		IsInsideInterior = false;

		if (GameManager.Instance.InteriorAmbienceController != null)
			GameManager.Instance.InteriorAmbienceController.SetInterior(IsInsideInterior);

		AudioControllerFMOD.IsInside = IsInsideInterior;
	}

    /// <summary>
    /// Looked up once with GetComponent and then cached.
    /// </summary>
    Collider Collider
    {
		get
        {
			if (_collider == null)
            {
				_collider = GetComponent<Collider>();
            }
			return _collider;
        }
    }

    bool IsPlayer(Collider other)
    {
		// Never counts while the player is in a vehicle; otherwise matches by the player
		// controller's tag.
		return !PlayerManager.Instance.IsInVehicle && other.CompareTag(PlayerManager.Instance.PlayerController.tag);
    }

	void Update()
    {
        if (listenForInput)
        {
			if (InputManager.Instance.PlayerInput.Interact.WasReleased)
			{
				// Refreshes the prompt before the fade starts.
				UpdateUI();
				Teleport();
			}
		}
	}

	public void Teleport()
    {
		//Check if in dictionary
		if (DoorManager.Instance.Doors.ContainsKey (interiorName)) {
			// One second to fade in, one second held black, one second to fade out.
			FadeTransition fadeTransition = new FadeTransition
			{
				fadeToColor = Color.black,
				durationIn = 1,
				durationOut = 1.0f,
				fadedDelay = 1.0f
			};
			// Removing before adding keeps repeated presses from subscribing twice; TeleportPlayer
			// also removes itself when it fires.
			TransitionKit.onScreenObscured -= TeleportPlayer;
			TransitionKit.onScreenObscured += TeleportPlayer;
			TransitionKit.instance.transitionWithDelegate(fadeTransition);
		}
    }
    
	/// <summary>
	/// Applies the indoor or saved outdoor distance according to IsInsideInterior, then pushes the
	/// same state to the ambience controller and FMOD.
	/// </summary>
	public void RefreshCameraDistance()
	{
		//Change cam distance
		if (IsInsideInterior)
        {
			ChangePlayerCamDistance (indoorCamDistance);
		}
        else
        {
			ChangePlayerCamDistance (followCamBackup);
		}

		if (GameManager.Instance.InteriorAmbienceController != null)
			GameManager.Instance.InteriorAmbienceController.SetInterior(IsInsideInterior);

		AudioControllerFMOD.IsInside = IsInsideInterior;
	}

	/// <summary>
	/// Same teleport as TeleportPlayer, but with no fade, no minimap fade and no
	/// transition-complete hook.
	/// </summary>
	public void CommandTeleportPlayer()
    {
        if (OnDoorTeleport != null)
        {
            OnDoorTeleport();
        }

		//Check if in dictionary
		if (DoorManager.Instance.Doors.ContainsKey (interiorName)) {
			InteractableDoor door;

            if (inside)
            {
				// Leaving: both scene cameras drop to 0 and the player camera goes to 100, so the
				// player camera takes over.
				int activeCameraPriority = 100;

                if (DoorManager.Instance.Doors[interiorName].outsideDoor.sceneCamera != null)
                {
					DoorManager.Instance.Doors [interiorName].outsideDoor.sceneCamera.Priority = 0;
				}
                if (DoorManager.Instance.Doors[interiorName].insideDoor.sceneCamera != null)
                {
					DoorManager.Instance.Doors [interiorName].insideDoor.sceneCamera.Priority = 0;
				}

				GameManager.Instance.PlayerCamera.Priority = activeCameraPriority;
				
                ChangePlayerCamDistance (followCamBackup);

                if(DataManager.CurrentSave != null)

                {
				    // Null records that no interior is active.
				    DataManager.CurrentSave.GameData.SetActiveInterior(null, GameManager.Instance.PlayerCamera.Priority);
                }
			}
            else if (!inside && DoorManager.Instance.Doors [interiorName].insideDoor.sceneCamera == null)
            {
				// Entering an interior with no scene camera only shortens the player camera
				// distance.
				ChangePlayerCamDistance (indoorCamDistance);
			}
            else
            {
				// Entering with a scene camera swaps the two priorities: player 100 and scene 0
				// become player 0 and scene 100.
				var activeCamera = GameManager.Instance.PlayerCamera.Priority;
				GameManager.Instance.PlayerCamera.Priority = DoorManager.Instance.Doors [interiorName].insideDoor.sceneCamera.Priority;
				DoorManager.Instance.Doors [interiorName].insideDoor.sceneCamera.Priority = activeCamera;
			}

            if (!inside)
            {
				IsInsideInterior = true;
				AudioControllerFMOD.IsInside = true;	
				   
                if (DataManager.CurrentSave != null)
                {
                    // Records the interior name along with the player camera priority after the
                    // swap.
                    DataManager.CurrentSave.GameData.SetActiveInterior(interiorName, GameManager.Instance.PlayerCamera.Priority);
                }
            }
            else
            {

				IsInsideInterior = false;
				AudioControllerFMOD.IsInside = false;

				GameManager.Instance.PreviousCamera = GameManager.Instance.PlayerCamera;
                
            }

			// The destination is always the opposite door: an inside door sends the player to the
			// outside door's spot, and an outside door sends them to the inside door's spot.
			door = inside ? DoorManager.Instance.Doors [interiorName].outsideDoor : DoorManager.Instance.Doors [interiorName].insideDoor;
			PlayerManager.Instance.PlayerController.gameObject.transform.position = door.teleportLocation.transform.position;
			PlayerManager.Instance.PlayerController.gameObject.transform.rotation = door.teleportLocation.transform.rotation;
		}

		// Runs even when interiorName is not in the map, and then uses the unchanged
		// IsInsideInterior.
		if (GameManager.Instance.InteriorAmbienceController != null)
			GameManager.Instance.InteriorAmbienceController.SetInterior(IsInsideInterior);

		AudioControllerFMOD.IsInside = IsInsideInterior;
	}

	public void TeleportPlayer()
    {		
		// Unsubscribing first makes one fade cause one teleport.
		TransitionKit.onScreenObscured -= TeleportPlayer;

		if (OnDoorTeleport != null)
        {
			OnDoorTeleport();
		}

		//Check if in dictionary
		if (DoorManager.Instance.Doors.ContainsKey (interiorName)) {
			InteractableDoor door;

            if (inside)
            {
				int activeCameraPriority = 100;

                if(DoorManager.Instance.Doors[interiorName].outsideDoor.sceneCamera != null)
                {
					DoorManager.Instance.Doors [interiorName].outsideDoor.sceneCamera.Priority = 0;
				}

                if(DoorManager.Instance.Doors[interiorName].insideDoor.sceneCamera != null)
                {
					DoorManager.Instance.Doors [interiorName].insideDoor.sceneCamera.Priority = 0;
				}

				GameManager.Instance.PlayerCamera.Priority = activeCameraPriority;

				ChangePlayerCamDistance (followCamBackup);

				// When leaving, the minimap fade runs in OnTransitionComplete after the whole
				// transition ends.
				TransitionKit.onTransitionComplete += OnTransitionComplete;

				if (DataManager.CurrentSave != null)
				{
					DataManager.CurrentSave.GameData.SetActiveInterior(null, GameManager.Instance.PlayerCamera.Priority);
				}
			}
            else if (!inside && DoorManager.Instance.Doors [interiorName].insideDoor.sceneCamera == null)
            {
				ChangePlayerCamDistance (indoorCamDistance);
			}
            else
            {
				var activeCamera = GameManager.Instance.PlayerCamera.Priority;
				GameManager.Instance.PlayerCamera.Priority = DoorManager.Instance.Doors [interiorName].insideDoor.sceneCamera.Priority;
				DoorManager.Instance.Doors [interiorName].insideDoor.sceneCamera.Priority = activeCamera;
			}

            if (!inside)
            {
                // When entering, the minimap fade starts here, with the last two arguments in the
                // reverse order of the call in OnTransitionComplete.
                TimeManager.Instance.FadeMinimap(1, 1.0f, 0);
                IsInsideInterior = true;
				AudioControllerFMOD.IsInside = true;

				if (DataManager.CurrentSave != null)
                {
                    DataManager.CurrentSave.GameData.SetActiveInterior(interiorName, GameManager.Instance.PlayerCamera.Priority);
                }




            }
            else
            {
				IsInsideInterior = false;
				AudioControllerFMOD.IsInside = false;

				// Stores the player camera as the previous camera when leaving an interior.
				GameManager.Instance.PreviousCamera = GameManager.Instance.PlayerCamera;
                
            }

			door = inside ? DoorManager.Instance.Doors [interiorName].outsideDoor : DoorManager.Instance.Doors [interiorName].insideDoor;
			PlayerManager.Instance.PlayerController.gameObject.transform.position = door.teleportLocation.transform.position;
			PlayerManager.Instance.PlayerController.gameObject.transform.rotation = door.teleportLocation.transform.rotation;
		}

		if (GameManager.Instance.InteriorAmbienceController != null)
			GameManager.Instance.InteriorAmbienceController.SetInterior(IsInsideInterior);

		AudioControllerFMOD.IsInside = IsInsideInterior;
	}
    void OnTransitionComplete()
    {
        // One-shot: it removes itself so later transitions do not fade the minimap.
        TransitionKit.onTransitionComplete -= OnTransitionComplete;
		TimeManager.Instance.FadeMinimap(1, 0, 1.0f);
    }

    /// <summary>
    /// Sets both the orbit and the follow distance, so either camera mode uses the new value.
    /// </summary>
    void ChangePlayerCamDistance (float distance)
    {
		GameManager.Instance.PlayerCameraController.mouseOrbit.Distance = distance;
		GameManager.Instance.PlayerCameraController.smoothFollow.Distance = distance;
	}

	private void OnTriggerEnter(Collider other)
	{
		if (IsPlayer(other))
		{
			listenForInput = true;
			UpdateUI();
		}
	}

	/// <summary>
	/// Sets the flag and refreshes the prompt on every physics step while the player stays, so a
	/// prompt hidden by other code comes back.
	/// </summary>
	private void OnTriggerStay(Collider other)
	{
		if (IsPlayer(other))
		{
			listenForInput = true;
			UpdateUI();
		}
	}

	/// <summary>
	/// With listenForInput now false, UpdateUI hides the prompt.
	/// </summary>
	private void OnTriggerExit(Collider other)
	{
		if (IsPlayer(other))
		{
			listenForInput = false;
			UpdateUI();
		}
	}

	public void UpdateUI()
    {
        // The prompt shows only while the player object is active and inside the trigger; in every
        // other case it is hidden.
        if (PlayerManager.Instance.PlayerController.gameObject.activeInHierarchy && listenForInput)
		{	
			string text = string.Empty;
			
			// An inside door offers the exit: with interiorName "Diner" the text is "Exit Diner",
			// and an outside door shows "Enter Diner".
			if (inside)
			{
				text = interactionTextPositiveOutside;
			}
			else
			{
				text = interactionTextPositiveInside;
			}

            text += interiorName;

			UserInterfaceManager.Instance.ShowUIElementPositive (text, ControllerImageLibrary.Instance.FindKeyForInput(InputManager.Instance.PlayerInput.Interact));
        }
        else
        {
			UserInterfaceManager.Instance.Hide();
        }
    }
}
