/*
 * Keeps goo patches stuck to platforms. It slows grounded players who stand on a patch, damps
 * projectiles that pass through one, and, when something explodes near a patch, launches goo drops
 * that land as new patches. All state lives in the static Patches and Shots lists, shared by every
 * call. AddPatch lazily creates one hidden updatable instance. Its UpdateSim prunes dead patches,
 * drags projectiles and advances shots, while LateUpdate only moves sprites. Landed shots go back
 * through AddPatch, so the patch cap also covers them, and ResetAll empties both lists and forgets
 * the instance.
 */
using BoplFixedMath;
using UnityEngine;

namespace BoplGooSwap
{
    // Owns the grounded goo puddles, the projectile drag field, and the
    // explosion-driven goo spray.
    internal sealed class GooManager : MonoUpdatable
    {
        /// <summary>
        /// Patches are appended and evicted from index 0, so once 60 exist each new patch removes
        /// the oldest one.
        /// </summary>
        private const int MaxPatches = 60;

        /// <summary>
        /// Set lazily by EnsureInstance and cleared by ResetAll, so the next AddPatch after a reset
        /// builds a fresh instance.
        /// </summary>
        private static GooManager _instance;

        private static readonly System.Collections.Generic.List<GooPatch> Patches =
            new System.Collections.Generic.List<GooPatch>();
        /// <summary>
        /// Hits are read through _dragBufferRef, not this array, because the cast takes the
        /// reference by ref.
        /// </summary>
        private static readonly PhysicsParent[] DragBuffer = new PhysicsParent[64];
        /// <summary>
        /// Instance ids already slowed in the current tick; UpdateSim empties it before walking the
        /// patches.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<int> _alreadyDragged =
            new System.Collections.Generic.HashSet<int>();
        private static PhysicsParent[] _dragBufferRef = DragBuffer;
        /// <summary>
        /// int.MinValue means the mask has not been built yet; DragProjectiles fills it on first
        /// use.
        /// </summary>
        private static int _dragMask = int.MinValue;

        // Directions one exploding glob sprays to stick on surroundings.
        private static readonly Vec2[] SprayDirections = new Vec2[]
        {
            new Vec2(Fix.One, Fix.Zero), new Vec2(-Fix.One, Fix.Zero),
            new Vec2(Fix.Zero, Fix.One), new Vec2(Fix.Zero, -Fix.One),
            new Vec2((Fix)0.7071f, (Fix)0.7071f), new Vec2((Fix)(-0.7071f), (Fix)0.7071f),
            new Vec2((Fix)0.7071f, (Fix)(-0.7071f)), new Vec2((Fix)(-0.7071f), (Fix)(-0.7071f)),
        };

        /// <summary>
        /// Drops in flight from explosions; each becomes a patch when its Remaining time runs out.
        /// </summary>
        private static readonly System.Collections.Generic.List<GooShot> Shots =
            new System.Collections.Generic.List<GooShot>();

        // ---- patch registry ------------------------------------------------

        public static void AddPatch(int ownerId, StickyRoundedRectangle platform, Vec2 worldPoint,
                                    Fix radius, UnityEngine.Color tint)
        {
            // The loop is a while, not an if, so the list is brought back under the cap whatever
            // its size.
            EnsureInstance();
            while (Patches.Count >= MaxPatches)
            {
                RemoveAt(0);
            }
            // LocalPos is kept in the platform's frame, so WorldPoint follows the platform as it
            // moves or rotates.
            GooPatch patch = new GooPatch
            {
                OwnerId = ownerId,
                Platform = platform,
                LocalPos = platform.LocalPlayerPosFromPos(worldPoint, Fix.Zero),
                Radius = radius,
                Tint = tint,
            };
            CreateVisual(patch);
            Patches.Add(patch);
        }

        // ---- geometry queries ----------------------------------------------

