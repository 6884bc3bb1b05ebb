/*
 * Shows the player's name on the map when its icon is selected and hides the info panel on
 * deselect.
 */
using Lanmevia;

public class PlayerIcon : MapIconController
{
    #region Unity Functions

    private void OnEnable()
    {
        OnIconDeselected.AddListener(Singleton<MapIconManager>.Instance.HideInfo);

        string playerName;
        // The campaign picks the name, and any campaign other than the two listed gets the Classic
        // name.
        switch (GameManager.CurrentCampaign)
        {
            case Campaign.Classic:
                playerName = "Meredith";
                break;
            case Campaign.SeasonsGreetings:
                playerName = "Thomas";
                break;
            default:
                playerName = "Meredith";
                break;
        }

        // The lambda captures the name chosen at enable time.
        OnIconSelected.AddListener(() => { Singleton<MapIconManager>.Instance.ShowInfo(playerName, ""); });
    }

    #endregion
}
