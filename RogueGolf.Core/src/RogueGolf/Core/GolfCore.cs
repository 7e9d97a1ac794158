/*
 * Gathers the small, plain-value rules of a golf modifier mode: checks that decide whether a peer
 * may join, geometry tests for the cup and the dunk rim, course progress and boss-round
 * arithmetic, and the text shown to players for active modifiers. Most types are static functions
 * of their arguments. The stateful types (AdmissionGate, GravityLease, ImpactRearm,
 * IntermissionGate) each keep one small piece of state, keyed by peer id, run id or hole, and the
 * timed ones must be given the same clock as `now` on every call. The presentation code composes
 * effects through ModifierRegistry, reads variant contributions from CanonicalCatalog, and formats
 * every factor through EffectPresentation.Number so that rows, details and summaries share one
 * number format.
 */
namespace RogueGolf.Core {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    
    public static class CompatibilityPolicy {
        /// <summary>
        /// A peer must report exactly this value as its policy in Matches.
        /// </summary>
        public const int Version = 1;
        /// <summary>
        /// AdmissionGate adds this value to the caller's `now` to get the deadline, so it is in the
        /// same units as that clock.
        /// </summary>
        public const double AdmissionTimeout = 12;

        /// <summary>
        /// Keyed by type name, each entry listing field names on that type. Lookups use the default
        /// ordinal, case-sensitive string comparer.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, string[]> Fields =
            new Dictionary<string, string[]> {
                ["PlayerAudio"] = new[] {"serverJumpCommandRateLimiter","serverSwingCommandRateLimiter","serverOverchargedSwingCommandRateLimiter","serverSwingHitCommandRateLimiter","serverPistolShotCommandRateLimiter","serverElephantGunShotCommandRateLimiter","serverBulletWhizzCommandRateLimiter","serverRocketLauncherShotCommandRateLimiter","serverRailgunShotCommandRateLimiter","serverItemAimCommandRateLimiter","serverItemUseCommandRateLimiter","serverCancelItemUseCommandRateLimiter","serverCancelItemFlourishCommandRateLimiter","serverLandminePlantCommandRateLimiter","serverRocketDriverEnteredOverchargeCommandRateLimiter","serverFreezeBombShotCommandRateLimiter","serverSmokeBombExplodeCommandRateLimiter","serverMovingInFoliageCommandRateLimiter","serverStopMovingInFoliageCommandRateLimiter"},
                ["PlayerMovement"] = new[] {"serverKnockoutBlockedCommandRateLimiter","serverInformKnockedOutCommandRateLimiter","serverJumboBurgerGrowEffectsCommandRateLimiter","serverInformGroundedCommandRateLimiter","serverSpringBootsLandingCommandRateLimiter","serverJumboBurgerLandingEffectsCommandRateLimiter","serverInformTeleportedCommandRateLimiter","serverSpeedBoostEffectCommandRateLimiter","serverCollisionKnockoutEffectsCommandRateLimiter"},
                ["PlayerGolfer"] = new[] {"serverSwingVfxCommandRateLimiter","serverRocketDriverPostHitSpinEffectsCommandRateLimiter","serverRocketDriverMissVfxCommandRateLimiter","serverHitOwnBallCommandRateLimiter"},
                ["PlayerInventory"] = new[] {"serverItemFlourishVfxCommandRateLimiter","serverSpringBootsActivationCommandRateLimiter","serverDropItemCommandRateLimiter","serverRemoveItemCommandRateLimiter","serverGolfCartBriefcaseEffectsCommandRateLimiter","serverSpawnLandmineCommandRateLimiter","serverActivateOrbitalLaserCommandRateLimiter","serverThunderstormUseEffectsCommandRateLimiter","serverCreateThunderstormCommandRateLimiter","serverJumboBurgerEatEffectsCommandRateLimiter","serverThrowUsedItemCommandRateLimiter","serverInformInterruptedPlayerWithAirhornRateLimiter","serverInformShotRocketCommandRateLimiter","serverInformShotFreezeBombCommandRateLimiter","serverActivateElectromagnetCommandRateLimiter","serverActivatedOrbitalLaserCommandRateLimiter","serverDecrementItemUseCommandRateLimiter","serverAirhornCommandRateLimiter","serverFlashCameraCommandRateLimiter","serverCancelAirhornVfxCommandRateLimiter","serverPlayRailgunChargeCancellationEffectsCommandRateLimiter","serverPlayRailgunShotEffectsCommandRateLimiter"}
            };

        /// <summary>
        /// Exact and case-sensitive: "Private" or "friends " returns false.
        /// </summary>
        public static bool PrivateLobby(string mode) => mode == "private" || mode == "friends";
        /// <summary>
        /// Every flag must be true; any single false one returns false.
        /// </summary>
        public static bool MayRelax(bool enabled, bool server, bool privateLobby, bool verified,
            bool gameplayActive) => enabled && server && privateLobby && verified && gameplayActive;

