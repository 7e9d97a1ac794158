/*
 * Runs the custom-items feature inside a hosted game session, through PluginHost, and checks
 * results in live game state: inventory slots, rigidbody motion, Physics.gravity, the config file
 * and the plugin's log. Range puts the local player away from the dispensers with an empty
 * inventory, and Use adds an item at full uses, selects it and fires it the way a player would.
 * Private runtime state such as the dome object, the green size and the revision counter is read
 * by reflection. The final test joins a second client process and uses real-time waits to follow
 * messages between host and client.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using Mirror;
using RogueGolf.CustomItems;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace RogueGolf.Tests;

// Custom items on a private host in the driving range: given the way a pickup gives them, used with TryUseItem.
public class PluginCustomItemsTests
{
    /// <summary>
    /// Config text that enables the feature; tests add further sections after it.
    /// </summary>
    const string On = "[CustomItems]\nEnabled = true\n";
    /// <summary>
    /// Reads the host's customItems field so the tests can reach the registry and runtime state
    /// directly.
    /// </summary>
    static CustomItemRuntime Items(PluginHost host) => host.Field<CustomItemRuntime>("customItems");
    static PlayerInfo Me => GameHost.LocalPlayer;

    // The host off the range's dispensers with an empty inventory.
    static PluginHost Range(string config = On)
    {
        // Teleports the player clear of the dispensers, then runs .2 seconds so the move settles
        // before the inventory is cleared.
        var host = new PluginHost(config: config);
        Me.Movement.Teleport(new Vector3(-20, 0, 10), Quaternion.identity, true); host.Run(.2f);
        // Clears every slot, then deselects, so nothing stays equipped from the start of the
        // session.
        for (int i = 0; i < Me.Inventory.slots.Count; i++) Me.Inventory.slots[i] = default;
        Me.Inventory.TryDeselectItem(false, true);
        return host;
    }
    static bool Use(PluginHost host, string id)
    {
        // Adds the item at its full use count and selects the slot holding it. The result is
        // whether TryUseItem accepted the use.
        var d = Items(host).Registry.Get(id);
        Assert.True(Me.Inventory.ServerTryAddItem(d.Type, d.Uses));
        Me.Inventory.TrySelectItemSlot(Me.Inventory.slots.FindIndex(s => s.itemType == d.Type), false);
        return Me.Inventory.TryUseItem(false, out _);
    }
    static Rigidbody Place(Rigidbody body, Vector3 position, Vector3 velocity = default)
    {
        // Moves both the body and its transform and wakes the body. SyncTransforms lets physics
        // queries see the new position before the next step.
        body.position = body.transform.position = position; body.linearVelocity = velocity; body.WakeUp(); Physics.SyncTransforms();
        return body;
    }
    /// <summary>
    /// Reuses the player's own ball if one exists, otherwise spawns one where the player stands.
    /// </summary>
    static GolfBall Ball() => Me.AsGolfer.OwnBall ?? Me.AsGolfer.ServerSpawnBall(Me.transform.position, Quaternion.identity);
    static PlayerInfo Other(Vector3 position)
    {
        // A second player with netId 77, spawned on the server so the plugin treats it as a
        // networked player.
        var other = PlayerInfo.Create(77, "Other", position, Quaternion.identity);
        NetworkServer.Spawn(other.gameObject); return other;
    }

    [Fact]
    public void ItemsAreRegisteredWithTheGameAndComeOutOfTheDispenserOnlyWhenOn()
    {
        using var host = Range();
        var items = Items(host);
        foreach (var d in items.Registry.Items)
        {
            // Each item must be registered with matching name and use count, have an icon with at
            // least one opaque pixel, and have a prefab with real mesh vertices.
            Assert.True(GameManager.AllItems.TryGetItemData(d.Type, out var data));
            Assert.Equal((d.Name, d.Uses), (data.Name, data.MaxUses));
            Assert.Contains(data.Icon.texture.GetPixels(), c => c.a > .99f);
            Assert.True(data.Prefab.GetComponentsInChildren<MeshFilter>(true).Sum(f => f.sharedMesh.vertexCount) > 0);
            // Setting every weight to 1000 lets custom items dominate the draws below.
            d.Weight.Value = 1000;
        }
        var dispenser = Object.FindObjectsByType<ItemSpawner>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).First(d => d.HasItem);
        // Counts how many of 200 draws from this dispenser give a custom item; 180 to 200 of them
        // must do so while the feature is on.
        int Draws() => Enumerable.Range(0, 200).Count(_ => items.Registry.Get(dispenser.Settings.GetRandomItemFor(Me)) != null);
        Assert.InRange(Draws(), 180, 200);
        Me.Movement.Teleport(dispenser.transform.position, Quaternion.identity, true);
        // Walking into the dispenser must put a custom item in a slot within 2 seconds.
        Assert.True(host.RunUntil(() => Me.Inventory.slots.Any(s => items.Registry.Get(s.itemType) != null), 2));
        // With the master switch off, no draw gives a custom item, and items already held leave
        // the inventory within a second.
        items.Registry.Master.Value = false;
        Assert.Equal(0, Draws());
        Assert.True(host.RunUntil(() => Me.Inventory.slots.All(s => items.Registry.Get(s.itemType) == null), 1));
    }

    [Fact]
    public void LeafBlowerPushesTheBallInFrontAndSpendsCharges()
    {
        using var host = Range();
        var aim = GameManager.Camera.transform.forward;
        // The ball is placed 3.5 units along the camera's aim and 1.1 units up, inside the
        // blower's reach.
        var ball = Place(Ball().Rigidbody, Me.transform.position + Vector3.up * 1.1f + aim * 3.5f);
        var start = ball.position;
        Assert.True(Use(host, "leaf_blower"));
        host.Run(.3f);
        // The ball must have moved more than .05 along the aim direction within .3 seconds.
        Assert.True(Vector3.Dot(ball.position - start, aim) > .05f);
        // The remaining uses must be between 1 and 39: some charges spent, but the item not used
        // up.
        Assert.InRange(Me.Inventory.slots[Me.Inventory.EquippedItemIndex].remainingUses, 1, 39);
    }

    [Fact]
    public void LeafBlowerPushesAFarTrainingGolferByThePluginsOwnCheck()
    {
        // Lab commands need the config flag, the console and the console-commands rule all
        // enabled; the console is turned back off in finally.
        using var host = Range(On + "[Diagnostics]\nLabCommands = true\n");
        GameHost.SetConsole(true); host.Game.Rules.SetValue(MatchSetupRules.Rule.ConsoleCommands, 1);
        try
        {
            var lab = Path.Combine(host.ConfigDir, "RogueGolf.lab.txt");
            // Each request is written to the lab file, and the test waits up to 2 seconds for the
            // plugin to delete it, which shows it was picked up, before writing the next.
            foreach (var request in new[] { "dummy_spawn", "custom_test blower_player_far" }) { File.WriteAllText(lab, request); Assert.True(host.RunUntil(() => !File.Exists(lab), 2)); }
            // Waits for any diagnostic verdict first, then requires it to be the pass line for
            // this check.
            Assert.True(host.RunUntil(() => host.Log.Any(l => l.Contains("DIAGNOSTIC ")), 2));
            Assert.Contains(host.Log, l => l.Contains("DIAGNOSTIC PASS blower_player_far"));
        }
        finally { GameHost.SetConsole(false); }
    }

    [Fact]
    public void GreenProtectorDomeReturnsBallsAndRocketsToTheirSender()
    {
        using var host = Range();
        Assert.True(Use(host, "green_protector"));
        // The protector is a single-use item, so the inventory must be empty once it is used.
        Assert.DoesNotContain(Me.Inventory.slots, s => s.itemType != ItemType.None);
        host.Run(1.5f);
        // After 1.5 seconds the dome must exist; its object and the green size are read by
        // reflection.
        var dome = Traverse.Create(Items(host)).Field<GameObject>("greenColliders").Value;
        Assert.NotNull(dome);
        var center = GolfHoleManager.MainHole.transform.position; float radius = Traverse.Create(Items(host)).Field<float>("greenSize").Value;
        // The ball starts 3 units beyond the green's radius, moving left at 15 toward the centre.
        // After .5 seconds it must be moving right, so the dome sent it back.
        var ball = Place(Ball().Rigidbody, center + Vector3.right * (radius + 3) + Vector3.up * 2, Vector3.left * 15);
        host.Run(.5f);
        Assert.True(ball.linearVelocity.x > 1);
        // The rocket is owned by the local player and launched rightward from the other side of
        // the dome. It must be marked reflected and be moving left.
        var rocket = Object.Instantiate(GameManager.ItemSettings.RocketPrefab, center + Vector3.left * (radius + 3) + Vector3.up * 2, Quaternion.identity);
        rocket.gameObject.SetActive(true); rocket.ServerInitialize(Me, Me.Inventory, default); NetworkServer.Spawn(rocket.gameObject);
        rocket.Launch(Vector3.right * 20);
        host.Run(.4f);
        Assert.True(rocket.IsReflected);
        Assert.True(rocket.GetComponent<Rigidbody>().linearVelocity.x < 0);
    }

    [Fact]
    public void CaptureBallHoldsThePlayerItHitsUnableToActAndReleasesThem()
    {
        // MaximumSeconds = 2 limits how long a capture lasts, so the release can be seen within
        // the test's 3-second wait.
        using var host = Range("[CustomItems]\nEnabled = true\n[CustomItems.capture_ball]\nMaximumSeconds = 2\n");
        // The other player stands 4 units ahead; the .3-second run lets the spawn settle before
        // the throw.
        var other = Other(Me.transform.position + Vector3.forward * 4); host.Run(.3f);
        Assert.True(Use(host, "capture_ball"));
        Assert.True(host.RunUntil(() => Items(host).IsCaptured(other.netId), 1));
        // While captured the player is hidden, its rigidbody is kinematic, and it can neither move
        // nor jump.
        Assert.False(other.Movement.IsVisible);
        Assert.True(other.AsEntity.Rigidbody.isKinematic);
        Assert.False(other.AsGolfer.CanMove());
        Assert.False(other.Movement.TryTriggerJump());
        Assert.True(host.RunUntil(() => !Items(host).IsCaptured(other.netId), 3));
        // After release, visibility and movement return, and the capture ball has been consumed.
        Assert.True(other.Movement.IsVisible);
        Assert.True(other.AsGolfer.CanMove());
        Assert.DoesNotContain(Me.Inventory.slots, s => s.itemType != ItemType.None);
    }

    [Fact]
    public void GravitySwapperOverridesGravityAfterTheWarningAndRestoresIt()
    {
        // DurationSeconds = 2 sets how long the override lasts once the warning period is over.
        using var host = Range("[CustomItems]\nEnabled = true\n[CustomItems.gravity_swapper]\nDurationSeconds = 2\n");
        var normal = Physics.gravity;
        Assert.True(Use(host, "gravity_swapper"));
        host.Run(1);
        // One second after use, gravity is unchanged because the warning is still running.
        Assert.Equal(normal, Physics.gravity);
        host.Run(1);
        // One second later the total override is active, and gravity equals the normal value
        // scaled by the resolver's Effective factor.
        Assert.True(Items(host).Gravity.TotalOverride);
        Assert.Equal(normal * Items(host).Gravity.Effective, Physics.gravity);
        Assert.NotEqual(normal, Physics.gravity);
        host.Run(2);
        // Two seconds after that, the override has expired and the normal gravity is back.
        Assert.Equal(normal, Physics.gravity);
        }

    [Fact]
    public void MatchSetupShowsTheWeightSlidersAndSavesTheMovedOneOnly()
    {
        using var host = Range();
        var items = Items(host);
        GameHost.OpenMatchSetup(); host.Run(.3f);
        // Each slider is found by the object name RogueGolf.ItemWeight.<id>, and sliders appear in
        // registry order with the item's name as title.
        var sliders = items.Registry.Items.Select(d => host.Game.Rules.itemsParent.Find("RogueGolf.ItemWeight." + d.Id).GetComponentInChildren<SliderOption>()).ToArray();
        Assert.Equal(items.Registry.Items.Select(d => d.Name), sliders.Select(x => x.title.text));
        Assert.All(sliders, x => Assert.EndsWith("%", x.label.text));
        // Moving only the third slider to .5 sets its weight to 50 and leaves 12, 10 and 8 as they
        // were, and the change is logged once.
        sliders[2].value = .5f; host.Run(.3f);
        Assert.Equal(new[] { 12, 10, 50, 8 }, items.Registry.Items.Select(d => d.Weight.Value));
        Assert.Single(host.Log, l => l.StartsWith("[CUSTOM] Native slider"));
        // The last section header before "Weight = 50" in the saved file must be capture_ball's,
        // so the new weight was written to that item's section.
        Assert.Contains("[CustomItems.capture_ball]", File.ReadAllText(host.ConfigFile).Split("Weight = 50")[0].Split("\n[").Last().Insert(0, "["));
        sliders[2].value = 10; host.Run(.3f); // the full range, not just the current weight's
        // A slider value of 10 gives a weight of 1000.
        Assert.Equal(1000, items.Registry.Items[2].Weight.Value);
    }

    [Fact]
    public void EffectsAndItemsAreClearedOnTheSceneChangeAndTheItemsLeaveAtUnload()
    {
        using var host = Range();
        var items = Items(host); var normal = Physics.gravity;
        Assert.True(Use(host, "green_protector")); Assert.True(Use(host, "gravity_swapper"));
        // The blower is added but not used, so the scene change has to remove an idle item as
        // well.
        var blower = items.Registry.Get("leaf_blower"); Me.Inventory.ServerTryAddItem(blower.Type, blower.Uses);
        host.Run(2);
        Assert.NotNull(Traverse.Create(items).Field<GameObject>("greenColliders").Value);
        Assert.NotEqual(normal, Physics.gravity);
        // Starting a course is the scene change: the dome must be gone, gravity restored and every
        // custom item removed.
        host.Game.StartCourse(2); host.Run(.1f);
        Assert.Null(Traverse.Create(items).Field<GameObject>("greenColliders").Value);
        Assert.Equal(normal, Physics.gravity);
        Assert.DoesNotContain(Me.Inventory.slots, s => items.Registry.Get(s.itemType) != null);
        // Unloading the plugin must unregister every item type and remove every Harmony patch
        // whose owner id ends in ".customitems".
        Chainloader.UnloadPlugin(RogueGolf.Plugin.RogueGolfPlugin.Id);
        Assert.All(items.Registry.Items, d => Assert.False(GameManager.AllItems.TryGetItemData(d.Type, out _)));
        Assert.DoesNotContain(Harmony.GetAllPatchedMethods(), m => Harmony.GetPatchInfo(m).Owners.Any(o => o.EndsWith(".customitems")));
    }

    // A second process joins the host as the example's client does.
    [Fact]
    public void AJoinedClientGetsTheStateAndSendsItsUseToTheHost()
    {
        using var host = Range();
        var items = Items(host);
        using var client = host.Join();
        // The runtime's record of client hellos; one entry means the joined client has announced
        // itself.
        var hellos = Traverse.Create(items).Field<Dictionary<int, double>>("lastHello").Value;
        // RunReal waits in wall-clock time, with the last argument as the limit in seconds,
        // because the client runs in its own process.
        Assert.True(host.RunReal(() => hellos.Count == 1 && client.Printed("[CUSTOM] Master gameplay ON (host authority)"), 30));
        var guest = GameHost.Players.Single(p => !p.isLocalPlayer);
        guest.Movement.Teleport(new Vector3(-20, 0, 14), Quaternion.identity, true); host.RunReal(() => false, .3);
        for (int i = 0; i < guest.Inventory.slots.Count; i++) guest.Inventory.slots[i] = default;
        var gravity = items.Registry.Get("gravity_swapper");
        guest.Inventory.ServerTryAddItem(gravity.Type, gravity.Uses); guest.Inventory.TrySelectItemSlot(0, false);
        // Over one real second the host's revision must rise by 7 to 14 while the guest holds the
        // item, so state keeps being republished.
        long revision = Traverse.Create(items).Field<long>("revision").Value; var start = UnityEngine.Time.timeAsDouble;
        host.RunReal(() => UnityEngine.Time.timeAsDouble - start >= 1, 10);
        Assert.InRange(Traverse.Create(items).Field<long>("revision").Value - revision, 7, 14);
        // The client's click makes the guest use the selected gravity swapper. The host must log
        // the activation under the guest's netId.
        client.Send("click 960 540");
        Assert.True(host.RunReal(() => host.Log.Contains("[CUSTOM] Activated gravity_swapper owner=" + guest.netId), 20));
        // The client must show both the warning and the multiplier, formatted to two decimals as
        // the host's Effective value.
        Assert.True(host.RunReal(() => client.Printed("[CUSTOM] GRAVITY SHIFT incoming") && client.Printed("[CUSTOM] GRAVITY: " + items.Gravity.Effective.ToString("F2") + "x"), 20));
        Assert.True(Use(host, "green_protector"));
        Assert.True(host.RunReal(() => client.Printed("[CUSTOM] Green Protector collision active"), 10));
        // The guest is moved 2.5 units in front of the host so the host's capture ball can hit it.
        guest.Movement.Teleport(Me.transform.position + Vector3.forward * 2.5f, Quaternion.identity, true); host.RunReal(() => false, .3);
        Assert.True(Use(host, "capture_ball"));
        Assert.True(host.RunReal(() => client.Printed("[CUSTOM] Captured player suspended id=" + guest.netId), 10));
    }
}
