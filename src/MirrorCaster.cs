/*
 * Awake finds the InstantAbility on the same object and subscribes OnCast to its enter event. Each
 * cast checks that the caster's slime controller still exists, asks MirrorManager for a field on
 * that player, plays a sound, and logs any exception instead of throwing.
 */
using UnityEngine;

namespace BoplGooSwap
{
    // Casts a mirror field around the caster. The field lasts
    // Tuning.MirrorDuration before it is removed.
    internal sealed class MirrorCaster : MonoBehaviour
    {
        private InstantAbility _instant;

        private void Awake()
        {
            _instant = GetComponent<InstantAbility>();
            if (_instant == null)
            {
                Plugin.Log.LogError("MirrorCaster is missing its InstantAbility.");
                return;
            }
            // The event is created when absent so the listener always has something to attach to.
            if (_instant.funcOnEnter == null) _instant.funcOnEnter = new UnityEngine.Events.UnityEvent();
            _instant.funcOnEnter.AddListener(OnCast);
        }

        private void OnCast()
        {
            try
            {
                _instant.ignoreNextCooldown = false;
                PlayerInfo info = _instant.playerInfo;
                if (info.slimeController == null || info.slimeController.IsDestroyed) return;

                // Adding a field replaces any field this player already owns.
                MirrorManager.AddField(info.playerId);
                Sfx.Play("transform2");
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError($"Mirror cast failed: {e}");
            }
        }
    }
}
