/*
 * Places minimap icons every frame so that each one follows the world object it stands for.
 * Register methods wrap an owner GameObject and a SpriteRenderer in an IconObject subclass, then
 * add it to allIcons and to a list for its kind. Some of them also ask MapIconManager for a
 * matching map icon. Update first derives a radius from the minimap camera and then runs the
 * visibility pass and the position pass. Icons inside the radius sit over their owner at a fixed
 * height. Icons outside it are clamped to the circle edge around the player icon and get
 * out-of-range sprites and scale. Scale lives in SpriteRendererData entries that are shared with
 * MinimapBehaviour.Icons.
 */
using System.Collections.Generic;
using System.Linq;
using Lanmevia;
using Lanmevia.CommonExtensions;
using UnityEngine;
using Color = UnityEngine.Color;

public class MinimapWaypoint : SimpleSingleton<MinimapWaypoint>
{
    [Tooltip("Whatever object this icon represents, used for position calculations.")]
    public GameObject Object;

    public MinimapBehaviour Minimap;

    /// <summary>
    /// Overwritten every Update from the camera's orthographic size, so a value set elsewhere lasts
    /// at most one frame.
    /// </summary>
    public float radius;

    [SerializeField]
    private TruckIcon _mailTruckIcon;

    [HideInInspector]
    public PostOfficeIcon PostOfficeIcon;

    /// <summary>
    /// For example, an orthographic size of 100 with an offset of 0.1 gives a radius of 100 - 10 =
    /// 90.
    /// </summary>
    [Tooltip("Percentage of the radius to ignore (allows the icons to be a little further inside or outside the circle)")]
    public float RadiusDistanceOffset = 0.1f;

    /// <summary>
    /// Added to the negated minimap yaw when pin icons are rotated.
    /// </summary>
    private readonly float IconRotationOffset = 90f;

    /// <summary>
    /// The follow target and the owners are both flattened to this Y before distances are measured,
    /// so only horizontal distance counts.
    /// </summary>
    [Tooltip("Fixed height to make sure we're always visible.")]
    public float Height = 500f;

    /// <summary>
    /// Lazily initialised. It can still return null when no MinimapIconScaling exists under
    /// GameManager, and each later access retries.
    /// </summary>
    public TruckIcon MailTruckIcon
    {
        get
        {
            if (_mailTruckIcon == null)
            {
                InitIcon();
            }
            return _mailTruckIcon;
        }
    }

    /// <summary>
    /// The early return matters because both OnEnable and the property getter call this method.
    /// Without it the truck icon would be registered twice.
    /// </summary>
    public void InitIcon()
    {
        if (_mailTruckIcon != null)
            return;

        // The search includes inactive children. The first MinimapIconScaling found supplies the
        // truck's renderer.
        var iconScaling = GameManager.Instance.GetComponentInChildren<MinimapIconScaling>(true);
        if (iconScaling != null)
        {
            var tr = iconScaling.transform;
            // The renderer's parent becomes the owner, so the icon tracks whatever object carries
            // the scaling component. That component must have a parent.
            var renderer = tr.GetComponent<SpriteRenderer>();
            this._mailTruckIcon = new TruckIcon
            {
                owner = tr.parent.gameObject,
                icon = renderer,
            };
            // Records the renderer's current local scale as the baseline that in-range and
            // out-of-range scalars are applied to.
            var data = new SpriteRendererData(renderer, tr.localScale);
            // The icon is added to allIcons only when the minimap's Icons list exists at this
            // moment.
            if (Minimap.Icons != null)
            {
                Minimap.Icons.Add(data);
                allIcons.Add(_mailTruckIcon);
            }
        }
    }

    private void OnEnable()
    {
        InitIcon();
        // Paired with the removal in OnDisable, so a re-enabled component never holds two
        // subscriptions.
        WorldTransition.OnTransition += SetState;
    }

    private void OnDisable()
    {
        WorldTransition.OnTransition -= SetState;
    }

    /// <summary>
    /// True switches the minimap to follow the player on foot, and false switches it to the
    /// vehicle. If the chosen object is null, the current follow target is kept.
    /// </summary>
    private void SetState(bool transitioningToPlayer)
    {
        if (transitioningToPlayer && Singleton<PlayerManager>.Instance.PlayerController != null)
        {
            Minimap.FollowTarget = Singleton<PlayerManager>.Instance.PlayerController.transform;
        }
        else if (!transitioningToPlayer && Singleton<PlayerManager>.Instance.Vehicle != null)
        {
            Minimap.FollowTarget = Singleton<PlayerManager>.Instance.Vehicle.transform;
        }
    }

