using System;
using System.Collections.Generic;
using UnityEngine;

namespace IxlaVio.Lipsync
{
    /// <summary>
    /// Simple manager component to provide single-point access for the sprite blend system.
    /// </summary>
    [Serializable]
    public class SpriteManager : MonoBehaviour
    {
        /// <summary>
        /// The Sprite Blend system.
        /// </summary>
        public SpriteBlendSystem blendSystem;

        #region Base BlendSystem Values

        [SerializeField] public List<Sprite> availableSprites = new List<Sprite>();

        [SerializeField] public List<SpriteGroup> groups = new List<SpriteGroup>();

        #endregion

        /// <summary>
        /// Each group pairs one renderer with the sprite it shows at rest.
        /// </summary>
        [Serializable]
        public class SpriteGroup
        {
            [SerializeField] public string groupName;
            [SerializeField] public SpriteRenderer spriteRenderer;
            [SerializeField] public Sprite defaultSprite;

            /// <summary>
            /// Only the name is set here. The renderer and default sprite stay null until they are
            /// assigned.
            /// </summary>
            public SpriteGroup(string groupName)
            {
                this.groupName = groupName;
            }
        }
    }
}
