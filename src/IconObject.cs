/*
 * Data holders that pair a world object with the sprite renderer drawn for it on the minimap. The
 * subclasses mark what kind of icon it is, and two of them add a mail or quest key.
 */
using UnityEngine;

public class IconObject
{
    public SpriteRenderer icon { get; set; }
    public GameObject owner { get; set; }

    /// <summary>
    /// When true, the minimap keeps this icon at its owner's position even when the owner is far
    /// away, instead of clamping it to the circle edge.
    /// </summary>
    public bool IgnoreDistance;

    public Sprite SpriteInRange;
    public Sprite SpriteOutOfRange;
}


public class MailBoxObject : IconObject
{
    public Mail mail { get; set; }
}

public class Office : IconObject
{
    public Office()
    {
    }
}

public class TruckIcon : IconObject
{
    public TruckIcon()
    {
    }
}

public class PointOfInterestIcon : IconObject
{
    public PointOfInterestIcon()
    {
    }
}

public class QuestIcon : IconObject
{
    public string questName { get; set; }
    public QuestIcon()
    {
    }
}