    /// <summary>
    /// Created on first access and registered both in allIcons and in Minimap.Icons. The owner is
    /// taken again from Map.Tracker whenever it has become null, for example after the tracker
    /// object was destroyed.
    /// </summary>
    public IconObject MinimapWaypointIcon
    {
        get
        {
            if (minimapWaypointIcon == null)
            {
                minimapWaypointIcon = new IconObject()
                {
                    icon = minimapWaypoint,
                    owner = Map.Tracker
                };
                // The field has already been assigned here, so this property read returns the same
                // new object rather than recursing.
                allIcons.Add(MinimapWaypointIcon);

                var data = new SpriteRendererData(minimapWaypoint, minimapWaypoint.transform.localScale);
                Minimap.Icons.Add(data);
            }
            if (minimapWaypointIcon.owner == null)
            {
                    minimapWaypointIcon.owner = Map.Tracker;
            }
            return minimapWaypointIcon;
        }
    }

    /// <summary>
    /// Lists by kind that sit beside allIcons. Every register method adds to both, and the remove
    /// methods take entries out of both.
    /// </summary>
    public List<Office> office = new List<Office>();
    public List<MailBoxObject> mailboxObjects = new List<MailBoxObject>();
    public List<QuestIcon> questIcons = new List<QuestIcon>();
    public List<PointOfInterestIcon> locationIcons = new List<PointOfInterestIcon>();

    /// <summary>
    /// 
    /// The idea is that we create this object once.
    /// Next up the owner gets destroys, we have to invalidate it's existance basically.
    ///
    /// </summary>
    public List<IconObject> allIcons = new List<IconObject>();

    /// <summary>
    /// Fallback sprites for icons whose renderer has no MinimapIconScaling component of its own.
    /// </summary>
    public Sprite IconInRange;
    public Sprite IconOutOfRange;

    public Sprite WaypointInRange;
    public Sprite WaypointOutOfRange;

    public MapIconManager Map;
    public SpriteRenderer minimapWaypoint;
    private IconObject minimapWaypointIcon;

    /// <summary>
    /// Scratch values that are overwritten for each icon in UpdateIconPositions. They carry nothing
    /// from one icon to the next.
    /// </summary>
    private Vector3 positionFollowTarget = Vector3.zero;
    private Vector3 positionOwner = Vector3.zero;
    private float distance = Mathf.Infinity;

    private SpriteRendererData data;
    private MinimapIconScaling scaling;


