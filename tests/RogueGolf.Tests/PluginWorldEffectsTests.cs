/*
 * Applies world-effect modifiers with lab requests in a playing hole and reads the game's own
 * values before, during and after each effect. With starts a three-hole course with lab commands
 * on, appends a test's config, and reaches the wanted hole by drowning the local player on each
 * earlier one. Lab fails the test on any answer that does not begin with OK. Ending with clear or
 * with the end of the hole, each test checks that the values return to normal.
 */
using System;
using System.IO;
using System.Linq;
using RogueGolf.Core;
using UnityEngine;
using Xunit;

namespace RogueGolf.Tests;

// The world-effect modifier families on the stand-in game, applied with lab commands in a playing hole: the game's numbers
// change as the modifier says and come back when the effects are cleared.
public class PluginWorldEffectsTests
{
    static void With(Action<PluginHost> body, int hole = 0, string config = "")
    {
        using var host = new PluginHost(config: "[Diagnostics]\nLabCommands = true\n" + config, holeSeconds: 600);
        host.Game.StartCourse(3);
        for (int i = 0; i <= hole; i++)
        {
            Assert.True(host.RunUntil(() => host.Plugin.Run.HoleIndex == i && host.Plugin.Run.State == RunState.PlayingHole, 200));
            // Drowning the local player ends each earlier hole, so the loop reaches the wanted
            // hole index.
            if (i < hole) Me.AsGolfer.ServerEliminate(EliminationReason.Drowned);
        }
        body(host);
    }
    static void Lab(PluginHost host, string request)
    {
        var result = Path.Combine(host.ConfigDir, "RogueGolf.lab.result.txt");
        File.Delete(result); File.WriteAllText(Path.Combine(host.ConfigDir, "RogueGolf.lab.txt"), request);
        Assert.True(host.RunUntil(() => File.Exists(result), 5));
        Assert.StartsWith("OK", File.ReadAllText(result));
    }
    static PlayerInfo Me => GameHost.LocalPlayer;
    /// <summary>
    /// Only filled slots are counted, so Items.Length is the number of held items.
    /// </summary>
    static ItemType[] Items => Me.Inventory.slots.Select(s => s.itemType).Where(t => t != ItemType.None).ToArray();

    [Fact]
    public void ItemModifiersScaleRespawnLuckAndAmmoGrantLoadoutsBlockOffenceAndReturn()
    {
        With(host =>
        {
            var spawner = MatchSetupRules.Instance.itemSpawnerSettings; GameManager.AllItems.TryGetItemData(ItemType.Pistol, out var pistol);
            // Counts Blunderbuss draws from the far pool over 2000 tries; weight 1 of 16.5 expects
            // about 121, inside 60 to 190.
            var far = spawner.ItemPools[1].pool; int Blunderbusses() => Enumerable.Range(0, 2000).Count(_ => far.GetWeightedRandomItem() == ItemType.Blunderbuss);
            Assert.Equal((10f, 6), (spawner.RespawnTime, pistol.MaxUses)); Assert.InRange(Blunderbusses(), 60, 190); // weight 1 of 16.5
            Lab(host, "empty"); Lab(host, "stack arsenal extra_ammo hot_start");
            // The stack cuts respawn from 10 to 2.5 and doubles pistol uses from 6 to 12; at 5 of
            // 20.5, about 488 of 2000 draws are expected, inside 400 to 580.
            Assert.Equal((2.5f, 12), (spawner.RespawnTime, pistol.MaxUses)); Assert.InRange(Blunderbusses(), 400, 580); // luck 5: 5 of 20.5
            // The stack also gives the player exactly one of these four items within two seconds.
            Assert.True(host.RunUntil(() => Items.Length == 1, 2));
            Assert.Contains(Items[0], new[] { ItemType.Coffee, ItemType.DuelingPistol, ItemType.Airhorn, ItemType.SpringBoots });
            Lab(host, "empty"); Lab(host, "apply equal_opportunity_violence");
            Assert.True(host.RunUntil(() => Items.Length == 1 && Items[0] == host.Field<ItemType>("sharedLoadout"), 2));
            // One tick takes the inventory to two items, and a tick with chaos_loadout added
            // leaves it at two.
            Lab(host, "apply sudden_inventory"); Lab(host, "tick"); Assert.Equal(2, Items.Length);
            Lab(host, "apply chaos_loadout"); Lab(host, "tick"); Assert.Equal(2, Items.Length);
            Lab(host, "empty"); Lab(host, "apply total_war"); Lab(host, "tick");
            // total_war fills every slot, using only the offensive items listed.
            Assert.Equal(Me.Inventory.slots.Count, Items.Length);
            Assert.All(Items, i => Assert.Contains(i, new[] { ItemType.BlackHole, ItemType.Blunderbuss, ItemType.GravityHole, ItemType.Rocket, ItemType.Tractorbeam, ItemType.TrafficMachinegun }));
            Lab(host, "apply pacifist_golf"); Lab(host, "equip_pistol");
            // Under pacifist_golf the pistol use fails and sets its out flag; after clear the same
            // use succeeds.
            Assert.False(Me.Inventory.TryUseItem(false, out bool ate)); Assert.True(ate);
            Lab(host, "clear");
            Assert.Equal((10f, 6), (spawner.RespawnTime, pistol.MaxUses)); Assert.InRange(Blunderbusses(), 60, 190);
            Assert.True(Me.Inventory.TryUseItem(false, out _));
        });
    }

