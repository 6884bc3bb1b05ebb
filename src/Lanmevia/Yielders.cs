using System.Collections.Generic;
using UnityEngine;

namespace Lanmevia
{
    /// <summary>
    /// Cached yield instructions, so that coroutines don't allocate a new one each wait.
    /// </summary>
    public static class Yielders
    {
        private static readonly Dictionary<float, WaitForSeconds> _timeInterval = new Dictionary<float, WaitForSeconds>();

        public static WaitForEndOfFrame EndOfFrame { get; } = new WaitForEndOfFrame();

        public static WaitForSeconds Get(float seconds)
        {
            if (!_timeInterval.TryGetValue(seconds, out WaitForSeconds wait))
            {
                wait = new WaitForSeconds(seconds);
                _timeInterval.Add(seconds, wait);
            }
            return wait;
        }
    }
}
