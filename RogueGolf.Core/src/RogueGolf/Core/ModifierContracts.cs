/*
 * Defines modifier effects, checks their settings, and tracks which ones are active. It also
 * merges active modifiers into per-parameter multipliers and picks voting candidates by weight. A
 * ModifierRegistry indexes definitions by Id. A ModifierManager keeps the active instances and
 * turns them into EffectValues through Registry.Compose. ActiveModifier counts down timed effects
 * as holes finish. ScalarLease applies a multiplier to an outside value and can put the original
 * back. ProgressionSettings maps run progress to a phase and to the rarity weight used in each
 * phase.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RogueGolf.Core
{
    /// <summary>
    /// Immutable description of one modifier, with either its own contributions or a single
    /// contribution built from Channel and Factor.
    /// </summary>
    public sealed class ModifierDefinition
    {
        private readonly Contribution[] contributions;
        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        public ModifierRarity Rarity { get; }
        public EffectDuration Duration { get; }
        public StackPolicy Stacking { get { return StackPolicy.Unique; } }
        public string ExclusiveGroup { get; }
        public EffectChannel Channel { get; }
        public float Factor { get; }
        public int Weight { get; }
        /// <summary>
        /// Returns a fresh array on each read, so callers cannot change the stored contributions.
        /// </summary>
        public Contribution[] Contributions { get { return contributions.ToArray(); } }
        public Mechanic Rule { get; }
        /// <summary>
        /// True only when the definition has no mechanic rule.
        /// </summary>
        public bool TemporarySafe { get { return Rule == Mechanic.None; } }
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a factor outside ValidFactor is accepted when
        /// explicit contributions are given. Channel must be nonzero and fit in the low 16 bits.
        /// With no contributions, ShotPower maps to ShotPower, Gravity maps to Gravity, and any
        /// other channel maps to BallMass. Factor 1.5 on ShotPower for a run gives the description
        /// "&lt;rarity&gt; | 150% ball shot speed. For this run."
        /// </summary>
        public ModifierDefinition(string id, string name, ModifierRarity rarity, EffectChannel channel, float factor, string group = "", EffectDuration duration = EffectDuration.Run, int weight = 1, Contribution[] contributions = null, Mechanic rule = Mechanic.None, string description = null) { if (string.IsNullOrEmpty(id) || !ValidFactor(factor) && contributions == null || weight < 1 || weight > 100 || channel == 0 || ((int)channel & ~0xFFFF) != 0) throw new ArgumentException("Invalid modifier definition"); this.contributions=contributions!=null?(Contribution[])contributions.Clone():new[]{new Contribution(channel==EffectChannel.ShotPower?Parameter.ShotPower:channel==EffectChannel.Gravity?Parameter.Gravity:Parameter.BallMass,factor)}; Rule=rule;Id=id; Name = name; Rarity = rarity; Channel = channel; Factor = factor; ExclusiveGroup = group; Duration = duration; Weight = weight; var percent = (factor*100f).ToString("0", CultureInfo.InvariantCulture)+"%"; Description = description ?? rarity + " | " + percent + " " + (channel==EffectChannel.ShotPower?"ball shot speed":channel==EffectChannel.Gravity?"global gravity":"ball mass") + ". " + (duration==EffectDuration.Run?"For this run.":"Next hole only."); }
        /// <summary>
        /// Accepts only finite factors from 0.1 to 4 inclusive.
        /// </summary>
        public static bool ValidFactor(float f) { return VoteSettings.Finite(f) && f >= 0.1f && f <= 4f; }
    }

    /// <summary>
    /// Holds the five factor presets plus an ordinal-keyed tuning table, whose runtime values fall
    /// back to RogueGolfDefaults.
    /// </summary>
    public sealed class ModifierSettings
    {
        private readonly Dictionary<string, float> extra;
        public KeyValuePair<string, float>[] Extra { get { return extra.OrderBy(p => p.Key, StringComparer.Ordinal).ToArray(); } }
        /// <summary>
        /// Missing keys return fallback, so an absent tuning entry means the default value.
        /// </summary>
        public float Get(string key, float fallback) { float f; return extra.TryGetValue(key, out f) ? f : fallback; }
        public float Interval { get { return Get("IntervalSeconds", RogueGolfDefaults.IntervalSeconds); } }
        public float ImpactThreshold { get { return Get("ImpactThreshold", RogueGolfDefaults.ImpactThreshold); } }
        public float ExplosionCooldown { get { return Get("ExplosionCooldown", RogueGolfDefaults.ExplosionCooldown); } }
        public float ExplosionRadius { get { return Get("ExplosionRadius", RogueGolfDefaults.ExplosionRadius); } }
        public float PowerSurge { get; }
        public float HeavyBall { get; }
        public float Featherweight { get; }
        public float LowGravity { get; }
        public float HighGravity { get; }
        /// <summary>
        /// Each preset must pass ValidFactor and point the right way: power from 1 to 3, heavy and
        /// high at least 1, feather and low at most 1. ToDictionary throws on a duplicate tuning
        /// key. The extra table must be built before the runtime range check, because Interval and
        /// the other values read from it.
        /// </summary>
        public ModifierSettings(float power=RogueGolfDefaults.PowerSurge,float heavy=RogueGolfDefaults.HeavyBall,float feather=RogueGolfDefaults.Featherweight,float low=RogueGolfDefaults.LowGravity,float high=RogueGolfDefaults.HighGravity,IEnumerable<KeyValuePair<string,float>> tuning=null){ if(!ModifierDefinition.ValidFactor(power)||!ModifierDefinition.ValidFactor(heavy)||!ModifierDefinition.ValidFactor(feather)||!ModifierDefinition.ValidFactor(low)||!ModifierDefinition.ValidFactor(high)||power<1||power>3||heavy<1||feather>1||low>1||high<1) throw new ArgumentOutOfRangeException("power"); extra=tuning==null?new Dictionary<string,float>():tuning.ToDictionary(p=>p.Key,p=>p.Value,StringComparer.Ordinal); if(extra.Count>256||extra.Any(p=>p.Key.Length>64||!VoteSettings.Finite(p.Value)||p.Value<.01f||p.Value>120f))throw new ArgumentException("Invalid tuning"); if(Interval<5||Interval>120||ImpactThreshold<5||ImpactThreshold>80||ExplosionCooldown<.5f||ExplosionCooldown>30||ExplosionRadius<1||ExplosionRadius>12)throw new ArgumentException("Unsafe runtime settings"); PowerSurge=power;HeavyBall=heavy;Featherweight=feather;LowGravity=low;HighGravity=high; }
    }

    /// <summary>
    /// Per-run state of one chosen modifier. RemainingHoles of -1 means it lasts the whole run and
    /// never expires through CompleteHole.
    /// </summary>
    public sealed class ActiveModifier
    {
        public string Id { get; }
        public int FirstHole { get; }
        public int RemainingHoles { get; private set; }
        public bool Suspended { get; set; }
        public int Variant { get; set; }
        public ActiveModifier(string id,int firstHole,int remaining=-1,bool suspended=false){Id=id;FirstHole=firstHole;RemainingHoles=remaining;Suspended=suspended;}
        /// <summary>
        /// Counts each hole at most once, and only from FirstHole onward. For example, with
        /// FirstHole 3 and one hole remaining, CompleteHole(2) returns false, CompleteHole(3)
        /// returns true, and a repeat CompleteHole(3) returns false.
        /// </summary>
        public bool CompleteHole(int hole){if(hole<FirstHole||hole<=lastCompleted||RemainingHoles<1)return false;lastCompleted=hole;RemainingHoles--;return RemainingHoles==0;}
        int lastCompleted=-1;
        /// <summary>
        /// Carries over lastCompleted and Variant so a copy does not count the same hole again.
        /// </summary>
        public ActiveModifier Copy(){return new ActiveModifier(Id,FirstHole,RemainingHoles,Suspended){lastCompleted=lastCompleted,Variant=Variant};}
    }

    /// <summary>
    /// A default instance has a null array, so every parameter reads as 1.
    /// </summary>
    public readonly struct EffectValues
    {
        private readonly float[] values;
        public float this[Parameter parameter] { get { return values==null?1f:values[(int)parameter]; } }
        public float ShotPower { get { return this[Parameter.ShotPower]; } }
        public float Gravity { get { return this[Parameter.Gravity]; } }
        /// <summary>
        /// Combined gravity on the ball never drops below 0.2.
        /// </summary>
        public float EffectiveBallGravity { get { return Math.Max(.2f,Gravity*this[Parameter.BallGravity]); } }
        /// <summary>
        /// Ratio of the floored ball gravity to global gravity. For example, Gravity 0.5 with
        /// BallGravity 0.2 gives 0.1, which is raised to 0.2, so the scale is 0.4.
        /// </summary>
        public float BallGravityScale { get { return EffectiveBallGravity/Gravity; } }
        public float BallMass { get { return this[Parameter.BallMass]; } }
        /// <summary>
        /// Writes slots 0, 1 and 2 by position and leaves every other parameter at 1.
        /// </summary>
        public EffectValues(float shot,float gravity,float mass){values=Enumerable.Repeat(1f,(int)Parameter.Count).ToArray();values[0]=shot;values[1]=gravity;values[2]=mass;}
        public EffectValues(float[] source){values=(float[])source.Clone();}
        public static EffectValues Normal { get { return new EffectValues(1f, 1f, 1f); } }
    }

    /// <summary>
    /// Lookup of definitions by Id, plus the composition and validation of active modifier lists.
    /// </summary>
    public sealed class ModifierRegistry
    {
        private readonly Dictionary<string, ModifierDefinition> definitions;
        private readonly ModifierSettings settings;
        /// <summary>
        /// ToDictionary throws if two definitions share an Id.
        /// </summary>
        public ModifierRegistry(IEnumerable<ModifierDefinition> source,ModifierSettings settings=null){this.settings=settings??new ModifierSettings();definitions=source.ToDictionary(d=>d.Id,StringComparer.Ordinal);}
        public ModifierDefinition Get(string id) { ModifierDefinition d; return definitions.TryGetValue(id, out d) ? d : null; }
        public ModifierDefinition[] Definitions { get { return definitions.Values.OrderBy(d => d.Id, StringComparer.Ordinal).ToArray(); } }
        public static ModifierRegistry Create(ModifierSettings s) { return new ModifierRegistry(CanonicalCatalog.Create(s), s); }
        /// <summary>
        /// Starts every parameter at 1 and multiplies in the contributions of each non-suspended
        /// modifier, in ordinal Id order so floating-point results repeat exactly. RandomRules adds
        /// the contributions of the temporary rule chosen by Variant. Other rules add
        /// CanonicalCatalog.Variation. Two ShotPower ×1.5 modifiers give 2.25 before clamping.
        /// Gravity is floored at 0.2, then each slot is clamped to the catalog range. Slot 3 is
        /// capped at 4 unless a DunkGolf modifier is active.
        /// </summary>
        public EffectValues Compose(IEnumerable<ActiveModifier> effects){var factors=Enumerable.Repeat(1d,(int)Parameter.Count).ToArray();bool dunk=false;foreach(var e in effects.Where(e=>!e.Suspended).OrderBy(e=>e.Id,StringComparer.Ordinal)){var d=Get(e.Id)??throw new ArgumentException("Unknown effect");dunk|=d.Rule==Mechanic.DunkGolf;foreach(var c in d.Contributions.Concat(d.Rule==Mechanic.RandomRules?Get(CanonicalCatalog.TemporaryRuleId(e.Variant)).Contributions:CanonicalCatalog.Variation(d.Rule,e.Variant,settings)))factors[(int)c.Parameter]*=c.Factor;}factors[1]=Math.Max(.2,factors[1]);return new EffectValues(factors.Select((v,i)=>Clamp(v,CanonicalCatalog.Minimum((Parameter)i),i==3&&!dunk?4:CanonicalCatalog.Maximum((Parameter)i))).ToArray());}
        static float Clamp(double x,double min,double max)=>(float)Math.Max(min,Math.Min(max,x));
        /// <summary>
        /// Throws on failure instead of returning a result. The expected RemainingHoles is -1 for
        /// run-duration effects outside PerHole and 1 otherwise, the same value Activate sets. A
        /// non-zero Variant is allowed only for timed rules. An empty ExclusiveGroup never
        /// conflicts.
        /// </summary>
        public void Validate(ActiveModifier[] effects,string[] available,PersistenceMode persistence=PersistenceMode.StackForRun){if(available.Distinct().Count()!=available.Length||available.Any(id=>Get(id)==null)||effects.Select(e=>e.Id).Distinct().Count()!=effects.Length)throw new ArgumentException("Unknown or duplicate modifiers");var groups=new HashSet<string>();foreach(var e in effects){var d=Get(e.Id);if(d==null||!available.Contains(e.Id)||e.FirstHole<0||e.FirstHole>999||e.Variant<0||e.Variant>31||!(CanonicalCatalog.IsTimed(d.Rule)||e.Variant==0)||e.RemainingHoles!=((d.Duration==EffectDuration.Run&&persistence!=PersistenceMode.PerHole)?-1:1)||d.ExclusiveGroup!=""&&!groups.Add(d.ExclusiveGroup))throw new ArgumentException("Invalid active modifier");}}
    }

    /// <summary>
    /// Owns the active list for a run and controls activation, expiry, suspension and candidate
    /// draws.
    /// </summary>
    public sealed class ModifierManager
    {
        private readonly HashSet<string> available;
        private readonly List<ActiveModifier> active=new List<ActiveModifier>();
        public ModifierRegistry Registry { get; }
        /// <summary>
        /// Returns copies. While a breather hole is pending, every copy is marked suspended, so no
        /// modifier adds to Values.
        /// </summary>
        public ActiveModifier[] Active { get { return active.Select(e => { var a = e.Copy(); if (breatherHole >= 0) a.Suspended = true; return a; }).ToArray(); } }
        public string[] Available { get { return available.OrderBy(id => id, StringComparer.Ordinal).ToArray(); } }
        public EffectValues Values { get { return Registry.Compose(Active); } }
        /// <summary>
        /// -1 means no breather is pending.
        /// </summary>
        int breatherHole=-1;
        public Func<ModifierDefinition,bool> ContextAllows {get;set;}=d=>true;
        /// <summary>
        /// Keeps only known ids whose channel bits all fall within capabilities.
        /// </summary>
        public ModifierManager(ModifierRegistry registry,IEnumerable<string> enabled,EffectChannel capabilities){Registry=registry;available=new HashSet<string>(enabled.Where(id=>registry.Get(id)!=null&&(registry.Get(id).Channel&capabilities)==registry.Get(id).Channel));}
        /// <summary>
        /// Rejects an id already active, or one whose non-empty exclusive group is already held by
        /// an active modifier.
        /// </summary>
        public bool CanActivate(string id){var d=Registry.Get(id);return d!=null&&ContextAllows(d)&&available.Contains(id)&&!active.Any(a=>a.Id==id||(d.ExclusiveGroup!=""&&Registry.Get(a.Id).ExclusiveGroup==d.ExclusiveGroup));}
        public bool HasEligible { get { return Available.Any(CanActivate); } }
        /// <summary>
        /// Run-duration effects get -1 remaining holes unless persistence is PerHole. Everything
        /// else lasts one hole.
        /// </summary>
        public bool Activate(string id,int firstHole,PersistenceMode persistence=PersistenceMode.StackForRun){if(firstHole<0||firstHole>999||!CanActivate(id))return false;var d=Registry.Get(id);active.Add(new ActiveModifier(id,firstHole,d.Duration==EffectDuration.Run&&persistence!=PersistenceMode.PerHole?-1:1));return true;}
        /// <summary>
        /// The breather ends at the first completed hole at or after breatherHole. Returns true if
        /// any modifier expired or the breather ended.
        /// </summary>
        public bool CompleteHole(int hole){var cleared = breatherHole >= 0 && hole >= breatherHole;if (cleared) breatherHole = -1;return active.RemoveAll(e=>e.CompleteHole(hole))>0|cleared;}
        /// <summary>
        /// Only one breather is kept, so a later call replaces an earlier one.
        /// </summary>
        public void SuspendForHole(int hole) { if (hole < 0 || hole > 999) throw new ArgumentOutOfRangeException("hole"); breatherHole = hole; }
        public bool Remove(string id)=>active.RemoveAll(e=>e.Id==id)>0;
        /// <summary>
        /// Returns false when the modifier is not active or already has the requested state.
        /// </summary>
        public bool Suspend(string id,bool value){var a=active.FirstOrDefault(e=>e.Id==id);if(a==null||a.Suspended==value)return false;a.Suspended=value;return true;}
        /// <summary>
        /// Variants from 0 to 31 are accepted, and only for timed rules.
        /// </summary>
        public bool SetVariant(string id,int variant){var a=active.FirstOrDefault(e=>e.Id==id);if(a==null||variant<0||variant>31||!CanonicalCatalog.IsTimed(Registry.Get(id).Rule))return false;a.Variant=variant;return true;}
        /// <summary>
        /// Draws by weight without replacement from the eligible definitions, in ordinal Id order.
        /// With weights [3,1] and a draw in the range 0 to 3, draws 0–2 pick the first and 3 picks
        /// the second. A skip option is added only when at least one real candidate exists.
        /// </summary>
        public VoteOption[] Candidates(int count,bool skip,RunRandom random){if(count<1||count>5)throw new ArgumentOutOfRangeException("count");var pool=Available.Where(CanActivate).Select(Registry.Get).ToList();var result=new List<VoteOption>();while(pool.Count>0&&result.Count<count){int r=random.Next(pool.Sum(d=>d.Weight)),i=0;while(r>=pool[i].Weight)r-=pool[i++].Weight;var d=pool[i];pool.RemoveAt(i);result.Add(new VoteOption(d.Id,d.Name,d.Description));}if(result.Count>0&&skip)result.Add(new VoteOption("skip","Skip","No new modifier. Uses one shared skip."));return result.ToArray();}
        /// <summary>
        /// Also ends any pending breather.
        /// </summary>
        public void Clear(){active.Clear();breatherHole=-1;}
    }

    /// <summary>
    /// Temporarily scales an outside float and remembers its value before the first change.
    /// </summary>
    public sealed class ScalarLease
    {
        private readonly Func<float> read;
        private readonly Action<float> write;
        private bool owned;
        private float baseline;
        public ScalarLease(Func<float> read, Action<float> write) { this.read = read; this.write = write; }
        /// <summary>
        /// The baseline is read once, so factors replace each other instead of stacking. From a
        /// value of 10, Apply(2) writes 20 and then Apply(3) writes 30, not 60.
        /// </summary>
        public void Apply(float factor)
        {
            if (!VoteSettings.Finite(factor) || factor <= 0 || factor > 10) throw new ArgumentOutOfRangeException("factor");
            // Factor 1 is treated as a restore, not as writing baseline × 1.
            if (factor == 1f) { Restore(); return; }
            if (!owned) { baseline = read(); owned = true; }
            write(baseline * factor);
        }
        /// <summary>
        /// Does nothing unless a baseline was captured, so repeated calls are harmless.
        /// </summary>
        public void Restore() { if (!owned) return; write(baseline); owned = false; }
    }

    /// <summary>
    /// Validated settings for run progression: selection, skips, boss rounds, phase thresholds and
    /// rarity weights.
    /// </summary>
    public sealed class ProgressionSettings
    {
        public SelectionMode Selection {get;} public PersistenceMode Persistence {get;} public SkipMode Skips {get;} public SkipBehavior SkipEffect {get;}
        public bool BossEnabled {get;} public int BossInterval {get;} public bool RandomSkips {get;} public int RandomSkipWeight {get;} public int RandomModifierWeight {get;}
        readonly int[] tiers; readonly float[] thresholds; readonly Dictionary<string,int> weights;
        public int[] TierWeights { get { return (int[])tiers.Clone(); } }
        public float[] PhaseThresholds { get { return (float[])thresholds.Clone(); } }
        public KeyValuePair<string,int>[] ModifierWeights { get { return weights.OrderBy(p=>p.Key,StringComparer.Ordinal).ToArray(); } }
        /// <summary>
        /// Ids with no override use RogueGolfDefaults.ModifierWeight.
        /// </summary>
        public int Weight(string id) { int w; return weights.TryGetValue(id, out w) ? w : RogueGolfDefaults.ModifierWeight; }
        public ProgressionSettings(SelectionMode selection=SelectionMode.Vote,PersistenceMode persistence=PersistenceMode.StackForRun,SkipMode skips=SkipMode.SharedRun,SkipBehavior skipEffect=SkipBehavior.NoNewModifier,bool bossEnabled=true,int bossInterval=RogueGolfDefaults.BossInterval,bool randomSkips=false,int randomSkipWeight=RogueGolfDefaults.AutomaticSkipWeight,int randomModifierWeight=RogueGolfDefaults.AutomaticModifierWeight,int[] tierWeights=null,float[] phaseThresholds=null,IEnumerable<KeyValuePair<string,int>> modifierWeights=null){if(!Enum.IsDefined(typeof(SelectionMode),selection)||!Enum.IsDefined(typeof(PersistenceMode),persistence)||!Enum.IsDefined(typeof(SkipMode),skips)||!Enum.IsDefined(typeof(SkipBehavior),skipEffect)||bossInterval<1||bossInterval>99||randomSkipWeight<0||randomSkipWeight>10000||randomModifierWeight<1||randomModifierWeight>10000)throw new ArgumentException("Invalid progression settings");
            // Copies the inputs or defaults, so later changes to the caller's arrays have no
            // effect here.
            tiers=(int[])(tierWeights??RogueGolfDefaults.TierWeights).Clone();thresholds=(float[])(phaseThresholds??RogueGolfDefaults.PhaseThresholds).Clone();weights=modifierWeights==null?new Dictionary<string,int>():modifierWeights.ToDictionary(p=>p.Key,p=>p.Value,StringComparer.Ordinal);
            // Needs 14 tier weights and 4 thresholds that start at 0 and rise strictly, since
            // comparing the array to its distinct sorted form rejects repeats and disorder.
            if(tiers.Length!=14||tiers.Any(w=>w<0||w>10000)||thresholds.Length!=4||thresholds[0]!=0||thresholds.Any(p=>float.IsNaN(p)||float.IsInfinity(p)||p<0||p>15000)||!thresholds.SequenceEqual(thresholds.Distinct().OrderBy(p=>p))||weights.Count>128||weights.Any(p=>string.IsNullOrEmpty(p.Key)||p.Key.Length>32||p.Value<0||p.Value>10000))throw new ArgumentException("Invalid progression weights or bands");
            Selection=selection;Persistence=persistence;Skips=skips;SkipEffect=skipEffect;BossEnabled=bossEnabled;BossInterval=bossInterval;RandomSkips=randomSkips;RandomSkipWeight=randomSkipWeight;RandomModifierWeight=randomModifierWeight;
        }
        public bool IsBoss(int roundOrdinal)=>BossSchedule.IsBoss(roundOrdinal,BossEnabled,BossInterval);
        /// <summary>
        /// Clamps progress to 0–1 and scales it to percent, then picks the last threshold at or
        /// below it. With thresholds [0,25,50,75], progress 0.6 becomes 60, which is phase 2.
        /// </summary>
        public ProgressionPhase GetPhase(float progress){if(float.IsNaN(progress)||float.IsInfinity(progress))throw new ArgumentOutOfRangeException("progress");float p=Math.Max(0,Math.Min(1,progress))*100;int x=0;for(int i=1;i<thresholds.Length;i++)if(p>=thresholds[i])x=i;return(ProgressionPhase)x;}
        /// <summary>
        /// Slots 0–11 hold three rarity weights for each phase at index phase*3 plus the rarity's
        /// number. For example, phase 2 with rarity value 1 reads slot 7. Boss rounds use only slot
        /// 12 for Legendary and slot 13 for Boss and give 0 to everything else. Normal rounds
        /// always give Boss rarity 0.
        /// </summary>
        public int TierWeight(float progress,ModifierRarity rarity,bool boss){if(boss)return rarity==ModifierRarity.Boss?tiers[13]:rarity==ModifierRarity.Legendary?tiers[12]:0;if(rarity==ModifierRarity.Boss)return 0;int b=(int)GetPhase(progress);return tiers[b*3+(int)rarity];}
    }
}
