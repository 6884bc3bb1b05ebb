/*
 * Holds a square grid of occlusion cells and fills each cell with per-texel weights rendered from
 * above. CreateGrid must run before BakeData, which walks the existing cells. Both must use the
 * same gridSize and cellSize that SnowOcclusionSampler later uses to index cells and weights.
 */
using System.Collections.Generic;
using PlanarOcclusion;
using UnityEngine;

namespace Atmos
{
    [CreateAssetMenu(fileName = "New Snow Occlusion Data", menuName = "Atmos/Snow Occlusion Data")]
    public class SnowOcclusionData : ScriptableObject
    {
        public int gridSize = 8;
        public int cellSize = 64;
        [Space, Min(1)] public int TexelsPerUnit = 1;
        public List<SnowOcclusionCell> cells;
        
        [ContextMenu("Recreate")]
        public void CreateGrid()
        {
            cells = new List<SnowOcclusionCell>();
            
            // gridSize is a half-extent: gridSize 256 and cellSize 64 give half 4, an 8 by 8 grid
            // spanning -256..256 with centers from -224 to 224. A gridSize smaller than cellSize
            // gives half 0 and no cells.
            var half = gridSize / cellSize;

            for (var x = -half; x < half; x++)
            {
                for (var y = -half; y < half; y++)
                {
                    var cell = new SnowOcclusionCell();
                    
                    cell.weights = null;
                    cell.bounds = new Bounds(new Vector3((x * cellSize) + (cellSize / 2f), 0, (y * cellSize) + (cellSize / 2f)), new Vector3(cellSize, 2000, cellSize));
                    
                    // x is the outer loop, so a cell's index is (x + half) * 2 * half + (y +
                    // half), the same order the sampler computes.
                    cells.Add(cell);
                }    
            }
        }

        [ContextMenu("Bake Data")]
        public void BakeData()
        {
            var renderer = PlanarOcclusionRenderer.Instance;

            if (!renderer)
            {
                Debug.LogError("A Planar Occlusion Renderer instance is required, but was not found.");
                return;
            }

            if (!Mathf.IsPowerOfTwo(gridSize))
            {
                // A non-power-of-two size is replaced (300 becomes 256) and baking stops, because
                // the existing cells were laid out with the old value.
                gridSize = Mathf.ClosestPowerOfTwo(gridSize);
                Debug.Log("Grid size was not power-of-two and was modified. Please recreate grid first");
                return;
            }
            
            if (!Mathf.IsPowerOfTwo(cellSize))
            {
                cellSize = Mathf.ClosestPowerOfTwo(cellSize);
                Debug.Log("Cell size was not power-of-two and was modified. Please recreate grid first");
                return;
            }
            
            renderer.CreateRenderingBatches();
            
            // TexelsPerUnit 1 and cellSize 64 give a 64 by 64 target per cell.
            var size = Mathf.CeilToInt((float)TexelsPerUnit * (float)cellSize);
            RenderTexture targetRenderTexture = new RenderTexture(size, size, 0, RenderTextureFormat.R8, RenderTextureReadWrite.Linear);
            
            foreach (SnowOcclusionCell cell in cells)
            {
                // render
                renderer.Render(targetRenderTexture, cell.bounds.center, cellSize / 2f, size);

                // save it
                RenderTexture.active = targetRenderTexture;
                Texture2D tex2d = new Texture2D(size, size, TextureFormat.R8, false, true);
                tex2d.ReadPixels(new Rect(0, 0, size, size), 0, 0);

                tex2d.Apply();
                
                cell.weights = new float[size * size];

                var sum = 0.0f;
                for(int top = 0; top < size; top++)
                {
                    for(int left = 0; left < size; left++)
                    {
                        // GetPixel takes x first, so weights are stored as x * size + y, matching
                        // the sampler's texelIndex.
                        cell.weights[top*size + left] = tex2d.GetPixel(top, left).r;
                        sum += cell.weights[top*size + left];
                    }
                }

                // Cells whose weights sum to zero drop their array; the sampler returns 0 for them
                // without reading weights.
                cell.isValid = sum > 0;
                if (!cell.isValid)
                    cell.weights = null;
            }

            RenderTexture.active = null;
            DestroyImmediate(targetRenderTexture);
        }
    }
}
