/*
 * While enabled, the Sun registers itself as the static Instance and takes its Light from the same
 * GameObject if none is set. On Start it hands that light to the vegetation manager when one
 * exists.
 */
using UnityEngine;
using Lanmevia;
using AwesomeTechnologies;
using AwesomeTechnologies.VegetationStudio;

[ExecuteInEditMode]
public class Sun : MonoBehaviour
{
    public static Sun Instance;
    public Light light;

    private void OnEnable()
    {
        Instance = this;

        if(!light)
        {
            light = GetComponent<Light>();
        }
    }

    private void OnDestroy()
    {
        Instance = null;
    }

    void Start()
    {
        if(VegetationStudioManager.Instance)
        {
            VegetationStudioManager.Instance.Instance_SetSunDirectionalLight(light);
        }
    }
}
