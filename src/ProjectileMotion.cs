using System;
using BoplFixedMath;
using HarmonyLib;

namespace BoplGooSwap
{
    // Helpers that adjust fireballs that are already in flight.
    internal static class ProjectileMotion
    {
        // A fireball's velocity is set once at launch, so resizing its force afterwards has no
        // effect on its flight. Scale the stored velocity directly instead.
        public static void ScaleFireball(Fireball fireball, Fix factor)
        {
            // A missing field or a failed read or write is swallowed, and the fireball keeps the
            // velocity it had.
            try
            {
                var v = Traverse.Create(fireball).Field("velocity");
                // Only the stored velocity changes. A factor of 0.5 halves the speed, and any
                // positive factor keeps the heading.
                v.SetValue(v.GetValue<Vec2>() * factor);
            }
            catch (Exception) { }
        }

        // Flipping a fireball's direction alone leaves its velocity unchanged, so reverse the
        // velocity as well.
        //
        // Guarded to fireballs still headed TOWARD the given point; fireballs already moving
        // away from it are left alone, and false is returned.
        public static bool ReverseFireball(Fireball fireball, Vec2 toCenter)
        {
            try
            {
                var v = Traverse.Create(fireball).Field("velocity");
                Vec2 velocity = v.GetValue<Vec2>();
                // A positive dot product means the fireball still has some motion toward the
                // point. After one reversal it turns negative, so calling this again leaves the
                // fireball alone.
                if (Vec2.Dot(velocity, toCenter) > Fix.Zero)
                {
                    v.SetValue(-velocity);
                    var d = Traverse.Create(fireball).Field("direction");
                    d.SetValue(-d.GetValue<Vec2>());
                    return true;
                }
            }
            catch (Exception) { }
            return false;
        }
    }
}
