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
        // Earlier holes run out on a short time limit; the hole under test gets a long one.
        using var host = new PluginHost(config: "[Diagnostics]\nLabCommands = true\n" + config, holeSeconds: hole == 0 ? 600 : 2);
        host.Game.StartCourse(3);
        Assert.True(host.RunUntil(() => hole != 0 && host.Plugin.Run.HoleIndex == hole - 1 && host.Plugin.Run.State == RunState.PlayingHole || hole == 0 && host.Plugin.Run.State == RunState.PlayingHole, 200));
        host.Game.Rules.SetValue(MatchSetupRules.Rule.HoleTimeLimit, 600);
        Assert.True(host.RunUntil(() => host.Plugin.Run.HoleIndex == hole && host.Plugin.Run.State == RunState.PlayingHole, 200));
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
    static ItemType[] Items => Me.Inventory.slots.Select(s => s.itemType).Where(t => t != ItemType.None).ToArray();

    [Fact]
    public void ItemModifiersScaleRespawnLuckAndAmmoGrantLoadoutsBlockOffenceAndReturn()
    {
        With(host =>
        {
            var spawner = MatchSetupRules.Instance.itemSpawnerSettings; GameManager.AllItems.TryGetItemData(ItemType.Pistol, out var pistol);
            Assert.Equal((10f, 6), (spawner.RespawnTime, pistol.MaxUses));
            Lab(host, "stack arsenal extra_ammo hot_start");
            Assert.Equal((2.5f, 12), (spawner.RespawnTime, pistol.MaxUses));
            Assert.True(host.RunUntil(() => Items.Length == 1, 2));
            Assert.Contains(Items[0], new[] { ItemType.Coffee, ItemType.DuelingPistol, ItemType.Airhorn, ItemType.SpringBoots });
            Lab(host, "empty"); Lab(host, "apply total_war"); Lab(host, "tick");
            Assert.Equal(Me.Inventory.slots.Count, Items.Length);
            Assert.All(Items, i => Assert.Contains(i, new[] { ItemType.BlackHole, ItemType.Blunderbuss, ItemType.GravityHole, ItemType.Rocket, ItemType.Tractorbeam, ItemType.TrafficMachinegun }));
            Lab(host, "apply pacifist_golf"); Lab(host, "equip_pistol");
            Assert.False(Me.Inventory.TryUseItem(false, out bool ate)); Assert.True(ate);
            Lab(host, "clear");
            Assert.Equal((10f, 6), (spawner.RespawnTime, pistol.MaxUses));
            Assert.True(Me.Inventory.TryUseItem(false, out _));
        });
    }

    [Fact]
    public void ExplosionsGoOffOnDeathAndOnCommandWithCooldownPerHoleCapAndNuclearRadius()
    {
        With(host =>
        {
            int hits = 0; Me.AsHittable.WillApplyItemHitPhysics += (_, _, _, _, _, _, _, _, _) => hits++;
            string Last() => host.Log.LastOrDefault(l => l != null && l.StartsWith("[EFFECT] Native explosion"));
            void Explode(float aside) { var at = Me.AsGolfer.OwnBall.transform.position + new Vector3(aside, .1f, 0); Me.transform.position = at; Lab(host, "explode"); }
            Lab(host, "apply death_explosion");
            Explode(7); Assert.Equal("[EFFECT] Native explosion count=1 hole=0", Last()); Assert.Equal(0, hits);
            Explode(7); Assert.Equal("[EFFECT] Native explosion count=1 hole=0", Last());
            Lab(host, "apply nuclear_golf"); host.Run(.6f);
            Explode(7); Assert.Equal(2, host.Log.Count(l => l == "[EFFECT] Native explosion count=1 hole=0")); Assert.Equal(1, hits); // a lab apply starts the hole's effects afresh
            Assert.Equal(4f, GameManager.ItemSettings.RocketExplosionRange); // the native range outside the plug-in's blasts
            host.Run(.6f); Me.AsGolfer.ServerEliminate(EliminationReason.Drowned);
            Assert.Equal("[EFFECT] Native explosion count=2 hole=0", Last());
            Assert.True(host.RunUntil(() => host.Plugin.Run.HoleIndex == 1 && host.Plugin.Run.State == RunState.PlayingHole, 200));
            Lab(host, "apply death_explosion");
            for (int i = 0; i < 25; i++) { Lab(host, "explode"); host.Run(.6f); }
            Assert.Equal("[EFFECT] Native explosion count=24 hole=1", Last());
        }, config: "[Tuning]\nExplosionCooldown = 0.5\n");
    }
}
