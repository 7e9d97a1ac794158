/*
 * Defines combinable effect channel flags and a separate enum of glyphs for effects.
 */
using System; using System.Collections.Generic; using System.Linq;
namespace RogueGolf.Core
{
/// <summary>
/// All sets every one of the sixteen channel bits.
/// </summary>
[Flags] public enum EffectChannel{None=0,ShotPower=1,Gravity=2,BallMass=4,Scale=8,Bounce=16,Friction=32,Knockback=64,ItemSpawn=128,Inventory=256,Explosions=512,Teleport=1024,Ranking=2048,Protection=4096,Traffic=8192,WorldEvents=16384,HoleGeometry=32768,All=65535}
 public enum EffectGlyph{Bolt,Weight,Feather,Ball,Bounce,Ice,Glue,Gift,Fist,Shield,Ammo,Orbit,Dice,Peace,Crown,Flag,Clock,Explosion,Swap,Car,World,Skull,Infinity,Storm,Seal}
}
