/*
 * Enums for interaction: conversation role, knock versus ring, doorbell outcome, and whether an
 * interactable is character, object or location.
 */
using Framework;
using PixelCrushers.DialogueSystem;
using UnityEngine;

public enum ConversationState
{
    None,
    Talking,
    Listening
}

public enum DoorBellActionType
{
    KnockOnDoor,
    RingDoorBell
}

public enum DoorBellAction
{
    None,
    Ring,
    Conversation,
    Deliver
}

public enum InteractableType
{
    interactableCharacter,
    interactableObject,
    interactableLocation
}
