/*
 * Orders four progression phases from Early through Late.
 */
using System; using System.Collections.Generic; using System.Linq;
namespace RogueGolf.Core
{
public enum ProgressionPhase{Early,EarlyMid,MidLate,Late}
}