        public static Fix SlowFactor(PlayerPhysics physics)
        {
            // One means no slowdown: it is returned when there are no patches, no physics or the
            // player is airborne.
            if (Patches.Count == 0 || physics == null || !physics.IsGrounded())
                return Fix.One;

            StickyRoundedRectangle platform = physics.getAttachedGround();
            PlayerBody body = physics.GetPlayerBody();
            if (platform == null || platform.IsDestroyed || body == null)
                return Fix.One;

            // Patches are tested against the platform point nearest the body, not against the body
            // centre.
            Vec2 contact = platform.GetClosestPoint(body.position);
            Fix factor = Fix.One;
            for (int i = 0; i < Patches.Count; i++)
            {
                GooPatch p = Patches[i];
                if (p.Platform != platform)
                    continue;
                // Fix.Min keeps the factor from stacking: standing in two overlapping patches
                // gives the same factor as standing in one.
                if (Vec2.SqrMagnitude(p.WorldPoint() - contact) <= p.Radius * p.Radius)
                    factor = Fix.Min(factor, Tuning.GooSlowMultiplier);
            }
            return factor;
        }

        // ---- updatable lifecycle ---------------------------------------------

        private static void EnsureInstance()
        {
            if (_instance != null && !_instance.IsDestroyed) return;
            // AddComponent runs Awake, which registers with the updater, inside this Begin/End
            // bracket.
            MonoUpdatable.Updater.BeginRegisterPrefab();
            GameObject go = new GameObject("BoplGooSwap.GooManager");
            _instance = go.AddComponent<GooManager>();
            MonoUpdatable.Updater.EndRegisterPrefab();
        }

        /// <summary>
        /// Destroys the sprites and clears both lists; the manager's own GameObject is not
        /// destroyed here.
        /// </summary>
        public static void ResetAll()
        {
            for (int i = Patches.Count - 1; i >= 0; i--)
            {
                DestroyVisual(Patches[i]);
            }
            Patches.Clear();
            for (int i = Shots.Count - 1; i >= 0; i--)
            {
                DestroyShotVisual(Shots[i]);
            }
            Shots.Clear();
            _instance = null;
        }

        private static void RemoveAt(int index)
        {
            DestroyVisual(Patches[index]);
            Patches.RemoveAt(index);
        }

        private void Awake()
        {
            MonoUpdatable.Updater.RegisterUpdatable(this);
        }

        public override void Init() { }

        /// <summary>
        /// While time is stopped nothing here runs, so drag pauses and shot timers freeze.
        /// </summary>
        public override void UpdateSim(Fix simDeltaTime)
        {
            if (GameTime.IsTimeStopped())
                return;

            // Cleared once per tick, before the patch loop, so an object inside several patches is
            // slowed only once.
            _alreadyDragged.Clear();
            // Walks backwards because RemoveAt shifts the later entries down.
            for (int i = Patches.Count - 1; i >= 0; i--)
            {
                GooPatch p = Patches[i];
                if (IsPlatformGone(p))
                {
                    RemoveAt(i);
                    continue;
                }
                DragProjectiles(p);
            }
            // Shots run after the patch loop, so patches created by landing drops start dragging
            // on the next tick.
            UpdateShots(simDeltaTime);
        }

        private static bool IsPlatformGone(GooPatch p)
        {
            // A missing, destroyed or inactive platform counts as gone; UpdateSim then removes the
            // patch.
            if (p.Platform == null || p.Platform.IsDestroyed
                || !p.Platform.gameObject.activeInHierarchy)
            {
                return true;
            }
            // Goo below the water line counts as gone.
            return p.WorldPoint().y < SceneBounds.WaterHeight;
        }

        private static void DragProjectiles(GooPatch p)
        {
            if (_dragMask == int.MinValue)
            {
                _dragMask = UnityEngine.LayerMask.GetMask(
                    "Projectile", "item", "weapon", "spell", "Ability")
                    | (1 << Constants.itemLayer);
            }
            // Casts a circle of the patch radius at its current world point against the cached
            // layer mask.
            int count = DetPhysics.Get().CircleCastAll(p.WorldPoint(), p.Radius, _dragMask, ref _dragBufferRef);
            for (int i = 0; i < count; i++)
            {
                PhysicsParent pp = _dragBufferRef[i];
                FixTransform ft = pp.fixTrans;
                if (ft == null || ft.IsDestroyed)
                    continue;
                // Each object is slowed at most once per tick, even when it
                // overlaps several patches.
                if (!_alreadyDragged.Add(pp.instanceId))
                    continue;
                // Players and items being held are left alone; only loose objects are slowed.
                if (ft.GetComponent<PlayerBody>() != null)
                    continue;
                BoplBody body = ft.GetComponent<BoplBody>();
                if (body != null && body.IsBeingHeld())
                    continue;

                // Fireballs get their own scaling and skip the generic velocity change below.
                Fireball fireball = ft.GetComponent<Fireball>();
                if (fireball != null)
                {
                    ProjectileMotion.ScaleFireball(fireball, Tuning.GooProjectileDrag);
                    continue;
                }
                IPhysicsCollider collider = pp.monobehaviourCollider;
                if (collider != null && !collider.IsDestroyed && collider.initHasBeenCalled)
                {
                    // The multiply repeats every tick of overlap, so drag compounds: a value of
                    // 0.9 would leave about 0.35 of the speed after ten ticks.
                    collider.velocity = collider.velocity * Tuning.GooProjectileDrag;
                }
            }
        }

