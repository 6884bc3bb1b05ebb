/*
 * Lets the player start a dialogue with a non-player character and stages that conversation.
 * OnEnable wires the sibling PlayerInteractable's trigger, input and input-type events to SetState
 * and OnInput. OnInput leads to ExecuteFunction, which fades the camera, repositions the player
 * and then calls Interact to open the dialogue text and move the camera. The character model's
 * facing runs through one shared RotationRoutine handle, so only one turn coroutine runs at a
 * time. The prompt text and the portrait name are read from Dialogue System Lua variables built
 * from CharacterName with its spaces removed.
 */
using Lanmevia;
using InControl;
using PixelCrushers.DialogueSystem;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(PlayerInteractable))]
public class ConversationHandler : MonoBehaviour
{
    [Tooltip("Text to describe what we are about to do with this object")]
	public string InspectText = "Look at ";
    [Tooltip("Text to display being the item name (e.g. mailbox, car, whatever).")]
	public string InspectName = "mailbox";
    public string DialogueKey = "";
    public Color LabelColor = Color.white;

    public string BaseInteractionText = "Talk to ";
    public string UnknownInteractionText = "Talk";

    public string CharacterName = "Police Officer";
    /// <summary>
    /// Display names indexed by the Lua variable "&lt;CharacterName without spaces&gt;.NameIndex";
    /// entry 0 is the fallback when that index is too large.
    /// </summary>
    [SerializeField] private string[] CharacterNameStages = new string[] { "Unknown" };

    [SerializeField] private int CharacterNameIndex = 0;

    /// <summary>
    /// Looked up by GameObject name in OnEnable and used to push dialogue text; distinct from the
    /// static IsConversationActive, which is reached through global:: where the two names would
    /// clash.
    /// </summary>
    CustomDialogueManager CustomDialogueManager = null;
    /// <summary>
    /// Built in OnEnable, e.g. CharacterName "Police Officer" gives "PoliceOfficer.Interactive".
    /// </summary>
    string articyInteractiveVar = "";
    bool isInteractableArticy = true;

    /// <summary>
    /// True once the PlayerInteractable has been assigned, either in the editor through OnValidate
    /// or in OnEnable.
    /// </summary>
    public bool Initialized { get { return Interactable != null; } }

    public float RotationTime = 1f;

    [Tooltip("Distance at which the player will stand from this object during conversation")]
    public float InteractionRange = 1.5f;

    public readonly string quest_name_mortimer = "mortimer";

    public PlayerInteractable Interactable;

    public bool OverrideSettings = false;
    public DialogueManagerSettings Settings;

    /// <summary>
    /// Static, so it is shared by every handler; TeleportPlayerToInteractionSpot overwrites it with
    /// the player's position before each teleport.
    /// </summary>
    public static Vector3 positionBeforeConversation = Vector3.zero;

    private void OnValidate()
    {
        if (Interactable == null)
            Interactable = GetComponent<PlayerInteractable>();
    }

    public bool IsInteractableArticy
    {
        get { return isInteractableArticy; }
    }

    public ConversationCameraController ConversationCameraController;
    public Coroutine RotationRoutine;
    public Transform CharacterModel;

    private NPCBehaviour m_behaviour;
    public NPCBehaviour Behaviour
    {
        get
        {
            if (m_behaviour == null)
            {
                m_behaviour = GetComponent<NPCBehaviour>();
            }
            return m_behaviour;
        }
    }

