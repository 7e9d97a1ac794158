/*
 * Draws the mod's in-game screens from the current View state: the pause ledger of active
 * modifiers, a compact HUD strip, the vote and reveal cards, the end-of-run scorecard, and the
 * chrome of the setup book. Buttons do not redraw anything themselves. Their callbacks only change
 * fields such as detailId, effectPage, summaryPage, pauseTab and pauseMinimized, and the next draw
 * reads those fields to choose what to lay out. The file also installs Harmony prefixes on the
 * network manager's connection callbacks that defer admission decisions to the bridge. It keeps a
 * name-keyed cache of embedded setup PNG textures, which DisposeSetupTextures destroys and
 * empties.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mirror;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using HarmonyLib;
using Steamworks;
using RogueGolf.Core;

namespace RogueGolf.Plugin
{
    public sealed partial class RogueGolfPlugin : BepInEx.BaseUnityPlugin
    {
        /// <summary>
        /// Has three modes: an empty-scorecard message, a detail page when detailId is set, and
        /// otherwise a paged list of three modifier cards with a combined summary above it.
        /// </summary>
        private void DrawEffectLedger(RectTransform p)
        {
            // A null View is treated like no modifiers, so the empty message is shown instead of
            // failing.
            var active = View?.ActiveModifiers ?? Array.Empty<ActiveModifier>();
            if (active.Length == 0)
            {
                Label(p, 25, 185, 450, 52, "A clean scorecard.", 28, null, true);
                Label(p, 25, 245, 450, 120, "Active modifiers will appear here with their exact values, duration and current status. Your first hole starts with standard rules.", 20, Muted);
                return;
            }
            // detailId holds either a modifier id or the reserved value "combined", which selects
            // the page of composed values.
            if (!string.IsNullOrEmpty(detailId))
            {
                // The lookup runs before the "combined" check, so if a modifier's id were
                // "combined", the combined page would still take precedence.
                var ae = active.FirstOrDefault(e => e.Id == detailId);
                if (detailId == "combined")
                {
                    Label(p, 25, 160, 450, 42, "Combined values", 28, null, true);
                    // Combined returns one line joined with " · ". Splitting it back into lines
                    // gives one value per row on the detail page.
                    var text = EffectPresentation.Combined(UiRegistry, active).Replace(" · ", "\n");
                    // Shown only when the local Steam id has a rank factor. The composed ShotPower
                    // times that factor is clamped to .25–3, so 1.5 × 2.5 = 3.75 is displayed as
                    // 3.
                    if (View.PlayerShotFactors.TryGetValue(SteamClient.SteamId.Value, out var shotFactor)) text += "\nYour rank-adjusted shot speed ×" + EffectPresentation.Number(Mathf.Clamp(UiRegistry.Compose(active).ShotPower * shotFactor, .25f, 3f));
                    Label(p, 25, 215, 450, 295, text, 17, null, false);
                }
                else if (ae != null)
                {
                    var d = UiRegistry.Get(ae.Id);
                    Icon(p, 25, 157, 64, d, ae.Suspended);
                    Label(p, 104, 157, 371, 65, d.Name, 26, null, true);
                    Label(p, 25, 226, 450, 30, d.Rarity + " · " + EffectPresentation.Status(ae, View.Hole), 16, Muted);
                    Label(p, 25, 267, 450, 240, EffectPresentation.Details(d, View.ModifierSettings, ae), 19);
                }
                else
                {
                    // The selected modifier is no longer active, so detailId is cleared and the
                    // list is drawn in this same call. The recursion ends because detailId is now
                    // empty.
                    detailId = "";
                    DrawEffectLedger(p);
                    return;
                }
                // Both detail variants share this Back button. Clearing detailId returns the next
                // draw to the list.
                Button(p, 26, 519, 205, 33, "Back to effects", () => { detailId = ""; }, null, true);
                return;
            }
            Label(p, 20, 147, 320, 54, "COMBINED EFFECTS\n" + EffectPresentation.Combined(UiRegistry, active), 16, Muted);
            Button(p, 350, 152, 130, 34, "All values", () => { detailId = "combined"; }, Gold, true);
            // Ceiling division by three cards per page: 7 modifiers give (7 + 2) / 3 = 3 pages.
            // active is non-empty here, so there is at least one page.
            var pages = (active.Length + 2) / 3;
            // Pulls the page back when the list has shrunk since the last draw, e.g. from page 2
            // to page 1 when only 4 modifiers remain.
            effectPage = Math.Min(effectPage, pages - 1);
            // Stops at three cards or at the end of the list, so page index 2 of 7 modifiers draws
            // only the modifier at index 6.
            for (var n = 0; n < 3 && effectPage * 3 + n < active.Length; n++)
            {
                var ae = active[effectPage * 3 + n]; var d = UiRegistry.Get(ae.Id); float y = 214 + n * 98;
                Shape(p, 20, y, 460, 91, new Color32(244, 239, 210, 255), 12, false);
                Icon(p, 30, y + 14, 48, d, ae.Suspended);
                Label(p, 90, y + 6, 280, 28, d.Name, 20, null, true);
                Label(p, 90, y + 34, 285, 21, d.Rarity + " · " + EffectPresentation.Status(ae, View.Hole), 13, ae.Suspended ? Muted : Ink);
                // Details can span several lines. They are flattened with " · " to fit the
                // 27-pixel row on the card.
                Label(p, 90, y + 58, 280, 27, EffectPresentation.Details(d, View.ModifierSettings, ae).Replace("\n", " · "), 15, Muted);
                // The id is copied into a local so each Details button's lambda captures its own
                // card's modifier.
                var id = ae.Id; Button(p, 380, y + 29, 90, 34, "Details", () => { detailId = id; }, Gold, true);
            }
            Pager(p, effectPage, pages, () => effectPage--, () => effectPage++);
        }

        /// <summary>
        /// Minimised, only a tab beside the native pause menu stays. The settings tabs reuse the
        /// setup book, which shows clients the host's values read-only.
        /// </summary>
        private void DrawPause()
        {
            // When minimised, only the restore tab is drawn, and the ledger panel is skipped
            // entirely.
            if (pauseMinimized) { Button(uiContent, 1010, 20, 250, 38, "RogueGolf effects", () => SetPauseMinimized(false), Gold, true); return; }
            // Any non-zero tab hands the whole screen to DrawRunSetup, which draws its own tabs in
            // the setup book.
            if (pauseTab != 0) { DrawRunSetup(); return; }
            var p = Panel(uiContent, 760, 40, 500, 570, Paper, true);
            Label(p, 25, 22, 300, 38, "RogueGolf", 30, null, true);
            Button(p, 330, 24, 150, 32, "Minimise", () => SetPauseMinimized(true), Paper, true);
            // The hint depends on uiFocus, i.e. whether keyboard navigation currently owns these
            // controls.
            Label(p, 25, 66, 455, 22, (uiFocus ? "Arrows / Enter: select  ·  Esc: release" : "F7: use these controls") + "  ·  Q / E: pages", 13, Muted);
            // Entering settings resets the settings page and the selected row, so navigation
            // starts at the top.
            Button(p, 25, 100, 200, 34, "Run settings", () => { pauseTab = 1; settingsPage = 0; selected = 0; }, Gold, true);
            DrawEffectLedger(p);
        }

        /// <summary>
        /// The effects in play sit in one row on the left, above the conditions panel: five icons,
        /// then a count of the rest, which the pause menu lists in full.
        /// </summary>
        private void DrawModifierHud()
        {
            // Only modifiers whose FirstHole has been reached are counted here. Queued ones stay
            // out of the HUD while the pause ledger lists every entry of ActiveModifiers.
            var active = View.ActiveModifiers.Where(e => e.FirstHole <= View.Hole).ToArray();
            if (active.Length == 0) return;
            var hud = Shape(uiContent, 20, 20, 282, 118, new Color32(24, 39, 30, 185), 10, false).transform;
            Label(hud, 12, 9, 258, 24, "ACTIVE EFFECTS  ·  " + active.Length, 13, new Color32(215, 225, 199, 255), true);
            // At most five icons, 52 pixels apart. With 8 effects, five icons appear and the label
            // below reads "+3 more".
            for (var n = 0; n < Math.Min(5, active.Length); n++) Icon(hud, 12 + n * 52, 44, 44, UiRegistry.Get(active[n].Id), active[n].Suspended);
            if (active.Length > 5) Label(hud, 200, 92, 70, 20, "+" + (active.Length - 5) + " more", 12, Color.white);
        }

        /// <summary>
        /// Draws the ballot for the current selection round, or the winner reveal when the run is
        /// applying a modifier.
        /// </summary>
        private void DrawVote()
        {
            // The vote screen is reused for the reveal: in ApplyingModifier state it shows the winner
            // instead.
            if (View.State == RunState.ApplyingModifier) { DrawVoteResult(); return; }
            // ResolvingVote is the tie-break phase. It switches the deadline, the headings and the
            // footer text.
            var s = View; bool tie = s.State == RunState.ResolvingVote;
            var card = Panel(uiContent, 70, 92, 1140, 540, Paper, true);
            Shape(card, 2, 2, 1136, 9, s.BossSelection ? TierColor(ModifierRarity.Boss) : Gold, 4);
            Label(card, 30, 27, 900, 27, "CHAOS RUN  /  HOLE " + (s.Hole + 2) + (s.BossSelection ? "  /  BOSS ROUND" : "") + (s.CurrentRoundPickCount > 1 ? "  /  PICK " + s.CurrentRoundPickIndex + " OF " + s.CurrentRoundPickCount : ""), 17, Muted, true);
            Label(card, 30, 65, 870, 50, tie ? "Break the tie." : "Make the next hole interesting.", 34, null, true);
            var deadline = tie ? s.TieDeadline : s.Deadline;
            // Remaining time comes from Mirror's network time, floored at zero and rounded up, so
            // 4.2 s shows "5s". The timer panel turns warm at five seconds or less.
            var seconds = Math.Ceiling(Math.Max(0, deadline - Mirror.NetworkTime.time));
            var timer = Panel(card, 930, 25, 180, 125, seconds <= 5 ? (Color)new Color32(255, 210, 175, 255) : Gold, false);
            Label(timer, 8, 7, 164, 24, tie ? "TIE ENDS IN" : "VOTE ENDS IN", 15, Ink, true).alignment = TextAlignmentOptions.Center;
            Label(timer, 8, 32, 164, 80, seconds + "s", 56, Ink, true).alignment = TextAlignmentOptions.Center;
            // The ballot count appears only in Vote selection mode. Other modes show their mode
            // name instead.
            Label(card, 30, 124, 870, 30, SkipLabel(s) + "  ·  " + (s.Progression.Selection == SelectionMode.Vote ? s.Ballots.Count + " / " + s.Eligible.Length + " voted" : s.Progression.Selection + " selection"), 18, Muted);
            // The 1080-pixel row is split evenly among the options. Max(1, count) keeps the
            // division defined when there are no options.
            var count = s.Options.Length; var width = 1080f / Math.Max(1, count);
            for (var n = 0; n < count; ++n)
            {
                var option = s.Options[n]; var d = UiRegistry.Get(option.Id);
                // An option is "mine" when the ballot stored under s.Recipient names this option's
                // id.
                var mine = s.Ballots.TryGetValue(s.Recipient, out var v) && v == option.Id;
                var optionCard = Panel(card, 30 + n * width, 173, width - 12, 276, new Color32(248, 242, 213, 255), true);
                // Three icon cases: a registered modifier gets its icon and rarity, the skip
                // option gets two vertical bars, and anything else gets a muted Seal glyph.
                if (d != null) { Icon(optionCard, (width - 76) / 2, 12, 64, d); Label(optionCard, 12, 79, width - 36, 17, d.Rarity.ToString(), 12, Muted, true).alignment = TextAlignmentOptions.Center; }
                else if (option.IsSkip) { Shape(optionCard, (width - 12) / 2 - 16, 27, 10, 35, Muted, 3); Shape(optionCard, (width - 12) / 2 + 6, 27, 10, 35, Muted, 3); }
                else { var icon = Rect(optionCard, (width - 76) / 2, 17, 64, 64, "Element").gameObject.AddComponent<EffectIconGraphic>(); icon.Symbol = new EffectSymbol(EffectGlyph.Seal, 0); icon.color = Muted; icon.raycastTarget = false; }
                Label(optionCard, 10, 94, width - 32, 60, option.Name, count > 4 ? 18 : 23, null, true).alignment = TextAlignmentOptions.Center;
                // Unregistered options show their own description, and "law_of_zeus" hides its
                // real details behind a fixed line.
                Label(optionCard, 12, 157, width - 36, 56, d == null ? option.Description : d.Id == "law_of_zeus" ? "The gods are displeased." : EffectPresentation.Details(d, s.ModifierSettings, null), count > 4 ? 14 : 16, Muted).alignment = TextAlignmentOptions.Center;
                // Per-hole persistence forces "ONE HOLE" whatever the modifier's own duration is.
                // Unregistered options show no duration.
                var duration = d == null ? "" : s.Progression.Persistence == PersistenceMode.PerHole || d.Duration == EffectDuration.OneHole ? "ONE HOLE" : "THIS RUN";
                Label(optionCard, 12, 218, width - 36, 20, duration, 12, Muted, true).alignment = TextAlignmentOptions.Center;
                // The 1-based number matches the 1–6 keys named in the footer hint.
                var voteLabel = mine ? "Your vote" : (n + 1) + " · " + s.Ballots.Values.Count(b => b == option.Id) + " votes";
                // Voting is enabled only when input is available and CanChoose accepts this option
                // for the current state.
                Button(optionCard, 10, 239, width - 32, 30, voteLabel, () => Choose(option.Id), mine ? Green : Gold, InputAvailable && CanChoose(s, option.Id));
            }
            Label(card, 30, 473, 1070, 40, tie ? "Host chooses a tied card. The timer provides a random fallback." : (s.Progression.Selection != SelectionMode.Vote ? "Chosen automatically from the host's weighted pool." : "1–6: vote    D-pad + A: vote    Your effects are listed in the pause menu."), 17, Muted);
            // Only the host sees this button, and only while the vote is still being prepared.
            if (s.State == RunState.PreparingVote && NetworkServer.active) Button(card, 810, 475, 290, 36, "Resume next hole", ReleaseIntermission, null, true);
        }

        private void DrawVoteResult()
        {
            // The winner is looked up both among this round's options and in the registry, because
            // either one may be missing.
            var s = View; var option = s.Options.FirstOrDefault(o => o.Id == s.Winner); var d = UiRegistry.Get(s.Winner);
            // "skip", "none" and an empty winner each get their own headline instead of a modifier
            // name.
            bool skip = s.Winner == "skip", none = s.Winner == "none" || string.IsNullOrEmpty(s.Winner);
            var card = Panel(uiContent, 240, 200, 800, 320, Paper, true);
            Shape(card, 2, 2, 796, 9, d == null ? Gold : TierColor(d.Rarity), 4);
            Label(card, 32, 24, 736, 26, "SELECTION COMPLETE" + (s.CurrentRoundPickCount > 1 ? "  ·  PICK " + s.CurrentRoundPickIndex + " OF " + s.CurrentRoundPickCount : ""), 17, Muted, true).alignment = TextAlignmentOptions.Center;
            if (d != null) Icon(card, 368, 62, 64, d);
            // The name comes from the option, then the registry entry, then the raw winner id.
            var name = option?.Name ?? d?.Name ?? s.Winner;
            var headline = skip ? "Skip was chosen" : none ? "No modifier was chosen" : name + " modifier was chosen";
            var heading = Label(card, 32, 139, 736, 92, headline, 34, Ink, true);
            heading.fontSizeMin = 24; heading.alignment = TextAlignmentOptions.Center;
            var seconds = Math.Ceiling(Math.Max(0, s.RevealUntil - Mirror.NetworkTime.time));
            // While the pick index is below the pick count, another selection follows in this
            // round, e.g. pick 1 of 2. After the last pick, the countdown is to the next hole.
            Label(card, 32, 259, 736, 30, (s.CurrentRoundPickIndex < s.CurrentRoundPickCount ? "Next selection in " : "Next hole in ") + seconds + "s", 20, Muted).alignment = TextAlignmentOptions.Center;
        }

        private void DrawRunSummary()
        {
            var s = View; var card = Panel(uiContent, 220, 70, 840, 580, Paper, true);
            Label(card, 32, 25, 750, 28, "CHAOS RUN  /  SCORECARD", 18, Muted, true);
            Label(card, 32, 65, 750, 55, "That's a wrap!", 40, null, true);
            Label(card, 32, 131, 750, 50, "Seed " + s.Seed + "  ·  " + s.Progression.Selection + "  ·  " + s.SelectionNumber + " opportunities · " + s.AcquisitionOrdinal + " modifiers", 19, Muted);
            // Five rows per page, with at least one page. 12 entries give (12 + 4) / 5 = 3 pages.
            // The page is clamped at both ends in case History changed.
            var pages = Math.Max(1, (s.History.Length + 4) / 5); summaryPage = Math.Max(0, Math.Min(summaryPage, pages - 1));
            for (int n = 0; n < 5 && summaryPage * 5 + n < s.History.Length; n++)
            {
                var h = s.History[summaryPage * 5 + n]; var d = UiRegistry.Get(h.Id); float y = 200 + n * 52;
                if (d != null) Icon(card, 32, y, 42, d);
                // Entries without a registered modifier are labelled "Skip" for the skip id and
                // "No eligible modifier" otherwise.
                Label(card, 90, y + 8, 690, 37, "Hole " + h.Hole + (h.PickCount > 1 ? " · Pick " + h.PickIndex + "/" + h.PickCount : "") + "   " + (d?.Name ?? (h.Id == "skip" ? "Skip" : "No eligible modifier")) + (h.Boss ? "  · Boss selection" : ""), 21);
            }
            // Drawn only for an empty history, in the space the first rows would use.
            if (s.History.Length == 0) Label(card, 32, 225, 750, 100, "A clean round. No modifiers selected.", 23, Muted);
            if (pages > 1) { Button(card, 32, 473, 120, 34, "Previous", () => { summaryPage--; }, null, summaryPage > 0); Button(card, 167, 473, 120, 34, "Next", () => { summaryPage++; }, null, summaryPage < pages - 1); }
            // The note is added once more than 64 selections have been made.
            Label(card, 320, 477, 410, 28, "Page " + (summaryPage + 1) + " / " + pages + (s.SelectionNumber > 64 ? " · latest 64" : ""), 16, Muted);
            // Storing this run's id in dismissedSummary marks the summary as closed for this run.
            Button(card, 530, 523, 278, 39, "Back to the range  ·  F9", () => dismissedSummary = s.RunId, null, true);
        }

        /// <summary>
        /// Each prefix's bool result decides whether Harmony runs the original method. Returning
        /// false skips it.
        /// </summary>
        private void ConfigureAdmission()
        {
            harmony.Patch(AccessTools.Method(typeof(BNetworkManager), "OnServerConnect"), prefix: new HarmonyMethod(typeof(RogueGolfPlugin), nameof(AdmissionServerConnect)));
            harmony.Patch(AccessTools.Method(typeof(BNetworkManager), "OnClientConnect"), prefix: new HarmonyMethod(typeof(RogueGolfPlugin), nameof(AdmissionClientConnect)));
            harmony.Patch(AccessTools.Method(typeof(BNetworkManager), "OnClientSceneChanged"), prefix: new HarmonyMethod(typeof(RogueGolfPlugin), nameof(AdmissionClientScene)));
            // Player readiness and player creation share one admission check.
            foreach (var name in new[] { "OnServerReady", "OnServerAddPlayer" })
                harmony.Patch(AccessTools.Method(typeof(BNetworkManager), name), prefix: new HarmonyMethod(typeof(RogueGolfPlugin), nameof(AdmissionPlayer)));
        }
        /// <summary>
        /// __0 is Harmony's injection of the first argument. With no plugin instance or bridge, the
        /// result is false and the original callback is skipped.
        /// </summary>
        private static bool AdmissionServerConnect(NetworkConnectionToClient __0) => Instance?.bridge?.HoldServerConnect(__0) ?? false;
        private static bool AdmissionClientConnect() => Instance?.bridge?.HoldClientConnect() ?? false;
        /// <summary>
        /// Scene changes on any other NetworkManager subclass pass through unchanged. Only
        /// BNetworkManager scene changes are held.
        /// </summary>
        private static bool AdmissionClientScene(NetworkManager __instance) => !(__instance is BNetworkManager) || (Instance?.bridge?.HoldClientScene() ?? false);
        private static bool AdmissionPlayer(NetworkConnectionToClient __0) => Instance?.bridge?.AllowPlayer(__0) ?? false;
        internal void AdmissionNotice() => ShowNotice("Matching private RogueGolf lobby required. Use Vanilla for other lobbies.");

        /// <summary>
        /// Loads an embedded PNG named "RogueGolf.Setup.&lt;name&gt;.png" on first use and returns
        /// the cached texture afterwards. A missing or undecodable resource throws.
        /// </summary>
        private Texture2D SetupTexture(string name)
        {
            if (setupTextures.TryGetValue(name, out var cached)) return cached;
            using (var input = typeof(RogueGolfPlugin).Assembly.GetManifestResourceStream("RogueGolf.Setup." + name + ".png"))
            {
                if (input == null) throw new InvalidOperationException("Missing embedded setup asset: " + name);
                using (var memory = new System.IO.MemoryStream())
                {
                    input.CopyTo(memory);
                    var t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    // LoadImage resizes the 2×2 placeholder to the image's size and, with the
                    // final true argument, makes it non-readable. On failure the texture is
                    // destroyed before throwing, so it does not linger.
                    if (!ImageConversion.LoadImage(t, memory.ToArray(), true)) { UnityEngine.Object.Destroy(t); throw new System.IO.InvalidDataException("Invalid setup image: " + name); }
                    cached = t;
                }
            }
            // Name, filtering and clamping are set only once, when the texture is first added to
            // the cache.
            cached.name = "RogueGolf setup " + name; cached.filterMode = FilterMode.Bilinear; cached.wrapMode = TextureWrapMode.Clamp;
            setupTextures.Add(name, cached); return cached;
        }
        private void SetupPicture(Transform p, float x, float y, float width, float height, string name, float alpha = 1)
        {
            // Fits the texture inside the box with its aspect ratio kept and centres it. A 200×100
            // texture in a 100×100 box scales by .5 to 100×50 and is offset 25 down.
            var t = SetupTexture(name); float scale = Math.Min(width / t.width, height / t.height);
            float w = t.width * scale, h = t.height * scale;
            var img = Rect(p, x + (width - w) / 2, y + (height - h) / 2, w, h, "Approved artwork: " + name).gameObject.AddComponent<RawImage>();
            img.texture = t; img.color = new Color(1, 1, 1, alpha); img.raycastTarget = false;
        }
        private void DisposeSetupTextures()
        {
            // Once the cache is cleared, later SetupTexture calls load fresh textures.
            foreach (var t in setupTextures.Values) if (t != null) UnityEngine.Object.Destroy(t);
            setupTextures.Clear();
        }
        private ScorecardShape SetupSurface(Transform p, float x, float y, float w, float h, Color tint, float radius = 12, Color? end = null, bool topOnly = false)
        {
            var s = Shape(p, x, y, w, h, tint, radius); s.TopCornersOnly = topOnly;
            // A gradient is enabled only when an end colour is given. Otherwise the shape keeps a
            // flat tint.
            if (end != null) { s.Gradient = true; s.GradientEnd = end.Value; }
            return s;
        }
        private SetupArtwork SetupArt(Transform p, float x, float y, float size, SetupGlyph glyph, Color? accent = null, float alpha = 1)
        {
            var a = Rect(p, x, y, size, size, "Element").gameObject.AddComponent<SetupArtwork>(); a.Glyph = glyph; a.color = new Color(1, 1, 1, alpha); a.raycastTarget = false;
            if (accent != null) a.Accent = accent.Value; return a;
        }
        private TextMeshProUGUI SetupHeading(Transform p, float x, float y, float w, float h, string value, float size)
        {
            var t = Label(p, x, y, w, h, value, size, null, true);
            // Small headings, or any heading when no title font is loaded, are italicised.
            if (size < 28 || uiTitleFont == null) t.fontStyle |= FontStyles.Italic;
            return t;
        }
        private ScorecardShape SetupAction(Transform p, float x, float y, float w, float h, Action action, Color normal, bool active = true, SetupGlyph? glyph = null, string title = null, float font = 16, bool topOnly = false)
        {
            // The gold focus outline is 2 pixels larger on every side and starts hidden. Inactive
            // actions are drawn grey.
            var focus = SetupSurface(p, x - 2, y - 2, w + 4, h + 4, Gold, h / 2 + 2, topOnly: topOnly); var shape = SetupSurface(p, x, y, w, h, active ? normal : new Color32(225, 225, 205, 255), h / 2, topOnly: topOnly); focus.gameObject.SetActive(false); shape.raycastTarget = true;
            if (glyph != null) SetupArt(shape.transform, (w - h * .62f) / 2, h * .19f, h * .62f, glyph.Value, null, active ? 1 : .4f);
            if (title != null) Label(shape.transform, 5, 2, w - 10, h - 4, title, font, active ? Ink : Muted, true).alignment = TextAlignmentOptions.Center;
            // Only active actions are registered in uiActions, so inactive ones cannot be clicked
            // or focused.
            if (active) uiActions.Add(new UiAction { Rect = (RectTransform)shape.transform, Run = action, Shape = shape, Normal = normal, FocusOutline = focus });
            return shape;
        }
        /// <summary>
        /// Layers a dimmed backdrop, a drop shadow, an ink border, striped paper and a cream page,
        /// then returns the page for the tabs and sections to draw into.
        /// </summary>
        private RectTransform SetupBook()
        {
            Shape(uiContent, 0, 0, 1280, 720, new Color(0, 0, 0, .35f), 0, true);
            SetupSurface(uiContent, 294, 19, 692, 695, new Color(0, 0, 0, .25f), 22);
            var card = (RectTransform)SetupSurface(uiContent, 298, 12, 684, 696, Ink, 23).transform;
            SetupSurface(card, 2, 2, 680, 692, new Color32(245, 236, 202, 255), 21);
            var stripes = Rect(card, 4, 4, 676, 688, "Element").gameObject.AddComponent<SetupArtwork>();
            stripes.Glyph = SetupGlyph.Stripes; stripes.color = Color.white; stripes.raycastTarget = false;
            SetupSurface(card, 8, 4, 672, 688, SetupCream, 20);
            // Nine binding rings, 60 pixels apart starting at 139, hang off the left edge of the
            // page.
            for (int n = 0; n < 9; ++n) { float y = 139 + n * 60;
                SetupSurface(card, 0, y - 1, 15, 13, new Color32(115, 119, 92, 255), 6);
                SetupSurface(card, -10, y, 28, 12, Ink, 6);
                SetupSurface(card, -8, y + 2, 24, 8, SetupCream, 4);
            }
            return card;
        }
        private void SetupTab(RectTransform p, float x, float width, string name, int tab)
        {
            // The selected tab gets a gold-rimmed cream top that joins it to the page.
            if (pauseTab == tab) { SetupSurface(p, x - 3, 87, width + 6, 49, Gold, 17, topOnly: true); SetupSurface(p, x - 1, 89, width + 2, 45, SetupCream, 15, topOnly: true); }
            // Switching tabs resets the settings page, the selected row and uiKey, so the new tab
            // starts at its top.
            SetupAction(p, x, 91, width, 42, () => { pauseTab = tab; settingsPage = 0; selected = 0; uiKey = ""; }, pauseTab == tab ? Gold : Green, true, null, name, 18, true);
        }
        private void SetupSection(RectTransform p, float y, string name, string description, SetupGlyph glyph, int rows)
        {
            // Height grows by 28 per row above a 36-pixel header, so a 3-row section is 120 pixels
            // tall.
            const float spacing = 28; float height = 36 + rows * spacing;
            SetupSurface(p, 26, y, 628, height, SetupBorder, 12); SetupSurface(p, 28, y + 2, 624, height - 4, SetupCream, 10);
            SetupSurface(p, 28, y + 2, 624, 32, new Color32(207, 227, 171, 255), 10, new Color32(242, 247, 211, 255));
            // Only "Run", "Skips" and "Bosses" use artwork headings. Other sections get a glyph
            // and text.
            var heading = name == "Run" ? "run-heading" : name == "Skips" ? "skips-heading" : name == "Bosses" ? "bosses-heading" : null;
            if (heading != null)
            {
                var t = SetupTexture(heading);
                // The heading artwork is drawn at 60% of its texture size.
                SetupPicture(p, 40, y + 3, t.width * .6f, t.height * .6f, heading);
            }
            else { SetupArt(p, 40, y + 5, 27, glyph); SetupHeading(p, 80, y + 2, name == "HOW IT WORKS" ? 185 : 155, 30, name, name == "HOW IT WORKS" ? 18 : 23); }
            // The description starts further right after artwork headings, and wider text is given
            // to "HOW IT WORKS".
            Label(p, heading != null ? 184 : name == "HOW IT WORKS" ? 270 : 240, y + 7, heading != null ? 454 : (name == "HOW IT WORKS" ? 368 : 398), 22, description, 12, Muted, name == "HOW IT WORKS");
        }
    }
}
