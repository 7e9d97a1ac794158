/*
 * Enumerates run lifecycle states, skip outcomes and round selection statuses.
 */
namespace RogueGolf.Core
{
public enum RunState{Inactive,InitializingRun,StartingHole,PlayingHole,HoleEnding,PreparingVote,Voting,ResolvingVote,ApplyingModifier,RunComplete,CleaningUp}
public enum SkipBehavior{NoNewModifier,VanillaHole}
public enum RoundSelectionStatus{Idle,Voting,Revealing,Complete}
}