        /// <summary>
        /// Capabilities must be equal as whole values, so a peer with extra flags fails just as one
        /// with fewer does. The build is validated before it is compared, so two identical invalid
        /// builds still fail.
        /// </summary>
        public static bool Matches(string build, string expectedBuild, int protocol, int policy,
            EffectChannel capabilities, EffectChannel expectedCapabilities) => BuildIdentity.Valid(build)
            && build == expectedBuild && protocol == Wire.Version && policy == Version
            && capabilities == expectedCapabilities;

        // A tenth of the native interval, never longer than 0.01 s.
        public static float Interval(float native) => Math.Min(native * .1f, .01f);
        // Twenty times tolerance and a 200-attempt floor.
        public static int Suspicion(int native) => Math.Max(native * 20, 200);
        // Fifty times native and a 1000-attempt floor.
        public static int Confirmation(int native) => Math.Max(native * 50, 1000);
        // Never longer than native or 0.25 s.
        public static float ResetGap(float native) => Math.Min(native, .25f);
    }

    /// <summary>
    /// Tracks a one-time challenge for each peer id. Begin opens a window, Verify can succeed once
    /// inside it, and Expired reports peers that let it lapse, so a caller can remove them.
    /// </summary>
    public sealed class AdmissionGate {
        /// <summary>
        /// Deadline is the start time plus Lifetime. Verified only ever goes from false to true
        /// within one entry.
        /// </summary>
        sealed class Peer { public string Challenge; public double Deadline; public bool Verified; }
        const double Lifetime = CompatibilityPolicy.AdmissionTimeout;
        readonly Dictionary<int, Peer> peers = new Dictionary<int, Peer>();

        /// <summary>
        /// Replaces any existing entry for the id, which clears Verified and restarts the deadline
        /// from `now`.
        /// </summary>
        public void Begin(int id, string challenge, double now) => peers[id] = new Peer {
            Challenge = challenge, Deadline = now + Lifetime
        };
        /// <summary>
        /// Fails for an unknown id, an id already verified, `now` at or past the deadline (the
        /// deadline itself counts as late), a false `matches`, or a challenge that differs
        /// ordinally. Example: Begin at 100 gives deadline 112, so Verify at 111.9 can pass and at
        /// 112 cannot.
        /// </summary>
        public bool Verify(int id, string challenge, bool matches, double now) {
            Peer peer;
            if (!peers.TryGetValue(id, out peer) || peer.Verified || now >= peer.Deadline
                || !matches || peer.Challenge != challenge) return false;
            // Because this flag is set, a second Verify with the same challenge returns false.
            peer.Verified = true;
            return true;
        }
        public bool Verified(int id) { Peer peer; return peers.TryGetValue(id, out peer) && peer.Verified; }
        /// <summary>
        /// A verified peer never counts as expired, and an unknown id returns false rather than
        /// true.
        /// </summary>
        public bool Expired(int id, double now) {
            Peer peer; return peers.TryGetValue(id, out peer) && !peer.Verified && now >= peer.Deadline;
        }
        /// <summary>
        /// Removing an unknown id does nothing. Once removed, Verified and Expired both return
        /// false for that id.
        /// </summary>
        public void Remove(int id) => peers.Remove(id);
        public void Clear() => peers.Clear();
    }

