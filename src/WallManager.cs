using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;

namespace BoplGooSwap
{
    // Owns the placed walls: each is spawned from the wall prefab buried in the platform and
    // rises out of it over Tuning.WallRiseTime. Cleared on scene load, pruned when the body
    // or its platform vanishes.
    internal sealed class WallManager : MonoUpdatable
    {
        private static readonly List<WallEntry> Walls = new List<WallEntry>();
        private static WallManager _instance;

        // Places a new wall for the plan's owner. One wall per player.
        public static void Place(WallPlan plan)
        {
            if (WallPrefab.Prefab == null) { Plugin.Log.LogError("Wall: the platform prefab was not built."); return; }
            EnsureInstance();
            // Walking backwards keeps RemoveAt from shifting entries that haven't been visited
            // yet.
            for (int i = Walls.Count - 1; i >= 0; i--)
                if (Walls[i].OwnerId == plan.OwnerId) Remove(i);

            Fix half = Tuning.WallHalfHeight;
            // The end position sits WallHalfHeight - WallSink out along the normal. Example: half
            // 1 and sink 0.2 put it 0.8 from the surface.
            Vec2 top = plan.Surface + plan.Normal * (half - Tuning.WallSink);
            // The start is one full height plus 0.3 further back. With half 1, it sits 2.3 behind
            // the end.
            Vec2 start = top - plan.Normal * (half * (Fix)2L + (Fix)0.3f);   // fully buried
            GameObject obj = FixTransform.InstantiateFixed(WallPrefab.Prefab, start);
            FixTransform ft = obj.GetComponent<FixTransform>();
            // Setting up to the normal stands the wall perpendicular to the platform.
            ft.up = plan.Normal;

            var shape = obj.GetComponent<DPhysicsRoundedRect>();
            // UpdateSim skips walls whose shape isn't initialised, so this must run before the
            // first rise step.
            shape.ManualInit();
            // This is set again on every rise step.
            obj.GetComponent<StickyRoundedRectangle>().pickupPlayerFrames = 3;

            // The slab sorts under the platform's sprite only while that platform still exists.
            SpriteRenderer ground = plan.Ground != null && !plan.Ground.IsDestroyed
                ? plan.Ground.GetSpriteRenderer() : null;
            obj.GetComponent<WallVisual>()?.SetOwner(plan.OwnerId, ground);

            Walls.Add(new WallEntry { OwnerId = plan.OwnerId, Object = obj, FixTrans = ft, Shape = shape,
                Platform = obj.GetComponent<StickyRoundedRectangle>(),
                Ground = plan.Ground, Start = start, End = top, Elapsed = Fix.Zero });
        }

        private static void Remove(int index)
        {
            WallEntry wall = Walls[index];
            Walls.RemoveAt(index);
            // Destroy through the Updater so the wall is unhooked from the simulation too.
            if (wall.FixTrans != null && !wall.FixTrans.IsDestroyed && wall.Object != null)
                Updater.DestroyFix(wall.Object);
        }

        private static void EnsureInstance()
        {
            if (_instance != null && !_instance.IsDestroyed) return;
            Updater.BeginRegisterPrefab();
            _instance = new GameObject("BoplGooSwap.WallManager").AddComponent<WallManager>();
            Updater.EndRegisterPrefab();
        }

        public static void ResetAll()
        {
            Walls.Clear();
            // Nothing is destroyed here. Dropping the reference makes EnsureInstance build a fresh
            // manager on the next Place.
            _instance = null;   // whatever's left of it is a scene object, gone with the scene
        }

        private void Awake() => Updater.RegisterUpdatable(this);
        public override void Init() { }
        public override void OnDestroyUpdatable()
        {
            // Only the current instance clears the list, so a stale manager being destroyed leaves
            // the live walls alone.
            if (_instance == this) ResetAll();
        }

        // Time stop freezes the rise.
        public override void UpdateSim(Fix simDeltaTime)
        {
            if (GameTime.IsTimeStopped()) return;
            for (int i = Walls.Count - 1; i >= 0; i--)
            {
                WallEntry wall = Walls[i];
                if (wall.FixTrans == null || wall.FixTrans.IsDestroyed || wall.Object == null)
                {
                    // A wall that is already destroyed is just dropped, skipping Remove's destroy
                    // call.
                    Walls.RemoveAt(i);
                    continue;
                }
                // A wall whose platform is gone goes with it.
                if (GroundIsGone(wall.Ground))
                {
                    Remove(i);
                    continue;
                }
                // Walls that have finished rising, or aren't initialised yet, don't move. The
                // clamp below stops the last step from overshooting End.
                if (wall.Elapsed >= Tuning.WallRiseTime || !wall.Shape.initHasBeenCalled) continue;
                wall.Elapsed += simDeltaTime;
                Fix t = Fix.Min(wall.Elapsed / Tuning.WallRiseTime, Fix.One);
                Fix inv = Fix.One - t;
                // This is an ease-out: at t = 0.5 the wall is 0.75 of the way up, rising fast
                // first and slowing at the top.
                Fix eased = Fix.One - inv * inv;
                wall.FixTrans.position = wall.Start + (wall.End - wall.Start) * eased;
                // Physics positions are refreshed after the move so collisions follow the new
                // position.
                wall.Shape.UpdatePhysicsPositions();
                wall.Platform.pickupPlayerFrames = 3;
            }
        }

        // The platform is destroyed, inactive, or sunk below the water.
        private static bool GroundIsGone(StickyRoundedRectangle ground)
        {
            if (ground == null || ground.IsDestroyed || !ground.gameObject.activeInHierarchy)
                return true;
            BoplBody body = ground.GetGroundBody();
            // A platform with no body is only gone if it is destroyed or inactive.
            return body != null && body.position.y < SceneBounds.WaterHeight;
        }

        private sealed class WallEntry
        {
            public int OwnerId;
            public GameObject Object;
            public FixTransform FixTrans;
            public DPhysicsRoundedRect Shape;
            public StickyRoundedRectangle Platform;
            public StickyRoundedRectangle Ground;   // the platform it was placed on
            public Vec2 Start, End;
            public Fix Elapsed;
        }
    }
}
