using System.Collections.Generic; using System.Linq;
namespace RogueGolf.Core
{public enum SelectionMode{Vote,Random,Hybrid}; public enum SkipMode{SharedRun,PerPlayer,Unlimited,Disabled}; public enum TieRule{Random,HostBreaksTie,RandomExceptSkip,FirstToReachCount}; public enum SelectionDensityMode{Standard,SinglePick,High,Custom}; public enum SettingControlKind{Numeric,Boolean,Enum};
}
