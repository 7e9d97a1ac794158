/*
 * Picks weighted spawn categories and runs a repeating event that spawns a random-sized burst of
 * hazards each time its timer fires, then reports the result.
 */
using System; using System.Collections.Generic; using System.Linq; 
namespace RogueGolf.Core
{
 /// <summary>
 /// A category counts only when available and positively weighted, and the previous one is excluded
 /// unless nothing else remains. Example: weights 3,0,5, previous -1, draw 4: 4-3=1 skips category
 /// 0, then 1-5&lt;0 picks category 2. Burst returns how many spawn calls returned true.
 /// </summary>
 public static class WorldSpawnPatterns { public static int ChooseCategory(RunRandom random, int[] weights, bool[] available, int previous){ if(weights.Length!=available.Length||weights.Length>32||weights.Any(w=>w<0||w>1000)) throw new ArgumentException("Invalid targeting weights"); var valid=Enumerable.Range(0,weights.Length).Where(i=>available[i]&&weights[i]>0).ToArray(); if(valid.Length==0)return -1; var candidates=valid.Where(i=>i!=previous).ToArray(); if(candidates.Length==0)candidates=valid; int total=candidates.Sum(i=>weights[i]),r=random.Next(total); foreach(var i in candidates){ r-=weights[i]; if(r<0)return i;} return candidates[candidates.Length-1];} public static int Burst(WorldEventController controller,int min,int max,Func<bool> spawn){ if(min<1||max<min||max>8)throw new ArgumentException("Invalid burst"); int n=min+controller.Random.Next(max-min+1),ok=0; for(int i=0;i<n;i++) if(spawn()) ok++; return ok;} }
 public sealed class LawOfZeusEvent:IActiveWorldEvent { readonly double minInterval,maxInterval; readonly int minBurst,maxBurst; readonly Func<bool> spawn; readonly Action<int,int> report;
 public string Id=>"law_of_zeus"; public LawOfZeusEvent(Func<bool> spawn,Action<int,int> report,double minInterval=.8,double maxInterval=RogueGolfDefaults.Zeus.MaxInterval,int minBurst=RogueGolfDefaults.Zeus.MinBurst,int maxBurst=RogueGolfDefaults.Zeus.MaxBurst){this.spawn=spawn;this.report=report;this.minInterval=minInterval;this.maxInterval=maxInterval;this.minBurst=minBurst;this.maxBurst=maxBurst;}
 /// <summary>
 /// The burst counter belongs to this Start call, so report gets a one-based burst index and that
 /// burst's success count.
 /// </summary>
 public void Start(WorldEventController controller,double now){int burst=0;controller.ScheduleRepeating(Id,minInterval,maxInterval,()=>{int n=WorldSpawnPatterns.Burst(controller,minBurst,maxBurst,spawn);report?.Invoke(++burst,n);},now);} }
}
