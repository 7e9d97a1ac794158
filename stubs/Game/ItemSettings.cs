// Stand-in for the game's ItemSettings asset: plain replacement so RogueGolf runs without the game; not the game's code.
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemSettings : ScriptableObject
{
    [SerializeField] float rocketExplosionRange = 4f;
    public float RocketExplosionRange { [MethodImpl(MethodImplOptions.NoInlining)] get => rocketExplosionRange; }
    public float RocketSpeed = 28f, RocketLifetime = 6f, RocketExplosionKnockbackSpeed = 16f;
    public float HitscanRange = 60f, HitscanKnockbackSpeed = 8f, AirhornRange = 7f, AirhornKnockbackSpeed = 6f;
    public float ElectromagnetShieldProjectileNonHomingReflectSpeedFactor = .8f;
    public float ThunderstormDuration = 20f, ThunderstormMinTimeBetweenLightningStrikes = 1.5f, ThunderstormMaxTimeBetweenLightningStrikes = 4f;
    public float ThunderstormRadius = 12f, ThunderstormLightningStrikeAnticipationDuration = 1f, ThunderstormLightningStrikedPostStrikeDespawnDelay = 1f;
    public float ThunderstormDespawnDuration = 2f, ThunderstormCloudHeight = 25f, LightningStrikeRange = 2.5f, LightningKnockbackSpeed = 10f;
    public float SpringBootsJumpSpeed = 14f, PickupRange = 1.2f;
    Rocket rocketPrefab;
    // Built once in code: the stand-in has no asset files.
    public Rocket RocketPrefab => rocketPrefab != null ? rocketPrefab : rocketPrefab = Rocket.CreatePrefab();
}
