using BoplFixedMath;
using HarmonyLib;

namespace BoplGooSwap
{
    // Scales both grounded and air control (Move / MachoMove) by `Speed`, so the penalty applies
    // both to moving along goo and to steering while launched. `Speed` is otherwise static during
    // a movement call, so it's safe to swap in a scaled value for the call and restore it after.
    [HarmonyPatch(typeof(PlayerPhysics), "Move")]
    internal static class Patch_PlayerPhysics_Move
    {
        private static void Prefix(PlayerPhysics __instance, out Fix __state)
        {
            __state = __instance.Speed;
            Fix factor = GooManager.SlowFactor(__instance);
            // A factor of 1 or more leaves Speed alone, so goo only ever slows. Example: Speed 10
            // with factor 0.4 runs this call at 4.
            if (factor < Fix.One) __instance.Speed = __state * factor;
        }
        /// <summary>
        /// Restoring from __state keeps the scaling from compounding from one call to the next.
        /// </summary>
        private static void Postfix(PlayerPhysics __instance, Fix __state) => __instance.Speed = __state;
    }

    /// <summary>
    /// This is the same swap as Move, applied to MachoMove.
    /// </summary>
    [HarmonyPatch(typeof(PlayerPhysics), "MachoMove")]
    internal static class Patch_PlayerPhysics_MachoMove
    {
        private static void Prefix(PlayerPhysics __instance, out Fix __state)
        {
            __state = __instance.Speed;
            Fix factor = GooManager.SlowFactor(__instance);
            if (factor < Fix.One) __instance.Speed = __state * factor;
        }
        private static void Postfix(PlayerPhysics __instance, Fix __state) => __instance.Speed = __state;
    }
}
