using UnityEngine;

//The idea is to have a scalable texture so more details are visible.  
//This will sit on the path using a shader to make zippered edges.

[ExecuteInEditMode]
public class RoadMaterialController : MonoBehaviour
{
    public Texture2D splatmap;
    [HideInInspector]
    public Vector4 uv;

    [Range(1024, 4096)]
    public float areaSize = 2048;

    private void OnEnable()
    {
        // The bounds are the area's minimum X/Z corner plus one unit, with the size in z. Example:
        // at the origin with areaSize 2048, uv becomes (-1023, -1023, 2048, 0).
        uv.x = transform.position.x + 1 - (areaSize / 2);
        uv.y = transform.position.z + 1 - (areaSize / 2);
        uv.z = areaSize;
        uv.w = 0;

        // This is a global vector, so the last enabled controller decides the bounds for every
        // road shader.
        Shader.SetGlobalVector("_RoadBounds", uv);

        AssignSplatmapToShader(splatmap);
    }

    public static string splatmapTexName;
    public static void AssignSplatmapToShader(Texture2D splatmap)
    {
        Shader.SetGlobalTexture("_RoadSplatmap", splatmap);
        // The name is kept statically so other code can see which splatmap was bound last.
        splatmapTexName = splatmap.name;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(.25f, 0, 1, 0.25f);
        Gizmos.DrawWireCube(transform.position, new Vector3(areaSize, 1000, areaSize));
        Gizmos.color = new Color(.25f, 0, 1, 0.1f);
        Gizmos.DrawCube(transform.position, new Vector3(areaSize, 1000, areaSize));
    }

}
