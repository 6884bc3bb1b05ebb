/*
 * Runs the Cinemachine conversation cameras for one NPC. It builds or adopts a wideshot,
 * mediumshot, over-the-shoulder and closeup virtual camera, anchors them to helper transforms
 * above the character, and mirrors their offsets and screen positions to match a left or right
 * line of action. Initialize subscribes to Dialogue System and game events. Each new subtitle then
 * updates who is talking and listening, and may roll for a new shot, which EnableCamera activates
 * by raising its priority. TransitionToConversation saves the previous camera, positions the
 * anchors and picks the first shot. OnEndConversation fades to black, and
 * TransitionFromConversation restores the previous or player camera and the player's physics.
 * InitializeCameras must run before any line-of-action update, because those updates read the
 * anchors and the cached Cinemachine components it fills in.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Cinemachine;
using Lanmevia;
using System.Linq;
using UnityEngine.Events;

/// <summary>
/// Expects an NPCBehaviour, ConversationHandler, PlayerInteractable and CapsuleCollider on the same
/// GameObject. The lazy properties below fetch each of them on first use and cache the result.
/// </summary>
public class ConversationCameraController : MonoBehaviour
{
    /// <summary>
    /// None means no side has been chosen yet, so GetLineOfAction computes one; OnEndConversation
    /// sets it back to None so the next conversation computes it again. Left and Right flip the
    /// sign of the x follow offsets and choose between the two composer screen X values.
    /// </summary>
    public enum LineOfAction
    {
        None,
        Left,
        Right,
    }

    private enum CameraType
    {
        Wideshot,
        Mediumshot,
        OTS,
        Closeup,
        Establishing,
        Location
    }


    /// <summary>
    /// Stays null if the GameObject has no NPCBehaviour, and every caller checks for null before
    /// writing ConversationState.
    /// </summary>
    public NPCBehaviour Behaviour { get
        {
            if (m_behaviour == null)
                m_behaviour = GetComponent<NPCBehaviour>();

            return m_behaviour;
        }
    }
    [Space(5)]
    NPCBehaviour m_behaviour;

    /// <summary>
    /// Supplies CharacterModel, whose rotation orients the OTS and closeup anchors, and
    /// positionBeforeConversation, which the restore methods teleport the player back to.
    /// </summary>
    private ConversationHandler ConversationHandler
    {
        get
        {
            if (m_conversation == null)
                m_conversation = GetComponent<ConversationHandler>();

            return m_conversation;
        }
    }
    private ConversationHandler m_conversation;

    [SerializeField] bool debugging = false;
    /// <summary>
    /// Prefers a brain on this GameObject and otherwise searches the whole scene. While no brain
    /// exists, every access repeats both lookups.
    /// </summary>
    private CinemachineBrain Brain
    {
        get
        {
            if (mBrain == null)
                mBrain = GetComponent<CinemachineBrain>();

            if (mBrain == null)
                mBrain = FindObjectOfType<CinemachineBrain>();

            return mBrain;
        }
    }
    private CinemachineBrain mBrain;
    /// <summary>
    /// OnEndConversation reads InRange through this property before any null check, so a
    /// PlayerInteractable must be present.
    /// </summary>
    private PlayerInteractable Interactable { get
        {
            if (mInteractable == null)
                mInteractable = GetComponent<PlayerInteractable>();

            return mInteractable;
        }
    }

    private PlayerInteractable mInteractable;
    /// <summary>
    /// Only read when an anchor height is zero or below, to derive that height from the collider's
    /// bounds.
    /// </summary>
    private CapsuleCollider Collider { get
        {
            if (_collider == null)
                _collider = GetComponent<CapsuleCollider>();

            return _collider;
        }
    }
    /// <summary>
    /// Local Y heights of the four anchors. A value of zero or less is replaced once by a share of
    /// the collider height: for a 1.8 unit collider that is 5/6 = 1.5 for the midpoint and 4/6 =
    /// 1.2 for the others.
    /// </summary>
    public float MidPointHeight = 1.5f;
    public float ClosePointHeight = 1.8f;
    public float CloseUpPointHeight = 1.8f;
    public float OTSPointHeight = 1.8f;
    private CapsuleCollider _collider;
    private bool Initialized = false;
    /// <summary>
    /// Percentage compared against a 0–99 roll in OnUpdateDialogueLine; it is refreshed from
    /// consecutiveSubtitleChances each time the same speaker continues.
    /// </summary>
    float pickNewCameraChance = 0f;
    /// <summary>
    /// Indexed by consecutiveSubtitles. A speaker's second line in a row reads index 1 (0%), the
    /// third reads index 2 (35%), the fourth index 3 (75%) and the fifth index 4 (100%). Counts
    /// past the end leave the last chance in place.
    /// </summary>
    float[] consecutiveSubtitleChances = { 0f, 0f, 35f, 75f, 100f };
    /// <summary>
    /// Static, so it is shared by every controller. While it is true, the line handlers skip
    /// automatic shots and depth of field. OnEndConversation and
    /// ResetConversationCameras(Transform) clear it.
    /// </summary>
    public static bool SkipDepthOfField = false;
    /// <summary>
    /// Holds the last subtitle that was accepted. It lets OnUpdateDialogueLine ignore a repeat of
    /// the same subtitle object, and it lets GetStartingCamera check for scripted camera sequences.
    /// </summary>
    private PixelCrushers.DialogueSystem.Subtitle lastSubtitle;

    /// <summary>
    /// Aim points on this character. The player's equivalents come from PlayerAnimationController
    /// while playing.
    /// </summary>
    public Transform CameraTargetEyes;
    public Transform CameraTargetHead;
    public Transform CameraTargetShoulders;

    /// <summary>
    /// Anchor transforms that the cameras follow. InitializeParents creates any that are unassigned
    /// as children of this object.
    /// </summary>
    public Transform CharacterMidpointWideshot;
    public Transform CharacterMidpointMediumshot;
    public Transform CharacterOTSPoint;
    public Transform CharacterCloseupPoint;

    /// <summary>
    /// A null prefab yields an empty virtual camera built in code, named after this object and the
    /// shot type.
    /// </summary>
    public GameObject PrefabWideshot;
    public GameObject PrefabMediumshot;
    public GameObject PrefabOverTheShoulder;
    public GameObject PrefabCloseup;

    /// <summary>
    /// Composer screen X values. Each NPC-side camera uses one value for a given line of action,
    /// and the matching player-side camera uses the other, so the two shots frame from opposite
    /// sides.
    /// </summary>
    private const float SCREEN_X_LEFT = 0.66f;
    private const float SCREEN_X_RIGHT = 0.33f;
    private const float SCREEN_Y = 0.5f;

    /// <summary>
    /// The camera last chosen for a shot. GetCharacterCamera and GetPlayerCamera compare it with
    /// Wideshot so that an active wideshot is kept when a roll asks for the medium shot.
    /// </summary>
    private CinemachineVirtualCamera ActiveCamera;

    /// <summary>
    /// Pipeline components of the OTS and closeup cameras, cached by InitializeCameras and changed
    /// whenever the line of action is applied.
    /// </summary>
    private CinemachineComposer composerOTS;
    private CinemachineTransposer transposerOTS;
    private CinemachineComposer closeupComposer;
    private CinemachineTransposer closeupTransposer;

    private const int MAX_DIALOGUE_LINES = 5;
    /// <summary>
    /// GameObject of the last speaker that had a transform. No shot decision is made until it is
    /// set, and TransitionFromConversation clears it.
    /// </summary>
    private GameObject previousSpeaker;
    /// <summary>
    /// Number of lines in a row from the same speaker since the last camera change; it indexes
    /// consecutiveSubtitleChances.
    /// </summary>
    private int consecutiveSubtitles;
    /// <summary>
    /// Animation on the camera last enabled, if it has one. While it plays, new shots are refused;
    /// TransitionFromConversation clears it.
    /// </summary>
    private Animation activeCameraAnimation;

    /// <summary>
    /// Safe to call repeatedly, since each step only fills what is still null. The anchors come
    /// first because every Create method parents its camera under an anchor. The component lookups
    /// come last because they need the cameras to exist.
    /// </summary>
    public void InitializeCameras()
    {
        InitializeParents();

        if (Wideshot == null)
            CreateWideshotCamera();

        if (Mediumshot == null)
            CreateMediumshotCamera();

        if (OverTheShoulder == null)
            CreateOTSCamera();

        if (Closeup == null)
            CreateCloseupCamera();

        // Casting with as leaves the field null if the Body stage holds something other than a
        // CinemachineTransposer.
        if (wideshotTransposer == null)
            wideshotTransposer = Wideshot.GetCinemachineComponent(CinemachineCore.Stage.Body) as CinemachineTransposer;

        if (mediumshotTransposer == null)
            mediumshotTransposer = Mediumshot.GetCinemachineComponent(CinemachineCore.Stage.Body) as CinemachineTransposer;

        if (composerOTS == null)
            composerOTS = OverTheShoulder.GetCinemachineComponent<CinemachineComposer>();

        if (transposerOTS == null)
            transposerOTS = OverTheShoulder.GetCinemachineComponent<CinemachineTransposer>();

        if (closeupComposer == null)
            closeupComposer = Closeup.GetCinemachineComponent<CinemachineComposer>();

        if (closeupTransposer == null)
            closeupTransposer = Closeup.GetCinemachineComponent<CinemachineTransposer>();
    }

    /// <summary>
    /// SetParent with only a parent keeps the world position, so reparenting moves a camera in the
    /// hierarchy without moving it in the scene.
    /// </summary>
    private void ParentCamera(CinemachineVirtualCamera camera, Transform parent)
    {
        if (camera.transform.parent != parent)
            camera.transform.SetParent(parent);
    }

    CinemachineTargetGroup GroupWideshot;
    /// <summary>
    /// Parents the camera under the midpoint anchor, then moves it under ClearshotParent, so the
    /// ClearShot lists it as a child. Passing setPosition as false skips rebuilding the target
    /// group; GroupWideshot must then already exist.
    /// </summary>
    private void CreateWideshotCamera(bool setPosition = true)
    {
        if (Wideshot == null)
            Wideshot = CreateCameraFromPrefab(PrefabWideshot, "Wideshot");

        ParentCamera(Wideshot, CharacterMidpointWideshot);

        if (setPosition)
        {
            if (GroupWideshot == null)
            {
                // The localPosition assignment is the one that sticks, so the group sits exactly
                // on the anchor.
                var targetGroup = new GameObject("Wideshot Target Group");
                targetGroup.transform.SetParent(CharacterMidpointWideshot);
                targetGroup.transform.position = Vector3.zero;
                targetGroup.transform.localPosition = Vector3.zero;
                GroupWideshot = targetGroup.AddComponent<CinemachineTargetGroup>();
            }

            GroupWideshot.m_PositionMode = CinemachineTargetGroup.PositionMode.GroupCenter;
            GroupWideshot.m_RotationMode = CinemachineTargetGroup.RotationMode.GroupAverage;

            // The group holds the NPC's shoulders, the player's shoulders, and the anchor at three
            // times the weight of either character target.
            GroupWideshot.m_Targets = GetShoulderTargets();
        }

        Wideshot.LookAt = GroupWideshot.transform;
        Wideshot.Follow = CharacterMidpointWideshot.transform;
        ParentCamera(Wideshot, ClearshotParent.transform);
    }

    CinemachineTargetGroup GroupMediumshot;
    /// <summary>
    /// Same steps as the wideshot, but the target group aims at the two heads and the camera
    /// follows the mediumshot anchor.
    /// </summary>
    private void CreateMediumshotCamera(bool setPosition = true)
    {
        if (Mediumshot == null)
            Mediumshot = CreateCameraFromPrefab(PrefabMediumshot, "Mediumshot");

        ParentCamera(Mediumshot, CharacterMidpointMediumshot);

        if (setPosition)
        {
            if (GroupMediumshot == null)
            {
                var targetGroup = new GameObject("Mediumshot Target Group");
                targetGroup.transform.SetParent(CharacterMidpointMediumshot);
                targetGroup.transform.position = Vector3.zero;
                targetGroup.transform.localPosition = Vector3.zero;
                GroupMediumshot = targetGroup.AddComponent<CinemachineTargetGroup>();
            }

            GroupMediumshot.m_PositionMode = CinemachineTargetGroup.PositionMode.GroupCenter;
            GroupMediumshot.m_RotationMode = CinemachineTargetGroup.RotationMode.GroupAverage;

            GroupMediumshot.m_Targets = GetHeadTargets();
        }

        Mediumshot.LookAt = GroupMediumshot.transform;
        Mediumshot.Follow = CharacterMidpointMediumshot.transform;
        ParentCamera(Mediumshot, ClearshotParent.transform);
    }

    /// <summary>
    /// setPosition defaults to false, so InitializeCameras only parents this camera. Its aim and
    /// side come later from UpdateOTSPosition inside UpdateCamerasLineOfAction.
    /// </summary>
    private void CreateOTSCamera(bool setPosition = false)
    {
        if (OverTheShoulder == null)
            OverTheShoulder = CreateCameraFromPrefab(PrefabOverTheShoulder, "OTS");

        ParentCamera(OverTheShoulder, CharacterOTSPoint);

        if (setPosition)
            UpdateOTSPosition();

        ParentCamera(OverTheShoulder, ClearshotParent.transform);
    }

    /// <summary>
    /// Outside play mode, PlayerManager is not read, so the second target repeats the NPC's own
    /// shoulders.
    /// </summary>
    private CinemachineTargetGroup.Target[] GetShoulderTargets()
    {
        return new CinemachineTargetGroup.Target[]
        {
            new CinemachineTargetGroup.Target
            {
                target = CameraTargetShoulders,
                weight = 1.0f,
                radius = 0.0f
            },
            new CinemachineTargetGroup.Target
            {
                target = Application.isPlaying ? PlayerManager.Instance.PlayerAnimationController.CameraTargetShoulders : CameraTargetShoulders,
                weight = 1.0f,
                radius = 0.0f
            },
            new CinemachineTargetGroup.Target
            {
                target = CharacterMidpointWideshot,
                weight = 3.0f,
                radius = 0.0f
            },
        };
    }

    /// <summary>
    /// The head-height counterpart of GetShoulderTargets, using the same weights and the same
    /// edit-mode substitution.
    /// </summary>
    private CinemachineTargetGroup.Target[] GetHeadTargets()
    {
        return new CinemachineTargetGroup.Target[]
        {
            new CinemachineTargetGroup.Target
            {
                target = CameraTargetHead,
                weight = 1.0f,
                radius = 0.0f
            },
            new CinemachineTargetGroup.Target
            {
                target = Application.isPlaying ? PlayerManager.Instance.PlayerAnimationController.CameraTargetHead : CameraTargetHead,
                weight = 1.0f,
                radius = 0.0f
            },
            new CinemachineTargetGroup.Target
            {
                target = CharacterMidpointWideshot,
                weight = 3.0f,
                radius = 0.0f
            },
        };
    }

    /// <summary>
    /// Puts the OTS anchor at OTSPointHeight with the character model's rotation, and aims the
    /// camera at the player's eyes. It then sets screen X for the line of action and forces the
    /// sign of the follow offset. This method reads ConversationHandler.CharacterModel without a
    /// null check, so both must exist.
    /// </summary>
    private void UpdateOTSPosition()
    {
        CharacterOTSPoint.transform.localPosition = new Vector3(0, OTSPointHeight, 0);
        CharacterOTSPoint.transform.rotation = ConversationHandler.CharacterModel.rotation;
        OverTheShoulder.Follow = CharacterOTSPoint;
        OverTheShoulder.LookAt = Application.isPlaying ? PlayerManager.Instance.PlayerAnimationController.CameraTargetEyes : CameraTargetEyes;

        if (composerOTS != null)
        {
            composerOTS.m_ScreenX = GetComposerScreenX();
            composerOTS.m_ScreenY = GetComposerScreenY();
        }

        if (transposerOTS != null)
        {
            // Left makes x positive and Right makes it negative; None leaves it unchanged. For
            // example, an offset of (-0.5, 0, -1) becomes (0.5, 0, -1) for Left.
            var offset = transposerOTS.m_FollowOffset;

            if (lineOfAction == LineOfAction.Left)
                offset.x = Mathf.Abs(offset.x);

            if (lineOfAction == LineOfAction.Right)
                offset.x = -Mathf.Abs(offset.x);

            transposerOTS.m_FollowOffset = offset;
        }
    }

    /// <summary>
    /// Any value other than Left, including None, yields SCREEN_X_RIGHT.
    /// </summary>
    private float GetComposerScreenX()
    {
        return lineOfAction == LineOfAction.Left ? SCREEN_X_LEFT : SCREEN_X_RIGHT;
    }

    private float GetComposerScreenY()
    {
        return SCREEN_Y;
    }

    /// <summary>
    /// Unlike the other three, this camera stays under CharacterCloseupPoint rather than
    /// ClearshotParent. EnableCamera therefore finds a ClearShot above it only if an ancestor of
    /// this object carries one.
    /// </summary>
    private void CreateCloseupCamera()
    {
        if (Closeup == null)
            Closeup = CreateCameraFromPrefab(PrefabCloseup, "Closeup");

        ParentCamera(Closeup, CharacterCloseupPoint);
        Closeup.Follow = CharacterCloseupPoint;
        Closeup.LookAt = CharacterCloseupPoint;
    }

    /// <summary>
    /// Forces the sign of the follow offset the same way as the OTS camera, but uses the opposite
    /// screen X. This step runs only when the transposer was found, and it then also needs
    /// closeupComposer.
    /// </summary>
    private void UpdateCloseupPosition()
    {
        Closeup.Follow = CharacterCloseupPoint;
        Closeup.LookAt = CharacterCloseupPoint;

        var offset = Vector3.zero;

        if (closeupTransposer != null)
        {
            offset = closeupTransposer.m_FollowOffset;

            if (lineOfAction == LineOfAction.Left)
                offset.x = Mathf.Abs(offset.x);

            if (lineOfAction == LineOfAction.Right)
                offset.x = -Mathf.Abs(offset.x);

            closeupTransposer.m_FollowOffset = offset;
            closeupComposer.m_ScreenX = lineOfAction == LineOfAction.Left ? SCREEN_X_RIGHT : SCREEN_X_LEFT;
        }
    }

    /// <summary>
    /// Needs a CinemachineVirtualCamera on the prefab root, or the result is null. The name is used
    /// only for the empty fallback, where this object's name is added twice: an object named
    /// "Guard" gets a camera named "Guard - Guard Wideshot Camera".
    /// </summary>
    private CinemachineVirtualCamera CreateCameraFromPrefab(GameObject prefab, string name = "Unknown")
    {
        if (prefab == null)
            return CreateEmptyCamera(gameObject.name.Trim() + " " + name + " Camera");

        return ((GameObject)Instantiate(prefab)).GetComponent<CinemachineVirtualCamera>();
    }

    /// <summary>
    /// If unassigned, Initialize picks one at random from CamerasToReset. GetStartingCamera returns
    /// it only when there is neither a mediumshot nor a last subtitle.
    /// </summary>
    public CinemachineVirtualCamera FallbackCamera;
    public CinemachineVirtualCamera Wideshot;
    public CinemachineVirtualCamera Mediumshot;
    public CinemachineVirtualCamera OverTheShoulder;
    public CinemachineVirtualCamera Closeup;

    /// <summary>
    /// Created by InitializeParents at this object's origin. It holds the ClearShot and the
    /// CinemachineCollider that the wideshot, mediumshot and OTS cameras are parented under.
    /// </summary>
    public GameObject ClearshotParent;
    public CinemachineClearShot Clearshot;
    public CinemachineCollider ClearshotCollider;

    /// <summary>
    /// Starts at priority 0 so the camera stays inactive until EnableCamera raises it, and it
    /// carries a CameraResetListener like the ClearShot.
    /// </summary>
    private CinemachineVirtualCamera CreateEmptyCamera(string name)
    {
        var vCamObject = new GameObject(gameObject.name + " - " + name);
        CinemachineVirtualCamera vCam = vCamObject.AddComponent<CinemachineVirtualCamera>();
        vCam.Priority = 0;
        vCam.GetOrAddComponent<CameraResetListener>();
        if (PlayerManager.Instance.Debugging)
            Debug.Log("Create empty camera", vCam.VirtualCameraGameObject);
        return vCam;
    }

    private void CreateEmptyCamera()
    {
        var vCamObject = new GameObject("CinemachineVirtualCamera");
        CinemachineVirtualCamera vCam = vCamObject.AddComponent<CinemachineVirtualCamera>();
    }

    /// <summary>
    /// Both Start and OnEnable call Initialize; the Initialized flag limits the event subscriptions
    /// to one pass, while the camera setup reruns each time.
    /// </summary>
    public void Start()
    {
        Initialize();
    }

    /// <summary>
    /// Overwrites the serialized debugging flag, so logging stays off at runtime whatever the
    /// inspector says.
    /// </summary>
    private void Awake()
    {
        Initialized = false;
        debugging = false;
    }

    /// <summary>
    /// Serialized, so a value other than None set in the inspector is returned unchanged by
    /// GetLineOfAction.
    /// </summary>
    public ConversationCameraController.LineOfAction lineOfAction;

    private void OnEnable()
    {
        Initialize();
    }


    /// <summary>
    /// Re-applies the stored lineOfAction as it stands, through the overload that does not
    /// recompute it.
    /// </summary>
    public void ForceUpdate()
    {
        InitializeParents();
        UpdateCamerasLineOfAction(lineOfAction);
    }


    /// <summary>
    /// Creates any missing anchors and positions all four. It then creates the ClearShot and its
    /// collider under ClearshotParent, holds the ClearShot at priority 0 until EnableCamera raises
    /// it, and points it at this character.
    /// </summary>
    private void InitializeParents()
    {
        if (CharacterMidpointWideshot == null)
            CharacterMidpointWideshot = CreateCameraParent(" - Character Midpoint Parent");

        if (CharacterMidpointMediumshot == null)
            CharacterMidpointMediumshot = CreateCameraParent(" - Character Closepoint Parent");

        if (CharacterOTSPoint == null)
            CharacterOTSPoint = CreateCameraParent(" - Character OTS Parent");

        if (CharacterCloseupPoint == null)
            CharacterCloseupPoint = CreateCameraParent(" - Character Closeup Parent");

        UpdateCharacterWideshotPoint();
        UpdateCharacterMediumshotPoint();
        UpdateCharacterOTSpoint();
        UpdateCharacterCloseupPoint();

        if (ClearshotParent == null)
        {
            ClearshotParent = new GameObject("Clearshot Parent");
            ClearshotParent.transform.SetParent(transform);
            ClearshotParent.transform.localPosition = Vector3.zero;
        }

        if (Clearshot == null)
            Clearshot = ClearshotParent.transform.GetOrAddComponent<CinemachineClearShot>();

        if (ClearshotCollider == null)
            ClearshotCollider = ClearshotParent.transform.GetOrAddComponent<CinemachineCollider>();

        Clearshot.Priority = 0;
        Clearshot.GetOrAddComponent<CameraResetListener>();
        Clearshot.LookAt = transform;
    }

    /// <summary>
    /// The suffix is appended to this object's name, and the new transform is a child of this
    /// object.
    /// </summary>
    private Transform CreateCameraParent(string name)
    {
        var parent = new GameObject(gameObject.name + name);
        parent.transform.SetParent(transform);
        return parent.transform;
    }

    /// <summary>
    /// Returns half the horizontal vector from the NPC to the player, which places an anchor midway
    /// between them. For example, with the NPC at (0,0,0) and the player at (4,1,2), it returns
    /// (2,0,1). In edit mode it returns zero.
    /// </summary>
    private Vector3 GetPlayerLookDirection()
    {
        if (Application.isPlaying)
        {
            var lookAt = (PlayerManager.Instance.PlayerController.transform.position - transform.position) / 2;
            lookAt.y = 0;
            return lookAt;
        }

        return Vector3.zero;

    }

    /// <summary>
    /// Resets localPosition before adding the look offset, so repeated calls do not pile up
    /// offsets.
    /// </summary>
    private void UpdateCharacterWideshotPoint()
    {
        if (MidPointHeight <= 0)
            MidPointHeight = Collider.bounds.size.y / 6f * 5f;

        CharacterMidpointWideshot.localPosition = new Vector3(0, MidPointHeight, 0);
        CharacterMidpointWideshot.position += GetPlayerLookDirection();
    }

    private void UpdateCharacterMediumshotPoint()
    {
        if (ClosePointHeight <= 0)
            ClosePointHeight = Collider.bounds.size.y / 6f * 4f;


        CharacterMidpointMediumshot.localPosition = new Vector3(0, ClosePointHeight, 0);
        CharacterMidpointMediumshot.position += GetPlayerLookDirection();
    }

    /// <summary>
    /// Keeps any local x and z already set on the anchor and changes only its height.
    /// </summary>
    private void UpdateCharacterCloseupPoint()
    {
        if (CloseUpPointHeight <= 0)
            CloseUpPointHeight = Collider.bounds.size.y / 6f * 4f;

        CharacterCloseupPoint.localPosition = new Vector3(CharacterCloseupPoint.localPosition.x, CloseUpPointHeight, CharacterCloseupPoint.localPosition.z);

        if (ConversationHandler != null && ConversationHandler.CharacterModel != null)
            CharacterCloseupPoint.transform.rotation = ConversationHandler.CharacterModel.rotation;
    }

    /// <summary>
    /// The rotation is set before the position. Since only localPosition is written afterwards, the
    /// anchor's placement relative to this object does not depend on that rotation.
    /// </summary>
    private void UpdateCharacterOTSpoint()
    {
        if (OTSPointHeight <= 0)
            OTSPointHeight = Collider.bounds.size.y / 6f * 4f;

        if (ConversationHandler != null && ConversationHandler.CharacterModel != null)
            CharacterOTSPoint.transform.rotation = ConversationHandler.CharacterModel.rotation;

        CharacterOTSPoint.localPosition = new Vector3(0, OTSPointHeight, 0);
    }

    /// <summary>
    /// The guarded block subscribes to conversation end, line, line-end, cancel and camera-obscured
    /// events once per Initialized cycle; OnDestroy undoes this and clears the flag.
    /// PlayerAgenda.Instance is read without a HasInstance check, so it must exist when this runs.
    /// </summary>
    public void Initialize()
    {
        if (!Initialized)
        {
            if (debugging)
                Debug.Log("Initialize called for " + gameObject.name, gameObject);

            if (GameManager.HasInstance)
                GameManager.Instance.OnConversationEnd.AddListener(OnEndConversation);

            if (DialogueManager.HasInstance)
                DialogueManager.instance.conversationEnded += OnEndConversation;

            var dialogueEvents = PlayerAgenda.Instance.DialogueEvents;
            if (dialogueEvents != null)
            {
                dialogueEvents.conversationEvents.onConversationCancelled.AddListener(ResetConversationCameras);
                dialogueEvents.conversationEvents.onConversationLine.AddListener(OnUpdateDialogueLine);
                dialogueEvents.conversationEvents.onConversationLineEnd.AddListener(OnDialogueLineEnd);
            }


            if (CameraManager.HasInstance)
                CameraManager.Instance.OnCameraObscured += ResetConversationCameras;

            Initialized = true;
        }

        // Random.Range with int arguments excludes the upper bound, so any index from 0 to Count -
        // 1 can be picked.
        if (FallbackCamera == null && CamerasToReset != null && CamerasToReset.Count > 0)
            FallbackCamera = CamerasToReset[UnityEngine.Random.Range(0, CamerasToReset.Count)];

        InitializeCameras();
    }

    /// <summary>
    /// Acts only when this NPC owns the active conversation, the line has text, and its dialogue
    /// entry has more than one outgoing link and an empty conditions string. A roll of 0–9 gives a
    /// 10% chance each for the player closeup (0), this NPC's OTS camera (1) and the mediumshot
    /// (2); rolls 3 to 9 keep the current shot.
    /// </summary>
    private void OnDialogueLineEnd(Subtitle subtitle)
    {
        if (GameManager.IsIntroActive || SkipDepthOfField || !CharacterManager.Instance.UseAutoCamera)
            return;

        var active = ConversationManager.Instance.ActiveConversation;
        if (active != null && active.gameObject == gameObject && !string.IsNullOrEmpty(subtitle.formattedText.text) && subtitle.dialogueEntry != null && subtitle.dialogueEntry.outgoingLinks != null && subtitle.dialogueEntry.outgoingLinks.Count > 1 && subtitle.dialogueEntry.conditionsString == string.Empty)
        {
            var random = UnityEngine.Random.Range(0, 10);
            if (random == 0)
            {
                if (debugging)
                    Debug.Log("Attempted camera shot for dialogue choice -> 10% Player Closeup");

                EnablePlayerCloseUp();
            }
            else if (random == 1)
            {
                if (debugging)
                    Debug.Log("Attempted camera shot for dialogue choice -> 10% Character OTS");

                EnablePlayerOTS();
            }
            else if (random == 2)
            {
                if (debugging)
                    Debug.Log("Attempted camera shot for dialogue choice -> 10% Mediumshot");

                EnableMediumshot();
            }
            else
            {
                if (debugging)
                    Debug.Log("Random = " + random + ", attempted camera shot for dialogue choice -> 70% no other shot chosen");
            }

            // Depth of field is enabled after a qualifying line whatever the roll chose.
            if (!ConversationManager.Instance.IsDepthOfFieldEnabled() && !GameManager.IsIntroActive)
                ConversationManager.Instance.EnableDepthOfField(gameObject);
        }
    }

    /// <summary>
    /// Enables this NPC's own OverTheShoulder camera, which UpdateOTSPosition aims at the player's
    /// eyes. It does nothing while the tracked camera animation plays; the playing string only
    /// records the last check.
    /// </summary>
    private void EnablePlayerOTS()
    {
        if (activeCameraAnimation != null)
        {
            playing = activeCameraAnimation.isPlaying.ToString();
            if (activeCameraAnimation.isPlaying)
                return;
        }

        ActiveCamera = OverTheShoulder;

        if (ActiveCamera != null)
        {
            if (debugging)
                Debug.Log("Attempting new shot: " + ActiveCamera.name + ". Player is listener: " + true, ActiveCamera.gameObject);

            EnableCamera(ActiveCamera);
        }
    }

    /// <summary>
    /// Uses the player closeup shared through CameraManager rather than one of this controller's
    /// cameras.
    /// </summary>
    private void EnablePlayerCloseUp()
    {
        if (activeCameraAnimation != null)
        {
            playing = activeCameraAnimation.isPlaying.ToString();
            if (activeCameraAnimation.isPlaying)
                return;
        }

        ActiveCamera = CameraManager.Instance.CameraPlayerCloseup;

        if (ActiveCamera != null)
        {
            if (debugging)
                Debug.Log("Attempting new shot: " + ActiveCamera.name + ". Player is listener: " + true, ActiveCamera.gameObject);

            EnableCamera(ActiveCamera);
        }
    }


    /// <summary>
    /// True only when there is an active camera and its tracked Animation is still playing.
    /// </summary>
    private bool IsCameraAnimating
    {
        get
        {
            return ActiveCamera != null && activeCameraAnimation != null && activeCameraAnimation.isPlaying;
        }
    }
    private void EnableMediumshot()
    {
        if (IsCameraAnimating)
            return;

        ActiveCamera = Mediumshot;

        if (ActiveCamera != null)
        {
            if (debugging)
                Debug.Log("Attempting new shot: " + ActiveCamera.name, ActiveCamera.gameObject);

            EnableCamera(ActiveCamera);
        }
    }

    /// <summary>
    /// Handles each new subtitle: it resolves speaker and listener transforms, sets this NPC's
    /// talking or listening state, and, when the auto camera is on, decides whether to change shot.
    /// </summary>
    private void OnUpdateDialogueLine(Subtitle arg0)
    {
        if (arg0 == null || !ConversationManager.HasInstance || ConversationManager.Instance.ActiveConversation == null)
            return;

        var active = ConversationManager.Instance.ActiveConversation;
        // With the auto camera off or depth of field skipped, only the talking or listening state
        // is updated. This requires a previous subtitle, so the first line of a conversation is
        // not handled here.
        if (SkipDepthOfField || !CharacterManager.Instance.UseAutoCamera)
        {
            if (active != null && active.gameObject == gameObject && lastSubtitle != null && lastSubtitle != arg0 && !string.IsNullOrEmpty(arg0.formattedText.text) && Behaviour != null)
            {
                if (arg0.speakerInfo != null && arg0.speakerInfo.Name == gameObject.name)
                    Behaviour.ConversationState = ConversationState.Talking;
                else
                    Behaviour.ConversationState = ConversationState.Listening;
            }
        }

        if (GameManager.IsIntroActive || SkipDepthOfField)
            return;

        if (active != null && active.gameObject == gameObject)
        {
            // Accepts the first subtitle, or any later one that is a different object with
            // non-empty text; a repeated delivery of the same subtitle falls through.
            if (lastSubtitle == null || (lastSubtitle != arg0 && !string.IsNullOrEmpty(arg0.formattedText.text)))
            {
                lastSubtitle = arg0;

                if (CharacterManager.HasInstance && CharacterManager.Instance.Characters != null)
                {
                    // Missing transforms are filled by matching the participant name against
                    // CharacterManager.Characters; List.Find returns the first match, or null if
                    // there is none.
                    if (arg0.speakerInfo != null && arg0.speakerInfo.transform == null)
                    {
                        var character = CharacterManager.Instance.Characters.Find(x => x != null && x.name == arg0.speakerInfo.Name);
                        if (character != null)
                            arg0.speakerInfo.transform = character.transform;
                    }

                    if (arg0.listenerInfo != null && arg0.listenerInfo.transform == null)
                    {
                        var character = CharacterManager.Instance.Characters.Find(x => x != null && x.name == arg0.listenerInfo.Name);
                        if (character != null)
                            arg0.listenerInfo.transform = character.transform;
                    }
                }

                if (arg0.speakerInfo != null && arg0.speakerInfo.transform != null)
                    ConversationManager.Instance.Speaker = arg0.speakerInfo.transform.gameObject;

                if (arg0.listenerInfo != null && arg0.listenerInfo.transform != null)
                    ConversationManager.Instance.Listener = arg0.listenerInfo.transform.gameObject;

                // speakerInfo is dereferenced here without a null check, so every accepted
                // subtitle must carry speaker info.
                if (Behaviour != null)
                {
                    if (arg0.speakerInfo.Name == gameObject.name)
                        Behaviour.ConversationState = ConversationState.Talking;
                    else
                        Behaviour.ConversationState = ConversationState.Listening;
                }

                // Lines whose sequence already drives cameras, or any line while the auto camera
                // is off, stop here after the state updates.
                if (arg0.sequence.Contains("CinemachinePriority") || arg0.sequence.Contains("Camera") || !CharacterManager.Instance.UseAutoCamera)
                    return;


                // The side is fixed on the first auto-camera line and then kept until
                // OnEndConversation resets it to None.
                if (lineOfAction == LineOfAction.None)
                    UpdateCamerasLineOfAction();


                // Stored so that RefreshActiveCamera can repeat the choice later.
                speaker = arg0.speakerInfo.Name;
                listener = arg0.listenerInfo.Name;

                // On the first line, previousSpeaker is still null, so no shot decision is made;
                // the speaker is only recorded at the end of this method.
                if (previousSpeaker != null)
                {
                    if (arg0.speakerInfo.Name != previousSpeaker.name || arg0.speakerInfo.Name == previousSpeaker.name)
                    {
                        // Returning here also skips recording previousSpeaker, so a line spoken
                        // during a camera animation does not count as a change of speaker.
                        if (IsCameraAnimating)
                            return;

                        // Example: a third line in a row from the same speaker raises the count to
                        // 2 and the chance to 35, and a roll from 0 to 99 passes when it is 35 or
                        // below. A pass picks a new camera and resets the count.
                        if (arg0.speakerInfo.Name == previousSpeaker.name && arg0.formattedText.text.Length > 0)
                        {
                            consecutiveSubtitles++;
                            if (consecutiveSubtitles >= 0 && consecutiveSubtitles < consecutiveSubtitleChances.Length)
                                pickNewCameraChance = consecutiveSubtitleChances[consecutiveSubtitles];

                            if (debugging)
                                Debug.Log("Same person " + consecutiveSubtitles + "x, new camera chance: " + pickNewCameraChance + "%");

                            var pickNewCameraRandomValue = UnityEngine.Random.Range(0, 100);
                            if (consecutiveSubtitles > 0 && pickNewCameraRandomValue <= pickNewCameraChance)
                            {
                                if (debugging)
                                    Debug.Log("pickNewCameraRandomValue: " + pickNewCameraRandomValue + ", pickNewCameraChance: " + pickNewCameraChance + ", picking new camera for " + gameObject.name);

                                // On a repeat, the flag is true when the listener is not the
                                // player; on a speaker change, it is true when the listener is the
                                // player. GetNextCamera chooses the character set on true and the
                                // player set on false.
                                UpdateActiveCamera(arg0.listenerInfo.Name != PLAYER_NAME);
                                consecutiveSubtitles = 0;
                            }
                        }
                        else if (arg0.speakerInfo.Name != previousSpeaker.name)
                        {
                            consecutiveSubtitles = 0;
                            UpdateActiveCamera(arg0.listenerInfo.Name == PLAYER_NAME);
                        }
                    }
                }
                else if (arg0.formattedText.text.Length > 0 && previousSpeaker != null)
                    consecutiveSubtitles++;

                if (arg0.speakerInfo != null && arg0.speakerInfo.transform != null)
                    previousSpeaker = arg0.speakerInfo.transform.gameObject;
            }
        }
    }

    /// <summary>
    /// Returns a fixed player character name for the current campaign, with Classic's name as the
    /// default. Speaker and listener names are compared against it.
    /// </summary>
    private string PLAYER_NAME
    {
        get
        {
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

    /// <summary>
    /// Reuses the listener name stored by the last auto-camera line; before any such line it is
    /// empty, so the flag is false.
    /// </summary>
    public void RefreshActiveCamera()
    {
        UpdateActiveCamera(listener == PLAYER_NAME);
    }

    /// <summary>
    /// Kept as fields so their values persist between lines; speaker and listener are written only
    /// by OnUpdateDialogueLine.
    /// </summary>
    string playing = string.Empty;
    string speaker = string.Empty;
    string listener = string.Empty;
    string activeCamera = string.Empty;
    private void UpdateActiveCamera(bool playerIsListener)
    {
        ActiveCamera = GetNextCamera(playerIsListener);

        if (ActiveCamera != null)
        {
            if (debugging)
                Debug.Log("Attempting new shot: " + ActiveCamera.name + ". Player is listener: " + playerIsListener, ActiveCamera.gameObject);

            EnableCamera(ActiveCamera);
        }
    }

    /// <summary>
    /// The roll covers 1 to 9 because the upper bound is exclusive. A false flag selects from the
    /// player set, and a true flag from the character set.
    /// </summary>
    private CinemachineVirtualCamera GetNextCamera(bool playerIsListener)
    {
        int random = UnityEngine.Random.Range(1, 10);
        if (!playerIsListener)
            return GetPlayerCamera(random);

        return GetCharacterCamera(random);
    }

    /// <summary>
    /// With a roll of 1–9, a 1 gives the mediumshot (or keeps an active wideshot), 2 or 3 give this
    /// NPC's closeup, and 4 to 9 give the shared player OTS camera.
    /// </summary>
    private CinemachineVirtualCamera GetCharacterCamera(int random)
    {
        if (debugging)
            Debug.Log("GetCharacterCamera: random == " + random);

        switch (random)
        {
            case 0:
                return CameraManager.Instance.CameraPlayerOTS;
            case 1:
                if (ActiveCamera == Wideshot)
                    return ActiveCamera;

                return Mediumshot;
            case 2:
            case 3:
                return Closeup;
            default:
                return CameraManager.Instance.CameraPlayerOTS;
        }
    }

    /// <summary>
    /// Mirror of GetCharacterCamera: a 1 gives the mediumshot or keeps the wideshot, 2 or 3 give
    /// the shared player closeup, and 4 to 9 give this NPC's OTS camera.
    /// </summary>
    private CinemachineVirtualCamera GetPlayerCamera(int random)
    {
        if (debugging)
            Debug.Log("GetPlayerCamera: random == " + random);

        switch (random)
        {
            case 0:
                return OverTheShoulder;
            case 1:
                if (ActiveCamera == Wideshot)
                    return ActiveCamera;

                return Mediumshot;
            case 2:
            case 3:
                return CameraManager.Instance.CameraPlayerCloseup;
            default:
                return OverTheShoulder;
        }
    }

    /// <summary>
    /// Makes vCam live by raising it to ACTIVE_CAMERA_PRIORITY + 1, one above the priority that
    /// TransitionFromConversation gives the restored camera. It also starts the camera's Animation,
    /// if any, and notifies its depth-of-field controller.
    /// </summary>
    private void EnableCamera(CinemachineVirtualCamera vCam)
    {
        // A camera under a ClearShot has all its siblings set to 0 and the ClearShot raised, so
        // the ClearShot is what the brain selects. Otherwise, any ClearShot above the brain's
        // current camera is dropped to 0.
        var clearShot = vCam.GetComponentInParent<CinemachineClearShot>();
        if (clearShot)
        {
            foreach (var cam in clearShot.ChildCameras)
                cam.Priority = 0;

            clearShot.Priority = ACTIVE_CAMERA_PRIORITY + 1;
            clearShot.MoveToTopOfPrioritySubqueue();

            if (debugging)
                Debug.Log("Setting Clearshot priority to " + clearShot.Priority);
        }
        else if (GameManager.HasInstance && GameManager.Instance.cinemachineBrain != null && GameManager.Instance.cinemachineBrain.ActiveVirtualCamera != null)
        {
            var activeClearShot = GameManager.Instance.cinemachineBrain.ActiveVirtualCamera.VirtualCameraGameObject.GetComponentInParent<CinemachineClearShot>();
            if (activeClearShot != null)
                activeClearShot.Priority = 0;
        }

        // When an animation is already tracked and the new camera is animated too, the method
        // returns before raising the new camera's priority.
        if (activeCameraAnimation != null && vCam.GetComponent<Animation>() != null)
            return;

        activeCameraAnimation = vCam.GetComponent<Animation>();
        if (activeCameraAnimation != null)
        {
            activeCameraAnimation.Play();
            // The ConversationAnimatedCamera is added only once and is given a reference back to
            // this controller.
            if (activeCameraAnimation.GetComponent<ConversationAnimatedCamera>() == null)
                activeCameraAnimation.GetOrAddComponent<ConversationAnimatedCamera>().ConversationCameraController = this;
        }

        vCam.Priority = ACTIVE_CAMERA_PRIORITY + 1;
        vCam.MoveToTopOfPrioritySubqueue();

        if (debugging)
            Debug.Log("Setting camera (" + vCam.Name + ") priority to " + vCam.Priority);


        while (vCam.Priority < GameManager.Instance.cinemachineBrain.ActiveVirtualCamera.Priority && GameManager.Instance.cinemachineBrain.ActiveVirtualCamera.VirtualCameraGameObject != vCam.VirtualCameraGameObject)
        {
            GameManager.Instance.cinemachineBrain.ActiveVirtualCamera.Priority = 0;
        }

        // Checked with Unity's bool conversion, so a destroyed component counts as absent.
        var depthOfFieldController = vCam.GetComponent<CameraDepthOfFieldController>();
        if (depthOfFieldController)
        {
            depthOfFieldController.UpdateCameraChanged(vCam);
        }
    }

    private void ResetAllCameras()
    {
        if (GameManager.Instance.cinemachineBrain.ActiveVirtualCamera != null)
        {
            foreach (var handler in CharacterManager.Instance.ConversationHandlers)
            {
                handler.ConversationCameraController.ResetConversationCameras();
            }

            GameManager.Instance.cinemachineBrain.ActiveVirtualCamera.Priority = 0;
        }
    }

    /// <summary>
    /// Unsubscribes only during normal play. When the application is quitting, the game is loading
    /// or the player is returning to the menu, the handlers and the Initialized flag are left as
    /// they are.
    /// </summary>
    private void OnDestroy()
    {
        if (!CameraManager.applicationIsQuitting && !GameManager.IsGameLoading && !GameManager.IsQuittingToMenu && CameraManager.HasInstance && GameManager.HasInstance)
        {
            CameraManager.Instance.OnCameraObscured -= ResetConversationCameras;

            if (DialogueManager.HasInstance)
                DialogueManager.instance.conversationEnded -= OnEndConversation;

            GameManager.Instance.OnConversationEnd.RemoveListener(OnEndConversation);

            if (PlayerAgenda.HasInstance)
            {
                var dialogueEvents = PlayerAgenda.Instance.DialogueEvents;
                if (dialogueEvents != null)
                {
                    dialogueEvents.conversationEvents.onConversationCancelled.RemoveListener(ResetConversationCameras);
                    dialogueEvents.conversationEvents.onConversationLine.RemoveListener(OnUpdateDialogueLine);
                    dialogueEvents.conversationEvents.onConversationLineEnd.RemoveListener(OnDialogueLineEnd);
                }
            }

            Initialized = false;
        }
    }

    /// <summary>
    /// A side already stored is returned as is. In play mode, the side comes from the sign of
    /// AngleDirection between the main camera's forward and the direction from the camera to this
    /// NPC about the up axis: a negative value gives Left, anything else gives Right.
    /// </summary>
    ConversationCameraController.LineOfAction GetLineOfAction()
    {
        if (lineOfAction != LineOfAction.None)
            return lineOfAction;


        var lookPosition = !Application.isPlaying ? transform.position + transform.forward : PlayerManager.Instance.PlayerController.transform.position;
        var facingDir = transform.position;
        var sideDir = Application.isPlaying ? CameraManager.Instance.MainCamera.transform.position : transform.position + transform.forward + transform.right;
        var zeroVector = Vector3.zero;
        var leftOrRight = (Application.isPlaying ? CameraManager.Instance.MainCamera.transform.forward.normalized : zeroVector).AngleDirection((facingDir - sideDir).normalized, Vector3.up);

        if (debugging)
            Debug.Log("Showing npc on the " + (leftOrRight < 0 ? "left" : "right") + " side of the screen");

        return leftOrRight < 0 ? ConversationCameraController.LineOfAction.Left : ConversationCameraController.LineOfAction.Right;
    }

    /// <summary>
    /// Computes the line of action and turns both midpoint anchors to face along the horizontal
    /// line between this character and the wideshot anchor, then half a turn about Y. Both anchors
    /// use the wideshot anchor as the target. If the two positions coincide, as in edit mode where
    /// the look offset is zero, the direction is zero and Unity returns the identity rotation.
    /// </summary>
    private void UpdateCamerasLineOfAction()
    {
        lineOfAction = GetLineOfAction();

        var targetPosition = CharacterMidpointWideshot.position;
        targetPosition.y = 0f;
        var characterPos = transform.position;
        characterPos.y = 0;

        CharacterMidpointWideshot.rotation = Quaternion.LookRotation(targetPosition - characterPos, Vector3.up);
        CharacterMidpointWideshot.Rotate(0, lineOfAction == LineOfAction.Left ? -180 : 180, 0);

        CharacterMidpointMediumshot.rotation = Quaternion.LookRotation(targetPosition - characterPos, Vector3.up);
        CharacterMidpointMediumshot.Rotate(0, lineOfAction == LineOfAction.Left ? -180 : 180, 0);

        // These updates depend on the anchor rotations above and on lineOfAction, so they run only
        // after both are set.
        UpdateWideshotDirection();
        UpdateMediumshotDirection();
        UpdateOTSPosition();
        UpdateCloseupPosition();
        UpdatePlayerCameras();
    }

    /// <summary>
    /// Same steps as the parameterless version, but it takes the side from the caller instead of
    /// computing it.
    /// </summary>
    private void UpdateCamerasLineOfAction(ConversationCameraController.LineOfAction act)
    {
        lineOfAction = act;

        var targetPosition = CharacterMidpointWideshot.position;
        targetPosition.y = 0f;
        var characterPos = transform.position;
        characterPos.y = 0;

        CharacterMidpointWideshot.rotation = Quaternion.LookRotation(targetPosition - characterPos, Vector3.up);
        CharacterMidpointWideshot.Rotate(0, lineOfAction == LineOfAction.Left ? -180 : 180, 0);

        CharacterMidpointMediumshot.rotation = Quaternion.LookRotation(targetPosition - characterPos, Vector3.up);
        CharacterMidpointMediumshot.Rotate(0, lineOfAction == LineOfAction.Left ? -180 : 180, 0);

        UpdateWideshotDirection();
        UpdateMediumshotDirection();
        UpdateOTSPosition();
        UpdateCloseupPosition();
        UpdatePlayerCameras();
    }

    private void UpdatePlayerCameras()
    {
        UpdatePlayerOTS();
        UpdatePlayerCloseup();
    }

    /// <summary>
    /// Mirrors this NPC's OTS camera: for Left, the player OTS uses screen X 0.33 and a negative x
    /// offset, while the NPC's OTS uses 0.66 and a positive one. Its target is redirected to this
    /// NPC's eyes only when the auto camera is on.
    /// </summary>
    private void UpdatePlayerOTS()
    {
        if (CharacterManager.Instance.UseAutoCamera && CameraTargetEyes != null)
            CameraManager.Instance.CameraPlayerOTS.LookAt = CameraTargetEyes;

        CameraManager.Instance.CameraPlayerOTSComposer.m_ScreenX = lineOfAction == LineOfAction.Left ? SCREEN_X_RIGHT : SCREEN_X_LEFT;
        CameraManager.Instance.CameraPlayerOTSComposer.m_ScreenY = GetComposerScreenY();

        var pOffset = CameraManager.Instance.CameraPlayerOTSTransposer.m_FollowOffset;
        if (lineOfAction == LineOfAction.Left)
            pOffset.x = -Mathf.Abs(pOffset.x);

        if (lineOfAction == LineOfAction.Right)
            pOffset.x = Mathf.Abs(pOffset.x);

        CameraManager.Instance.CameraPlayerOTSTransposer.m_FollowOffset = pOffset;
    }

    /// <summary>
    /// For Left, the player closeup gets a negative x offset and screen X 0.66, the opposite of
    /// this NPC's closeup.
    /// </summary>
    private void UpdatePlayerCloseup()
    {
        CameraManager.Instance.CameraPlayerCloseup.LookAt = PlayerManager.Instance.PlayerAnimationController.CameraTargetHead;
        var pOffset = CameraManager.Instance.CameraPlayerCloseupTransposer.m_FollowOffset;
        if (lineOfAction == LineOfAction.Left)
            pOffset.x = -Mathf.Abs(pOffset.x);

        if (lineOfAction == LineOfAction.Right)
            pOffset.x = Mathf.Abs(pOffset.x);

        CameraManager.Instance.CameraPlayerCloseupTransposer.m_FollowOffset = pOffset;
        CameraManager.Instance.CameraPlayerCloseupComposer.m_ScreenX = lineOfAction == LineOfAction.Left ? SCREEN_X_LEFT : SCREEN_X_RIGHT;
    }

    /// <summary>
    /// Public so they show in the inspector. The update methods fetch them again when the cached
    /// component belongs to a different GameObject than the current camera.
    /// </summary>
    public CinemachineTransposer wideshotTransposer;
    public CinemachineTransposer mediumshotTransposer;

    /// <summary>
    /// Reuses the cached group. Otherwise it adds one to whatever the camera already looks at, and
    /// only if the camera has no LookAt does it build a new group on the anchor. The targets,
    /// LookAt, Follow and offset sign are then reapplied.
    /// </summary>
    private void UpdateWideshotDirection()
    {
        if (GroupWideshot == null)
        {
            if (Wideshot.LookAt != null)
                GroupWideshot = Wideshot.LookAt.GetOrAddComponent<CinemachineTargetGroup>();

            if (GroupWideshot == null)
            {
                var targetGroup = new GameObject("Wideshot Target Group");
                targetGroup.transform.SetParent(CharacterMidpointWideshot);
                targetGroup.transform.position = Vector3.zero;
                targetGroup.transform.localPosition = Vector3.zero;
                GroupWideshot = targetGroup.AddComponent<CinemachineTargetGroup>();
            }
        }

        GroupWideshot.m_Targets = GetShoulderTargets();

        Wideshot.LookAt = GroupWideshot.transform;
        Wideshot.Follow = CharacterMidpointWideshot.transform;

        if (wideshotTransposer == null || wideshotTransposer.gameObject != Wideshot.gameObject)
            wideshotTransposer = Wideshot.GetCinemachineComponent(CinemachineCore.Stage.Body) as CinemachineTransposer;

        if (wideshotTransposer != null)
            wideshotTransposer.m_FollowOffset = GetTransposerOffset(wideshotTransposer);
    }

    /// <summary>
    /// Head-target counterpart of UpdateWideshotDirection, built the same way around the mediumshot
    /// anchor.
    /// </summary>
    private void UpdateMediumshotDirection()
    {
        if (GroupMediumshot == null)
        {
            if (Mediumshot.LookAt != null)
                GroupMediumshot = Mediumshot.LookAt.GetOrAddComponent<CinemachineTargetGroup>();

            if (GroupMediumshot == null)
            {
                var targetGroup = new GameObject("Mediumshot Target Group");
                targetGroup.transform.SetParent(CharacterMidpointMediumshot);
                targetGroup.transform.position = Vector3.zero;
                targetGroup.transform.localPosition = Vector3.zero;
                GroupMediumshot = targetGroup.AddComponent<CinemachineTargetGroup>();
            }
        }


        GroupMediumshot.m_Targets = GetHeadTargets();

        Mediumshot.LookAt = GroupMediumshot.transform;
        Mediumshot.Follow = CharacterMidpointMediumshot.transform;

        if (mediumshotTransposer == null || mediumshotTransposer.gameObject != Mediumshot.gameObject)
            mediumshotTransposer = Mediumshot.GetCinemachineComponent(CinemachineCore.Stage.Body) as CinemachineTransposer;

        if (mediumshotTransposer != null)
            mediumshotTransposer.m_FollowOffset = GetTransposerOffset(mediumshotTransposer);
    }

    /// <summary>
    /// Left forces x negative and Right forces it positive; None or a null transposer returns the
    /// offset unchanged or zero. Example: (0.8, 1, -3) becomes (-0.8, 1, -3) for Left.
    /// </summary>
    private Vector3 GetTransposerOffset(CinemachineTransposer transposer)
    {
        Vector3 offset = Vector3.zero;
        if (transposer != null)
        {
            offset = transposer.m_FollowOffset;

            if (lineOfAction == LineOfAction.Left)
                offset.x = -Mathf.Abs(offset.x);

            if (lineOfAction == LineOfAction.Right)
                offset.x = Mathf.Abs(offset.x);
        }

        return offset;
    }



    /// <summary>
    /// Static, so subscribers hear from every controller. It fires from the fade-in callback in
    /// TransitionFromConversation.
    /// </summary>
    public delegate void ConversationTransitionCompleteDelegate();
    public static event ConversationTransitionCompleteDelegate OnConversationTransitionComplete;
    /// <summary>
    /// Sets ShouldReset so that OnEndConversation accepts the end even out of range. It then stores
    /// the brain's current camera as PreviousCamera at priority 0, places the anchors, fixes the
    /// side, enables the starting shot when the auto camera is on, and makes the player's rigidbody
    /// kinematic.
    /// </summary>
    public void TransitionToConversation()
    {
        ShouldReset = true;

        // The cast gives null for a live camera that is not a plain virtual camera, such as a
        // ClearShot; PreviousCamera then keeps its earlier value.
        var activeCamera = Brain.ActiveVirtualCamera as CinemachineVirtualCamera;
        if (activeCamera != null)
        {
            GameManager.Instance.PreviousCamera = activeCamera;
            GameManager.Instance.PreviousCamera.Priority = 0;
        }

        CustomDialogueManager.IsPlayingMusing = false;

        GameManager.Instance.VehicleCamera.Priority = 0;

        UpdateCharacterWideshotPoint();
        UpdateCharacterMediumshotPoint();
        UpdateCharacterOTSpoint();
        UpdateCharacterCloseupPoint();
        UpdateCamerasLineOfAction();

        if (CharacterManager.Instance.UseAutoCamera)
        {
            ActiveCamera = GetStartingCamera();

            if (ActiveCamera != null)
            {
                if (debugging)
                    Debug.Log("Starting conversation with auto camera: " + ActiveCamera.name, ActiveCamera.gameObject);

                EnableCamera(ActiveCamera);
            }
        }

        GameManager.Instance.FMODListenerObject.transform.localPosition = Vector3.zero;

        PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = true;
        PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.None;
        PlayerManager.Instance.PlayerController.PlayerModel.localRotation = Quaternion.Euler(Vector3.zero);

        // The fade back to clear is skipped only on the first day of the SeasonsGreetings
        // campaign.
        if (GameManager.CurrentCampaign != Campaign.SeasonsGreetings || TimeManager.Instance.Timer.GameTime.Day != 1)
            CameraManager.Instance.CameraWaitAndFadeToClear(null, null, false);
    }

    /// <summary>
    /// When the player is listening, returns a random entry of the player's conversation cameras;
    /// otherwise, returns the entry of CamerasToReset named "OTS Camera " followed by the
    /// listener's name, or null. listenerInfo must not be null.
    /// </summary>
    private CinemachineVirtualCamera GetOTSCamera(Subtitle sub)
    {
        if (sub == null)
            return null;

        if (sub.listenerInfo.Name == PLAYER_NAME)
            return PlayerManager.Instance.PlayerController.ConversationCameras[UnityEngine.Random.Range(0, PlayerManager.Instance.PlayerController.ConversationCameras.Length)];

        if (CamerasToReset == null || CamerasToReset.Count == 0)
            return null;

        return CamerasToReset.Find(x => x.name == "OTS Camera " + sub.listenerInfo.Name);
    }

    /// <summary>
    /// A scripted priority sequence on the last line returns null, so no automatic shot starts.
    /// Since InitializeCameras always creates a mediumshot, the later fallbacks apply only if it
    /// has been destroyed.
    /// </summary>
    private CinemachineVirtualCamera GetStartingCamera()
    {
        if (lastSubtitle != null && lastSubtitle.sequence.Contains("CinemachinePriority"))
            return null;

        if (Mediumshot != null)
            return Mediumshot;

        if (lastSubtitle != null)
            return GetOTSCamera(lastSubtitle);

        return FallbackCamera;
    }

    /// <summary>
    /// Every camera in this list is set to priority 0 by ResetConversationCameras; entries must not
    /// be null.
    /// </summary>
    public List<CinemachineVirtualCamera> CamerasToReset;
    public bool ShouldReset = false;
    /// <summary>
    /// Overload whose signature fits the events that pass a Transform; the transform is ignored.
    /// </summary>
    public void OnEndConversation(Transform t)
    {
        OnEndConversation();
    }

    /// <summary>
    /// Blocks a second fade-out while one is pending. TransitionFromConversation clears it right
    /// away and again in its fade-in callback.
    /// </summary>
    bool endingConversation = false;
    /// <summary>
    /// An end counts when the player is in range, when this controller started the transition, or
    /// when a SpecialEventDialogue is present. It also needs the vehicle to be inactive and no end
    /// already running. Since every controller hears the end event, the last-interacted name check
    /// limits the fade to one. The state resets at the bottom run on every call, including the
    /// static SkipDepthOfField.
    /// </summary>
    public void OnEndConversation()
    {
        bool validEvent = Interactable.InRange || ShouldReset;
        if (Interactable != null && Interactable.GetComponent<SpecialEventDialogue>() != null)
            validEvent = true;

        if (!GameManager.Instance.VehicleController.gameObject.activeInHierarchy && (gameObject.activeInHierarchy || ShouldReset) && validEvent && !endingConversation)
        {
            if (GameManager.Instance.LastInteracted == null || (GameManager.Instance.LastInteracted != null && GameManager.Instance.LastInteracted.gameObject.name == Interactable.gameObject.name))
            {
                endingConversation = true;

                // A fade already running is cancelled so that the fade to black can start.
                if (CameraManager.Instance.ActualFadeActive && CameraManager.Instance.FadeRoutine != null)
                    CameraManager.Instance.CancelFade();

                CameraManager.Instance.CameraFadeToBlack(() =>
                {
                    TransitionFromConversation();
                }, 0.6f);
            }
        }
        else if (GameManager.IsIntroActive)
        {
            ConversationManager.Instance.DisableDepthOfField();
        }

        if (Behaviour != null)
            Behaviour.ConversationState = ConversationState.None;

        lineOfAction = LineOfAction.None;
        SkipDepthOfField = false;
        ConversationManager.Instance.Speaker = null;
        ConversationManager.Instance.Listener = null;
        ShouldReset = false;
    }

    /// <summary>
    /// Drops the priority of every camera in CamerasToReset to 0, so they cannot stay live while
    /// this object is disabled.
    /// </summary>
    private void OnDisable()
    {
        ResetConversationCameras();
    }

    public static bool SkipFade = false;
    /// <summary>
    /// Handler for cancelled conversations and obscured cameras. It fades to black over 0.6 seconds
    /// and then leaves the conversation, unless an end-of-day event is active.
    /// </summary>
    public void ResetConversationCameras(Transform transform)
    {
        SkipDepthOfField = false;
        CameraManager.Instance.CameraFadeToBlack(() =>
       {
           if (!EndDayEvent.EndDayEventActive)
               TransitionFromConversation();
       }, 0.6f);
    }

    public void ResetConversationCameras()
    {
        if (CamerasToReset != null)
        {
            foreach (var camera in CamerasToReset)
            {
                camera.Priority = 0;
            }
        }
    }

    /// <summary>
    /// Restored gameplay cameras get this value, and conversation shots get one more, so a
    /// conversation shot outranks them.
    /// </summary>
    private const int ACTIVE_CAMERA_PRIORITY = 20;

    /// <summary>
    /// Drops the live, vehicle and player cameras to 0, turns off depth of field, and raises
    /// PreviousCamera (or the player camera) to ACTIVE_CAMERA_PRIORITY. It then restores the
    /// player's position and physics, clears the per-conversation state, and fades back in. The
    /// callback zeroes the conversation cameras again and raises OnConversationTransitionComplete.
    /// </summary>
    public void TransitionFromConversation()
    {
        if (Brain.ActiveVirtualCamera != null)
            Brain.ActiveVirtualCamera.Priority = 0;

        GameManager.Instance.VehicleCamera.Priority = 0;
        GameManager.Instance.PlayerCamera.Priority = 0;

        if (ConversationManager.HasInstance)
            ConversationManager.Instance.DisableDepthOfField();

        ResetConversationCameras();

        if (GameManager.Instance.PreviousCamera != null)
        {
            if (PlayerManager.Instance.Debugging)
                Debug.Log("TransitionFromConversation - Set camera: " + GameManager.Instance.PreviousCamera.Name, GameManager.Instance.PreviousCamera.VirtualCameraGameObject);

            GameManager.Instance.PreviousCamera.Priority = ACTIVE_CAMERA_PRIORITY;
            GameManager.Instance.PreviousCamera.MoveToTopOfPrioritySubqueue();
        }
        else
        {
            if (PlayerManager.Instance.Debugging)
                Debug.Log("TransitionFromConversation - Set camera: " + GameManager.Instance.PlayerCamera.Name, GameManager.Instance.PlayerCamera.VirtualCameraGameObject);

            GameManager.Instance.PlayerCamera.Priority = ACTIVE_CAMERA_PRIORITY;
            GameManager.Instance.PlayerCamera.MoveToTopOfPrioritySubqueue();
        }

        // Indoors, the check is by conversation; otherwise, the dock check is used.
        if (AudioControllerFMOD.IsInside)
            RestorePositionPreConversation();
        else
            RestorePositionPreConversationDock();

        PlayerManager.Instance.PlayerController.Rigidbody.isKinematic = false;
        PlayerManager.Instance.PlayerController.Rigidbody.interpolation = RigidbodyInterpolation.Interpolate;

        // Cleared so that the next conversation starts with no speaker history and no tracked
        // camera animation.
        previousSpeaker = null;
        activeCameraAnimation = null;
        consecutiveSubtitles = 0;

        CameraManager.Instance.CameraWaitAndFadeToClear(null, () =>
        {
            ResetConversationCameras();
            endingConversation = false;

            if (OnConversationTransitionComplete != null)
                OnConversationTransitionComplete();
        }, false);

        endingConversation = false;
        ConversationManager.Instance.Speaker = null;
        ConversationManager.Instance.Listener = null;
    }

    /// <summary>
    /// For two specific conversations, picked by character name together with either game day 5 or
    /// a dialogue key, it moves the player back to the position ConversationHandler saved before
    /// the conversation.
    /// </summary>
    private void RestorePositionPreConversation()
    {
        if (ConversationManager.HasInstance && TimeManager.HasInstance && ConversationManager.Instance.ActiveConversation != null)
        {
            if (ConversationManager.Instance.ActiveConversation.CharacterName == "Kay Evans" && TimeManager.Instance.Timer.GameTime.Day == 5)
            {
                Debug.Log("Teleporting player to original position", gameObject);
                PlayerManager.Instance.PlayerController.transform.position = ConversationHandler.positionBeforeConversation;
            }

            if (ConversationManager.Instance.ActiveConversation.CharacterName == "Maureen Hennesy" && ConversationManager.Instance.ActiveConversation.DialogueKey == "Maureen Hennesy - Idle Chat")
            {
                Debug.Log("Teleporting player to original position", gameObject);
                PlayerManager.Instance.PlayerController.transform.position = ConversationHandler.positionBeforeConversation;
            }
        }
    }

    /// <summary>
    /// Classic campaign only: after a conversation with one named character, casts a ray down from
    /// the player against the Water layer. If water is below, the player is moved back to the saved
    /// position.
    /// </summary>
    private void RestorePositionPreConversationDock()
    {
        if (GameManager.CurrentCampaign != Campaign.Classic)
            return;

        if (ConversationManager.Instance.ActiveConversation != null && ConversationManager.Instance.ActiveConversation.CharacterName == "Burt Mackey")
        {
            RaycastHit hit;
            // If no layer has this name, NameToLayer returns -1. C# masks int shift counts to five
            // bits, so the mask becomes the bit for layer 31.
            int mask = 1 << LayerMask.NameToLayer("Water");
            bool didHit = Physics.Raycast(PlayerManager.Instance.PlayerController.transform.position, Vector3.down, out hit, Mathf.Infinity, mask);
            if (didHit)
            {
                PlayerManager.Instance.PlayerController.transform.position = ConversationHandler.positionBeforeConversation;
            }
        }
    }
}
