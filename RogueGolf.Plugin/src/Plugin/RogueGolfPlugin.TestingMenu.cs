/*
 * Draws the host setup panels for phase rarity weights and the reset prompt, and runs a host-only
 * testing menu for building and applying a modifier stack during a playing hole or in the driving
 * range. The configured key toggles the menu only while the native console is active. Opening
 * checks CanUseTestingMenu, may start a driving-range test session, and seeds the draft from the
 * active modifiers. Menu buttons go through TestAction or ApplyTestingStack, which recheck
 * eligibility, run the change and publish it. The two Probe methods are self-checks that throw
 * InvalidOperationException on the first mismatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BepInEx;
using BepInEx.Configuration;
using Eflatun.SceneReference;
using HarmonyLib;
using Mirror;
using RogueGolf.Core;
using SharedAssembly;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using Event = UnityEngine.Event;

namespace RogueGolf.Plugin;

public sealed partial class RogueGolfPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Phases 0 to 3 each own three consecutive tier weights, and the boss phase owns the last two.
    /// The host edits the bound config entries directly. Clients only read the published
    /// progression, so their plus and minus buttons are disabled.
    /// </summary>
    private void DrawPhaseWeights(RectTransform panel, bool host)
    {
        string[] titles = ["Early", "Early-mid", "Mid-late", "Late", "Boss Selection"];
        string[] descriptions =
        [
            "Early game cards,\nmore common finds.",
            "Ramping up variety\nas you progress.",
            "Higher chance for\nrarer cards.",
            "End game pushes\nmore powerful cards.",
            "Choose Legendary\nor Boss cards."
        ];

        for (int phase = 0; phase < 5; phase++)
        {
            float y = 187 + phase * 74;
            int first = phase == 4 ? 12 : phase * 3;
            int count = phase == 4 ? 2 : 3;
            SetupSurface(panel, 28, y, 624, 68, SetupBorder, 12);
            SetupSurface(panel, 30, y + 2, 620, 64, SetupRow, 10);
            SetupPicture(panel, 39, y + 10, 26, 39, new[] { "early-flag", "early-mid-flag", "mid-late-flag", "late-flag", "boss-crown" }[phase]);
            Label(panel, 73, y + 5, 103, 27, titles[phase], phase == 4 ? 13 : 16, null, true);
            Label(panel, 73, y + 31, 104, 32, descriptions[phase], 10, Muted);

            // The host reads its own config. A client reads the published view, and if no view has
            // arrived yet every weight shows as 0.
            int[] raw = Enumerable.Range(first, count).Select(index => host
                ? tierWeights[index].Value
                : View?.Progression.TierWeights[index] ?? 0).ToArray();
            // These percentages drive both the bar segments and the percent labels. The raw values
            // still appear on the number labels.
            double[] normalized = SetupPresentation.Percentages(raw);
            for (int row = 0; row < count; row++)
            {
                // The index is declared inside the loop, so each plus and minus lambda captures
                // its own weight slot and not the last value of the loop.
                int index = first + row;
                int tier = phase == 4 ? row + 2 : row;
                // Columns are spaced 98 apart for three tiers and 146 apart for the boss phase's
                // two, so both layouts span the same width.
                float x = 182 + row * (phase == 4 ? 146 : 98);
                SetupSurface(panel, x - 7, y + 8, 1, 51, SetupBorder);
                SetupSurface(panel, x + 1, y + 10, 8, 8, SetupTierColor(tier), 4);
                Label(panel, x + 13, y + 5, 82, 21, ((ModifierRarity)tier).ToString(), 11, null, true);
                SetupAction(panel, x, y + 32, 23, 23, () =>
                {
                    // Steps down by 5 with a floor of 0. Example: a weight of 3 becomes 0, not -2.
                    tierWeights[index].Value = Math.Max(0, tierWeights[index].Value - 5);
                    SaveUiConfig();
                }, Gold, host, glyph: SetupGlyph.Minus);
                // The number shows the value read at draw time, so a click appears on the next
                // redraw.
                Label(panel, x + 24, y + 30, 41, 27, raw[row].ToString(), 16, null, true)
                    .alignment = TextAlignmentOptions.Center;
                SetupAction(panel, x + 66, y + 32, 23, 23, () =>
                {
                    // Steps up by 5 with a cap of 10000. Example: 9998 becomes 10000.
                    tierWeights[index].Value = Math.Min(10000, tierWeights[index].Value + 5);
                    SaveUiConfig();
                }, Gold, host, glyph: SetupGlyph.Plus);
            }

            SetupSurface(panel, 477, y + 8, 1, 51, SetupBorder);
            var track = SetupSurface(panel, 490, y + 18, 148, 18, SetupBorder, 9);
            // The mask clips the fill segments to the rounded track shape.
            track.gameObject.AddComponent<Mask>().showMaskGraphic = true;
            float fillX = 0;
            for (int row = 0; row < count; row++)
            {
                // A percentage maps onto the 148-pixel track at 1.48 pixels per point. Example:
                // 25% gives 37 pixels. fillX accumulates, so segments sit end to end from left to
                // right, and zero-width tiers draw nothing.
                float width = (float)(normalized[row] * 1.48);
                if (width > 0) SetupSurface(track.transform, fillX, 0, width, 18,
                    SetupTierColor(phase == 4 ? row + 2 : row));
                fillX += width;
            }
            // Percent labels split the track into equal thirds or halves, whatever the segment
            // widths.
            for (int row = 0; row < count; row++)
                Label(panel, 487 + row * (148f / count), y + 40, 148f / count, 23,
                    normalized[row].ToString("0") + "%", 12, null, true)
                        .alignment = TextAlignmentOptions.Center;
        }

        SetupHelpBox(panel, "How rarity weights work", "Each card draws a tier first, then a modifier within that tier. Values are raw relative weights; bars show normalized percentages.", 559);
        SetupArt(panel, 40, 566, 22, SetupGlyph.Info, alpha: 1);
        // Moves the help title right by 25 to clear the info glyph drawn at x 40. The width
        // shrinks by the same amount, so the right edge stays put.
        settingsHelpName.rectTransform.anchoredPosition += new Vector2(25, 0);
        settingsHelpName.rectTransform.sizeDelta -= new Vector2(25, 0);
        SetupFooter(panel, 0, 2, () => { }, () =>
        {
            weightTab = 1;
            settingsPage = 0;
            uiKey = "";
        });
    }

    private void DrawSetupHelp(RectTransform panel)
    {
        DrawTutorial(panel);
    }

    private void DrawResetConfirmation(RectTransform panel)
    {
        SetupHeading(panel, 40, 194, 600, 62, "RESET ROGUEGOLF TO DEFAULTS?", 25);
        Label(panel, 44, 282, 592, 142, "Restores run settings, weights, modifier tuning and custom-item settings. Changes apply next course.\n\nThe current captured run stays unchanged. Custom Items will be OFF next course.", 21, Muted);
        // The button is disabled off the server, and ResetGameplayDefaults repeats the server
        // check anyway.
        Button(panel, 126, 465, 195, 42, "Reset All", ResetGameplayDefaults, Gold, NetworkServer.active);
        Button(panel, 353, 465, 195, 42, "Cancel", () =>
        {
            resetConfirmation = false;
            selected = 0;
            uiKey = "";
        }, Paper);
    }

    private void ResetGameplayDefaults()
    {
        if (!NetworkServer.active) return;
        // With a run or a custom-items session in progress, the live settings are preserved first,
        // so the reset below only affects the next course.
        if (Run.Active || (customItems?.Playing ?? false))
        {
            PreserveLiveSettings();
            customItems?.PreserveSettingsUntilNextCourse();
        }
        // Reset returns how many gameplay entries it restored, and that count is logged.
        var resetCount = DefaultsConfig.Reset(Config);
        Logger.LogInfo($"[CONFIG] Explicit reset: {resetCount} gameplay settings; next course only");
        resetConfirmation = false;
        settingsPage = 0;
        selected = 0;
        SaveUiConfig();
        ShowNotice("Shipped defaults saved for the next course. Custom Items OFF.");
    }

    private bool InDrivingRange => SingletonBehaviour<DrivingRangeManager>.HasInstance;
    /// <summary>
    /// Range testing is marked only by a non-empty testingRangeId. While it is set, effects use
    /// that id and hole 0 in place of the run's.
    /// </summary>
    private bool RangeTesting => testingRangeId != "";
    private bool EffectsPlaying => Run.State == RunState.PlayingHole || RangeTesting;
    private string EffectRunId => RangeTesting ? testingRangeId : Run.RunId;
    private int EffectHole => RangeTesting ? 0 : Run.HoleIndex;

    private void ConfigureTestingMenu()
    {
        testingKey = Config.Bind("Diagnostics", "TestingMenuKey", Key.F6,
            "Host testing menu key, only while the native console is open with Console Commands enabled in a private driving range or playing hole.");
        // If hooking the console GUI fails, testingUiReady stays false and CanUseTestingMenu
        // refuses every request.
        try
        {
            NativeHook(typeof(DevConsoleGui), "OnGUI", nameof(AllowConsoleGui));
            testingUiReady = true;
        }
        catch (Exception ex) { Logger.LogWarning($"[TEST] Testing menu unavailable: {ex.Message}"); }
    }

    /// <summary>
    /// Returns true when no plugin instance exists. Otherwise it returns false while the menu is
    /// open and during the frame recorded by CloseTestingMenu, which also covers the frame the menu
    /// closes.
    /// </summary>
    private static bool AllowConsoleGui() =>
        Instance == null || !Instance.testingOpen && Time.frameCount != Instance.consoleSuppressFrame;

    /// <summary>
    /// Checks run in order and the first failure sets the reason, with the bridge's own reason
    /// passed through. Only two cases pass: the driving range with the modifiers stage and no
    /// active run, or a modifiers-stage run on a playing hole with modifiers built.
    /// </summary>
    private bool CanUseTestingMenu(out string reason)
    {
        reason = "";
        if (!testingUiReady || !enabled || !enabledMode.Value || !NetworkServer.active)
        {
            reason = "Only the active RogueGolf host can use the testing menu."; return false;
        }
        if (!DevConsoleGui.Active || !MatchSetupRules.IsCheatsEnabled())
        {
            reason = "Enable Console Commands and open the console first."; return false;
        }
        if (bridge == null || !bridge.CanStart(out reason)) return false;
        if (InDrivingRange && stage.Value == PrototypeStage.Modifiers && !Run.Active) return true;
        if (runStage == PrototypeStage.Modifiers && Run.State == RunState.PlayingHole && modifiers != null) return true;
        reason = "Start a RogueGolf course and enter a playing hole first.";
        return false;
    }

    private void BeginRangeTesting()
    {
        if (!InDrivingRange || RangeTesting) return;
        // The seed is the current UTC tick count cut down to 32 bits, so every range session rolls
        // fresh.
        uint seed = (uint)DateTime.UtcNow.Ticks;
        runStage = PrototypeStage.Modifiers;
        BeginProgression(seed);
        BeginModifiers(seed);
        // Setting the id here turns RangeTesting on, so StartHoleEffects and Publish below already
        // see the range id and hole 0.
        testingRangeId = $"range-test-{Guid.NewGuid():N}";
        StartHoleEffects(0);
        Publish();
    }

    private void EndRangeTesting()
    {
        if (!RangeTesting) return;
        ClearRunResources();
        Publish();
        Logger.LogInfo("[TEST] Driving-range effects cleared");
    }

    private void UpdateRangeTesting()
    {
        if (!RangeTesting) return;
        // Range testing ends as soon as any condition for it stops holding.
        if (!NetworkServer.active || !InDrivingRange || Run.Active || !enabledMode.Value ||
            !MatchSetupRules.IsCheatsEnabled() || !bridge.CanStart(out _)) EndRangeTesting();
    }

    private void CloseTestingMenu()
    {
        testingOpen = false;
        // Recorded so AllowConsoleGui also returns false for the rest of this frame.
        consoleSuppressFrame = Time.frameCount;
        uiKey = "";
        selected = 0;
    }

    private void OpenTestingMenu()
    {
        if (!CanUseTestingMenu(out var reason)) { Logger.LogInfo($"[TEST] {reason}"); return; }
        // BeginRangeTesting does nothing outside the range or when a session already exists. If it
        // throws, the partial session is torn down and the menu stays closed.
        try { BeginRangeTesting(); }
        catch (Exception ex) { EndRangeTesting(); Logger.LogWarning($"[TEST] {ex.Message}"); return; }
        SetUiFocus(false);
        setupOpen = false;
        testingOpen = true;
        testingDraft.Clear();
        // The draft starts as a copy of the active modifier ids.
        foreach (var modifier in modifiers.Active) testingDraft.Add(modifier.Id);
        testingPage = 0;
        testingDetail = "";
        testingMessage = "Choose modifiers, then Apply stack. Changes affect everyone.";
        selected = 0;
        uiKey = "";
    }

    /// <summary>
    /// The return value tells the caller whether the testing menu claims input this frame. It is
    /// true once open or when the toggle key fired, and false when closed.
    /// </summary>
    private bool UpdateTestingInput()
    {
        // Eligibility is checked again on every call, so the menu closes itself once its
        // conditions lapse.
        if (testingOpen && !CanUseTestingMenu(out _)) CloseTestingMenu();
        if (!Application.isFocused) return testingOpen;
        // Skipped during text entry or key rebinding, so typing the toggle key in a field does
        // nothing.
        if ((InputManager.CurrentModeMask & (InputModeMask.TextInput | InputModeMask.Rebinding)) != 0) return testingOpen;
        var keyboard = Keyboard.current;
        if (testingKey != null && testingKey.Value != Key.None && keyboard?[testingKey.Value].wasPressedThisFrame == true
            && DevConsoleGui.Active)
        {
            if (testingOpen) CloseTestingMenu(); else OpenTestingMenu();
            return true;
        }
        if (!testingOpen) return false;
        var gamepad = Gamepad.current;
        if (keyboard?.escapeKey.wasPressedThisFrame == true || gamepad?.buttonEast.wasPressedThisFrame == true)
        {
            CloseTestingMenu(); return true;
        }
        var mouse = Mouse.current;
        if (mouse != null && mouse.leftButton.wasPressedThisFrame)
        {
            // LastOrDefault picks the last registered action under the cursor, so when rectangles
            // overlap, the one drawn later wins.
            var hit = uiActions.LastOrDefault(action => RectTransformUtility.RectangleContainsScreenPoint(
                action.Rect, mouse.position.ReadValue()));
            if (hit != null)
            {
                hit.Run();
                uiKey = "";
                return true;
            }
        }
        if (keyboard?.rightArrowKey.wasPressedThisFrame == true || keyboard?.tabKey.wasPressedThisFrame == true
            || gamepad?.dpad.down.wasPressedThisFrame == true) selected++;
        if (keyboard?.leftArrowKey.wasPressedThisFrame == true || gamepad?.dpad.up.wasPressedThisFrame == true) selected--;
        if (uiActions.Count > 0)
        {
            // Wraps in both directions. Example with 5 actions: -1 gives (-1 + 5) % 5 = 4, and 5
            // gives 0.
            selected = (selected % uiActions.Count + uiActions.Count) % uiActions.Count;
            if (keyboard?.enterKey.wasPressedThisFrame == true || gamepad?.buttonSouth.wasPressedThisFrame == true)
            {
                uiActions[selected].Run();
                uiKey = "";
            }
        }
        return true;
    }

    private string TestUnavailable(ModifierDefinition d)
    {
        // Every channel bit must be present in Capabilities. Having only some of them still counts
        // as unavailable.
        if ((d.Channel & Capabilities) != d.Channel) return "Required game hooks unavailable";
        if (!AllowsContext(d)) return "Requires a course with native traffic";
        return "";
    }

    private void TestAction(Action action, string success)
    {
        // If eligibility is gone, the reason replaces the message and the menu closes without
        // running the action.
        if (!CanUseTestingMenu(out var reason)) { testingMessage = reason; CloseTestingMenu(); return; }
        try
        {
            action();
            testingMessage = success;
            Logger.LogInfo($"[TEST] {success}");
            Publish();
        }
        catch (Exception ex) { testingMessage = ex.Message; Logger.LogWarning($"[TEST] {ex.Message}"); }
        uiKey = "";
    }

    private void ApplyTestingStack(IEnumerable<string> ids)
    {
        // Materialised first because ids may be testingDraft itself. The lambda clears
        // testingDraft before refilling it, and without the copy there would be nothing left to
        // refill from.
        var copy = ids.ToArray();
        TestAction(() =>
        {
            // The stack is built before anything is restored. If Build throws, the current effects
            // and modifiers are left untouched.
            var built = TestStack.Build(ModifierRegistry.Create(modifierSettings), copy, EffectHole,
                progression.Persistence, Capabilities, AllowsContext);
            // The old effects are restored before the new set replaces modifiers and is applied on
            // top.
            RestoreEffects();
            modifiers = built;
            ApplyEffects(EffectRunId, gravityBaseline, modifiers.Values);
            StartHoleEffects(EffectHole);
            TickWorldEffects();
            testingDraft.Clear();
            foreach (var id in copy) testingDraft.Add(id);
        }, $"Applied test stack ({copy.Length}). Durations, cycles and starting items restarted.");
    }

    private void DrawTestingMenu()
    {
        Shape(uiContent, 0, 0, 1280, 720, new Color(0, 0, 0, .8f), radius: 0);
        var p = Panel(uiContent, 100, 40, 1080, 640, Paper);
        Label(p, 24, 16, 800, 45, "RogueGolf · Host testing", 32, null, true);
        Button(p, 888, 23, 168, 34, "Back to console", CloseTestingMenu, Gold);
        Label(p, 24, 67, 1020, 40, $"{(RangeTesting ? "Driving range" : "Private course")} · applies to all players · test selections bypass offer weights and enable switches",
            16, Muted);
        // Sorted by rarity, then name, and shown 8 per page. The page count rounds up. Example: 17
        // definitions give 3 pages.
        var all = ModifierRegistry.Create(modifierSettings).Definitions.OrderBy(d => d.Rarity).ThenBy(d => d.Name).ToArray();
        int pages = (all.Length + 7) / 8;
        // Clamps the page after the list changes. With no definitions, pages is 0, and the Max
        // keeps the page at 0 rather than -1.
        testingPage = Math.Max(0, Math.Min(testingPage, pages - 1));
        for (int row = 0; row < 8 && testingPage * 8 + row < all.Length; row++)
        {
            var d = all[testingPage * 8 + row];
            float y = 115 + row * 49;
            // Copied to a local so each row's Info and Add buttons capture their own id.
            string id = d.Id;
            bool chosen = testingDraft.Contains(id);
            string status = TestUnavailable(d);
            Shape(p, 20, y, 508, 45, new Color32(244, 239, 210, 255));
            Icon(p, 28, y + 6, 32, d);
            Label(p, 72, y + 3, 265, 25, d.Name, 18, Ink, true);
            Label(p, 72, y + 26, 265, 18, status == "" ? d.Rarity.ToString() : status, 12, Muted);
            Button(p, 340, y + 7, 82, 31, "Info", () => testingDetail = id, Gold);
            Button(p, 430, y + 7, 88, 31, chosen ? "Remove" : "Add", () =>
            {
                if (chosen) testingDraft.Remove(id);
                else testingDraft.Add(id);
            }, chosen ? Gold : Green, chosen || status == "");
        }
        Button(p, 24, 517, 112, 32, "Previous", () => { testingPage--; selected = 0; }, active: testingPage > 0);
        Label(p, 154, 522, 225, 26, $"Page {testingPage + 1} / {pages} · {testingDraft.Count} selected", 16, Muted);
        Button(p, 406, 517, 112, 32, "Next", () => { testingPage++; selected = 0; }, active: testingPage < pages - 1);
        // Null when nothing is chosen or the chosen id is not in the list, which shows the generic
        // help.
        var detail = all.FirstOrDefault(d => d.Id == testingDetail);
        Label(p, 553, 112, 490, 45, detail?.Name ?? "Choose an effect", 27, null, true);
        Label(p, 553, 165, 480, 210, detail == null
            ? "Add/remove effects to build a draft stack. Apply stack replaces the current effects.\n\nConflicting groups are rejected before any change. Unsupported effects stay listed with a reason."
            : EffectPresentation.Details(detail, modifierSettings, modifiers.Active.FirstOrDefault(e => e.Id == detail.Id)), 18);
        if (detail != null) Button(p, 553, 389, 240, 35, "Apply this effect only",
            () => ApplyTestingStack([detail.Id]), Gold, TestUnavailable(detail) == "");
        Button(p, 553, 439, 232, 38, "Apply stack", () => ApplyTestingStack(testingDraft), Green);
        Button(p, 803, 439, 232, 38, "Clear all effects", () => ApplyTestingStack([]), Gold);
        Button(p, 553, 491, 232, 35, "Trigger cycle", () => TestAction(() => { nextWorldTick = 0; TickWorldEffects(); }, "Triggered host cycle"), Gold);
        Button(p, 803, 491, 232, 35, "Reload active stack", () =>
        {
            testingDraft.Clear();
            foreach (var modifier in modifiers.Active) testingDraft.Add(modifier.Id);
            testingMessage = "Draft copied from active effects.";
        }, Green);
        Button(p, 553, 535, 152, 28, "Thunder nearby", () => TestAction(() => SpawnThunderProof(false), "One vanilla storm spawned nearby. Its lightning can hit players."), Gold);
        Button(p, 718, 535, 152, 28, "Thunder here", () => TestAction(() => SpawnThunderProof(true), "One vanilla storm centered here. Its lightning can hit players."), Gold);
        Button(p, 883, 535, 152, 28, "Stop thunder", () => TestAction(StopThunderProof, "Test storm cancelled."), Green);
        Button(p, 553, 570, 152, 28, "Spawn dummy", () => TestAction(SpawnDummy, "Training golfer spawned. Close console to hit it."), Gold, dummyHooksInstalled);
        Button(p, 718, 570, 152, 28, "Reset dummy", () => TestAction(ResetDummy, "Training golfer reset."), Gold, dummy != null);
        Button(p, 883, 570, 152, 28, "Remove dummy", () => TestAction(RemoveDummy, "Training golfer removed."), Green, dummy != null);
        Label(p, 24, 608, 1020, 28, testingMessage, 15, Ink);
    }

    /// <summary>
    /// Attaches a plain and a skinned renderer to the first player's ball at scales 0.7 and 0.4,
    /// then triggers the model override twice. Each scale must equal its base times BallScale
    /// exactly once. Example: factor 1.5 expects 1.05 and 0.6, and compounding would give 1.575.
    /// Applying 1 must then restore 0.7 and 0.4.
    /// </summary>
    private void ProbeLateBallSkin()
    {
        // First throws if there are no players.
        var first = Players().First();
        var ball = first.AsGolfer.OwnBall;
        BindShape(ball);
        var mesh = new GameObject("RogueGolf late mesh probe");
        var skin = new GameObject("RogueGolf late skinned probe");
        try
        {
            mesh.transform.SetParent(ball.transform, false);
            mesh.transform.localScale = Vector3.one * 0.7f;
            mesh.AddComponent<MeshRenderer>();
            skin.transform.SetParent(ball.transform, false);
            skin.transform.localScale = Vector3.one * 0.4f;
            skin.AddComponent<SkinnedMeshRenderer>();
            var method = AccessTools.DeclaredMethod(typeof(GolfBall), "OnModelOverride");
            method.Invoke(ball, null); method.Invoke(ball, null);
            var factor = effects[Parameter.BallScale];
            if (Math.Abs(mesh.transform.localScale.x - 0.7f * factor) > .001f ||
                Math.Abs(skin.transform.localScale.x - 0.4f * factor) > .001f) throw new InvalidOperationException("Late visual scale incorrect or compounded");
            shapes[ball].Apply(1);
            if (Math.Abs(mesh.transform.localScale.x - 0.7f) > .001f ||
                Math.Abs(skin.transform.localScale.x - 0.4f) > .001f) throw new InvalidOperationException("Late visual baseline restore failed");
            shapes[ball].Apply(factor); // restore live state after testing restore
            Logger.LogInfo($"[LAB] Late mesh/skinned visual scale and repeat-refresh/restore passed factor={factor}");
        }
        finally { Destroy(mesh); Destroy(skin); }
    }

    /// <summary>
    /// Requires explosive_collisions. A self-hit, an own-ball hit and a water knockout must queue
    /// nothing. A vehicle knockout must queue exactly one impact.
    /// </summary>
    private void ProbePlayerImpact()
    {
        if (!HasRule(Mechanic.ExplosiveCollisions)) throw new InvalidOperationException("Apply explosive_collisions first");
        var local = Players().First();
        var target = local.AsEntity.AsHittable;
        // Cleared first so earlier impacts cannot skew the counts below.
        ResetImpactTracking();
        nextExplosion = 0;
        PlayerItemImpact(target, ItemType.Boulder, local.Inventory, false);
        PlayerItemImpact(target, ItemType.Landmine, local.Inventory, false);
        PlayerClubImpact(target, 1f, local.AsGolfer);
        PlayerProjectileImpact(target, local.AsGolfer.OwnBall.AsEntity.AsHittable, 1f, local.AsGolfer);
        PlayerVehicleImpact(local.Movement, KnockoutType.Water);
        if (pendingPlayerImpacts.Count != 0) throw new InvalidOperationException("Self/movement impact exclusions failed");
        PlayerVehicleImpact(local.Movement, KnockoutType.Vehicle);
        if (pendingPlayerImpacts.Count != 1) throw new InvalidOperationException("Vehicle impact was not queued");
        pendingPlayerImpacts.Clear();
        var ball = local.AsGolfer.OwnBall.AsEntity.AsHittable;
        // Simulates a recipient-only blast from the target. A rocket may reach only the target,
        // while a stick hit on the ball must still pass and the ball must not be blocked.
        creatingExplosion = true; explosionSource = target; explosionRecipientOnly = true;
        try
        {
            if (!AllowExplosionTarget(target, ItemType.Rocket) || AllowExplosionTarget(ball, ItemType.Rocket) ||
                dummy != null && AllowExplosionTarget(dummy.AsHittable, ItemType.Rocket))
                throw new InvalidOperationException("Recipient-only blast filter failed");
            if (!AllowExplosionTarget(ball, ItemType.Stick) || ImpactBlocked(ball))
                throw new InvalidOperationException("Blast filter affected unrelated hits or excluded ball rearm");
        }
        finally { creatingExplosion = false; explosionSource = null; explosionRecipientOnly = false; ResetImpactTracking(); }
        int before = explosionsThisHole;
        int rocketHits = 0, ballHits = 0;
        // Counts rocket hits on the ball and on the target separately, to show where the queued
        // blast landed.
        Action<PlayerInventory, ItemType, ItemUseId, Vector3, float, Vector3, bool, bool, ProtectiveState> countBall = (_, type, _, _, _, _, _, _, _) =>
        { if (type == ItemType.Rocket) ballHits++; };
        ball.WillApplyItemHitPhysics += countBall;
        Action<PlayerInventory, ItemType, ItemUseId, Vector3, float, Vector3, bool, bool, ProtectiveState> countTarget = (_, type, _, _, _, _, _, _, _) =>
        { if (type == ItemType.Rocket) rocketHits++; };
        target.WillApplyItemHitPhysics += countTarget;
        try
        {
            var method = AccessTools.DeclaredMethod(typeof(Hittable), "HitWithItemInternal");
            // A native stick hit on the target must queue one impact. The tick must then create
            // exactly one blast that hits only the target, leaves it blocked and clears the scope
            // flags.
            method.Invoke(target, [ItemType.Stick, ItemUseId.Invalid, Vector3.zero, Vector3.up, Vector3.zero,
                0f, null, false, false, true, NetworkTime.time]);
            if (pendingPlayerImpacts.Count != 1) throw new InvalidOperationException("Native player hit was not queued");
            TickImpactTracking();
            if (explosionsThisHole != before + 1 || rocketHits != 1 || ballHits != 0 || !ImpactBlocked(target) ||
                explosionRecipientOnly || explosionSource != null || creatingExplosion)
                throw new InvalidOperationException("Player impact recipient-only targeting/rearm/scope cleanup failed");
            // Queues the same target again with the timer reset. The blast count must not grow,
            // which shows a blocked victim cannot retrigger.
            QueuePlayerImpact(target);
            nextExplosion = 0; TickImpactTracking();
            if (explosionsThisHole != before + 1) throw new InvalidOperationException("Blast victim retriggered");
            Logger.LogInfo("[LAB] Native player hit queued one blast; recipient rocket hits=1; ball rocket hits=0; recursive trigger blocked");
        }
        finally { target.WillApplyItemHitPhysics -= countTarget; ball.WillApplyItemHitPhysics -= countBall; }
    }
}
