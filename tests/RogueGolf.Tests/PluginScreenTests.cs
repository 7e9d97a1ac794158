/*
 * Tests the plug-in's screens by finding its visible labels and driving them with keys and clicks.
 * Labels keeps only active, non-blank TextMeshPro texts under canvases named RogueGolf. Click
 * clicks the centre of the last label with an exact text. Config reads the saved file so on-screen
 * changes can be checked on disk. Playing starts a three-hole course with lab commands on and
 * stacks modifiers, so the effects HUD has content.
 */
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using RogueGolf.Core;
using RogueGolf.Plugin;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace RogueGolf.Tests;

// The plug-in's screens as it draws them on the stand-in engine: opened by their keys and buttons, read through their texts.
public class PluginScreenTests
{
    /// <summary>
    /// Because the canvas name must start with RogueGolf, the game's own UI never shows up in
    /// Texts().
    /// </summary>
    static TextMeshProUGUI[] Labels() => Object.FindObjectsByType<TextMeshProUGUI>(FindObjectsSortMode.None)
        .Where(t => t.isActiveAndEnabled && t.GetComponentInParent<Canvas>() is { } c && c.name.StartsWith("RogueGolf") && !string.IsNullOrWhiteSpace(t.text)).ToArray();
    static string[] Texts() => Labels().Select(t => t.text).ToArray();
    static void Click(PluginHost host, string text)
    {
        // The centre is the midpoint of corners 0 and 2, the bottom-left and top-right of the
        // label's rectangle in world space.
        var corners = new Vector3[4]; Labels().Last(t => t.text == text).rectTransform.GetWorldCorners(corners);
        Mouse.current.Click((corners[0] + corners[2]) / 2); host.Run(.2f);
    }
    /// <summary>
    /// Gives each press two 1/30 s steps, shorter than PluginHost.Press's .2 s run.
    /// </summary>
    static void Press(PluginHost host, Key key, int times) { for (int i = 0; i < times; i++) { Keyboard.current.Press(key); EngineLoop.Step(1 / 30f); EngineLoop.Step(1 / 30f); } }
    /// <summary>
    /// Watches the tutorial button for up to 5.5 s of engine time in .1 s steps and reports whether
    /// its scale ever rises above 1.001.
    /// </summary>
    static bool Pulses(PluginHost host) { for (var end = Time.timeAsDouble + 5.5; Time.timeAsDouble < end; EngineLoop.Step(.1f)) if (host.Field<RectTransform>("tutorialButton").localScale.x > 1.001f) return true; return false; }
    static string Config(PluginHost host) => File.ReadAllText(host.ConfigFile);
    static PluginHost Playing(string stack)
    {
        // A 120-second hole limit keeps the hole playing while the HUD is read. The lab result
        // isn't awaited; the wait is on the ACTIVE EFFECTS heading instead.
        var host = new PluginHost(config: "[Diagnostics]\nLabCommands = true\n", holeSeconds: 120);
        host.Game.StartCourse(3);
        Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.PlayingHole));
        File.WriteAllText(Path.Combine(host.ConfigDir, "RogueGolf.lab.txt"), "stack " + stack);
        Assert.True(host.RunUntil(() => Texts().Any(t => t.StartsWith("ACTIVE EFFECTS")), 2));
        return host;
    }

    [Fact]
    public void SettingsOpenWithF7PageSaveResetGoBackAndApplyFromTheNextCourse()
    {
        using var host = new PluginHost();
        GameHost.OpenMatchSetup(); host.Run(.2f);
        // With match setup open, the F7 button is the only plug-in label.
        Assert.Equal(new[] { "RogueGolf Settings  F7" }, Texts());
        host.Press(Key.F7);
        Assert.Contains("RogueGolf Setup", Texts()); Assert.Contains("Page 1 of 3", Texts());
        host.Press(Key.E); Assert.Contains("Page 2 of 3", Texts());
        host.Press(Key.Q);
        // Back, Reset, three tabs, How it works, the enabled toggle and Selection ‹ come before Selection ›.
        Press(host, Key.Tab, 8); Assert.Contains(SetupPresentation.Help("Selection"), Texts());
        host.Press(Key.Enter);
        // Enter on Selection › switches the mode to Random and saves it to the config file at
        // once.
        Assert.Contains("SelectionMode = Random", Config(host)); Assert.Contains("Random", Texts());
        Click(host, "Weights"); Assert.Contains("How rarity weights work", Texts());
        Click(host, "Reset to defaults"); Assert.Contains("RESET ROGUEGOLF TO DEFAULTS?", Texts());
        host.Press(Key.Escape); Assert.DoesNotContain("RESET ROGUEGOLF TO DEFAULTS?", Texts()); Assert.Contains("RogueGolf Setup", Texts());
        Click(host, "Reset to defaults"); Click(host, "Reset All");
        // Reset All writes SelectionMode back to Vote.
        Assert.Contains("SelectionMode = Vote", Config(host)); Assert.Contains("Shipped defaults saved for the next course. Custom Items OFF.", Texts());
        // Selects Random again on the Run Settings tab, so the course started below must use
        // Random.
        Click(host, "Run Settings"); Press(host, Key.Tab, 8); host.Press(Key.Enter);
        host.Press(Key.Escape); Assert.DoesNotContain("RogueGolf Setup", Texts());
        Click(host, "RogueGolf Settings  F7"); Assert.Contains("RogueGolf Setup", Texts());
        GameHost.CloseMatchSetup(); host.Run(.2f);
        // Closing match setup also closes the plug-in's setup screen.
        Assert.False(host.Field<bool>("setupOpen")); Assert.DoesNotContain("RogueGolf Setup", Texts());
        host.Game.StartCourse(3);
        Assert.True(host.RunUntil(() => host.Plugin.Run.Active));
        // The saved Random mode is what the next course's progression settings hold.
        Assert.Equal(SelectionMode.Random, host.Field<ProgressionSettings>("progression").Selection);
    }

    [Fact]
    public void PhaseStartSteppersMoveByOneStrictlyInsideTheirNeighbours()
    {
        // Early-mid starts at 1 and Late at 150, while Mid-late keeps its default, read later as
        // 50.
        using var host = new PluginHost(config: "[Progression]\nEarlyMidStartsAtPercent = 1\nLateStartsAtPercent = 150\n");
        GameHost.OpenMatchSetup(); host.Run(.2f); host.Press(Key.F7); Press(host, Key.E, 2);
        // Back, Reset, three tabs and How it works come first; then ‹ › for Early-mid, Mid-late and Late.
        Press(host, Key.Tab, 10); host.Press(Key.Enter);
        // Ten tabs land on Late ‹, which steps 150 down by one to 149.
        Assert.Contains("LateStartsAtPercent = 149\n", Config(host)); Assert.Contains("149%", Texts());
        // One more tab reaches Late ›, and two presses take 149 to 151.
        host.Press(Key.Tab); Press(host, Key.Enter, 2);
        Assert.Contains("LateStartsAtPercent = 151\n", Config(host));
        // A step that would reach the fixed 0 start moves halfway to it.
        Press(host, Key.LeftArrow, 5); Press(host, Key.Enter, 2);
        Assert.Contains("EarlyMidStartsAtPercent = 0.25\n", Config(host));
        host.Game.StartCourse(3);
        Assert.True(host.RunUntil(() => host.Plugin.Run.Active));
        // The thresholds include the fixed 0 start: 0, .25, 50, 151.
        Assert.Equal(new[] { 0f, .25f, 50, 151 }, host.Field<ProgressionSettings>("progression").PhaseThresholds);
    }

    [Fact]
    public void HudListsTheActiveEffectsWithTheirIconsAndTheRingCountsToTheNextCycle()
    {
        using var host = Playing("gravity_roulette power_surge heavy_ball fast_greens thick_skin strong_arms extra_ammo");
        // Seven effects are stacked, but only some are listed; the rest are summed as "+2 more".
        Assert.Contains("ACTIVE EFFECTS  ·  7", Texts()); Assert.Contains("+2 more", Texts()); Assert.Contains("CONDITIONS", Texts());
        var cycle = host.Field<TextMeshProUGUI>("cycleLabel");
        // The cycle ring label must be a whole count from 1 to 20, and it must fall after two
        // seconds.
        Assert.True(int.TryParse(cycle.text, out var first) && first > 0 && first <= 20, cycle.text);
        host.Run(2); Assert.True(int.Parse(host.Field<TextMeshProUGUI>("cycleLabel").text) < first);
        var icons = Object.FindObjectsByType<EffectIconGraphic>(FindObjectsSortMode.None).Where(i => i.isActiveAndEnabled).ToArray();
        // Five icons are visible, which is seven effects minus the two folded into "+2 more", and
        // each has drawn geometry.
        Assert.Equal(5, icons.Length); Assert.All(icons, i => Assert.True(i.StandInMesh.vertexCount > 0));
        // Every glyph of the catalog has its own shape, not the plain ring drawn for a glyph without one.
        var root = host.Field<GameObject>("uiObject").transform;
        Vector3[] Draw(EffectGlyph glyph)
        {
            // Each test icon is parented under the HUD root, and the canvases are force-updated so
            // its mesh exists before the vertices are read.
            var icon = new GameObject("icon", typeof(RectTransform)).AddComponent<EffectIconGraphic>(); icon.transform.SetParent(root, false);
            icon.Symbol = new EffectSymbol(glyph, 1); Canvas.ForceUpdateCanvases(); return icon.StandInMesh.vertices;
        }
        // Seal's vertices serve as the ring reference for every distinct glyph of the registered
        // definitions.
        var ring = Draw(EffectGlyph.Seal);
        foreach (var glyph in host.Field<ModifierManager>("modifiers").Registry.Definitions.Select(d => EffectPresentation.Symbol(d.Id).Glyph).Distinct())
            Assert.NotEqual(ring, Draw(glyph));
    }

    [Fact]
    public void EscapeOpensTheEffectsPanelWithPagesFocusDetailsAndMinimise()
    {
        using var host = Playing("power_surge heavy_ball fast_greens thick_skin strong_arms extra_ammo item_rush");
        host.Press(Key.Escape);
        // Escape opens the effects panel on page 1 of 3, showing each effect's name and value
        // line.
        Assert.Contains("F7: use these controls  ·  Q / E: pages", Texts()); Assert.Contains("Page 1 of 3", Texts());
        Assert.Contains("Power Surge", Texts()); Assert.Contains("Shot speed ×1.2", Texts());
        host.Press(Key.E); host.Press(Key.E); Assert.Contains("Page 3 of 3", Texts()); Assert.Contains("Item Rush", Texts());
        host.Press(Key.Q); Assert.Contains("Page 2 of 3", Texts());
        // F7 gives the panel keyboard focus, which changes the hint line.
        host.Press(Key.F7); Assert.Contains("Arrows / Enter: select  ·  Esc: release  ·  Q / E: pages", Texts());
        Press(host, Key.RightArrow, 2); host.Press(Key.Enter);
        Assert.Contains("Combined values", Texts());
        Click(host, "Back to effects"); Click(host, "Minimise");
        // Minimise leaves only the RogueGolf effects button. Clicking it opens the combined
        // summary, and Escape returns to the HUD heading.
        Assert.Equal(new[] { "RogueGolf effects" }, Texts());
        Click(host, "RogueGolf effects"); Assert.Contains(Texts(), t => t.StartsWith("COMBINED EFFECTS\nShot speed ×1.2"));
        host.Press(Key.Escape); Assert.Contains("ACTIVE EFFECTS  ·  7", Texts());
    }

    [Fact]
    public void HowItWorksShowsTheSectionsAndStopsThePulseOnceSeen()
    {
        using var host = new PluginHost();
        GameHost.OpenMatchSetup(); host.Run(.2f); host.Press(Key.F7);
        // The How it works button is expected to pulse before the tutorial has been seen.
        Assert.True(Pulses(host));
        Click(host, "How it works");
        Assert.All(TutorialPresentation.Headings, h => Assert.Contains(h, Texts()));
        // Opening it marks TutorialSeen in both the config entry and the file, so the pulse stops
        // once the user leaves.
        Assert.True(host.Field<ConfigEntry<bool>>("tutorialSeen").Value); Assert.Contains("TutorialSeen = true", Config(host));
        Click(host, "Run Settings");
        Assert.False(Pulses(host));
    }

    [Fact]
    public void NoticesLastEightSecondsAndTheCursorIsHandedBackAfterTheVote()
    {
        using var host = new PluginHost();
        host.Press(Key.F8);
        Assert.Equal(new[] { "RogueGolf disabled" }, Texts());
        // F8 disables the plug-in and shows a notice that is still up at 7.5 s and gone by 8 s.
        host.Run(7.5f); Assert.NotEmpty(Texts()); host.Run(.5f); Assert.Empty(Texts());
        // A second F8 turns the plug-in back on before the course starts.
        host.Press(Key.F8);
        host.Game.StartCourse(3);
        Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.Voting)); host.Run(.1f);
        // During the vote the plug-in owns the cursor, unlocked and visible. Once play starts it
        // hands the cursor back locked and hidden.
        Assert.Equal((true, CursorLockMode.None, true), (host.Field<bool>("cursorOwned"), Cursor.lockState, Cursor.visible));
        host.Press(Key.Digit1);
        Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.PlayingHole)); host.Run(.1f);
        Assert.Equal((false, CursorLockMode.Locked, false), (host.Field<bool>("cursorOwned"), Cursor.lockState, Cursor.visible));
    }

    [Fact]
    public void VoteRevealAndSummaryShowCardsCountsPicksBossRoundAndScorecardUntilF9()
    {
        // With BossInterval 2, the expected sequence is two picks at hole 2 and then a boss round
        // at hole 3. RevealSeconds 1 keeps each reveal short.
        using var host = new PluginHost(config: "[Progression]\nBossInterval = 2\n[Voting]\nRevealSeconds = 1\n");
        host.Game.StartCourse(3);
        var names = new System.Collections.Generic.List<string>();
        // Each tuple holds a vote id, its header and its reveal suffix; the boss round has no pick
        // suffix.
        foreach (var (id, header, reveal) in new[] { (1, "HOLE 2  /  PICK 1 OF 2", "  ·  PICK 1 OF 2"), (2, "HOLE 2  /  PICK 2 OF 2", "  ·  PICK 2 OF 2"), (3, "HOLE 3  /  BOSS ROUND", "") })
        {
            Assert.True(host.RunUntil(() => host.Plugin.Run.State == RunState.Voting && host.Field<VoteCoordinator>("voting").Vote.Id == id)); host.Run(.1f);
            var options = host.Field<VoteCoordinator>("voting").Vote.Options;
            // Each vote opens with 0 of 1 voted. Pressing 1 then picks the first option, whose
            // name is kept for the scorecard.
            Assert.Contains("CHAOS RUN  /  " + header, Texts()); Assert.Contains(Texts(), t => t.EndsWith("  ·  0 / 1 voted")); Assert.Contains("1 · 0 votes", Texts());
            Assert.All(options, o => Assert.Contains(o.Name, Texts()));
            host.Press(Key.Digit1); names.Add(options[0].Name);
            Assert.Contains(options[0].Name + " modifier was chosen", Texts());
            Assert.Contains("SELECTION COMPLETE" + reveal, Texts());
        }
        Assert.True(host.RunUntil(() => Texts().Contains("That's a wrap!")));
        Assert.Contains("CHAOS RUN  /  SCORECARD", Texts());
        // The scorecard rows are sorted, so their order on screen doesn't matter, and the boss
        // pick is tagged "Boss selection".
        Assert.Equal(new[] { "Hole 2 · Pick 1/2   " + names[0], "Hole 2 · Pick 2/2   " + names[1], "Hole 3   " + names[2] + "  · Boss selection" }, Texts().Where(t => t.StartsWith("Hole ")).OrderBy(t => t));
        // The summary stays up until F9 is pressed.
        host.Press(Key.F9);
        Assert.DoesNotContain("That's a wrap!", Texts());
    }
}
