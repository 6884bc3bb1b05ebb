/*
 * NPC activity states with Description display text. The two conversation states show as
 * "Conversation" and "Talking" rather than their member names, and Idle is 0, the default.
 */
using System.ComponentModel;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AI;

public enum NPCState
{
    [Description("Idle")]
    Idle,

    [Description("Walking")]
    Walking,

    [Description("Conversation")]
    Conversation_Listen,

    [Description("Talking")]
    Conversation_Talking,

    [Description("Running")]
    Running,

    [Description("Chopping")]
    Chopping,

    [Description("Driving")]
    Driving,

    [Description("Cleaning")]
    Cleaning,

    [Description("Checking")]
    Checking,

    [Description("LookOutLeaning")]
    LookOutLeaning,

    [Description("LookOutWide")]
    LookOutWide,

    [Description("CarTooling")]
    CarTooling,
}
