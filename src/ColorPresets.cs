/*
 * Asset holding a list of colors, created from the Shader/Color Preset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New color presets", menuName = "Shader/Color Preset")]
public class ColorPresets : ScriptableObject
{
    public Color[] colors;
}
