/*
 * Ends the workday at a trigger zone. While the player's vehicle sits in the trigger during the
 * Workday flow state with today's mail delivered, a prompt is shown, and releasing Interact calls
 * SetEndDay; Lua can also call EndWorkday or EndDayEvent. SetEndDay hooks OnNextState to the flow
 * handler's fade, advances the flow, and shuts down the radio, tutorials, waypoints and UI before
 * raising OnEndWorkday. When the fade fires, OnNextState freezes the player, disables the vehicle,
 * resets the day's flags and starts the reset conversation.
 */
using InControl;
using PixelCrushers.DialogueSystem;
using UnityEngine;

namespace Lake
{
    [RequireComponent(typeof(Collider))]
    public class CompleteDayInteractable : MonoBehaviour
    {
        public delegate void EndWorkdayEvent();

        public static event EndWorkdayEvent OnEndWorkday;
        public EndDayEvent EndDayEventScript;
        /// <summary>
        /// Set in this class by SetAllowInput to the inverse of input being allowed. While it is
        /// true, the prompt gives way to hiding the UI.
        /// </summary>
        public static bool WrapUpDay;

        /// <summary>
        /// Conversation started in OnNextState once the screen has faded.
        /// </summary>
        public const string RESET_DIALOGUE_KEY = "End of Workday Resets";

        private const string interactionTextPositive = "End Workday";

        /// <summary>
        /// Keeps Update from calling SetEndDay again on later Interact releases; OnNextState clears
        /// it.
        /// </summary>
        private bool endingDay;

        private Collider _collider;

        private Collider Collider
        {
            get
            {
                if (_collider == null)
                    _collider = GetComponent<Collider>();
                return _collider;
            }
        }

        private void RegisterLuaFunctions()
        {
            // nameof keeps the reflection lookup in step with C# renames, but the Lua-facing
            // strings must stay matched with UnregisterLuaFunctions.
            Lua.RegisterFunction("EndWorkday", this,
                typeof(CompleteDayInteractable).GetMethod(nameof(EndWorkday)));
            Lua.RegisterFunction("EndDayEvent", this,
                typeof(CompleteDayInteractable).GetMethod(nameof(EndDayEvent)));
        }

        private void UnregisterLuaFunctions()
        {
            Lua.UnregisterFunction("EndDayEvent");
            Lua.UnregisterFunction("EndWorkday");
        }

        /// <summary>
        /// Does nothing outside the Workday flow state. Stops any active conversation, then follows
        /// the same path as the in-world interaction, without setting endingDay.
        /// </summary>
        public void EndWorkday()
        {
            if (Lanmevia.Singleton<PlayerManager>.Instance.Debugging)
                Debug.Log("EndWorkay", gameObject);
            if (Lanmevia.Singleton<GameManager>.Instance.FlowHandler.CurrentState != FlowHandler.State.Workday)
                return;
            if (CustomDialogueManager.IsConversationActive)
                DialogueManager.Instance.StopConversation();
            SetEndDay();
        }

        /// <summary>
        /// Freezes both rigidbodies and turns off player interpolation without advancing the flow
        /// state.
        /// </summary>
        public void EndDayEvent()
        {
            if (Lanmevia.Singleton<PlayerManager>.Instance.Debugging)
                Debug.Log(nameof(EndDayEvent), gameObject);
            EndDayEventScript.StopEndDayEvent();
            Lanmevia.Singleton<CameraManager>.Instance.IsFadeActive = true;
            Lanmevia.Singleton<GameManager>.Instance.VehicleController.cachedRigidbody.isKinematic = true;
            Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.Rigidbody.isKinematic = true;
            Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.None;
        }

        private void OnEnable()
        {
            RegisterLuaFunctions();
            // Forces trigger mode, because the OnTrigger callbacks drive the whole interaction.
            if (Collider.isTrigger == false)
                Collider.isTrigger = true;
        }

        private void OnDisable()
        {
            UnregisterLuaFunctions();
        }

        /// <summary>
        /// True only while the player is in the vehicle and the collider carries the vehicle's tag.
        /// </summary>
        private bool IsVehicle(Collider other)
        {
            return Lanmevia.Singleton<PlayerManager>.Instance.IsInVehicle && other.CompareTag(Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.tag);
        }

