/*
 * Pushes brick colors, two toggles and tiling from inspector fields into this object's
 * MeshRenderer through a MaterialPropertyBlock, so each renderer gets its own values without
 * creating a material instance. Start and OnValidate both call SetProperties, and
 * ExecuteInEditMode keeps inspector edits visible in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
[AddComponentMenu("Material/Brick Controller")]
public class BrickMaterialController : MonoBehaviour
{
    [Header("Colors")]
    public Color primaryColor = new Color(0.75f, 0.25f, 0.25f, 1f);
    public Color secondaryColor = new Color(0.68f, 0.3f, 0.3f, 1f);
    public Color mortarColor = Color.grey;

    [Header("Options")]
    public bool enableColorVariation = true;
    public bool oldBricks;
    public Vector4 tiling = new Vector4(1, 1, 0, 0);

    /// <summary>
    /// Property IDs are looked up once for the type and shared by all instances.
    /// </summary>
    static int _BrickColor1 = Shader.PropertyToID("_BrickColor1");
    static int _BrickColor2 = Shader.PropertyToID("_BrickColor2");
    static int _MortarColor = Shader.PropertyToID("_MortarColor");
    static int _ColorVariation = Shader.PropertyToID("_ColorVariation");
    static int _OldBricks = Shader.PropertyToID("_OldBricks");
    static int _Tiling = Shader.PropertyToID("_Tiling");

    MaterialPropertyBlock props;
    public MeshRenderer r;

    void Start()
    {
        SetProperties();
    }

    void OnValidate()
    {
        SetProperties();
    }

    void SetProperties()
    {
        if (!r)
        {
            r = GetComponent<MeshRenderer>();
        }

        if (props == null)
        {
            props = new MaterialPropertyBlock();
        }

        // Reading the current block first keeps any other per-renderer overrides that are already
        // set.
        r.GetPropertyBlock(props);
        props.SetColor(_BrickColor1, primaryColor);
        props.SetColor(_BrickColor2, secondaryColor);
        props.SetColor(_MortarColor, mortarColor);
        // Booleans are sent as the ints 1 or 0.
        props.SetInt(_ColorVariation, enableColorVariation?1:0);
        props.SetInt(_OldBricks, oldBricks ? 1 : 0);
        props.SetVector(_Tiling, tiling);
        r.SetPropertyBlock(props);
    }
}
