using UnityEngine;

[System.Serializable]
public class StaticPointWrapper
{
    //These additional points are points where characters can sit down etc 
    public BenchHandler staticPoint;

    /// <summary>
    /// Relative weight for choosing this point.
    /// </summary>
    public int spawnChance = 1;
}
