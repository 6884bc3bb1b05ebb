/*
 * Dresses the character each time it is enabled. It first hides every clothing object in all nine
 * slot lists, then shows one weighted-random piece per slot in a fixed order, then shows a random
 * number of distinct accessories. At the end of that frame it calls Randomize on each active
 * material randomizer. Slot order matters: a piece that declares incompatibilities is skipped if
 * any listed object is already active, so only earlier slots can block later ones.
 */
using Random = UnityEngine.Random;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One weighted option within a slot; an entry with no Clothing object can still be drawn and then
/// shows nothing, so it works as an "empty" choice.
/// </summary>
[System.Serializable]
public class ClothingPiece{
    [SerializeField]
    bool IsEmpty;
    private bool isFilledIn => Clothing != null;
    public GameObject Clothing;
    public int SpawnChance = 1;
    public bool SpecificyCompatibility = false;
    [SerializeField]
    public GameObject[] IncompatibleClothingPieces;
    
}
public class AICharacterGenerator: MonoBehaviour
{
    
    
    [SerializeField]
    private List<ClothingPiece> Hair = new List<ClothingPiece>();
    [SerializeField]
    private List<ClothingPiece> Head = new List<ClothingPiece>();
    [SerializeField]
    private List<ClothingPiece> FacialHair = new List<ClothingPiece>();
    [SerializeField]
    private List<ClothingPiece> Arms = new List<ClothingPiece>();
    [SerializeField]
    private List<ClothingPiece> Legs = new List<ClothingPiece>();
    [SerializeField]
    private List<ClothingPiece> UpperBody = new List<ClothingPiece>();
    [SerializeField]
    private List<ClothingPiece> LowerBody = new List<ClothingPiece>();
    [SerializeField]
    private List<ClothingPiece> Shoes = new List<ClothingPiece>();
    [SerializeField]
    private List<ClothingPiece> Accessory = new List<ClothingPiece>();

    [SerializeField]
    private Vector2Int accessoryAmountRange = new Vector2Int(0, 2);

    [SerializeField]
    private List<AICharacterMaterialRandomizer> materialRandomizers = new List<AICharacterMaterialRandomizer>();

    private void OnEnable()
    {
        PickOutfit();
        StartCoroutine(RandomizeMaterials());
    }

    private IEnumerator RandomizeMaterials()
    {
        // Randomizing is deferred to the end of the frame, and randomizers whose own object is
        // inactive are skipped.
        yield return new WaitForEndOfFrame();

        foreach (var materialRandomizer in materialRandomizers)
        {
            if (materialRandomizer.gameObject.activeSelf)
            {
                materialRandomizer.Randomize();
            }
        }
    }
    public void PickOutfit()
    {
        // Hiding everything first keeps pieces from a previous enable from staying visible or
        // counting as active in the compatibility checks below.
        ResetOutfit();

        PickClothingType(ref Hair);
        PickClothingType(ref Head);
        PickClothingType(ref FacialHair);
        PickClothingType(ref Arms);
        PickClothingType(ref Legs);
        PickClothingType(ref UpperBody);
        PickClothingType(ref LowerBody);
        PickClothingType(ref Shoes);
        // x and y are both inclusive bounds, because PickMultipleClothingType adds one to the
        // maximum before drawing.
        PickMultipleClothingType(ref Accessory, accessoryAmountRange.x, accessoryAmountRange.y);
    }

    /// <summary>
    /// Returns the chosen index, or -1 when nothing could be chosen, after activating the chosen
    /// Clothing object.
    /// </summary>
    private int PickClothingType(ref List<ClothingPiece> clothingList, int[] excluding = null)
    {
        // Bails out when the list is empty or the exclusions are at least as many as the entries.
        if (clothingList.Count == 0 || excluding != null && clothingList.Count - excluding.Length <= 0)
        {
            return -1;
        }
        // Indices of pieces that clash with an already active object are added to a copy of the
        // caller's exclusions; the caller's array itself is left untouched.
        if(clothingList.Exists(x => x.SpecificyCompatibility))
        {
            List<int> tempList = excluding != null ? new List<int>(excluding) : new List<int>();
            int i = 0;
            foreach (var item in clothingList)
            {
                if(item.SpecificyCompatibility)
                {
                    foreach (var itemToExclude in item.IncompatibleClothingPieces)
                    {
                        if(itemToExclude.activeSelf)
                        {
                            tempList.Add(i);
                        }
                    }
                }

                i++;
            }
            excluding = tempList.ToArray();
        }
        
        // Weighted draw over the non-excluded entries. Example: weights 1 and 3 give a total of 4,
        // and a draw of 2 becomes 1 after the first entry, then -2 at the second entry, so index 1
        // is picked.
        int totalChance = 0;
        for (int i = 0; i < clothingList.Count; i++)
        {
            if(!Excluded(i, excluding))
            {
                totalChance += clothingList[i].SpawnChance;   
            }
        }
        // The upper bound is exclusive. If all weights are zero, the draw is 0, nothing ever goes
        // negative, and -1 is returned.
        int chosenChancePoint = UnityEngine.Random.Range(0, totalChance);
        for (int index = 0; index < clothingList.Count; index++)
        {
            if(!Excluded(index, excluding))
            {
                chosenChancePoint -= clothingList[index].SpawnChance;
                if (chosenChancePoint < 0)
                {
                    if(clothingList[index].Clothing != null) clothingList[index].Clothing.SetActive(true);
                    return index;
                }
            }
        }

        return -1;
    }

    private bool Excluded(int index, int[] excluding)
    {
        if(excluding == null)
        {
            return false;
        }
        foreach (var excluded in excluding)
        {
            if(excluded == index)
            {
                return true;
            }
        }
        return false;
    }

    private void PickMultipleClothingType(ref List<ClothingPiece> clothingList, int minAmount, int maxAmount)
    {
        List<int> tempExcludedIndexList = new List<int>();

        // Each result, including -1, is appended to the exclusions, so later draws cannot repeat
        // an accessory already picked.
        for(int i = 0; i < UnityEngine.Random.Range(minAmount, maxAmount+1); i++)
        {
            tempExcludedIndexList.Add(PickClothingType(ref clothingList, tempExcludedIndexList.ToArray()));
        }

    }
    public void ResetOutfit()
    {
        ResetClothingType(ref Hair);
        ResetClothingType(ref Head);
        ResetClothingType(ref FacialHair);
        ResetClothingType(ref Arms);
        ResetClothingType(ref Legs);
        ResetClothingType(ref UpperBody);
        ResetClothingType(ref LowerBody);
        ResetClothingType(ref Shoes);
        ResetClothingType(ref Accessory);
    }
    private void ResetClothingType(ref List<ClothingPiece> clothingList)
    {
        foreach (var clothing in clothingList)
        {
            if (clothing.Clothing != null)
                clothing.Clothing.SetActive(false);
        }
    }
}