    /// Presentation helpers that translate composed gameplay state into player language.
    public static class Conditions {
        /// <summary>
        /// Timed rules always show "~". Otherwise a factor above 1 means "+", below 1 means "−",
        /// both mean "±", and no factor other than exactly 1 gives an empty string.
        /// </summary>
        public static string Direction(ModifierDefinition d) {
            if (CanonicalCatalog.IsTimed(d.Rule)) return "~"; bool up = d.Contributions.Any(c => c.Factor > 1), down = d.Contributions.Any(c => c.Factor < 1);
            return up && down ? "±" : up ? "+" : down ? "−" : "";
        }
        /// <summary>
        /// Builds (key, label) rows for effects active at `hole`. Keys are "pacifist", "zeus",
        /// "inventory", "swap", "death", "impact" or a Parameter name. The Pacifist row comes
        /// first, then parameter rows in a fixed order, then rule rows.
        /// </summary>
        public static KeyValuePair<string, string>[] Rows(ModifierRegistry registry, ModifierSettings settings,
            IEnumerable<ActiveModifier> effects, int hole, float personalShot = 1) {
            // Suspended effects and effects whose FirstHole is later than `hole` are left out,
            // both from the composed values and from the rows.
            ActiveModifier[] eligible = effects.Where(e => !e.Suspended && e.FirstHole <= hole).ToArray();
            EffectValues composed = registry.Compose(eligible); var changed = new HashSet<Parameter>(); Mechanic rules = Mechanic.None;
            // Include the same variant-specific contributions the effect applies, even if they currently compose to 1×.
            foreach (ActiveModifier effect in eligible) {
                ModifierDefinition definition = registry.Get(effect.Id); rules |= definition.Rule;
                // For RandomRules the extra contributions come from the temporary rule that the
                // variant selects; for every other rule they come from CanonicalCatalog.Variation
                // for the variant.
                Contribution[] source = definition.Contributions.Concat(definition.Rule == Mechanic.RandomRules
                    ? registry.Get(CanonicalCatalog.TemporaryRuleId(effect.Variant)).Contributions : CanonicalCatalog.Variation(
                        definition.Rule, effect.Variant, settings)).ToArray();
                foreach (Contribution contribution in source) changed.Add(contribution.Parameter);
            }
            // The tolerance keeps float noise around 1 from adding a shot power row.
            if (Math.Abs(personalShot - 1) > .0001f) changed.Add(Parameter.ShotPower);
            var result = new List<KeyValuePair<string, string>>();
            if ((rules & Mechanic.Pacifist) != 0) result.Add(new KeyValuePair<string, string>("pacifist", "Offensive items disabled"));
            foreach (Parameter parameter in new[] {
                Parameter.Gravity, Parameter.BallGravity, Parameter.ShotPower, Parameter.BallScale,
                Parameter.BallMass, Parameter.Bounce, Parameter.Friction, Parameter.Outgoing,
                Parameter.Incoming, Parameter.Ammo, Parameter.ItemRate, Parameter.ItemQuality,
                Parameter.Protection, Parameter.TrafficRate, Parameter.CartGravity, Parameter.CartSpeed }) {
                if (!changed.Contains(parameter)) continue;
                // Shot power folds in the personal factor and is clamped to 0.25–3. Example:
                // composed 2 × personal 2 = 4, shown as ×3; composed 0.2 × 1 shows ×0.25.
                float factor = parameter == Parameter.ShotPower ? Math.Max(.25f, Math.Min(3, composed[parameter] * personalShot)) : composed[parameter];
                // Ball gravity is shown as EffectiveBallGravity rather than its raw composed
                // factor.
                if (parameter == Parameter.BallGravity) factor = composed.EffectiveBallGravity;
                string name = parameter == Parameter.ShotPower ? "Shot power" : EffectPresentation.ParameterName(parameter);
                // The "(PvP)" tag is added only while friendly_fire_sale is among the eligible
                // effects.
                if (parameter == Parameter.Outgoing && eligible.Any(e => e.Id == "friendly_fire_sale")) name += " (PvP)";
                result.Add(new KeyValuePair<string, string>(parameter.ToString(), name + " ×" + EffectPresentation.Number(factor)));
            }
            if ((rules & Mechanic.LawOfZeus) != 0) result.Add(new KeyValuePair<string, string>("zeus", "Thunderstorms across the course"));
            // All three rules share the "inventory" key, so at most one of these rows appears:
            // TotalWar wins over ChaosLoadout, which wins over SuddenInventory.
            if ((rules & Mechanic.TotalWar) != 0) result.Add(new KeyValuePair<string, string>("inventory", "Powerful loadouts refill"));
            else if ((rules & Mechanic.ChaosLoadout) != 0) result.Add(new KeyValuePair<string, string>("inventory", "Inventories reroll"));
            else if ((rules & Mechanic.SuddenInventory) != 0) result.Add(new KeyValuePair<string, string>("inventory", "Random items granted"));
            if ((rules & Mechanic.MusicalChairs) != 0) result.Add(new KeyValuePair<string, string>("swap", "Ball positions swap"));
            // Under Pacifist the explosion rows are left out. NuclearGolf alone adds both the
            // "death" and the "impact" rows.
            if ((rules & Mechanic.Pacifist) == 0) {
                if ((rules & (Mechanic.DeathExplosion | Mechanic.NuclearGolf)) != 0) result.Add(new KeyValuePair<string, string>("death", "Explode on elimination"));
                if ((rules & (Mechanic.ExplosiveCollisions | Mechanic.NuclearGolf)) != 0) result.Add(new KeyValuePair<string, string>("impact", "Explosive impacts"));
            }
            return result.ToArray();
        }
    }

