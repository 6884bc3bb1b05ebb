using PixelCrushers;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// holds the refrences to the UI elements of the keybinding button
/// </summary>
[Serializable]
public class TMProImageCombo
{
    public TextMeshProUGUI text;
    public Image image;
    /// <summary>
    /// Stays null unless assigned in the inspector.
    /// </summary>
    public LocalizeUI textLocalizer = default;
}
