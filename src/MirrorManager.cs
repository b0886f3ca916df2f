using System.Collections.Generic;
using UnityEngine;

namespace BoplGooSwap
{
    internal sealed class MirrorFieldState
    {
        public int OwnerId;
        public Vec2 Center;
        // Radius this frame, already scaled with the player.
        public BoplFixedMath.Fix Radius;
        public BoplFixedMath.Fix TimeLeft;
        public Color Tint;

        public GameObject Visual;
        public SpriteRenderer VisualRenderer;
    }

    // The mirror fields. Each field follows its caster, is drawn as a tinted
    // sprite over its zone and fades out at the end of its time.
    //
    // Every projectile that crosses the zone while heading inward is sent
    // back where it came from (ProjectileMotion.ReverseFireball for
    // fireballs, a plain velocity flip for everything else), and so is every
    // airborne enemy player moving toward the caster.
    internal sealed class MirrorManager : MonoUpdatable
    {
        public static readonly List<MirrorFieldState> Fields = new List<MirrorFieldState>();

        private const float FadeSeconds = 0.4f;

        private static readonly PhysicsParent[] Buffer = new PhysicsParent[128];
        // out/ref array, so it cannot be a readonly static field.
        private static PhysicsParent[] _bufferRef = Buffer;
        private static readonly HashSet<int> Reflected = new HashSet<int>();

        private static MirrorManager _instance;
        // Layer mask for the circle cast, resolved on first use.
        private static int _mask = int.MinValue;

        public static void AddField(int ownerId)
        {
            EnsureInstance();
            // Any earlier field of the same owner is removed first, so each player has at most one
            // and a recast restarts its time.
            for (int i = Fields.Count - 1; i >= 0; i--)
            {
                if (Fields[i].OwnerId == ownerId) RemoveAt(i);
            }

            Player player = PlayerHandler.Get().GetPlayer(ownerId);
            if (player == null) return;

            // The tint is the owner's color blended 35% toward white.
            var field = new MirrorFieldState
            {
                OwnerId = ownerId,
                Center = player.Position,
                Radius = Tuning.MirrorRadius * player.Scale,
                TimeLeft = Tuning.MirrorDuration,
                Tint = Color.Lerp(PlayerTint.Get(ownerId), Color.white, 0.35f)
            };
            CreateVisual(field);
            Fields.Add(field);
        }

        // The manager object is created between the updater's prefab
        // registration calls, as the game does for its own updatables.
        private static void EnsureInstance()
        {
            // IsDestroyed covers a manager whose object was destroyed while the reference is still
            // set.
            if (_instance != null && !_instance.IsDestroyed) return;

            Updater.BeginRegisterPrefab();
            _instance = new GameObject("BoplGooSwap.MirrorManager").AddComponent<MirrorManager>();
            Updater.EndRegisterPrefab();
        }

        public static void ResetAll()
        {
            for (int i = Fields.Count - 1; i >= 0; i--) DestroyVisual(Fields[i]);
            Fields.Clear();
            // Clearing the reference makes the next AddField create a new manager.
            _instance = null;
        }

        private static void RemoveAt(int index)
        {
            DestroyVisual(Fields[index]);
            Fields.RemoveAt(index);
        }

        private void Awake()
        {
            Updater.RegisterUpdatable(this);
        }

        public override void Init() { }

        public override void OnDestroyUpdatable()
        {
            // Only the current instance clears the fields, so a replaced manager cannot wipe a
            // newer one's state.
            if (_instance == this) ResetAll();
        }

        public override void UpdateSim(BoplFixedMath.Fix simDeltaTime)
        {
            // Freeze with the rest of the simulation when time is stopped.
            if (GameTime.IsTimeStopped()) return;

            // A projectile can straddle two fields; reflect it once only.
            Reflected.Clear();
            // Backward, because fields are removed inside the loop.
            for (int i = Fields.Count - 1; i >= 0; i--)
            {
                MirrorFieldState f = Fields[i];
                Player player = PlayerHandler.Get().GetPlayer(f.OwnerId);
                if (player == null || !player.IsAlive) { RemoveAt(i); continue; }

                // Center and radius are updated before the cast so reflection uses this tick's
                // position and size.
                f.Center = player.Position;
                // Track the caster's size.
                f.Radius = Tuning.MirrorRadius * player.Scale;
                f.TimeLeft -= simDeltaTime;
                // A field whose time runs out is removed before it reflects anything this tick.
                if (f.TimeLeft <= BoplFixedMath.Fix.Zero) { RemoveAt(i); continue; }

                ReflectObjects(f);
            }
        }

