/*
 * Places a point on a tilted circular orbit around the EnvironmentController's position for a
 * cycle fraction t. Each GetPosition call updates currentPosition, Altitude, RelativeAltitude,
 * Normal and Center, and captures highest and lowest only when t is exactly 0.5 or 0. GetPositions
 * samples t evenly, so those captures happen as a side effect, and Normal reflects whatever was
 * captured earlier.
 */
using System;
using UnityEngine;

namespace Atmos
{
    [Serializable]
    public class Orbit
    {
        [Range(0, 90)] 
        public float angle = 45;
        public float offset;
        public float heightOffset;
        public float curve;
        [Range(0, 360)] 
        public float rotation;
        public float radius = 1;
        public float orbitsPerCycle = 1;
        public float Altitude;
        public float RelativeAltitude;
        public Vector3 Normal;
        public Vector3 Center;
        public Vector3 centerDir;
        public Vector3 highest;
        public Vector3 lowest;

        public Vector3 currentPosition;

        private Matrix4x4 matrix;
        private float worldRadius;
        private float curvature;
                
        public Vector3 Pivot
        {
            get { return EnvironmentController.Instance.transform.position; }
        }
        
        public Vector3 GetPosition (float t)
        {
            // 90/12 is 7.5 degrees, so t = 0 gives theta = -82.5 degrees; the minus sign makes
            // theta decrease as t grows.
            float theta = -(t * 360.0f + 90 - 90f / 12) * Mathf.Deg2Rad;
            curvature = t * curve;

            worldRadius = radius * EnvironmentController.WorldRadius;

            matrix.SetTRS(Pivot, Quaternion.Euler(-angle, rotation, 0), Vector3.one);

            currentPosition.x = Mathf.Cos(theta) * worldRadius;
            currentPosition.y = (Mathf.Sin(curvature) + offset) * worldRadius;
            currentPosition.z = Mathf.Sin(theta) * worldRadius;
            // MultiplyVector applies only the tilt and rotation, so Pivot is added separately.
            currentPosition = matrix.MultiplyVector(currentPosition);
            currentPosition += Pivot;

            // The comparison is exact: GetPositions(4) reaches 0.5 at i = 2, but an odd count such
            // as 3 never does, and highest keeps its previous value.
            if (t == 0.5f)
                highest = currentPosition;

            if (t == 0)
                lowest = currentPosition;

            currentPosition.y += heightOffset;

            Center = Pivot;
            Altitude = (currentPosition.y - EnvironmentController.horizonHeight) / worldRadius;
            // Maps Altitude from -1..1 to 0..1, so a point at horizon height gives 0.5.
            RelativeAltitude = ((currentPosition.y - EnvironmentController.horizonHeight) / worldRadius) * 0.5f + 0.5f;

            Normal = Vector3.Lerp(lowest, highest, 0.5f).normalized;

            Center = Normal * (offset * worldRadius);
            
            return currentPosition;
        }

        public Vector3[] GetPositions (int indices)
        {
            var positions = new Vector3[indices];

            for (var i = 0; i < indices; i++)
                positions[i] = GetPosition((float)i / indices);

            return positions;
        }

        public void DrawTimeMarkers()
        {
        }
    }
}