        // ---- explosion spray ---------------------------------------------------

        public static void OnExplosion(Vec2 explosionPos)
        {
            if (Patches.Count == 0)
                return;

            // The patch nearest to the explosion, within trigger range, sprays.
            GooPatch nearest = null;
            Fix nearestDist = Fix.MaxValue;
            for (int i = 0; i < Patches.Count; i++)
            {
                GooPatch p = Patches[i];
                // The range grows with the patch radius, and comparisons use squares: trigger 2
                // plus radius 1 accepts squared distances up to 9.
                Fix trigger = Tuning.GooBlastTrigger + p.Radius;
                Fix dist = Vec2.SqrMagnitude(p.WorldPoint() - explosionPos);
                // The >= test means that, among equally distant patches, the earliest in the list
                // wins.
                if (dist > trigger * trigger || dist >= nearestDist)
                    continue;
                nearestDist = dist;
                nearest = p;
            }
            if (nearest == null)
                return;

            int ownerId = nearest.OwnerId;
            UnityEngine.Color tint = nearest.Tint;
            Fix spawnRadius = nearest.Radius * Tuning.GooBlastRadiusScale;
            Vec2 start = nearest.WorldPoint();
            UnityEngine.Vector2 startV = new UnityEngine.Vector2((float)start.x, (float)start.y);
            // The nearest patch's renderer sets the drop sprites' sorting; it may be null once
            // that patch's sprite is gone.
            UnityEngine.SpriteRenderer sortLike = nearest.VisualRenderer;
            int launched = 0;
            // Rays are cast from the explosion, while the drops fly from the sprayed patch's
            // position.
            for (int dir = 0; dir < SprayDirections.Length; dir++)
            {
                RaycastInformation rc = DetPhysics.Get()
                    .RaycastToClosestRoundedRect(explosionPos, SprayDirections[dir], Tuning.GooBlastRange);
                if (!rc.HitSomething())
                    continue;
                if (rc.pp.fixTrans == null || rc.pp.fixTrans.IsDestroyed)
                    continue;
                StickyRoundedRectangle platform = rc.pp.fixTrans.GetComponent<StickyRoundedRectangle>();
                if (platform == null)
                    continue;
                // Hit points already near a patch on that platform are skipped. Drops in flight
                // are not checked here, but UpdateShots repeats this test on landing.
                if (IsCovered(platform, rc.nearPos, spawnRadius * (Fix)0.6f))
                    continue;

                Vec2 delta = rc.nearPos - start;
                // Flight time is distance over speed, floored by GooShotMinTime: a distance of 6
                // at speed 12 takes 0.5 unless the floor is larger.
                Fix time = Fix.Max(Tuning.GooShotMinTime,
                    Fix.Sqrt(Vec2.SqrMagnitude(delta)) / Tuning.GooShotSpeed);
                // Arc is 0.15 times the distance, clamped to 0.6 to 2.2: a distance of 10 gives
                // 1.5, and a distance of 2 gives 0.3, raised to 0.6.
                GooShot shot = new GooShot
                {
                    OwnerId = ownerId,
                    Platform = platform,
                    LocalPos = platform.LocalPlayerPosFromPos(rc.nearPos, Fix.Zero),
                    Radius = spawnRadius,
                    Tint = tint,
                    Remaining = time,
                    Total = time,
                    Start = startV,
                    Arc = UnityEngine.Mathf.Clamp((float)Fix.Sqrt(Vec2.SqrMagnitude(delta)) * 0.15f,
                        0.6f, 2.2f),
                };
                CreateShotVisual(shot, sortLike);
                Shots.Add(shot);
                launched++;
            }

            if (launched > 0)
            {
                // One sound per explosion, however many drops launched.
                Sfx.Play("throwSmallItem");
            }
        }

