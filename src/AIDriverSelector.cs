/*
 * Enables one randomly chosen driver object each time this component is enabled, and disables that
 * same one on disable.
 */
using UnityEngine;

public class AIDriverSelector : MonoBehaviour
{
    public GameObject[] Drivers { get { return drivers; } }

    [SerializeField] private GameObject[] drivers;

    private int driverIndex;

    void OnEnable()
    {
        driverIndex = Random.Range(0, drivers.Length);
        drivers[driverIndex].SetActive(true);
    }

    void OnDisable() 
    {
        drivers[driverIndex].SetActive(false);
    }
}
