/*
 * NPC states; Idle is 0, the default, and InConversation is 4.
 */
using System;
using PixelCrushers.DialogueSystem;
using PixelCrushers.DialogueSystem.SequencerCommands;
using UnityEngine;
using Random = UnityEngine.Random;

public enum NewNPCState
{
    Idle,
    OnWalkPoint,
    Walking,
    PlayerCloseBy,
    InConversation
}
