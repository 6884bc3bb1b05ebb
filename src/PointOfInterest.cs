/*
 * Represents a discoverable location: a trigger volume that marks itself discovered when the
 * player enters. It keeps that state in a Dialogue System Lua variable named by DatabaseTag and
 * owns a travel icon and a minimap icon from the MapIconManager. Discovery is restored from Lua
 * after a game load. Locations with AllowDiscovery off count as discovered as soon as they are
 * enabled.
 */
using UnityEngine;
using UnityEngine.Events;
using PixelCrushers.DialogueSystem;
using Lanmevia;

[RequireComponent(typeof(BoxCollider))]
public class PointOfInterest : MonoBehaviour
{
    #region Public Variables

    [HideInInspector] public string ActionText = "";

    [HideInInspector] public Vector2 IconSize = new Vector2(15, 15);

    [Tooltip("Is this a Point of Interest that can be discovered by the player?")]
    public bool AllowDiscovery = true;

    public bool IsDiscovered
    {
        get => _isDiscovered;
        set
        {
            // The Lua variable is written before the field, so saved state follows every change of
            // the flag.
            PixelCrushers.DialogueSystem.DialogueLua.SetVariable(DatabaseTag, value);
            _isDiscovered = value;
        }
    }

    public string DatabaseTag = "";
    public string Name
    {
        get
        {
            // An empty name falls back to the GameObject's name, which is cached on first read.
            if (_name.Length == 0)
            {
                _name = name;
            }

            return _name;
        }
        set => _name = value;
    }

    const string PLAYER_TAG = "Player";

    [HideInInspector] public Sprite IconSprite;

    #endregion

    #region Protected Variables

    protected TravelIcon icon;

    protected Collider Collider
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

    #endregion

    #region Private Variables

    public Address[] Addresses;

    private string _name = "";

    private bool _isDiscovered;

    private Collider _collider;

    public PointOfInterestIcon iconMinimap;

    #endregion



    #region Unity Functions

    protected virtual void OnEnable()
    {
        // The collider is forced into a trigger so the player passes through it and OnTriggerEnter
        // fires.
        if(!Collider.isTrigger)
        {
            Collider.isTrigger = true;
        }

        ShowMapIcon();

        if (!AllowDiscovery)
        {
            TriggerDiscovery();
        }

        // Subscribed only while enabled, so discovery is restored on load only for active
        // locations.
        GameManager.OnGameLoaded += OnLoad;

    }

    protected virtual void OnDisable()
    {
        GameManager.OnGameLoaded -= OnLoad;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (AllowDiscovery)
        {
            if (!IsDiscovered && other.CompareTag(PLAYER_TAG))
            {
                // Entering during the intro day never discovers a location.
                if (!Singleton<TimeManager>.Instance.IsIntroDay)
                {
                    TriggerDiscovery();
                }
            }
        }
    }

    private void OnLoad()
    {
        if (PixelCrushers.DialogueSystem.DialogueLua.GetVariable(DatabaseTag).AsBool)
        {
            TriggerDiscovery();
        }
    }

    #endregion

    #region Public Functions

    protected virtual void TriggerDiscovery()
    {
        IsDiscovered = true;

        if (icon != null)
        {
            icon.AllowTravel = true;
            // Travel is allowed before the icons are refreshed.
            ShowMapIcon();
        }
    }

    public void ShowMapIcon()
    {
        // Reuses an icon already registered for this transform before creating one, so repeated
        // calls add no duplicates.
        icon = Singleton<MapIconManager>.Instance.GetResidenceIcon(transform);
        if (icon == null)
        {
            icon = Singleton<MapIconManager>.Instance.AddResidenceIcon(transform, this);
        }
        
        icon.gameObject.SetActive(true);
        icon.enabled = true;

        icon.Icon = IconSprite;

        iconMinimap = Singleton<MapIconManager>.Instance.GetLocationIcon(transform.gameObject);
        if (iconMinimap == null)
        {
            iconMinimap = Singleton<MapIconManager>.Instance.AddLocationIcon(icon.Icon, transform.gameObject);
        }

        icon.MinimapIcon = iconMinimap;


        // The minimap icon's graphic is hidden on every call.
        iconMinimap.icon.gameObject.SetActive(false);
    }

    public virtual void InitiateTravel(MapIconController icon)
    {
        // The base version only unpauses the game.
        Singleton<GameManager>.Instance.UnpauseGame(false);
    }
    #endregion

    #region Editor Stuff

    public void TagAutoGeneration()
    {
        string[] charsToRemove = new string[] { ".", ",", "'", " " };
        string correctedName = name;
        foreach (string c in charsToRemove)
        {
            correctedName = correctedName.Replace(c, "");
        }

        // Strips periods, commas, apostrophes and spaces, so a GameObject named "Old Mill, East"
        // gets the tag Waypoints.OldMillEast.
        DatabaseTag = "Waypoints." + correctedName;
    }

    #endregion
}
