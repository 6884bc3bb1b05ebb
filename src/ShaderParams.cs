/*
 * Groups shader property names as string constants, so callers can write
 * ShaderParams.Skybox.colorTop and similar instead of literals. The outer type derives from
 * ScriptableObject but holds no data.
 */
using UnityEngine;

public class ShaderParams : ScriptableObject
{
    public class Skybox
    {
        public const string colorTop = "_SkyColorTop";
        public const string colorBottom = "_SkyColorBottom";
        public const string colorScattering = "_SkyColorScattering";
        public const string cloudAmbient = "_CloudAmbientColor";

        public const string sunDiskColor = "_SunDiskColor";
        public const string starsBrightness = "_StarsBrightness";
    }
    public class ColorGrading
    {
        public const string blendParams = "_BlendParams";
    }
}
