// Stand-in for UnityEngine.RectTransformUtility (screen-space-overlay canvases: screen pixels are canvas world units),
// GeometryUtility (frustum planes from a matrix, plane/box test) and MissingReferenceException.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Frustum planes and the plane/box test follow the engine's formulas, but
    /// CalculateFrustumPlanes makes no length check: Unity throws an ArgumentException unless the
    /// array holds exactly six planes. Here a shorter array fails with IndexOutOfRangeException,
    /// and a longer one has only its first six entries filled.
    /// </summary>
    public class MissingReferenceException : SystemException
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    public static class RectTransformUtility
    {
        // The camera argument is for camera-space canvases; only overlay canvases (camera null) are modelled.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            var ray = new Ray(new Vector3(screenPoint.x, screenPoint.y, rect.position.z - 1000f), Vector3.forward);
            if (!plane.Raycast(ray, out float enter)) return false;
            worldPoint = ray.GetPoint(enter);
            return true;
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world)) return false;
            var l = rect.InverseTransformPoint(world);
            localPoint = new Vector2(l.x, l.y);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return rect != null && ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
        }
    }

    public static class GeometryUtility
    {
        // Planes in the engine's order (left, right, bottom, top, near, far), normals pointing into the frustum.
        public static void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] planes)
        {
            var m = worldToProjectionMatrix;
            Vector4 Row(int r) { return new Vector4(m[r, 0], m[r, 1], m[r, 2], m[r, 3]); }
            Vector4 r0 = Row(0), r1 = Row(1), r2 = Row(2), r3 = Row(3);
            Vector4[] eq = { r3 + r0, r3 - r0, r3 + r1, r3 - r1, r3 + r2, r3 - r2 };
            for (int i = 0; i < 6; i++)
            {
                var n = new Vector3(eq[i].x, eq[i].y, eq[i].z);
                float len = n.magnitude;
                var p = new Plane();
                p.normal = len > 0f ? n / len : n;
                p.distance = len > 0f ? eq[i].w / len : eq[i].w;
                planes[i] = p;
            }
        }
        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            var planes = new Plane[6];
            CalculateFrustumPlanes(worldToProjectionMatrix, planes);
            return planes;
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (var p in planes)
            {
                var n = p.normal;
                float r = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (Vector3.Dot(n, c) + p.distance + r < 0f) return false;
            }
            return true;
        }
    }
}
