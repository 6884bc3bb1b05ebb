/// <summary>
/// Kept alive across scene loads.
/// </summary>
public class AddressableSceneManager : SimpleSingleton<AddressableSceneManager>
{
    private void Awake()
    {
        //Persistent manager across all scene loads
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// This hides the base OnDestroy, so the cached instance is not cleared here.
    /// </summary>
    private void OnDestroy()
    {
        StopAllCoroutines();
    }
}