    public static class CourseProgress {
        /// <summary>
        /// Hole 2 and earlier count as 0; a course of two holes or fewer counts as 1 once past hole
        /// 2. Example: upcoming 5 of 11 gives (5−2)/(11−2) ≈ 0.33; upcoming 20 of 11 is clamped to
        /// 1.
        /// </summary>
        public static float GetNormalizedProgress(int upcomingHole, int totalHoles) {
            if (upcomingHole <= 2) return 0; if (totalHoles <= 2) return 1;
            return Math.Max(0, Math.Min(1, (upcomingHole - 2f) / (totalHoles - 2f)));
        }
        public static float[] MigrateLegacyStarts(int[] starts) {
            // Requires exactly four starts, the first equal to 2, each from 2 to 999, strictly
            // ascending. The sequence must equal its own distinct, sorted form, so repeats or
            // disorder throw.
            if (starts == null || starts.Length != 4 || starts[0] != 2 || starts.Any(h => h < 2 || h > 999)
                || !starts.SequenceEqual(starts.Distinct().OrderBy(h => h))) throw
                new ArgumentException("Invalid legacy progression boundaries");
            // The default legacy starts map straight to PhaseThresholds. Other starts become
            // percentages with hole 9 as 100. Example: {2,4,6,9} gives {0, 28.57, 57.14, 100}.
            // Starts past 9 give values above 100 and are not clamped.
            return starts.SequenceEqual(RogueGolfDefaults.LegacyPhaseStarts) ? RogueGolfDefaults.PhaseThresholds
                : starts.Select(h => (h - 2) / 7f * 100).ToArray();
        }
    }

    public static class BossSchedule {
        /// <summary>
        /// Example: with interval 3, ordinals 3, 6 and 9 are boss rounds. Ordinal 0, a non-positive
        /// interval, or a false `enabled` never gives one.
        /// </summary>
        public static bool IsBoss(int roundOrdinal, bool enabled, int interval) =>
            enabled && interval > 0 && roundOrdinal > 0 && roundOrdinal % interval == 0;
    }

    public static class CupAccommodation {
        /// Returns the native collision scale while the ball is over the cup bounds, otherwise the given scale.
        public static float CollisionScale(float scale, bool dunk, float x, float y, float z,
            float minX, float minY, float minZ, float maxX, float maxY, float maxZ,
            float surfaceY, float nativeRadius) {
            // In dunk mode, or at native scale, the scale is returned unchanged and the cup bounds
            // are not checked.
            if (dunk || scale == 1) return scale;
            // Horizontal bounds are inclusive on x and z. The vertical band runs from one native
            // radius below minY up to the higher of maxY and surfaceY, plus the scaled radius,
            // plus 3. Example: scale 2, radius 0.5, maxY 1, surfaceY 0 gives a top of 1 + 1 + 3 =
            // 5.
            bool over = x >= minX && x <= maxX && z >= minZ && z <= maxZ &&
                y >= minY - nativeRadius && y <= Math.Max(maxY, surfaceY) + nativeRadius * scale + 3;
            return over ? 1 : scale;
        }
    }

    /// Plane-crossing test: the ball must pass downward through the rim plane,
    /// inside the rim radius less the ball radius.
    public static class DunkGoal {
        /// <summary>
        /// Points a (before) and b (after) are relative to the rim centre, with the rim plane at y
        /// = 0. The segment from a to b is tested for where it meets that plane.
        /// </summary>
        public static bool Crossed(float ax, float ay, float az, float bx, float by, float bz,
            float radius, float ballRadius) {
            // Rejects any non-finite input, a rim no wider than the ball, a negative ball radius,
            // or motion that does not go from above the plane (ay > 0) to on or below it (by ≤ 0).
            // Upward or sideways passes therefore never count.
            if (!VoteSettings.Finite(ax) || !VoteSettings.Finite(ay) || !VoteSettings.Finite(az)
                || !VoteSettings.Finite(bx) || !VoteSettings.Finite(by) || !VoteSettings.Finite(bz)
                || !VoteSettings.Finite(radius) || !VoteSettings.Finite(ballRadius)
                || radius <= ballRadius || ballRadius < 0 || ay <= 0 || by > 0) return false;
            // `time` is the fraction of the segment at which y reaches 0, always in (0, 1]; x and
            // z are interpolated there in double precision. Example: a = (0,1,0), b = (2,−1,0)
            // gives time 0.5 and a crossing at x = 1. With radius 2 and ball 0.5 the limit is 1.5,
            // and 1 ≤ 2.25 passes.
            double time = ay / ((double)ay - by), lx = ax + (bx - (double)ax) * time,
                lz = az + (bz - (double)az) * time, limit = radius - ballRadius;
            return lx * lx + lz * lz <= limit * limit;
        }
    }

