/*
 * A named list of destinations; charactersUsingDestination is a runtime counter that is not
 * serialized.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DestinationRegion
{
    [SerializeField] private string Name = "New Destination Region";

    public List<DestinationDictionary> Destinations = new List<DestinationDictionary>();

    [System.NonSerialized] public int charactersUsingDestination = 0;
}
