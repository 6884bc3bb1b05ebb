using UnityEngine;

/// <summary>
/// Both callbacks have empty bodies, so this component adds no behaviour.
/// </summary>
public class MinimapRenderer : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
