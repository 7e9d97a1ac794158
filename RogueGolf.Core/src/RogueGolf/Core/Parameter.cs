using System; using System.Collections.Generic; using System.Linq; using System.Globalization;
namespace RogueGolf.Core
{public enum Parameter{ShotPower,Gravity,BallMass,BallScale,Bounce,Friction,Outgoing,Incoming,ItemRate,Ammo,ItemQuality,Protection,TrafficRate,BallGravity,CartGravity,CartSpeed,Count}}
