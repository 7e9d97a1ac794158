namespace RogueGolf.Core
{public enum EffectDuration{Run,OneHole}}
