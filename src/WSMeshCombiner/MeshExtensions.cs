/*
 * Extends Mesh with a method that copies one submesh into a new standalone mesh. Vertices are
 * renumbered so the new mesh keeps only the vertices that submesh uses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WSMeshCombiner
{
    public static class MeshExtensions
    {
        /// <summary>
        /// A new mesh holding only the given submesh: its triangles and the vertices they use.
        /// </summary>
        public static Mesh GetSubmesh(this Mesh mesh, int index)
        {
            int[] triangles = mesh.GetTriangles(index);
            Vector3[] vertices = mesh.vertices;

            // Maps each old vertex index to a new one in order of first use, so a vertex shared by
            // several triangles is copied once. For example, triangles 5,7,9,7,9,10 become
            // 0,1,2,1,2,3 with four vertices.
            Dictionary<int, int> remap = new Dictionary<int, int>();
            List<Vector3> newVertices = new List<Vector3>();
            int[] newTriangles = new int[triangles.Length];
            for (int i = 0; i < triangles.Length; i++)
            {
                int old = triangles[i];
                if (!remap.TryGetValue(old, out int vertexIndex))
                {
                    vertexIndex = newVertices.Count;
                    remap.Add(old, vertexIndex);
                    newVertices.Add(vertices[old]);
                }
                newTriangles[i] = vertexIndex;
            }

            // Only positions and triangles are carried over. Normals, UVs and other vertex data
            // are not copied.
            Mesh submesh = new Mesh();
            submesh.name = mesh.name + "_" + index;
            submesh.vertices = newVertices.ToArray();
            // Vertices must be assigned before triangles, because Unity checks triangle indices
            // against the current vertex count.
            submesh.triangles = newTriangles;
            submesh.RecalculateBounds();
            return submesh;
        }
    }
}
