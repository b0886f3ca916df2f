using BoplFixedMath;
using UnityEngine;

namespace BoplGooSwap
{
    // Casts the swap shot: a shot from the caster the way it faces. The first player it hits
    // trades places with the caster.
    internal sealed class SwapShotCaster : MonoBehaviour
    {
        private InstantAbility _instant;
        // Layer mask for the shot, resolved on first use.
        private static int _mask = int.MinValue;

        private void Awake()
        {
            _instant = GetComponent<InstantAbility>();
            if (_instant == null)
            {
                Plugin.Log.LogError("SwapShotCaster is missing its InstantAbility.");
                return;
            }
            if (_instant.funcOnEnter == null) _instant.funcOnEnter = new UnityEngine.Events.UnityEvent();
            _instant.funcOnEnter.AddListener(OnCast);
        }

        private void OnCast()
        {
            try
            {
                PlayerInfo info = _instant.playerInfo;
                if (info.slimeController == null || info.slimeController.IsDestroyed) return;
                if (_mask == int.MinValue) _mask = LayerMask.GetMask("wall", "Player");

                FixTransform caster = info.slimeController.GetComponent<FixTransform>();
                Vec2 direction = new Vec2(info.isFacingRight ? Fix.One : -Fix.One, Fix.Zero);
                // The ray starts inside the caster, so the first thing it meets is beyond it. A
                // wall first, or nothing in range, swaps nothing.
                RaycastInformation hit = DetPhysics.Get().RaycastToClosest(caster.position, direction, Tuning.SwapRange, _mask);
                if (!hit.HitSomething() || hit.pp.fixTrans == null || hit.pp.fixTrans.IsDestroyed) return;
                IPlayerIdHolder target = hit.pp.fixTrans.GetComponent<IPlayerIdHolder>();
                // The caster is never its own target.
                if (target == null || target.GetPlayerId() == info.playerId) return;

                Vec2 from = caster.position;
                caster.position = hit.pp.fixTrans.position;
                hit.pp.fixTrans.position = from;
                Sfx.Play("teleport");
            }
            catch (System.Exception e)
            {
                // Errors are logged here rather than thrown back into the ability event.
                Plugin.Log.LogError($"Swap Shot cast failed: {e}");
            }
        }
    }
}
