/*
 * Each physics step adds to the vehicle's steer input, moving it toward a fixed yaw heading; the
 * angle gap is divided by the maximum steer angle and clamped to ±1.
 */
using UnityEngine;
using System;
using EVP;

public class FollowHeading : MonoBehaviour
{
    [Range(-180.0f, 180.0f)]
    public float heading;
    private VehicleController m_vehicle;

    void OnEnable()
    {
        m_vehicle = GetComponent<VehicleController>();
    }

    void FixedUpdate()
    {
        float angle = Mathf.DeltaAngle(transform.eulerAngles.y, heading) / m_vehicle.maxSteerAngle;
        m_vehicle.steerInput += Mathf.Clamp(angle, -1.0f, 1.0f);
    }
}
