namespace Lake.Audio
{
    /// <summary>
    /// The game's FMOD event paths, imported with using static; none is named yet.
    /// </summary>
    public static class FMODEvents
    {
    }
}
