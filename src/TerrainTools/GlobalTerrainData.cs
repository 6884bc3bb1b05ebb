/*
 * Asset that holds a square tile count, a height range and shared albedo and normal textures.
 */
using UnityEngine;

namespace TerrainTools
{
    public class GlobalTerrainData : ScriptableObject
    {
        public int numTiles;
        /// <summary>
        /// Rows is the truncated square root, so 16 tiles gives 4 and 10 gives 3; setting Rows to 5
        /// sets numTiles to 25.
        /// </summary>
        public int Rows { get { return (int)Mathf.Sqrt(numTiles); } set { numTiles = value * value; } }
        public int Columns { get { return Rows; } }
        public float minHeight;
        public float maxHeight;

        [SerializeField]
        private Texture2D _Albedo;
        public Texture2D _Normals;
        public Texture2D Albedo { get { return _Albedo; } }
        public Texture2D Normals { get { return _Normals; } }
    }
}
