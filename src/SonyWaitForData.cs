/*
 * Declares a MonoBehaviour subclass with no fields or Unity messages.
 */
using Lanmevia;
using UnityEngine;

using UnityEngine.SceneManagement;
using PixelCrushers.DialogueSystem;

using PixelCrushers;


public class SonyWaitForData : MonoBehaviour
{
}
