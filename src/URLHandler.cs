/*
 * Opens a fixed feedback form, through either an instance or a static call, only in playtest
 * builds.
 */
using UnityEngine;

public class URLHandler : MonoBehaviour
{
    private const string URL = "https://forms.example/playtest-feedback";

    public void OpenURL()
    {
        if (BuildManager.PLAYTEST_BUILD)
            Application.OpenURL(URL);
    }

    public static void OpenURLStatic()
    {
        if (BuildManager.PLAYTEST_BUILD)
            Application.OpenURL(URL);
    }
}
