using Lanmevia;
using UnityEngine;

using UnityEngine.SceneManagement;
using PlayerManager = Lanmevia.Singleton<Lake.PlayerManager>;
using PixelCrushers.DialogueSystem;

using PixelCrushers;


/// <summary>
/// A component that holds no fields or methods.
/// </summary>
public class SonyWaitForData : MonoBehaviour
{
}