    /// <summary>
    /// Pairs a glyph with a 1-based position among the effects that share it. The default variant 0
    /// never comes from the symbol table.
    /// </summary>
    public readonly struct EffectSymbol {
        public readonly EffectGlyph Glyph; public readonly int Variant;
        public EffectSymbol(EffectGlyph glyph, int variant = 0) { Glyph = glyph; Variant = variant; }
    }
    public static class EffectPresentation {
        /// <summary>
        /// Built once when the class is first used. A repeated id makes Dictionary.Add throw, which
        /// fails the type's initialization.
        /// </summary>
        static readonly Dictionary<string, EffectSymbol> symbols = BuildSymbols();
        static void add(Dictionary<string, EffectSymbol> result, EffectGlyph glyph, string[] ids) {
            // Variants count from 1 in list order. Example: under Bolt, "power_surge" is 1 and
            // "weaklings" is 5.
            for (int i = 0; i < ids.Length; i++) result.Add(ids[i], new EffectSymbol(glyph, i + 1));
        }
        static Dictionary<string, EffectSymbol> BuildSymbols() {
            var result = new Dictionary<string, EffectSymbol>();
            add(result, EffectGlyph.Bolt, new[] {"power_surge", "supercharged", "maximum_overdrive", "dead_arms", "weaklings"});
            add(result, EffectGlyph.Weight, new[] {"heavy_ball", "sumo_golf", "cannonballs"});
            add(result, EffectGlyph.Feather, new[] {"featherweight", "balloon_animals"});
            add(result, EffectGlyph.Ball, new[] {"dunk_golf", "small_ball", "big_ball", "tiny_ball", "giant_ball", "micro_golf", "ballpocalypse"});
            add(result, EffectGlyph.Bounce, new[] {"bouncy_ball", "pinball", "rubber_world", "pinball_hell"});
            add(result, EffectGlyph.Ice, new[] {"fast_greens", "ice_rink", "zero_traction"});
            add(result, EffectGlyph.Glue, new[] {"sticky_greens"});
            add(result, EffectGlyph.Gift, new[] {"item_rush", "hot_start", "arsenal", "arsenal_apocalypse"});
            add(result, EffectGlyph.Fist, new[] {"strong_arms", "high_knockback", "glass_cannon", "knockback_apocalypse", "friendly_fire_sale"});
            add(result, EffectGlyph.Shield, new[] {"thick_skin", "glass_jaw", "juggernauts", "no_mercy", "last_place_insurance"});
            add(result, EffectGlyph.Ammo, new[] {"extra_ammo", "arms_race", "total_war"});
            add(result, EffectGlyph.Orbit, new[] {"low_gravity", "high_gravity", "moon_golf", "jupiter_golf", "orbital_golf", "gravity_roulette"});
            add(result, EffectGlyph.Dice, new[] {"random_loadout", "equal_opportunity_violence", "chaos_loadout", "random_rules"});
            add(result, EffectGlyph.Peace, new[] {"pacifist_golf"});
            add(result, EffectGlyph.Crown, new[] {"leader_tax"});
            add(result, EffectGlyph.Flag, new[] {"comeback_season"});
            add(result, EffectGlyph.Clock, new[] {"sudden_inventory"});
            add(result, EffectGlyph.Explosion, new[] {"death_explosion", "explosive_collisions", "nuclear_golf"});
            add(result, EffectGlyph.Swap, new[] {"musical_chairs"});
            add(result, EffectGlyph.Car, new[] {"golf_kart_warfare", "formula_1"});
            add(result, EffectGlyph.World, new[] {"unstable_reality", "reality_breakdown"});
            add(result, EffectGlyph.Infinity, new[] {"infinite_warfare"});
            add(result, EffectGlyph.Storm, new[] {"item_storm", "law_of_zeus"});
            return result;
        }
        /// <summary>
        /// An id missing from the table throws rather than falling back to a default icon.
        /// </summary>
        public static EffectSymbol Symbol(string id) {
            EffectSymbol symbol; if (!symbols.TryGetValue(id, out symbol))
                throw new ArgumentException("Missing effect icon: " + id);
            return symbol;
        }
        /// <summary>
        /// At most two decimals, trailing zeros dropped, with '.' whatever the culture. Example:
        /// 0.6 → "0.6", 1.333 → "1.33", 2 → "2".
        /// </summary>
        public static string Number(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);
        static readonly string[] names = {
            "Shot speed", "Gravity", "Ball mass", "Ball size", "Bounce", "Ground friction",
            "Knockback dealt", "Knockback received", "Item spawn rate", "Item uses",
            "Powerful-item odds", "Recovery protection", "Traffic rate", "Ball gravity",
            "Cart gravity", "Cart speed" };
        /// <summary>
        /// Indexes `names` by the enum's integer value, so the array order must match Parameter's
        /// numeric order; a value past the end throws.
        /// </summary>
        public static string ParameterName(Parameter parameter) => names[(int)parameter];
        public static string Factor(Contribution contribution) =>
            ParameterName(contribution.Parameter) + " ×" + Number(contribution.Factor);
        /// <summary>
        /// A negative RemainingHoles means the effect lasts the whole run. "Suspended" takes
        /// precedence over "Upcoming" as prefix. Example: a suspended one-hole effect starting next
        /// hole reads "Suspended · Next hole only".
        /// </summary>
        public static string Status(ActiveModifier effect, int currentHole) {
            string scope = effect.RemainingHoles < 0 ? "For this run"
                : effect.FirstHole > currentHole ? "Next hole only" : "This hole only";
            return (effect.Suspended ? "Suspended · " : effect.FirstHole > currentHole ? "Upcoming · " : "") + scope;
        }
        /// <summary>
        /// Joins with "\n": one line per fixed contribution, the gravity note, the rule's text,
        /// then id-specific lines. `active` is used only to show the current variant of timed
        /// rules.
        /// </summary>
        public static string Details(ModifierDefinition d, ModifierSettings settings,
            ActiveModifier active = null) {
            var lines = d.Contributions.Select(Factor).ToList();
            // Timed rules get the gravity note even without a fixed gravity contribution, since
            // their rerolls can change gravity.
            if (d.Contributions.Any(c => c.Parameter == Parameter.Gravity ||
                c.Parameter == Parameter.BallGravity) || CanonicalCatalog.IsTimed(d.Rule))
                lines.Add("Final combined gravity never falls below ×0.2; ball gravity multiplies shared gravity.");
            // Example: an Interval of 30 gives "Every 30s", reused by each cycling rule's
            // sentence.
            string cycle = "Every " + Number(settings.Interval) + "s";
            switch (d.Rule) {
                case Mechanic.LawOfZeus: lines.Add(
                    "The gods are displeased. Continuous vanilla storms target greens, players, balls, item points and fairway routes. Host-limited to at most seven storms; one hole only."); break;
                case Mechanic.HotStart: lines.Add("Start each hole with a basic item."); break;
                case Mechanic.Formula1: lines.Add(
                    "Everyone starts each hole with a Golf Cart item. Only golf carts receive the extra gravity and driving speed; traffic vehicles, players and balls keep their own physics."); break;
                case Mechanic.RandomLoadout: lines.Add("Each player starts with an independently drawn item."); break;
                case Mechanic.EqualLoadout: lines.Add("Everyone starts with the same randomly drawn item."); break;
                case Mechanic.Pacifist: lines.Add("Offensive item use and offensive item hits are blocked."); break;
                case Mechanic.SuddenInventory:
                    lines.Add(cycle + ", receive a random item if a slot is free."); break;
                case Mechanic.ChaosLoadout: lines.Add(cycle + ", inventories reroll. Active item use delays the reroll."); break;
                case Mechanic.MusicalChairs: lines.Add(cycle + ", balls swap positions. Requires at least two balls."); break;
                case Mechanic.TotalWar: lines.Add(cycle + ", powerful loadouts are replenished."); break;
                case Mechanic.LeaderTax:
                    lines.Add("Leader shot speed ×" + Number(settings.Get("LeaderTaxFactor", RogueGolfDefaults.LeaderTax)) + ". No solo penalty."); break;
                case Mechanic.LastPlaceInsurance:
                    lines.Add("Last-place shot speed ×" + Number(settings.Get("LastPlaceFactor", RogueGolfDefaults.LastPlace)) + ". Requires multiple players."); break;
                case Mechanic.ComebackSeason:
                    lines.Add("Rank-based shot speed assistance, up to ×" + Number(settings.Get("ComebackMaximum", RogueGolfDefaults.ComebackMaximum)) + ". Requires multiple players."); break;
                case Mechanic.DunkGolf:
                    lines.Add("The whole green is a giant rim. Drop the ball through from above. A Rocket Driver is supplied at hole start."); break;
                case Mechanic.DeathExplosion: case Mechanic.ExplosiveCollisions: case Mechanic.NuclearGolf:
                    lines.Add(d.Rule == Mechanic.DeathExplosion ? "Explode on elimination." :
                        d.Rule == Mechanic.ExplosiveCollisions
                        ? "Fast ball landings and incoming combat/vehicle hits on players cause explosions."
                        : "Eliminations, fast ball landings and incoming combat/vehicle hits on players cause large explosions.");
                    if (d.Rule != Mechanic.DeathExplosion) lines.Add("Ball landing blasts leave the triggering ball immune to its own blast. Player-hit blasts affect only the recipient, never the attacker, balls or bystanders. Blast victims must settle before triggering another impact explosion. Player jumps, recoil and landings never trigger impact explosions.");
                    // NuclearGolf doubles the radius and the result is capped at 12. Example:
                    // radius 8 shows 12 m for NuclearGolf and 8 m for the others. The landing
                    // threshold is left out for DeathExplosion.
                    lines.Add("Blast radius " + Number(Math.Min(12f, settings.ExplosionRadius *
                        (d.Rule == Mechanic.NuclearGolf ? 2 : 1))) + "m · cooldown " +
                        Number(settings.ExplosionCooldown) + "s" + (d.Rule == Mechanic.DeathExplosion ? "" :
                        " · landing speed threshold " + Number(settings.ImpactThreshold))); break;
                case Mechanic.UnstableReality: case Mechanic.RandomRules: case Mechanic.GravityRoulette:
                case Mechanic.RealityBreakdown:
                    lines.Add(cycle + (d.Rule == Mechanic.GravityRoulette ? ", gravity cycles."
                        : d.Rule == Mechanic.RandomRules ? ", a temporary rule rotates." : ", physics rerolls."));
                    if (d.Rule == Mechanic.UnstableReality || d.Rule == Mechanic.RealityBreakdown)
                        lines.Add("Reroll factors: ×" + Number(settings.Get("TimedLow", RogueGolfDefaults.TimedLow)) + " / ×" +
                            Number(settings.Get("TimedHigh", RogueGolfDefaults.TimedHigh)) + " (combined limits apply).");
                    // RandomRules builds a fresh registry from the settings on each call to find
                    // the temporary rule for the variant.
                    if (active != null) {
                        Contribution[] current = d.Rule == Mechanic.RandomRules
                            ? ModifierRegistry.Create(settings).Get(CanonicalCatalog.TemporaryRuleId(active.Variant)).Contributions
                            : CanonicalCatalog.Variation(d.Rule, active.Variant, settings);
                        lines.Add("Current: " + string.Join(" · ", current.Select(Factor)));
                    }
                    break;
            }
            // These lines are keyed on the effect id, not the rule, and are appended after any
            // rule text.
            if (d.Id == "golf_kart_warfare") lines.Add("Only active on courses with supported traffic.");
            if (d.Id == "friendly_fire_sale") lines.Add("Extra outgoing knockback applies to player-versus-player hits only; native team protections remain.");
            return string.Join("\n", lines);
        }
        public static bool HasCycle(Mechanic rule) => CanonicalCatalog.IsTimed(rule) ||
            rule == Mechanic.SuddenInventory || rule == Mechanic.ChaosLoadout ||
            rule == Mechanic.MusicalChairs || rule == Mechanic.TotalWar;
        /// <summary>
        /// Timed rules list the current variant's factors and need a non-null `active`. Any rule
        /// not matched below, not only TotalWar, gets the last text, so callers should check
        /// HasCycle first.
        /// </summary>
        public static string CycleValues(ModifierDefinition definition, ModifierSettings settings,
            ActiveModifier active) {
            if (CanonicalCatalog.IsTimed(definition.Rule)) return string.Join(" · ",
                (definition.Rule == Mechanic.RandomRules
                    ? ModifierRegistry.Create(settings).Get(CanonicalCatalog.TemporaryRuleId(active.Variant)).Contributions
                    : CanonicalCatalog.Variation(definition.Rule, active.Variant, settings)).Select(Factor));
            if (definition.Rule == Mechanic.SuddenInventory) return "Random item when a slot is free";
            if (definition.Rule == Mechanic.ChaosLoadout) return "Inventory reroll";
            if (definition.Rule == Mechanic.MusicalChairs) return "Ball positions swap";
            return "Powerful loadouts replenish";
        }
        /// <summary>
        /// Shows only parameters whose composed value differs from 1 by more than 0.0001, in enum
        /// order, skipping Count. Unlike Rows, there is no personal shot factor, and ball gravity
        /// is shown raw.
        /// </summary>
        public static string Combined(ModifierRegistry registry, IEnumerable<ActiveModifier> active) {
            EffectValues values = registry.Compose(active);
            var lines = Enum.GetValues(typeof(Parameter)).Cast<Parameter>()
                .Where(p => p != Parameter.Count && Math.Abs(values[p] - 1) > .0001f)
                .Select(p => Factor(new Contribution(p, values[p])));
            // With no changed parameter, the fixed fallback sentence is returned instead of an
            // empty string.
            string combined = string.Join(" · ", lines); return combined == "" ? "Standard physics. Item and special rules are listed below." : combined;
        }
    }

