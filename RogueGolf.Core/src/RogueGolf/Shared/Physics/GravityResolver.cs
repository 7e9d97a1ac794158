/*
 * Combines gravity factors from named sources: ordinary factors and timed overrides, each kept per
 * source, so a setter replaces any earlier entry under the same key. Resolve asks Winner for the
 * highest-priority override whose deadline is still ahead and otherwise returns Underlying. Expire
 * prunes overrides that are past their deadline, but Resolve gives the same result without it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RogueGolf.Shared.Physics
{
    // The underlying product of ordinary factors is formed first; a present
    // Override wins completely, the highest priority among Overrides first.
    // When there is no Override, ordinary factors multiply, so their order
    // cannot change the result.
    public sealed class GravityResolver
    {
        readonly Dictionary<string, float> ordinary = new Dictionary<string, float>();
        readonly Dictionary<string, Override> overrides = new Dictionary<string, Override>();

        public sealed class Override
        {
            public string Source; public float Total; public int Priority; public double Until;
        }

        /// <summary>
        /// Ordinal sorting gives Inspect a stable listing order.
        /// </summary>
        public IEnumerable<KeyValuePair<string, float>> Ordinary { get { return ordinary.OrderBy(x => x.Key, StringComparer.Ordinal); } }
        /// <summary>
        /// Equal priorities fall back to ordinal source order, so of two priority-5 overrides, "a"
        /// beats "b".
        /// </summary>
        public IEnumerable<Override> Overrides { get { return overrides.Values.OrderByDescending(x => x.Priority).ThenBy(x => x.Source, StringComparer.Ordinal); } }
        /// <summary>
        /// An empty set gives 1. Each factor is validated only on its own, so the product can leave
        /// 0.1 to 16: two sources at 16 give 256.
        /// </summary>
        public float Underlying { get { return ordinary.Values.Aggregate(1f, (a, b) => a * b); } }

        public void SetOrdinary(string source, float factor) { Validate(source, factor); ordinary[source] = factor; }
        public void RemoveOrdinary(string source) { ordinary.Remove(source); }
        public void SetOverride(string source, float total, int priority, double until)
        {
            Validate(source, total);
            if (double.IsNaN(until) || double.IsInfinity(until)) throw new ArgumentException("Invalid deadline");
            overrides[source] = new Override { Source = source, Total = total, Priority = priority, Until = until };
        }
        public void RemoveOverride(string source) { overrides.Remove(source); }
        /// <summary>
        /// The comparison is strict: an override with Until 10 still wins at 9.99 but not at 10.
        /// </summary>
        public Override Winner(double now) { return Overrides.FirstOrDefault(x => x.Until > now); }
        public float Resolve(double now) { var winner = Winner(now); return winner == null ? Underlying : winner.Total; }
        /// <summary>
        /// ToArray takes a snapshot before removal, since the dictionary cannot change while it is
        /// being enumerated.
        /// </summary>
        public void Expire(double now) { foreach (var e in overrides.Values.Where(x => x.Until <= now).ToArray()) overrides.Remove(e.Source); }
        static void Validate(string source, float value)
        {
            // Rejects empty sources, NaN, infinities and values outside 0.1 to 16.
            if (string.IsNullOrEmpty(source) || float.IsNaN(value) || float.IsInfinity(value) || value < .1f || value > 16f) throw new ArgumentException("Invalid gravity contribution");
        }
        public string Inspect(double now)
        {
            return "Underlying: " + Underlying.ToString("F3") + "x [" + string.Join(", ", Ordinary.Select(x => x.Key + "=" + x.Value.ToString("F3")).ToArray()) + "]" +
                "\nOverrides: " + string.Join(", ", Overrides.Select(x => x.Source + " total=" + x.Total.ToString("F3") + " priority=" + x.Priority + " remaining=" + Math.Max(0, x.Until - now).ToString("F1")).ToArray()) +
                "\nWinning: " + (Winner(now) == null ? "none" : Winner(now).Source) + "; FINAL: " + Resolve(now).ToString("F3") + "x";
        }
    }
}
