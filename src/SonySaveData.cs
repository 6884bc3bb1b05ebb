using Lanmevia;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.SceneManagement;
using PixelCrushers.DialogueSystem;

using PixelCrushers;

/// <summary>
/// Holds the loaded save files, their meta data, photo data and global data.
/// </summary>
public class SonySaveData : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the last instance to wake replaces any earlier one.
    /// </summary>
    public static SonySaveData singleton;

    /// <summary>
    /// Static, so loaded data outlives scene changes and this component.
    /// </summary>
    public static List<string> files = new List<string>();
    public static Dictionary<string, string> metaDatas = new Dictionary<string, string>();
    public static Dictionary<string, string> saveDatas = new Dictionary<string, string>();
    public static Dictionary<string, byte[]> photoDatas = new Dictionary<string, byte[]>();
    public static byte[] globalData = null;
    /// <summary>
    /// True once the collections above have been filled.
    /// </summary>
    public static bool loaded = false;


    private void Awake()
    {
        // sets static instance
        singleton = this;
    }
}
