/*
 * Data component that links a vegetation name to its package, item info, prefab and preview
 * object.
 */
using AwesomeTechnologies.VegetationSystem;
using UnityEngine;

public class VegetationMarker : MonoBehaviour
{
    public string vegetationName;

    public VegetationPackagePro biome;
    public VegetationItemInfoPro info;
    public Object vegetationPrefab;

    public GameObject previewObject;
}