    /// <summary>
    /// Runs on each enable, so every step either checks for existing state first or is written to
    /// be repeatable.
    /// </summary>
    private void OnEnable()
    {
        if (ConversationCameraController == null)
        {
            ConversationCameraController = GetComponent<ConversationCameraController>();
            if (ConversationCameraController == null)
            {
                // Added disabled so it does nothing until a conversation needs it.
                ConversationCameraController = gameObject.AddComponent<ConversationCameraController>();
                ConversationCameraController.enabled = false;
            }
        }

        if (CustomDialogueManager == null && GameObject.Find("Custom Dialogue Manager"))
        {
            CustomDialogueManager = GameObject.Find("Custom Dialogue Manager").GetComponent<CustomDialogueManager>();
        }
        // Registration is skipped while the game quits so that no new entries are made in a
        // manager that is shutting down.
        if (!GameManager.applicationIsQuitting && !GameManager.IsQuittingToMenu && CharacterManager.HasInstance)
        {
            CharacterManager.Instance.RegisterCharacterConversationHandler(this);
        }

        if (Interactable == null)
            Interactable = GetComponent<PlayerInteractable>();

        AddListeners();

        articyInteractiveVar = CharacterName.Replace(" ", "") + ".Interactive";
       
        // Interactivity is read from Lua once here; later changes to the variable need another
        // call to RefreshArticyInteractivity.
        RefreshArticyInteractivity();
    }

    private void OnDestroy()
    {
        if (!GameManager.applicationIsQuitting && !GameManager.IsQuittingToMenu && CharacterManager.HasInstance)
        {
            CharacterManager.Instance.UnregisterCharacterConversationHandler(this);
        }
    }

    /// <summary>
    /// Each listener is removed before it is added, so calling this again, as each OnEnable does,
    /// never registers a handler twice.
    /// </summary>
    public void AddListeners()
    {
        Interactable.OnEnterTrigger.RemoveListener(SetState);
        Interactable.OnExitTrigger.RemoveListener(SetState);
        Interactable.OnInput.RemoveListener(OnInput);
        Interactable.OnInputTypeChanged.RemoveListener(OnInputTypeChanged);
        Interactable.OnEnterTrigger.AddListener(SetState);
        Interactable.OnExitTrigger.AddListener(SetState);
        Interactable.OnInput.AddListener(OnInput);
        Interactable.OnInputTypeChanged.AddListener(OnInputTypeChanged);
        Interactable.CurrentPlayerAction = InputManager.Instance.PlayerInput.Interact;
    }

    /// <summary>
    /// Expects the address as "house.street", e.g. "12.3" gives house 12 and street (Street)3; a
    /// string with no dot makes args[1] throw, and a part that does not parse or equals -1 means
    /// nothing is delivered.
    /// </summary>
    public void DeliverMailConversation(string address)
    {
        string[] args = address.Split('.');

        int ogStreet = -1;
        if (Int32.TryParse(args[1], out ogStreet) && ogStreet != -1)
        {
            Street axieciStreet = (Street)ogStreet;
            int houseRef = -1;

            if (Int32.TryParse(args[0], out houseRef) && houseRef != -1)
            {
                Address mailAddress = new Address(houseRef, axieciStreet);
                Mail DeliveryMail = PlayerManager.Instance.GetMail(mailAddress);

                if (DeliveryMail != null)
                {
                    // Regardless, we want to dismiss the big ole Seasons Greetings if this package is for them. It's not self-managed enough to do this, unfortuantely.
                    if (DeliveryMail.IsPackage && PlayerManager.Instance.ActiveDoorbell != null && PlayerManager.Instance.ActiveDoorbell.Address == mailAddress)
                    {
                        PlayerManager.Instance.ActiveDoorbell.AttemptDelivery(true);
                    }

                    // Delivery happens only when the player holds mail for that exact address;
                    // packages are also removed from the player's carried packages before the mail
                    // UI is refreshed.
                    PlayerManager.Instance.DeliverMail(DeliveryMail, true);

                    if (DeliveryMail.IsPackage)
                    {
                        PlayerManager.Instance.RemovePackage();
                    }

                    PlayerManager.Instance.UpdateMailUI();
                }
            }
        }
    }

