/*
 * Lets the player sit on and stand up from a bench by firing the player animator's Sit and Standup
 * triggers, and keeps the on-screen prompt in step. OnEnable hashes the two trigger names, hooks
 * this component into the PlayerInteractable on the same GameObject and, if allowed, registers the
 * bench with AICharacterManager; OnDisable undoes both. Trigger enter and exit and input-device
 * changes all go through SetState, which hides the prompt and shows it again only when the
 * player's state allows. OnInput chooses between SitOnBench and StandFromBench. Update also stands
 * the player up when Interact is released while the static IsSitting is true.
 */
using Lanmevia;
using InControl;
using PixelCrushers.QuestMachine;
using UnityEngine;
using UnityEngine.Events;

public class BenchHandler : MonoBehaviour {

	[Tooltip("Text to describe what we are about to do with this object")]
	public string inspectText = "Sit on ";
	[Tooltip("Text to explain how to get up again")]
	public string sitText = "Get up";
	[Tooltip("Text to display being the item name (e.g. mailbox, car, whatever).")]
	public string objectName = "bench";
    /// <summary>
    /// Hashed into Sit and Standup only in OnEnable, so changing these strings at runtime has no
    /// effect until the component is enabled again.
    /// </summary>
    public string ANIMATION_KEY_SIT = "Sit";
    public string ANIMATION_KEY_STANDUP = "Standup";

    public string AICharacterAnimationKeyNoMug = "SitDinerCouch";
    public string AICharacterAnimationKeyWithMug = "SitDinerCouchWithMug";


    int Sit;
    int Standup;

    /// <summary>
    /// Per bench: true between SitOnBench and StandFromBench on this instance, and it picks the
    /// prompt text in SetState.
    /// </summary>
    public bool IsSatOn { get; private set; }
    /// <summary>
    /// Static, so one value is shared by every BenchHandler; the Update of each enabled bench reads
    /// it.
    /// </summary>
    public static bool IsSitting;

    [HideInInspector]
    public PlayerInteractable Interactable;

    [Header("Ambient Characters")]
    public bool availableToAmbientCharacters = false;
    public Transform AmbientCharacterTarget;

    #region Set Up and Deactivate

    private void OnEnable () {

        Sit = Animator.StringToHash (ANIMATION_KEY_SIT);
        Standup = Animator.StringToHash (ANIMATION_KEY_STANDUP);

        // Must be assigned before AddListeners, which dereferences it.
        Interactable = GetComponent<PlayerInteractable> ();
        AddListeners ();

		// Registration is skipped while the game is quitting or going back to the menu, or when no
		// AICharacterManager exists; OnDisable checks the same condition, so registration and
		// unregistration stay paired.
		if (availableToAmbientCharacters && !Singleton<GameManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu && Singleton<AICharacterManager>.HasInstance)
		{
			Singleton<AICharacterManager>.Instance.RegisterBenchHandler(this);
		}
	}

	private void OnDisable () {

        RemoveListeners ();

        // Disabling any bench clears the shared player action flag.
        PlayerMovementController.isDoingAction = false;

		if (availableToAmbientCharacters && !Singleton<GameManager>.applicationIsQuitting && !GameManager.IsQuittingToMenu && Singleton<AICharacterManager>.HasInstance)
		{
			Singleton<AICharacterManager>.Instance.UnregisterBenchHandler(this);
		}
	}

    #endregion

    #region Update

    private void Update () {
		// WasReleased is true only on the frame the button comes up, so this runs once per press.
		if (IsSitting && Singleton<InputManager>.Instance.PlayerInput.Interact.WasReleased)
		{
			StandFromBench();
		}
	}

    #endregion

    #region Teleports and UI

    void AddListeners () {
        //Triggers
        Interactable.OnEnterTrigger.AddListener (SetState);
        // Enter and exit both call SetState, which works out the prompt from current state instead
        // of from which way the player crossed.
        Interactable.OnExitTrigger.AddListener (SetState);

        //Action Input Enter
        Interactable.OnInput.AddListener (OnInput);
        // OnInput later compares the incoming action name with this Interact action.
        Interactable.CurrentPlayerAction = Singleton<InputManager>.Instance.PlayerInput.Interact;
        Interactable.OnInputTypeChanged.AddListener (OnInputTypeChanged);
    }

