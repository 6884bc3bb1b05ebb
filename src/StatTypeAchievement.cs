/*
 * Caches one platform stat together with its achievement ID and unlock threshold; writes go to the
 * platform and the cache together.
 */
using PlatformFunc;

public class StatTypeAchievement {
    private int statValue;
    public string achId { get; }
    public string statId { get; }
    public int minStat { get; }
    public int maxStat { get; }
    public int StatValue
    {
        get
        {
            // int.MinValue marks a value not yet loaded. Reading then starts a GetStat request and
            // returns the cached field, which GetStatCallback overwrites when the platform
            // replies.
            if(statValue== int.MinValue) PlatformFunctionality.Instance.ActivePlatform.UserStats.GetStat(statId, GetStatCallback);
            return statValue;
        }
        set
        {
            PlatformFunctionality.Instance.ActivePlatform.UserStats.SetStat(statId, value);
            statValue = value;
        }
    }

    public StatTypeAchievement(string achId, string statId, int minStat, int maxStat) {
        this.achId = achId;
        this.statId = statId;
        this.minStat = minStat;
        this.maxStat = maxStat;
        statValue = int.MinValue;
    }

    private void GetStatCallback(int value)
    {
        statValue = value;
    }
}
