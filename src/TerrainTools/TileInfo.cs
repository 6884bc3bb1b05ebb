/*
 * TileInfo is an asset that holds one tile's id, its active, mesh and vegetation flags, and links
 * to its Terrain, its vegetation-system terrain and its MeshRenderer. TileInfoCollection groups
 * these tiles with the shared terrain data and can be reached through a lazily found static
 * instance.
 */
using UnityEngine;
using AwesomeTechnologies.VegetationSystem;

namespace TerrainTools
{
    public class TileInfo : ScriptableObject
    {
        public int id;
        public bool active = true;
        public bool forceToMesh;
        public bool enableVegetation = true;
        public Terrain terrain;
        public UnityTerrain vsTerrain;
        public MeshRenderer mesh;
    }

    public class TileInfoCollection : MonoBehaviour
    {
        public static TileInfoCollection _Instance;
        public static TileInfoCollection Instance
        {
            get
            {
                // Unity's == treats a destroyed object as null, so the scene is searched again
                // after the cached instance is destroyed. If no collection exists, the result is
                // null.
                if (_Instance == null)
                {
                    _Instance = FindObjectOfType<TileInfoCollection>();
                }
                return _Instance;
            }
        }
        public TileInfo[] tileInfos;
        public GlobalTerrainData globalTerrainData;
    }
}
