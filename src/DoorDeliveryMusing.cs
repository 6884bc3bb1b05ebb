using Lanmevia;
using UnityEngine;
using System.Linq;
using PixelCrushers.DialogueSystem;

/// <summary>
/// This should go on triggers/colliders that belong to a building, Use this scrip to initialize a dialogue if the player walks through with the wrong parcel (or no parcel at all).
/// </summary>
[RequireComponent(typeof(Collider))]
public class DoorDeliveryMusing : MonoBehaviour
{
    /// <summary>
    /// Selects which of Address, Mailbox or Door is read by CurrentAddress; the other two fields
    /// are then ignored.
    /// </summary>
    public enum Mode { Address, Mailbox, Door }

    public bool Debugging;
    public string MUSING_KEY = "";
    private const string PLAYER_TAG = "Player";
    public float CooldownSeconds = 1f;
    private float currentCooldown = default;

    /// <summary>
    /// How do you want to reference what address this collider/trigger belongs to? 
    /// + Use Address to manually enter an address.
    /// Use Mailbox to reference a mailbox. 
    /// Use Door to reference a door.
    /// </summary>
    [Tooltip("How do you want to reference what address this collider/trigger belongs to? \n + Use Address to manually enter an address.\nUse Mailbox to reference a mailbox. \nUse Door to reference a door.")]
    public Mode ReferenceMode = default;

    public Address Address = default;

    public Mailbox Mailbox = default;
    public InteractableDoorbell Door = default;

    #region Getters and Helpers
    private bool IsAddressMode => ReferenceMode == Mode.Address;
    private bool IsMailboxMode => ReferenceMode == Mode.Mailbox;
    private bool IsDoorMode => ReferenceMode == Mode.Door;

    /// <summary>
    /// Cached on first use; stays null if every collider on this object is a trigger, and the
    /// enable/disable calls below are then skipped.
    /// </summary>
    private Collider _collider;
    // The nonTrigger filter was in case you had multiple colliders, it just filters to use the original.
    private Collider Collider
    {
        get
        {
            if (_collider == null)
            {
                Collider[] breakOutCollidersArray = GetComponents<Collider>();

                if (breakOutCollidersArray != null)
                {
                    // Takes the first non-trigger collider, so a separate trigger on the same
                    // object is never switched off by this script.
                    _collider = breakOutCollidersArray.FirstOrDefault(x => x.isTrigger == false);
                }
            }

            return _collider;
        }
    }

    // This prevents the Initialized Dialogue from popping off when the player walks in a door step, wrong mail equipped, goes back to truck, walks back in and it immediately pops off again.
    private bool allowPlayingMusing = true;


    // This is the address/parcel this script will check against.
    private Address CurrentAddress
    {
        get
        {
            // Falls back to the manual Address field when the chosen Door or Mailbox reference is
            // null, whatever the mode.
            if (IsDoorMode && Door != null)
            {
                return Door.Address;
            }
            else if (IsMailboxMode && Mailbox != null)
            {
                return Mailbox.Address;
            }
            return Address;
        }
    }
    #endregion

    private void OnTriggerEnter(Collider other)
    {
        UpdateOnCollision(other.gameObject);
    }

    private void OnTriggerExit(Collider other)
    {
        // Re-enables the collider that was switched off on entry, so each new visit is judged
        // again.
        if (Collider != null) Collider.enabled = true;
    }

    /// <summary>
    /// Only packages count; letters for the same address never mark the carrier as holding the
    /// right mail.
    /// </summary>
    private bool HasMailForAddressEquipped(Address address)
    {
        for (int i = 0; i < PlayerManager.Instance.DeliveryData.MailInventory.Count; i++)
        {
            if (PlayerManager.Instance.DeliveryData.MailInventory[i].Address == address)
            {
                if (PlayerManager.Instance.DeliveryData.MailInventory[i].IsPackage == true)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool HasMailForAddressBeenDelivered(Address address)
    {
        for (int i = 0; i < PlayerManager.Instance.DeliveryData.MailDelivered.Count; i++)
        {
            if (PlayerManager.Instance.DeliveryData.MailDelivered[i].Address == address)
            {
                if (PlayerManager.Instance.DeliveryData.MailDelivered[i].IsPackage == true)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool HasMailForThisAddressStored(Address address)
    {
        for (int i = 0; i < PlayerManager.Instance.DeliveryData.MailInTruck.Count; i++)
        {
            if (PlayerManager.Instance.DeliveryData.MailInTruck[i].Address == address)
            {
                if (PlayerManager.Instance.DeliveryData.MailInTruck[i].IsPackage == true)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private bool AddressHasMailToday(Address address)
    {
        for (int i = 0; i < PlayerManager.Instance.DeliveryData.Deliveries.Count; i++)
        {
            Mail mail = PlayerManager.Instance.DeliveryData.Deliveries[i];

            if (mail.IsPackage == true)
            {
                if (mail.Address == address)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True when the hands are empty but a package for this address is still in the truck.
    /// </summary>
    private bool HasPackageNotCarrying => PlayerManager.Instance.IsHoldingPackage == false && HasMailForThisAddressStored(CurrentAddress);
    /// <summary>
    /// True when a package is held but none of the packages in the mail inventory belong to this
    /// address.
    /// </summary>
    private bool IsCarryingWrongMail => PlayerManager.Instance.IsHoldingPackage && HasMailForAddressEquipped(CurrentAddress) == false;
    private bool WasMailDelivered => HasMailForAddressBeenDelivered(CurrentAddress);


    // Plays the musing when the player arrives with the wrong package or without the package for this address that is still in the truck.
    private void UpdateOnCollision(GameObject obj)
    {
        // Blocks repeat musings until Update has counted CooldownSeconds since the last one.
        if (allowPlayingMusing == false)
        {
            return;
        }

        if (obj.CompareTag(PLAYER_TAG) == false)
        {
            return;
        }

        // No package today or already delivered means nothing to say, so the collider is switched
        // off for this visit.
        if (AddressHasMailToday(CurrentAddress) == false)
        {
            if (Collider != null) Collider.enabled = false;
            return;
        }

        if (WasMailDelivered == true)
        {
            if (Collider != null) Collider.enabled = false;
            return;
        }

        // Right package in hand, or no package for this address left in the truck: nothing to warn
        // about.
        if (IsCarryingWrongMail == false && HasPackageNotCarrying == false)
        {
            if (Collider != null) Collider.enabled = false;
            return;
        }

        if (Collider != null) Collider.enabled = true;
        PlayMusing();
        allowPlayingMusing = false;
        // Restarts the cooldown count; Update sets allowPlayingMusing back to true once it reaches
        // CooldownSeconds.
        currentCooldown = 0;
    }

    private void PlayMusing()
    {
        // Passes the held package's address, or null when nothing is held, so the musing can name
        // the wrong parcel.
        CustomDialogueManager.StartMusing(MUSING_KEY, PlayerManager.Instance.PackageHeld?.Address);

        if (Debugging) 
        {
            Debug.Log("StartMusing: " + MUSING_KEY + " for address: " + PlayerManager.Instance.PackageHeld?.Address);
        }
    }

    private void Update()
    {
        // Once the cooldown has passed, the musing is allowed to play again.
        if (allowPlayingMusing == false)
        {
            // With CooldownSeconds at 1, musings are at least about one second apart, counted in
            // frame time.
            if (currentCooldown < CooldownSeconds)
            {
                currentCooldown += Time.deltaTime;
                return;
            }

            allowPlayingMusing = true;
        }
    }
}
