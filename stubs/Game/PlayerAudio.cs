// Stand-in for the game's PlayerAudio: plain replacement so RogueGolf runs without the game; nothing is played; not the game's code.
using System.Collections.Generic;
using AntiCheat;
using Mirror;

// Sound requests a client asks the server to replay for everyone; each kind has its own server rate limiter.
public class PlayerAudio : NetworkBehaviour
{
    RateLimiter serverJumpCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverSwingCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverOverchargedSwingCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverSwingHitCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverPistolShotCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverElephantGunShotCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverBulletWhizzCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverRocketLauncherShotCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverRailgunShotCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverItemAimCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverItemUseCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverCancelItemUseCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverCancelItemFlourishCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverLandminePlantCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverRocketDriverEnteredOverchargeCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverFreezeBombShotCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverSmokeBombExplodeCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverMovingInFoliageCommandRateLimiter = new RateLimiter(.05f);
    RateLimiter serverStopMovingInFoliageCommandRateLimiter = new RateLimiter(.05f);
    readonly List<string> played = new List<string>();
    public IReadOnlyList<string> Played => played;
    public string LastPlayed => played.Count > 0 ? played[played.Count - 1] : null;

    bool Play(ref RateLimiter limiter, string sound)
    {
        if (NetworkServer.active && !limiter.TryAct()) return false;
        if (played.Count >= 32) played.RemoveAt(0);
        played.Add(sound); return true;
    }
    public bool CmdPlayJump() => Play(ref serverJumpCommandRateLimiter, "jump");
    public bool CmdPlaySwing(bool overcharged) => overcharged ? Play(ref serverOverchargedSwingCommandRateLimiter, "swing-overcharged") : Play(ref serverSwingCommandRateLimiter, "swing");
    public bool CmdPlaySwingHit() => Play(ref serverSwingHitCommandRateLimiter, "swing-hit");
    public bool CmdPlayItemUse(ItemType item)
    {
        switch (item)
        {
            case ItemType.Pistol: case ItemType.DuelingPistol: return Play(ref serverPistolShotCommandRateLimiter, "pistol");
            case ItemType.RocketLauncher: case ItemType.FireRocketLauncher: return Play(ref serverRocketLauncherShotCommandRateLimiter, "rocket-launcher");
            case ItemType.Landmine: return Play(ref serverLandminePlantCommandRateLimiter, "landmine");
            default: return Play(ref serverItemUseCommandRateLimiter, "item-" + item);
        }
    }
    public bool CmdPlayItemAim() => Play(ref serverItemAimCommandRateLimiter, "item-aim");
    public bool CmdPlayCancelItemUse() => Play(ref serverCancelItemUseCommandRateLimiter, "item-cancel");
}
