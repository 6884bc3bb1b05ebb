/// <summary>
/// Marks the data classes that a save file holds.
/// </summary>
public interface IPersistentData
{
}
