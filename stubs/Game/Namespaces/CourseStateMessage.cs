// Stand-in for the game's course state sync (namespace Course.Event): the server tells clients the hole, the match state and the next-match time; not the game's code.
using Mirror;

namespace Course.Event
{
    public struct CourseStateMessage : NetworkMessage
    {
        public string courseName;
        public int holeCount, holeIndex;
        public MatchState matchState;
        public double stateEndTime;   // countdown end, hole time limit or next-match time, in NetworkTime

        internal static void RegisterSerializers()
        {
            Writer<CourseStateMessage>.write = (w, m) => { w.WriteString(m.courseName ?? ""); w.WriteInt(m.holeCount); w.WriteInt(m.holeIndex); w.WriteInt((int)m.matchState); w.WriteDouble(m.stateEndTime); };
            Reader<CourseStateMessage>.read = r => new CourseStateMessage { courseName = r.ReadString(), holeCount = r.ReadInt(), holeIndex = r.ReadInt(), matchState = (MatchState)r.ReadInt(), stateEndTime = r.ReadDouble() };
        }
    }
}
