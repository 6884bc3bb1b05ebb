// Stand-in for World Streamer (global namespace): Streamer, WorldMover, ColliderStreamerManager and
// SceneCollection. There are no scene tiles to stream here, so a streamer's initialisation completes
// on the next frame and its loading progress then reads done.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Streamer : MonoBehaviour
{
    /// <summary>Scale applied to every streamer's loading range (the game widens it while teleporting).</summary>
    public static float RangeMultiplier = 1f;

    public bool streamerActive = true;
    public bool showLoadingScreen;
    public bool initialized;
    public List<string> scenesToLoad = new List<string>();

    // The player's cell decides which tiles stream; with no tiles there is no cell to recompute.
    public static void ForceUpdatePlayerCellPosition()
    {
    }

    public IEnumerator Initialize()
    {
        yield return null;
        initialized = true;
    }

    /// <summary>Fraction of this streamer's scenes loaded: done once initialised.</summary>
    public float GetLoadingProgress()
    {
        return initialized ? 1f : 0f;
    }
}

public class WorldMover : MonoBehaviour
{
    public const string WORLDMOVERTAG = "WorldMover";

    public List<Transform> objectsToMove = new List<Transform>();

    public void AddObjectToMove(Transform objectToMove)
    {
        if (!objectsToMove.Contains(objectToMove))
            objectsToMove.Add(objectToMove);
    }
}

public class ColliderStreamerManager : MonoBehaviour
{
    public const string COLLIDERSTREAMERMANAGERTAG = "ColliderStreamerManager";

    // The scenes are the game's ColliderScene components (declared in the game assembly).
    public List<MonoBehaviour> colliderScenes = new List<MonoBehaviour>();

    public void AddColliderScene(MonoBehaviour colliderScene)
    {
        colliderScenes.Add(colliderScene);
    }
}

public class SceneCollection
{
}
