using System;
using UnityEngine;

namespace IxlaVio.Lipsync
{
    /// <summary>
    /// Simple manager component to provide single-point access for all blendshape-related components.
    /// </summary>
    [Serializable]
    public class BlendshapeManager : MonoBehaviour
    {
        /// <summary>
        /// The BlendShape system (if present).
        /// </summary>
        [HideInInspector]
        public AdvancedBlendshapeBlendSystem blendSystem;

        #region Base BlendSystem Values
        [Space] public AdvancedBlendShape[] blendShapes = new AdvancedBlendShape[0];
        #endregion

        /// <summary>
        /// One named shape can drive several meshes. Each mapping names a renderer and the index of
        /// a blend shape on that renderer's mesh.
        /// </summary>
        [Serializable]
        public struct AdvancedBlendShape
        {
            public string name;
            public BlendShapeMapping[] mappings;
        }

        [Serializable]
        public struct BlendShapeMapping
        {
            public SkinnedMeshRenderer skinnedMeshRenderer;
            public int blendShapeIndex;
        }
    }
}
