/*
 * Gives a car a random colour from a preset and switches its brake look, writing shader values
 * through a MaterialPropertyBlock on each renderer.
 */
using UnityEngine;

public class CarAppearance : MonoBehaviour
{
    public ColorPresets colorPreset;

    [Space]
    [Tooltip("The first item in the list should represent the car body (or at least the largest feature)")]
    public Renderer[] surfaces;

    // headlights
    public Atmos.ControllableLight light;

    /// <summary>
    /// Property IDs are looked up once per instance instead of by name each call.
    /// </summary>
    readonly int _Color = Shader.PropertyToID("_Color");
    readonly int _SnowOn = Shader.PropertyToID("_SnowOn");

    MaterialPropertyBlock props;

    void Awake()
    {
        ApplyRandomColor();
    }

    [ContextMenu("Randomize color")]
    public void ApplyRandomColor()
    {
        // Without a preset, the renderers are left unchanged.
        if (!colorPreset)
        {
            return;
        }
        if (props == null)
        {
            props = new MaterialPropertyBlock();
        }
        Color color = colorPreset.colors[Random.Range(0, colorPreset.colors.Length)];
        for (int i = 0; i < surfaces.Length; i++)
        {
            // Reading the existing block first keeps other values already set; every surface gets
            // the same colour.
            surfaces[i].GetPropertyBlock(props);
            props.SetColor(_Color, color);
            // Snow is switched on only for objects marked static.
            props.SetFloat(_SnowOn, gameObject.isStatic ? 1 : 0);
            surfaces[i].SetPropertyBlock(props);
        }
    }

    public void SetBrake(bool state)
    {
        if (props == null)
        {
            props = new MaterialPropertyBlock();
        }
        for (int i = 0; i < surfaces.Length; i++)
        {
            surfaces[i].GetPropertyBlock(props);
            // Looked up by name on each call, unlike the cached IDs above.
            props.SetFloat("_Braking", state ? 1 : 0);
            surfaces[i].SetPropertyBlock(props);
        }
    }
}
