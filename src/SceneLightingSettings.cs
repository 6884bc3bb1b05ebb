/*
 * A ScriptableObject asset that holds a scene's ambient mode, skybox, reflection source and fog
 * choices, plus a static Instance field.
 */
using UnityEngine;
using UnityEngine.Rendering;


public class SceneLightingSettings : ScriptableObject
{
    public AmbientMode ambientMode = AmbientMode.Flat;
    public Material skybox;
    public UnityEngine.Rendering.DefaultReflectionMode reflectionMode = DefaultReflectionMode.Custom;
    public Cubemap customReflectionCubemap;
    public FogMode fogMode = FogMode.Linear;
    public bool enableFog = false;
    public static SceneLightingSettings Instance;
}