    /// <summary>
    /// Opens the dialogue only when a DialogueKey is set, interaction is allowed, no conversation
    /// or fade is active and the Lua interactivity flag is true; forced skips all of these checks.
    /// The interaction delay becomes infinite even when the checks fail.
    /// </summary>
    public void Interact(Action callback = null, string key = "", bool forced = false)
    {
        GameManager.Instance.LastInteracted = Interactable;
        PlayerManager.Instance.ResetInteractionDelay(Mathf.Infinity);

        if ((!string.IsNullOrEmpty(DialogueKey) && Interactable.IsInteractionAllowed && !global::CustomDialogueManager.IsConversationActive && !CameraManager.Instance.IsFadeActive && IsInteractableArticy) || forced)
        {
            //do NOT remove, relies on scheduling system...
            if (!PlayerManager.Instance.PlayerController.IgnoreLookAt)
            {
                PlayerManager.Instance.PlayerController.LookAt = transform;
            }

            SetDialogueSettings();
            // An empty key falls back to this character's DialogueKey.
            if (string.IsNullOrEmpty(key))
            {
                key = DialogueKey;
            }
            CustomDialogueManager.SetDialogueText(key, LabelColor);

            HeadLookControllerExtension.InvokeTargetRefresh();
            
            // Callers pass TriggerCameraTransition here, so the camera moves only when the
            // dialogue has actually been opened.
            if (callback != null)
            {
                callback.Invoke();
            }
        }
    }

    /// <summary>
    /// Uses this character's own Settings only when OverrideSettings is set; otherwise the default
    /// conversation settings are restored, so an earlier character's override does not carry over.
    /// </summary>
    private void SetDialogueSettings()
    {
        if (OverrideSettings)
        {
            DialogueManagerSettingsManager.Instance.SetSettings(Settings);
        }
        else
        {
            DialogueManagerSettingsManager.Instance.SetDefaultConversationSettings();
        }
    }

    public void OnInputTypeChanged(BindingSourceType type)
    {
        SetState();
    }

    /// <summary>
    /// Turns toward the player; unlike the other overloads it never interrupts a running turn, and
    /// its IgnoreLookAt branch also resets the model while the object is inactive.
    /// </summary>
    public void LookAtDestination(bool resetPos = false)
    {
        if (Lanmevia.Singleton<PlayerManager>.Instance.PlayerController == null || CharacterModel == null)
            return;

        // With IgnoreLookAt set, the model snaps back to its local forward and any turn in
        // progress is cancelled.
        if (IgnoreLookAt)
        {
            CharacterModel.localRotation = Quaternion.Euler(0, 0, 0);

            //make sure to stop the rotation routine if that lookat is turned on mid-stream
            if (RotationRoutine != null)
            {
                StopCoroutine(RotationRoutine);
                RotationRoutine = null;
            }

            return;
        }

        if (RotationRoutine == null && gameObject.activeInHierarchy)
        {
            if (resetPos)
            {
                RotationRoutine = StartCoroutine(ResetLocalTransform());
            }
            else
            {
                RotationRoutine = StartCoroutine(RotateTransform(Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.transform.position, RotationTime));
            }
        }
    }

    /// <summary>
    /// Turns toward a Transform; forced cancels a running turn and starts a new one. With resetPos
    /// the destination is never read, which lets ResetLookAt pass null.
    /// </summary>
    public void LookAtDestination(Transform destination, bool resetPos = false, bool forced = false)
    {
        if (Lanmevia.Singleton<PlayerManager>.Instance.PlayerController == null || CharacterModel == null)
            return;

        if (IgnoreLookAt && gameObject.activeInHierarchy)
        {
            CharacterModel.localRotation = Quaternion.Euler(0, 0, 0);

            if (RotationRoutine != null)
            {
                StopCoroutine(RotationRoutine);
                RotationRoutine = null;
            }

            return;
        }

        if ((RotationRoutine == null || forced) && gameObject.activeInHierarchy)
        {
            if (RotationRoutine != null)
            {
                StopCoroutine(RotationRoutine);
                RotationRoutine = null;
            }

            if (resetPos)
            {
                RotationRoutine = StartCoroutine(ResetLocalTransform());
            }
            else
            {
                RotationRoutine = StartCoroutine(RotateTransform(destination.position, RotationTime));
            }
        }
    }

