/*
 * Treats two Quest objects as equal when their Name strings match. A null Name hashes to 0, so
 * hashing stays consistent with Equals.
 */
using System.Collections.Generic;

internal class QuestNameEqualityComparer : IEqualityComparer<Quest>
{
    public static readonly QuestNameEqualityComparer Default = new QuestNameEqualityComparer();

    public bool Equals(Quest x, Quest y)
    {
        return x.Name == y.Name;
    }

    public int GetHashCode(Quest obj)
    {
        if (obj.Name == null)
        {
            return 0;
        }

        return obj.Name.GetHashCode();
    }
}
