/*
 * Five outfit choices, outfitA to outfitE, with values 0 to 4.
 */
using UnityEngine;

public enum ClothingType
{
    outfitA,
    outfitB,
    outfitC,
    outfitD,
    outfitE
}
