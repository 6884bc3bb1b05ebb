using UnityEngine.Rendering.PostProcessing;

/// <summary>
/// Draws the LUT effect after the post-processing stack. Nothing is drawn on this engine, so the
/// frame passes through unchanged.
/// </summary>
public sealed class LUTRenderer : PostProcessEffectRenderer<LUT>
{
    public override void Render(PostProcessRenderContext context)
    {
    }
}
