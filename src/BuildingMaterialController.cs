/*
 * Writes three inspector colors into this object's MeshRenderer through a MaterialPropertyBlock on
 * Start and on every inspector change, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
[AddComponentMenu("Material/Building Controller")]
public class BuildingMaterialController : MonoBehaviour
{
    [Header("Colors")]
    public Color primaryColor = new Color(0.75f, 0.25f, 0.25f, 1f);
    public Color secondaryColor = new Color(0.68f, 0.3f, 0.3f, 1f);
    public Color mortarColor = Color.grey;

    int RedID = Shader.PropertyToID("_Red");
    int GreenD = Shader.PropertyToID("_Green");
    int BlueID = Shader.PropertyToID("_Blue");

    MaterialPropertyBlock props;
    MeshRenderer r;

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

        r.GetPropertyBlock(props);
        // Colors map by position: primaryColor to _Red, secondaryColor to _Green and mortarColor
        // to _Blue; reading the block first keeps other overrides.
        props.SetColor(RedID, primaryColor);
        props.SetColor(GreenD, secondaryColor);
        props.SetColor(BlueID, mortarColor);       
        r.SetPropertyBlock(props);
    }
}
