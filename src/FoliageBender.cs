/*
 * Publishes this object's world position each physics step as the global shader vector
 * _ObstaclePosition.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FoliageBender : MonoBehaviour
{
    static int _ObstaclePosition = Shader.PropertyToID("_ObstaclePosition");

    void FixedUpdate()
    {
        Shader.SetGlobalVector(_ObstaclePosition, transform.position);
    }
}
