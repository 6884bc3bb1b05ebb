using UnityEngine;

/// <summary>
/// Finds the first surface along a ray, for focusing the photo-mode camera.
/// </summary>
public static class GraphicsRaycast
{
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float distance)
    {
        return Physics.Raycast(origin, direction, out hit, distance);
    }

    /// <summary>
    /// Nothing is cached between raycasts, so there is nothing to release.
    /// </summary>
    public static void Cleanup()
    {
    }
}
