/*
 * Checks the Grapple Goo ability from cast to landing. Its Slimeball takes the caster's tint and
 * leaves a patch on the platform it lands on, then disappears. It fizzles silently in water or
 * when its timer runs out, and it passes through wall-layer objects that are not sticky. The stock
 * Grenade keeps its own thrown prefab.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace BoplGooSwap.Tests;

public class GrappleGooTests : World
{
    /// <summary>
    /// The patch sits on Ledge's surface, since the closest point there is about zero distance from
    /// the patch centre. The patch takes the thrower's tint with alpha 0.95, and the landing sound
    /// plays exactly once.
    /// </summary>
    [Fact]
    public void ABallCastAtAPlatformLeavesAPatchThereInTheThrowersColour()
    {
        Cast(1, "Grapple Goo");
        Frames(10);
        Assert.Equal(PlayerTint.Get(1), Live<Slimeball>().Single().GetComponent<SpriteRenderer>().color);
        Assert.Equal(PlayerTint.Get(1), P(1).abilities[0].transform.GetChild(1).GetComponentInChildren<SpriteRenderer>().color);
        Assert.NotEmpty(Live<SlimeDrop>());
        Assert.Single(Active("SlimeballShine"));
        Frames(80);
        GameObject patch = Assert.Single(Active("GrappleGoo"));
        Vec2 at = V(patch.transform.position.x, patch.transform.position.y);
        StickyRoundedRectangle ledge = Platform("Ledge");
        AssertNear(0, D(Fix.Sqrt(Vec2.SqrMagnitude(ledge.GetClosestPoint(at) - at))));
        Color tint = PlayerTint.Get(1);
        tint.a = 0.95f;
        Assert.Equal(tint, patch.GetComponent<SpriteRenderer>().color);
        Assert.Single(Log, l => l == "[Sound] slimeLand");
        Assert.Empty(Live<Slimeball>());
    }

    /// <summary>
    /// No landing or explosion sound may play, so the ball leaves no effect when it falls into the
    /// water.
    /// </summary>
    [Fact]
    public void ABallThatFallsIntoTheWaterFizzles()
    {
        T(P(1)).position = V(-11, 1.5);
        Frames(2);
        Cast(1, "Grapple Goo", -1, 1);
        Frames(100);
        Assert.Empty(Live<Slimeball>());
        Assert.Empty(Active("GrappleGoo"));
        Assert.DoesNotContain(Log, l => l.Contains("slimeLand") || l.Contains("explosion"));
    }

    /// <summary>
    /// With gravity off, neither item hits anything. The ball still exists after 110 frames but not
    /// after 130, and the only explosion heard is the grenade's.
    /// </summary>
    [Fact]
    public void ABallThatHitsNothingFizzlesOnItsTimerWhileAGrenadeExplodes()
    {
        Cast(1, "Grapple Goo", -1, 0);
        Cast(2, "Grenade", 1, 0);
        foreach (BoplBody body in Live<BoplBody>().Where(b => b.GetComponent<Item>() != null)) body.gravityScale = Fix.Zero;
        Frames(110);
        Assert.Single(Live<Slimeball>());
        Frames(20);
        Assert.Empty(Live<Slimeball>());
        Assert.Empty(Live<Grenade>());
        Assert.Single(Log, l => l == "[Sound] explosion");
        Assert.Empty(Active("GrappleGoo"));
    }

    /// <summary>
    /// The wall-layer box sits in the ball's level path at x 0, so a ball beyond x 1 with no patch
    /// shows it flew through.
    /// </summary>
    [Fact]
    public void AWallLayerHitOnSomethingNotStickyIsIgnored()
    {
        Make("wall", V(0, 1.5), typeof(DPhysicsRoundedRect)).GetComponent<DPhysicsRoundedRect>().SetExtents(V(0.3, 0.3));
        Cast(1, "Grapple Goo", 1, 0);
        Live<Slimeball>().Single().GetComponent<BoplBody>().gravityScale = Fix.Zero;
        Frames(25);
        Assert.True(T(Live<Slimeball>().Single()).position.x > F(1));
        Assert.Empty(Active("GrappleGoo"));
    }

    /// <summary>
    /// Only Grapple Goo's thrown prefab carries a Slimeball; Grenade's prefab stays its own.
    /// </summary>
    [Fact]
    public void TheStockGrenadeKeepsItsOwnGrenade()
    {
        GameObject grenade = Abilities.sprites[Abilities.IndexOf("Grenade")].associatedGameObject;
        GameObject goo = Abilities.sprites[Abilities.IndexOf("Grapple Goo")].associatedGameObject;
        Assert.Null(grenade.GetComponent<ThrowItem2>().ItemPrefab.GetComponent<Slimeball>());
        Assert.NotNull(goo.GetComponent<ThrowItem2>().ItemPrefab.GetComponent<Slimeball>());
    }
}
