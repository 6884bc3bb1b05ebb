/*
 * Settings asset for syncing terrain. It groups the split level, where TerrainData assets and
 * objects are named and stored, options for recreating objects, instancing, centering, clamping
 * and world scale, the tile-name suffix style, sixteen terrain layer slots and an XML path.
 * GetSplitResolution derives a power-of-two resolution from the split level.
 */
using UnityEngine;

namespace TerrainTools
{
    [System.Serializable]
    [CreateAssetMenu(menuName = "Terrain/World Creator Sync Settings")]
    public class WorldCreatorSyncSettings : ScriptableObject
    {
        /// <summary>
        /// Static slot for a shared settings instance; nothing in this class assigns it.
        /// </summary>
        public static WorldCreatorSyncSettings Current;

        [Header("Syncing operations")]
        [Range(1, 6)]
        public int SplitThreshold = 1;
        /// <summary>
        /// The resolution is 128 shifted left by the threshold, so 1 gives 256 and 6 gives 8192.
        /// The Range attribute keeps the inspector value in that span.
        /// </summary>
        public int GetSplitResolution() { return 128 << SplitThreshold; }

        [Header("Folders and assets")]
        [Tooltip("Folder to store the TerrainData assets")]
        public string terrainAssetFolder = "Assets/Terrain/TerrainData/";
        public string terrainParentName = "WC_Terrain";
        public string terrainObjectName = "TerrainChunk";

        [Header("Settings")]
        [Tooltip("Do not recreate terrain objects. Retains all scripts and GameObjects. Disable when changing the amount of tiles.")]
        public bool recreateGameObjects = true;
        public bool useInstancing = true;
        public bool centerTerrain = true;
        public bool ClampValues = true;
        public float WorldScale = 1.0f;

        public enum SuffixType
        {
            Numeric,
            TileCoordinates
        }
        public SuffixType suffix;

        [Header("Materials")]
        public TerrainLayer[] layers = new TerrainLayer[16];

        public string xmlPath;
    }
}
