/*
 * Runs one vote at a time. Open builds a session from generated or supplied options. Tick advances
 * it, and for each finished session it applies the result once: it spends a shared skip if skip
 * won, then sets the reveal deadline. ClearVote drops the session.
 */
using System;using System.Collections.Generic;
namespace RogueGolf.Core{public sealed class VoteCoordinator{readonly RunRandom random;readonly bool manageSkips;int nextId;public VoteSettings Settings{get;}public uint Seed{get;}public int Skips{get;private set;}public VoteSession Vote{get;private set;}public double RevealUntil{get;private set;}public Func<int,int>RandomChoice{get;set;}
public VoteCoordinator(VoteSettings settings,uint seed,bool manageSkips=true){this.manageSkips=manageSkips;Settings=settings;Seed=seed;random=new RunRandom(seed);Skips=settings.SkipBudget;}
/// <summary>
/// A session that already has a winner may be replaced. Ids start at 1, and a skip option is
/// generated only while skips remain.
/// </summary>
public void Open(IEnumerable<int>players,double now,VoteOption[]options=null){if(Vote!=null&&Vote.Winner=="")throw new InvalidOperationException("A vote is already open");Vote=new VoteSession(++nextId,options??DummyCandidates.Generate(Settings.CandidateCount,Skips>0,random),players,now,Settings,random);if(RandomChoice!=null)Vote.RandomChoice=RandomChoice;RevealUntil=0;}
/// <summary>
/// Id of the last session whose result was applied; -1 never matches a session id.
/// </summary>
int appliedId=-1;
/// <summary>
/// The id check applies a result only once however often Tick runs afterwards, so a skip is charged
/// one time per session.
/// </summary>
public bool Tick(double now){if(Vote==null)return false;var changed=Vote.Tick(now);if(Vote.Winner!=""&&appliedId!=Vote.Id){appliedId=Vote.Id;if(manageSkips&&Vote.Winner=="skip"){if(Skips<=0)throw new InvalidOperationException("Skip budget exhausted");Skips--;}RevealUntil=now+Settings.RevealSeconds;changed=true;}return changed;}
public void ClearVote(){Vote=null;RevealUntil=0;}}}
