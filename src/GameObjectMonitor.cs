/*
 * Registers the object with CharacterManager whenever it is enabled or started, and unregisters it
 * on destroy. Both steps are skipped while the application is quitting.
 */
using Lanmevia;
using UnityEngine;

public class GameObjectMonitor : MonoBehaviour
{
    [SerializeField]
    bool startOff;

    bool hasStarted;

    protected void OnEnable()
    {
        Start();
    }

    protected void Start()
    {
        if(!GameManager.applicationIsQuitting)
            if (CharacterManager.HasInstance)
                CharacterManager.Instance.RegisterObject(this);
        // hasStarted limits startOff to the first run, so later enables leave the object active.
        if (startOff && !hasStarted)
            gameObject.SetActive(false);
        hasStarted = true;
    }

    private void OnDestroy()
    {
        if (!GameManager.applicationIsQuitting)
            if (CharacterManager.HasInstance)
                CharacterManager.Instance.UnregisterObject(this);
    }
}
