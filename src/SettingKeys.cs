/*
 * Holds the preference key strings shared by the settings code. Code refers to the constant names,
 * while the quoted strings are what gets stored. Renaming a string therefore orphans any value
 * already saved under the old key.
 */
using UnityEngine;

/// <summary>
/// Derives from MonoBehaviour but is only read through its const fields, which need no instance.
/// </summary>
public class SettingKeys : MonoBehaviour
{
	public const string ShowMinimap = "ShowMinimap";
	/// <summary>
	/// The constant's name differs from its stored key, so searches for the saved value must use
	/// "MapRotation".
	/// </summary>
	public const string RotateMinimap = "MapRotation";
	public const string CameraFollowPreferenceKey = "PlayerFollowCamera";
	public const string VehicleCameraFollowPreferenceKey = "VehicleFollowCamera";
	public const string MasterVolumeKey = "MasterVolume";
	public const string SoundEffectsVolumeKey = "SoundEffectsVolume";
	public const string MusicVolumeKey = "MusicVolume";
	public const string DialogueVolumeKey = "DialogueVolume";
	public const string GraphicsPresetKey = "GraphicsQualityPreset";
	/// <summary>
	/// The graphics keys use a separate upper-case naming pattern; the string is the stored name,
	/// whatever the constant is called.
	/// </summary>
	public const string AntiAliasingKey = "GRAPHICS_AA_METHOD";
	public const string TextureFilteringKey = "GRAPHICS_ANSIO";
	public const string AmbientOcclusionKey = "GRAPHICS_ENABLE_AO";
	public const string MotionBlurKey = "GRAPHICS_ENABLE_MOTIONBLUR";
	public const string BloomKey = "GRAPHICS_ENABLE_BLOOM";
	public const string SunshaftsKey = "GRAPHICS_ENABLE_SUNSHAFTS";
	public const string ShadowDistanceKey = "GRAPHICS_SHADOW_DISTANCE";
	public const string ShadowQualityKey = "GRAPHICS_SHADOW_QUALITY";
	public const string EnableContactShadowsKey = "GRAPHICS_ENABLE_CONTACT_SHADOWS";
	public const string ContactShadowQualityKey = "GRAPHICS_CONTACT_SHADOW_QUALITY";
	public const string TerrainQualityKey = "GRAPHICS_TERRAIN_QUALITY";
	public const string VegetationQualityKey = "GRAPHICS_VEGETATION_QUALITY";
	public const string LightQualityKey = "GRAPHICS_LIGHT_QUALITY";
	public const string EffectsQualityKey = "GRAPHICS_EFFECTS_QUALITY";
	public const string ShaderQualityKey = "GRAPHICS_SHADER_QUALITY";
	public const string WindowModeKey = "WindowMode";
	public const string ResolutionKey = "Resolution";
	public const string EnableVsync = "EnableVsync";
	public const string TargetFps = "TargetFps";
	public const string RefreshRate = "RefreshRate";
	public const string CameraSensitivityMouse = "CameraSensitivityMouse";
	public const string CameraSensitivityDevice = "CameraSensitivityDevice";
	public const string InvertYAxis = "InvertYAxis";
	public const string InvertXAxis = "InvertXAxis";
	public const string BindingMap = "Bindings";
	/// <summary>
	/// Kept under a separate key from BindingMap, so the two binding sets are stored independently.
	/// </summary>
	public const string TempBindingMap = "TMP_Bindings";
	public const string LanguageKey = "Language";
	public const string SubtitleKey = "DisplaySubtitles";
	public const string SubtitleSizeKey = "SubtitleFontSize";
	public const string SubtitleFontKey = "SubtitleFont";
	/// <summary>
	/// InvalidOptionsResetter turns SkipDialogueButton off at start whenever both this and
	/// SkipDialogueButton are stored as 1.
	/// </summary>
	public const string ContinueButton = "ContinueButton";
	public const string SkipDialogueButton = "SkipDialogueButton";
}
