/*
 * Bakes four animation curves into a 64-texel linear half-float lookup texture, one curve per RGBA
 * channel, and returns it after Apply.
 */
using UnityEngine;

namespace Atmos
{
public class CurveLUT
{
  private const int resolution = 64;

  public static Texture2D Create(AnimationCurve curve1, AnimationCurve curve2, AnimationCurve curve3, AnimationCurve curve4, string path = null) 
  {
    var lut_tex = new Texture2D(resolution, 1, TextureFormat.RGBAHalf, false, true){name = "LUT"};
    lut_tex.anisoLevel = 0;
    lut_tex.filterMode = FilterMode.Bilinear;
    lut_tex.wrapMode = TextureWrapMode.Clamp;
    var couData = lut_tex;
    for (var i = 0; i < resolution; i++)
    {
      // t runs from 0 to 63/64 and never reaches 1; column 32 samples t = 0.5. A null curve
      // contributes 0 to its channel.
      var t = (float)i / resolution;
      var color = new Color(curve1?.Evaluate(t) ?? 0, curve2?.Evaluate(t) ?? 0, curve3?.Evaluate(t) ?? 0, curve4?.Evaluate(t) ?? 0);

      for (var j = 0; j < resolution; j++)
      {
        couData.SetPixel(i, j, color);
      }
    }
    couData.Apply();
    return couData;
  }
}
}
