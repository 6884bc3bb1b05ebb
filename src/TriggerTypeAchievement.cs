/// <summary>
/// Holds the platform achievement ID for a trigger-unlocked achievement.
/// </summary>
public struct TriggerTypeAchievement
{
    public string achId { get; }
    public TriggerTypeAchievement(string achId)
    {
        this.achId = achId;
    }
}