    [Fact]
    public void ExplosionsGoOffOnDeathAndOnCommandWithCooldownPerHoleCapAndNuclearRadius()
    {
        With(host =>
        {
            // Counts item-hit physics applied to the local player, which shows which blasts reach
            // it.
            int hits = 0; Me.AsHittable.WillApplyItemHitPhysics += (_, _, _, _, _, _, _, _, _) => hits++;
            string Last() => host.Log.LastOrDefault(l => l != null && l.StartsWith("[EFFECT] Native explosion"));
            // Places the player beside its ball before exploding; at seven units aside, outside
            // the native 4-unit rocket range, only a larger radius can hit.
            void Explode(float aside) { var at = Me.AsGolfer.OwnBall.transform.position + new Vector3(aside, .1f, 0); Me.transform.position = at; Lab(host, "explode"); }
            Lab(host, "apply death_explosion");
            Explode(7); Assert.Equal("[EFFECT] Native explosion count=1 hole=0", Last()); Assert.Equal(0, hits);
            // A second explode at once falls inside the 0.5-second cooldown and adds no log line.
            Explode(7); Assert.Equal("[EFFECT] Native explosion count=1 hole=0", Last());
            Lab(host, "apply nuclear_golf"); host.Run(.6f);
            Explode(7); Assert.Equal(2, host.Log.Count(l => l == "[EFFECT] Native explosion count=1 hole=0")); Assert.Equal(1, hits); // a lab apply starts the hole's effects afresh
            Assert.Equal(4f, GameManager.ItemSettings.RocketExplosionRange); // the native range outside the plug-in's blasts
            host.Run(.6f); Me.AsGolfer.ServerEliminate(EliminationReason.Drowned);
            Assert.Equal("[EFFECT] Native explosion count=2 hole=0", Last());
            Assert.True(host.RunUntil(() => host.Plugin.Run.HoleIndex == 1 && host.Plugin.Run.State == RunState.PlayingHole, 200));
            Lab(host, "apply death_explosion");
            // Twenty-five explodes, 0.6 seconds apart so each clears the cooldown, stop at a count
            // of 24 on hole 1, the per-hole cap.
            for (int i = 0; i < 25; i++) { Lab(host, "explode"); host.Run(.6f); }
            Assert.Equal("[EFFECT] Native explosion count=24 hole=1", Last());
        }, config: "[Tuning]\nExplosionCooldown = 0.5\n");
    }

    [Fact]
    public void MusicalChairsSwapsBallsAndTimedPhysicsCyclesOnTheRingsSchedule()
    {
        With(host =>
        {
            Lab(host, "apply musical_chairs"); Lab(host, "swap_probe");
            Assert.Contains("[LAB] Two native ball swap passed", host.Log);
            Lab(host, "apply gravity_roulette");
            string Ring() => host.Field<TMPro.TextMeshProUGUI>("cycleLabel").text;
            foreach (var factor in new[] { .6f, 1f, 1.5f, .2f })
            {
                // Each change comes within the 5-second interval plus margin, stepping through
                // 0.6, 1, 1.5 and 0.2 times gravity, and the ring reads 5 right after.
                var g = Physics.gravity.y; Assert.True(host.RunUntil(() => Physics.gravity.y != g, 5.2f));
                Assert.Equal(-9.81f * factor, Physics.gravity.y, 3); Assert.Equal("5", Ring());
            }
            // 2.2 seconds later 2.8 seconds remain, which the ring shows as 3.
            host.Run(2.2f); Assert.Equal("3", Ring());
            Lab(host, "clear"); Assert.Equal(-9.81f, Physics.gravity.y, 3);
        }, config: "[Tuning]\nIntervalSeconds = 5\n");
    }

