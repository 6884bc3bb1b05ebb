/*
 * Holds fixed data for endless mode: a list of addresses, each paired with a weight, and two pools
 * of mail types. GetRandomLetterType and GetRandomParcelType each draw one type uniformly from
 * their pool with UnityEngine.Random, so their results follow Unity's global random state. Inside
 * this class the address weights are only stored, never read.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Its members are all static; nothing here needs an instance.
/// </summary>
public class EndlessModeAddresses {

	/// <summary>
	/// The list holds 79 entries: 73 weigh 1, and the six on Raven_Way and Willow_Road weigh .1.
	/// Each of those six has a tenth of a normal entry's weight, and together they add 0.6 to a
	/// total of 73.6. The list is public, static and mutable, so a change made at run time is seen
	/// by every reader.
	/// </summary>
	public static List<WeightedAddress> Addresses = new List<WeightedAddress>()
    {
        new WeightedAddress(new Address(103, Street.E_First_Street), 1),
        new WeightedAddress(new Address(104, Street.E_First_Street), 1),
        new WeightedAddress(new Address(105, Street.E_Second_Street), 1),
        new WeightedAddress(new Address(107, Street.E_Second_Street), 1),
        new WeightedAddress(new Address(108, Street.E_Second_Street), 1),
        new WeightedAddress(new Address(103, Street.E_Third_Street), 1),
        new WeightedAddress(new Address(104, Street.E_Third_Street), 1),
        new WeightedAddress(new Address(103, Street.E_Fourth_Street), 1),
        new WeightedAddress(new Address(105, Street.E_Fourth_Street), 1),
        new WeightedAddress(new Address(106, Street.E_Fourth_Street), 1),
        new WeightedAddress(new Address(400, Street.E_Lakeview_Blvd), 1),
        new WeightedAddress(new Address(201, Street.Heron_Circle), 1),
        new WeightedAddress(new Address(203, Street.Heron_Circle), 1),
        new WeightedAddress(new Address(205, Street.Heron_Circle), 1),
        new WeightedAddress(new Address(207, Street.Heron_Circle), 1),
        new WeightedAddress(new Address(209, Street.Heron_Circle), 1),
        new WeightedAddress(new Address(103, Street.High_Street), 1),
        new WeightedAddress(new Address(105, Street.High_Street), 1),
        new WeightedAddress(new Address(104, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(105, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(106, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(200, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(201, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(202, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(203, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(204, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(205, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(207, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(300, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(301, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(302, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(303, Street.Jackson_Street), 1),
        new WeightedAddress(new Address(102, Street.Lake_Road), 1),
        new WeightedAddress(new Address(104, Street.Lake_Road), 1),
        new WeightedAddress(new Address(200, Street.Lake_Road), 1),
        new WeightedAddress(new Address(202, Street.Lake_Road), 1),
        new WeightedAddress(new Address(204, Street.Lake_Road), 1),
        new WeightedAddress(new Address(103, Street.Main_Street), 1),
        new WeightedAddress(new Address(400, Street.Main_Street), 1),
        new WeightedAddress(new Address(401, Street.Main_Street), 1),
        new WeightedAddress(new Address(402, Street.Main_Street), 1),
        new WeightedAddress(new Address(403, Street.Main_Street), 1),
        new WeightedAddress(new Address(405, Street.Main_Street), 1),
        new WeightedAddress(new Address(100, Street.New_Street), 1),
        new WeightedAddress(new Address(102, Street.New_Street), 1),
        new WeightedAddress(new Address(102, Street.Pine_Street), 1),
        new WeightedAddress(new Address(104, Street.Pine_Street), 1),
        new WeightedAddress(new Address(402, Street.Pine_Street), 1),
        new WeightedAddress(new Address(403, Street.Pine_Street), 1),
        new WeightedAddress(new Address(404, Street.Pine_Street), 1),
        new WeightedAddress(new Address(405, Street.Pine_Street), 1),
        new WeightedAddress(new Address(406, Street.Pine_Street), 1),
        new WeightedAddress(new Address(113, Street.Raven_Way), .1),
        new WeightedAddress(new Address(139, Street.Raven_Way), .1),       
        new WeightedAddress(new Address(166, Street.Raven_Way), .1),
        new WeightedAddress(new Address(102, Street.Vintage_Street), 1),
        new WeightedAddress(new Address(103, Street.Vintage_Street), 1),
        new WeightedAddress(new Address(101, Street.W_First_Street), 1),
        new WeightedAddress(new Address(103, Street.W_First_Street), 1),
        new WeightedAddress(new Address(105, Street.W_First_Street), 1),
        new WeightedAddress(new Address(107, Street.W_First_Street), 1),
        new WeightedAddress(new Address(102, Street.W_Second_Street), 1),
        new WeightedAddress(new Address(104, Street.W_Second_Street), 1),
        new WeightedAddress(new Address(105, Street.W_Second_Street), 1),
        new WeightedAddress(new Address(106, Street.W_Second_Street), 1),
        new WeightedAddress(new Address(108, Street.W_Second_Street), 1),
        new WeightedAddress(new Address(110, Street.W_Second_Street), 1),
        new WeightedAddress(new Address(101, Street.W_Third_Street), 1),
        new WeightedAddress(new Address(102, Street.W_Third_Street), 1),
        new WeightedAddress(new Address(103, Street.W_Third_Street), 1),
        new WeightedAddress(new Address(104, Street.W_Third_Street), 1),
        new WeightedAddress(new Address(106, Street.W_Third_Street), 1),
        new WeightedAddress(new Address(108, Street.W_Third_Street), 1),
        new WeightedAddress(new Address(105, Street.Walnut_Drive), 1),
        new WeightedAddress(new Address(201, Street.Walnut_Drive), 1),
        new WeightedAddress(new Address(203, Street.Walnut_Drive), 1),
        new WeightedAddress(new Address(102, Street.Willow_Road), .1),
        new WeightedAddress(new Address(115, Street.Willow_Road), .1),
        new WeightedAddress(new Address(127, Street.Willow_Road), .1),
    };

    /// <summary>
    /// Random.Range with int arguments excludes its maximum, so the index runs from 0 to Length -
    /// 1. Each of the 21 letter types has a 1 in 21 chance.
    /// </summary>
    public static Mail.MailType GetRandomLetterType()
    {
        return MAILTYPES_RANDOM_LETTERS[Random.Range(0, MAILTYPES_RANDOM_LETTERS.Length)];
    }
    /// <summary>
    /// Same draw over the parcel pool: each of its 13 types has a 1 in 13 chance.
    /// </summary>
    public static Mail.MailType GetRandomParcelType()
    {
        return MAILTYPES_RANDOM_PARCELS[Random.Range(0, MAILTYPES_RANDOM_PARCELS.Length)];
    }

    /// <summary>
    /// These arrays are declared after the methods that read them. They are still filled before
    /// either method runs, because type initialization completes before any static member is used.
    /// </summary>
    private static readonly Mail.MailType[] MAILTYPES_RANDOM_LETTERS = new Mail.MailType[]
    {
        Mail.MailType.DefaultLetter,
        Mail.MailType.EnvelopeSmall_1,
        Mail.MailType.EnvelopeSmall_2,
        Mail.MailType.EnvelopeMedium_1,
        Mail.MailType.EnvelopeMedium_2,
        Mail.MailType.EnvelopeLarge_1,
        Mail.MailType.EnvelopeLarge_2,
        Mail.MailType.EnvelopeLarge_3,
        Mail.MailType.Postcard_1,
        Mail.MailType.Postcard_2,
        Mail.MailType.Postcard_3,
        Mail.MailType.Postcard_4,
        Mail.MailType.Postcard_5,
        Mail.MailType.EnvelopeXLarge_1,
        Mail.MailType.EnvelopeXLarge_2,
        Mail.MailType.EnvelopeXLarge_3,
        Mail.MailType.EnvelopeStack_1,
        Mail.MailType.EnvelopeStack_2,
        Mail.MailType.EnvelopeStack_3,
        Mail.MailType.EnvelopeStack_4,
        Mail.MailType.EnvelopeStack_5,
    };

    /// <summary>
    /// Pool for GetRandomParcelType. It holds the three unnumbered parcel sizes and the numbered
    /// variants, all with equal chance.
    /// </summary>
    private static readonly Mail.MailType[] MAILTYPES_RANDOM_PARCELS = new Mail.MailType[]
    {
        Mail.MailType.SmallParcel,
        Mail.MailType.MediumParcel,
        Mail.MailType.LargeParcel,
        Mail.MailType.ParcelSmall_1,
        Mail.MailType.ParcelSmall_2,
        Mail.MailType.ParcelSmall_3,
        Mail.MailType.ParcelMedium_1,
        Mail.MailType.ParcelMedium_2,
        Mail.MailType.ParcelMedium_3,
        Mail.MailType.ParcelLarge_1,
        Mail.MailType.ParcelLarge_2,
        Mail.MailType.ParcelLarge_3,
        Mail.MailType.ParcelXLarge,
    };

    /// <summary>
    /// Pairs an address with a relative weight.
    /// </summary>
    public class WeightedAddress {
        public Address Address { get; set; }
        public double Weight { get; set; }

        /// <summary>
        /// Stores both values as given, with no range check on weight.
        /// </summary>
        public WeightedAddress(Address address, double weight)
        {
            Address = address;
            Weight = weight;
        }
    }

}
