/*
 * Writes this object's plank color, weathering color, old-planks flag and tiling into its
 * MeshRenderer through a MaterialPropertyBlock. It does this on Start and on every inspector
 * change, so each object can look different while the renderers share one material.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
[AddComponentMenu("Material/Wood Controller")]
public class WoodMaterialController : MonoBehaviour {

    [Header("Colors")]
    public Color plankColor = new Color(0.75f, 0.25f, 0.25f, 1);
    public Color weatheringColor = new Color(0.67f, 0.46f,0.29f, 1);

    [Header("Options")]
    public bool oldPlanks;
    public Vector4 tiling = new Vector4(1, 1, 0, 0);


    /// <summary>
    /// Property IDs are looked up once per component, rather than by name on every write.
    /// </summary>
    int PlankColorID = Shader.PropertyToID("_PlankColor");
    int WeatheringColorID = Shader.PropertyToID("_WeatheringColor");
    int OldPlanksID = Shader.PropertyToID("_OldPlanks");
    int TilingID = Shader.PropertyToID("_Tiling");

    [SerializeField] private MaterialPropertyBlock props;
    [SerializeField] private MeshRenderer r;

    private void Start() {
        SetProperties();
    }


    private void OnValidate() {
        SetProperties();
    }

    private void SetProperties() {
        if(!r)
            r = GetComponent<MeshRenderer>();
        if(props == null)
            props = new MaterialPropertyBlock();
        
        // Reading the renderer's current block first keeps any other properties already set on it.
        // The four values below then overwrite only their own entries.
        r.GetPropertyBlock(props);

        props.SetColor(PlankColorID, plankColor);
        props.SetColor(WeatheringColorID, weatheringColor);
        props.SetInt(OldPlanksID, oldPlanks ? 1 : 0);
        props.SetVector(TilingID, tiling);

        r.SetPropertyBlock(props);

    }
}
