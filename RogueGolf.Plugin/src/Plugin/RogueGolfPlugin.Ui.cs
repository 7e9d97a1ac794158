/*
 * Builds and drives the plugin's on-screen interface, which is drawn on one overlay canvas and
 * rebuilt only when a state key changes. Each frame, UpdateUIInput turns keyboard, gamepad and
 * mouse input into state changes or into runs of entries in uiActions. LateUpdate then closes
 * menus whose conditions have lapsed, calls RenderUi, takes or restores the cursor, and highlights
 * the hovered or selected action. Setting uiKey to "" anywhere forces the next RenderUi to rebuild
 * all content. The small drawing helpers (Rect, Shape, Panel, Label, Button, Icon) are shared by
 * the Draw methods, and Button is the only one that registers clickable actions. The rest of the
 * file covers active-effect lookups and the Harmony hooks that scale native item values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using Mirror;
using RogueGolf.Core;
using UnityEngine;
using UnityEngine.InputSystem;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static RogueGolf.Core.Mechanic;

namespace RogueGolf.Plugin
{
    public sealed partial class RogueGolfPlugin : BaseUnityPlugin
    {
        void UpdateUIInput()
        {
            // Testing-menu input takes priority; when it handles the frame, no other menu sees the
            // keys.
            if (UpdateTestingInput()) return;
            // Input is ignored while the game is unfocused or while a text field, disconnect
            // dialog or graphics options screen owns input.
            if (!Application.isFocused || (InputManager.CurrentModeMask & (InputMode.InputField | InputMode.NetworkDisconnect | InputMode.GraphicOptions)) != 0) return;
            var k = Keyboard.current; var g = Gamepad.current;
            if (setupOpen)
            {
                // Back first cancels a pending reset confirmation, and only a second press closes
                // the setup screen.
                if ((k?.escapeKey.wasPressedThisFrame == true) || g?.buttonEast.wasPressedThisFrame == true)
                { if (resetConfirmation) { resetConfirmation = false; uiKey = ""; } else CloseRunSetup(); return; }
            }
            // Only the host can toggle run setup, because the check requires NetworkServer.active.
            if (MatchSetupVisible && NetworkServer.active && (k?.f7Key.wasPressedThisFrame == true || g?.buttonNorth.wasPressedThisFrame == true))
            { if (setupOpen) CloseRunSetup(); else OpenRunSetup(); return; }
            if (uiFocus && (k?.escapeKey.wasPressedThisFrame == true || g?.buttonEast.wasPressedThisFrame == true)) { SetUiFocus(false); return; }
            if (Paused && (k?.f7Key.wasPressedThisFrame == true || g?.buttonNorth.wasPressedThisFrame == true))
            { SetPauseMinimized(false); SetUiFocus(!uiFocus); return; }
            if (SummaryVisible && (k?.f9Key.wasPressedThisFrame == true || g?.buttonEast.wasPressedThisFrame == true))
            { dismissedSummary = View.RunId; uiKey = ""; return; }
            if (NetworkServer.active && k?.f8Key.wasPressedThisFrame == true)
            { enabledMode.Value = !enabledMode.Value; Config.Save(); ShowNotice("RogueGolf " + (enabledMode.Value ? "enabled for next course" : "disabled")); }

            // Q and E page through effects or settings, but only while the full pause menu or the
            // setup screen is showing.
            if ((Paused && !pauseMinimized || setupOpen) && k != null)
            {
                if (k.qKey.wasPressedThisFrame) ChangePage(-1);
                if (k.eKey.wasPressedThisFrame) ChangePage(1);
            }
            if (OverlayVisible && InputAvailable && k != null)
            {
                // The digit keys 1 to 6 vote for the options in display order, so digit2 picks
                // View.Options[1].
                var numbers = new[] { k.digit1Key, k.digit2Key, k.digit3Key, k.digit4Key, k.digit5Key, k.digit6Key };
                for (int i = 0; i < View.Options.Length; i++) if (numbers[i].wasPressedThisFrame) Choose(View.Options[i].Id);
            }

            // Mouse clicks and focus navigation below apply only when some interactive panel is on
            // screen.
            if (!Paused && !MatchSetupVisible && !SummaryVisible && !(OverlayVisible && InputAvailable)) return;
            var mouse = Mouse.current;
            if (mouse != null && mouse.leftButton.wasPressedThisFrame)
            {
                var click = mouse.position.ReadValue();
                // When actions overlap, the one added to uiActions last wins the click.
                var pointed = uiActions.LastOrDefault(a => RectTransformUtility.RectangleContainsScreenPoint(a.Rect, click));
                if (pointed != null) { pointed.Run(); uiKey = ""; return; }
            }
            // Arrow, tab and dpad navigation works freely outside the pause and setup screens, but
            // there only after F7 or north gives the panel focus.
            if (!Paused && !MatchSetupVisible || uiFocus)
            {
                if (k?.rightArrowKey.wasPressedThisFrame == true || k?.tabKey.wasPressedThisFrame == true || g?.dpad.right.wasPressedThisFrame == true || g?.dpad.down.wasPressedThisFrame == true) selected++;
                if (k?.leftArrowKey.wasPressedThisFrame == true || g?.dpad.left.wasPressedThisFrame == true || g?.dpad.up.wasPressedThisFrame == true) selected--;
                if (uiActions.Count > 0)
                {
                    // Wraps the index in both directions, for example -1 with 4 actions gives ((-1
                    // % 4) + 4) % 4 = 3.
                    selected = ((selected % uiActions.Count) + uiActions.Count) % uiActions.Count;
                    if (k?.enterKey.wasPressedThisFrame == true || g?.buttonSouth.wasPressedThisFrame == true) { uiActions[selected].Run(); uiKey = ""; }
                }
            }
        }

        void ChangePage(int delta)
        {
            // Pages only have a lower bound of 0 here; tab 0 pages effects and any other tab pages
            // settings.
            if (pauseTab == 0) effectPage = Math.Max(0, effectPage + delta); else settingsPage = Math.Max(0, settingsPage + delta);
            uiKey = "";
        }

        void SetPauseMinimized(bool value)
        {
            pauseMinimized = value;
            // A minimized pause panel cannot keep keyboard focus, and the selection restarts at
            // the first action.
            if (value) SetUiFocus(false);
            selected = 0;
            uiKey = "";
        }

        void LateUpdate()
        {
            // Menus are closed when their conditions lapse (testing no longer allowed, settings
            // mode left, host lost, network gone) before RenderUi, so the same frame draws the
            // current state.
            RefreshPeerScene();
            if (testingOpen && !CanUseTestingMenu(out _)) CloseTestingMenu();
            if (setupOpen && ((InputManager.CurrentModeMask & InputMode.Settings) == 0 || !NetworkServer.active)) CloseRunSetup();
            if (uiFocus && ((InputManager.CurrentModeMask & (InputMode.Pause | InputMode.Settings)) == 0 || (!NetworkClient.active && !NetworkServer.active))) SetUiFocus(false);
            RenderUi();
            UpdateCycleDisplay();
            UpdateTutorialAttention();
            if (testingOpen || ((OverlayVisible && !NativeMenuFocused) || SummaryVisible))
            {
                // The cursor state is saved only when it is first taken, so later frames don't
                // overwrite it with the unlocked state set below.
                if (!cursorOwned) { previousCursor = Cursor.lockState; previousVisible = Cursor.visible; cursorOwned = true; }
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            else
            {
                RestoreCursor();
            }

            // Hovered ends as the last action under the mouse, matching the click rule in
            // UpdateUIInput.
            int hovered = -1;
            if (Mouse.current != null)
                for (int i = 0; i < uiActions.Count; i++)
                    if (RectTransformUtility.RectangleContainsScreenPoint(uiActions[i].Rect, Mouse.current.position.ReadValue())) hovered = i;
            // The help text follows the mouse when it hovers an action, and otherwise follows the
            // keyboard selection.
            int shownAction = hovered >= 0 ? hovered : selected;
            if (settingsHelp != null && shownAction >= 0 && shownAction < uiActions.Count && !string.IsNullOrEmpty(uiActions[shownAction].Help))
            {
                settingsHelp.text = uiActions[shownAction].Help;
                if (settingsHelpName != null) settingsHelpName.text = uiActions[shownAction].HelpName ?? "How it works";
            }
            for (int i = 0; i < uiActions.Count; i++)
            {
                var item = uiActions[i];
                // A hovered action is always highlighted, but the selected one only in modes where
                // keyboard navigation applies.
                bool active = i == hovered || ((testingOpen || uiFocus || OverlayVisible || SummaryVisible) && i == selected);
                // Actions with a focus outline show the outline and keep their normal fill; other
                // actions turn Gold instead.
                if (item.FocusOutline != null)
                {
                    item.FocusOutline.gameObject.SetActive(active);
                    item.Shape.color = item.Normal;
                }
                else
                {
                    item.Shape.color = active ? Gold : item.Normal;
                }
            }
        }

        void RestoreCursor()
        {
            // cursorOwned is cleared before the quitting check, so a restore during shutdown still
            // gives up ownership without touching the cursor.
            if (!cursorOwned) return;
            cursorOwned = false;
            if (quitting) return;
            // In these menu modes the cursor is left free and visible for the menu. In every other
            // mode the saved lock state is put back.
            bool nativeMouse = InputManager.CurrentMode == InputMode.NetworkPrivateMatchMenu || InputManager.CurrentMode == InputMode.SceneCutscene ||
                InputManager.CurrentMode == InputMode.Settings || InputManager.CurrentMode == InputMode.Splash;
            Cursor.lockState = nativeMouse ? CursorLockMode.None : previousCursor;
            Cursor.visible = nativeMouse || previousVisible;
        }
        void DisposeUi()
        {
            CloseTestingMenu();
            setupOpen = false;
            pauseTab = 0;
            SetUiFocus(false);
            // Clearing uiKey and uiActions along with the canvas makes the next EnsureUi and
            // RenderUi start from nothing.
            if (uiObject != null) Destroy(uiObject);
            uiObject = null; uiKey = "";
            uiActions.Clear();
        }

        bool EnsureUi()
        {
            if (uiObject != null) return true;
            // Font lookup falls back from the semibold Gabarito face to any Gabarito face, then
            // the TextMeshPro default, then any loaded font asset.
            uiFont = Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault(f => f.name.IndexOf("Gabarito-SemiBold", StringComparison.OrdinalIgnoreCase) >= 0)
                ?? Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault(f => f.name.IndexOf("Gabarito", StringComparison.OrdinalIgnoreCase) >= 0)
                ?? TMP_Settings.defaultFontAsset
                ?? Resources.FindObjectsOfTypeAll<TMP_FontAsset>().FirstOrDefault();
            // Without a font no canvas is made, and RenderUi draws nothing until a later call
            // finds one.
            if (uiFont == null) return false;
            uiObject = new GameObject("RogueGolf scorecards", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            // DontDestroyOnLoad keeps the canvas alive across scene loads, so it is built once and
            // reused.
            UnityEngine.Object.DontDestroyOnLoad(uiObject);
            uiRoot = (RectTransform)uiObject.transform;
            var canvas = uiObject.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The high sorting order places this overlay above canvases with lower orders.
            canvas.sortingOrder = 30000;
            var scaler = uiObject.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // Layout coordinates across the file assume this 1280x720 reference space.
            scaler.referenceResolution = new Vector2(1280, 720);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            Logger.LogInfo($"[UI] Native font={uiFont.name}; original vector icons ready");
            return true;
        }

        RectTransform Rect(Transform parent,float x,float y,float width,float height,string name="Element")
        {
            // The pivot and anchor sit at the parent's top-left, so y counts downward:
            // Rect(p,20,519,…) puts the top-left corner 20 right and 519 down.
            var r=(RectTransform)new GameObject(name,typeof(RectTransform)).transform;r.SetParent(parent,false);r.pivot=new Vector2(0,1);
            r.anchorMin=r.anchorMax=new Vector2(0,1);r.anchoredPosition=new Vector2(x,-y);r.sizeDelta=new Vector2(width,height);return r;
        }
        ScorecardShape Shape(Transform parent,float x,float y,float w,float h,Color color,float radius=14,bool block=false)
        {var shape=Rect(parent,x,y,w,h).gameObject.AddComponent<ScorecardShape>();shape.color=color;shape.Radius=radius;shape.raycastTarget=block;return shape;}
        RectTransform Panel(Transform parent,float x,float y,float w,float h,Color color,bool block=true)
        {
            // A Panel is three layers: a 20% black shadow 4 units lower, a full-size Ink shape
            // that shows as a 2-unit border, and the fill inset by 2. Only the border layer can
            // block raycasts.
            Shape(parent,x,y+4,w,h,new Color(0,0,0,.2f),18,false);
            var outer=Shape(parent,x,y,w,h,Ink,18,block);
            Shape(outer.transform,2,2,w-4,h-4,color,16,false);
            return (RectTransform)outer.transform;
        }
        TextMeshProUGUI Label(Transform parent,float x,float y,float w,float h,string value,float size=20,Color? color=null,bool bold=false)
        {
            var text=Rect(parent,x,y,w,h,"Text").gameObject.AddComponent<TextMeshProUGUI>();
            // The heading font is used only for bold text of size 28 or more, and only once it has
            // been read from the pause menu.
            text.font=bold&&size>=28&&uiTitleFont!=null?uiTitleFont:uiFont;text.text=value;text.fontSize=size;text.fontStyle=bold?FontStyles.Bold:FontStyles.Normal;
            // Auto-sizing lets text shrink by at most 2 points before the ellipsis overflow cuts
            // it.
            text.color=color ?? Ink;text.raycastTarget=false;text.enableAutoSizing=true;text.fontSizeMin=size-2;text.fontSizeMax=size;
            text.overflowMode=TextOverflowModes.Ellipsis;
            // Rich text is off, so tags in values such as notices show as literal text.
            text.richText=false;
            return text;
        }
        void Button(Transform parent,float x,float y,float w,float h,string title,System.Action action,Color? color=null,bool active=true)
        {
            // A radius of h/2 gives pill-shaped buttons. Inactive buttons get a fixed beige fill
            // and a Muted label.
            var button=Shape(parent,x,y,w,h,active?color ?? Green:new Color32(225,224,202,255),h/2,true);
            var label=Label(button.transform,10,4,w-20,h-8,title,18,active?Ink:Muted,true);label.alignment=TextAlignmentOptions.Center;
            // Only active buttons are added to uiActions, so inactive ones can't be clicked,
            // navigated to or highlighted.
            if(active)uiActions.Add(new UiAction{Rect=(RectTransform)button.transform,Run=action,Shape=button,Normal=color??Green});
        }
        /// <summary>
        /// Indexes a four-colour table by the rarity's integer value.
        /// </summary>
        Color TierColor(ModifierRarity rarity)=>new Color32[]{new(132,185,84,255),new(88,184,195,255),new(239,179,53,255),new(223,104,106,255)}[(int)rarity];
        void Icon(Transform parent,float x,float y,float size,ModifierDefinition d,bool suspended=false)
        {
            var token=Shape(parent,x,y,size,size,suspended?new Color32(174,178,157,255):TierColor(d.Rarity),size/3,false);
            Shape(token.transform,2,2,size-4,size-4,Paper,size/3,false);
            var symbol=Rect(token.transform,5,5,size-10,size-10).gameObject.AddComponent<EffectIconGraphic>();symbol.Symbol=EffectPresentation.Symbol(d.Id);symbol.color=suspended?Muted:Ink;symbol.raycastTarget=false;
            if(suspended){Shape(token.transform,size-14,size-15,4,10,Muted,1,false);Shape(token.transform,size-7,size-15,4,10,Muted,1,false);}
            // Draws rarity+1 ticks along the bottom edge. At size 42 the tick width is max(2, 3) =
            // 3, so the ticks sit at x 3, 7 and 11 for the third rarity.
            int lv=(int)d.Rarity+1;float tick=Math.Max(2,size/14);for(int i=0;i<lv;i++)Shape(token.transform,3+i*(tick+1),size-5,tick,2,suspended?Muted:Ink,0,false);
            string arrow=Conditions.Direction(d);
            // The round badge is at least 13 wide, or 0.39 of the size (16.38 at size 42). "+" is
            // green, "−" is red, any other non-empty direction is Ink, and suspended tokens are
            // all Muted.
            if(arrow!=""){float badge=Math.Max(13,size*.39f);var b=Shape(token.transform,size-badge,-2,badge,badge,suspended?Muted:arrow=="+"? new Color32(53,111,88,255):arrow=="−"? new Color32(154,74,66,255):Ink,badge/2,false);var l=Label(b.transform,0,-1,badge,badge+1,arrow,badge-2,Color.white,true);l.alignment=TextAlignmentOptions.Center;}
        }
        void RenderUi()
        {
            if (!EnsureUi()) return;
            // The heading font is read once from the pause menu's resume button, and uiKey is
            // cleared so the next call redraws with it.
            if (uiTitleFont == null && PauseMenu.ResumeButton != null)
            {
                uiTitleFont = PauseMenu.ResumeButton.GetComponentInChildren<TMP_Text>()?.font;
                uiKey = "";
                if (uiTitleFont != null) Logger.LogInfo($"[UI] Native heading font={uiTitleFont.name}");
            }
            bool pauseMenu=Paused&&(NetworkServer.active||NetworkClient.active);
            // Mode precedence runs testing, then host match setup (open or just its link), pause,
            // summary, vote, then the in-hole HUD.
            string mode=testingOpen?"testing":MatchSetupVisible&&NetworkServer.active?setupOpen?"setup":"setupLink":pauseMenu?"pause":SummaryVisible?"summary":OverlayVisible&&!NativeMenuFocused?"vote":View!=null&&View.State==RunState.PlayingHole&&InputAvailable?"hud":"none";
            // In vote mode the whole-second network time is part of the key, so the panel rebuilds
            // about once a second. A live notice adds its text, and an expired one becomes
            // ":clear", so its expiry also triggers a rebuild.
            string key=$"{mode}:{View?.Revision ?? 0}:{pauseTab}:{effectPage}:{settingsPage}:{weightTab}:{summaryPage}:{uiFocus}:{pauseMinimized}:{Screen.width}:{Screen.height}"+(mode=="vote"?":"+((int)NetworkTime.time):"")+(notice!=""&&Time.realtimeSinceStartup<noticeUntil?":"+notice:":clear");
            if(key==uiKey)return;uiKey=key;uiActions.Clear();cycleLabel=null;cycleRing=null;conditionLabels.Clear();
            // The 1280x720 content box is centred in the root. A root 1400 wide gives an x offset
            // of (1400-1280)/2 = 60, and a smaller root clamps the offset to 0.
            if(uiContent!=null){uiContent.gameObject.SetActive(false);Destroy(uiContent.gameObject);}uiContent=Rect(uiRoot,Math.Max(0f,(uiRoot.rect.width-1280)/2f),Math.Max(0f,(uiRoot.rect.height-720)/2f),1280,720,"Content");
            if(mode=="testing")DrawTestingMenu();
            else if(mode=="setup")DrawRunSetup();
            else if(mode=="setupLink")Button(uiContent,795,646,240,38,"RogueGolf Settings  F7",OpenRunSetup,Gold,true);
            else if(mode=="pause")DrawPause(); else if(mode=="summary")DrawRunSummary(); else if(mode=="vote")DrawVote(); else if(mode=="hud"){DrawModifierHud();DrawConditions();}
            // Notices draw over every mode except pause and testing.
            if(mode!="pause"&&mode!="testing"&&notice!=""&&Time.realtimeSinceStartup<noticeUntil){var n=Panel(uiContent,320,20,640,54,Paper,false);Label(n,18,12,604,34,notice,18,null,false);}
            // Keeps the selection in range after a rebuild. With no actions, Min(selected,-1) is
            // -1 and Max brings it to 0.
            selected=Math.Max(0,Math.Min(selected,uiActions.Count-1));
        }
        /// <summary>
        /// Outside modifier mode only the plain skip count is shown. Per-player mode shows the
        /// recipient's own count, or 0 if they have no entry.
        /// </summary>
        string SkipLabel(RunSnapshot s) => s.ModifierMode ? s.Progression.Skips == SkipMode.Unlimited ? "Unlimited skips" : s.Progression.Skips == SkipMode.Disabled ? "No skips" : s.Progression.Skips == SkipMode.PerPlayer ? $"{(s.PersonalSkips.TryGetValue(s.Recipient,out int p)?p:0)} personal skips left" : $"{s.Skips} shared skips left" : $"{s.Skips} skips left";
        void Pager(RectTransform p,int page,int pages,System.Action previous,System.Action next)
        {
            // Previous is active only after the first page, and Next only before the last.
            Button(p,20,519,110,33,"Previous",previous,active:page>0);Label(p,145,524,210,26,$"Page {page+1} of {pages}",16,Muted,false);
            Button(p,370,519,110,33,"Next",next,active:page<pages-1);
        }
        /// <summary>
        /// Falls back to remoteActive when there is no local modifier state.
        /// </summary>
        IEnumerable<ActiveModifier> CurrentEffects => modifiers?.Active ?? remoteActive;
        bool HasRule(Mechanic rule) => (mechanics & rule) != 0;
        bool HasModifier(string id) => currentIds.Contains(id);
        void RefreshMechanics()
        {
            mechanics = Mechanic.None; currentIds.Clear();
            // Without a local registry, a new one is created from modifierSettings on each
            // refresh.
            var registry = modifiers?.Registry ?? ModifierRegistry.Create(modifierSettings);
            // Suspended effects add neither their rule flags nor their ids, so HasRule and
            // HasModifier ignore them.
            foreach (var effect in CurrentEffects.Where(e => !e.Suspended))
            { mechanics |= registry.Get(effect.Id).Rule; currentIds.Add(effect.Id); }
        }
        /// <summary>
        /// Players without a stored factor, and a null player, get 1.
        /// </summary>
        float PlayerShotFactor(PlayerInfo player) => player != null && playerShotFactors.TryGetValue(player.PlayerId.Guid, out float v) ? v : 1f;
        /// <summary>
        /// Every item type counts as offensive except the five listed utility items.
        /// </summary>
        static bool Offensive(ItemType item) => item != ItemType.Wrench && item != ItemType.Locator && item != ItemType.MagicWand && item != ItemType.Teleportball && item != ItemType.FastBall;
        static bool Powerful(ItemType item) => item is ItemType.BlackHole or ItemType.Blunderbuss or ItemType.GravityHole or ItemType.Rocket or ItemType.Tractorbeam or ItemType.TrafficMachinegun;
        bool AllowsContext(ModifierDefinition definition)
        {
            if (definition.Rule == Mechanic.Formula1 && !formula1Available) return false;
            if (definition.Channel.HasFlag(EffectChannel.Traffic))
            {
                // During effects playback or on the driving range, traffic effects need a
                // TrafficSpawner in the loaded scene.
                if (EffectsPlaying || InDrivingRange) return FindObjectsByType<TrafficSpawner>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Length > 0;
                int next = Run.HoleIndex + 1; var course = GameManager.CurrentCourse;
                // Otherwise the next hole's scene must be in verifiedTrafficScenes; at HoleIndex 2
                // that is Holes[3], and past the last hole it fails.
                return course != null && next >= 0 && next < course.Holes.Length && verifiedTrafficScenes.Contains(course.Holes[next].Scene.Name);
            }
            return true;
        }
        void ConfigureWorldChannels()
        {
            // Each channel's setup lambda patches or checks the native members it depends on, and
            // throws MissingMethodException when a required member can't be found.
            Channel(EffectChannel.ItemSpawn, () => { NativeHook(typeof(ItemSpawnerSettings),"get_RespawnTime",null,nameof(ScaleRespawn),null); NativeHook(typeof(ItemPool),nameof(ItemPool.GetWeightedRandomItem),nameof(SelectWeightedItem)); });
            Channel(EffectChannel.Inventory, () => { removeItem = AccessTools.DeclaredMethod(typeof(PlayerInventory), "RemoveItemAt") ?? throw new MissingMethodException("RemoveItemAt"); NativeHook(typeof(ItemData),"get_MaxUses",null,nameof(ScaleAmmo),null); NativeHook(typeof(PlayerInventory),nameof(PlayerInventory.TryUseItem),nameof(RestrictItemUse)); });
            ConfigureFormula1(null);
            Channel(EffectChannel.Ranking, () => { if (AccessTools.DeclaredMethod(typeof(CourseManager), "GetSortedPlayerStates") == null) throw new MissingMethodException("Leaderboard"); });
            Channel(EffectChannel.Traffic, () => NativeHook(typeof(TrafficSpawner),"OnBUpdate",nameof(BeforeTraffic),nameof(AfterTraffic)));
            Channel(EffectChannel.Teleport, () => { if (AccessTools.DeclaredMethod(typeof(Entity),"InformTeleported") == null) throw new MissingMethodException("Entity teleport"); });
            Channel(EffectChannel.Explosions, () => { explodeRocket = AccessTools.DeclaredMethod(typeof(Rocket), "ServerExplode") ?? throw new MissingMethodException("Native rocket explosion"); NativeHook(typeof(GolfBall),"OnCollisionEnter",null,nameof(BallImpact)); NativeHook(typeof(Hittable),"HitWithItemInternal",null,nameof(PlayerItemImpact)); NativeHook(typeof(Hittable),"HitWithGolfSwingInternal",null,nameof(PlayerClubImpact)); NativeHook(typeof(Hittable),"HitWithSwingProjectileInternal",null,nameof(PlayerProjectileImpact)); NativeHook(typeof(CourseManager),"InformPlayerKnockedOut",null,nameof(PlayerVehicleImpact)); NativeHook(typeof(PlayerGolfer),"ServerEliminate",nameof(BeforeElimination),nameof(AfterElimination)); NativeHook(typeof(CourseManager),"InformPlayerEliminated",nameof(ConfirmedElimination)); NativeHook(typeof(ItemSettings),"get_RocketExplosionRange",null,nameof(ExplosionRange)); NativeHook(typeof(Hittable),"HitWithItem",nameof(AllowExplosionTarget));});
        }
        /// <summary>
        /// A postfix on the respawn-time getter divides it by the ItemRate factor with a floor of
        /// 0.5. For example 10 at rate 2 gives 5, while rate 40 gives 0.25, which is raised to 0.5.
        /// </summary>
        static void ScaleRespawn(ref float __result) { if (Instance != null && Instance.effects[Parameter.ItemRate] != 1) __result = Math.Max(.5f, __result / Instance.effects[Parameter.ItemRate]); }
        /// <summary>
        /// A postfix on max uses multiplies and rounds up, capped at 100, and leaves zero or
        /// negative values as they are. For example 3 uses at 1.5 gives ceil(4.5) = 5.
        /// </summary>
        static void ScaleAmmo(ref int __result) { if (Instance != null && Instance.effects[Parameter.Ammo] != 1 && __result > 0) __result = Math.Min(100, (int)Math.Ceiling(__result * Instance.effects[Parameter.Ammo])); }
    }
}
