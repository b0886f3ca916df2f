using System;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;

namespace BoplGooSwap
{
    // The Wall: when a spike cast comes from an object tagged with WallMarker and the player is
    // standing on a platform, a plan is built for a wall on that platform, a set distance ahead
    // of the player in the direction they face. Untagged casts run untouched.
    [HarmonyPatch(typeof(Spike), "CastSpike")]
    internal static class Patch_Spike_CastSpike
    {
        /// <summary>
        /// __state is Harmony's per-call slot for the plan. Null means there is no plan.
        /// </summary>
        private static void Prefix(Spike __instance, PlayerBody ___body,
            PlayerPhysics ___playerPhysics, PlayerInfo ___playerInfo,
            out WallPlan __state)
        {
            __state = null;   // plain spikes (and anything unhandled) cast untouched
            try
            {
                // Only casts from an object carrying WallMarker build a plan.
                if (__instance.GetComponent<WallMarker>() == null) return;
                // The platform is read here, at the cast.
                StickyRoundedRectangle ground = ___playerPhysics.getAttachedGround();
                // With no platform, or a destroyed or inactive one, no plan is built.
                if (ground == null || ground.IsDestroyed || !ground.ThisGameObject().activeInHierarchy) return;
                // The ±1 sign flips the offset along the body's right vector. Example:
                // WallDistance 2 while facing left aims 2 units toward -right.
                Fix facing = ___playerInfo.isFacingRight ? Fix.One : -Fix.One;
                // The closest point on the platform, ahead of the player.
                Vec2 surface = ground.GetClosestPoint(___body.position + ___body.right * facing * Tuning.WallDistance);
                // The normal is taken at the same surface point the wall will stand on.
                __state = new WallPlan { Ground = ground, Surface = surface,
                    Normal = ground.currentNormal(surface), OwnerId = ___playerInfo.playerId };
            }
            catch (Exception e) { Plugin.Log.LogError($"Wall placement failed: {e}"); }
        }

        // The plan, when the Prefix built one, is placed after the game's own cast.
        private static void Postfix(WallPlan __state)
        {
            if (__state == null) return;
            try { WallManager.Place(__state); }
            catch (Exception e) { Plugin.Log.LogError($"Wall placement failed: {e}"); }
        }
    }
}
