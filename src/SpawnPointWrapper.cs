using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SpawnPointWrapper
{
    //Spawn Points Loose vs Tied to Vehicles, vehicles join the chance pool if a spot has been reserved
    
    //Loose Spawn Points are lonely characters that just spawn based on our chance mechanic
    public List<Transform> spawnPoints = new List<Transform>();
}
