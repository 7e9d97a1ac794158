/*
 * Declares combinable run mechanics as bit flags, plus enums for modifier rarity and for how
 * modifiers persist.
 */
using System; namespace RogueGolf.Core
{
/// <summary>
/// Each mechanic is a distinct power of two, from bit 0 to bit 23.
/// </summary>
[Flags] public enum Mechanic{None=0,HotStart=1,RandomLoadout=2,EqualLoadout=4,Pacifist=8,SuddenInventory=16,ChaosLoadout=32,DeathExplosion=64,ExplosiveCollisions=128,MusicalChairs=256,LeaderTax=512,LastPlaceInsurance=1024,ComebackSeason=2048,UnstableReality=4096,RandomRules=8192,GravityRoulette=16384,RealityBreakdown=32768,TotalWar=65536,NuclearGolf=131072,LawOfZeus=262144,DunkGolf=524288,Formula1=1048576,LaserLoadout=2097152,MineLoadout=4194304,CupAccommodation=8388608}
 public enum ModifierRarity{Common,Rare,Legendary,Boss}
 public enum PersistenceMode{StackForRun,PerHole,Mixed}
}