        // ---- flying drops ------------------------------------------------------

        private static void UpdateShots(Fix dt)
        {
            for (int i = Shots.Count - 1; i >= 0; i--)
            {
                GooShot shot = Shots[i];
                shot.Remaining -= dt;
                if (shot.Remaining > Fix.Zero)
                    continue;

                // The shot is dropped and its sprite destroyed before the landing checks, so a
                // drop whose platform vanished or sank just disappears.
                Shots.RemoveAt(i);
                DestroyShotVisual(shot);

                if (shot.Platform == null || shot.Platform.IsDestroyed
                    || !shot.Platform.gameObject.activeInHierarchy)
                {
                    continue;
                }
                // The landing point is recomputed from LocalPos, so it follows any platform
                // movement during the flight.
                Vec2 landing = shot.Platform.PositionFromLocalPlayerPos(shot.LocalPos, Fix.Zero);
                if (landing.y < SceneBounds.WaterHeight)
                    continue;
                if (IsCovered(shot.Platform, landing, shot.Radius * (Fix)0.6f))
                    continue;

                // AddPatch may evict the oldest patch if the list is at MaxPatches.
                AddPatch(shot.OwnerId, shot.Platform, landing, shot.Radius, shot.Tint);
                Sfx.Play("slimeLand");
                Vec2 normal = shot.Platform.currentNormal(landing);
                UnityEngine.Vector2 nrm = new UnityEngine.Vector2((float)normal.x, (float)normal.y);
                // Four cosmetic splashes are thrown along the surface normal, each with a random
                // sideways push along the tangent.
                for (int d = 0; d < 4; d++)
                {
                    UnityEngine.Vector2 side = new UnityEngine.Vector2(-nrm.y, nrm.x)
                        * UnityEngine.Random.Range(-4f, 4f);
                    SlimeDrop.Spawn(
                        new UnityEngine.Vector3((float)landing.x, (float)landing.y, 0f),
                        nrm * UnityEngine.Random.Range(2f, 6f) + side,
                        UnityEngine.Random.Range(0.2f, 0.4f), 0.5f, shot.Tint, null);
                }
            }
        }

        /// <summary>
        /// Drawn two orders above the source patch sprite, which itself sits one above its
        /// platform; with no source renderer a fixed order of 50 is used.
        /// </summary>
        private static void CreateShotVisual(GooShot s, UnityEngine.SpriteRenderer sortLike)
        {
            GameObject go = new GameObject("GooShot");
            UnityEngine.SpriteRenderer sr = go.AddComponent<UnityEngine.SpriteRenderer>();
            sr.sprite = IconFactory.GooDrop();
            sr.color = s.Tint;
            if (sortLike != null)
            {
                sr.sortingLayerID = sortLike.sortingLayerID;
                sr.sortingOrder = sortLike.sortingOrder + 2;
            }
            else
            {
                sr.sortingOrder = 50;
            }
            go.transform.localScale = UnityEngine.Vector3.one * 0.9f;
            go.transform.position = new UnityEngine.Vector3(s.Start.x, s.Start.y, 0f);
            s.Visual = go;
            s.VisualRenderer = sr;
        }

        private static void DestroyShotVisual(GooShot s)
        {
            if (s.Visual != null)
            {
                UnityEngine.Object.Destroy(s.Visual);
            }
            s.Visual = null;
        }

        /// <summary>
        /// Runs from LateUpdate for visuals only; the landing itself is decided in UpdateShots.
        /// </summary>
        private static void PlaceShots()
        {
            for (int i = 0; i < Shots.Count; i++)
            {
                GooShot s = Shots[i];
                if (s.Visual == null || s.Platform == null || s.Platform.IsDestroyed)
                    continue;
                Vec2 target = s.Platform.PositionFromLocalPlayerPos(s.LocalPos, Fix.Zero);
                UnityEngine.Vector2 end = new UnityEngine.Vector2((float)target.x, (float)target.y);
                // u rises from 0 at launch to 1 at landing as Remaining falls toward zero.
                float u = 1f - UnityEngine.Mathf.Clamp01((float)(s.Remaining / s.Total));
                UnityEngine.Vector2 pos = UnityEngine.Vector2.Lerp(s.Start, end, u);
                // 4u(1-u) peaks at 1 when u is 0.5, so an Arc of 1.5 lifts the drop 1.5 units
                // above the straight line at mid-flight.
                pos.y += s.Arc * 4f * u * (1f - u);
                s.Visual.transform.position = new UnityEngine.Vector3(pos.x, pos.y, 0f);
                // A trail drop is spawned each time the sprite has moved more than 0.5 units
                // (squared 0.25) since the last one.
                if ((pos - s.LastDrip).sqrMagnitude > 0.25f)
                {
                    s.LastDrip = pos;
                    SlimeDrop.Spawn(new UnityEngine.Vector3(pos.x, pos.y, 0f),
                        new UnityEngine.Vector2(UnityEngine.Random.Range(-0.5f, 0.5f),
                            UnityEngine.Random.Range(-0.3f, 0.3f)),
                        0.35f, 0.35f, s.Tint, s.VisualRenderer);
                }
            }
        }

