/*
 * Each frame, sets the imprint pass's render distance to drivingRange while the player is in a
 * vehicle, and to walkingRange otherwise.
 */
using UnityEngine;
using Lanmevia;
using Atmos;
public class ScaleSnowImprintRenderDistance : MonoBehaviour
{
    public SnowImprintRenderPass impressionRenderer;
    [Space]
    public float walkingRange = 8f;
    public float drivingRange = 35f;

    private void Reset()
    {
        // When the component is reset in the editor, this looks up the pass on the same
        // GameObject.
        impressionRenderer = GetComponent<SnowImprintRenderPass>();
    }

    void Update()
    {
        impressionRenderer.renderDistance = Singleton<PlayerManager>.Instance.IsInVehicle ? drivingRange : walkingRange;
    }
}
