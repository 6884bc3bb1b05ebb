/// <summary>
/// Path priority levels, from NONE as 0 up to HIGH as 3.
/// </summary>
public enum PathPrio
{
    NONE,
    LOW,
    MEDIUM,
    HIGH
}
