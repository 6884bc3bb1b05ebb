/*
 * Lets a UI button open a store page. The button is fetched in Awake, so Awake must run before
 * OnEnable. OnEnable makes the button interactable only when currentURL is non-empty, and
 * OpenStorePage passes steamURL to Application.OpenURL.
 */
using UnityEngine;
using UnityEngine.UI;

public class StorePageLink : MonoBehaviour
{
    [SerializeField] private string xboxOneURL;
    [SerializeField] private string xboxSeriesURL;
    [SerializeField] private string ps4URL;
    [SerializeField] private string ps5URL;
    [SerializeField] private string steamURL = "https://store.steampowered.com/app/2450860/Lake__Seasons_Greetings/";
    [SerializeField] private string drmFreeURL = string.Empty;

    private Button button;

    private string currentURL => 
         steamURL;

    private void Awake()
    {
        button = GetComponent<Button>();
    }

    private void OnEnable()
    {
        button.interactable = !string.IsNullOrEmpty(currentURL);
    }

    public void OpenStorePage()
    {
        Application.OpenURL(steamURL);
    }
}
