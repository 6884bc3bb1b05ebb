/*
 * Holds the inside and outside InteractableDoor for one interior; the constructor takes the inside
 * door first.
 */
using UnityEngine;

[System.Serializable]
public class DoorContent {
    public InteractableDoor outsideDoor;
    public InteractableDoor insideDoor;

    public DoorContent (InteractableDoor inside, InteractableDoor outside) {
        outsideDoor = outside;
        insideDoor = inside;
    }
}
