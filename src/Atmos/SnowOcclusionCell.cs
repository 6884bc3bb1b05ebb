using UnityEngine;

namespace Atmos
{
    /// <summary>
    /// A single cell on the occlusion map. Can store its weights as an array of floats since
    /// no GPU data is needed once it has been calculated in the editor
    /// </summary>
    [System.Serializable]
    public class SnowOcclusionCell
    {
        public bool isValid;
        public Bounds bounds;
        public float[] weights;
    }
}
