/*
 * Defines the modifier catalog and the physics variations that timed rules apply. Contribution
 * pairs a parameter with a factor and rejects out-of-range input at construction; CanonicalCatalog
 * gives per-parameter bounds and the effect channel each parameter needs. Create builds every
 * ModifierDefinition through a local Define helper, which applies tuning overrides from
 * ModifierSettings, enforces the bounds, derives channels, weight and description text, and
 * appends in definition order. Variation turns a timed mechanic plus a variant number into
 * concrete contributions, reading its low and high factors from the same settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RogueGolf.Core
{
    /// <summary>
    /// Immutable parameter and factor pair whose constructor is its only gate: it accepts
    /// parameters from 0 up to but excluding Parameter.Count, and factors from 0.01 to 120 that
    /// VoteSettings.Finite accepts, so a factor of 0 or 150 throws.
    /// </summary>
    public readonly struct Contribution
    {
        public readonly Parameter Parameter; public readonly float Factor;
        public Contribution(Parameter parameter,float factor)
        {if((int)parameter<0||parameter>=Parameter.Count||!VoteSettings.Finite(factor)||factor<.01f||factor>120)throw new ArgumentException("Invalid contribution"); Parameter=parameter; Factor=factor;}
    }
    public static class CanonicalCatalog
    {
        /// <summary>
        /// Lower bound that Define enforces per parameter: 0.01 for Friction, 0.2 for BallScale,
        /// 0.1 for Gravity, and 0.25 for everything else, BallGravity included. Together with
        /// Maximum this is narrower than the 0.01 to 120 that Contribution alone allows.
        /// </summary>
        public static float Minimum(Parameter p){return p==Parameter.Friction?.01f:p==Parameter.BallScale?.2f:p==Parameter.Gravity?.1f:.25f;}
        /// <summary>
        /// Upper bound per parameter; anything not listed, such as Gravity, Friction or Incoming,
        /// tops out at 4. Define's checks are strict comparisons, so zero_traction at 0.01 and
        /// dunk_golf's BallScale of 10 pass while sitting exactly on the bounds.
        /// </summary>
        public static float Maximum(Parameter p){return p==Parameter.BallScale?10:p==Parameter.CartGravity?10:p==Parameter.CartSpeed?3:p==Parameter.Ammo?20:p==Parameter.BallMass?10:p==Parameter.ItemQuality?10:p==Parameter.ItemRate?12:p==Parameter.TrafficRate?3:p==Parameter.Bounce?2:p==Parameter.ShotPower?3:4;}
        /// <summary>
        /// Cycles through eight modifier ids by variant modulo 8, so variants 3 and 11 both give
        /// fast_greens; each of the eight ids is one that Create defines.
        /// </summary>
        public static string TemporaryRuleId(int variant){return new[]{"power_surge","dead_arms","bouncy_ball","fast_greens","low_gravity","small_ball","thick_skin","big_ball"}[variant%8];}
        /// <summary>
        /// True when the mechanic shares any flag with the four periodically changing rules; only
        /// these produce non-empty results from Variation.
        /// </summary>
        public static bool IsTimed(Mechanic m){return (m&(Mechanic.UnstableReality|Mechanic.RandomRules|Mechanic.GravityRoulette|Mechanic.RealityBreakdown))!=0;}
        public static EffectChannel Required(Parameter p)
        {
            // Maps each parameter to the effect channel it needs, which Define ORs into a
            // modifier's channels; Parameter.Count and any unlisted value throw.
            switch(p){case Parameter.ShotPower:return EffectChannel.ShotPower;case Parameter.Gravity:case Parameter.BallGravity:return EffectChannel.Gravity;case Parameter.BallMass:return EffectChannel.BallMass;case Parameter.BallScale:return EffectChannel.Scale;case Parameter.Bounce:return EffectChannel.Bounce;case Parameter.Friction:return EffectChannel.Friction;case Parameter.Outgoing:case Parameter.Incoming:return EffectChannel.Knockback;case Parameter.ItemRate:case Parameter.ItemQuality:return EffectChannel.ItemSpawn;case Parameter.Ammo:case Parameter.CartGravity:case Parameter.CartSpeed:return EffectChannel.Inventory;case Parameter.Protection:return EffectChannel.Protection;case Parameter.TrafficRate:return EffectChannel.Traffic;default:throw new ArgumentException("Unknown parameter");}
        }
        // Variations are deterministic from the variant number.
        public static Contribution[] Variation(Mechanic rule,int variant,ModifierSettings settings=null)
        {
            // Rules that are not timed get an empty array. Without settings, a ModifierSettings is
            // built from RogueGolfDefaults values.
            if(!IsTimed(rule))return Array.Empty<Contribution>();settings=settings??new ModifierSettings(RogueGolfDefaults.PowerSurge,RogueGolfDefaults.HeavyBall,RogueGolfDefaults.Featherweight,RogueGolfDefaults.LowGravity,RogueGolfDefaults.HighGravity,null);
            // Gravity Roulette cycles four presets by variant modulo 4, the third being an
            // unscaled factor of 1; variant 6 gives index 2 and so factor 1, with no random draw.
            if(rule==Mechanic.GravityRoulette)return new[]{new Contribution(Parameter.Gravity,new[]{settings.Get("RouletteMoon",RogueGolfDefaults.RouletteMoon),settings.Get("RouletteLow",RogueGolfDefaults.RouletteLow),1,settings.Get("RouletteHigh",RogueGolfDefaults.RouletteHigh)}[variant%4])};
            // The seed is (variant + 1) * 7919, so variant 0 seeds 7919 and variant 2 seeds 23757;
            // only Reality Breakdown draws from it. Through Required, the six options map
            // one-to-one onto the six channels in Create's physics mask.
            var random=new RunRandom((uint)((variant+1)*7919));var options=new[]{Parameter.Gravity,Parameter.Bounce,Parameter.Friction,Parameter.ShotPower,Parameter.Incoming,Parameter.BallScale};
            // Reality Breakdown scales all six options at once, each set independently to TimedLow
            // or TimedHigh by a coin flip from the seeded generator, in the order listed.
            if(rule==Mechanic.RealityBreakdown)return options.Select(p=>new Contribution(p,random.Next(2)==0?settings.Get("TimedLow",RogueGolfDefaults.TimedLow):settings.Get("TimedHigh",RogueGolfDefaults.TimedHigh))).ToArray();
            // The remaining timed rules pick one option by variant modulo 6 and alternate low and
            // high every six variants: variant 9 gives options[3], ShotPower, and since 9/6 is 1,
            // which is odd, TimedHigh.
            var parameter=options[variant%options.Length];return new[]{new Contribution(parameter,variant/options.Length%2==0?settings.Get("TimedLow",RogueGolfDefaults.TimedLow):settings.Get("TimedHigh",RogueGolfDefaults.TimedHigh))};
        }

        /// <summary>
        /// Returns the catalog in definition order, rebuilt on each call from the given settings;
        /// any tuned factor out of bounds aborts the whole build with an ArgumentException.
        /// </summary>
        public static ModifierDefinition[] Create(ModifierSettings s)
        {
            var result=new List<ModifierDefinition>();
            var none=Array.Empty<Contribution>();
            // The six physics channels that rerolling mechanics may touch; unstable_reality,
            // random_rules and reality_breakdown declare all of them because their terms are empty
            // and chosen only later by Variation.
            var physics=EffectChannel.ShotPower|EffectChannel.Gravity|EffectChannel.Scale|EffectChannel.Bounce|EffectChannel.Friction|EffectChannel.Knockback;
            Contribution Term(Parameter parameter,float factor){return new Contribution(parameter,factor);}
            // Define's defaults describe a run-long, ungrouped modifier with no mechanic, no extra
            // channels and no extra description text.
            void Define(string id,string name,ModifierRarity rarity,Contribution[]terms,Mechanic rule=Mechanic.None,EffectDuration duration=EffectDuration.Run,string group="",EffectChannel needs=EffectChannel.None,string detail=""){
                // Each term is re-read from settings under id + "." + parameter name, such as
                // "glass_cannon.Outgoing", with the coded factor as the default. A tuned value
                // outside 0.01 to 120 already throws in the Contribution constructor; one inside
                // that range but outside Minimum and Maximum, such as Ammo 25, throws here with
                // the modifier id in the message.
                terms=terms.Select(c=>Term(c.Parameter,s.Get(id+"."+c.Parameter,c.Factor))).ToArray();foreach(var c in terms)if(c.Factor<Minimum(c.Parameter)||c.Factor>Maximum(c.Parameter))throw new ArgumentException("Tuning outside channel bounds: "+id);
                // Channels are the explicit needs plus one per term, so sumo_golf ends with
                // BallMass and Knockback, while pacifist_golf, having no terms, has only its
                // declared Inventory and Knockback.
                var channels=needs;foreach(var c in terms)channels|=Required(c.Parameter);
                // The description lists each term as a whole percent, then appends detail, with ".
                // " between them only when both exist. dead_arms yields "Common | 80% ShotPower.
                // For this run." and hot_start yields "Common | Basic item each hole. For this
                // run." Single-term modifiers also pass their factor as a separate argument, while
                // others pass 1; weight is 4 for Common, 3 for Rare, 2 for Legendary and 1
                // otherwise.
                var effect=string.Join(", ",terms.Select(c=>(c.Factor*100).ToString("0",CultureInfo.InvariantCulture)+"% "+(c.Parameter==Parameter.BallGravity?"Ball gravity":c.Parameter.ToString())).ToArray());if(detail!="")effect+=(effect==""?"":". ")+detail;result.Add(new ModifierDefinition(id,name,rarity,channels,terms.Length==1?terms[0].Factor:1,group,duration,rarity==ModifierRarity.Common?4:rarity==ModifierRarity.Rare?3:rarity==ModifierRarity.Legendary?2:1,terms,rule,rarity+" | "+effect+"."+(duration==EffectDuration.OneHole?" Next hole only.":" For this run.")));}
            // power_surge and the gravity modifiers take their coded factor from settings
            // properties, which the keyed lookup in Define can still replace.
            Define("power_surge","Power Surge",ModifierRarity.Common,new[]{Term(Parameter.ShotPower,s.PowerSurge)});
            Define("dead_arms","Dead Arms",ModifierRarity.Common,new[]{Term(Parameter.ShotPower,.8f)});
            // Modifiers sharing a group string, such as heavy_ball and featherweight under
            // ball_gravity, carry the same label; Define passes it through unchanged.
            Define("heavy_ball","Heavy Ball",ModifierRarity.Common,new[]{Term(Parameter.BallGravity,s.HeavyBall)},Mechanic.None,EffectDuration.Run,"ball_gravity");
            Define("featherweight","Featherweight",ModifierRarity.Common,new[]{Term(Parameter.BallGravity,s.Featherweight)},Mechanic.None,EffectDuration.Run,"ball_gravity");
            Define("bouncy_ball","Bouncy Ball",ModifierRarity.Common,new[]{Term(Parameter.Bounce,1.4f)});
            Define("big_ball","Big Ball",ModifierRarity.Common,new[]{Term(Parameter.BallScale,1.25f)},Mechanic.None,EffectDuration.Run,"scale");
            Define("small_ball","Small Ball",ModifierRarity.Common,new[]{Term(Parameter.BallScale,.75f)},Mechanic.None,EffectDuration.Run,"scale");
            Define("fast_greens","Fast Greens",ModifierRarity.Common,new[]{Term(Parameter.Friction,.6f)},Mechanic.None,EffectDuration.Run,"friction");
            Define("sticky_greens","Sticky Greens",ModifierRarity.Common,new[]{Term(Parameter.Friction,1.6f)},Mechanic.None,EffectDuration.Run,"friction");
            Define("item_rush","Item Rush",ModifierRarity.Common,new[]{Term(Parameter.ItemRate,2)});
            Define("strong_arms","Strong Arms",ModifierRarity.Common,new[]{Term(Parameter.Outgoing,1.25f)});
            Define("thick_skin","Thick Skin",ModifierRarity.Common,new[]{Term(Parameter.Incoming,.8f)});
            Define("glass_jaw","Glass Jaw",ModifierRarity.Common,new[]{Term(Parameter.Incoming,1.25f)});
            Define("extra_ammo","Extra Ammo",ModifierRarity.Common,new[]{Term(Parameter.Ammo,2)});
            // Entries built only on a mechanic have no terms, so their channels come only from the
            // needs argument and their text only from detail.
            Define("hot_start","Hot Start",ModifierRarity.Common,none,Mechanic.HotStart,EffectDuration.Run,"starting_loadout",EffectChannel.Inventory,"Basic item each hole");
            Define("low_gravity","Low Gravity",ModifierRarity.Rare,new[]{Term(Parameter.Gravity,s.LowGravity)},Mechanic.None,EffectDuration.Run,"gravity");
            Define("high_gravity","High Gravity",ModifierRarity.Rare,new[]{Term(Parameter.Gravity,s.HighGravity)},Mechanic.None,EffectDuration.Run,"gravity");
            Define("tiny_ball","Tiny Ball",ModifierRarity.Rare,new[]{Term(Parameter.BallScale,.5f)},Mechanic.None,EffectDuration.Run,"scale");
            Define("giant_ball","Giant Ball",ModifierRarity.Rare,new[]{Term(Parameter.BallScale,2)},Mechanic.None,EffectDuration.Run,"scale");
            Define("high_knockback","High Knockback",ModifierRarity.Rare,new[]{Term(Parameter.Incoming,1.75f)});
            Define("sumo_golf","Sumo Golf",ModifierRarity.Rare,new[]{Term(Parameter.BallMass,3),Term(Parameter.Outgoing,1.5f),Term(Parameter.Incoming,.6f)});
            Define("pinball","Pinball",ModifierRarity.Rare,new[]{Term(Parameter.Bounce,1.7f),Term(Parameter.Friction,.35f)});
            Define("ice_rink","Ice Rink",ModifierRarity.Rare,new[]{Term(Parameter.Friction,.1f)},Mechanic.None,EffectDuration.Run,"friction");
            Define("supercharged","Supercharged",ModifierRarity.Rare,new[]{Term(Parameter.ShotPower,1.5f)});
            Define("weaklings","Weaklings",ModifierRarity.Rare,new[]{Term(Parameter.ShotPower,.5f)});
            Define("arms_race","Arms Race",ModifierRarity.Rare,new[]{Term(Parameter.ItemQuality,3)});
            // The only OneHole entry below Boss rarity, so its text ends with " Next hole only."
            Define("pacifist_golf","Pacifist Golf",ModifierRarity.Rare,none,Mechanic.Pacifist,EffectDuration.OneHole,"",EffectChannel.Inventory|EffectChannel.Knockback,"Offensive item hits blocked");
            Define("random_loadout","Random Loadout",ModifierRarity.Rare,none,Mechanic.RandomLoadout,EffectDuration.Run,"starting_loadout",EffectChannel.Inventory,"Independent random item each hole");
            Define("equal_opportunity_violence","Equal Opportunity Violence",ModifierRarity.Rare,none,Mechanic.EqualLoadout,EffectDuration.Run,"starting_loadout",EffectChannel.Inventory,"Same random item for everyone each hole");
            Define("glass_cannon","Glass Cannon",ModifierRarity.Rare,new[]{Term(Parameter.Outgoing,2),Term(Parameter.Incoming,2)});
            Define("juggernauts","Juggernauts",ModifierRarity.Rare,new[]{Term(Parameter.Incoming,.4f),Term(Parameter.BallMass,3)});
            // The detail reads LeaderTaxFactor from settings when the catalog is built, so the
            // shown percentage follows that tuning; last_place_insurance and comeback_season do
            // the same.
            Define("leader_tax","Leader Tax",ModifierRarity.Rare,none,Mechanic.LeaderTax,EffectDuration.Run,"",EffectChannel.ShotPower|EffectChannel.Ranking,"Leader shot power: "+(s.Get("LeaderTaxFactor",RogueGolfDefaults.LeaderTax)*100).ToString("0")+"%");
            Define("last_place_insurance","Last Place Insurance",ModifierRarity.Rare,none,Mechanic.LastPlaceInsurance,EffectDuration.Run,"",EffectChannel.ShotPower|EffectChannel.Ranking,"Last place shot power: "+(s.Get("LastPlaceFactor",RogueGolfDefaults.LastPlace)*100).ToString("0")+"%");
            Define("no_mercy","No Mercy",ModifierRarity.Rare,new[]{Term(Parameter.Protection,.5f)});
            Define("sudden_inventory","Sudden Inventory",ModifierRarity.Rare,none,Mechanic.SuddenInventory,EffectDuration.Run,"",EffectChannel.Inventory,"Periodic random item grants");
            Define("moon_golf","Moon Golf",ModifierRarity.Legendary,new[]{Term(Parameter.Gravity,.2f)},Mechanic.None,EffectDuration.Run,"gravity");
            Define("jupiter_golf","Jupiter Golf",ModifierRarity.Legendary,new[]{Term(Parameter.Gravity,2.5f)},Mechanic.None,EffectDuration.Run,"gravity");
            Define("knockback_apocalypse","Knockback Apocalypse",ModifierRarity.Legendary,new[]{Term(Parameter.Incoming,3)});
            Define("arsenal","Arsenal",ModifierRarity.Legendary,new[]{Term(Parameter.ItemRate,4),Term(Parameter.ItemQuality,5)});
            Define("infinite_warfare","Infinite Warfare",ModifierRarity.Legendary,new[]{Term(Parameter.Ammo,5)});
            Define("death_explosion","Death Explosion",ModifierRarity.Legendary,none,Mechanic.DeathExplosion,EffectDuration.Run,"",EffectChannel.Explosions,"Explode on elimination");
            Define("explosive_collisions","Explosive Collisions",ModifierRarity.Legendary,none,Mechanic.ExplosiveCollisions,EffectDuration.Run,"",EffectChannel.Explosions,"Fast ball landings explode without affecting the triggering ball; incoming combat/vehicle hits explode against only the hit player");
            Define("balloon_animals","Balloon Animals",ModifierRarity.Legendary,new[]{Term(Parameter.BallScale,3),Term(Parameter.BallMass,.3f),Term(Parameter.Incoming,1.6f),Term(Parameter.Bounce,1.4f)});
            Define("cannonballs","Cannonballs",ModifierRarity.Legendary,new[]{Term(Parameter.BallScale,.5f),Term(Parameter.BallMass,8),Term(Parameter.Incoming,.5f)});
            Define("chaos_loadout","Chaos Loadout",ModifierRarity.Legendary,none,Mechanic.ChaosLoadout,EffectDuration.Run,"",EffectChannel.Inventory,"Periodic inventory rerolls");
            Define("musical_chairs","Musical Chairs",ModifierRarity.Boss,none,Mechanic.MusicalChairs,EffectDuration.OneHole,"",EffectChannel.Teleport,"Periodically swap ball positions");
            Define("rubber_world","Rubber World",ModifierRarity.Legendary,new[]{Term(Parameter.Bounce,2)});
            Define("zero_traction","Zero Traction",ModifierRarity.Legendary,new[]{Term(Parameter.Friction,.01f)},Mechanic.None,EffectDuration.Run,"friction");
            Define("maximum_overdrive","Maximum Overdrive",ModifierRarity.Legendary,new[]{Term(Parameter.ShotPower,2)});
            // The Traffic channel comes from the TrafficRate term through Required;
            // EffectChannel.None adds nothing.
            Define("golf_kart_warfare","Golf Kart Warfare",ModifierRarity.Legendary,new[]{Term(Parameter.TrafficRate,3)},Mechanic.None,EffectDuration.Run,"",EffectChannel.None,"Compatible traffic courses only");
            Define("formula_1","Formula 1",ModifierRarity.Boss,new[]{Term(Parameter.CartGravity,10),Term(Parameter.CartSpeed,3)},Mechanic.Formula1,EffectDuration.OneHole,"",EffectChannel.Inventory,"Everyone starts the hole with a Golf Cart item");
            Define("friendly_fire_sale","Friendly Fire Sale",ModifierRarity.Legendary,new[]{Term(Parameter.Outgoing,2.5f)},Mechanic.None,EffectDuration.Run,"",EffectChannel.None,"Player versus player knockback boosted");
            Define("comeback_season","Comeback Season",ModifierRarity.Legendary,none,Mechanic.ComebackSeason,EffectDuration.Run,"",EffectChannel.ShotPower|EffectChannel.Ranking,"Rank shot power up to "+(s.Get("ComebackMaximum",RogueGolfDefaults.ComebackMaximum)*100).ToString("0")+"%");
            Define("unstable_reality","Unstable Reality",ModifierRarity.Legendary,none,Mechanic.UnstableReality,EffectDuration.Run,"",physics,"One physics property rerolls periodically");
            Define("random_rules","Random Rules",ModifierRarity.Legendary,none,Mechanic.RandomRules,EffectDuration.Run,"",physics,"One removable physics rule rotates periodically");
            Define("law_of_zeus","LAW OF ZEUS",ModifierRarity.Boss,none,Mechanic.LawOfZeus,EffectDuration.OneHole,"",EffectChannel.WorldEvents,"The gods are displeased");
            Define("dunk_golf","Dunk Golf",ModifierRarity.Boss,new[]{Term(Parameter.Gravity,.35f),Term(Parameter.BallScale,10)},Mechanic.DunkGolf,EffectDuration.OneHole,"",EffectChannel.HoleGeometry|EffectChannel.Inventory,"The whole green becomes a giant rim. Rocket Driver supplied");
            Define("gravity_roulette","Gravity Roulette",ModifierRarity.Boss,none,Mechanic.GravityRoulette,EffectDuration.OneHole,"",EffectChannel.Gravity,"Gravity presets cycle periodically");
            Define("reality_breakdown","Reality Breakdown",ModifierRarity.Boss,none,Mechanic.RealityBreakdown,EffectDuration.OneHole,"",physics,"Multiple physics properties reroll");
            // Boss entries with terms but no detail get a description built only from their terms.
            Define("item_storm","Item Storm",ModifierRarity.Boss,new[]{Term(Parameter.ItemRate,10)},Mechanic.None,EffectDuration.OneHole);
            Define("total_war","Total War",ModifierRarity.Boss,new[]{Term(Parameter.Ammo,7)},Mechanic.TotalWar,EffectDuration.OneHole,"",EffectChannel.Inventory,"Powerful loadouts replenished periodically");
            Define("nuclear_golf","Nuclear Golf",ModifierRarity.Boss,none,Mechanic.NuclearGolf,EffectDuration.OneHole,"",EffectChannel.Explosions,"Large bounded death and impact explosions");
            Define("ballpocalypse","Ballpocalypse",ModifierRarity.Boss,new[]{Term(Parameter.BallScale,4),Term(Parameter.BallMass,3)},Mechanic.None,EffectDuration.OneHole);
            Define("micro_golf","Micro Golf",ModifierRarity.Boss,new[]{Term(Parameter.BallScale,.2f)},Mechanic.None,EffectDuration.OneHole);
            Define("orbital_golf","Orbital Golf",ModifierRarity.Boss,new[]{Term(Parameter.Gravity,.15f),Term(Parameter.ShotPower,2.5f)},Mechanic.None,EffectDuration.OneHole);
            Define("pinball_hell","Pinball Hell",ModifierRarity.Boss,new[]{Term(Parameter.Bounce,2),Term(Parameter.Friction,.05f),Term(Parameter.Incoming,3)},Mechanic.None,EffectDuration.OneHole);
            Define("arsenal_apocalypse","Arsenal Apocalypse",ModifierRarity.Boss,new[]{Term(Parameter.ItemRate,10),Term(Parameter.ItemQuality,8),Term(Parameter.Ammo,8)},Mechanic.None,EffectDuration.OneHole);
            return result.ToArray();
        }
    }
}
