/*
 * Checks the Wall ability: a grounded cast raises a wall ahead of the caster that rises out of the
 * platform over about 30 frames, stands upright, stops raycasts on the wall layer and takes the
 * caster's tint. Each player keeps one wall at most, a wall goes when its platform is disabled or
 * moved away, time stop halts the rise, and an airborne cast or a plain Spike makes no wall.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace BoplGooSwap.Tests;

public class WallTests : World
{
    private static FixTransform[] Walls() => Live<WallVisual>().Select(w => T(w)).ToArray();

    [Fact]
    public void AGroundedCastRaisesAWallAheadThatStandsOnThePlatform()
    {
        Cast(1, "Wall");
        Frames(1);
        FixTransform wall = Assert.Single(Walls());
        // One frame after the cast the wall is still below y 0; 30 frames later it stands at x -1
        // and y 1 + 1.5 - 0.2 = 2.3.
        Assert.True(wall.position.y < F(0));
        Frames(30);
        AssertNear(-1, D(wall.position.x), 0.001);
        AssertNear(1 + 1.5 - 0.2, D(wall.position.y), 0.001);
        AssertNear(1, D(wall.up.y), 0.001);
        RaycastInformation hit = DetPhysics.Get().RaycastToClosest(V(-5, 2), V(1, 0), F(10), LayerMask.GetMask("wall"));
        Assert.Same(wall, hit.pp.fixTrans);
        Color tint = PlayerTint.Get(1);
        // The wall is drawn in the caster's tint with alpha 0.95.
        tint.a = 0.95f;
        Assert.Equal(tint, Active("Wall").Single().GetComponent<SpriteRenderer>().color);
        Assert.DoesNotContain(Log, l => l.Contains("Wall placement failed"));
    }

    [Fact]
    public void ANewCastReplacesOnlyThePlayersOwnWall()
    {
        Cast(1, "Wall");
        Cast(2, "Wall");
        Frames(1);
        // Player 2's wall is the one right of x 0, and it must survive player 1's recast.
        FixTransform second = Walls().Single(w => w.position.x > F(0));
        Cast(1, "Wall");
        Frames(1);
        Assert.Equal(2, Walls().Length);
        Assert.Contains(second, Walls());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AWallGoesWithItsPlatform(bool sink)
    {
        // Player 1 is moved above the Ledge platform and given 20 frames to land before casting.
        T(P(1)).position = V(7, 6.5);
        Frames(20);
        Cast(1, "Wall");
        Frames(1);
        Assert.Single(Walls());
        StickyRoundedRectangle ledge = Platform("Ledge");
        // Either moving the ledge's ground body far down or deactivating the ledge must remove the
        // wall.
        if (sink) ledge.GetGroundBody().position = V(7, -10);
        else ledge.gameObject.SetActive(false);
        Frames(1);
        Assert.Empty(Walls());
    }

    [Fact]
    public void TimeStopFreezesTheRise()
    {
        Cast(1, "Wall");
        GameTime.timeStopped = true;
        Frames(30);
        Assert.True(Walls().Single().position.y < F(0));
    }

    [Fact]
    public void NoWallFromTheAirOrFromAPlainSpike()
    {
        P(1).GetComponent<PlayerPhysics>().Launch(V(0, 5));
        Cast(1, "Wall");
        Cast(2, "Spike");
        Frames(1);
        Assert.Empty(Walls());
        // Both casts still play the spike sound even though no wall appears.
        Assert.Equal(2, Log.Count(l => l == "[Sound] spike"));
    }
}