    /// <summary>
    /// Each component must be finite and within ±1000, so a vector that exists always satisfies
    /// that range.
    /// </summary>
    public readonly struct GravityVector {
        public readonly float X, Y, Z;
        public GravityVector(float x, float y, float z) {
            // The parameter name is "x" whichever component failed.
            if (!Valid(x) || !Valid(y) || !Valid(z)) throw new ArgumentOutOfRangeException("x");
            X = x;
            Y = y;
            Z = z;
        }
        static bool Valid(float n) => VoteSettings.Finite(n) && Math.Abs(n) <= 1000;
        /// <summary>
        /// Goes through the constructor, so a factor that pushes any component past 1000 throws
        /// rather than returning an out-of-range vector.
        /// </summary>
        public GravityVector Scale(float factor) => new GravityVector(X * factor, Y * factor, Z * factor);
    }

    /// Leaves no permanent derivative of host-owned state. The caller supplies the real getter/setter,
    /// and Restore is idempotent.
    public sealed class GravityLease {
        /// <summary>
        /// The getter and setter for the host value the lease overrides; both are called only from
        /// Apply and Restore.
        /// </summary>
        readonly Func<GravityVector> read;
        readonly Action<GravityVector> write;
        /// <summary>
        /// The host value read when the current run's lease began, written back by Restore.
        /// </summary>
        GravityVector original;
        /// <summary>
        /// An empty string means no lease is active; otherwise this holds the run id that owns the
        /// current override.
        /// </summary>
        string run = "";
        public bool Active { get { return run != ""; } }
        public GravityLease(Func<GravityVector> read, Action<GravityVector> write) {
            this.read = read;
            this.write = write;
        }
        /// <summary>
        /// A non-empty run id and a finite factor from 0.1 to 4 are required. Validation happens
        /// before any state changes, so a rejected call leaves the lease as it was.
        /// </summary>
        public void Apply(string runId, GravityVector hostBaseline, float factor = LowGravity.Factor) {
            if (string.IsNullOrEmpty(runId)) throw new ArgumentException("Effect requires a run identity");
            if (!VoteSettings.Finite(factor) || factor < .1f || factor > 4) throw new ArgumentOutOfRangeException("factor");
            // Only a change of run restores and recaptures. Repeated Apply calls within one run
            // keep the value captured first, not an overridden one.
            if (run != runId) { Restore(); original = read(); run = runId; }
            // The written value is always the given baseline times the factor, not the captured
            // original. Example: baseline (0,−10,0) at 0.6 writes (0,−6,0).
            write(hostBaseline.Scale(factor));
        }
        /// <summary>
        /// Clearing `run` makes a second call return early, so the host value is written back only
        /// once per lease.
        /// </summary>
        public void Restore() { if (!Active) return; write(original); run = ""; }
    }

