/*
 * Checks the Mirror ability: a cast puts a round field around the caster that turns back
 * projectiles, airborne enemies and beams moving into it, while outward movers, black holes, held
 * items and grounded players are left alone. Body makes a test projectile without gravity and with
 * a set horizontal speed. Further tests cover two fields acting independently, a recast replacing
 * the caster's field, and a field fading and going when its time ends or its caster dies.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace BoplGooSwap.Tests;

public class MirrorTests : World
{
    /// <summary>
    /// Gravity is zeroed so only the field can change the velocity; extra adds components such as
    /// BlackHole.
    /// </summary>
    private static BoplBody Body(double x, double y, double vx, params System.Type[] extra)
    {
        GameObject go = Make("Projectile", V(x, y), new[] { typeof(DPhysicsCircle), typeof(BoplBody) }.Concat(extra).ToArray());
        BoplBody body = go.GetComponent<BoplBody>();
        body.gravityScale = Fix.Zero;
        body.velocity = V(vx, 0);
        return body;
    }

    [Fact]
    public void AGrenadeAndAFireballThrownAtTheCasterComeBack()
    {
        Cast(1, "Mirror");
        MirrorFieldState field = Assert.Single(MirrorManager.Fields);
        Assert.Equal(Tuning.MirrorRadius, field.Radius);
        Assert.Contains(Log, l => l == "[Sound] transform2");
        // The grenade's gravity is zeroed right after the cast so only the field bends its path.
        Cast(2, "Grenade", -1, 0);
        BoplBody grenade = Live<Grenade>().Single().GetComponent<BoplBody>();
        grenade.gravityScale = Fix.Zero;
        Fireball fireball = Make("Projectile", V(1, 3), typeof(DPhysicsCircle), typeof(Fireball)).GetComponent<Fireball>();
        fireball.Launch(V(-6, 0));
        Frames(40);
        // After 40 frames the grenade is moving right again and both objects are back on the right
        // side.
        Assert.True(grenade.velocity.x > Fix.Zero);
        Assert.True(T(grenade).position.x > F(-0.5));
        Assert.True(T(fireball).position.x > F(0));
    }

    [Fact]
    public void AnAirborneEnemyMovingInIsTurnedBackButAGroundedOneIsNot()
    {
        Cast(1, "Mirror");
        PlayerBody enemy = P(2).GetComponent<PlayerBody>();
        // At y 3.5 player 2 is airborne inside the field and moving left; one frame turns its
        // external velocity positive and flips its self-imposed velocity from -2 to 2.
        T(P(2)).position = V(-1, 3.5);
        P(2).GetComponent<PlayerPhysics>().Launch(V(-6, 0));
        enemy.selfImposedVelocity = V(-2, 0);
        Frames(1);
        Assert.True(enemy.externalVelocity.x > Fix.Zero);
        Assert.Equal(F(2), enemy.selfImposedVelocity.x);
        // At y 1.5 player 2 lands within 10 frames, and a grounded player's inward -5 is kept.
        T(P(2)).position = V(-1, 1.5);
        Frames(10);
        Assert.True(P(2).GetComponent<PlayerPhysics>().IsGrounded());
        enemy.externalVelocity = V(-5, 0);
        Frames(1);
        Assert.Equal(F(-5), enemy.externalVelocity.x);
    }

    [Fact]
    public void WhatOneFieldSkipsAnotherFieldStillReflects()
    {
        Cast(1, "Mirror");
        // Player 2 casts its own field from inside player 1's; its own field skips it, but player
        // 1's still turns it back, and the ball at x -2 goes from -5 to 5.
        T(P(2)).position = V(-1, 3.5);
        Cast(2, "Mirror");
        P(2).GetComponent<PlayerPhysics>().Launch(V(-6, 0));
        BoplBody ball = Body(-2, 2.5, -5);
        Frames(1);
        Assert.True(P(2).GetComponent<PlayerBody>().externalVelocity.x > Fix.Zero);
        Assert.Equal(F(5), ball.velocity.x);
    }

    [Fact]
    public void ObjectsMovingOutBlackHolesAndHeldItemsAreLeftAlone()
    {
        Cast(1, "Mirror");
        // One body moves away from the field, one carries BlackHole, and one is marked as held;
        // each keeps its velocity.
        BoplBody outward = Body(-2, 2.8, 5), hole = Body(-1.5, 2.8, -5, typeof(BlackHole)), held = Body(-4, 2.8, 5);
        held.isBeingHeld = true;
        Frames(1);
        Assert.Equal(F(5), outward.velocity.x);
        Assert.Equal(F(-5), hole.velocity.x);
        Assert.Equal(F(5), held.velocity.x);
    }

    [Fact]
    public void ABeamEnteringTheFieldIsCutAtItsEdgeAndReflected()
    {
        Cast(1, "Mirror");
        DetPhysics.Get().AddBeam(5, V(10, 3.2), V(-1, 0));
        Frames(1);
        DetPhysics.BeamBody[] beams = DetPhysics.Get().beamBodies;
        // The formula takes the field as a circle of radius 2.5 centred at x -3, 1.7 below the
        // beam: entry = -3 + sqrt(6.25 - 2.89) ≈ -1.17, so the beam from x 10 is cut to about
        // 11.17.
        double entry = -3 + System.Math.Sqrt(2.5 * 2.5 - 1.7 * 1.7);
        AssertNear(10 - entry, D(beams[0].distance), 0.01);
        // For source beam 5 the reflected beam's id is 1000000 + 40 + 1 = 1000041; it starts at
        // the entry point heading right and up.
        Assert.Equal(1000000 + 5 * 8 + 1, beams[1].id);
        AssertNear(entry, D(beams[1].position.x), 0.1);
        Assert.True(beams[1].direction.x > Fix.Zero && beams[1].direction.y > Fix.Zero);
    }

    [Fact]
    public void ABeamThatHitsSomethingNearerIsLeftAsItWas()
    {
        Cast(1, "Mirror");
        // At y 1.5 the beam stops 6.5 from its start, before the field, so no reflected beam is
        // added and slot 1 keeps id 0.
        DetPhysics.Get().AddBeam(5, V(10, 1.5), V(-1, 0));
        Frames(1);
        AssertNear(6.5, D(DetPhysics.Get().beamBodies[0].distance), 0.01);
        Assert.Equal(0, DetPhysics.Get().beamBodies[1].id);
    }

    [Fact]
    public void ARecastReplacesTheCastersField()
    {
        Cast(1, "Mirror");
        Frames(30);
        Cast(1, "Mirror");
        Frames(1);
        // Only one frame has passed since the recast, so the time left is MirrorDuration minus
        // 1/60 s: the timer restarted and one field and one visual remain.
        AssertNear(D(Tuning.MirrorDuration) - 1.0 / 60, D(Assert.Single(MirrorManager.Fields).TimeLeft), 0.001);
        Assert.Single(Active("MirrorField"));
    }

    [Fact]
    public void AFieldFadesAndGoesWhenItsTimeRunsOutOrTheCasterDies()
    {
        Cast(1, "Mirror");
        // After 170 frames the field is fading, alpha at most 0.45, and 12 frames later it is
        // gone.
        Frames(170);
        Assert.InRange(Assert.Single(MirrorManager.Fields).VisualRenderer.color.a, 0f, 0.45f);
        Frames(12);
        Assert.Empty(MirrorManager.Fields);
        Cast(2, "Mirror");
        // Destroying the caster removes its field and its MirrorField object within two frames.
        Updater.DestroyFix(P(2).gameObject);
        Frames(2);
        Assert.Empty(MirrorManager.Fields);
        Assert.Empty(Active("MirrorField"));
    }
}