        private void Update()
        {
            // Every condition must hold on the frame Interact is released: input allowed, map
            // closed, vehicle parked in the end box, and mail and daily deliveries done.
            if (PlayerMovementController.AllowInput && !MapBehaviour.IsOpen && PlayerManager.IsParkInEndBox
                && PlayerManager.HasDeliveredMailForToday && Lanmevia.Singleton<PlayerManager>.Instance.IsInVehicle
                && Lanmevia.Singleton<PlayerManager>.Instance.HasCompletedDailyDeliveries()
                && Lanmevia.Singleton<InputManager>.Instance.PlayerInput.Interact.WasReleased
                && endingDay == false
               )
            {
                endingDay = true;
                SetEndDay();
            }
        }

        public void SetEndDay()
        {
            // Subscribing before Continue lets OnNextState see a fade that Continue starts, and
            // OnNextState removes itself after running. Endless mode jumps straight to NextDay.
            Lanmevia.Singleton<GameManager>.Instance.FlowHandler.OnFaded.AddListener(OnNextState);
            if (GameManager.EndlessMode)
                Lanmevia.Singleton<GameManager>.Instance.FlowHandler.Continue(FlowHandler.State.NextDay);
            else
                Lanmevia.Singleton<GameManager>.Instance.FlowHandler.Continue(FlowHandler.State.Continue);

            Lanmevia.Singleton<GameManager>.Instance.AudioController.RadioController.SetRadioStatus(false);

            Lanmevia.Singleton<PlayerManager>.Instance.Tutorial.StopTutorial();
            Lanmevia.Singleton<PlayerManager>.Instance.ReturnToPostOfficeTutorial.SetActive(false);
            SimpleSingleton<MinimapWaypoint>.Instance.mailboxObjects.Clear();

            Lanmevia.Singleton<UserInterfaceManager>.Instance.Hide();

            OnEndWorkday?.Invoke();

            // Clears the endless-mode loading flag at the first end of day in a loaded endless
            // game.
            if (GameManager.EndlessMode && GameManager.IsGameLoadingEndlessMode)
                GameManager.IsGameLoadingEndlessMode = false;
        }

        /// <summary>
        /// The vehicle's rigidbody is changed only while the player is in the vehicle. The static
        /// input and WrapUpDay flags are set even when there is no player controller.
        /// </summary>
        private void SetAllowInput(bool allowed)
        {
            if (Lanmevia.Singleton<PlayerManager>.Instance.PlayerController != null)
            {
                Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.Rigidbody.isKinematic = !allowed;
                Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.Rigidbody.interpolation =
                    allowed ? RigidbodyInterpolation.Interpolate : RigidbodyInterpolation.None;

                if (Lanmevia.Singleton<PlayerManager>.Instance.IsInVehicle)
                    Lanmevia.Singleton<GameManager>.Instance.VehicleController.cachedRigidbody.isKinematic = !allowed;
            }

            PlayerMovementController.AllowInput = allowed;
            WrapUpDay = !allowed;
        }

