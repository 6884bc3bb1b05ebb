// Stand-in for Unity's terrain module (Terrain, TerrainData, TerrainLayer): plain holders of their values; nothing is drawn.
namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        public Vector3 size = new Vector3(1000f, 600f, 1000f);
    }

    public sealed class TerrainLayer : Object
    {
    }

    public sealed class Terrain : Behaviour
    {
        public TerrainData terrainData;
        public float heightmapPixelError = 5f;

        public Vector3 GetPosition() { return transform.position; }
    }
}
