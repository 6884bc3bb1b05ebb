/*
 * Drives the world-space inventory shown while the truck's cargo door is open. It mirrors the
 * player's MailInTruck list twice: as a carousel of pooled parcel frames with address labels and
 * page dots, and as physical models placed in the truck's interior slots. The selected index is
 * moved by the arrow buttons or by steer and tab input throttled through SwitchDelay. ShowUI
 * stores any held package, moves the main camera onto the interface and rebuilds everything.
 * HideUI remembers the selected mail and hides the interior models after a delay. A pickup removes
 * mail from the truck, raises OnPickupPackage and closes the door.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using Lanmevia;
using ObjectPooling;
using PixelCrushers.DialogueSystem.TextMeshProSupport;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Linq;
using PlayerPrefsWrapping;

public class WorldSpaceMailTruckInventory : BasicAudioControllerFMOD
{
    public EventReference AudioMoveEventReference;
    public EventReference AudioConfirmEventReference;

    public delegate void InventoryAction();
    /// <summary>
    /// Static, so one subscription hears pickups from every inventory instance; PickupPackage
    /// raises it after the mail has left the truck list and reached the player.
    /// </summary>
    public static event InventoryAction OnPickupPackage;

    /// <summary>
    /// Index into MailInTruck, starting at -1; Reset sets it to 0, and PickupPackage can leave it
    /// one past the end, where CurrentSelectedMail reads MailInventory instead.
    /// </summary>
    private int selected = -1;

    /// <summary>
    /// Seconds SwitchDelay waits before the next steer or tab input is accepted; because it is
    /// static, every instance shares it.
    /// </summary>
    private static float delay = 0.25f;
    /// <summary>
    /// False while a SwitchDelay coroutine runs, so Update cannot step the selection again until
    /// that delay has passed.
    /// </summary>
    [Space]
    private bool readyForSwitch = true;

    // game object serialized fields
    private GameObject package;
    /// <summary>
    /// True from ShowUI until HideUI. While it is false, Update skips input and parcel movement,
    /// and UpdateActions only refreshes the prompt sprites.
    /// </summary>
    public bool wasOpened = false;
    public GameObject UserInterfaceRoot;
    public Transform ContentParent;
    public TextMeshProUGUI Text;
    public TextMeshProUGUI packageLabel;
    public Button ButtonLeft;
    public Button ButtonRight;
    public GameObject mainCamera;
    public CargoDoorHandler CargoDoorInteractable;

    [Tooltip("Buttons displayed for the user (A to do this, B to do that.")]
    public GameObject[] UIInteractionObjects;

    public Image[] UIInteractionImages;
    /// <summary>
    /// Matched to UIInteractionObjects by index; UpdateActions stops at the end of the shorter of
    /// the two arrays.
    /// </summary>
    public InventoryActions[] UIInventoryActions;

    [Space]
    public Sprite activeDotImage;

    public Sprite inactiveDotImage;
    public GameObject dotPrefab;
    public GameObject dotRowParent;

    // constants
    private const string NEW_LINE = "\n";
    public const string PACKAGE_TEXT_POSTFIX = "\nProvidence Oaks, OR";

    /// <summary>
    /// Interior models spawned by UpdatePackageModels; DisablePackages strips their rigidbodies,
    /// hides those the player is not holding and empties the list.
    /// </summary>
    public List<GameObject> MailtruckInteriorVisualsCache = new List<GameObject>();

    /// <summary>
    /// Pending delayed DisablePackages started by HideUI; UpdatePackageModels stops it first, so
    /// the timer cannot hide models it has just placed.
    /// </summary>
    private Coroutine hidePackagesRoutine;

    /// <summary>
    /// Interior slots, filled from the last element toward the first while mail is counted from the
    /// front of MailInTruck.
    /// </summary>
    public GameObject[] MailtruckInteriorVisuals;
    /// <summary>
    /// Carousel slots in local space; the middle entry holds the selected parcel, and the first and
    /// last entries collect parcels that fall outside the range.
    /// </summary>
    public Vector3[] packagePositions;

    /// <summary>
    /// Target position for each interface parcel, written by UpdatePackageSelection and eased
    /// toward every frame by UpdatePackagePositions.
    /// </summary>
    private List<Vector3> endPositions = new List<Vector3>();
    /// <summary>
    /// Pooled parcel frames in MailInTruck order, one per truck mail whose prefab was found; the
    /// dot children of dotRowParent share these indexes.
    /// </summary>
    private List<GameObject> interfacePackages = new List<GameObject>();

    public GameObject InterfaceParcelPrefab;

    /// <summary>
    /// Makes this instance ask the pool to prewarm at most once.
    /// </summary>
    private bool warmedPool = false;

    public bool IsDeliveryDataValid
    {
        get
        {
            return Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck != null && 
                   Singleton<PlayerManager>.Instance.DeliveryData.MailInventory != null;
        }
    }

    /// <summary>
    /// False when the delivery data is invalid, which is why callers test IsDeliveryDataValid
    /// alongside it before indexing MailInTruck.
    /// </summary>
    public bool IsTruckEmpty
    {
        get
        {
            return IsDeliveryDataValid &&
                !(Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck.Count > 0);
        }
    }

    public bool IsShowingUI()
    {
        return UserInterfaceRoot.activeInHierarchy;
    }

    /// <summary>
    /// Resolves the selected index across two lists: indexes below the truck count read
    /// MailInTruck, higher ones continue into MailInventory, and anything else gives null.
    /// </summary>
    private Mail CurrentSelectedMail
    {
        get
        {
            if (Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck == null
                || Singleton<PlayerManager>.Instance.DeliveryData.MailInventory == null)
            {
                return null;
            }
            // Example: with 2 mails in the truck and selected at 2, this returns MailInventory[0],
            // the case PickupPackage leaves behind.
            if (Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck != null && selected >= Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck.Count)
            {
                if (Singleton<PlayerManager>.Instance.DeliveryData.MailInventory.Count == 0)
                {
                    return null;
                }
                return Singleton<PlayerManager>.Instance.DeliveryData.MailInventory[selected - Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck.Count];
            }
            if (Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck != null && Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck.Count >= selected && selected >= 0)
            {
                return Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck[selected];
            }
            return null;
        }
    }

    /// <summary>
    /// Removing all listeners before adding them keeps repeated enables from stacking duplicate
    /// click handlers; the selection is then reset and the UI starts hidden.
    /// </summary>
    void OnEnable()
    {
        ButtonLeft.onClick.RemoveAllListeners();
        ButtonRight.onClick.RemoveAllListeners();
        ButtonLeft.onClick.AddListener(Previous);
        ButtonRight.onClick.AddListener(Next);

        Reset();
        Increment(-1); // 0

        HideUI();

        // Seven parcel frames are prewarmed at most once per instance, and not at all if the pool
        // already reports the prefab as prewarmed.
        if (!warmedPool && !ObjectPoolManager.Instance.IsPrewarmed(InterfaceParcelPrefab))
        {
            warmedPool = true;
            ObjectPoolManager.Instance.WarmPool(InterfaceParcelPrefab, 7);
        }
    }

    private void OnDisable()
    {
        ButtonLeft.onClick.RemoveListener(Previous);
        ButtonRight.onClick.RemoveListener(Next);
    }

    /// <summary>
    /// Normalises selected against the truck list through Wrap and stores the result. It then
    /// redraws the carousel when that mail is a package, or shows the empty state, and always
    /// rebuilds the interior models and the action prompts.
    /// </summary>
    private void RefreshVisuals()
    {
        if (IsDeliveryDataValid && !IsTruckEmpty)
        {
            int count = Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck.Count;
            // The arrows appear only when there is more than one mail in the truck and the cargo
            // door is open.
            ButtonLeft.gameObject.SetActive(count > 1 && CargoDoorHandler.InventoryOpen);
            ButtonRight.gameObject.SetActive(count > 1 && CargoDoorHandler.InventoryOpen);

            int idx = selected.Wrap(count);
            Mail curMail = null;

            curMail = Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck[idx];
            selected = idx;

            if (curMail != null && curMail.IsPackage)
            {
                UpdatePackageVisuals(curMail);
            }
        }
        else
        {
            UpdateEmptyVisuals();
        }
        UpdatePackageModels();
        UpdateActions();
    }

    /// <summary>
    /// Steps the selection by inc within the truck list and redraws the carousel. If the mail it
    /// lands on is not a package, it calls itself again with the same step, which skips non-package
    /// entries.
    /// </summary>
    private void Increment(int inc = 1)
    {
        if (IsDeliveryDataValid && !IsTruckEmpty)
        {
            int count = Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck.Count;
            int idx = selected.Wrap(count);
            ButtonLeft.gameObject.SetActive(count > 1 && CargoDoorHandler.InventoryOpen);
            ButtonRight.gameObject.SetActive(count > idx && CargoDoorHandler.InventoryOpen);
            Mail curMail = null;
            Mail oldMail = Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck[idx];

            // The move sound plays only when the step can actually move: with 3 mails and idx 2,
            // an inc of 1 is silent because the selection is already last.
            if ((inc > 0 && idx < count - 1) || (inc < 0 && idx > 0))
            {
                PlayOneshot(AudioMoveEventReference, PlayerPrefsWrapper.GetFloat("MasterVolume", 1), Vector3.zero);
            }

            // Bounded above by count - 1; OnEnable relies on a step below zero landing on 0.
            idx = Extensions.Clamp(idx + inc, count - 1);
            curMail = Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck[idx];
            selected = idx;

            if (oldMail != null && curMail != null && curMail.IsPackage)
            {
                UpdatePackageVisuals(curMail);
            } else
            {
                Increment(inc);
            }
        }
        else
        {
            UpdateEmptyVisuals();
        }
    }

    /// <summary>
    /// Lays out the carousel around one parcel. Each parcel's target slot is its offset from the
    /// selected parcel plus the middle slot, and only parcels that land in range get their label
    /// and dot restyled. Passing -1 centres on the middle parcel.
    /// </summary>
    private void UpdatePackageSelection(int selectedPackageNumber = -1)
    {
        if (Singleton<PlayerManager>.applicationIsQuitting || !Singleton<PlayerManager>.HasInstance) return;
        if (package != null)
        {
            package.SetActive(false);
            package = null;
        }

        ButtonLeft.gameObject.SetActive(selectedPackageNumber > 0 && CargoDoorHandler.InventoryOpen);
        ButtonRight.gameObject.SetActive(selectedPackageNumber < interfacePackages.Count - 1 && CargoDoorHandler.InventoryOpen);
        // With 5 positions this is 2; with 4 it is also 2.
        int middleIndex = Mathf.FloorToInt(packagePositions.Length / 2.0f);

        if (selectedPackageNumber == -1)
        {
            selectedPackageNumber = Mathf.FloorToInt(interfacePackages.Count / 2.0f);
        }

        endPositions.Clear();

        for (int i = 0; i < interfacePackages.Count; i++)
        {
            // Example: 5 positions (middle 2), 4 parcels, selected 1 puts parcel 0 in slot 1,
            // parcel 1 in slot 2 and parcel 3 in slot 4; with selected 0, parcel 3 maps to 5 and
            // is clamped to the last slot.
            int index = i - selectedPackageNumber + middleIndex;

            GameObject curPackage = interfacePackages[i];
            // Clamped parcels stack on an end slot and keep whatever label and dot style they had
            // before.
            if (index < 0)
            {
                endPositions.Add(packagePositions[0]);
            }
            else if (index >= packagePositions.Length)
            {
                endPositions.Add(packagePositions[packagePositions.Length - 1]);
            }
            
            else
            {
                endPositions.Add(packagePositions[index]);
                bool isSelected = i == selectedPackageNumber;

                var textMeshPro = curPackage.GetComponentInChildren<TextMeshProUGUI>();
                textMeshPro.color = (isSelected) ? (selectedAddressColor) : (unselectedAddressColor);
                textMeshPro.fontStyle = (isSelected) ? (FontStyles.Bold) : FontStyles.Normal;

                // Dot child i matches parcel i because UpdatePackageVisuals creates the dots and
                // parcels together in one loop over the truck list.
                var dotImage = dotRowParent.transform.GetChild(i).GetComponent<Image>();
                dotImage.sprite = (isSelected) ? (activeDotImage) : (inactiveDotImage);
                dotImage.color = (isSelected) ? (new Color(1, 1, 1, 1)) : (new Color(1, 1, 1, 0.5f));
            }
        }
    }

    /// <summary>
    /// Runs every frame while the UI shows, and each call covers half the remaining distance: from
    /// x 0 toward 4 a parcel goes 2, 3, 3.5, so the speed depends on frame rate.
    /// </summary>
    private void UpdatePackagePositions()
    {
        for (int i = 0; i < interfacePackages.Count; i++)
        {
            if (i >= endPositions.Count)
            {
                break;
            }
            Vector3 lerpedPos = Vector3.Lerp(interfacePackages[i].transform.localPosition, endPositions[i], 0.5f);
            Vector3 oldPos = interfacePackages[i].transform.localPosition;
            interfacePackages[i].transform.localPosition = new Vector3(lerpedPos.x, lerpedPos.y, oldPos.z);

            // Depth is not applied to the parcel root, whose z is kept; it goes to the local z of
            // the root's second child instead.
            Vector3 oldVisualPos = interfacePackages[i].transform.GetChild(1).localPosition;
            interfacePackages[i].transform.GetChild(1).localPosition = new Vector3(oldVisualPos.x, oldVisualPos.y, lerpedPos.z);
        }
    }

    /// <summary>
    /// Hides and forgets every parcel frame, drops the current package object, labels the panel and
    /// clears the interior models.
    /// </summary>
    private void UpdateEmptyVisuals()
    {
        for (int i = 0; i < interfacePackages.Count; i++)

        {
            interfacePackages[i].gameObject.SetActive(false);
        }
        interfacePackages.Clear();

        if (package != null)
        {
            package.SetActive(false);
            package = null;
        }
        Text.text = "Empty";
        DisablePackages();
    }

    /// <summary>
    /// Rebuilds the carousel only when PackagesChanged reports a difference or nothing is built
    /// yet; otherwise it just reselects. A rebuild hides the old parcels and destroys the dots.
    /// Then, for each truck mail, it spawns a dot, a pooled parcel frame and a pooled mail model,
    /// and finally centres on curMail.
    /// </summary>
    private void UpdatePackageVisuals(Mail curMail)
    {
        Text.text = "";
        List<Mail> packages = Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck;
        
        // Don't redraw interface if the packages are the same.
        if (!PackagesChanged() && interfacePackages.Count > 0)
        {
            UpdatePackageSelection(packages.IndexOf(curMail));
            return;
        }

        // A NaN position is replaced with a fixed fallback before the spawned parcels are parented
        // under ContentParent.
        if (ContentParent.transform.position.IsNan())
        {
            ContentParent.transform.position = new Vector3(0.1f, -3.6f, -80);
        }

        // The old parcels are only deactivated, not destroyed, because they were spawned through
        // the object pool.
        for (int i = 0; i < interfacePackages.Count; i++)
        {
            interfacePackages[i].SetActive(false);
        }

        for (int i = dotRowParent.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(dotRowParent.transform.GetChild(i).gameObject);
        }
        
        interfacePackages.Clear();

        for (int i = 0; i < packages.Count; i++)
        {
            Mail packageMail = packages[i];
            Instantiate(dotPrefab, dotRowParent.transform);
            GameObject visualParent = ObjectPoolManager.StaticSpawnObject(InterfaceParcelPrefab);

            GameObject mailPrefab = null;
            // The model prefab is taken from the PackageManager list entry whose mail type
            // matches.
            mailPrefab = Singleton<PlayerManager>.Instance.PackageManager.GetValue().MailPrefabsList.Find(x => x.MailType == packageMail.Type).Prefab;
            if (mailPrefab != null)
            {
                GameObject go = ObjectPoolManager.StaticSpawnObject(mailPrefab);
                if (go != null)
                {
                    Rigidbody rb = go.GetComponentInChildren<Rigidbody>(true);
                    if (rb != null && !rb.Equals(null))
                    {
                        // The display copy loses its Rigidbody at once, before it is activated, so
                        // it is not simulated inside the interface.
                        DestroyImmediate(rb, false);
                    }
                    go.SetActive(true);
                    visualParent.transform.SetParent(ContentParent);
                    Transform parcelParent = visualParent.transform.Find("ParcelContainer");
                    go.transform.SetParent(parcelParent);
                    go.transform.localPosition = Vector3.zero;
                    go.transform.localScale = Vector3.one;
                    go.transform.localRotation = Quaternion.Euler(15, 145, -10);
                    // Setting the world position first and then the local position leaves the
                    // parcel at local (0, 0, -0.1) under ContentParent; UpdatePackagePositions
                    // then eases it toward its slot.
                    visualParent.transform.position = Vector3.zero;
                    visualParent.transform.localPosition = new Vector3(0, 0, -0.1f);
                    visualParent.transform.localScale = Vector3.one;
                    visualParent.transform.localRotation = Quaternion.Euler(0, 0, 0);

                    var text = visualParent.GetComponentInChildren<TextMeshProUGUI>();
                    text.text = packages[i].Address.ToString(); 
                    visualParent.GetComponentInChildren<PixelCrushers.LocalizeUI>().UpdateText();

                    MeshRenderer[] meshes = go.GetComponentsInChildren<MeshRenderer>();
                    foreach (MeshRenderer mesh in meshes)
                    {
                        // Each mesh whose shared material is a base material listed in
                        // InventoryMaterials gets that pair's unlit material; UpdateBoxMaterials
                        // performs the reverse swap for interior models.
                        foreach (PlayerManager.InventoryMaterialPair pair in Singleton<PlayerManager>.Instance.InventoryMaterials)
                        {
                            if (mesh.sharedMaterial == pair.baseMaterial)
                            {
                                mesh.material = pair.unlitMaterial;
                            }
                        }
                    }
                    Extensions.RecursiveNameToLayer(go.transform, "Inventory");

                    // For this mail type, the last child of the parcel frame is raised 0.2 units.
                    if (packageMail.Type == Mail.MailType.ItemCatBoxMortimer)
                    {
                        visualParent.transform.GetChild(visualParent.transform.childCount - 1).localPosition = new Vector3(0, 0.2f, 0);
                    }

                    interfacePackages.Add(visualParent);
                }
            }
            else
            {
                Debug.LogError("Failed to find prefab in dictionary: " + packageMail.Type);
            }
        }
        UpdatePackageSelection(packages.IndexOf(curMail));
    }

    /// <summary>
    /// Works best for when a package is added or removed. Assumes the order of the packages stay the same.
    /// </summary>
    /// <returns>True if the packages changed.</returns>
    private bool PackagesChanged()
    {
        // Two checks, in order: first a difference in count, then an address mismatch at any
        // index.
        List<Mail> packages = Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck;

        // Return true if the count changed.
        if (packages.Count != interfacePackages.Count)
        {
            return true;
        }

        // Return true if any addresses changed.
        for (int i = 0; i < interfacePackages.Count; i++)
        {
			var textMesh = interfacePackages[i].GetComponentInChildren<TextMeshProUGUI>();
            // A localized label keeps the address in its field name, so that value is compared
            // instead of the displayed text.
            var localizer = textMesh.GetComponent<LocalizeTextMeshPro>();
            if (localizer != null)
            {
                compareAddressValue = localizer.fieldName;
            }
            else
            {
                compareAddressValue = textMesh.text;
            }
            if (compareAddressValue != packages[i].Address.ToString())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Places one pooled model per truck mail into the interior slots. Slots are walked from last
    /// to first while i counts mails from the front, so with 4 slots and 2 mails, mail 0 goes to
    /// slot 3 and mail 1 to slot 2. Slots with no mail left are not touched, and mails beyond the
    /// slot count get no model.
    /// </summary>
    public void UpdatePackageModels()
    {
        if (MailtruckInteriorVisuals == null || MailtruckInteriorVisuals.Length == 0 || !Singleton<PlayerManager>.HasInstance || Singleton<PlayerManager>.Instance.DeliveryData == null) return;
        // Any pending delayed hide is cancelled, and all earlier models are cleared, before new
        // ones are placed.
        if (hidePackagesRoutine != null)
        {
            StopCoroutine(hidePackagesRoutine);
        }
        DisablePackages();

        int i = 0;
        bool active;

        for (int p = MailtruckInteriorVisuals.Length - 1; p >= 0; p--)
        {
            // True while mail remains for this slot.
            active = i <= Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck.Count - 1;
            if (active)
            {
                if (i <= Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck.Count - 1)
                {
                    Mail curMail = Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck[i];

                    GameObject mailPrefab = null;
                    mailPrefab = Singleton<PlayerManager>.Instance.PackageManager.GetValue().MailPrefabsList.Find(x => x.MailType == curMail.Type).Prefab;
                    if (mailPrefab != null)
                    {
                        GameObject go = ObjectPoolManager.StaticSpawnObject(mailPrefab);
                        if (go != null)
                        {
                            go.SetActive(true);

                            Rigidbody rb = go.GetComponentInChildren<Rigidbody>(true);
                            // Interior models need physics, so a Rigidbody is added when the
                            // spawned instance has none; DisablePackages removes it again.
                            if (rb == null || rb.Equals(null))
                            {
                                rb = go.AddComponent<Rigidbody>();
                            }

                            // Recorded so that DisablePackages can later find and hide it.
                            if (!MailtruckInteriorVisualsCache.Contains(go))
                            {
                                MailtruckInteriorVisualsCache.Add(go);
                            }

                            if (curMail.Type == Mail.MailType.ItemCatBoxMortimer)
                            {
                                go.transform.SetParent(MailtruckInteriorVisuals[0].transform, true);
                                // This type goes to slot 0 with its world position kept and is not
                                // reset like other boxes. The index moves on before the continue,
                                // so the next mail takes the next slot and the current slot is left
                                // unchanged.
                                i++;
                                continue;
                            } else
                            {
                                // The model is parented with its world position kept, then reset
                                // to the slot's origin at unit scale with no rotation.
                                go.transform.SetParent(MailtruckInteriorVisuals[p].transform, true);
                                go.transform.localPosition = Vector3.zero;
                                go.transform.localScale = Vector3.one;
                                go.transform.localRotation = Quaternion.Euler(0, 0, 0);

                                RotateObject ro = go.GetComponent<RotateObject>();
                                if (ro != null) ro.enabled = false;

                                // Swaps unlit inventory materials back to their base versions and
                                // moves the model to the Item layer, undoing the carousel's
                                // display changes if this pooled instance had them.
                                UpdateBoxMaterials(go);
                                Lanmevia.Extensions.RecursiveNameToLayer(go.transform, "Item");
                                if (rb.Equals(null) || rb == null)
                                {
                                    rb = go.AddComponent<Rigidbody>();
                                }
                                // Clears any velocity the reused body carried, so the model starts
                                // at rest in its slot.
                                rb.velocity = Vector3.zero;
                            } 
                        }
                    }
                   
                }
                MailtruckInteriorVisuals[p].SetActive(active);
                i++;
            }
        }
    }

    private void UpdateBoxMaterials(GameObject box)
    {
        MeshRenderer[] meshes = box.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer mesh in meshes)
        {
            foreach (PlayerManager.InventoryMaterialPair pair in Singleton<PlayerManager>.Instance.InventoryMaterials)
            {
                if (mesh.sharedMaterial == pair.unlitMaterial)
                {
                    mesh.material = pair.baseMaterial;
                }
            }
        }
    }

    /// <summary>
    /// Prompt sprites are refreshed on every call so they follow the current input bindings. The
    /// prompts themselves are toggled only while the inventory is open, and Close entries keep
    /// their state.
    /// </summary>
    private void UpdateActions()
    {
        UIInteractionImages[0].sprite = Singleton<ControllerImageLibrary>.Instance.FindSpriteForPlayerAction(Singleton<InputManager>.Instance.PlayerInput.InventoryPlayerActions.PickupPackage);
        UIInteractionImages[1].sprite = Singleton<ControllerImageLibrary>.Instance.FindSpriteForPlayerAction(Singleton<InputManager>.Instance.PlayerInput.InventoryPlayerActions.StorePackage);
        UIInteractionImages[2].sprite = Singleton<ControllerImageLibrary>.Instance.FindSpriteForPlayerAction(Singleton<InputManager>.Instance.PlayerInput.InventoryPlayerActions.CloseInventory);

        if (!wasOpened) return;
        for (int i = 0; i < UIInteractionObjects.Length; i++)
        {
            if (i >= UIInventoryActions.Length)
            {
                return;
            }

            switch(UIInventoryActions[i])
            {
                case InventoryActions.Pickup:
                    UIInteractionObjects[i].SetActive(Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck.Count != 0);
                    break;
                case InventoryActions.Store:
                    UIInteractionObjects[i].SetActive(Singleton<PlayerManager>.Instance.IsHoldingPackage);
                    break;
            }
        }
    }

    public void Next()
    {
        Increment(1);
    }

    public void Previous()
    {
        Increment(-1);
    }

    /// <summary>
    /// Opens the inventory in this order: mark it open, point the main camera at the interface with
    /// the vehicle camera controller off, show the UI and prompts, and restore the last selected
    /// mail. It then stores any held package and refreshes the visuals and prompts.
    /// </summary>
    public void ShowUI()
    {
        wasOpened = true;
        Reset();
        if (mainCamera != null)
        {
            Singleton<GameManager>.Instance.VehicleCameraController.enabled = false;
            mainCamera.transform.position = UserInterfaceRoot.transform.position;
            mainCamera.transform.rotation = UserInterfaceRoot.transform.rotation;
        }
        if (UserInterfaceRoot != null)
        {
            UserInterfaceRoot.SetActive(true);
        }

        if (UIInteractionObjects != null && UIInteractionObjects.Length > 0)
        {
            foreach (GameObject go in UIInteractionObjects)
            {
                go.SetActive(true);
            }
        }

        // Reselects by identity, since the truck list may have changed while the inventory was
        // closed; IndexOf gives -1 if that mail has left the truck, and the next check turns that
        // into 0.
        if (lastSelectedMail != null)
        {
            int newIndex = Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck.IndexOf(lastSelectedMail);
            if (selected != newIndex)
            {
                selected = newIndex;
            }
        }

        if (selected < 0)
        {
            selected = 0;
        }

        if (Singleton<PlayerManager>.Instance.IsHoldingPackage)
        {
            // On day 23 of the SeasonsGreetings campaign, if the first package in MailInventory is
            // a pie box, it is removed outright instead of being stored in the truck.
            if (GameManager.CurrentCampaign == Campaign.SeasonsGreetings
                && Singleton<TimeManager>.Instance.Timer.GameTime.Day == 23
                && Singleton<PlayerManager>.Instance.IsHoldingPackage)
            {
                if (Singleton<PlayerManager>.Instance.DeliveryData.MailInventory.FirstOrDefault(x => x.IsPackage).Type == Mail.MailType.ParcelPieBox)
                {
                    Debug.Log("Removing Cake Box");
                    Singleton<PlayerManager>.Instance.RemovePackageFull();
                } else
                {
                    Singleton<PlayerManager>.Instance.StorePackage();
                }
            } else
            {
                Singleton<PlayerManager>.Instance.StorePackage();
            }
            // Storing changes the truck list, so stepping back through Increment redraws the
            // carousel against the new list before RefreshVisuals runs.
            Previous();
        }

        RefreshVisuals();
        UpdateActions();
    }

    private void Reset()
    {
        selected = 0;
    }

    /// <summary>
    /// Closes the inventory and hands the camera back to the vehicle controller. The interior
    /// models stay visible for two seconds before DelayedDisablePackages hides them, and closing
    /// again restarts that timer.
    /// </summary>
    public void HideUI()
    {
        wasOpened = false;

        if (UserInterfaceRoot != null)
        {
            UserInterfaceRoot.SetActive(false);
        }

        Singleton<GameManager>.Instance.VehicleCameraController.enabled = true;
        if (package != null)
        {
            package.SetActive(false);
            package = null;
        }

        // Must run before the Reset below, which sets selected to 0 and would change what
        // CurrentSelectedMail returns.
        if (CurrentSelectedMail != null)
        {
            lastSelectedMail = CurrentSelectedMail;
        }

        if (UIInteractionObjects != null && UIInteractionObjects.Length > 0)
        {
            foreach (GameObject go in UIInteractionObjects)
            {
                go.SetActive(false);
            }
        }
        Reset();

        if (hidePackagesRoutine != null)
        {
            StopCoroutine(hidePackagesRoutine);
        }
        hidePackagesRoutine = StartCoroutine(DelayedDisablePackages(2.0f));

        Singleton<PlayerManager>.Instance.ShowClipboard();
    }

    /// <summary>
    /// Inside this coroutine, the delay parameter hides the static delay field.
    /// </summary>
    IEnumerator DelayedDisablePackages(float delay)
    {
        yield return Yielders.Get(delay);
        DisablePackages();
    }

    /// <summary>
    /// Every cached interior model loses its Rigidbody, and those not parented under the player's
    /// PackageParent are also deactivated; the cache is emptied either way.
    /// </summary>
    private void DisablePackages()
    {
        foreach (GameObject o in MailtruckInteriorVisualsCache)
        {
            Rigidbody rb = o.GetComponent<Rigidbody>();
            if (rb != null)
            {
                Destroy(rb);
            }
            if (o.transform.parent != Singleton<PlayerManager>.Instance.PackageParent.transform)
            {
                o.SetActive(false);
            }
        }
        MailtruckInteriorVisualsCache.Clear();
    }

    /// <summary>
    /// Set by HideUI and read by ShowUI, so the same mail is reselected even if its index has
    /// moved.
    /// </summary>
    Mail lastSelectedMail = null;

    // Update is called once per frame
    void Update()
    {
        // Input handling and parcel easing run only while the inventory is marked open and its
        // root is active in the hierarchy.
        if (wasOpened && IsShowingUI())
        {
            if (readyForSwitch)
            {
                // The vehicle steer axes also move the carousel; each accepted input starts a
                // SwitchDelay that throttles repeats.
                if (Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.SteerAxisRight || Singleton<InputManager>.Instance.PlayerInput.InventoryPlayerActions.InventoryTabRight)
                {
                    StartCoroutine(SwitchDelay(false));
                }
                if (Singleton<InputManager>.Instance.PlayerInput.VehiclePlayerActions.SteerAxisLeft || Singleton<InputManager>.Instance.PlayerInput.InventoryPlayerActions.InventoryTabLeft)
                {
                    StartCoroutine(SwitchDelay(true));
                }
            }
            UpdateInputPickup();
            UpdatePackagePositions();
        }
    }

    private void UpdateInputPickup()
    {
        // A pickup needs the button press, a cargo door that allows interaction, and the inventory
        // flagged open; the visuals are refreshed even when the selection is not a package.
        if (Singleton<InputManager>.Instance.PlayerInput.InventoryPlayerActions.PickupPackage.WasPressed && CargoDoorInteractable.Interactable.IsInteractionAllowed && CargoDoorHandler.InventoryOpen)
        {
            if (CurrentSelectedMail != null && CurrentSelectedMail.IsPackage)
            {
                PickupPackage(CurrentSelectedMail);
            }
            RefreshVisuals();
        }
    }

    /// <summary>
    /// Moves mail from the truck list to the player and raises OnPickupPackage. Unless called from
    /// a conversation, it also closes the door and hides the inventory; the confirm sound plays in
    /// both cases.
    /// </summary>
    public void PickupPackage(Mail mail, bool fromConversation = false)
    {
        Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck.Remove(mail);
        Singleton<PlayerManager>.Instance.PickupPackage(mail, true);

        if (OnPickupPackage != null)
        {
            OnPickupPackage();
        }

        // Leaves selected one past the truck list. Example: with 3 mails, picking one leaves 2, so
        // selected becomes 2. HideUI then reads CurrentSelectedMail as MailInventory[0] until
        // RefreshVisuals or Increment rewrites the index.
        selected = Singleton<PlayerManager>.Instance.DeliveryData.MailInTruck.Count;
        if (!fromConversation)
        {
            CloseDoor();
            HideUI();
        }
        PlayOneshot(AudioConfirmEventReference, PlayerPrefsWrapper.GetFloat("MasterVolume", 1), Vector3.zero);
    }

    /// <summary>
    /// Hides the door's interface, plays the player's PullDown animation, resets the interaction
    /// delay, clears the shared InventoryOpen flag and refreshes the prompts.
    /// </summary>
    private void CloseDoor()
    {
        if (CargoDoorInteractable.UserInterface != null)
        {
            CargoDoorInteractable.UserInterface.HideUI();
        }

        Singleton<PlayerManager>.Instance.PlayerController.PlayerAnimator.SetTrigger("PullDown");
        Singleton<PlayerManager>.Instance.ResetInteractionDelay();
        // InventoryOpen is static on CargoDoorHandler, so clearing it makes UpdateInputPickup
        // ignore further presses in every inventory.
        CargoDoorHandler.InventoryOpen = false;
        UpdateActions();
    }

    /// <summary>
    /// Steps once immediately, then keeps readyForSwitch false for delay seconds.
    /// </summary>
    IEnumerator SwitchDelay(bool previous)
    {
        readyForSwitch = false;

        if (previous)
        {
            Previous();
        } else
        {
            Next();
        }

        yield return new WaitForSeconds(delay);

        readyForSwitch = true;
    }

    /// <summary>
    /// Forwards the fade to the minimap only when TimeManager has one assigned.
    /// </summary>
    private void FadeMinimap(float duration, float fromAlpha, float toAlpha)
    {
        if (Singleton<TimeManager>.Instance.Minimap)
        {
            Singleton<TimeManager>.Instance.Minimap.FadeMinimap(duration, fromAlpha, toAlpha);
        }
    }

    /// <summary>
    /// UpdateActions has cases for Pickup and Store only.
    /// </summary>
    public enum InventoryActions
    {
        Pickup,
        Store,
        Close
    }

    /// <summary>
    /// Label colours for the selected parcel and for all others, applied in UpdatePackageSelection.
    /// </summary>
    public Color selectedAddressColor;
    public Color unselectedAddressColor;
    /// <summary>
    /// Scratch value for the label comparison in PackagesChanged.
    /// </summary>
    private string compareAddressValue = string.Empty;
}
