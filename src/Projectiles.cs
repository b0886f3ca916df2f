using System;
using BoplFixedMath;
using UnityEngine;

namespace BoplGooSwap;

/// <summary>
/// The thrown slimeball. It takes the thrower's colour, drops a trail of slime as it flies, carries a shine
/// sprite along with it, and on hitting a wall leaves a goo patch there with a splash of drops; in water it
/// simply disappears.
/// </summary>
internal sealed class Slimeball : UnityEngine.MonoBehaviour
{
    private Item _item;
    private IPhysicsCollider _hitbox;
    private UnityEngine.SpriteRenderer _renderer;
    private bool _done;

    /// <summary>Set once the renderer has been given the thrower's colour.</summary>
    private bool _tinted;

    /// <summary>
    /// int.MinValue means not yet looked up. The layers are shared by all balls and read on the
    /// first Awake.
    /// </summary>
    private static int _wallLayer = int.MinValue;
    private static int _waterLayer = int.MinValue;

    /// <summary>A separate shine sprite drawn just above the ball, following its position and size.</summary>
    private UnityEngine.GameObject _shine;
    private UnityEngine.Vector3 _lastDropPos;

    private void Awake()
    {
        if (_wallLayer == int.MinValue)
        {
            _wallLayer = UnityEngine.LayerMask.NameToLayer("wall");
            _waterLayer = UnityEngine.LayerMask.NameToLayer("Water");
        }

        _item = GetComponent<Item>();
        _hitbox = GetComponent<IPhysicsCollider>();
        _renderer = GetComponent<UnityEngine.SpriteRenderer>();
        _lastDropPos = transform.position;

        if (_renderer != null && IconFactory.SlimeballShineSprite != null)
        {
            // Not parented to the ball; destroyed along with it in OnDestroy.
            _shine = new UnityEngine.GameObject("SlimeballShine");
            SpriteRenderer sr = _shine.AddComponent<SpriteRenderer>();
            sr.sprite = IconFactory.SlimeballShineSprite;
            sr.sharedMaterial = _renderer.sharedMaterial;
            sr.sortingLayerID = _renderer.sortingLayerID;
            // One step above the ball, so the shine draws over it.
            sr.sortingOrder = _renderer.sortingOrder + 1;
        }
    }

    private void OnDestroy()
    {
        if (_shine != null)
            UnityEngine.Object.Destroy(_shine);
    }

    private void Update()
    {
        // Tinted only once, then the drops reuse the renderer's colour.
        if (!_tinted && _item != null && _renderer != null)
        {
            _renderer.color = PlayerTint.Get(_item.OwnerId);
            _tinted = true;
        }

        // No drops after a splat or fizzle while destruction is pending.
        if (_done || _renderer == null) return;

        // Drops are spaced and sized by the ball's current size.
        float scale = Mathf.Abs(transform.lossyScale.x);

        // A drop spawns after every 0.4 × scale of travel. At scale 1.5 that is every 0.6 units.
        if ((transform.position - _lastDropPos).sqrMagnitude > 0.4f * 0.4f * scale * scale)
        {
            _lastDropPos = transform.position;
            SlimeDrop.Spawn(transform.position,
                new UnityEngine.Vector2(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(-0.4f, 0.3f)),
                0.45f * scale, 0.45f, _renderer.color, _renderer);
        }
    }

    /// <summary>
    /// Keeps the shine on the ball: shown only while the ball is drawn, at its position, unrotated, at the
    /// ball's absolute world size.
    /// </summary>
    private void LateUpdate()
    {
        if (_shine == null) return;
        bool active = _renderer != null && _renderer.enabled && gameObject.activeInHierarchy;
        _shine.SetActive(active);
        if (!active) return;

        UnityEngine.Vector3 s = transform.lossyScale;
        _shine.transform.SetPositionAndRotation(transform.position, UnityEngine.Quaternion.identity);
        _shine.transform.localScale = new UnityEngine.Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), 1f);
    }

    public void HandleCollision(CollisionInformation collision)
    {
        // Guards against a second hit before the destroy takes effect.
        if (_done)
            return;

        if (collision.layer == _wallLayer)
        {
            FixTransform fixTransform = collision.colliderPP.fixTrans;
            if (fixTransform == null || fixTransform.IsDestroyed)
                return;

            var platform = fixTransform.GetComponent<StickyRoundedRectangle>();
            // Only sticky platforms take goo. Other wall hits are ignored and the ball flies on.
            if (platform == null)
                return;

            Splat(platform);
        }
        else if (collision.layer == _waterLayer)
        {
            Fizzle();
        }
    }

    /// <summary>
    /// Adds the goo patch at the closest point on the platform, plays the landing sound, sprays drops away from
    /// the wall and removes the ball.
    /// </summary>
    private void Splat(StickyRoundedRectangle platform)
    {
        // Set first so later collisions this frame are ignored.
        _done = true;
        Vec2 wallPoint = platform.GetClosestPoint(_hitbox.position);
        // The patch grows with the ball's current scale.
        Fix radius = Tuning.GooRadius * _hitbox.Scale;
        UnityEngine.Color tint = PlayerTint.Get(_item.OwnerId);
        GooManager.AddPatch(_item.OwnerId, platform, wallPoint, radius, tint);
        Sfx.Play("slimeLand");

        Vec2 normal = platform.currentNormal(wallPoint);
        var fromWall = new UnityEngine.Vector2((float)normal.x, (float)normal.y);
        // Drops are sized by the ball's current size.
        float scale = Mathf.Abs(transform.lossyScale.x);
        // Nine drops spray along the wall normal, spread up to 5 either way along the surface.
        for (int i = 0; i < 9; i++)
        {
            var along = new UnityEngine.Vector2(-fromWall.y, fromWall.x) * UnityEngine.Random.Range(-5f, 5f);
            var velocity = fromWall * UnityEngine.Random.Range(3f, 9f) + along;
            SlimeDrop.Spawn((UnityEngine.Vector3)wallPoint, velocity,
                UnityEngine.Random.Range(0.2f, 0.45f) * scale, 0.6f, tint, _renderer);
        }

        Updater.DestroyFix(gameObject);
    }

    /// <summary>Removes the ball without leaving a patch.</summary>
    public void Fizzle()
    {
        if (_done)
            return;

        _done = true;
        Updater.DestroyFix(gameObject);
    }
}

/// <summary>
/// Tints the held slimeball shown while aiming the throw (the sprite under the ability's second child) with
/// the thrower's colour whenever the ability is enabled.
/// </summary>
internal sealed class ThrowDummyTint : UnityEngine.MonoBehaviour
{
    private void OnEnable()
    {
        try
        {
            Ability ability = GetComponent<Ability>();
            // Expects the held item at child index 1, the same index used when the prefab was
            // built.
            if (ability == null || transform.childCount < 2)
                return;

            PlayerInfo player = ability.GetPlayerInfo();
            var dummy = transform.GetChild(1);
            UnityEngine.SpriteRenderer heldSprite = dummy.GetComponentInChildren<UnityEngine.SpriteRenderer>(true);

            if (heldSprite != null)
            {
                heldSprite.color = PlayerTint.Get(player.playerId);
            }
        }
        catch (Exception) { }
    }
}
