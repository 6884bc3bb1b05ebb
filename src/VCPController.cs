/*
 * Sets global FMOD Studio parameters. An instance writes the parameter chosen in Parameter with
 * one value when enabled and another when disabled, and each write has its own flag. Static
 * helpers set fixed outside, intro, menu and ambience parameters from anywhere. Enable and Disable
 * can also be called directly to write either value without toggling the object.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using static FMODExtensions;

public class VCPController : MonoBehaviour
{
    public const int VALUE_ON_ENABLE = 1;
    public const int VALUE_ON_DISABLE = 0;

    [ParamRef]
    public string Parameter;
    /// <summary>
    /// Starts at VALUE_ON_ENABLE (1); ValueOnDisable starts at 0 because ints default to 0, which
    /// matches VALUE_ON_DISABLE.
    /// </summary>
    public int ValueOnEnable = VALUE_ON_ENABLE;
    [Tooltip("Should this script set the parameter to given value when the object is disabled?")]
    public bool SetOnEnable = true;
    public int ValueOnDisable;
    [Tooltip("Should this script reset the parameter to given value when the object is disabled?")]
    public bool ResetOnDisable = true;

    #region VCP Helper static methods for indoor / outisde / menu / ambience control

    const string ParameterOutside = "parameter:/VCP_Outside";
    const string ParameterMenu = "parameter:/VCP_Menu";
    const string ParameterAmbience = "parameter:/VCP_Ambience";
    const string ParameterOutsideIntro = "parameter:/VCP_Outside_02";

    /// <summary>
    /// Gated by SetOnEnable; the value goes to the Studio system as a global parameter, not to any
    /// single event instance.
    /// </summary>
    private void OnEnable()
    {
        if (SetOnEnable) { Enable(); }
    }

    public void Enable()
    {
        RuntimeManager.StudioSystem.setParameterByName(Parameter, ValueOnEnable);
    }
    public void Disable()
    {
        RuntimeManager.StudioSystem.setParameterByName(Parameter, ValueOnDisable);
    }

    private void OnDisable()
    {
        if (ResetOnDisable) { Disable(); }
    }

    /// <summary>
    /// Runs ResetIntro, so both outside parameters go to 0 and IsInside is cleared.
    /// </summary>
    public void SetOutsideEnabledInstanced()
    {
        ResetIntro();
    }

    /// <summary>
    /// Both outside parameters end at 0, and the shared AudioControllerFMOD.IsInside flag is set to
    /// false.
    /// </summary>
    public static void ResetIntro()
    {
        SetOutsideIntroDisabled();
        SetOutsideDisabled();
        AudioControllerFMOD.IsInside = false;
    }

    public static void SetOutsideEnabled()
    {
        RuntimeManager.StudioSystem.setParameterByName(ParameterOutside, 1f, false);
    }

    public static void SetOutsideDisabled()
    {
        RuntimeManager.StudioSystem.setParameterByName(ParameterOutside, 0f, false);
    }

    public static void SetMenuEnabled()
    {
        RuntimeManager.StudioSystem.setParameterByName(ParameterMenu, 1f);
    }

    public static void SetMenuDisabled()
    {
        RuntimeManager.StudioSystem.setParameterByName(ParameterMenu, 0f);
    }

    /// <summary>
    /// The mapping is inverted: this helper writes 1 to the ambience parameter, and EnableAmbience
    /// writes 0.
    /// </summary>
    public static void DisableAmbience()
    {
        RuntimeManager.StudioSystem.setParameterByName(ParameterAmbience, 1f);
    }

    public static void EnableAmbience()
    {
        RuntimeManager.StudioSystem.setParameterByName(ParameterAmbience, 0f);
    }

    public static void SetOutsideIntroEnabled()
    {
        RuntimeManager.StudioSystem.setParameterByName(ParameterOutsideIntro, 1f);
    }

    public static void SetOutsideIntroDisabled()
    {
        RuntimeManager.StudioSystem.setParameterByName(ParameterOutsideIntro, 0f);
    }
    #endregion
}
