/*
 * Loads the mod. It keeps the logger, binds a debug setting, applies each Harmony patch class on
 * its own and registers the abilities. It also hooks scene loading so that every new scene clears
 * the goo, mirror and wall state and registers the abilities again. The hook is removed when the
 * plugin object is destroyed.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BoplGooSwap
{
    [BepInPlugin("com.belranor.boplgooswap", "Grapple Goo, Swap Shot, Mirror and Wall", "0.4.1")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Shared logger for the patch classes; it stays null until Awake assigns it.
        /// </summary>
        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> DumpAbilityList;

        private void Awake()
        {
            Log = Logger;
            // Defaults to true, so the dump is on until the config file turns it off.
            DumpAbilityList = Config.Bind("Debug", "DumpAbilityList", true,
                "Write every ability the game registers (and the components on its prefab) to the BepInEx log. " +
                "Handy for modders; harmless to leave on.");
            // Patching happens before the scene hook and the first registration.
            ApplyPatches();

            // Reset per-round state on every scene load, and register the abilities right away.
            // EnsureRegistered is idempotent.
            SceneManager.sceneLoaded += OnSceneLoaded;
            AbilityRegistry.EnsureRegistered();

            Log.LogInfo("Plugin com.belranor.boplgooswap v0.4.1 is loaded!");
        }

        /// <summary>
        /// The handler is static, so without this it would keep firing after the plugin is gone.
        /// </summary>
        private void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }

        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            GooManager.ResetAll();      // a new scene starts without goo
            MirrorManager.ResetAll();   // fields belong to the round that dropped them
            WallManager.ResetAll();
            // Late-loaded scenes may carry their own copies of the ability components.
            AbilityRegistry.EnsureRegistered();
        }

        private static void ApplyPatches()
        {
            var harmony = new Harmony("com.belranor.boplgooswap");
            var patchTypes = new[]
            {
                typeof(Patch_PlayerPhysics_Move),
                typeof(Patch_PlayerPhysics_MachoMove),
                typeof(Patch_GrenadeExplode_Detonate),
                typeof(Patch_GrenadeExplode_OnCollide),
                typeof(Patch_GrenadeExplode_Detonate_Goo),
                typeof(Patch_Mine_Detonate_Goo),
                typeof(Patch_DetPhysics_UpdateBeams),
                typeof(Patch_DetPhysics_RaycastBeam),
                typeof(Patch_Spike_CastSpike),
                typeof(Patch_AbilityGrid_Awake),
                typeof(Patch_AbilityGrid_Scroll),
                typeof(Patch_SelectAbility_Awake),
                typeof(Patch_MidGameAbilitySelect_Awake),
                typeof(Patch_SlimeController_Awake),
            };
            // Each class is patched inside its own try, so a failing target only logs an error and
            // the remaining classes are still applied.
            foreach (var type in patchTypes)
            {
                try { harmony.CreateClassProcessor(type).Patch(); }
                catch (System.Exception e) { Log.LogError($"Failed to apply patch {type.Name}: {e}"); }
            }
        }
    }
}
