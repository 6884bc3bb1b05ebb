/*
 * Additively loads SceneName unless a loaded scene already has that name. It then destroys its own
 * GameObject either way, so each instance triggers at most one load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoader : MonoBehaviour
{
    public string SceneName;

    public void LoadScene()
    {
        if (!IsSceneLoaded(SceneName))
        {
            SceneManager.LoadScene(SceneName, LoadSceneMode.Additive);
        }

        Destroy(gameObject);
    }

    bool IsSceneLoaded(string sceneName)
    {
        // Counts only scenes currently loaded, so the check matches by name and not by build
        // index.
        var sceneCount = SceneManager.sceneCount;
        for (int i = 0; i < sceneCount; i++)
        {
            var scene = SceneManager.GetSceneAt(i);

            if (scene.name == sceneName)
            {
                return true;
            }
        }

        return false;
    }
}
