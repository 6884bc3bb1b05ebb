/*
 * Declares a class with no fields, methods or state.
 */
using Lanmevia;
using UnityEngine;

using UnityEngine.SceneManagement;
using PixelCrushers.DialogueSystem;

using PixelCrushers;

public class SonySaveDataUnmount
{
}
