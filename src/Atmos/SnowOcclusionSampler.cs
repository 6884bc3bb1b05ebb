/*
 * Looks up a baked snow occlusion weight for a world position through the enabled instance. The
 * position is normalized over the grid's -gridSize..gridSize square to pick a cell. It is then
 * normalized within that cell to pick a texel in the cell's weights array, using the same index
 * orders SnowOcclusionData builds. Points outside the square, cells marked invalid and a missing
 * instance all yield 0.
 */
using UnityEngine;

namespace Atmos
{
    /// <summary>
    ///     Samples occlusion data located at a snow occlusion data asset
    /// </summary>
    [ExecuteInEditMode]
    public class SnowOcclusionSampler : MonoBehaviour
    {
        public static SnowOcclusionSampler Instance;
        
        public SnowOcclusionData data;
        public bool visualizeData;

        /// <summary>
        /// These hold intermediate values from the most recent m_Sample call and are overwritten on
        /// each call.
        /// </summary>
        [Header("Debug (Main grid)")] 
        private Vector2 normalizedPosition;
        private Vector2Int cellCoords;
        private int cellIndex;
        private SnowOcclusionCell cell;

        [Header("Debug (Cell contents)")] 
        private Vector2 normalizedCellPos;
        private Vector2Int texelCoords;
        private int texelIndex;

        private void OnEnable() => Instance = this;
        private void OnDisable() => Instance = null;

        public static float Sample(Vector3 position)
        {
            return Instance ? Instance.m_Sample(position) : 0;
        }
        
        bool IsOutOfBounds(Vector3 position)
        {
            // Only x and z are tested, so height does not affect the result.
            return position.x < -data.gridSize || position.x > data.gridSize || position.z < -data.gridSize || position.z > data.gridSize;
        }

        static int Floor(float value)
        {
            // Casting truncates toward zero, which equals floor for the non-negative values passed
            // here.
            return (int)value;
        }

        private const string PROFILER_TAG = "Snow Occlusion Sampling";
        private float value;
        float m_Sample(Vector3 position)
        {
            if (IsOutOfBounds(position))
            {
                return 0;
            }

            value = 0;

            // position is between -extents and extents, now need to normalize it.
            normalizedPosition.x = (position.x / (data.gridSize * 2)) + 0.5f;
            normalizedPosition.y = (position.z / (data.gridSize * 2)) + 0.5f;

            // see how many cells there are. Should result in a power-of-two number in both dimensions
            int cellCount = data.gridSize / data.cellSize * 2;

            // calculate grid cell index based on cell coords
            cellCoords.x = Floor(cellCount * normalizedPosition.x);
            cellCoords.y = Floor(cellCount * normalizedPosition.y);
            // Example with gridSize 256 and cellSize 64: position (100, y, -30) normalizes to
            // (0.695, 0.441), cellCount is 8, cell coords are (5, 3), the index is 43, and that
            // cell's center is (96, -32).
            cellIndex = cellCoords.x * cellCount + cellCoords.y;
            cell = data.cells[cellIndex];
            if (cell != null)
            {
                if (!cell.isValid)
                    return 0;

                // normalize position again, within the bounds of cell center
                normalizedCellPos.x = ((position.x - cell.bounds.center.x) / data.cellSize) + 0.5f;
                // Continuing the example: (100 - 96) / 64 + 0.5 = 0.5625 and (-30 + 32) / 64 + 0.5
                // = 0.53125. With 64 texels per row these give texel (36, 34) and index 36 * 64 +
                // 34 = 2338.
                normalizedCellPos.y = ((position.z - cell.bounds.center.z) / data.cellSize) + 0.5f;

                // calculate texels
                var texelRowCount = data.TexelsPerUnit * data.cellSize;
                texelCoords.x = Floor(texelRowCount * normalizedCellPos.x);
                texelCoords.y = Floor(texelRowCount * normalizedCellPos.y);

                // calculate texel index
                texelIndex = texelCoords.x * texelRowCount + texelCoords.y;

                value = cell.weights[texelIndex];
            }

            return value;
        }

        [ContextMenu("Recreate")]
        public void Recreate()
        {
            data.CreateGrid();
        }

        [ContextMenu("Bake")]
        public void Bake()
        {
            data.BakeData();
        }

        void OnDrawGizmosSelected()
        {
            if (visualizeData)
                DrawGrid();
        }

        void OnDrawGizmos()
        {
            if (visualizeData)
                DrawGrid();
        }

        void DrawGrid()
        {
            if (!data) return;
            if (data.cells == null) return;

            if (Camera.current)
            {
                for (var i = 0; i < data.cells.Count; i++)
                {
                    // Only cells within twice their width of the scene camera are drawn, for
                    // example within 128 units for 64-wide cells, and the boxes are flat in y.
                    if (Vector3.Distance(Camera.current.transform.position, data.cells[i].bounds.center) <
                        data.cells[i].bounds.size.x * 2)
                    {
                        Gizmos.DrawWireCube(data.cells[i].bounds.center, new Vector3(data.cells[i].bounds.size.x, 0, data.cells[i].bounds.size.z));
                    }
                }
            }
        }
    }
}