        private static void ReflectObjects(MirrorFieldState f)
        {
            // int.MinValue marks the mask as not yet resolved.
            if (_mask == int.MinValue)
                _mask = LayerMask.GetMask("Projectile", "item", "weapon", "spell",
                                          "orb", "Ability", "Player")
                      | (1 << Constants.itemLayer);

            int hits = DetPhysics.Get().CircleCastAll(f.Center, f.Radius, _mask, ref _bufferRef);

            for (int i = 0; i < hits; i++)
            {
                PhysicsParent parent = _bufferRef[i];
                FixTransform ft = parent.fixTrans;
                if (ft == null || ft.IsDestroyed) continue;

                // Marked only once reflected, so a field that skips an object leaves it to the next.
                if (Reflected.Contains(parent.instanceId)) continue;

                Vec2 toCenter = f.Center - ft.position;

                // Black holes are left alone.
                if (ft.GetComponent<BlackHole>() != null) continue;

                var player = ft.GetComponent<PlayerBody>();
                if (player != null)
                {
                    if (ReflectPlayer(f, ft, player, toCenter)) Reflected.Add(parent.instanceId);
                    continue;
                }

                var body = ft.GetComponent<BoplBody>();
                if (body != null && body.IsBeingHeld()) continue;

                // A fireball carries its own velocity, so it is reversed
                // through ProjectileMotion.ReverseFireball.
                var fireball = ft.GetComponent<Fireball>();
                if (fireball != null)
                {
                    if (ProjectileMotion.ReverseFireball(fireball, toCenter)) Reflected.Add(parent.instanceId);
                    continue;
                }

                // Everything else with a collider just gets its velocity
                // flipped while it is still heading in.
                IPhysicsCollider collider = parent.monobehaviourCollider;
                if (collider == null || collider.IsDestroyed || !collider.initHasBeenCalled) continue;

                Vec2 vel = collider.velocity;
                // Only objects still heading toward the center are flipped; once reversed they
                // move outward, so the next tick leaves them alone instead of flipping them back.
                if (Vec2.Dot(vel, toCenter) <= BoplFixedMath.Fix.Zero) continue;
                collider.velocity = -vel;
                Reflected.Add(parent.instanceId);
            }
        }

        // Turn an enemy back the way they came. The caster and grounded
        // players are left alone. Both velocity terms are reversed, and only
        // while the player is moving toward the field's center.
        private static bool ReflectPlayer(MirrorFieldState f, FixTransform ft, PlayerBody playerBody, Vec2 toCenter)
        {
            var idHolder = ft.GetComponent<IPlayerIdHolder>();
            // The field's owner is never reflected by their own field.
            if (idHolder != null && idHolder.GetPlayerId() == f.OwnerId) return false;

            var physics = ft.GetComponent<PlayerPhysics>();
            if (physics != null && physics.IsGrounded()) return false;

            Vec2 self = playerBody.selfImposedVelocity;
            Vec2 external = playerBody.externalVelocity;
            // The summed velocity decides, so the player is turned back only while closing in;
            // after the flip both terms point away.
            if (Vec2.Dot(self + external, toCenter) <= BoplFixedMath.Fix.Zero) return false;
            playerBody.selfImposedVelocity = -self;
            playerBody.externalVelocity = -external;
            return true;
        }

        // --- Visual ----------------------------------------------------
        private static void CreateVisual(MirrorFieldState f)
        {
            var go = new GameObject("MirrorField");
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = IconFactory.MirrorField();
            sr.sortingOrder = 300;

            f.Visual = go;
            f.VisualRenderer = sr;
            PlaceVisual(f);
        }

        private static void DestroyVisual(MirrorFieldState f)
        {
            if (f.Visual != null) Object.Destroy(f.Visual);
            f.Visual = null;
            f.VisualRenderer = null;
        }

        private static void PlaceVisual(MirrorFieldState f)
        {
            if (f.Visual == null) return;

            // The field sprite is one world unit wide, so scaling by the diameter makes it cover
            // exactly the zone.
            float diameter = (float)f.Radius * 2f;

            Transform t = f.Visual.transform;
            t.position = new Vector3((float)f.Center.x, (float)f.Center.y, -0.5f);
            t.localScale = new Vector3(diameter, diameter, 1f);

            // Alpha stays full until the last 0.4 seconds: with 0.2 left it is 0.5.
            float alpha = Mathf.Clamp01((float)f.TimeLeft / FadeSeconds);
            // A slow shimmer so the field reads as a surface rather than a
            // fixed decal.
            float shimmer = 0.85f + 0.15f * Mathf.Sin(Time.time * 7f);
            Color c = f.Tint;
            c.a = alpha * shimmer;
            f.VisualRenderer.color = c;
        }

        private void LateUpdate()
        {
            // Visuals follow every rendered frame here, apart from the simulation tick.
            for (int i = 0; i < Fields.Count; i++) PlaceVisual(Fields[i]);
        }
    }
}
