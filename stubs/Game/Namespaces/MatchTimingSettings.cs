// Stand-in for the game's match timing settings (namespace Core.Settings): plain numbers the course flow waits on; not the game's code.
using UnityEngine;

namespace Core.Settings
{
    public class MatchTimingSettings : ScriptableObject
    {
        public float CountdownSeconds = 3f;
        public float NextMatchDelaySeconds = 5f;
        public float StrokePenaltyUnfinished = 2f;  // strokes added for a hole not finished
        public static MatchTimingSettings CreateDefault() => CreateInstance<MatchTimingSettings>();
    }
}
