// Stand-in for the game's player/ball/item settings assets: plain replacement so RogueGolf runs without the game; not the game's code.
using UnityEngine;

public class GolfSettings : ScriptableObject
{
    public float MaxSwingOvercharge = .25f;
    public float SwingReach = 2f;
    public float BallRadius = .11f, BallMass = .05f;
    public float BallAirDamping = .05f, BallGroundDamping = 1.2f;
    public float BallStationarySpeed = .08f, BallStationaryTime = .6f;
    public float PlayerSwingKnockbackSpeed = 9f;
}

public class SwingSettings : ScriptableObject
{
    public float MinSwingHitSpeed = 2f, MaxPowerSwingHitSpeed = 45f, PuttSpeedFactor = .3f, LightTapSpeedFactor = .25f;
}

public class PlayerMovementSettings : ScriptableObject
{
    public float BaseGravityFactor = 2f, MoveSpeed = 6f, Acceleration = 40f, JumpSpeed = 6.5f, DiveSpeed = 9f;
    public float KnockoutSpeed = 12f, KnockoutDuration = 2.5f, RecoveryDuration = 1f, KnockoutImmunityDuration = 2f;
    public float RespawnDelay = 2f, OutOfBoundsHeight = -30f, SpeedBoostFactor = 1.6f, SpeedBoostDuration = 8f;
}

public class LayerSettings : ScriptableObject
{
    public int DefaultLayer = 0, TerrainLayer = 8, PlayerLayer = 9, BallLayer = 10, ItemLayer = 11, VehicleLayer = 12, TerrainAdditionLayer = 13;
    public int PlayerGroundableMask => (1 << DefaultLayer) | (1 << TerrainLayer) | (1 << TerrainAdditionLayer) | (1 << VehicleLayer);
    public int BallGroundableMask => (1 << DefaultLayer) | (1 << TerrainLayer) | (1 << TerrainAdditionLayer);
    public int PlayerOcclusionMask => (1 << DefaultLayer) | (1 << TerrainLayer) | (1 << TerrainAdditionLayer);
    public int RocketHittablesMask => (1 << DefaultLayer) | (1 << TerrainLayer) | (1 << TerrainAdditionLayer) | (1 << PlayerLayer) | (1 << BallLayer) | (1 << VehicleLayer);
    public int ThunderstormTargetablesMask => (1 << DefaultLayer) | (1 << TerrainLayer) | (1 << TerrainAdditionLayer) | (1 << PlayerLayer) | (1 << BallLayer);
    public int HittablesMask => (1 << PlayerLayer) | (1 << BallLayer) | (1 << VehicleLayer);
}
