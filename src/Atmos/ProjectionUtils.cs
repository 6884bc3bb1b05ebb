/*
 * Builds a top-down orthographic view and projection, and snaps the view center to the texel grid
 * so rendered texels stay aligned as the center moves.
 */
using UnityEngine;

namespace Atmos
{
public static class ProjectionUtils
{
    private const float FRUSTUM_MULTIPLIER = 2.0f;
    
    private static Vector3 StabilizeProjection(Vector3 pos, float texelSize)
    {
        // Returns the center of the cell containing coord; with cell size 1, 3.7 gives 3.5 and
        // -0.2 gives -0.5, because FloorToInt rounds down.
        float Snap(float coord, float cellSize) => (Mathf.FloorToInt(coord / cellSize) * cellSize + cellSize * 0.5f);

        pos.x = Snap(pos.x, texelSize);
        pos.z = Snap(pos.z, texelSize);

        return pos;
    }

    public static Vector3 GetStabilizedProjectionPosition(Vector3 centerPosition, float orthoSize, int resolution)
    {
        // Texel size spans the full width 2 * orthoSize: orthoSize 50 at resolution 100 gives 1
        // unit, the camera is then raised 100 units, and the far plane is 200.
        centerPosition = StabilizeProjection(centerPosition, (orthoSize * FRUSTUM_MULTIPLIER) / resolution);
        centerPosition += Vector3.up * orthoSize * FRUSTUM_MULTIPLIER;
        return centerPosition;
    }

    private static readonly Quaternion viewRotation = Quaternion.Euler(new Vector3(90.0f, 0, 0));
    private static readonly Vector3 viewScale = new Vector3(1.0f, 1.0f, -1.0f);

    public static Matrix4x4 GetTopDownView(Vector3 centerPosition) => Matrix4x4.TRS(centerPosition, viewRotation, viewScale).inverse;
    public static Matrix4x4 GetTopDownProjection(float orthoSize) => Matrix4x4.Ortho(-orthoSize, orthoSize, -orthoSize, orthoSize, 0.03f, orthoSize * FRUSTUM_MULTIPLIER * FRUSTUM_MULTIPLIER);
}
}
