/*
 * Tracks which street the player is on. When enabled it can derive a Street value from the scene
 * name. EnterTrigger writes that street into PlayerManager.Instance.LastStreet, and ExitTrigger
 * writes the fallback street there instead.
 */
using System;
using Lanmevia;
using UnityEngine;


    public class AddressBuilder : MonoBehaviour
    {
        public Street Street = global::Street.Lake_Road;

        [Tooltip(
            "Should this component fetch a street name based on the game object name? Set to false if you want to assign te street yourself.")]
        public bool StreetNameFromObjectName = true;

        public Street DefaultFallbackStreet = global::Street.Main_Street;
        
        void OnEnable()
        {
            // The regex puts an underscore before each capital that is not at a word start, so a
            // cleaned name LakeRoad becomes Lake_Road, which matches the enum member's spelling.
            if (StreetNameFromObjectName)
            {
                //Add _ before captial letters, except first one
                var cleanedSceneName = System.Text.RegularExpressions.Regex.Replace(
                    gameObject.scene.name.
                        CleanSceneName("_" + Campaign.Classic.Description(), "_" + Campaign.SeasonsGreetings.Description()),
                    "(\\B[A-Z])", "_$1");

                try
                {
                    // Enum.Parse throws ArgumentException when no member matches; the catch logs
                    // it, and Street keeps its inspector value.
                    Street street = (Street) Enum.Parse(typeof(Street), cleanedSceneName);
                    this.Street = street;
                }
                catch (ArgumentException ae)
                {
                    Debug.LogError("!!! AddressBuilder failed to parse Street for scene name. -> " + ae);
                }
            }
        }

        public void EnterTrigger()
        {
            PlayerManager.Instance.LastStreet = Street;
        }

        public void ExitTrigger()
        {
            PlayerManager.Instance.LastStreet = DefaultFallbackStreet;
        }
    }