	void RemoveListeners () {

        //Triggers
        Interactable.OnEnterTrigger.RemoveListener (SetState);
        Interactable.OnExitTrigger.RemoveListener (SetState);

        //Action Input Enter
        Interactable.OnInput.RemoveListener (OnInput);
        Interactable.OnInputTypeChanged.RemoveListener (OnInputTypeChanged);
    }

	void SetState () {

		// Hiding first means that every early return below leaves no prompt on screen.
		Singleton<UserInterfaceManager>.Instance.Hide();

		if (MapBehaviour.IsOpen || TimeManager.Instance.IsIntroDay) return;

		// is the player in a valid state (e.g. not talking)...
		if (!Interactable.IsUpdateAllowed || !GameManager.Instance.playerIsOnFoot || PlayerManager.Instance.IsHoldingItem || PlayerManager.Instance.IsHoldingPackage) return;

		//Has the player recently hit and item pickup, and therefore needs the UI to remain hidden?
		if (Singleton<CameraManager>.Instance.IsFadeActive) return;

        // When interface updates are blocked, the prompt is still shown while IsSitting is true,
        // so a seated player still sees how to get up.
        if (!Interactable.IsUserInterfaceUpdateAllowed && !IsSitting) return;

		// The conditional binds looser than +, so with defaults this is "Get up" when sat on and
		// "Sit on " + "bench" = "Sit on bench" otherwise.
		string text = IsSatOn ? sitText : inspectText + objectName;

		string key = Interactable.GetInputImageKey (Singleton<InputManager>.Instance.PlayerInput.Interact);
		Singleton<UserInterfaceManager>.Instance.ShowUIElementPositive (text, key);
	}

    public void SetAvailability (bool availability) {
        
		// Chosen by GameObject name, case-insensitively: "Couch_A" sets every BenchHandler under
		// the parent, this one included; "Stool_1" sets only this one; a name containing neither
		// word changes nothing.
		if (gameObject.name.ToLower ().Contains ("couch")) {
			foreach (BenchHandler benchHandler in transform.parent.GetComponentsInChildren<BenchHandler> ()) {
                benchHandler.Interactable.IsAvailable  = availability;                
            }
		} else if (gameObject.name.ToLower ().Contains ("stool")) {
			Interactable.IsAvailable = availability;
		}
    }

    #endregion

    #region Input

    void OnInputTypeChanged (BindingSourceType type) {
        // Shows the prompt again so its key image matches the new input device.
        SetState ();
    }


    void OnInput (string action, GameObject obj) {

        // Clears the static pending arrival action before anything else, whether or not this bench
        // handles the input.
        PlayerInteractable.ActionOnArrival = null;

		// Acts only when the player is interacting, the input targets this GameObject, interaction
		// is allowed, no conversation is running and the action is Interact.
		if (PlayerManager.IsInteracting && Equals(obj, gameObject) && Interactable.IsInteractionAllowed && !Interactable.IsConversationActive && action == Singleton<InputManager>.Instance.PlayerInput.Interact.Name) {

            // Sitting needs this bench free, no bench in use and no package in hand; any other
            // accepted input stands the player up.
            if (!IsSatOn && !IsSitting && !PlayerManager.Instance.IsHoldingPackage)
            {
                SitOnBench();
                return;
            }

            StandFromBench();

        }
    }

    #endregion

    #region Sit on Bench

    void SitOnBench () {

        // Set before SetState so the prompt switches to sitText.
        IsSatOn = true;
        SetState ();
        PlayerManager.Instance.PlayerController.PlayerAnimator.SetTrigger (Sit);
        // Clearing any pending Standup keeps it from firing straight after the Sit trigger.
        PlayerManager.Instance.PlayerController.PlayerAnimator.ResetTrigger (Standup);

    }
    #endregion

    #region Stand on Bench

    void StandFromBench () {

        IsSatOn = false;
        // A pending trigger reads as true through GetBool; it is reset here and then set again
        // below.
        if (PlayerManager.Instance.PlayerController.PlayerAnimator.GetBool(Standup))
        {
            PlayerManager.Instance.PlayerController.PlayerAnimator.ResetTrigger (Standup);
        }
        PlayerManager.Instance.PlayerController.PlayerAnimator.SetTrigger (Standup);
        // Runs after IsSatOn is cleared, so the prompt returns to the sit text.
        SetState ();

    }

    #endregion
}
