/*
 * Holds the registry that WildlifeEvents join and leave on enable and disable, and asks each event
 * every frame to resize its trigger.
 */
using Lanmevia;
using System.Collections.Generic;
using System.Linq;

public class AIWildlifeManager : Singleton<AIWildlifeManager>
{
    public List<WildlifeEvent> Wildlife = new List<WildlifeEvent>();

    private void Update()
    {
        if (this.Wildlife != null && this.Wildlife.Count > 0)
        {
            // Iterates a copy, so events that remove themselves during the loop do not break the
            // enumeration.
            foreach (WildlifeEvent wildlifeEvent in this.Wildlife.ToList())
            {
                wildlifeEvent.UpdateCollider();
            }
        }
    }
}
