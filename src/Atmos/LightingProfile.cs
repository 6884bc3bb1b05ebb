/*
 * ScriptableObject profile for one time of day, adding sun, moon, sky, fog, color grading and
 * reflection settings to the name and blend window it gets from Profile.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Atmos
{
	public class LightingProfile : Profile
	{
		/// <summary>
		/// Read-only alias that returns skyBottomColor; it holds no separate value.
		/// </summary>
		public Color color {
			get {
				return skyBottomColor;
			}
		}

		[Header("Sun")]
		public float sunIntensity = 1f;
		/// <summary>
		/// Keeps values saved under the old field name sunColor when data loads.
		/// </summary>
		[UnityEngine.Serialization.FormerlySerializedAs("sunColor")]
		[ColorUsage(false, true)] public Color sunLightColor = Color.white;
		[ColorUsage(false, true)] public Color sunDiskColor = Color.white;

		[Header("Moon")]
		public float moonIntensity;
		public float moonIntensityMultiplier = 0.5f;
		[ColorUsage(false, true)] public Color moonLightColor = Color.white;

		[Header("Sky")]
		[ColorUsage(false, true)] public Color skyTopColor = Color.cyan;
		[ColorUsage(false, true)] public Color skyBottomColor = Color.white;
		[ColorUsage(false, true)] public Color skyScatteringColor = Color.white;
		[Range(1f, 64f)] public float scatteringFalloff = 6f;
		public Color ambientColor = Color.gray;
		public Color cloudAmbient = Color.white;

		[Range(0f, 10f)] public float starsBrightness = 3f;
		[Range(0f, 1f)] public float sunshaftFalloff = 0.5f;
		[Range(0f, 10f)] public float sunshaftLength = 10;

		[Header("Atmosphere")]
		[Range(0f, 1f)] public float fogDensity;
		[Range(0, 50f)] public float fogHeight;
		[Range(0, 1f)] public float fogHeightDensity;

		[Header("Color Grading")]
		public Texture2D LUT;
		/// <summary>
		/// Public but kept off the Inspector.
		/// </summary>
		[HideInInspector] public RenderTexture blendedLUT;

		[Header("World")]
		public Cubemap reflectionCubemap;
	}
}
