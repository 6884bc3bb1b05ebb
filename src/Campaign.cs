/*
 * Campaigns whose Description shorthands equal the constants in LakeAddressableExtensions.
 */
using System.ComponentModel;
public enum Campaign
{
    [Description("classic")]    Classic,
    [Description("segr")]       SeasonsGreetings
}
