using Lanmevia;
using UnityEngine;

using UnityEngine.SceneManagement;
using PlayerManager = Lanmevia.Singleton<Lake.PlayerManager>;
using PixelCrushers.DialogueSystem;

using PixelCrushers;

/// <summary>
/// Holds no members and is not a MonoBehaviour.
/// </summary>
public class SonySaveDataUnmount
{
}