    public static class LowGravity {
        public const string Id = "low_gravity";
        public const float Factor = RogueGolfDefaults.LowGravity;
        /// <summary>
        /// Returns the low gravity option, followed by a "skip" option when `skip` is true.
        /// </summary>
        public static VoteOption[] Candidates(bool skip) {
            var normal = new VoteOption(Id, "Low Gravity",
                "60% gravity for balls and players. Lasts this run; does not stack.");
            return skip ? new[] { normal, new VoteOption("skip", "Skip", "No new modifier. Uses one shared skip.") } :
                new[] { normal };
        }
    }

    /// After Suppress, blocks impact explosions until the player has stayed grounded
    /// at a speed of at most 1.5 for 0.75 s.
    public sealed class ImpactRearm {
        /// <summary>
        /// NaN means no settled stretch has started yet.
        /// </summary>
        double settledSince = double.NaN;

        public bool Blocked { get; private set; }
        public void Suppress() { Blocked = true; settledSince = double.NaN; }
        /// <summary>
        /// Any sample that is airborne, non-finite or faster than 1.5 restarts the wait; 1.5 itself
        /// counts as settled. Example: settled samples at 10.0, 10.5 and 10.8 unblock at 10.8,
        /// since 0.8 ≥ 0.75; an airborne sample at 10.5 would restart the timer.
        /// </summary>
        public void Observe(double now, bool grounded, float speed) {
            if (!Blocked) return;
            if (!grounded || float.IsNaN(speed) || float.IsInfinity(speed) || speed > 1.5f) {
                settledSince = double.NaN; return;
            }
            if (double.IsNaN(settledSince)) settledSince = now;
            if (now - settledSince >= .75) { Blocked = false; settledSince = double.NaN; }
        }
    }

