/*
 * Describes one piece of mail: its target Address, a delivery flag, a MailType, a bag id and a
 * GUID. IsItem and IsPackage classify types by ranges of the enum's numeric values. The
 * constructor that takes a type uses IsPackage to decide whether to keep the bag id. Equality
 * compares address and GUID, while ordering compares the address only.
 */
using System;
using Lanmevia;

[Serializable]
public class Mail: IComparable
{
    public enum MailType
    {
        /// <summary>
        /// Only the first four members have explicit values; the rest continue from 5, so
        /// EnvelopeSmall_1 is 5 and ParcelPieBox is 44. IsPackage depends on these ranges, and ids
        /// parsed as integers are cast straight to this enum, so inserting a member shifts the
        /// meaning of every later value.
        /// </summary>
        DefaultLetter = 1,
        SmallParcel = 2,
        MediumParcel = 3,
        LargeParcel = 4,
        EnvelopeSmall_1,
        EnvelopeSmall_2,
        EnvelopeMedium_1,
        EnvelopeMedium_2,
        EnvelopeLarge_1,
        EnvelopeLarge_2,
        EnvelopeLarge_3,
        Postcard_1,
        Postcard_2,
        Postcard_3,
        Postcard_4,
        Postcard_5,
        ParcelSmall_1,
        ParcelSmall_2,
        ParcelSmall_3,
        ParcelMedium_1,
        ParcelMedium_2,
        ParcelMedium_3,
        ParcelLarge_1,
        ParcelLarge_2,
        ParcelLarge_3,
        ParcelXLarge,
        ParcelKeyboard,
        ParcelLPs,
        ParcelViolin,
        ParcelWine,
        ItemCatBoxMortimer,
        EnvelopeXLarge_1,
        EnvelopeXLarge_2,
        EnvelopeXLarge_3,
        EnvelopeStack_1,
        EnvelopeStack_2,
        EnvelopeStack_3,
        EnvelopeStack_4,
        EnvelopeStack_5,
        ItemMovieBox,
        ParcelBear,
        ParcelChainsaw,
        ParcelYellow,
        ParcelPieBox
    }
    public Mail()
    {
        // House number -1 marks an address that no real house uses.
        this.Address = new Address(-1, Street.Aspen_Street);
    }

    public Mail(Address address)
    {
        this.Address = address;
    }

    public Address Address;
    public bool IsDelivered;

    public bool IsItem
    {
        get
        {
            return Type == MailType.ItemCatBoxMortimer || Type == MailType.ItemMovieBox;
        }
    }

    public bool IsPackage
    {
        get
        {
            // A type counts as a package if it is an item, or a value from 2 to 4, or
            // ParcelSmall_1 through ItemCatBoxMortimer (17 to 31), or ParcelBear through
            // ParcelPieBox (41 to 44). For example, ParcelWine (30) is a package, while
            // EnvelopeStack_2 (36) and Postcard_3 (14) are not.
            return this.IsItem || (Type != MailType.DefaultLetter && Type != MailType.ItemMovieBox && (Type < MailType.EnvelopeSmall_1 || (Type > MailType.Postcard_5 && Type < MailType.EnvelopeXLarge_1))) || Type >= MailType.ParcelBear && Type <= MailType.ParcelPieBox;
        }
    }

    public int BagID = -1; // If Mail is an envelope, it is also possible to send multiple mails in 1 envelope.
    public int GUID = -1; // Reserved for getting a guid from Articy:Draft.
	public MailType Type = MailType.EnvelopeSmall_1;

    public Mail(Address address, MailType type = MailType.EnvelopeLarge_1, int id = 0)
    {
        this.Address = address;
        this.Type = type;

        // A package never belongs to a bag, so the id is discarded. For example, SmallParcel gets
        // BagID -1, while DefaultLetter with id 3 keeps 3.
        if (IsPackage)
        {
            BagID = -1;
        }
        else
        {
            BagID = id;
        }
    }

    /// <summary>
    /// This constructor sets BagID directly, with no package check.
    /// </summary>
    public Mail(Address address, bool isDelivered, MailType type, int bagID):this(address)
    {
        this.IsDelivered = isDelivered;
        this.Type = type;
        this.BagID = bagID;
    }

    public int CompareTo(object obj)
    {
        if (obj == null) { return 1; }
        Mail addr = obj as Mail;
        if (addr != null)
        {
            // Orders by street and then by house number. Type, GUID and delivery state are
            // ignored, so two different mails to the same house compare as 0.
            if (this.Address.Street.CompareTo(addr.Address.Street) == 0)
            {
                return this.Address.Number.CompareTo(addr.Address.Number);
            }
            else
            {
                return this.Address.Street.CompareTo(addr.Address.Street);
            }
        }
        else
        {
            throw new ArgumentException("Object is not of type mail");
        }
    }


    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }
        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        Mail addr = obj as Mail;
        bool result = false;
        // When both mails have addresses, street, number and GUID must all match; otherwise only
        // the GUIDs are compared. Type, BagID and IsDelivered never affect equality.
        if (addr.Address != null && Address != null)
            result = addr.Address.Street == Address.Street &&
                     addr.Address.Number == Address.Number && addr.GUID == this.GUID;
        else result = addr.GUID == GUID;
        return result;
    }

    public override int GetHashCode()
    {
        var hashCode = -538385734;
        // EqualityComparer<Address>.Default returns 0 for a null Address instead of throwing.
        hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<Address>.Default.GetHashCode(Address);
        hashCode = hashCode * -1521134295 + IsDelivered.GetHashCode();
        hashCode = hashCode * -1521134295 + BagID.GetHashCode();
        hashCode = hashCode * -1521134295 + GUID.GetHashCode();
        hashCode = hashCode * -1521134295 + Type.GetHashCode();
        hashCode = hashCode * -1521134295 + IsPackage.GetHashCode();
        return hashCode;
    }

    public static bool operator ==(Mail a1, Mail a2)
    {
        if (object.ReferenceEquals(a1, a2))
        {
            return true;
        }

        // The object casts make these reference null checks, so they do not call this operator
        // again.
        if ((object)a1 == null)
        {
            return false;
        }

        if ((object)a2 == null)
        {
            return false;
        }

        return a1.Equals(a2);
    }

    public static bool operator !=(Mail a1, Mail a2)
    {
        return !(a1 == a2);
    }
}