    /// <summary>
    /// Turns toward a facing given as a rotation rather than as a point.
    /// </summary>
    public void LookAtDestination(Quaternion targetRotation, bool resetPos = false, bool forced = false)
    {
        if (Lanmevia.Singleton<PlayerManager>.Instance.PlayerController == null || CharacterModel == null)
            return;

        if (IgnoreLookAt && gameObject.activeInHierarchy)
        {
            CharacterModel.localRotation = Quaternion.Euler(0, 0, 0);

            if (RotationRoutine != null)
            {
                StopCoroutine(RotationRoutine);
                RotationRoutine = null;
            }

            return;
        }

        if ((RotationRoutine == null || forced) && gameObject.activeInHierarchy)
        {
            if (RotationRoutine != null)
            {
                StopCoroutine(RotationRoutine);
                RotationRoutine = null;
            }

            if (resetPos)
            {
                RotationRoutine = StartCoroutine(ResetLocalTransform());
            }
            else
            {
                // The rotation becomes a point one unit ahead of this object along that rotation's
                // forward axis, which RotateTransform can then face.
                RotationRoutine = StartCoroutine(RotateTransform(transform.position + (targetRotation * Vector3.forward), RotationTime));
            }
        }
    }

    /// <summary>
    /// Rotate towards the player; used for that sick lookat() functionality.
    /// </summary>
    public void LookAtPlayer()
    {
        if (Lanmevia.Singleton<PlayerManager>.Instance.PlayerController == null || CharacterModel == null)
            return;

        //Then we're not ignore the npc lookat, so rotate towards the player!
        if (!IgnoreLookAt)
        {
            CharacterModel.localRotation = Quaternion.Euler(0, 0, 0);

            //Just stops the character model rotation, and then executes the direct lookat at [whatever] 
            //In this case, the player position...duh.
            if (RotationRoutine != null)
            {
                StopCoroutine(RotationRoutine);
            }

            // Snaps at once rather than easing. The routine is stopped, but the handle is not
            // cleared.
            CharacterModel.rotation = GetTargetAngle(Lanmevia.Singleton<PlayerManager>.Instance.PlayerController.transform.position);
        }
    }

    public void StopLookingAtDestination()
    {
        if (RotationRoutine != null)
        {
            StopCoroutine(RotationRoutine);
            RotationRoutine = null;
        }
    }

    /// <summary>
    /// Eases the model toward the point over about time seconds; e.g. time 1 at 60 fps raises i by
    /// about 0.0167 per frame. Slerping from the current rotation with a growing i speeds up near
    /// the end, and the target is recomputed each frame.
    /// </summary>
    public IEnumerator RotateTransform(Vector3 lookAtPoint, float time)
    {
        Quaternion targetRotation = GetTargetAngle(lookAtPoint);

        float i = 0.0f;
        float rate = 1.0f / time;

        while (i < 1)
        {
            i += Time.deltaTime * rate;
            CharacterModel.transform.rotation = Quaternion.Slerp(CharacterModel.transform.rotation, targetRotation, i);
            targetRotation = GetTargetAngle(lookAtPoint);
            yield return null;
        }

        CharacterModel.transform.rotation = targetRotation;
        // Clearing the handle here is what allows the LookAtDestination overloads to start the
        // next turn without forced.
        RotationRoutine = null;
    }

    /// <summary>
    /// Eases the model back to identity local rotation over about one second, whatever RotationTime
    /// is set to.
    /// </summary>
    public IEnumerator ResetLocalTransform()
    {
        Quaternion CurrentRotation = CharacterModel.localRotation;

        float i = 0.0f;

        while (i < 1)
        {
            i += Time.deltaTime;
            CharacterModel.localRotation = Quaternion.Slerp(CurrentRotation, Quaternion.Euler(0, 0, 0), i);
            yield return null;
        }

        CharacterModel.localRotation = Quaternion.Euler(0, 0, 0);
        RotationRoutine = null;
    }

