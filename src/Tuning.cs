using BoplFixedMath;

namespace BoplGooSwap;

/// <summary>
/// The mod's numbers in one place. Times are in seconds, distances in world units.
/// </summary>
internal static class Tuning
{
    // Cooldowns of the abilities that set their own.
    public static readonly Fix WallCooldown = (Fix)4L;
    public static readonly Fix SwapCooldown = (Fix)3L;
    public static readonly Fix MirrorCooldown = (Fix)6L;

    /// <summary>A ball that hits nothing fizzles after this long.</summary>
    public static readonly Fix SlimeballLifetime = (Fix)2L;

    // Goo patches: the radius of a ball's patch at scale 1, the speed factor of a player standing
    // on goo, and the velocity factor per tick of a projectile inside a patch.
    public static readonly Fix GooRadius = Fix.One;
    public static readonly Fix GooSlowMultiplier = (Fix)0.4f;
    public static readonly Fix GooProjectileDrag = (Fix)0.9f;

    // The spray: an explosion within GooBlastTrigger plus a patch's radius makes it spray shots of
    // GooBlastRadiusScale times its radius onto platforms within GooBlastRange.
    public static readonly Fix GooBlastTrigger = (Fix)2L;
    public static readonly Fix GooBlastRadiusScale = (Fix)0.75f;
    public static readonly Fix GooBlastRange = (Fix)6L;
    public static readonly Fix GooShotSpeed = (Fix)12L;
    public static readonly Fix GooShotMinTime = (Fix)0.2f;

    // The mirror field's radius at player scale 1, and how long it lasts.
    public static readonly Fix MirrorRadius = (Fix)2.5f;
    public static readonly Fix MirrorDuration = (Fix)3L;

    /// <summary>How far the swap shot flies.</summary>
    public static readonly Fix SwapRange = (Fix)20L;

    // The wall: how far ahead of the caster it stands, its half size and corner radius, how deep
    // it stays buried, and how long it takes to rise.
    public static readonly Fix WallDistance = (Fix)2L;
    public static readonly Fix WallHalfWidth = (Fix)0.4f;
    public static readonly Fix WallHalfHeight = (Fix)1.5f;
    public static readonly Fix WallCorner = (Fix)0.25f;
    public static readonly Fix WallSink = (Fix)0.2f;
    public static readonly Fix WallRiseTime = (Fix)0.35f;
}
