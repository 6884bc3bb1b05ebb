/*
 * Follows a target from behind at Distance and Height. Reset seeds the smoothing state from the
 * target and the camera. Each Update estimates the target's horizontal velocity from its
 * frame-to-frame movement and turns a follow yaw toward that velocity or the target's facing. It
 * then damps yaw and height and moves and turns the camera toward the result within per-second
 * limits. Update does nothing while the game is paused.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using InControl;
using Lanmevia;

[Serializable]
public class PlayerCameraSmoothFollow : PlayerCameraMode
{
    [Space(5f)]
    public float HeightDamping = 2f;
    public float PositionDamping = 3f;
    public float RotationDamping = 3f;
    public float VelocityDamping = 5f;
    [HideInInspector]
    public bool followVelocity = true;

    public Camera Camera;

    Vector3 smoothLastPos = Vector3.zero;
    Vector3 smoothVelocity = Vector3.zero;
    float smoothTargetAngle;

    float selfRotationAngle, selfHeight;

    [Space(5f)]
    public float maxRotationDelta = 3f;

    public float ignoreFollowVelocityInputAngle = 35f;



    public override void Initialize(Transform self)
    {
        if (Camera == null)
            Camera = Camera.main;
    }

    public override void Reset(Transform self, Transform target)
    {
        if (target == null)
            return;

        smoothLastPos = target.position;
        // A forward seed of length 2 makes later lerps lean toward the target's facing until real
        // motion outweighs it.
        smoothVelocity = target.forward * 2;
        smoothTargetAngle = target.eulerAngles.y;
        selfRotationAngle = self.eulerAngles.y;
        selfHeight = self.position.y;
    }

    public override void Update(Transform self, Transform target)
    {
        if (target == null || GameManager.IsGamePaused)
            return;

        // Velocity based rotation (e.g. when driving a car)
        {
            // Velocity is displacement over deltaTime with height removed; only speeds above 1
            // unit per second update the heading, so a near-still target keeps its last one.
            Vector3 velocity = (target.position - smoothLastPos) / Time.deltaTime;

            smoothLastPos = target.position;
            velocity.y = 0f;

            if (velocity.magnitude > 1f)
            {
                smoothVelocity = Vector3.Lerp(smoothVelocity, velocity, VelocityDamping * Time.deltaTime);
                // Atan2(x, z) gives yaw in degrees, e.g. velocity (1, 0, 1) gives 45.
                smoothTargetAngle = Mathf.Atan2(smoothVelocity.x, smoothVelocity.z) * Mathf.Rad2Deg;
            }

            if (followVelocity == false)
                smoothTargetAngle = target.eulerAngles.y;
        }

        float wantedHeight = target.position.y + Height;

        if (float.IsNaN(smoothTargetAngle))
            smoothTargetAngle = target.eulerAngles.y;

        if (float.IsNaN(selfRotationAngle))
            selfRotationAngle = smoothTargetAngle;

        selfRotationAngle = Mathf.LerpAngle(selfRotationAngle, smoothTargetAngle, RotationDamping * Time.deltaTime);
        selfHeight = Mathf.Lerp(selfHeight, wantedHeight, HeightDamping * Time.deltaTime);

        Quaternion currentRotation = Quaternion.Euler(0f, selfRotationAngle, 0f);

        var targetPosition = target.position;
        // The wanted point sits Distance behind along the damped yaw, at the damped height.
        targetPosition -= currentRotation * Vector3.forward * Distance;
        targetPosition.y = selfHeight;

        // Look at Target logic
        Vector3 lookAt = target.position + (Vector3.up * ((Height) * ViewHeightRatio));
        Vector3 oldLookAt = lookAt;

        Vector3 rayGlass = targetPosition - lookAt;
        Vector3 rayn = rayGlass.normalized;

        float near = Distance;

        // Re-projects from the look-at spot along the same direction at exactly Distance, so the
        // smoothed height changes the viewing angle but not the range.
        targetPosition = oldLookAt + (rayn * near);

        if (targetPosition != Vector3.zero && !Extensions.IsNan(targetPosition))
            self.position = Vector3.MoveTowards(self.position, targetPosition, PositionDamping * Time.deltaTime);

        if (lookAt != Vector3.zero && !Extensions.IsNan(lookAt))
        {
            Quaternion rotation = Quaternion.LookRotation(lookAt - self.position, Vector3.up);

            rotation = Quaternion.Euler(rotation.eulerAngles.x, rotation.eulerAngles.y, 0);

            // Turns at most maxRotationDelta degrees per second, with roll removed.
            self.rotation = Quaternion.RotateTowards(self.rotation, rotation, maxRotationDelta * Time.deltaTime);
        }
    }

    public Vector3 GetTargetPosition()
    {
        // Falls back to the controller's own position when it has no target or the game is paused.
        if (GameManager.Instance.PlayerCameraController.Target == null || GameManager.IsGamePaused)
            return GameManager.Instance.PlayerCameraController.transform.position;

        var followDist = Distance;
        var p = GameManager.Instance.PlayerCameraController.transform.position;
        p += GameManager.Instance.PlayerCameraController.PlayerModel.forward * -followDist;

        return p;
    }

    public bool GetAllowFollowVelocity()
    {
        bool allowFollowVelocity = !InputManager.Instance.PlayerInput.WalkBackward.IsPressed;

        float followAngle = Vector3.Angle(InputManager.Instance.PlayerInput.Walk.Vector, -Vector2.up);

        // Vector3.Angle returns 0..180, so this holds when walk input points 35 degrees or more
        // away from pulled straight back, and it allows following even while WalkBackward is
        // pressed.
        if (followAngle <= -ignoreFollowVelocityInputAngle || followAngle >= ignoreFollowVelocityInputAngle)
            allowFollowVelocity = true;

        return allowFollowVelocity;
    }
}
