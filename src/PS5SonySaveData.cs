/*
 * Stores the latest component in a static field alongside static metadata and save-data strings
 * and a loaded flag.
 */
using UnityEngine;
using System.Xml.Serialization;
using Lanmevia;
using UnityEngine.Serialization;
public class PS5SonySaveData : MonoBehaviour {
    public static PS5SonySaveData singleton;
    private void Awake() {
        // Each Awake overwrites the reference, so the last instance to wake is kept.
        PS5SonySaveData.singleton = this;
    }

    public static string metaData = "";
    public static string saveData = "";
    public static bool loaded;
}
