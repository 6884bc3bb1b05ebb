/*
 * Shared enums for weather, trigger events, update timing, road signs, junction turns and street
 * names, plus string constants in LakeAddressableExtensions. Several enums carry Description
 * attributes with display text that differs from the member name, such as "Heavy Rain" for
 * HeavyRain. Values are mostly implicit, so each member's integer depends on its position in the
 * list.
 */
using System;
using System.ComponentModel;
using UnityEngine;

[Serializable]
public enum WeatherType
{
    [Description("Sunny")]
    Sunny,

    [Description("Cloudy")]
    Cloudy,

    [Description("Overcast")]
    Overcast,

    [Description("Drizzle")]
    Drizzle,

    [Description("Rainy")]
    Rainy,

    [Description("Heavy Rain")]
    HeavyRain,

    [Description("Storm")]
    Storm,

    [Description("Thunderstorm")]
    Thunderstorm,

    /// <summary>
    /// None is last, so its value is 8 and a default WeatherType is Sunny, not None.
    /// </summary>
    None
}


/// <summary>
/// Which trigger events count: enter and exit, enter only, or exit only.
/// </summary>
public enum TriggerBehaviour
{
    EnterExit,
    Enter,
    Exit
}

/// <summary>
/// Names Unity's Update, FixedUpdate and LateUpdate loops, plus ManualUpdate for updates outside
/// them.
/// </summary>
public enum UpdateMode
{
    Update,
    FixedUpdate,
    LateUpdate,
    ManualUpdate
}

/// <summary>
/// Different Types of sign the player can see in the world (roadsign, sign at the front of the bus stop to indicate the speed limit
/// </summary>
public enum RoadSign
{
    /// <summary>
    /// Stop_Sign is 0; each speed sign's value equals its km limit, so casting KM_50 to int gives
    /// 50.
    /// </summary>
    Stop_Sign,
    KM_10 = 10,
    KM_20 = 20,
    KM_30 = 30,
    KM_50 = 50,
    KM_60 = 60,
    KM_80 = 80,
    KM_90 = 90,
    KM_100 = 100,
    KM_120 = 120,
}

/// <summary>
/// Types of junctions
/// </summary>
public enum JunctionDirection
{
    /// <summary>
    /// NONE is last (4), so a default JunctionDirection is RIGHT.
    /// </summary>
    RIGHT,
    LEFT,
    STRAIGHT_ON,
    U_TURN,
    NONE
}

/// <summary>
/// Each Description is the short display form, e.g. First_Street shows as "1st St".
/// </summary>
public enum Street
{
    [Description("1st St")]
    First_Street,

    [Description("2nd St")]
    Second_Street,

    [Description("3rd St")]
    Third_Street,

    [Description("4th St")]
    Fourth_Street,

    [Description("5th St")]
    Fifth_Street,

    [Description("6th St")]
    Sixth_Street,

    [Description("Aspen St")]
    Aspen_Street,

    [Description("Bear Creek")]
    Bear_Creek,

    [Description("Blueberry Dr")]
    Blueberry_Drive,

    [Description("Cedar Circle")]
    Cedar_Circle,

    [Description("Fir St")]
    Fir_Street,

    [Description("High St")]
    High_Street,

    [Description("Jackson St")]
    Jackson_Street,

    [Description("Lake Rd")]
    Lake_Road,

    [Description("Lake Road Gas Station")]
    Lake_Road_Gas_Station,

    [Description("Lake Shore")]
    Lake_Shore,

    [Description("Lakeview Blvd")]
    Lakeview_Blvd,

    [Description("Main St")]
    Main_Street,

    [Description("Milkwood Ln")]
    Milkwood_Lane,

    [Description("New St")]
    New_Street,

    [Description("Oak Dr")]
    Oak_Drive,

    [Description("Oak St")]
    Oak_Street,

    [Description("Pine St")]
    Pine_Street,

    [Description("Pine Way")]
    Pine_Way,

    [Description("River St")]
    River_Street,

    [Description("Valley St")]
    Valley_Street,

    [Description("View St")]
    View_Street,

    [Description("Vine St")]
    Vine_Street,

    [Description("Vintage St")]
    Vintage_Street,

    [Description("Walnut Dr")]
    Walnut_Drive,

    [Description("W 1st St")]
    W_First_Street,

    [Description("E 1st St")]
    E_First_Street,

    [Description("W 2nd St")]
    W_Second_Street,

    [Description("E 2nd St")]
    E_Second_Street,

    [Description("W 3rd St")]
    W_Third_Street,

    [Description("E 3rd St")]
    E_Third_Street,

    [Description("W 4th St")]
    W_Fourth_Street,

    [Description("E 4th St")]
    E_Fourth_Street,

    [Description("W 5th St")]
    W_Fifth_Street,

    [Description("E 5th St")]
    E_Fifth_Street,

    [Description("W 6th St")]
    W_Sixth_Street,

    [Description("E 6th St")]
    E_Sixth_Street,

    [Description("W Lakeview Blvd")]
    W_Lakeview_Blvd,

    [Description("E Lakeview Blvd")]
    E_Lakeview_Blvd,

    [Description("Campground")]
    Campground,

    [Description("Reynolds Farm")]
    Reynolds_Farm,

    [Description("Heron Circle")]
    Heron_Circle,

    [Description("Sparrow Park")]
    Sparrow_Park,

    [Description("Raven Way")]
    Raven_Way,

    [Description("Willow Rd")]
    Willow_Road,

    [Description("W Lake Rd")]
    W_Lake_Road,

    [Description("E Lake Rd")]
    E_Lake_Road,

    /// <summary>
    /// None is not last: it is 52, and the default Street is First_Street (0).
    /// </summary>
    [Description("")]
    None,

    /// <summary>
    /// Follows None, so its value is 53; inserting members earlier would shift both.
    /// </summary>
    [Description("Old Logging Road")]
    Old_Loggin_Road
}

/// <summary>
/// Holds campaign shorthands equal to the Campaign enum's Description values, plus label names for
/// button images and for Xbox and Playstation.
/// </summary>
public static class LakeAddressableExtensions
{
    public const string CLASSIC_SHORTHAND = "classic";
    public const string SEASONS_GREETINGS_SHORTHAND = "segr";

    public const string LABEL_BUTTON_IMAGES = "ButtonImages";
    public const string LABEL_XBOX = "Xbox";
    public const string LABEL_PLAYSTATION = "Playstation";
}
