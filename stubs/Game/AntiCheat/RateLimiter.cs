// Stand-in for the game's server command rate limiter: plain replacement so RogueGolf runs without the game; not the game's code.
namespace AntiCheat
{
    // A value type so every player copy owns its own. A command arriving less than minInterval after the previous one is a strike and is refused; suspicionLimit strikes
    // mark the sender suspicious, confirmationLimit strikes confirm it; a quiet gap of resetGap clears the strikes.
    public struct RateLimiter
    {
        public float minInterval; public int suspicionLimit; public int confirmationLimit; public float resetGap;
        public int strikes; public double lastTime; bool used;
        public RateLimiter(float minInterval, int suspicionLimit = 10, int confirmationLimit = 20, float resetGap = 1f)
        { this.minInterval = minInterval; this.suspicionLimit = suspicionLimit; this.confirmationLimit = confirmationLimit; this.resetGap = resetGap; strikes = 0; lastTime = 0; used = false; }
        public bool TryAct() => TryAct(Mirror.NetworkTime.time);
        public bool TryAct(double now)
        {
            double gap = used ? now - lastTime : double.PositiveInfinity;
            if (gap >= resetGap) strikes = 0;
            if (gap < minInterval) { strikes++; return false; }
            lastTime = now; used = true; return true;
        }
        public void Reset() { strikes = 0; used = false; }
    }
}
