/*
 * Checks Swap Shot: a caster facing another player trades positions with it and plays the teleport
 * sound, while a wall in the way, facing away, or a hit on a player sharing the caster's id leaves
 * everyone in place.
 */
using Xunit;

namespace BoplGooSwap.Tests;

public class SwapShotTests : World
{
    [Fact]
    public void ACasterFacingAPlayerTradesPlacesWithIt()
    {
        Vec2 caster = T(P(1)).position, target = T(P(2)).position;
        Cast(1, "Swap Shot");
        Assert.Equal(target, T(P(1)).position);
        Assert.Equal(caster, T(P(2)).position);
        Assert.Contains(Log, l => l == "[Sound] teleport");
    }

    [Fact]
    public void AWallInBetweenOrFacingAwaySwapsNothing()
    {
        Vec2 caster = T(P(1)).position;
        UnityEngine.GameObject block = Make("wall", V(0, 1.5), typeof(DPhysicsRoundedRect));
        Cast(1, "Swap Shot");
        Assert.Equal(caster, T(P(1)).position);
        Updater.DestroyFix(block);
        Frames(1);
        P(1).playerInfo.isFacingRight = false;
        Cast(1, "Swap Shot");
        Assert.Equal(caster, T(P(1)).position);
    }

    [Fact]
    public void AHitOnThePlayerWithTheCastersOwnIdSwapsNothing()
    {
        Vec2 caster = T(P(1)).position;
        // Giving player 2 the id 1 makes the hit player look like the caster.
        P(2).playerInfo.playerId = 1;
        Cast(1, "Swap Shot");
        Assert.Equal(caster, T(P(1)).position);
    }
}