    [Fact]
    public void KartWarfareSpeedsTrafficAndFormula1ScalesCartGravityAndSpeed()
    {
        With(host =>
        {
            var spawner = UnityEngine.Object.FindObjectsByType<TrafficSpawner>(FindObjectsSortMode.None).Single();
            var seen = new System.Collections.Generic.HashSet<GolfCartMovement>();
            // The condition always returns false, so RunUntil runs the full time while every
            // distinct cart is collected.
            int Spawned(float seconds) { seen.Clear(); host.RunUntil(() => { seen.UnionWith(UnityEngine.Object.FindObjectsByType<GolfCartMovement>(FindObjectsSortMode.None)); return false; }, seconds); return seen.Count; }
            // Drops a new cart from 40 units for 0.2 seconds and returns its vertical velocity.
            float Fall() { var cart = GolfCartMovement.Create(new Vector3(0, 40, 0), Quaternion.identity, false); host.Run(.2f); var v = cart.GetComponent<Rigidbody>().linearVelocity.y; UnityEngine.Object.Destroy(cart.gameObject); return v; }
            Lab(host, "clear"); // drops what the first hole's vote added
            var (cars, fall) = (Spawned(12), Fall());
            Lab(host, "apply golf_kart_warfare");
            // Kart warfare sets the spawn delay to 6 and yields at least three more carts in 12
            // seconds.
            Assert.True(Spawned(12) >= cars + 3, $"{cars}"); Assert.Equal(6f, spawner.SpawnDelay);
            Lab(host, "apply formula_1");
            Assert.Equal(3f, MatchSetupRules.GetValue(MatchSetupRules.Rule.CartSpeed));
            // formula_1 triples cart speed and makes the fall velocity ten times the baseline, to
            // one decimal.
            Assert.Equal(fall * 10, Fall(), 1);
            Lab(host, "clear");
            Assert.Equal(1f, MatchSetupRules.GetValue(MatchSetupRules.Rule.CartSpeed));
            Assert.Equal(fall, Fall(), 2);
        }, hole: 1);
    }

    [Fact]
    public void LawOfZeusSpawnsStormsUpToItsCapOnItsTargetsAndDunkGolfSwapsTheCupForAGoalUntilTheHoleEnds()
    {
        With(host =>
        {
            int Storms() => UnityEngine.Object.FindObjectsByType<Thunderstorm>(FindObjectsSortMode.None).Length;
            Lab(host, "apply law_of_zeus"); int most = 0;
            // Every other target weight is zero, so over eight seconds at most two storms exist at
            // once, and the third word of each log line is always target=Player.
            host.RunUntil(() => { most = Math.Max(most, Storms()); return false; }, 8);
            Assert.Equal(2, most);
            var targets = host.Log.Where(l => l != null && l.StartsWith("[EVENT] Thunderstorm target=")).Select(l => l.Split(' ')[2]).Distinct();
            Assert.Equal("target=Player", Assert.Single(targets));
            Lab(host, "clear"); Assert.True(host.RunUntil(() => Storms() == 0, 10));

            var terrain = Terrain.activeTerrains[0].terrainData; int res = terrain.holesResolution;
            // GetHoles marks cut cells as false, so this counts the terrain's cut cells.
            int Holes() => terrain.GetHoles(0, 0, res, res).Cast<bool>().Count(b => !b);
            var cup = GolfHoleManager.MainHole; var trigger = cup.GetComponentInChildren<GolfHoleTrigger>(); var ball = Me.AsGolfer.OwnBall;
            Assert.Equal(0, Holes());
            Lab(host, "apply dunk_golf");
            Assert.True(host.RunUntil(() => host.Field<GolfHole>("dunkHole") != null, 2));
            Assert.True(Holes() > 0); Assert.Equal(-9.81f * .35f, Physics.gravity.y, 3);
            ball.Rigidbody.linearVelocity = Vector3.zero; // a resting ball the native cup would take
            // Calling the cup trigger with a resting ball shows that the native cup no longer
            // scores.
            typeof(GolfHoleTrigger).GetMethod("OnTriggerEnter", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(trigger, new object[] { ball.Collider });
            Assert.Equal(PlayerMatchResolution.None, Me.AsGolfer.MatchResolution);
            Lab(host, "cup");
            Assert.True(host.RunUntil(() => Me.AsGolfer.MatchResolution == PlayerMatchResolution.Scored, 5));
            Assert.Contains(host.Log, l => l != null && l.StartsWith("[DUNK] Scored golfer="));
            Assert.True(host.RunUntil(() => host.Plugin.Run.State != RunState.PlayingHole, 10));
            // When the hole ends, the cuts are filled, gravity is back at -9.81 and every cup
            // collider is enabled again.
            Assert.Equal(0, Holes()); Assert.Equal(-9.81f, Physics.gravity.y, 3);
            Assert.All(cup.GetComponentsInChildren<Collider>(true), c => Assert.True(c.enabled));
        }, config: "[LawOfZeus]\nMaxActiveStorms = 2\nVerboseSpawns = true\nGreenWeight = 0\nBallWeight = 0\nItemPointWeight = 0\nFairwayWeight = 0\n");
    }
}