    /// <summary>
    /// Only yaw is kept: e.g. target (3, 5, 0) seen from a model at the origin is flattened to (3,
    /// 0, 0), which gives a 90 degree Y rotation and no tilt.
    /// </summary>
    Quaternion GetTargetAngle(Vector3 target)
    {
        target.y = CharacterModel.transform.position.y;
        var tr = Quaternion.LookRotation(target - CharacterModel.transform.position, Vector3.up);
        tr = Quaternion.Euler(new Vector3(0, tr.eulerAngles.y, 0));

        return tr;
    }

    public void OnInput(string action, GameObject obj)
    {
        // An open cargo inventory or a false Lua interactivity flag blocks talking entirely.
        if (CargoDoorHandler.InventoryOpen || !IsInteractableArticy)
            return;

        // Reacts only to the Interact action aimed at this GameObject, and never while a
        // conversation is already running.
        if (!CustomDialogueManager.IsConversationActive && object.Equals(obj, gameObject) && action == InputManager.Instance.PlayerInput.Interact.Name)
        {
            ExecuteFunction();

            return;
        }
    }

    public void GrabQuestItem(string name)
    {
        // Quest items are granted only while this handler is the active conversation;
        // DeliverQuestItem below has no such check.
        if (ConversationManager.Instance.ActiveConversation == this)
        {
            PlayerManager.Instance.AddQuestItem(name);
        }
    }

    public void DeliverQuestItem(string name)
    {
        PlayerManager.Instance.DeliverQuestItem(name);
    }

    /// <summary>
    /// Moves the player to the interaction spot facing this character.
    /// </summary>
    public void TeleportPlayerToInteractionSpot()
    {
        // Does nothing without a PlayerTarget on the interactable.
        if (Interactable.PlayerTarget != null && PlayerManager.Instance.PlayerController != null)
        {
            LookAtPlayer();

            // Reset position on exit
            positionBeforeConversation = PlayerManager.Instance.PlayerController.transform.position;

            PlayerManager.Instance.PlayerController.transform.position = Interactable.PlayerTarget.transform.position;
            // The player takes the target's rotation turned 180 degrees about Y.
            PlayerManager.Instance.PlayerController.transform.rotation = Interactable.PlayerTarget.transform.rotation * Quaternion.Euler(new Vector3(0f, 180f, 0f));
            PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = true;
            PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.None;

            // Subscribed by ExecuteFunction and TriggerConversation; it unsubscribes itself so it
            // runs once per fade, then arranges for the model's facing to be reset on the next
            // obscured camera.
            CameraManager.Instance.OnCameraObscured -= TeleportPlayerToInteractionSpot;
            CameraManager.Instance.OnCameraObscured += ResetLookAt;
            LookAtDestination(false); // Force a recalc at this juncture so we aren't diagonal again.
        }
    }

    public void ResetLookAt()
    {
        // null resolves to the Transform overload because a Quaternion cannot be null; resetPos
        // and forced restart the model's return to its local forward.
        LookAtDestination(null, true, true);
    }

    public void SetDelayInfinite()
    {
        // Uses Unity's object-to-bool test, so nothing happens once the interactable is missing or
        // destroyed.
        if (this.Interactable)
            PlayerManager.Instance.ResetInteractionDelay(Mathf.Infinity);
    }

    public void ExecuteFunction(bool doFade = true, bool inspect = false, bool forced = false)
    {
        // Clears any pending action stored on PlayerInteractable before a new interaction begins.
        PlayerInteractable.ActionOnArrival = null;

        //Seasons' greetings exception - this is to prevent any form of "flavor text" effect where Lori has a curious look on her face in the store, which would happen if you pick up a DeliveryPackage and talk to her
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && CharacterName == "Lori Young" && TimeManager.Instance.Timer.GameTime.Day == 28)
        {
            // For this one character on day 28 of the SeasonsGreetings campaign, the conversation
            // goes ahead only while the player is inside and holds no package.
            if (AudioControllerFMOD.IsInside && !PlayerManager.Instance.IsHoldingPackage)
            { }
            else
                return;
        }

