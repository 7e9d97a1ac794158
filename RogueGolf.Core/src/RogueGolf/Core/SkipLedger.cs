using System;
using System.Collections.Generic;
using System.Linq;
namespace RogueGolf.Core { public sealed class SkipLedger { private readonly SkipMode mode; private readonly int initial; public int Shared{get;private set;} private readonly Dictionary<ulong,int> personal=new Dictionary<ulong,int>();
    /// <summary>
    /// Budget must be 0 to 99; the shared pool and each player's first personal count start from
    /// it.
    /// </summary>
    public SkipLedger(SkipMode mode,int budget){if(budget<0||budget>99)throw new ArgumentOutOfRangeException("budget");this.mode=mode;initial=budget;Shared=budget;}
    /// <summary>
    /// Unlimited reports 99 without ever being charged; other modes fall to per-player counts,
    /// where player 0 gets none and unseen players get the initial budget.
    /// </summary>
    public int Remaining(ulong player){if(mode==SkipMode.Disabled)return 0;if(mode==SkipMode.Unlimited)return 99;if(mode==SkipMode.SharedRun)return Shared;if(player==0)return 0;int value;return personal.TryGetValue(player,out value)?value:initial;}
    /// <summary>
    /// Duplicates are removed, so Charge([5,5]) with budget 3 leaves player 5 at 2; if any payer
    /// has nothing left, nobody is charged.
    /// </summary>
    public bool Charge(IEnumerable<ulong> payers){ulong[] values=payers.Distinct().ToArray();if(values.Length==0||values.Any(id=>Remaining(id)<=0))return false;if(mode==SkipMode.SharedRun)Shared--;if(mode==SkipMode.PerPlayer)foreach(ulong id in values)personal[id]=Remaining(id)-1;return true;}
} }
