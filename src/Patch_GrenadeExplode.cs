using System;
using BoplFixedMath;
using HarmonyLib;

namespace BoplGooSwap
{
    // Slime: a Slimeball that would detonate fizzles instead of exploding. This is a Prefix on
    // Detonate, pre-empting the explosion entirely; every other grenade is untouched.
    [HarmonyPatch(typeof(GrenadeExplode), "Detonate")]
    internal static class Patch_GrenadeExplode_Detonate
    {
        /// <summary>
        /// Returning false skips the game's Detonate for a Slimeball.
        /// </summary>
        private static bool Prefix(GrenadeExplode __instance)
        {
            Slimeball slime = __instance.GetComponent<Slimeball>();
            if (slime == null) return true;   // not a Slimeball: every other grenade untouched
            slime.Fizzle();
            return false;                     // no explosion
        }
    }

    // Any other grenade's detonation reports its position to the goo.
    [HarmonyPatch(typeof(GrenadeExplode), "Detonate")]
    internal static class Patch_GrenadeExplode_Detonate_Goo
    {
        private static void Prefix(GrenadeExplode __instance)
        {
            // A Slimeball fizzles instead, so it reports no explosion to the goo.
            if (__instance.GetComponent<Slimeball>() != null) return;
            FixTransform ft = __instance.GetComponent<FixTransform>();
            // A grenade without a FixTransform has no position to report and is skipped.
            if (ft != null) GooManager.OnExplosion(ft.position);
        }
    }

    // Mines report their detonation to the goo just like grenades.
    [HarmonyPatch(typeof(Mine), "Detonate")]
    internal static class Patch_Mine_Detonate_Goo
    {
        private static void Prefix(Mine __instance)
        {
            FixTransform ft = __instance.GetComponent<FixTransform>();
            if (ft != null) GooManager.OnExplosion(ft.position);
        }
    }

    // Mirror beam reflection runs ahead of the beam update, so the reflected bodies get their
    // own raycast and are treated as ordinary beams from then on.
    [HarmonyPatch(typeof(DetPhysics), "UpdateBeams")]
    internal static class Patch_DetPhysics_UpdateBeams
    {
        /// <summary>
        /// ___beamsThisFrame binds the game's private field by name. The ref lets the appended
        /// bodies count toward this frame's beams.
        /// </summary>
        private static void Prefix(DetPhysics __instance, ref int ___beamsThisFrame)
        {
            // Any exception is logged rather than thrown into the game's beam update.
            try { MirrorBeams.AddReflectedBeams(__instance, ref ___beamsThisFrame); }
            catch (Exception e) { Plugin.Log.LogError($"Mirror beam reflection failed: {e}"); }
        }
    }

    /// <summary>
    /// The argument list selects the RaycastBeam overload that takes a single int.
    /// </summary>
    [HarmonyPatch(typeof(DetPhysics), "RaycastBeam", new[] { typeof(int) })]
    internal static class Patch_DetPhysics_RaycastBeam
    {
        // The triple-underscore parameters are the game's private per-beam arrays, indexed by the
        // same ind. CutBeam writes into them directly.
        private static void Postfix(DetPhysics __instance, int ind,
            bool[] ___beamIsReflected, Fix[] ___beamReflectionDistance, FixTransform[] ___beamRaycastHitRRs)
        {
            try { MirrorBeams.CutBeam(__instance, ind, ___beamIsReflected, ___beamReflectionDistance, ___beamRaycastHitRRs); }
            catch (Exception e) { Plugin.Log.LogError($"Mirror beam cut failed: {e}"); }
        }
    }

    // The Slimeball handles its own collisions; everyone else takes the normal grenade
    // collision path.
    [HarmonyPatch(typeof(GrenadeExplode), "OnCollide")]
    internal static class Patch_GrenadeExplode_OnCollide
    {
        private static bool Prefix(GrenadeExplode __instance, CollisionInformation collision)
        {
            Slimeball slime = __instance.GetComponent<Slimeball>();
            if (slime == null) return true;
            // The grenade's own collision handling never runs for a Slimeball.
            slime.HandleCollision(collision);
            return false;
        }
    }

    // Make sure the new abilities are registered before any ability selection screen or
    // controller wakes up.
    [HarmonyPatch(typeof(AbilityGrid), "Awake")]
    internal static class Patch_AbilityGrid_Awake
    {
        /// <summary>
        /// Registration runs at every one of these entry points because any of them may wake first.
        /// </summary>
        private static void Prefix() => AbilityRegistry.EnsureRegistered();
    }

    [HarmonyPatch(typeof(SelectAbility), "Awake")]
    internal static class Patch_SelectAbility_Awake
    {
        private static void Prefix() => AbilityRegistry.EnsureRegistered();
    }

    [HarmonyPatch(typeof(MidGameAbilitySelect), "Awake")]
    internal static class Patch_MidGameAbilitySelect_Awake
    {
        private static void Prefix() => AbilityRegistry.EnsureRegistered();
    }

    [HarmonyPatch(typeof(SlimeController), "Awake")]
    internal static class Patch_SlimeController_Awake
    {
        private static void Prefix() => AbilityRegistry.EnsureRegistered();
    }
}
