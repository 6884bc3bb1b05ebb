/*
 * Spins the transform each frame by a campaign-dependent Euler rate in degrees per second, scaled
 * by smoothed delta time.
 */
using UnityEngine;

public class RotateTransformBehaviour : MonoBehaviour
{
    public CampaignDependentReference<Vector3> Amount;

    private void Update()
    {
        transform.Rotate(Amount.GetValue() * Time.smoothDeltaTime);
    }
}
