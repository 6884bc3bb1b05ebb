/// <summary>
/// Interface for custom save/load handlers.
/// </summary>
public interface ISaveLoadHandler
{
    /// <summary>
    /// Save and Load take and return nothing, so any state they use belongs to the implementer.
    /// </summary>
    void Save();

    void Load();
}