        if ((this.Interactable.IsInteractionAllowed && IsInteractableArticy) || forced)
        {
            if (Behaviour != null)
            {
                // The NPC is switched to listening before either the inspect branch or the talk
                // branch runs.
                Behaviour.ConversationState = ConversationState.Listening;
            }

            if (inspect)
            {
                this.Interactable.Inspect();
            }
            else
            {
                // Freezing physics keeps the player from drifting while they are moved for the
                // conversation.
                PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = true;
                PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.None;

                ConversationManager.Instance.ActiveConversation = this;

                if (doFade)
                {
                    // The fade flag is raised before the fade starts, so SetState and Interact
                    // treat the fade as already active.
                    CameraManager.Instance.IsFadeActive = true;

                    CameraManager.Instance.OnCameraObscured += TeleportPlayerToInteractionSpot;
                    CameraManager.Instance.CameraFadeToBlack(() =>
                    {
                        UserInterfaceManager.Instance.Hide();

                        //prevents the case of someone starting a conversation before the character are far away (i.e. after falling)
                        MovePlayerToInteractionDistance();

                        // Interact itself refuses to run during a fade, so it is delayed until the
                        // camera, the fade routine and the date fade have all finished.
                        StartCoroutine(StartConversationPostFade(() => {
                            Interact(() => { TriggerCameraTransition(); }, key: DialogueKey, forced: forced); }));

                    }, 0.6f);
                }
                else
                {
                    UserInterfaceManager.Instance.Hide();
                    Interact(() => { TriggerCameraTransition(); }, key: DialogueKey, forced: forced);
                }
            }

            PlayerManager.Instance.ResetInteractionDelay();

            // Runs after the fade flag is set in the fade branch, so the prompt is not redrawn in
            // that case.
            SetState();
        }
    }

    IEnumerator StartConversationPostFade(Action callback)
    {
        // Polls every frame until all three fade states are clear.
        yield return new WaitUntil(() => { return CameraManager.Instance.FadeRoutine == null && !CameraManager.Instance.IsFadeActive && !TimeManager.FadeDateActive; });

        if (callback != null)
        {
            callback.Invoke();
        }
    }

    /// <summary>
    /// Starts a conversation with no fade or inspect branch. Interact runs before IsFadeActive is
    /// set, because its own fade check would otherwise block it. The teleport subscribed here fires
    /// on the next obscured camera.
    /// </summary>
    public void TriggerConversation()
    {
        PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = true;
        PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.None;

        CameraManager.Instance.OnCameraObscured += TeleportPlayerToInteractionSpot;

        UserInterfaceManager.Instance.Hide();
        Interact(() => { TriggerCameraTransition(); });

        CameraManager.Instance.IsFadeActive = true;

        PlayerManager.Instance.ResetInteractionDelay();

        SetState();
    }

    private void TriggerCameraTransition()
    {
        if (ConversationCameraController != null)
        {
            ConversationCameraController.TransitionToConversation();
        }
    }

    public void MovePlayerToInteractionSpot()
    {
        PlayerManager.Instance.PlayerController.transform.position = Interactable.PlayerTarget.transform.position;
    }

    /// <summary>
    /// Puts the player InteractionRange away on the line from this object toward the player; e.g.
    /// player at (10,0,0), NPC at the origin and range 1.5 gives (1.5,0,0). A player standing
    /// exactly on the NPC gets a zero direction and is placed at its position.
    /// </summary>
    public void MovePlayerToInteractionDistance()
    {
        Vector3 direction = PlayerManager.Instance.PlayerController.transform.position - transform.position;
        direction.Normalize();

        PlayerManager.Instance.PlayerController.transform.position = transform.position + (direction * InteractionRange);
    }

    string GetCharacterName()
    {
        string variable = CharacterName.Replace(" ", string.Empty) + ".NameIndex";
        if (!DialogueLua.DoesVariableExist(variable)) Debug.LogWarning("Variable: \"" + variable + "\" does not exists in the articy database");
        // A Lua index past the end of CharacterNameStages logs an error and falls back to stage 0.
        int index = DialogueLua.GetVariable(variable).asInt;

        if (index >= CharacterNameStages.Length)
        {
            Debug.LogError("Index could not be found in " + CharacterNameStages + " array, use an index that can be found in the Character Name Stages array");
            return CharacterNameStages[0];
        }

        return CharacterNameStages[index];
    }

    string GetInteractionText()
    {
        // The local name hides the CharacterName field and holds the resolved stage name instead.
        string CharacterName = GetCharacterName();
        string text;

        // An empty or "Unknown" stage gives the bare UnknownInteractionText, e.g. "Talk";
        // otherwise the prompt is BaseInteractionText plus the name.
        if (CharacterName == string.Empty || CharacterName == "Unknown")
        {
            text = UnknownInteractionText;
        }
        else
        {
            text = BaseInteractionText + CharacterName;
        }

        return text;
    }

    public void Update()
    {
        if (Interactable.InRange)
        {
            // && binds tighter than ||: the prompt refreshes when the UI is visible during a
            // conversation, or at any time an actual fade is running.
            if (!UserInterfaceManager.Instance.IsHidden && global::CustomDialogueManager.IsConversationActive || CameraManager.Instance.ActualFadeActive)
            {
                Interactable.UpdateUI(GetInteractionText());
            }
        }
    }

    private void LateUpdate()
    {
        if (CharacterManager.HasInstance)
        {
            if (global::CustomDialogueManager.IsConversationActive)
            {
                var mesh = CharacterManager.Instance.NpcPortraitName;

                // Only a portrait still showing the raw CharacterName is replaced by the staged
                // name, and the localizer is refreshed only when the text actually changed.
                if (mesh.text == CharacterName)
                {
                    string newName = GetCharacterName();
                    mesh.text = newName;
                    if (mesh.text != CharacterName)
                    {
                        CharacterManager.Instance.NpcPortraitNameLocalizer.UpdateText();
                    }
                }
            }
        }
    }

    public void RefreshArticyInteractivity()
    {
        isInteractableArticy = DialogueLua.GetVariable(articyInteractiveVar).AsBool;
    }

    void CancelCameraTransition()
    {
        if (ConversationCameraController != null)
        {
            ConversationCameraController.OnEndConversation();
        }
    }

    public void SetState()
    {
        //Seasons' greetings exception - this is to prevent any form of "flavor text" effect where Lori has a curious look on her face in the store, which would happen if you pick up a DeliveryPackage and talk to her
        if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings && CharacterName == "Lori Young" && TimeManager.Instance.Timer.GameTime.Day == 28)
        {
            // For the same day-28 case as in ExecuteFunction, the prompt is left unchanged while
            // the player is outside.
            if (!AudioControllerFMOD.IsInside)
                return;
        }

        // Shows the prompt only when no inventory is open, no fade is active and both the
        // interactable and the Lua flag allow interaction.
        if (!CargoDoorHandler.InventoryOpen && !CameraManager.Instance.IsFadeActive && this.Interactable.IsInteractionAllowed && IsInteractableArticy)
        {
            Interactable.UpdateUI(GetInteractionText(), 1);
        }
    }
    /// <summary>
    /// When set, the LookAtDestination overloads reset the model to its local forward and cancel
    /// any running turn, and LookAtPlayer does nothing.
    /// </summary>
    public bool IgnoreLookAt = false;
    public bool IgnoreLookAtBeforeConversation = false;
}