    /// <summary>
    /// Hides the truck icon while the player is in the vehicle. It hides the waypoint icon when
    /// there is no tracker or map waypoint. It shows the waypoint icon again only once the map's
    /// waypoint icon is active in the hierarchy.
    /// </summary>
    private void UpdateIconVisibility()
    {
        if (Minimap == null || Minimap.FollowTarget == null || Map == null)
            return;

        if(MailTruckIcon!=null && MailTruckIcon.icon!=null)
            MailTruckIcon.icon.enabled = !Singleton<PlayerManager>.Instance.IsInVehicle;

        if (Map.Tracker == null || Map.WaypointIcon == null)
        {
            // Reading MinimapWaypointIcon here creates and registers it if it does not exist yet.
            if (MinimapWaypointIcon.icon.gameObject.activeInHierarchy)
            {
                MinimapWaypointIcon.icon.gameObject.SetActive(false);
            }

            return;
        }

        if (Map.Tracker != null && Map.WaypointIcon != null)
        {
            if (Map.WaypointIcon.gameObject.activeInHierarchy && MinimapWaypointIcon.icon.gameObject.activeInHierarchy == false)
            {
                MinimapWaypointIcon.icon.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Measures each icon's horizontal distance from the follow target. Icons in range, and icons
    /// with IgnoreDistance, sit over their owner. Others go to the circle edge. For example, with a
    /// radius of 90 and an owner 150 units east of the player, the icon is drawn 90 units east of
    /// the player icon.
    /// </summary>
    private void UpdateIconPositions()
    {

            foreach (var item in allIcons)
            {
                // Icons whose owner has been destroyed are skipped but stay in the list.
                if (Minimap == null || Minimap.FollowTarget == null || item.owner == null) continue;

                positionFollowTarget = Minimap.FollowTarget.position;
                positionOwner = item.owner.transform.position;
                // The chained assignment sets both Y values to Height, so height differences
                // between the target and the owner never affect range.
                positionFollowTarget.y = positionOwner.y = Height;
                distance = (Vector3.Distance(positionFollowTarget, positionOwner));
                //Normally this has been done against the current transform parent of the icon.
                //Because of the hack that only icons with the same pivot based parent (mini map) are looked at, 
                //this is causing the icons to be rotated even when this is not requested (i.e. mail icons have the minimap as a parent and not the position)
                //This causes the icons to appear rotated while no rotation was intended.
                //So for now we want to detach the icons rotation with any existing parent. As far as we see they are only used for position calculations.
                if (item.icon.transform.parent != null)
                {
                    // Unparenting makes the position and the rotation set below world-space
                    // values. On later frames the parent is already null and this step is skipped.
                    item.icon.transform.SetParent(null);
                }

                if (!IsInRange(distance, radius) && !item.IgnoreDistance)
                {
                    // Matched by renderer reference. If the renderer was never added to
                    // Minimap.Icons, the result is null and the scale is left unchanged.
                    data = Minimap.Icons.Find(x => x.Sprite == item.icon);

                    scaling = item.icon.GetComponent<MinimapIconScaling>();

                    // A MinimapIconScaling component on the icon overrides the shared fallback
                    // sprites for that icon.
                    if (scaling != null)
                    {
                        // The sprite is assigned only when it differs, so an icon that stays out
                        // of range is not reassigned every frame.
                        if (item.icon.sprite != scaling.IconOutOfRange)
                        {
                            item.icon.sprite = scaling.IconOutOfRange;
                        }
                    }
                    else
                    {
                        if (item.icon.sprite != IconOutOfRange)
                        {
                            item.icon.sprite = IconOutOfRange;
                        }
                    }

                    // The Y passed in here is replaced with Height inside GetPositionOnCircle.
                    item.icon.transform.position = (GetPositionOnCircle(radius,
                        new Vector3(item.owner.transform.position.x, Minimap.PlayerIcon.transform.position.y, item.owner.transform.position.z)));
                    if (data != null)
                    {
                        data.OutOfBoundsScale = Minimap.IconOutOfRangeScalar;
                    }
                }
                else
                {
                    // In range: placed over the owner's X and Z at the fixed height.
                    item.icon.transform.position = new Vector3(item.owner.transform.position.x, Height, item.owner.transform.position.z);
                    data = Minimap.Icons.Find(x => x.Sprite == item.icon);
                    scaling = item.icon.GetComponent<MinimapIconScaling>();
                    if (scaling != null)
                    {
                        if (item.icon.sprite != scaling.IconInRange)
                        {
                            item.icon.sprite = scaling.IconInRange;
                        }
                    }
                    else
                    {
                        if (item.icon.sprite != IconInRange)
                        {
                            item.icon.sprite = IconInRange;
                        }
                    }
                    if (data != null)
                    {
                        data.OutOfBoundsScale = Minimap.IconInRangeScalar;
                    }
                }

                // A 90° tilt about X makes the sprite face the camera. Z counter-rotates against
                // the minimap's yaw. For example, a yaw of 30° gives Z = -30 + 90 = 60.
                if (Minimap.RotatePinIcons)
                {
                    //Here we only fetch the rotation of the Y
                    item.icon.transform.localRotation = Quaternion.Euler(90, 0,-Minimap.transform.rotation.eulerAngles.y + IconRotationOffset);
                }
            }
    }


    /// <summary>
    /// Uses the package sprites and asks MapIconManager for a package icon. IconObject does not
    /// override Equals, so the Contains check compares references and the new object is always
    /// added. Registering the same owner twice therefore gives two entries.
    /// </summary>
    public void RegisterDoorbell(GameObject gameobject, Mail addr, SpriteRenderer img)
    {
        var mailObj = new MailBoxObject
        {
            owner = gameobject,
            icon = img,
            mail = addr
        };
        mailObj.SpriteInRange = Singleton<MapIconManager>.Instance.IconPackageInRange;
        mailObj.SpriteOutOfRange = Singleton<MapIconManager>.Instance.IconPackageOutOfRange;

        var packageIcon = Singleton<MapIconManager>.Instance.AddPackageIcon(mailObj.owner.transform, mailObj);
        if (packageIcon)
        {
            packageIcon.gameObject.SetActive(true);
        }
        if (mailboxObjects.Contains(mailObj) == false)
        {
            mailObj.IgnoreDistance = false;
            mailboxObjects.Add(mailObj);
            allIcons.Add(mailObj);
        }
    }

    /// <summary>
    /// Same flow as RegisterDoorbell, but with mail sprites and MapIconManager.AddMailIcon.
    /// </summary>
    public void RegisterMailBoxes(GameObject gameobject, Mail addr, SpriteRenderer img)
    {


        var mailObj = new MailBoxObject
        {
            owner = gameobject,
            icon = img,
            mail = addr
        };
        mailObj.SpriteInRange = Singleton<MapIconManager>.Instance.IconMailInRange;
        mailObj.SpriteOutOfRange = Singleton<MapIconManager>.Instance.IconMailOutOfRange;

        var tex = Singleton<MapIconManager>.Instance.AddMailIcon(mailObj.owner.transform, mailObj);
        if (tex)
        {
            tex.gameObject.SetActive(true);
        }
        if (mailboxObjects.Contains(mailObj) == false)
        {
            mailObj.IgnoreDistance = false;
            mailboxObjects.Add(mailObj);
            allIcons.Add(mailObj);
        }
    }

    /// <summary>
    /// Removes only the first quest icon whose name matches and hides it. Nothing happens when no
    /// icon has that name.
    /// </summary>
    public void RemoveQuestIcon(string quest)
    {
        var element = questIcons.Find(x => x.questName == quest);
        if (element != null)
        {
            allIcons.Remove(element);
            questIcons.Remove(element);
            element.icon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The Contains check compares references, so each call adds a new entry.
    /// </summary>
    public void RegisterQuestIcon(GameObject owner, SpriteRenderer renderer, string quest)
    {
        var icon = new QuestIcon
        {
            questName = quest,
            owner = owner,
            icon = renderer,
        };


        if (questIcons.Contains(icon) == false)
        {
            icon.IgnoreDistance = false;
            allIcons.Add(icon);
            questIcons.Add(icon);
        }
    }

    /// <summary>
    /// IgnoreDistance is true, so a point of interest is never clamped to the edge. The icon is
    /// returned so the caller can keep it.
    /// </summary>
    public PointOfInterestIcon RegisterPointOfInterest(GameObject obj, SpriteRenderer renderer)
    {
        var icon = new PointOfInterestIcon
        {
            owner = obj,
            icon = renderer
        };

        if (locationIcons.Contains(icon) == false)
        {
            icon.IgnoreDistance = true;
            allIcons.Add(icon);
            locationIcons.Add(icon);
        }
        return icon;
    }

    /// <summary>
    /// Each icon is hidden, removed from allIcons and destroyed after 0.5 seconds. The office list
    /// is cleared only after the loop, because removing from it inside the foreach would throw.
    /// </summary>
    public void RemovePostOfficeIcon()
    {
        foreach (var item in office)
        {
            item.icon.gameObject.SetActive(false);
            if (allIcons.Contains(item))
                allIcons.Remove(item);
            Destroy(item.icon.gameObject, 0.5f);
        }
        office.Clear();
    }


    /// <summary>
    /// The map icon is active only once the daily deliveries are complete. PostOfficeIcon keeps the
    /// map icon from the most recent registration.
    /// </summary>
    public void RegisterPostOffice(GameObject gameobject, SpriteRenderer img)
    {
        var mailObj = new Office
        {
            owner = gameobject,
            icon = img,
        };

        var tex = Singleton<MapIconManager>.Instance.AddPostOfficeIcon(mailObj.owner.transform, mailObj);
        if (tex && Singleton<PlayerManager>.Instance.HasCompletedDailyDeliveries())
        {
            tex.gameObject.SetActive(true);
        }
        else if (tex)
        {
            tex.gameObject.SetActive(false);
        }
        this.PostOfficeIcon = tex;
        if (office.Contains(mailObj) == false)
        {
            mailObj.IgnoreDistance = false;
            allIcons.Add(mailObj);
            office.Add(mailObj);
        }
    }

    /// <summary>
    /// Both methods act on the PostOfficeIcon from the last RegisterPostOffice call, so one of
    /// those calls must come first.
    /// </summary>
    public void ActivatePostOffice()
    {
        PostOfficeIcon.Activate();
    }

    public void DeactivatePostOffice()
    {
        PostOfficeIcon.Deactivate();
    }

    /// <summary>
    /// Entries are matched by address. When several entries share an address, every delivery to
    /// that address is checked, and the method returns without removing anything if any delivery is
    /// undelivered. For example, two entries at one address where one is delivered and one is not
    /// leaves both in place.
    /// </summary>
    public void RemoveMailbox(Mail mail)
    {
        if (mailboxObjects != null)
        {
            var mailtoRemove = mailboxObjects.FindAll(x => x.mail.Address == mail.Address);
            if (mailtoRemove == null || mailtoRemove.Count <= 0)
            {
                return;
            }
            if (mailtoRemove.Count > 1)
            {
                //If we have found multiple mails we need to validate if it's indeed the last mail for this household.

                var allToDeliver = Singleton<PlayerManager>.Instance.DeliveryData.Deliveries.FindAll(x => x.Address == mail.Address);
                foreach (var del in allToDeliver)
                {
                    // && binds tighter than ||, so the method returns for an undelivered item, or
                    // when all three campaign, day and address conditions hold together.
                    if (del.IsDelivered == false
                        || GameManager.CurrentCampaign == Campaign.SeasonsGreetings
                        && Singleton<TimeManager>.Instance.Timer.GameTime.Day == 31
                        && del.Address == new Address(402, Street.Lake_Road))
                    {
                        return;
                    }
                }
            }

            // The Classic campaign removes only the first matching entry. Any other campaign
            // removes every entry for the address.
            if (GameManager.CurrentCampaign == Campaign.Classic)
            {
                //Normal behaviour.
                var item = mailtoRemove[0];
                if (item != null)
                {
                    if (item.icon != null)
                    {
                        item.icon.gameObject.SetActive(false);
                    }
                    if (mailboxObjects.Contains(item))
                    {
                        allIcons.Remove(item);
                        mailboxObjects.Remove(item);
                    }

                    // RemoveMailIcon is called even when the entry was no longer in
                    // mailboxObjects.
                    Singleton<MapIconManager>.Instance.RemoveMailIcon(item);
                }
                else
                {
                    Debug.LogError("Unable to find mailbox icon");
                }
            }
            else
            {
                //Special behaviour for seasons greetings to render all the icons.
                foreach (var item in mailtoRemove)
                {
                    if (item != null)
                    {
                        if (item.icon != null)
                        {
                            item.icon.gameObject.SetActive(false);
                        }
                        if (mailboxObjects.Contains(item))
                        {
                            allIcons.Remove(item);
                            mailboxObjects.Remove(item);
                        }

                        Singleton<MapIconManager>.Instance.RemoveMailIcon(item);
                    }
                    else
                    {
                        Debug.LogError("Unable to find mailbox icon");
                    }
                }


            }


        }
    }

    /// <summary>
    /// The radius is computed first, so both passes use this frame's camera size. The visibility
    /// pass runs before the position pass and creates the waypoint icon on first use.
    /// </summary>
    private void Update()
    {
        //Calulate the radius of the minimap camera.
        radius = Minimap.MinimapCamera.orthographicSize;
        radius -= radius * RadiusDistanceOffset;

        UpdateIconVisibility();
        UpdateIconPositions();
    }

    /// <summary>
    /// The comparison is strict, so an icon exactly on the radius counts as out of range. For
    /// example, a distance of 90 with a radius of 90 gets clamped.
    /// </summary>
    public bool IsInRange(float distance, float radius)
    {
        return distance < radius;
    }

    /// <summary>
    /// Make line between target and center of scope
    /// Make a vector 3 on outmost point of scope based on direction
    /// </summary>
    /// <param name="radius"></param>
    /// <param name="obj"></param>
    /// <returns></returns>
    private Vector3 GetPositionOnCircle(float radius, Vector3 obj)
    {
        // For example, with the center at the origin and the object at (30, 40) in X and Z, the
        // direction is (0.6, 0.8). With a radius of 90 the result is (54, Height, 72). If the
        // object sits at the center, the direction normalises to zero and the icon lands on the
        // center.
        Vector3 center = Minimap.PlayerIcon.transform.position;
        obj.y = center.y = Height;


        var direction = (obj - center).normalized;
        direction *= radius;

        return center + direction;
    }
}
