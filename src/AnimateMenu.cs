/*
 * Shows and hides an options panel by playing its "OptionsOpen" clip forwards to open and
 * backwards to close, and swaps its visibility with the main menu buttons. The NoAnimation methods
 * make the same swap at once.
 */
using UnityEngine;

public class AnimateMenu : MonoBehaviour
{
    public Animation Animation;
    public GameObject MainMenuButtons;    

    private void OnEnable()
    {
        // This is important!
        gameObject.SetActive(true);

        // Falls back to the Animation component on this object when none is assigned.
        if (Animation == null)
        {
            Animation = GetComponent<Animation>();
        }


        // Speed 1 from time 0 plays the clip forward from its start, even if a reverse close was
        // part-way through.
        Animation["OptionsOpen"].speed = 1;
        Animation["OptionsOpen"].time = 0;
        Animation.Play("OptionsOpen");
    }

    public void AnimateDisable()
    {
        if (Animation == null)
        {
            Animation = GetComponent<Animation>();
        }

        Animation["OptionsOpen"].speed = -1;
        // With speed -1, starting at the clip's length plays it backwards to time 0, which
        // reverses the open.
        Animation["OptionsOpen"].time = Animation["OptionsOpen"].length;
        Animation.Play("OptionsOpen");
    }

    private void Disable()
    {
        // Acts only once a reverse playback has reached its start, so calls made while opening or
        // mid-close do nothing.
        if (Animation["OptionsOpen"].speed == -1 &&
            Animation["OptionsOpen"].time <= 0)
        {
            // This is important!
            gameObject.SetActive(false);
            MainMenuButtons.gameObject.SetActive(true);
        }
    }

    public void DisableNoAnimation()
    {
        // This is important!
        gameObject.SetActive(false);
        MainMenuButtons.gameObject.SetActive(true);
    }

    public void EnableNoAnimation()
    {
        // This is important!
        gameObject.SetActive(true);
        MainMenuButtons.gameObject.SetActive(false);
    }
}
