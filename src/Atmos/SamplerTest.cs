/*
 * Debug component that repeats the snow occlusion lookup by hand in the selection gizmo and shows
 * each step in the inspector; in benchmark mode it calls the sampler 1000 times per frame. The
 * gizmo maps the world position into the grid, picks a cell, then maps into that cell's weights.
 * Value becomes -1 when there is no sampler or the cell is invalid.
 */
using UnityEngine;

namespace Atmos
{
    /// <summary>
    /// A simple class to test how the sampler should behave in a game scenario
    /// </summary>

    [AddComponentMenu("Snow Occlusion Sampler Test")]
    public class SamplerTest : MonoBehaviour
    {
        [Range(0f, 1f)]
        public float value;
        public bool benchmark;
        
        [Header("Debug (Main grid)")]
        public Vector2 normalizedPosition;
        public Vector2Int cellCoords;
        public int cellIndex;
        SnowOcclusionCell cell;

        [Header("Debug (Cell contents)")]
        public Vector2 normalizedCellPos;
        public Vector2Int texelCoords;
        public int texelIndex;

        void Update()
        {
            if (!benchmark) return;
            
            for (int i = 0; i < 1000; i++)
            {
                value = SnowOcclusionSampler.Sample(transform.position);
            }
        }

        private void OnDrawGizmosSelected()
        {
            if (SnowOcclusionSampler.Instance)
            {
                Vector3 pos = transform.position;
                SnowOcclusionData data = SnowOcclusionSampler.Instance.data;

                for (int i = 0; i < data.cells.Count; i++)
                {
                    Gizmos.DrawWireCube(data.cells[i].bounds.center, new Vector3(data.cells[i].bounds.size.x, 0, data.cells[i].bounds.size.z));
                }

                // The grid spans 2 * gridSize units centred on the origin, so x = -gridSize maps
                // to 0 and +gridSize maps to 1.
                normalizedPosition.x = pos.x / (data.gridSize * 2) + 0.5f;
                normalizedPosition.y = pos.z / (data.gridSize * 2) + 0.5f;

                // Integer cells per side; for example, gridSize 64 and cellSize 16 give 8, and a
                // normalized 0.6 falls in cell 4.
                int cellResolution = data.gridSize / data.cellSize * 2;
                cellCoords.x = Mathf.FloorToInt(cellResolution * normalizedPosition.x);
                cellCoords.y = Mathf.FloorToInt(cellResolution * normalizedPosition.y);

                // Cells and texels are both laid out x-major: index = x * resolution + y.
                cellIndex = cellCoords.x * cellResolution + cellCoords.y;
                cell = data.cells[cellIndex];

                if (cell != null)
                {
                    if (!cell.isValid)
                    {
                        value = -1f;
                        return;
                    }

                    // The offset from the cell's min corner divided by cell size, which runs from
                    // 0 to 1 inside the cell.
                    normalizedCellPos.x = (pos.x - cell.bounds.center.x + (data.cellSize * 0.5f)) / data.cellSize;
                    normalizedCellPos.y = (pos.z - cell.bounds.center.z + (data.cellSize * 0.5f)) / data.cellSize;

                    int texelResolution = data.TexelsPerUnit * data.cellSize;
                    texelCoords.x = Mathf.FloorToInt(texelResolution * normalizedCellPos.x);
                    texelCoords.y = Mathf.FloorToInt(texelResolution * normalizedCellPos.y);

                    texelIndex = texelCoords.x * texelResolution + texelCoords.y;
                    value = cell.weights[texelIndex];
                }
            }
            else
            {
                value = -1f;
            }
        }
    }
}
