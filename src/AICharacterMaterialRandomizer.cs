/*
 * Gives each character mesh random textures per material slot through property blocks, leaving the
 * shared materials untouched. Randomize rolls a weighted texture for every slot whose holder is
 * free and not a child. A linked holder passes the same texture index to holders on other
 * randomizers, which marks them as taken so they are not rolled again. OnDisable frees every
 * holder so the next Randomize rolls afresh.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class WeightedTexture
{
    [FormerlySerializedAs("Textures")] public Texture Texture;
    /// <summary>
    /// Relative weight: textures weighted 1 and 3 are picked a quarter and three quarters of the
    /// time.
    /// </summary>
    public int SpawnChance = 1;
}

[RequireComponent(typeof(SkinnedMeshRenderer))]
public class AICharacterMaterialRandomizer : MonoBehaviour
{
    [Serializable]
    private class MaterialArrayHolder
    {
        /// <summary>
        /// A holder counts as free until PickMaterial stores a texture index, and Reset frees it
        /// again.
        /// </summary>
        public bool IsAvailable => currentTextureIndex == -1;

        [FormerlySerializedAs("Textures")] public WeightedTexture[] Textures;

        [Space]
        [Tooltip("Is this material randomizer set by another randomizer? If so, this one may not self-randomize.")]
        public bool IsChild;
        
        [Space]
        [Tooltip("Should this material randomizer be the same for other randomizers? (useful for skin color etc.))")]
        public bool Linked;
        public LinkedMaterialHolder[] LinkedMaterialHolders;

        /// <summary>
        /// Reads the slot's current property block so other overrides survive, sets textureName to
        /// the chosen texture and writes the block back. Linked holders receive the same index with
        /// fromLink set, which stops the forwarding after one step, so two holders linked to each
        /// other do not recurse.
        /// </summary>
        public void PickMaterial(int textureIndex, int materialIndex, SkinnedMeshRenderer renderer, MaterialPropertyBlock linkedMaterialPropertyBlock, bool fromLink = false)
        {
            renderer.GetPropertyBlock(linkedMaterialPropertyBlock, materialIndex);

            currentTextureIndex = textureIndex;

            linkedMaterialPropertyBlock.SetTexture(textureName, Textures[currentTextureIndex].Texture);

            renderer.SetPropertyBlock(linkedMaterialPropertyBlock, materialIndex);
            
            if (Linked && !fromLink)
            {
                foreach (var materialRef in LinkedMaterialHolders)
                {
                    // The linked holder's index serves as both its holder index and its material
                    // slot on the other renderer.
                    materialRef.Randomizer.materialHolders[materialRef.MaterialHolderIndex].PickMaterial(currentTextureIndex,
                        materialRef.MaterialHolderIndex,
                        materialRef.Randomizer.Renderer, linkedMaterialPropertyBlock, true);
                }
            }
        }

        public void Reset()
        {
            currentTextureIndex = -1;
        }

        [SerializeField]
        private string textureName = "_MainTex";

        private int currentTextureIndex = -1;
        
        [Serializable]
        public class LinkedMaterialHolder
        {
            [Tooltip("Randomizer containing the linked material holder")] public AICharacterMaterialRandomizer Randomizer;
            [Tooltip("Index of the material holder that is linked to this one")] public int MaterialHolderIndex;
        }
    }

    /// <summary>
    /// One holder per material slot, matched to Renderer.sharedMaterials by position.
    /// </summary>
    [SerializeField] private MaterialArrayHolder[] materialHolders;

    private SkinnedMeshRenderer _renderer;
    /// <summary>
    /// Created in Awake and reused for every slot, so Randomize depends on Awake having run.
    /// </summary>
    private MaterialPropertyBlock materialPropertyBlock;

    public SkinnedMeshRenderer Renderer
    {
        get
        {
            if (_renderer == null)
            {
                _renderer = GetComponent<SkinnedMeshRenderer>();
            }

            return _renderer;
        }
    }

    private void Awake()
    {
        materialPropertyBlock = new MaterialPropertyBlock();
    }

    // Applies randomized textures from the material holders to the renderer's materials
    public void Randomize()
    {
        int materialIndex = 0;
        
        // Each material slot is rolled from its own holder's textures and weights.
        
        foreach (Material material in Renderer.sharedMaterials)
        {
            if (materialHolders.Length > materialIndex
                && materialHolders[materialIndex].Textures != null
                && materialHolders[materialIndex].Textures.Length > 0
                && materialHolders[materialIndex].IsAvailable
                && !materialHolders[materialIndex].IsChild)
            {
                int textureIndex = GetRandomTextureIndex(materialHolders[materialIndex]);
                materialHolders[materialIndex].PickMaterial(textureIndex,
                    materialIndex, Renderer, materialPropertyBlock);
            }

            materialIndex++;
        }
    }

    /// <summary>
    /// Example: weights [1, 3] total 4 and give a roll of 0 to 3; a roll of 0 drops below zero at
    /// index 0, while a roll of 2 leaves 1 after the first weight and drops below zero at index 1.
    /// Returns -1 only if the roll outlasts every weight, as when all weights are zero.
    /// </summary>
    private int GetRandomTextureIndex(MaterialArrayHolder holder)
    {
        int totalWeight = 0;

        for (int i = 0; i < holder.Textures.Length; i++)
        {
            totalWeight += holder.Textures[i].SpawnChance;
        }

        // The one you want random
        int randomVal = UnityEngine.Random.Range(0, totalWeight);

        for (int i = 0; i < holder.Textures.Length; i++)
        {
            randomVal -= holder.Textures[i].SpawnChance;
            if (randomVal < 0)
            {
                return i;
            }
        }

        return -1;
    }

    private void OnDisable()
    {
        ResetMaterialHolders();
    }

    private void ResetMaterialHolders()
    {
        foreach (MaterialArrayHolder holder in materialHolders)
        {
            holder.Reset();
        }
    }
}
