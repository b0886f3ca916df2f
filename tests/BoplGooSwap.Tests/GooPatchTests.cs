/*
 * Checks goo patches added through GooManager.AddPatch. A player walking on a patch on its own
 * platform moves at 0.4 of free speed, and overlapping patches do not add to the slowdown.
 * Free-flying items lose a factor of 0.9 of their speed once per tick. Patches vanish with their
 * platform and at most sixty live at once. A blast near a patch sprays goo onto free spots close
 * by.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace BoplGooSwap.Tests;

public class GooPatchTests : World
{
    private static readonly Color Green = new(0.1f, 0.8f, 0.2f);

    private static void Patch(string platform, double x, double y, double radius = 1) =>
        GooManager.AddPatch(2, Platform(platform), V(x, y), F(radius), Green);

    /// <summary>How far the player walks to the right in ten ticks.</summary>
    private static double Walk(int id)
    {
        Fix before = T(P(id)).position.x;
        P(id).moveInput = Fix.One;
        Frames(10);
        P(id).moveInput = Fix.Zero;
        return D(T(P(id)).position.x - before);
    }

    /// <summary>
    /// The patch is centred under the player, so the second walk starts on it. Speed still reading
    /// 8 shows the slowdown leaves PlayerPhysics' stored speed unchanged.
    /// </summary>
    [Fact]
    public void APlayerOnAPatchWalksSlowerAndSpeedIsRestored()
    {
        double free = Walk(1);
        Patch("Ground", D(T(P(1)).position.x), 1);
        double slowed = Walk(1);
        AssertNear(free * 0.4, slowed, 0.02);
        Assert.Equal(F(8), P(1).GetComponent<PlayerPhysics>().Speed);
    }

    /// <summary>
    /// The radius-12 Ledge patch is placed before the free walk, so a patch on another platform
    /// never slows the player. The second, overlapping Ground patch leaves the slowed distance
    /// unchanged.
    /// </summary>
    [Fact]
    public void OverlappingPatchesDoNotCompoundAndOtherPlatformsDoNotSlow()
    {
        Patch("Ledge", 7, 4.5, 12);
        double free = Walk(1);
        Patch("Ground", -1, 1, 2);
        double one = Walk(1);
        Patch("Ground", -0.5, 1, 2);
        AssertNear(one, Walk(1), 0.001);
        AssertNear(free * 0.4, one, 0.02);
    }

    /// <summary>A thrown grenade flying level at y 1.5 from player 1 toward x = 6.</summary>
    private static BoplBody ThrowGrenade()
    {
        Cast(1, "Grenade", 1, 0);
        BoplBody body = Live<Grenade>().Single().GetComponent<BoplBody>();
        body.gravityScale = Fix.Zero;
        return body;
    }

    /// <summary>
    /// After the second, overlapping patch, one frame gives 14 × 0.81 = 11.34. That is a single
    /// further factor of 0.9, not the 10.206 that two factors would give.
    /// </summary>
    [Fact]
    public void AGrenadeThroughAPatchIsDraggedOncePerTick()
    {
        Patch("Ground", -1, 1);
        BoplBody body = ThrowGrenade();
        Frames(1);
        AssertNear(14 * 0.9, D(body.velocity.x), 0.01);
        Patch("Ground", -1.2, 1);
        Frames(1);
        AssertNear(14 * 0.81, D(body.velocity.x), 0.01);
    }

    /// <summary>
    /// At speed 6 and frames of one sixtieth of a second, the fireball would cover 0.1 per frame.
    /// Drag applied before each move gives 0.09 and then 0.081, so x ends near 0.171.
    /// </summary>
    [Fact]
    public void AFireballInAPatchIsSlowedThroughItsOwnVelocity()
    {
        Patch("Ground", 0, 1);
        Fireball fireball = Make("Projectile", V(0, 1.5), typeof(DPhysicsCircle), typeof(Fireball)).GetComponent<Fireball>();
        fireball.Launch(V(6, 0));
        Frames(2);
        AssertNear(0.1 * 0.9 + 0.1 * 0.81, D(T(fireball).position.x), 0.001);
    }

    /// <summary>
    /// With time stopped, the velocity must stay above 13.9, which one drag step down to 12.6 would
    /// fail.
    /// </summary>
    [Fact]
    public void HeldItemsAndStoppedTimeAreNotDragged()
    {
        Patch("Ground", -1, 1);
        BoplBody body = ThrowGrenade();
        body.isBeingHeld = true;
        Frames(1);
        Assert.Equal(F(14), body.velocity.x);
        body.isBeingHeld = false;
        GameTime.timeStopped = true;
        Frames(1);
        Assert.True(body.velocity.x > F(13.9));
    }

    /// <summary>
    /// FindObjectsOfTypeAll finding no GrappleGoo object at all shows the patch is destroyed with
    /// its platform, not only hidden.
    /// </summary>
    [Theory]
    [InlineData("destroyed")]
    [InlineData("inactive")]
    [InlineData("sunk")]
    public void APatchGoesWithItsPlatform(string how)
    {
        Patch("Ledge", 7, 5.5);
        StickyRoundedRectangle ledge = Platform("Ledge");
        Frames(1);
        Assert.Single(Active("GrappleGoo"));
        if (how == "destroyed") Updater.DestroyFix(ledge.gameObject);
        else if (how == "inactive") ledge.gameObject.SetActive(false);
        else ledge.GetGroundBody().position = V(7, -10);
        Frames(1);
        Assert.Empty(Active("GrappleGoo"));
        Assert.Equal(0, Resources.FindObjectsOfTypeAll<GameObject>().Count(g => g.name == "GrappleGoo"));
    }

    /// <summary>
    /// The patches step 0.3 from x -11 with radius 0.1, so none overlap. The one at -11, added
    /// first, is the one removed.
    /// </summary>
    [Fact]
    public void AtMostSixtyPatchesLiveTheOldestGoingFirst()
    {
        for (int i = 0; i < 61; i++) Patch("Ground", -11 + i * 0.3, 1, 0.1);
        Frames(1);
        GameObject[] patches = Active("GrappleGoo");
        Assert.Equal(60, patches.Length);
        Assert.DoesNotContain(patches, p => p.transform.position.x < -10.9f);
    }

    /// <summary>
    /// The blast at (0, 2) plays one throw sound at once. Thirty frames later, two sprayed patches
    /// have landed near x 1 and x -1 with two landing sounds, and they carry Green's green channel.
    /// </summary>
    [Fact]
    public void AGrenadeDetonatingNearAPatchSpraysGooOntoThePlatformsAround()
    {
        Patch("Ground", 0, 1);
        GameObject grenade = Make("Projectile", V(0, 2), typeof(GrenadeExplode));
        grenade.GetComponent<GrenadeExplode>().Detonate();
        Assert.Single(Log, l => l == "[Sound] throwSmallItem");
        Frames(30);
        GameObject[] patches = Active("GrappleGoo");
        Assert.Equal(3, patches.Length);
        Assert.All(patches, p => Assert.Equal(0.95f, p.GetComponent<SpriteRenderer>().color.a));
        Assert.Contains(patches, p => Mathf.Abs(p.transform.position.x - 1f) < 0.05f && Mathf.Abs(p.transform.position.y - 1f) < 0.05f);
        Assert.Contains(patches, p => Mathf.Abs(p.transform.position.x + 1f) < 0.05f);
        Assert.Equal(2, Log.Count(l => l == "[Sound] slimeLand"));
        Assert.All(patches, p => Assert.Equal(Green.g, p.GetComponent<SpriteRenderer>().color.g));
    }

    /// <summary>
    /// The first mine, at y 4.1, is out of trigger range of the patch. The second finds x 0, 1 and
    /// -1 already covered, so the count stays at three with no throw sound.
    /// </summary>
    [Fact]
    public void AMineOutOfTriggerRangeOrOverCoveredSpotsSpraysNothing()
    {
        Patch("Ground", 0, 1);
        Make("Projectile", V(0, 4.1), typeof(Mine)).GetComponent<Mine>().Detonate();
        Patch("Ground", 1, 1);
        Patch("Ground", -1, 1);
        Make("Projectile", V(0, 2), typeof(Mine)).GetComponent<Mine>().Detonate();
        Frames(30);
        Assert.Equal(3, Active("GrappleGoo").Length);
        Assert.DoesNotContain(Log, l => l.Contains("throwSmallItem"));
    }
}
