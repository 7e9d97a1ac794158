// Stand-in for the game's player/item/physics enums: plain replacement so RogueGolf runs without the game; not the game's code.
public enum ItemType
{
    None = 0, Coffee, DuelingPistol, Airhorn, SpringBoots, Pistol, Blunderbuss, RocketLauncher, FireRocketLauncher, Rocket,
    OrbitalLaser, Landmine, Taser, Stick, Wrench, Locator, MagicWand, Teleportball, FastBall, BlackHole, GravityHole,
    Tractorbeam, TrafficMachinegun, Hook, RubberHarpoon, ElectromagnetShield, SlingShotTrick, Car, Boulder,
    GolfBall = 100, BASIC_GOLF_CLUB = 101, USEABLE_ITEM = 102, PUTT_BUMPER = 103
}
public enum ItemUseType { None, Regular, Aiming, Flourish }
public enum SwingType { Normal, LightTap, Putt }
public enum KnockoutType { Swing, Item, Dive, Water, Vehicle, Minecart, AirCargoTruck, Lightning, Explosion }
public enum KnockoutState { NotKnockedOut, KnockedOut, Recovering }
public enum DivingState { NotDiving, Diving, Landed }
public enum FrozenState { NotFrozen, Frozen }
[System.Flags] public enum StatusEffect { None = 0, SpeedBoost = 1, Slowed = 2, KnockoutImmune = 4, Electrocuted = 8 }
public enum ProtectiveState { None, Shielded, KnockoutImmune }
public enum EliminationReason { None, Environmental, McDog, OutOfBounds, Drowned, Lightning, Explosion, Vehicle }
// None = still playing the hole; the others say how the player's hole ended.
public enum PlayerMatchResolution { None, Unknown, Scored, Eliminated, Disconnected }
