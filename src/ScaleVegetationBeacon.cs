/*
 * In edit and play mode, caches this object's VegetationBeacon when enabled; Update does nothing.
 */
using UnityEngine;
using AwesomeTechnologies.Vegetation;

using AwesomeTechnologies.VegetationSystem;

[ExecuteInEditMode]
public class ScaleVegetationBeacon : MonoBehaviour
{
	private VegetationBeacon beacon;


	private void OnEnable()
	{
		if (!beacon)
			beacon = GetComponent<VegetationBeacon>();
	}

    void Update()
    {
        
    }
}
