/*
 * Tints renderers through MaterialPropertyBlocks, so objects sharing a material can each show
 * their own colour and snow flag. OnValidate and OnEnable reapply the values, and
 * PickRandomColorFromPreset chooses a preset colour before reapplying them.
 */
using UnityEngine;
using PixelCrushers;

[ExecuteAlways]
public class SetInstancedColor : MonoBehaviour
{
    public Color color = Color.white;
    public ColorPresets colorPreset;

    readonly int _Color = Shader.PropertyToID("_Color");
    readonly int _SnowOn = Shader.PropertyToID("_SnowOn");

    [HelpBox("Snow coverage is only enabled if the GameObject's static flag is enabled")]
    public MeshRenderer[] renderers;

    MaterialPropertyBlock props;

    void OnValidate()
    {
        if (renderers == null)
        {
            // The list is filled from children only when unset, so a hand-assigned list is kept.
            renderers = GetComponentsInChildren<MeshRenderer>();
        }

        SetColor();
    }

    public void PickRandomColorFromPreset()
    {
        if(colorPreset)
        {
            // Random.Range with int arguments excludes the upper bound, so any index from 0 to
            // Length - 1 can be picked.
            color = colorPreset.colors[Random.Range(0, colorPreset.colors.Length)];
            SetColor();
        }
    }

    void OnEnable()
    {
        SetColor();
    }

    private void SetColor()
    {
        if (renderers == null)
        {
            return;
        }

        props ??= new MaterialPropertyBlock();

        for (var i = 0; i < renderers.Length; ++i)
        {
            // Reading the current block first keeps any other properties already set on this
            // renderer.
            renderers[i].GetPropertyBlock(props);
            props.SetColor(_Color, color);
            // Snow is switched on only for static objects, passed to the shader as 1 or 0.
            props.SetFloat(_SnowOn, gameObject.isStatic ? 1 : 0);
            renderers[i].SetPropertyBlock(props);
        }
    }
}
