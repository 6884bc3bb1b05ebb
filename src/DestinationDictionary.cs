/*
 * Pairs a point set in the inspector with the NPC state to perform there, in the key-value form
 * used for destinations.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DestinationDictionary
{
    [SerializeField] private Transform point;

    [SerializeField] private NPCState action = NPCState.Walking;

    [HideInInspector]
    public KeyValuePair<Transform, NPCState> Destination => new KeyValuePair<Transform, NPCState>(point, action);
}
