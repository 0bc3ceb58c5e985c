using UnityEngine;
using System.Collections.Generic;

namespace Bingo
{
    /// <summary>
    /// Shared yield instructions, so coroutines do not allocate a new one on every wait.
    /// </summary>
    public static class Yielders
    {
        static private WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();

        static private Dictionary<float, WaitForSeconds> waits = new Dictionary<float, WaitForSeconds>();

        static public WaitForFixedUpdate FixedUpdate
        {
            get { return fixedUpdate; }
        }

        /// <summary>
        /// One WaitForSeconds per distinct duration, created on first request.
        /// </summary>
        static public WaitForSeconds Get(float seconds)
        {
            WaitForSeconds wait;
            if (!waits.TryGetValue(seconds, out wait))
            {
                wait = new WaitForSeconds(seconds);
                waits.Add(seconds, wait);
            }
            return wait;
        }
    }
}
