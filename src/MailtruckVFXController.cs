/*
 * Lowers exhaust drag as the truck speeds up: each frame the speed percentage is scaled to 0–1 and
 * drag lerps from maxDrag to minDrag, so 50% gives 4 with the defaults.
 */
using UnityEngine;
using EVP;

public class MailtruckVFXController : MonoBehaviour
{
    public VehicleController vehicleController;
    public ParticleSystem exhaustVFX;
    ParticleSystem.LimitVelocityOverLifetimeModule exhaustVelocityOverLife;

    [Header("Scaling")]
    public float minDrag = 2f;
    public float maxDrag = 6f;

    [Range(0, 1)]
    public float speedScale;

    void Start()
    {
        exhaustVelocityOverLife = exhaustVFX.limitVelocityOverLifetime;
    }

    // Update is called once per frame
    void Update()
    {
        speedScale = vehicleController.SpeedAsPercentage * 0.01f;
        exhaustVelocityOverLife.drag = Mathf.Lerp(maxDrag, minDrag, speedScale);
    }
}
