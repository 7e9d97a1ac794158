/*
 * Runs one timed vote among eligible players, and paces repeating world events while capping the
 * hazards they spawn. Cast collects ballots and Tick resolves them, possibly pausing for a host
 * tiebreak. The controller's Tick fires due jobs, which spawn through TrySpawn; Stop tears
 * everything down.
 */
using System; using System.Collections.Generic; using System.Linq;
namespace RogueGolf.Core
{
public sealed class VoteSession{
 /// <summary>
 /// firstCount maps "option:count" to the ballot order at which that option first reached that
 /// count, for FirstToReachCount ties.
 /// </summary>
 readonly Dictionary<int,string> ballots=new Dictionary<int,string>(); readonly Dictionary<string,long> firstCount=new Dictionary<string,long>();
 readonly VoteSettings settings; readonly RunRandom random; readonly HashSet<int> eligible; long order;
 /// <summary>
 /// MaySkip gates only ballots for the "skip" option.
 /// </summary>
 public Func<int,int> RandomChoice{get;set;} public Func<int,bool> MaySkip{get;set;}=_=>true;
 public int Id{get;} public VoteOption[] Options{get;} public double Deadline{get;} public double TieDeadline{get;private set;}
 public string Winner{get;private set;}=""; public string[] Tied{get;private set;}=Array.Empty<string>(); public bool Closed{get;private set;}
 public bool AwaitingHost=>Closed&&Winner=="" && Tied.Length>0;
 public IReadOnlyDictionary<int,string> Ballots=>ballots;
 public int[] Eligible=>eligible.OrderBy(x=>x).ToArray();
 /// <summary>
 /// Needs one to six options with distinct ids; the deadline is now plus the configured duration.
 /// </summary>
 public VoteSession(int id,VoteOption[] options,IEnumerable<int> voters,double now,VoteSettings rules,RunRandom rng){if(!VoteSettings.Finite(now)||options.Length<1||options.Length>6||options.Select(o=>o.Id).Distinct().Count()!=options.Length)throw new ArgumentException("Invalid vote");Id=id;Options=options.ToArray();eligible=new HashSet<int>(voters);settings=rules;random=rng;RandomChoice=random.Next;Deadline=now+rules.Duration;}
 public bool ResolveAutomatic(string option){if(Closed||!Options.Any(o=>o.Id==option))return false;Closed=true;Winner=option;return true;}
 /// <summary>
 /// A repeat ballot needs AllowChanges and a different option. Example: ballots A,B,A,B store
 /// "A:1"=1, "B:1"=2, "A:2"=3, "B:2"=4, so A reached two first.
 /// </summary>
 public bool Cast(int player,string option,double now){if(option=="skip"&&!MaySkip(player)||!VoteSettings.Finite(now)||Closed||now>=Deadline||!eligible.Contains(player)||!Options.Any(o=>o.Id==option))return false; if(ballots.TryGetValue(player,out var old)){if(!settings.AllowChanges||old==option)return false;} ballots[player]=option; order++; int count=ballots.Values.Count(x=>x==option); string k=option+":"+count; if(!firstCount.ContainsKey(k))firstCount.Add(k,order);return true;}
 /// <summary>
 /// Removing an eligible player during a host tiebreak reopens the vote so the next Tick recounts.
 /// </summary>
 public bool Disconnect(int player){bool removed=eligible.Remove(player); ballots.Remove(player); if(removed&&AwaitingHost){Closed=false;Tied=Array.Empty<string>();TieDeadline=0;}return removed;}
 /// <summary>
 /// Closes at the deadline, or early when EarlyClose is set and the ballot count equals the
 /// eligible count. Skip options lead only with votes; RandomExceptSkip drops "skip" from multi-way
 /// ties.
 /// </summary>
 public bool Tick(double now){if(!VoteSettings.Finite(now))return false;if(AwaitingHost&&now>=TieDeadline){Winner=Tied[RandomChoice(Tied.Length)];return true;} if(Closed||(now<Deadline&&(!settings.EarlyClose||ballots.Count!=eligible.Count)))return false;Closed=true; int max=Options.Max(o=>ballots.Values.Count(v=>v==o.Id)); var leaders=Options.Where(o=>ballots.Values.Count(v=>v==o.Id)==max && (max>0||!o.IsSkip)).Select(o=>o.Id).ToList(); if(settings.Tie==TieRule.RandomExceptSkip&&leaders.Count>1)leaders.Remove("skip");
 // HostBreaksTie gives HostChoose five seconds, then Tick picks randomly among the tied options.
 if(leaders.Count==1)Winner=leaders[0]; else if(settings.Tie==TieRule.HostBreaksTie&&max>0){Tied=leaders.ToArray();TieDeadline=now+5;} else if(settings.Tie==TieRule.FirstToReachCount&&max>0)Winner=leaders.OrderBy(id=>firstCount[id+":"+max]).First();else Winner=leaders[RandomChoice(leaders.Count)];return true;}
 public bool HostChoose(string option,double now){if(!AwaitingHost||now>=TieDeadline||!Tied.Contains(option))return false;Winner=option;return true;}
}
/// <summary>
/// perType, perSource and perSecond cap owned hazards per type, per source, and spawn requests
/// within the last second.
/// </summary>
public sealed class WorldEventController{ readonly List<Job> jobs=new List<Job>(); readonly List<Owned> owned=new List<Owned>(); readonly Queue<double> requests=new Queue<double>(); double now; bool stopped=false;int perType,perSource,perSecond;
 public WorldEventController(uint seed,int maxActive=7,int perType=7,int perSource=7,int perSecond=4){if(maxActive<1||maxActive>32||perType<1||perSource<1||perSecond<1||perSecond>32)throw new ArgumentException("Invalid world spawn budget");Random=new RunRandom(seed);MaxActive=maxActive;this.perType=perType;this.perSource=perSource;this.perSecond=perSecond;}
 public RunRandom Random{get;} public int ActiveCount=>owned.Count; public int ScheduledCount=>jobs.Count; public int Spawned{get;private set;} public int Rejected{get;private set;} public int MaxActive{get;}
 public double Between(double min,double max)=>min+(max-min)*Random.Next(1000000)/1000000.0;
 /// <summary>
 /// At most eight jobs with unique ids and intervals from 0.1 to 120; the first run falls one
 /// random interval after time.
 /// </summary>
 public void ScheduleRepeating(string source,double min,double max,Action action,double time){if(stopped||jobs.Count>=8||jobs.Any(j=>j.Id==source)||string.IsNullOrEmpty(source)||action==null||double.IsNaN(min)||double.IsNaN(max)||double.IsInfinity(min)||double.IsInfinity(max)||min<.1||max<min||max>120)throw new ArgumentException("Invalid event schedule");jobs.Add(new Job{Id=source,Min=min,Max=max,Next=time+Between(min,max),Action=action});}
 /// <summary>
 /// Jobs run over a copy and are rescheduled before acting; a throwing action stops the controller
 /// and rethrows.
 /// </summary>
 public void Tick(double time,bool playable){ if(stopped)return; if(!playable){Stop();return;} now=time; foreach(var o in owned) o.Hazard.Observe(); owned.RemoveAll(o=>!o.Hazard.Alive); while(requests.Count>0&&now-requests.Peek()>=1)requests.Dequeue(); foreach(var j in jobs.ToArray()){if(stopped)break;if(now>=j.Next){j.Next=now+Between(j.Min,j.Max);try{j.Action();}catch{Stop();throw;}}}}
 /// <summary>
 /// The request is queued before spawn runs, so a null hazard still uses per-second budget without
 /// counting as rejected.
 /// </summary>
 public bool TrySpawn(string source,string type,Func<IWorldHazard> spawn,int externalActive=0){if(stopped||owned.Count+Math.Max(0,externalActive)>=MaxActive||owned.Count(o=>o.Source==source)>=perSource||owned.Count(o=>o.Type==type)>=perType||requests.Count>=perSecond){Rejected++;return false;}requests.Enqueue(now);var h=spawn();if(h==null)return false;owned.Add(new Owned{Source=source,Type=type,Hazard=h});Spawned++;return true;}
 /// <summary>
 /// Every hazard is asked to stop even if some throw; the last failure is rethrown wrapped after
 /// clearing.
 /// </summary>
 public void Stop(){if(stopped)return;stopped=true;jobs.Clear();requests.Clear();Exception lastFailure=null;foreach(var o in owned.ToArray()){try{o.Hazard.Stop();}catch(Exception e){lastFailure=e;}}owned.Clear();if(lastFailure!=null)throw new InvalidOperationException("World hazard cleanup failed",lastFailure);} sealed class Job{public string Id;public double Next,Min,Max;public Action Action;} sealed class Owned{public string Source,Type;public IWorldHazard Hazard;}
}
}
