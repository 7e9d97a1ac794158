/*
 * Builds the run setup screen of the pause UI. It opens and closes the screen, draws the header,
 * tabs and panels, and turns BepInEx config entries into SettingRow objects whose Previous and
 * Next delegates change the entry and save the config. DrawRunSetup chooses between the reset
 * confirmation, the help page and DrawHostSettings. DrawHostSettings collects rows for the current
 * pauseTab, then draws them as titled sections over three fixed pages (Run Settings) or as plain
 * paged lists (Weights, Custom Items). The server host gets editable rows; other players get
 * read-only rows taken from View or from the custom items' remote settings. The fields pauseTab,
 * settingsPage, selected and uiKey are UI state shared by all these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using Mirror;
using RogueGolf.Core;
using UnityEngine;

namespace RogueGolf.Plugin;

public sealed partial class RogueGolfPlugin:BaseUnityPlugin
{
    /// <summary>
    /// Opens only on the server and only while match setup is visible. SetUiFocus may not grant
    /// focus, so uiFocus is checked again before any setup state changes.
    /// </summary>
    void OpenRunSetup()
    {
        if(!NetworkServer.active||!MatchSetupVisible) return;
        SetUiFocus(true);
        if(!uiFocus) return;
        setupOpen=true;pauseTab=1;settingsPage=0;selected=0;uiKey="";
    }
    void CloseRunSetup()
    {
        // Clearing the pending reset first means the next opening starts on the normal settings
        // and not on the confirmation.
        resetConfirmation=false;
        setupOpen=false;pauseTab=0;SetUiFocus(false);selected=0;uiKey="";
    }
    void DrawRunSetup()
    {
        // Header widgets are placed at fixed pixel positions inside the book panel returned by
        // SetupBook.
        var body=SetupBook();
        SetupHeading(body,28,13,422,42,"RogueGolf Setup",33);
        SetupArt(body,443,24,24,SetupGlyph.Burst,null,1);
        SetupAction(body,514,20,140,34,CloseRunSetup,Gold,true,null,"Back",20);
        Label(body,30,58,470,23,"Private chaos runs · ties resolved randomly",14,Muted,true);
        // This button only raises resetConfirmation; the reset itself is left to
        // DrawResetConfirmation on the next draw.
        SetupAction(body,511,60,143,22,()=>{resetConfirmation=true;selected=1;uiKey="";},SetupCream,true,null,"Reset to defaults",12);
        SetupTab(body,29,174,"Run Settings",1);SetupTab(body,209,150,"Weights",2);SetupTab(body,365,171,"Custom Items",3);
        var help=SetupAction(body,545,96,108,32,OpenTutorial,(Color)new Color32(233,234,210,255),true,null,null,16);
        PrepareTutorialAttention(help);Label(help.transform,24,5,80,24,"How it works",11,null,true).alignment=TMPro.TextAlignmentOptions.Center;
        // The border surface is drawn first and the cream surface 2px inside it, so the border
        // shows as a frame.
        SetupSurface(body,24,129,634,501,SetupBorder,20);
        SetupSurface(body,26,131,630,497,SetupCream,18);
        // Help text is cleared on every draw, so help from a previous frame or tab is not kept.
        settingsHelp=null;settingsHelpName=null;
        // Actions registered so far by the header are dropped, so only the confirmation's own
        // buttons respond while it is shown.
        if(resetConfirmation){uiActions.Clear();DrawResetConfirmation(body);}
        else if(pauseTab==4)DrawSetupHelp(body);
        else DrawHostSettings(body);
    }
    /// <summary>
    /// Cycles through the enum's declared values with wraparound; Length is added before
    /// subtracting so the modulo never goes negative. With three values at index 0, Previous gives
    /// (0+3-1)%3 = 2.
    /// </summary>
    SettingRow EnumRow<T>(string name,ConfigEntry<T> entry) where T:struct
    {
        var choices=(T[])Enum.GetValues(typeof(T));
        return new(){Kind=SettingControlKind.Enum,Name=name,Value=SplitWords(entry.Value.ToString()),Previous=()=>{entry.Value=choices[(Array.IndexOf(choices,entry.Value)+choices.Length-1)%choices.Length];SaveUiConfig();},Next=()=>{entry.Value=choices[(Array.IndexOf(choices,entry.Value)+1)%choices.Length];SaveUiConfig();}};
    }
    /// <summary>
    /// Cycles like EnumRow, but over a fixed list of three modes rather than every enum value.
    /// </summary>
    SettingRow DensityModeRow()
    {
        var choices=new[]{SelectionDensityMode.Standard,SelectionDensityMode.SinglePick,SelectionDensityMode.Custom};
        // High is not one of the choices, so it can be shown but never selected here. From High,
        // IndexOf gives -1, so Next goes to Standard and Previous to SinglePick.
        return new(){Kind=SettingControlKind.Enum,Name="Modifier density",Value=densityMode.Value==SelectionDensityMode.High ? "High unavailable" : SplitWords(densityMode.Value.ToString()),Previous=()=>{densityMode.Value=choices[(Array.IndexOf(choices,densityMode.Value)+choices.Length-1)%choices.Length];SaveUiConfig();},Next=()=>{densityMode.Value=choices[(Array.IndexOf(choices,densityMode.Value)+1)%choices.Length];SaveUiConfig();}};
    }
    /// <summary>
    /// Each press moves by step and is clamped into [min,max]. With step 25 and max 1000, a press
    /// at 990 gives 1000. Kind keeps its default, which DrawSetting treats as numeric.
    /// </summary>
    SettingRow IntRow(string name,ConfigEntry<int> entry,int min,int max,int step=1)=>new(){Name=name,Value=entry.Value.ToString(),Previous=()=>{entry.Value=Mathf.Clamp(entry.Value-step,min,max);SaveUiConfig();},Next=()=>{entry.Value=Mathf.Clamp(entry.Value+step,min,max);SaveUiConfig();}};
    /// <summary>
    /// Both arrows flip the value, so either direction toggles.
    /// </summary>
    SettingRow BoolRow(string name,ConfigEntry<bool> entry)=>new(){Kind=SettingControlKind.Boolean,Name=name,Value=entry.Value?"On":"Off",Previous=()=>{entry.Value=!entry.Value;SaveUiConfig();},Next=()=>{entry.Value=!entry.Value;SaveUiConfig();}};
    /// <summary>
    /// Steps by one second, floored at 0 and capped at max. Fractions are kept: 2.5 steps down to
    /// 1.5.
    /// </summary>
    SettingRow SecondsRow(string name,ConfigEntry<float> entry,int max)=>new(){Name=name,Value=EffectPresentation.Number(entry.Value)+"s",Previous=()=>{entry.Value=Mathf.Max(0,entry.Value-1);SaveUiConfig();},Next=()=>{entry.Value=Mathf.Min(max,entry.Value+1);SaveUiConfig();}};
    /// <summary>
    /// Adds a space only where a lowercase letter meets an uppercase one, so "SinglePick" becomes
    /// "Single Pick" and runs of capitals stay joined.
    /// </summary>
    static string SplitWords(string text)=>System.Text.RegularExpressions.Regex.Replace(text,"([a-z])([A-Z])","$1 $2");
    /// <summary>
    /// Writes the config file on every single stepper press.
    /// </summary>
    void SaveUiConfig(){Config.Save();uiKey="";}
    void DrawHostSettings(RectTransform panel)
    {
        // Being the active server decides whether rows can be edited or are only displayed.
        var host=NetworkServer.active;
        var rows=new List<SettingRow>();
        if(pauseTab==3&&customItems is not null)
        {
            rows.Add(host ? BoolRow("Custom Items",customItems.Registry.Master) : new() { Name="Custom Items",Value = customItems.Enabled ? "On" : "Off" });
            // Item rows appear only while the master switch is on. The host reads its config
            // entry; clients read customItems.Enabled.
            if(host ? customItems.Registry.Master.Value : customItems.Enabled)
            for(var i=0;i<customItems.Registry.Items.Length;i++)
            {
                var item=customItems.Registry.Items[i];
                // remoteSettings is indexed in the same order as Registry.Items. Without it, a
                // client shows Off and a dash for each item.
                var authoritative=customItems.remoteSettings;
                rows.Add(host ? BoolRow(item.Name,item.Enabled) : new() { Name=item.Name,Value = authoritative!=null && authoritative[i].Item1 ? "On" : "Off" });
                rows.Add(host ? IntRow(item.Name+" weight",item.Weight,0,1000,1) : new() { Name=item.Name+" weight",Value = authoritative is null ? "—" : authoritative[i].Item2.ToString() });
            }
        }
        else if(pauseTab==1)
        {
            // Row names are the keys that SetupPresentation and SettingTitle match on, so renaming
            // a row changes its section, help text and title.
            if(host)
            {
                rows.Add(BoolRow("RogueGolf enabled",enabledMode));
                rows.Add(EnumRow("Selection",selectionMode));
                rows.Add(DensityModeRow());
                rows.Add(EnumRow("Persistence",persistenceMode));
                rows.Add(IntRow("Candidate cards",candidateCount,2,5));
                rows.Add(EnumRow("Skip budget",skipMode));
                rows.Add(IntRow("Starting skips",skipBudget,0,99));
                rows.Add(EnumRow("Skip effect",skipBehavior));
                rows.Add(BoolRow("Boss selections",bossEnabled));
                rows.Add(IntRow("Boss interval (rounds)",bossInterval,1,99));
                rows.Add(BoolRow("Automatic skips",randomSkips));
                rows.Add(IntRow("Automatic skip weight",randomSkipWeight,0,10000,10));
                rows.Add(IntRow("Automatic modifier weight",randomModifierWeight,1,10000,10));
                rows.Add(SecondsRow("Voting time",voteSeconds,120));rows.Add(SecondsRow("Reveal time",revealSeconds,15));
                rows.Add(BoolRow("Allow vote changes",voteChanges));rows.Add(BoolRow("Close when all vote",earlyClose));
                rows.Add(IntRow("Run seed (0 = random)",seed,0,999999999));
                // Floor and cap rows are listed only while Custom density is selected.
                if(densityMode.Value==SelectionDensityMode.Custom)
                {
                    rows.Add(IntRow("Short-run selection floor",densityFloor,0,999));
                    rows.Add(IntRow("Max picks / ordinary round",densityCap,1,5));
                }
                for(var p=0;p<phaseThresholds.Count;p++)
                {
                    var entry=phaseThresholds[p];var stepper=new ThresholdStepper{index=p,entry=entry,owner=this};
                    // ThresholdStepper steps by 1 and keeps each threshold strictly inside its
                    // neighbours (the fixed 0 start below the first, 15001 above the last), moving
                    // halfway when a step would reach one. The names array assumes exactly three entries.
                    rows.Add(new() {Name=new[]{"Early-mid starts at progress","Mid-late starts at progress","Late starts at progress"}[p],Value=entry.Value.ToString("0.##")+"%",Previous=stepper.Decrease,Next=stepper.Increase});
                }
            }
            else if (View is not null)
            {
                // Clients show the progression captured in View. With no View, no rows are made
                // and the help box shows the placeholder text.
                var p=View.Progression;
                rows.Add(new(){Name="Modifier density",Value=SplitWords(View.Density.Mode.ToString())});
                rows.Add(new(){Name="Short-run selection floor",Value=View.Density.ShortRunSelectionFloor.ToString()});
                rows.Add(new(){Name="Max picks / ordinary round",Value=View.Density.EffectiveMaxSelectionsPerOrdinaryRound.ToString()});
                // Index 0 (Early) is skipped, so only the three later phase starts are listed.
                for(var phase=1;phase<4;phase++)rows.Add(new() {Name=new[]{"Early","Early-mid","Mid-late","Late"}[phase]+" starts at progress",Value=p.PhaseThresholds[phase].ToString("0.##")+"%"});
                // "Off" for a disabled boss interval is kept as is, so DrawSetting does not turn
                // it into "Every Off rounds".
                foreach(var (name,value) in new[]{("Selection",p.Selection.ToString()),("Persistence",p.Persistence.ToString()),("Skip budget",p.Skips.ToString()),("Skip effect",p.SkipEffect.ToString()),("Boss interval",p.BossEnabled?p.BossInterval.ToString():"Off"),("Seed",View.Seed.ToString()),("Vote time",View.Settings.Duration.ToString()+"s")})rows.Add(new(){Name=name,Value=SplitWords(value)});
            }
        }
        else
        {
            // Switching weight sub-tabs returns to page 0, so the new list is not shown on an
            // out-of-range page.
            SetupAction(panel,30,147,195,30,()=>{weightTab=0;settingsPage=0;uiKey="";},weightTab==0?Gold:(Color)new Color32(225,231,200,255),true,null,"Rarity Weights",17);
            SetupAction(panel,232,147,195,30,()=>{weightTab=1;settingsPage=0;uiKey="";},weightTab==1?Gold:(Color)new Color32(225,231,200,255),true,null,"Modifier Weights",17);
            Label(panel,464,153,185,24,"0 excludes a choice",12,Muted);
            if(weightTab==0)
            {
                // DrawPhaseWeights draws the rarity tab on its own; the early return skips the
                // help box and footer below.
                DrawPhaseWeights(panel,host);
                return;
            }
            // Modifiers are sorted by rarity, then name. Host weights step by 25 in 0..10000.
            // Clients fall back to the default weight when no View exists.
            foreach(var definition in UiRegistry.Definitions.OrderBy(d=>d.Rarity).ThenBy(d=>d.Name))
                rows.Add(host ? IntRow(definition.Name+(modifierEnabled[definition.Id].Value?"":" (disabled)"),modifierWeights[definition.Id],0,10000,25)
                 : new(){Name=definition.Name,Value=(View?.Progression.Weight(definition.Id)??RogueGolfDefaults.ModifierWeight).ToString()});
        }
        if(pauseTab==1)
        {
            // Run Settings always has three pages: page 0 holds groups 0 and 1, page 1 holds
            // groups 2 and 3, page 2 holds group 4.
            settingsPage=Math.Max(0,Math.Min(settingsPage,2));
            var groups=settingsPage==0 ? new[]{0,1} : settingsPage==1 ? new[]{2,3} : new[]{4};
            var y=147f;
            foreach(var group in groups)
            {
                if(group==1)
                {
                    // Section 1 is split by name: rows starting with "Boss" go under Bosses and
                    // the rest under Skips.
                    var skips=rows.Where(r=>SetupPresentation.RunSection(r.Name)==1&&!r.Name.StartsWith("Boss",StringComparison.Ordinal)).ToArray();
                    DrawSettingGroup(panel,ref y,"Skips","Control how skips work during the run.",SetupGlyph.Skips,skips,host);
                    var boss=rows.Where(r=>r.Name.StartsWith("Boss",StringComparison.Ordinal)).ToArray();
                    DrawSettingGroup(panel,ref y,"Bosses","Settings for one-hole encounters.",SetupGlyph.Crown,boss,host);
                }
                else
                {
                    var groupRows=rows.Where(r=>SetupPresentation.RunSection(r.Name)==group).ToArray();
                    var title=group==0 ? "Run" : group==2 ? "Voting" : group==3 ? "Advanced" : "Progression";
                    var caption=group==0 ? "Core settings for how RogueGolf runs work."
                        : group==2 ? "Timing and one normal vote per player."
                        : group==3 ? "Optional automatic skips and reproducible seeds."
                        : "Course phases and Custom density tuning.";
                    DrawSettingGroup(panel,ref y,title,caption,group==0 ? SetupGlyph.Right : group==2 ? SetupGlyph.Clock : SetupGlyph.Gear,groupRows,host);
                }
            }
            // The help box describes the first row of the shown groups, or a placeholder when
            // there are none.
            var focused=rows.FirstOrDefault(r=>groups.Contains(SetupPresentation.RunSection(r.Name)));
            SetupHelpBox(panel,focused==null?"Next-course settings":SettingTitle(focused.Name),
                focused==null?"Captured host settings appear when a run starts.":SetupPresentation.Help(focused.Name),559);
            SetupFooter(panel,settingsPage,3,()=>{settingsPage--;uiKey="";},()=>{settingsPage++;uiKey="";});
        }
        else
        {
        // Pages hold 9 rows on Custom Items and 10 on weights. For 23 rows at 10 per page:
        // (23+9)/10 = 3 pages. Max keeps one page for an empty list.
        var pageSize=pauseTab==3 ? 9 : 10;var pageCount=Math.Max(1,(rows.Count+pageSize-1)/pageSize);
        // Clamps a page left over from a longer list, for example after a sub-tab switch or a row
        // count drop.
        settingsPage=Math.Max(0,Math.Min(settingsPage,pageCount-1));
        var visible=rows.Skip(settingsPage*pageSize).Take(pageSize).ToArray();
        // Custom Items starts higher because its section header takes the space; weight rows start
        // below the sub-tab buttons and are spaced 31px apart.
        var settingsY=pauseTab==3 ? 147f : 187f;
        if(pauseTab==3)DrawSettingGroup(panel,ref settingsY,"Custom Items","Optional additions. RogueGolf works normally without them.",SetupGlyph.Flag,visible,host);
        else for(var i=0;i<visible.Length;i++)DrawSetting(panel,visible[i],settingsY+i*31,host);
        // A single row means only the master switch was added, so the empty-pool illustration is
        // shown.
        if(pauseTab==3&&rows.Count==1)
        {
            SetupArt(panel,291,275,94,SetupGlyph.Golf,null,.45f);
            SetupHeading(panel,85,400-24,514,34,"A clean item pool.",25).alignment=TMPro.TextAlignmentOptions.Center;
            Label(panel,100,444-24,485,62,"Custom Items are OFF. Enable the host switch to configure Leaf Blower, Green Protector, Capture Ball and Gravity Swapper.",16,Muted).alignment=TMPro.TextAlignmentOptions.Center;
        }
        SetupHelpBox(panel,pauseTab==3?"Custom Items":"Modifier weights",
            pauseTab==3?SetupPresentation.Help("Custom Items"):"Relative weight within the selected tier. Zero excludes a card; compatibility and enabled state still apply.",559);
        SetupFooter(panel,settingsPage,pageCount,()=>{settingsPage--;uiKey="";},()=>{settingsPage++;uiKey="";});
        }
    }
    /// <summary>
    /// Listed names get fixed titles; any other name has only its first letter capitalized, and an
    /// empty name would throw.
    /// </summary>
    static string SettingTitle(string name)=>name switch
    {"Candidate cards"=>"Candidate Cards","RogueGolf enabled"=>"RogueGolf Enabled","Boss selections"=>"Boss Modifiers","Modifier density"=>"Modifier Density","Starting skips"=>"Starting Skips","Skip budget"=>"Skip Budget Mode","Skip effect"=>"Skip Behavior","Boss interval (rounds)"=>"Boss Frequency",_=>char.ToUpperInvariant(name[0])+name.Substring(1)};
    /// <summary>
    /// The section header takes 35px and rows are 28px apart. y advances by 44+28n, so three rows
    /// add 128.
    /// </summary>
    void DrawSettingGroup(RectTransform panel,ref float y,string name,string caption,SetupGlyph icon,SettingRow[] rows,bool host)
    {
        SetupSection(panel,y,name,caption,icon,rows.Length);
        for(var i=0;i<rows.Length;i++)DrawSetting(panel,rows[i],y+35+i*28,host);
        y+=44+rows.Length*28;
    }
    void DrawSetting(RectTransform panel,SettingRow row,float y,bool host)
    {
        SetupSurface(panel,34,y,612,25,SetupRow,8);
        Label(panel,44,y+2,184,22,SettingTitle(row.Name),14,null,true);
        Label(panel,237,y+3,220,21,SetupPresentation.ShortDescription(row.Name),11,Muted);
        // Recording the action count lets help text be attached only to the buttons this row
        // creates.
        var firstAction=uiActions.Count;
        if(row.Kind==SettingControlKind.Boolean)
        {
            // Boolean state is read back from the displayed text, so it depends on BoolRow writing
            // exactly "On" or "Off".
            var on=row.Value=="On";
            // The handler checks NetworkServer.active again at click time, apart from the host
            // flag used when drawing.
            var toggle=SetupAction(panel,538,y+1,106,23,()=>{if(NetworkServer.active)row.Next?.Invoke();},
                on ? Green : (Color)new Color32(209,212,187,255),host);
            Label(toggle.transform,on?6:28,1,70,21,on?"On":"Off",14,on?Color.white:Ink,true).alignment=TMPro.TextAlignmentOptions.Center;
            // A translucent dark circle offset by one pixel under the white knob acts as its
            // shadow.
            SetupSurface(toggle.transform,on?84:4,3,18,18,new Color(0,0,0,.12f),9);
            SetupSurface(toggle.transform,on?83:3,2,18,18,Color.white,9);
        }
        else
        {
            // Choice rows use the choice arrow glyphs. Numeric rows get minus and plus steppers and a
            // framed value box.
            var numeric=row.Kind!=SettingControlKind.Enum;
            SetupAction(panel,473,y+1,24,24,()=>{if(NetworkServer.active)row.Previous?.Invoke();},
                Gold,host,numeric ? SetupGlyph.Minus : SetupGlyph.Left);
            if(numeric)
            {
                SetupSurface(panel,502,y+1,117,24,SetupBorder,8);
                SetupSurface(panel,504,y+3,113,20,SetupCream,6);
            }
            // Boss interval values are shown as "Every N rounds". Other values only have " For "
            // lowercased.
            var displayed=row.Name.StartsWith("Boss interval",StringComparison.Ordinal)&&row.Value!="Off"
                ? "Every "+row.Value+" rounds" : row.Value.Replace(" For "," for ");
            Label(panel,501,y+1,120,24,displayed,14,null,true).alignment=TMPro.TextAlignmentOptions.Center;
            SetupAction(panel,623,y+1,24,24,()=>{if(NetworkServer.active)row.Next?.Invoke();},
                Gold,host,numeric ? SetupGlyph.Plus : SetupGlyph.Right);
        }
        // Every button this row added gets the row's help text and title.
        for(var i=firstAction;i<uiActions.Count;i++){uiActions[i].Help=SetupPresentation.Help(row.Name);uiActions[i].HelpName=SettingTitle(row.Name);}
    }
}
