/*
 * Draws a ray and, at its tip, two short lines that form an arrow head, using scene-view gizmos.
 */
using UnityEngine;

/// <summary>
/// Draws a direction as a gizmo arrow.
/// </summary>
public static class DrawArrow
{
    private const float headLength = 0.25f;
    private const float headAngle = 20f;

    public static void ForGizmo(Vector3 position, Vector3 direction)
    {
        Gizmos.DrawRay(position, direction);
        // LookRotation has no heading for a zero vector, so only the zero-length shaft is drawn.
        if (direction == Vector3.zero)
            return;
        // Turning forward by 180 ± 20 degrees about the ray's up axis points back along the ray,
        // 20 degrees to each side, and each head line is 0.25 long.
        Vector3 right = Quaternion.LookRotation(direction) * Quaternion.Euler(0f, 180f + headAngle, 0f) * Vector3.forward;
        Vector3 left = Quaternion.LookRotation(direction) * Quaternion.Euler(0f, 180f - headAngle, 0f) * Vector3.forward;
        Gizmos.DrawRay(position + direction, right * headLength);
        Gizmos.DrawRay(position + direction, left * headLength);
    }
}
