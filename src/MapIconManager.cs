/*
 * Builds and keeps the icon layer of the map screen. Player, truck, waypoint, residence, mail,
 * package, post office and quest icons are created as children of CanvasParent, each tied to a
 * world Transform. Quest and location markers for the minimap are spawned as world-space sprites
 * and registered with MinimapWaypoint. Each frame while the map is open, Update raycasts the UI at
 * the virtual cursor to track the hovered icon, raises OnIconClick on every change, and lets the
 * map actions place or remove a single waypoint. Enabling subscribes to load, day-change and
 * on-foot/vehicle transition events and exposes AddQuestIcon and RemoveQuestIcon to dialogue Lua;
 * disabling undoes both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.ResourceManagement.AsyncOperations;
using PixelCrushers.DialogueSystem;
using PixelCrushers;
using InControl;
using Lanmevia;

public class MapIconManager : Singleton<MapIconManager>
{
    public delegate void MapIconClickEvent(GameObject obj);
    /// <summary>
    /// Raised by UpdateSelection only when the hovered icon changes: it passes the newly hovered
    /// object, or null when the cursor leaves every icon. It does not wait for a button press.
    /// </summary>
    public static event MapIconClickEvent OnIconClick;

    public bool ShowDebug;

    public Transform ScaleParent;

    public GameObject TravelIconPrefab;
    public GameObject PackageIconPrefab;
    public GameObject PostOfficePrefab;
    public GameObject MailIconPrefab;
    public GameObject PlayerIconPrefab;
    public GameObject TruckIconPrefab;
    public GameObject TruckWorldIconPrefab;
    public GameObject WaypointPrefab;
    public GameObject QuestIconPrefab;
    public GameObject QuestMinimapIconPrefab;
    public GameObject LocationIconMinimap;

    /// <summary>
    /// Three markers for the player's position. PlayerIcon shows while on foot,
    /// TruckTrianglePlayerIcon (rotated to the vehicle's heading) shows while driving, and
    /// TruckIcon marks the vehicle while on foot. RefreshPlayerIcons creates them lazily, and
    /// Update expects all three to exist once the map is open.
    /// </summary>
    MapIconController PlayerIcon;
    MapIconController TruckIcon;
    MapIconController TruckTrianglePlayerIcon;

    public Transform CanvasParent;

    public RectTransform Cursor;
    public TextMeshProUGUI InfoTitleText;
    public LocalizeUI InfoTitleTextLocalizer;
    public TextMeshProUGUI InfoSubTitleText;
    [HideInInspector]
    public MapIconController WaypointIcon;
    [HideInInspector]
    public GameObject Tracker;

    public GraphicRaycaster CanvasRaycaster;
    PointerEventData pointerEventData;
    List<RaycastResult> raycastHitResults = new List<RaycastResult>();
    public LayerMask IconLayer;
    /// <summary>
    /// previousSelectedGameObject is set at the end of every Update, even while the map is closed,
    /// so comparing it with currentSelectedGameObject detects a change made this frame. hitAnything
    /// records whether the last raycast touched any icon and also gates HideInfo.
    /// </summary>
    GameObject currentSelectedGameObject;
    GameObject previousSelectedGameObject;
    bool hitAnything;

    /// <summary>
    /// IsAddressIconAlreadyActive searches these residence icons, so mail and package markers can
    /// share a residence icon's object instead of spawning their own.
    /// </summary>
    List<TravelIcon> residenceIcons = new List<TravelIcon>();
    List<MailboxIcon> mailIcons = new List<MailboxIcon>();

    /// <summary>
    /// AddIcon refuses to add anything while PlayerIcon is null. Icons created before the player
    /// marker exists are still parented to the canvas but are never listed here.
    /// </summary>
    public List<MapIconController> icons = new List<MapIconController>();
    [HideInInspector]
    public List<PointOfInterestIcon> locationIcons = new List<PointOfInterestIcon>();

    /// <summary>
    /// Keyed by quest name; questIconsMinimap uses the same key. AddQuestIcon checks each
    /// dictionary separately, so a repeated call for the same quest adds no second icon.
    /// </summary>
    Dictionary<string, MapIconController> questIconsMap = new Dictionary<string, MapIconController>();
    public Dictionary<string, GameObject> questIconsMinimap = new Dictionary<string, GameObject>();

    public int maxQuestIconSize = 64;

    public Sprite IconMailInRange;
    public Sprite IconMailOutOfRange;
    public Sprite IconPackageInRange;
    public Sprite IconPackageOutOfRange;

    [HideInInspector]
    public PostOfficeIcon PostOfficeIcon;

    public void ShowInfo(string title, string sub)
    {
        SetInfo(title, sub);
        ShowInfo();
    }

    public void ShowInfo()
    {
        InfoTitleText.gameObject.SetActive(true);
        InfoSubTitleText.gameObject.SetActive(true);
    }

    public void HideInfo()
    {
        HideInfo(false);
    }

    /// <summary>
    /// Without forceHide, the labels stay up whenever the last UpdateSelection raycast hit an icon;
    /// forceHide hides them regardless.
    /// </summary>
    public void HideInfo(bool forceHide)
    {
        if(!hitAnything || forceHide)
        {
            InfoTitleText.gameObject.SetActive(false);
            InfoSubTitleText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// LocalizeUI.UpdateText is called right after the title changes, while the subtitle is
    /// assigned exactly as given.
    /// </summary>
    public void SetInfo(string title, string sub)
    {
        InfoTitleText.text = title;
        InfoTitleTextLocalizer.UpdateText();
        InfoSubTitleText.text = sub;
    }

    /// <summary>
    /// Trace: RefreshPlayerIcons calls AddMapIcon for the player, which calls AddIcon while
    /// PlayerIcon is still null and so returns at once. The returned icon is added again once
    /// PlayerIcon has been assigned. Duplicates are ignored, and each accepted call moves the icon
    /// last among its siblings so it draws above earlier ones.
    /// </summary>
    void AddIcon(MapIconController icon)
    {
        //HACK: This is a possible race condition where the player icon does not exist. We need to be very careful about destoyed objects
        if (PlayerIcon == null)
        {
            return;
        }

        if (!icons.Contains(icon))
        {
            icons.Add(icon);
        }
        icon.transform.SetAsLastSibling();
    }

    void RemoveIcon(MapIconController icon)
    {
        if (icons.Contains(icon))
        {
            icons.Remove(icon);
        }
    }

    private void OnEnable()
    {
        // Each subscription here is undone in OnDisable. RefreshPlayerIcons also runs immediately,
        // so the markers exist even if the game had already loaded when this component was
        // enabled.
        GameManager.OnGameLoaded += OnLoadGameComplete;

        WorldTransition.OnTransition += OnTransition;
        GameTimer.OnNextDay += RefreshPlayerIcons;
        RefreshPlayerIcons();

        HideInfo();

        RegisterArticyCommands();
    }

    void RegisterArticyCommands()
    {
        // The lambda only names the target. GetMethodInfo extracts its MethodInfo, and the string
        // arguments select the (string, string, string) overload of AddQuestIcon. Lua calls
        // therefore pass a quest name, an owner name and a sprite name.
        Lua.RegisterFunction("AddQuestIcon", this, SymbolExtensions.GetMethodInfo(() => AddQuestIcon(string.Empty, string.Empty, string.Empty)));
        Lua.RegisterFunction("RemoveQuestIcon", this, SymbolExtensions.GetMethodInfo(() => RemoveQuestIcon(string.Empty)));
    }

    void UnregisterArticyCommands()
    {
        Lua.UnregisterFunction("AddQuestIcon");
        Lua.UnregisterFunction("RemoveQuestIcon");
    }

    /// <summary>
    /// Prefix for quest icon keys: a sprite named "x" loads the addressable "Quest Icons/x.png".
    /// </summary>
    static string QUEST_ICON_PATH = "Quest Icons/";

    /// <summary>
    /// The owner is resolved first by character name, then by scene object name. WaitForCompletion
    /// blocks until the addressable texture has loaded, so the calling script waits for the load
    /// within the frame. The texture is loaded and turned into a sprite (200 pixels per unit,
    /// centred pivot) even when both icons already exist.
    /// </summary>
    public void AddQuestIcon(string quest, string owner, string sprite) //Double method overloads for Aritcy
    {
        if(ShowDebug)
        {
            Debug.Log($"Add quest icon for {quest}, belongs to object {owner}, with sprite {sprite}");
        }

        var _owner = FindQuestOwner(owner);
        var asyncHandle = Addressables.LoadAssetAsync<Texture2D>(QUEST_ICON_PATH + sprite + ".png");
        asyncHandle.WaitForCompletion();
        var texture = asyncHandle.Result;
        var _sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 200f);

        if (!questIconsMap.ContainsKey(quest))
        {
            AddQuestIconMap(quest, _owner, _sprite);
        }

        if (!questIconsMinimap.ContainsKey(quest))
        {
            var spriteRenderer = AddQuestIconMinimap(quest, _sprite, _owner);
            // The owner and renderer are registered with MinimapWaypoint under the quest name,
            // which RemoveQuestIcon later uses to unregister them.
            SimpleSingleton<MinimapWaypoint>.Instance.RegisterQuestIcon(_owner, spriteRenderer, quest);
        }
    }

    /// <summary>
    /// Same flow as the string overload, except that the owner must be a doorbell matching an
    /// address awaiting delivery. The sprite uses Unity's default pixels per unit instead of 200.
    /// </summary>
    public void AddQuestIcon(string quest, Address address, string sprite) //Double method overloads for Aritcy
    {
        if (ShowDebug)
        {
            Debug.Log($"Add quest icon for {quest}, belongs to address {address.ToString()}, with sprite {sprite}");
        }

        // Returns null when no doorbell in the scene matches the address while it awaits delivery;
        // then there is nowhere to put the icon, and none is added.
        var owner = FindQuestOwner(address);
        if (owner == null)
        {
            return;
        }
        var asyncHandle = Addressables.LoadAssetAsync<Texture2D>(QUEST_ICON_PATH + sprite + ".png");
        asyncHandle.WaitForCompletion();
        var texture = asyncHandle.Result;

        var _sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));

        if (!questIconsMap.ContainsKey(quest))
        {
            AddQuestIconMap(quest, owner, _sprite);
        }

        if (!questIconsMinimap.ContainsKey(quest))
        {
            var spriteRenderer = AddQuestIconMinimap(quest, _sprite, owner);
            SimpleSingleton<MinimapWaypoint>.Instance.RegisterQuestIcon(owner, spriteRenderer, quest);
        }
    }

    /// <summary>
    /// Spawns a world-space minimap marker at the owner's x and z with the height fixed at 500,
    /// showing the same sprite in and out of range. If the prefab lacks a SpriteRenderer or
    /// MinimapWaypoint returns no icon, it returns null and records nothing, although the clone is
    /// still created.
    /// </summary>
    public PointOfInterestIcon AddLocationIcon(Sprite sprite, GameObject owner)
    {
        var clone = Instantiate(LocationIconMinimap);
        clone.transform.position = new Vector3(owner.transform.position.x, 500f, owner.transform.position.z);
        clone.name = "Minimap Icon - " + owner.name;
        var spriteRenderer = clone.GetComponent<SpriteRenderer>();
        PointOfInterestIcon icon = null;
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = sprite;
            spriteRenderer.gameObject.SetActive(true);
            MinimapIconScaling scaling = clone.GetComponent<MinimapIconScaling>(); //HACK: This should be done in the prefab
            scaling.IconInRange = sprite;
            scaling.IconOutOfRange = sprite;
            icon = SimpleSingleton<MinimapWaypoint>.Instance.RegisterPointOfInterest(owner, spriteRenderer);
        }

        if(icon != null)
        {
            locationIcons.Add(icon);
        }

        return icon;
    }

    public PointOfInterestIcon GetLocationIcon(GameObject owner)
    {
        // Matches by owner name, not by reference, so owners sharing a name resolve to the first
        // recorded icon.
        return locationIcons.Find(x => x.owner.name == owner.name);
    }

    /// <summary>
    /// The selection handler looks the quest up in PlayerAgenda by name each time the icon is
    /// selected, so the current planner text is shown. Deselection calls the parameterless
    /// HideInfo.
    /// </summary>
    private void AddQuestIconMap(string quest, GameObject obj, Sprite sprite)
    {
        var mapIcon = AddMapIcon(obj.transform, QuestIconPrefab);
        questIconsMap.Add(quest, mapIcon);
        mapIcon.Image.sprite = sprite;
        mapIcon.gameObject.SetActive(true);
        mapIcon.OnIconDeselected.AddListener(HideInfo);
        mapIcon.OnIconSelected.AddListener(() => ShowInfo(Singleton<PlayerAgenda>.Instance.Quests.Find(x => x.Name == quest).PlannerText, string.Empty));
    }

    /// <summary>
    /// A character takes priority over any other scene object with the same name. GameObject.Find
    /// searches only active objects and returns null when nothing matches.
    /// </summary>
    private GameObject FindQuestOwner(string lookup)
    {
        var character = Singleton<CharacterManager>.Instance.Characters.Find(x => x != null && x.name == lookup);
        if (character != null)
        {
            return character.gameObject;
        }

        return GameObject.Find(lookup);
    }

    /// <summary>
    /// The clone is recorded in questIconsMinimap before the renderer check. A prefab without a
    /// SpriteRenderer therefore still blocks a second minimap icon for that quest, and null is
    /// returned.
    /// </summary>
    private SpriteRenderer AddQuestIconMinimap(string quest, Sprite sprite, GameObject obj)
    {
        var clone = Instantiate(QuestMinimapIconPrefab);
        clone.transform.position = new Vector3(obj.transform.position.x, 500f, obj.transform.position.z);
        clone.name = "Quest Icon Minimap - " + quest;
        questIconsMinimap.Add(quest, clone);
        var spriteRenderer = clone.GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = sprite;
            spriteRenderer.gameObject.SetActive(true);
            MinimapIconScaling scaling = clone.GetComponent<MinimapIconScaling>(); //HACK: This should be done in the prefab
            scaling.IconInRange = sprite;
            scaling.IconOutOfRange = sprite;
        }
        return spriteRenderer;
    }

    /// <summary>
    /// Returns the first doorbell whose address equals lookup, but only if lookup also appears
    /// among the addresses with mail to deliver. Otherwise it returns null.
    /// </summary>
    private GameObject FindQuestOwner(Address lookup)
    {
        var doorbells = Lanmevia.Extensions.GetAllObjectsInScene<InteractableDoorbell>();

        foreach (var door in doorbells)
        {
            foreach (var mail in Singleton<PlayerManager>.Instance.DeliveryData.AddressesMailToDeliver)
            {
                if (door.Address == mail.Address && mail.Address == lookup)
                {
                    return door.gameObject;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The map and minimap halves are handled independently, so a quest with only one of them is
    /// still cleaned up. Icons are hidden at once and destroyed one second later. The dictionary
    /// keys are freed immediately, so the quest can receive a new icon before the old objects are
    /// gone.
    /// </summary>
    public void RemoveQuestIcon(string quest)
    {
        if (ShowDebug)
        {
            Debug.Log("Remove quest icon for quest: " + quest);
        }

        if (questIconsMap.ContainsKey(quest))
        {
            var icon = questIconsMap[quest];
            RemoveIcon(icon);
            questIconsMap.Remove(quest);
            icon.gameObject.SetActive(false);
            Destroy(icon.gameObject, 1f);
        }

        if (questIconsMinimap.ContainsKey(quest))
        {
            var icon = questIconsMinimap[quest];
            icon.SetActive(false);
            Destroy(icon, 1f);
            questIconsMinimap.Remove(quest);
            SimpleSingleton<MinimapWaypoint>.Instance.RemoveQuestIcon(quest);
        }
    }

    #region Event handling
    //Internal event for the time
    void RefreshPlayerIcons(int i, bool b)
    {
        // Adapter for GameTimer.OnNextDay whose arguments are ignored; each new day recreates any
        // player marker that has been destroyed.
        RefreshPlayerIcons();
    }

    /// <summary>
    /// A destroyed marker compares equal to null in Unity, so it is recreated here. Visibility is
    /// set only once all three markers exist: on foot shows PlayerIcon and TruckIcon and hides the
    /// triangle, while driving shows only the triangle. Until then the new clones stay inactive, as
    /// AddMapIcon left them.
    /// </summary>
    void RefreshPlayerIcons()
    {
        if (PlayerIcon == null)
        {
            PlayerIcon = AddMapIcon(Singleton<PlayerManager>.Instance.PlayerController.transform, PlayerIconPrefab);
            if (PlayerIcon != null)
            {
                AddIcon(PlayerIcon);
            }
        }

        if (TruckTrianglePlayerIcon == null)
        {
            TruckTrianglePlayerIcon = AddMapIcon(Singleton<GameManager>.Instance.VehicleController.transform, TruckIconPrefab);
            if (TruckTrianglePlayerIcon != null)
            {
                AddIcon(TruckTrianglePlayerIcon);
            }
        }

        if (TruckIcon == null)
        {
            TruckIcon = AddMapIcon(Singleton<GameManager>.Instance.VehicleController.transform, TruckWorldIconPrefab);
            if (TruckIcon != null)
            {
                AddIcon(TruckIcon);
            }
        }

        if(TruckTrianglePlayerIcon != null && PlayerIcon != null && TruckIcon != null)
        {
            PlayerIcon.gameObject.SetActive(Singleton<GameManager>.Instance.playerIsOnFoot);
            TruckTrianglePlayerIcon.gameObject.SetActive(!Singleton<GameManager>.Instance.playerIsOnFoot);
            TruckIcon.gameObject.SetActive(Singleton<GameManager>.Instance.playerIsOnFoot);
        }
    }

    void OnLoadGameComplete()
    {
        RefreshPlayerIcons();
    }

    private void Update()
    {
        // Selection, waypoint input and marker updates run only while the map is open and not
        // teleporting; waypoint input is also paused during map transitions.
        if (MapBehaviour.IsOpen && !MapBehaviour.IsTeleporting)
        {
            UpdateSelection();

            if (previousSelectedGameObject != currentSelectedGameObject)
            {
                // When the hovered icon changes, the input prompts are hidden; the waypoint
                // listeners below show the relevant prompt again in the same frame.
                Singleton<UserInterfaceManager>.Instance.Hide();
            }

            if (!MapBehaviour.IsTransistioning)
            {
                // Placement is offered unless the hovered object is the waypoint icon itself, in
                // which case removal is offered instead.
                if (currentSelectedGameObject == null || ((WaypointIcon != null && currentSelectedGameObject != WaypointIcon.gameObject) || WaypointIcon == null))
                {
                    ListenForWaypointPlacement();
                }
                else
                {
                    ListenForWaypointRemoval();
                }
            }

            //Update vehicle properties
            if (TruckTrianglePlayerIcon.isActiveAndEnabled && TruckTrianglePlayerIcon.gameObject.activeInHierarchy)
            {
                // Icons rotate about z by the negative world yaw. For example, a vehicle yaw of
                // 90° gives the triangle a z rotation of -90°, which turns it clockwise on screen.
                TruckTrianglePlayerIcon.transform.rotation = Quaternion.Euler(0, 0, -Singleton<PlayerManager>.Instance.Vehicle.transform.rotation.eulerAngles.y);
                TruckTrianglePlayerIcon.transform.SetAsLastSibling();
            }

            if (TruckIcon.isActiveAndEnabled && TruckIcon.gameObject.activeInHierarchy)
            {
                TruckIcon.transform.SetAsLastSibling();
            }

            if (PlayerIcon.isActiveAndEnabled && PlayerIcon.gameObject.activeInHierarchy)
            {
                PlayerIcon.transform.rotation = Quaternion.Euler(0, 0, -Singleton<PlayerManager>.Instance.PlayerController.transform.rotation.eulerAngles.y);
                PlayerIcon.transform.SetAsLastSibling();
            }

            // The cursor is moved after the markers so it is drawn above all of them.
            Cursor.transform.SetAsLastSibling();
        }

        previousSelectedGameObject = currentSelectedGameObject;
    }

    void ListenForWaypointRemoval()
    {
        // The remove prompt is shown every frame while the waypoint is hovered. Removal happens
        // when the button is released, not when it is pressed.
        Singleton<UserInterfaceManager>.Instance.ShowUIElementNegative("Remove waypoint", Singleton<ControllerImageLibrary>.Instance.FindKeyForInput(Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.RemoveWaypoint));

        if (Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.RemoveWaypoint.WasReleased)
        {
            RemoveWaypoint();
        }
    }

    void ListenForWaypointPlacement()
    {
        // Placement needs the mouse inside the canvas rectangle, yet the waypoint lands at the
        // virtual Cursor via GetCursorWorldPosition. Outside the canvas, only the negative-option
        // prompt is hidden.
        if(RectTransformUtility.RectangleContainsScreenPoint(CanvasParent as RectTransform, Input.mousePosition))
        {
            //Add waypoint
            Singleton<UserInterfaceManager>.Instance.ShowUIElementNegative("Place waypoint", Singleton<ControllerImageLibrary>.Instance.FindKeyForInput(Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.PlaceWaypoint));
       
            if (Singleton<InputManager>.Instance.PlayerInput.MapPlayerActions.PlaceWaypoint.WasReleased)
            {
                AddWaypoint();
            }
        }
        else
        {
            Singleton<UserInterfaceManager>.Instance.Hide(Singleton<UserInterfaceManager>.Instance.OptionNegative);
        }
    }

    /// <summary>
    /// The first hit on IconLayer decides the result, and hits on other layers are ignored. If that
    /// hit is already selected, nothing changes; otherwise it becomes selected and OnIconClick
    /// fires once. If no icon is hit while something was selected, the selection clears and
    /// OnIconClick fires with null.
    /// </summary>
    void UpdateSelection()
    {
        pointerEventData = new PointerEventData(EventSystem.current);
        pointerEventData.position = Cursor.transform.position;
        // Raycast appends to the reused results list, so it must be cleared first.
        raycastHitResults.Clear();
        CanvasRaycaster.Raycast(pointerEventData, raycastHitResults);

        hitAnything = false;
        foreach (RaycastResult result in raycastHitResults)
        {
            if (result.gameObject.layer.IsLayerInMask(IconLayer))
            {
                hitAnything = true;
                if (result.gameObject == currentSelectedGameObject)
                {
                    break;
                }

                if (currentSelectedGameObject == null || result.gameObject != currentSelectedGameObject)
                {
                    currentSelectedGameObject = result.gameObject;
                    if (OnIconClick != null)
                    {
                        OnIconClick.Invoke(result.gameObject);
                    }
                    break;
                }
            }
        }

        if (!hitAnything && currentSelectedGameObject != null)
        {
            currentSelectedGameObject = null;
            if (OnIconClick != null)
            {
                OnIconClick.Invoke(null);
            }
        }
    }

    #endregion

    void OnTransition(bool transitioningToPlayer)
    {
        // Applies the same visibility rule as RefreshPlayerIcons, with true meaning the player is
        // now on foot.
        PlayerIcon.gameObject.SetActive(transitioningToPlayer);
        TruckTrianglePlayerIcon.gameObject.SetActive(!transitioningToPlayer);
        TruckIcon.gameObject.SetActive(transitioningToPlayer);
    }

    /// <summary>
    /// Returns null for a missing prefab. The clone is left inactive so the caller decides when to
    /// show it, and the prefab is expected to carry a MapIconController.
    /// </summary>
    public MapIconController AddMapIcon(Transform owner, GameObject prefab)
    {
        if (prefab == null)
        {
            return null;
        }

        var clone = Instantiate(prefab);
        clone.SetActive(false); //Disable, because we want to prepare clone below!
        var icon = clone.transform.GetComponent<MapIconController>();

        SetIconValues(clone, icon, owner);

        AddIcon(icon);

        return icon;
    }

    /// <summary>
    /// Names the clone after the point of interest and records it for address lookups. The clone
    /// stays inactive after setup.
    /// </summary>
    public TravelIcon AddResidenceIcon(Transform location, PointOfInterest pointOfInterest)
    {
        var clone = Instantiate(TravelIconPrefab);
        clone.SetActive(false); //Disable, because we want to prepare clone below!
        var icon = clone.transform.GetComponent<TravelIcon>();

        icon.PointOfInterest = pointOfInterest;
        SetIconValues(clone, icon, location);
        clone.name = pointOfInterest.Name;
        AddIcon(icon);

        residenceIcons.Add(icon);

        return icon;
    }

    public Vector3 GetCursorWorldPosition()
    {
        var position = (Vector3)Cursor.GetComponent<RectTransform>().anchoredPosition;

        // The anchored position is normalised by half the canvas length and scaled by
        // RelativeScalar, with map y becoming world z. For example, with CANVAS_LENGTH 1000, an
        // anchored position of (250, -100) becomes (0.5, -0.2), giving world x = 0.5 ×
        // RelativeScalar and z = -0.2 × RelativeScalar.
        position /= MapIconController.CANVAS_LENGTH / 2f;
        position *= MapIconController.RelativeScalar;

        return new Vector3(position.x, 0, position.y);
    }

    public void AddWaypoint()
    {
        PlaceWaypoint();
    }

    void RemoveWaypoint()
    {
        //Remove the old waypoint icon from the game
        if (WaypointIcon != null)
        {
            Destroy(WaypointIcon.gameObject);
            WaypointIcon = null;
        }

        if (Tracker != null)
        {
            Destroy(Tracker);
        }
    }

    void PlaceWaypoint()
    {
        // Any old waypoint is removed first. Tracker is then placed at the cursor's world position
        // (height 0), and the clone is activated only after it has been parented and registered.
        RemoveWaypoint();

        //Add a new waypoint icon to the game
        var clone = Instantiate(WaypointPrefab);
        clone.SetActive(false); //Disable, because we want to prepare clone below!

        Tracker = new GameObject("Waypoint World Object"); 
        Tracker.transform.position = GetCursorWorldPosition();

        var icon = clone.GetComponent<MapIconController>();
        WaypointIcon = icon;
        SetIconValues(clone, icon, Tracker.transform);

        AddIcon(icon);

        //Move to the top
        WaypointIcon.transform.SetAsLastSibling();

        clone.SetActive(true);
    }

    /// <summary>
    /// If a residence icon already covers the mailbox's address, a MailboxIcon component is added
    /// to that residence object with the out-of-range package sprite, instead of instantiating
    /// PackageIconPrefab. In either case the object is deactivated, reparented and recorded.
    /// RemoveMailIcon undoes the shared case by destroying only the component.
    /// </summary>
    public MailboxIcon AddPackageIcon(Transform location, MailBoxObject mailbox)
    {
        var hasAddresIcon = IsAddressIconAlreadyActive(mailbox.mail.Address);
        MailboxIcon _icon_;
        if(hasAddresIcon != null)
        {
            _icon_ = hasAddresIcon.AddComponent<MailboxIcon>();
            _icon_.Icon = IconPackageOutOfRange;
        }
        else
        {
            var clone = Instantiate(PackageIconPrefab);
            _icon_ = clone.transform.GetComponent<MailboxIcon>();
        }

        _icon_.gameObject.SetActive(false);
        _icon_.mailbox = mailbox;

        SetIconValues(_icon_.gameObject, _icon_, location);

        AddIcon(_icon_);

        mailIcons.Add(_icon_);
        return _icon_;
    }

    /// <summary>
    /// Returns the object of the first residence icon whose point of interest lists the address, or
    /// null. Destroyed residence icons compare equal to null and are skipped.
    /// </summary>
    public GameObject IsAddressIconAlreadyActive(Address address)
    {
        foreach(var icon in residenceIcons)
        {
            if (icon != null && icon.PointOfInterest.Addresses.Contains(address))
            {
                return icon.gameObject;
            }
        }

        return null;
    }

    public PostOfficeIcon AddPostOfficeIcon(Transform location, Office owner)
    {
        var clone = Instantiate(PostOfficePrefab);
        // The new icon is stored in the public PostOfficeIcon field as well as returned. Unlike
        // the other builders, this one does not deactivate the clone.
        var icon = this.PostOfficeIcon = clone.transform.GetComponent<PostOfficeIcon>();

        SetIconValues(clone, icon, location);
        if (Singleton<PlayerManager>.Instance.Debugging)
        {
            Debug.Log("Icon created: " + clone.name, clone);
        }

        AddIcon(icon);

        icons.Add(icon);

        return icon;
    }

    /// <summary>
    /// Same flow as AddPackageIcon, using the mail prefab and the out-of-range mail sprite.
    /// </summary>
    public MailboxIcon AddMailIcon(Transform location, MailBoxObject mailbox)
    {
        var hasAddresIcon = IsAddressIconAlreadyActive(mailbox.mail.Address);
        MailboxIcon _icon_;
        if(hasAddresIcon != null)
        {
            _icon_ = hasAddresIcon.AddComponent<MailboxIcon>();
            _icon_.Icon = IconMailOutOfRange;
        }
        else
        {
            var clone = Instantiate(MailIconPrefab);
            _icon_ = clone.transform.GetComponent<MailboxIcon>();
        }

        _icon_.gameObject.SetActive(false);
        _icon_.mailbox = mailbox;

        SetIconValues(_icon_.gameObject, _icon_, location);

        AddIcon(_icon_);
        mailIcons.Add(_icon_);
        return _icon_;
    }

    private void OnDisable()
    {
        // These lines must mirror OnEnable. A static event that stays subscribed keeps a reference
        // to this component and keeps calling it after it is disabled.
        WorldTransition.OnTransition -= OnTransition;
        GameManager.OnGameLoaded -= OnLoadGameComplete;
        GameTimer.OnNextDay -= RefreshPlayerIcons;
        
        UnregisterArticyCommands();
    }

    /// <summary>
    /// The parent is set without keeping world position, so the icon starts at the canvas origin.
    /// The controller receives its tracked Transform and scale parent, and the Cursor, if assigned,
    /// is moved last again so a new icon never covers it.
    /// </summary>
    void SetIconValues(GameObject clone, MapIconController icon, Transform location)
    {
        icon.ScaleParent = ScaleParent;
        icon.assignedObject = location;
        clone.transform.SetParent(CanvasParent, false);
        clone.transform.localPosition = Vector3.zero;
        clone.transform.SetAsLastSibling(); //Force to move to the bottom of the list
        if (Cursor)
        {
            Cursor.SetAsLastSibling();
        }
    }

    public TravelIcon GetResidenceIcon(Transform owner)
    {
        // GetResidenceIcon and GetMailIcon match the tracked Transform by reference and return
        // null when none matches.
        return residenceIcons.Find(x => x.assignedObject == owner);
    }

    public MailboxIcon GetMailIcon(Transform owner)
    {
        return mailIcons.Find(x => x.assignedObject == owner);
    }

    /// <summary>
    /// Finds the mailbox icon holding the same mail; the loop does not stop, so the last match
    /// wins. It is removed from both lists, duplicates included. If it shares a residence icon's
    /// object, only the MailboxIcon component is destroyed and the TravelIcon is re-enabled and
    /// refreshed; otherwise the whole object is destroyed.
    /// </summary>
    public void RemoveMailIcon(MailBoxObject obj)
    {
        MailboxIcon tmp = null;
        foreach (MailboxIcon item in mailIcons)
        {
            if(item.mailbox.mail == obj.mail)
            {
                tmp = item;
            }
        }

        if (mailIcons.Contains(tmp))
        {
            mailIcons.Remove(tmp);
            if (mailIcons.Contains(tmp))
            {
                mailIcons.RemoveAll(x => x == tmp);
            }
        }

        if (icons.Contains(tmp))
        {
            icons.Remove(tmp);
            if (icons.Contains(tmp))
            {
                icons.RemoveAll(x => x == tmp);
            }
        }
        if (tmp != null)
        {
            var clone = tmp.GetComponent<TravelIcon>();

            if(clone != null)
            {
                // Destroying a component takes effect at the end of the frame, so it is disabled
                // first to stop it updating in the meantime.
                tmp.enabled = false;
                Destroy(tmp);
                clone.enabled = true;
                clone.SetIcon();
                return;
            }

            Destroy(tmp.gameObject);
        }
    }

    public void RemoveResidenceIcon(int index)
    {
        // Destroys the icon's object but keeps its list slot; the dead entry then compares equal
        // to null, which IsAddressIconAlreadyActive skips. An index outside the list throws.
        Destroy(residenceIcons[index].gameObject);
    }
}
