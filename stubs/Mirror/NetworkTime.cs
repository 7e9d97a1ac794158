// Stand-in for the Mirror networking library (NetworkTime): plain replacement so RogueGolf runs without Mirror; the server's clock, which a remote client follows from the server's time messages.
using UnityEngine;

namespace Mirror
{
    public static class NetworkTime
    {
        static double offset, last;
        static bool synced;

        /// <summary>The engine's unscaled time of this process.</summary>
        public static double localTime => Time.unscaledTimeAsDouble;

        /// <summary>
        /// The server's clock (its engine's unscaled time, so it does not jump when a host starts) on the server and the
        /// host; on a remote client the last server time received plus the local time since (never going back); the
        /// local time when offline.
        /// </summary>
        public static double time
        {
            get
            {
                if (NetworkServer.active) return NetworkServer.Now;
                if (!synced) return localTime;
                var t = localTime + offset;
                if (t < last) t = last;
                return last = t;
            }
        }

        internal static void OnServerTime(double serverTime)
        {
            offset = serverTime - localTime;
            synced = true;
        }

        internal static void ResetClient() { synced = false; offset = 0; last = 0; }
    }
}
