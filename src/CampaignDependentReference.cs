using System;
using UnityEngine;

/// <summary>
/// Serializable, so both campaign values can be set per field in the inspector.
/// </summary>
[Serializable]
public class CampaignDependentReference<T>
{
    /**********************************************
    * NOTE: Campaign enum object is kinda limited.
    * There is no reasy way to ensure exhaustion either using this
    * or using a `Dictionary<Campaign, T>`.
    * If we add more campaigns in the future, we will need to determine
    * a way to ensure Classic & SeasonsGreetings are always set, or have a better
    * approach for this class.
    *
    * We could put a requirement that Classic should never be null, and default always to Classic,
    * which is probably what we want to do at the time of writing.
    **********************************************/

    /// <summary>
    /// Value for the base game
    /// </summary>
    [SerializeField]
    private T Classic;
    /// <summary>
    /// Value for Christmas DLC
    /// </summary>
    [SerializeField]
    private T Segr;

    /// <summary>
    /// Creates empty container to store campaign-dependent values
    /// </summary>
    public CampaignDependentReference()
    {
    }

    /// <summary>
    /// Reads for the campaign active at call time, so the result follows campaign changes.
    /// </summary>
    public T GetValue()
    {
        return GetValue(GameManager.CurrentCampaign);
    }

    /// <summary>
    /// Any campaign other than the two listed reads the Classic value.
    /// </summary>
    public T GetValue(Campaign campaign)
    {
        return campaign switch
        {
            Campaign.Classic => Classic,
            Campaign.SeasonsGreetings => Segr,
            _ => Classic
        };
    }

    public void SetValue(T value)
    {
        SetValue(value, GameManager.CurrentCampaign);
    }

    /// <summary>
    /// Unknown campaigns write to Classic, which mirrors GetValue.
    /// </summary>
    public void SetValue(T value, Campaign campaign)
    {
        switch (campaign)
        {
            case Campaign.Classic:
                Classic = value;
                return;
            case Campaign.SeasonsGreetings:
                Segr = value;
                return;
            default:
                Classic = value;
                return;
        }
    }
}
