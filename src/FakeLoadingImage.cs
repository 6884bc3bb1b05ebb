/*
 * Picks a random background sprite from the current campaign's set each time it is enabled and
 * shows it. It also keeps the sprite in a static slot that ChosenBackgroundImage hands out once.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class FakeLoadingImage : MonoBehaviour
{
    #region Inspector
    [SerializeField] private Image background;
    [SerializeField] [FormerlySerializedAs("backgroundImages")] private Sprite[] backgroundImagesClassic;
    [SerializeField] private Sprite[] backgroundImagesSegr;
    #endregion Inspector

    /// <summary>
    /// Any campaign without its own case falls back to the classic set.
    /// </summary>
    private Sprite[] backgroundImages
    {
        get
        {
            switch (GameManager.CurrentCampaign)
            {
                case Campaign.Classic:
                    return backgroundImagesClassic;
                case Campaign.SeasonsGreetings:
                    return backgroundImagesSegr;
            }
            return backgroundImagesClassic;
        }
    }
    private static Sprite _chosenBackgroundImage;
    /// <summary>
    /// Reading returns the stored sprite and clears it, so a second read before the next OnEnable
    /// yields null.
    /// </summary>
    public static Sprite ChosenBackgroundImage
    {
        get
        {
            var toReturn = _chosenBackgroundImage;
            _chosenBackgroundImage = null;
            return toReturn;
        }
    }

    private void OnEnable()
    {
        // The integer overload of Random.Range excludes its max, giving an index from 0 to
        // Length-1.
        _chosenBackgroundImage = backgroundImages[Random.Range(0, backgroundImages.Length)];
        background.sprite = _chosenBackgroundImage;
    }
}