    /// Holds one continuation until released; each run and hole is intercepted at most once.
    public sealed class IntermissionGate {
        /// <summary>
        /// The last run and hole that were held. Release leaves these in place, so that hole cannot
        /// be held again until Cancel.
        /// </summary>
        string run = ""; int hole = -1;
        Action continuation; Func<bool> valid;
        public bool Held { get { return continuation != null; } }
        public bool WasIntercepted(string runId, int holeIndex) => run == runId && hole == holeIndex;
        /// <summary>
        /// Returns false while another continuation is held, or if this run and hole were already
        /// intercepted. Those checks come first, so a refused call with null arguments returns
        /// false rather than throwing.
        /// </summary>
        public bool Hold(string runId, int holeIndex, Action resume, Func<bool> isValid) {
            if (Held || WasIntercepted(runId, holeIndex)) return false;
            if (resume == null || isValid == null) throw new ArgumentNullException();
            run = runId; hole = holeIndex; continuation = resume; valid = isValid;
            return true;
        }
        public bool Release() {
            if (!Held) return false;
            // The gate is cleared before the callbacks run, so a continuation can call Hold again,
            // but only for a different run or hole.
            var resume = continuation; var isValid = valid; continuation = null; valid = null;
            // When the validity check fails, the continuation is dropped without running and the
            // hole still counts as intercepted.
            if (!isValid()) return false;
            resume(); return true;
        }
        /// <summary>
        /// Unlike Release, this also forgets the run and hole, so the same hole can be intercepted
        /// again.
        /// </summary>
        public void Cancel() { continuation = null; valid = null; run = ""; hole = -1; }
    }
}
