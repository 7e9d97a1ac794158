/*
 * Supplies the parts of a vote. IntentGuard accepts a player's input only if its sequence number
 * is positive and above that player's last accepted number, and at least 0.1 time units have
 * passed since then; rejected calls change no state. VoteSettings checks its ranges, and RunRandom
 * is a seeded xorshift generator that DummyCandidates uses to draw placeholder options.
 */
using System;using System.Collections.Generic;
namespace RogueGolf.Core{public sealed class IntentGuard{readonly Dictionary<int,long>sequence=new Dictionary<int,long>();readonly Dictionary<int,double>lastTime=new Dictionary<int,double>();public bool Accept(int player,long next,double now){if(next<=0||!VoteSettings.Finite(now))return false;if(sequence.TryGetValue(player,out var old)&&next<=old)return false;if(lastTime.TryGetValue(player,out var before)&&now-before<0.1)return false;sequence[player]=next;lastTime[player]=now;return true;}public void Remove(int player){sequence.Remove(player);lastTime.Remove(player);}public void Clear(){sequence.Clear();lastTime.Clear();}}
/// <summary>
/// Limits are 2–5 candidates, duration 1–120, skips 0–99 and reveal 1–15. A NaN or infinite time
/// fails, and any violation throws.
/// </summary>
public sealed class VoteSettings{public int CandidateCount{get;}public double Duration{get;}public bool AllowChanges{get;}public bool EarlyClose{get;}public TieRule Tie{get;}public int SkipBudget{get;}public double RevealSeconds{get;}public VoteSettings(int candidates=RogueGolfDefaults.CandidateCards,double duration=RogueGolfDefaults.VoteSeconds,bool allowChanges=true,bool earlyClose=true,TieRule tie=TieRule.Random,int skips=RogueGolfDefaults.StartingSkips,double reveal=RogueGolfDefaults.RevealSeconds){if(candidates<2||candidates>5||!Finite(duration)||duration<1||duration>120||!Enum.IsDefined(typeof(TieRule),tie)||skips<0||skips>99||!Finite(reveal)||reveal<1||reveal>15)throw new ArgumentOutOfRangeException(nameof(candidates),"Invalid voting settings");CandidateCount=candidates;Duration=duration;AllowChanges=allowChanges;EarlyClose=earlyClose;Tie=tie;SkipBudget=skips;RevealSeconds=reveal;}public static bool Finite(double value)=>!double.IsNaN(value)&&!double.IsInfinity(value);}
/// <summary>
/// A zero seed is replaced because xorshift would stay at zero. Next maps the 32-bit state into
/// [0,count) by taking the high word of state×count: state 0x80000000 with count 5 gives 2.
/// </summary>
public sealed class RunRandom{public uint State{get;private set;}public RunRandom(uint seed){State=seed==0?0x9E3779B9u:seed;}public int Next(int count){if(count<=0)throw new ArgumentOutOfRangeException(nameof(count));uint x=State;x^=x<<13;x^=x>>17;x^=x<<5;State=x;return (int)(((ulong)x*(uint)count)>>32);}}
public sealed class VoteOption{public string Id{get;}public string Name{get;}public string Description{get;}public bool IsSkip=>Id=="skip";public VoteOption(string id,string name,string description){Id=id;Name=name;Description=description;}}
/// <summary>
/// Names are drawn without replacement, so counts up to five give distinct ids (the lowercased
/// name). The skip option goes last.
/// </summary>
public static class DummyCandidates{public static VoteOption[] Generate(int count,bool skip,RunRandom random){var pool=new List<string>{"Ruby","Emerald","Sapphire","Amber","Amethyst"};var result=new List<VoteOption>();for(int i=0;i<count;i++){int n=random.Next(pool.Count);string name=pool[n];pool.RemoveAt(n);result.Add(new VoteOption(name.ToLowerInvariant(),name,"Prototype choice — no gameplay effect."));}if(skip)result.Add(new VoteOption("skip","Skip","Add no new choice. Uses one shared skip."));return result.ToArray();}}}
