/*
 * Places its object each LateUpdate on an Orbit built from its inspector fields, driven by the
 * month timeline. The orbit parameter is MonthTimeline × orbitsPerMonth, so with 31 the object
 * completes 31 orbits as the month timeline runs from 0 to 1.
 */
using System;
using UnityEngine;

namespace Atmos
{
    [ExecuteInEditMode]
    public class OrbitController : MonoBehaviour
    {
        /// <summary>
        /// Amount of orbits this object will perform over the course of a month
        /// </summary>
        public float orbitsPerMonth = 31;
        [Range(0.5f, 1.5f)]
        public float radius = 1f;
        [Range(0f, 1f)]
        public float curve = 0;
        [Range(-90f, 90f)]
        public float angle = 45f;
        [Range(0f, 360f)]
        public float rotation = 0;
        [Range(0f, 1f)]
        public float offset;
        public float heightOffset;
        public bool drawGizmo = true;

        public Orbit orbit;

        void OnEnable()
        {
            // A new Orbit is created on every enable, which replaces any previous one.
            orbit = new Orbit();
        }

        void LateUpdate()
        {
            if (orbit == null)
                return;
            orbit.orbitsPerCycle = orbitsPerMonth;
            orbit.radius = radius;
            orbit.curve = curve;
            orbit.angle = angle;
            orbit.rotation = rotation;
            orbit.offset = offset;
            orbit.heightOffset = heightOffset;
            // This needs TimeController.Instance, and it sets the local position, so the orbit is
            // relative to the parent.
            transform.localPosition = orbit.GetPosition(TimeController.Instance.MonthTimeline * orbitsPerMonth);
        }
        void OnDrawGizmos()
        {
            if (!drawGizmo)
                return;

            if (orbit != null)
                orbit.DrawTimeMarkers();
        }
    }
}
