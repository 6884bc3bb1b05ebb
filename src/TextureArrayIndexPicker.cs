/*
 * Selects one slice of a Texture2DArray and a UV scale and offset for a renderer through a
 * MaterialPropertyBlock, reapplied whenever inspector values change.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TextureArrayIndexPicker : MonoBehaviour {
    public Renderer targetRenderer;
    static int propertyID = Shader.PropertyToID("_ArrayIndex");
    static int scaleOffsetPropertyID = Shader.PropertyToID("_ScaleOffset");
    public Texture2DArray array;
    public int index;
    public Vector4 scaleOffset = new Vector4(1, 1, 0, 0);

    MaterialPropertyBlock props;

    void OnValidate() {
        if (targetRenderer == null) {
            targetRenderer = GetComponent<Renderer>();
        }

        if (array) {
            // The index is capped at the last slice: an array of depth 4 turns 7 into 3.
            index = Mathf.Min(index, array.depth - 1);
        }

        SetIndex();
    }

    public void SetIndex() {
        if (!targetRenderer || !array) {
            return;
        }

        props ??= new MaterialPropertyBlock();
        // Fetching the existing block keeps other per-renderer overrides intact.
        targetRenderer.GetPropertyBlock(props);
        props.SetFloat(propertyID, index);
        // scaleOffset defaults to (1,1,0,0), which means no scaling and no shift.
        props.SetVector(scaleOffsetPropertyID, scaleOffset);

        targetRenderer.SetPropertyBlock(props);

    }
}
