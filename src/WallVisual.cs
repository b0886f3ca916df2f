using System;
using BoplFixedMath;
using UnityEngine;

namespace BoplGooSwap
{
    // The plank drawn over the wall. The plank is sized from the rectangle's shape bounds
    // (shape.CalcExtents() plus its radius), not from the prefab's original sprites, which are
    // hidden.
    internal sealed class WallVisual : MonoBehaviour
    {
        private DPhysicsRoundedRect _shape;
        private FixTransform _fixTrans;
        private GameObject _slab;
        private SpriteRenderer _renderer;

        private void Awake()
        {
            // The shape and transform are read from the wall object itself, which the slab then
            // follows.
            _shape = GetComponent<DPhysicsRoundedRect>();
            _fixTrans = GetComponent<FixTransform>();

            _slab = new GameObject("Wall");
            _renderer = _slab.AddComponent<SpriteRenderer>();
            _renderer.sprite = IconFactory.WallSprite();
            _renderer.color = new Color(0.45f, 0.9f, 0.35f, 0.95f);   // default; SetOwner overrides

            // Hide the prefab's own sprites, leaving just the slab.
            foreach (var sr in GetComponentsInChildren<SpriteRenderer>(true)) sr.enabled = false;
        }

        // Tints the slab in the owner's colour and sorts it under the given renderer.
        public void SetOwner(int playerId, SpriteRenderer sortLike)
        {
            // Does nothing when no slab renderer exists.
            if (_renderer == null) return;
            Color c = PlayerTint.Get(playerId);
            c.a = 0.95f;
            _renderer.color = c;
            if (sortLike != null)
            {
                _renderer.sortingLayerID = sortLike.sortingLayerID;
                // One step below the platform's order, so the slab draws behind it.
                _renderer.sortingOrder = sortLike.sortingOrder - 1;
            }
        }

        private void OnDestroy()
        {
            // The slab is a separate root object, not a child, so it has to be destroyed alongside
            // this one.
            if (_slab != null) Destroy(_slab);
        }

        // LateUpdate, so the slab follows the physics position after this frame's updates.
        private void LateUpdate()
        {
            if (_slab == null) return;
            try
            {
                // Before the shape is initialised, or once it is destroyed, the slab is hidden
                // instead of drawn from stale data.
                if (_shape == null || _shape.IsDestroyed || !_shape.initHasBeenCalled)
                {
                    _slab.SetActive(false);
                    return;
                }
                Vec2 halfExtents = _shape.CalcExtents();   // in the rectangle's local frame
                // The outer bound is the extents plus the corner radius on each side. Example:
                // half extents (1.5, 0.2) with radius 0.1 give a 3.2 × 0.6 slab.
                float halfW = (float)halfExtents.x + (float)_shape.radius;
                float halfH = (float)halfExtents.y + (float)_shape.radius;
                // The drawn center is the position plus the offset rotated by the transform's
                // right vector.
                Vec2 center = _fixTrans.position + Vec2.ComplexMul(_fixTrans.right, _fixTrans.offset);
                _slab.SetActive(true);
                _slab.transform.SetPositionAndRotation(
                    new Vector3((float)center.x, (float)center.y, 0f),
                    Quaternion.Euler(0f, 0f, (float)_fixTrans.rotation * Mathf.Rad2Deg));
                // Dividing the height by 6 offsets the sprite's aspect. Example: 3.2 × 0.6 gives a
                // localScale of (3.2, 0.2).
                _slab.transform.localScale = new Vector3(halfW * 2f, halfH * 2f / 6f, 1f);   // sprite is ~6:1
            }
            catch (Exception) { _slab.SetActive(false); }   // hide, try next frame
        }
    }
}