        /// <summary>
        /// Runs at the fade. It leaves the player on foot with input off and the vehicle
        /// deactivated, and resets the delivered and parked flags for the next day.
        /// </summary>
        private void OnNextState()
        {
            Lanmevia.Singleton<GameManager>.Instance.FlowHandler.OnFaded.RemoveListener(OnNextState);

            SetAllowInput(false);
            Lanmevia.Singleton<PlayerManager>.Instance.IsInVehicle = false;
            Lanmevia.Singleton<GameManager>.Instance.playerIsOnFoot = true;
            Lanmevia.Singleton<PlayerManager>.Instance.Vehicle.gameObject.SetActive(false);
            PlayerManager.HasDeliveredMailForToday = false;
            Lanmevia.Singleton<PlayerManager>.Instance.postoffice.Icon.enabled = false;
            Lanmevia.Singleton<GameManager>.Instance.VehicleCameraController.enabled = false;
            Lanmevia.Singleton<GameManager>.Instance.AudioController.playMusic = false;
            PlayerManager.IsParkInEndBox = false;

            //If in the delivery list, take it out
            if (Lanmevia.Singleton<PlayerManager>.Instance.showingDeliveryList)
                Lanmevia.Singleton<PlayerManager>.Instance.ToggleShowDeliveryList(false);

            Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.Rigidbody.isKinematic = true;
            Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.None;
            
            // UpdateUI returns early after this, because HasDeliveredMailForToday was cleared
            // above.
            DialogueManager.StartConversation(RESET_DIALOGUE_KEY);
            TimeManager.EndingDay = true;
            endingDay = false;
            UpdateUI();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (PlayerMovementController.AllowInput && !MapBehaviour.IsOpen && UILoadingStreamer.Instance != null) //Resolves possible null reference
                if (UILoadingStreamer.Instance.IsShowing == false)
                    if (Lanmevia.Singleton<GameManager>.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday &&
                        Lanmevia.Singleton<GameManager>.Instance.FlowHandler.TransitionShown == false)
                    {
                        // The day check is strict, so on day INTRO_DAY + 1 itself completion is
                        // reported only while a game is loading.
                        if (Lanmevia.Singleton<PlayerManager>.Instance.HasCompletedDailyDeliveries())
                            if (Lanmevia.Singleton<TimeManager>.Instance.Timer.GameTime.Day > (TimeManager.INTRO_DAY + 1) ||
                                GameManager.IsGameLoading)
                                Lanmevia.Singleton<PlayerManager>.Instance.OnCompleteDailyDeliveries();
                        // Entering with the vehicle after delivery marks it parked and shows the
                        // prompt.
                        if (PlayerManager.HasDeliveredMailForToday)
                            if (IsVehicle(other))
                            {
                                PlayerManager.IsParkInEndBox = true;
                                UpdateUI();
                            }
                    }
        }

        /// <summary>
        /// Repeats the parking check each frame, so the prompt appears if the conditions become
        /// true while the vehicle is already inside. When they fail during wrap-up, the UI is
        /// hidden unless it has already faded.
        /// </summary>
        private void OnTriggerStay(Collider other)
        {
            if (PlayerMovementController.AllowInput && !MapBehaviour.IsOpen && UILoadingStreamer.Instance != null //Resolves possible null reference
                && UILoadingStreamer.Instance.IsShowing == false && Lanmevia.Singleton<GameManager>.HasInstance
                && Lanmevia.Singleton<GameManager>.Instance.FlowHandler.CurrentState == FlowHandler.State.Workday
                && Lanmevia.Singleton<GameManager>.Instance.FlowHandler.TransitionShown == false)
            {
                if (PlayerManager.HasDeliveredMailForToday)
                    if (IsVehicle(other))
                    {
                        PlayerManager.IsParkInEndBox = true;
                        UpdateUI();
                    }
            }
            else if (!Lanmevia.Singleton<UserInterfaceManager>.Instance.ElementsFaded && WrapUpDay)
                Lanmevia.Singleton<UserInterfaceManager>.Instance.Hide();
        }

        private void OnTriggerExit(Collider other)
        {
            // Leaving with the vehicle clears the parked flag before refreshing the prompt.
            if (IsVehicle(other))
            {
                PlayerManager.IsParkInEndBox = false;
                UpdateUI();
            }
        }

        /// <summary>
        /// Shows the End Workday prompt with the key bound to Interact when the vehicle is active
        /// and stopped, or whenever WrapUpDay is false. Otherwise it hides the UI unless the UI has
        /// already faded.
        /// </summary>
        private void UpdateUI()
        {
            if (!PlayerManager.HasDeliveredMailForToday) return;
            if ((Lanmevia.Singleton<GameManager>.Instance.VehicleController.gameObject.activeInHierarchy &&
                EVP.VehicleController.IsStopped) || !WrapUpDay)
                Lanmevia.Singleton<UserInterfaceManager>.Instance.ShowUIElementPositive(interactionTextPositive, Lanmevia.Singleton<ControllerImageLibrary>.Instance.FindKeyForInput(Lanmevia.Singleton<InputManager>.Instance.PlayerInput.Interact));
            else if (!Lanmevia.Singleton<UserInterfaceManager>.Instance.ElementsFaded)
                Lanmevia.Singleton<UserInterfaceManager>.Instance.Hide();
        }
    }
}