        /// <summary>
        /// Only patches on the same platform count; distance is compared squared.
        /// </summary>
        private static bool IsCovered(StickyRoundedRectangle platform, Vec2 point, Fix distance)
        {
            for (int i = 0; i < Patches.Count; i++)
            {
                GooPatch p = Patches[i];
                if (p.Platform != platform)
                    continue;
                if (Vec2.SqrMagnitude(p.WorldPoint() - point) <= distance * distance)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Only the current instance resets, so a stale instance destroyed later cannot wipe state
        /// owned by a newer one.
        /// </summary>
        public override void OnDestroyUpdatable()
        {
            if (_instance == this)
            {
                ResetAll();
            }
        }

        // ---- per-patch presentation (cosmetic, LateUpdate only) ----------------

        private static void CreateVisual(GooPatch p)
        {
            // Sorted one order above the platform's own sprite when it has one; otherwise the
            // default sorting is kept.
            GameObject go = new GameObject("GrappleGoo");
            UnityEngine.SpriteRenderer sr = go.AddComponent<UnityEngine.SpriteRenderer>();
            sr.sprite = IconFactory.GooBlob();
            sr.color = p.Tint;
            UnityEngine.SpriteRenderer host = p.Platform.GetSpriteRenderer();
            if (host != null)
            {
                sr.sortingLayerID = host.sortingLayerID;
                sr.sortingOrder = host.sortingOrder + 1;
            }
            p.Visual = go;
            p.VisualRenderer = sr;
            PlaceVisual(p);
        }

        private static void DestroyVisual(GooPatch p)
        {
            if (p.Visual != null)
            {
                UnityEngine.Object.Destroy(p.Visual);
            }
            p.Visual = null;
            p.VisualRenderer = null;
        }

        private static void PlaceVisual(GooPatch p)
        {
            if (p.Visual == null)
                return;
            // The sprite is only hidden here; the patch itself is removed on the next UpdateSim.
            if (IsPlatformGone(p))
            {
                p.Visual.SetActive(false);
                return;
            }
            p.Visual.SetActive(true);

            Vec2 world = p.WorldPoint();
            Vec2 normal = p.Platform.currentNormal(world);
            // Subtracting 90 turns the sprite's up axis onto the normal: a normal of (0,1) gives 0
            // degrees, and a right-facing wall normal of (1,0) gives -90.
            float angle = UnityEngine.Mathf.Atan2((float)normal.y, (float)normal.x)
                * UnityEngine.Mathf.Rad2Deg - 90f;
            float diameter = (float)p.Radius * 2f;
            UnityEngine.Transform t = p.Visual.transform;
            t.position = new UnityEngine.Vector3((float)world.x, (float)world.y, t.position.z);
            t.rotation = UnityEngine.Quaternion.Euler(0f, 0f, angle);
            // Flattened blob: width is the diameter and height is 0.45 of the radius, so radius 1
            // gives 2 by 0.45.
            t.localScale = new UnityEngine.Vector3(diameter, (float)p.Radius * 0.45f, 1f);
            // Slight transparency.
            UnityEngine.Color tint = p.Tint;
            // Alpha is reset on every placement, whatever alpha the stored tint carries.
            tint.a = 0.95f;
            p.VisualRenderer.color = tint;
        }

        // After all Updates finished: fixed-point platform moves have applied.
        private void LateUpdate()
        {
            // Re-placed every frame so each sprite tracks its platform's current position and
            // normal.
            for (int i = 0; i < Patches.Count; i++)
            {
                PlaceVisual(Patches[i]);
            }
            PlaceShots();
        }
    }
}
