using System.Collections.Generic;
using BoplFixedMath;
using HarmonyLib;
using UnityEngine;

namespace BoplGooSwap
{
    // Mirror beam reflection. Before the beams are raycast each frame, every beam body whose path
    // crosses a mirror field before hitting anything else gets a reflected body appended at the
    // end of the beam list, and the original beam is cut at the field's edge.
    //
    // Cuts are keyed by beam body id and cleared every frame. Reflected bodies can reflect again,
    // up to 3 bounces, and the body array's size (100) caps the total.
    internal static class MirrorBeams
    {
        // beam body id -> distance at which the beam is cut
        private static readonly Dictionary<int, Fix> CutAt = new Dictionary<int, Fix>();
        // body id -> mirror bounces so far (cap 3)
        private static readonly Dictionary<int, int> Depth = new Dictionary<int, int>();
        private const int MaxBodies = 100;   // size of the beam body array

        /// <summary>
        /// beamsThisFrame comes by ref because each reflected body appended here raises it. The
        /// game's beam update then raycasts those bodies too.
        /// </summary>
        public static void AddReflectedBeams(DetPhysics physics, ref int beamsThisFrame)
        {
            CutAt.Clear();   // also resets every frame when no mirrors exist (empty dict)
            Depth.Clear();
            if (MirrorManager.Fields.Count == 0 || beamsThisFrame == 0) return;
            DetPhysics.BeamBody[] list = physics.beamBodies;

            // The bound is re-read on every pass, so bodies appended during this loop are visited
            // as well, and that is how a reflection reflects again. The second condition stops
            // before index 100 is written.
            for (int i = 0; i < beamsThisFrame && beamsThisFrame < MaxBodies; i++)
            {
                DetPhysics.BeamBody body = list[i];
                Depth.TryGetValue(body.id, out int depth);
                // Depth only holds bodies added this frame, so the game's own beams read 0.
                if (depth >= 3) continue;                               // capped at 3 bounces

                // Reflect only off a field that is nearer along the path than whatever the beam
                // would otherwise hit.
                Fix segment = physics.maxBeamDistance;
                RaycastInformation hit = physics.RaycastToClosest(body.position, body.direction,
                    physics.maxBeamDistance, physics.beamHitMask);
                // A field is only chosen if it is nearer than the beam's first ordinary hit.
                if (hit.HitSomething() && hit.nearDist < segment)
                {
                    segment = hit.nearDist;
                }

                MirrorFieldState best = null;
                Fix bestT = segment;

                // Of the fields along this body's path, reflect off the nearest entry point.
                for (int f = 0; f < MirrorManager.Fields.Count; f++)
                {
                    MirrorFieldState field = MirrorManager.Fields[f];
                    if (!EntryDistance(body.position, body.direction, field, out Fix t)) continue;
                    // On a tie with the hit distance, the ordinary hit wins.
                    if (t >= bestT) continue;
                    bestT = t;
                    best = field;
                }

                // Reflect off the circle's surface at the entry point and cut the original there.
                if (best != null)
                {
                    Vec2 surface = body.position + body.direction * bestT;
                    Vec2 normal = Vec2.NormalizedSafe(surface - best.Center);
                    Fix f = Vec2.Dot(body.direction, normal);
                    // This is the reflection d - 2(d·n)n. Example: d = (1,0) and n = (-1,0) give f
                    // = -1 and a result of (-1,0).
                    Vec2 direction = Vec2.NormalizedSafe(body.direction - normal * ((Fix)2L * f));
                    DetPhysics.BeamBody extra = body;   // inherits color/player/hit transform
                    // The nudge along the normal starts the reflected body just outside the circle
                    // instead of on its edge.
                    extra.position = surface + normal * (Fix)0.05f;
                    extra.direction = direction;
                    // Example: body 5 at depth 0 gets id 1000000 + 40 + 1 = 1000041.
                    extra.id = 1000000 + body.id * 8 + depth + 1;  // new id per bounce (cut keys are per-frame anyway)
                    list[beamsThisFrame] = extra;
                    Depth[extra.id] = depth + 1;
                    beamsThisFrame++;
                    // The cut is keyed by the source body's id, so it is applied when the game
                    // raycasts that body.
                    CutAt[body.id] = bestT;
                }
            }
        }

        /// <summary>
        /// Runs after each beam's raycast. It shortens the beam only when the mirror is nearer than
        /// what the game found.
        /// </summary>
        public static void CutBeam(DetPhysics physics, int ind, bool[] isReflected, Fix[] reflectionDistance, FixTransform[] hitTransforms)
        {
            if (CutAt.Count == 0) return;
            if (!CutAt.TryGetValue(physics.beamBodies[ind].id, out Fix cutDist)) return;
            // Any distance the game added for its own reflection is left out of the comparison.
            Fix realDist = physics.beamBodies[ind].distance - (isReflected[ind] ? reflectionDistance[ind] : Fix.Zero);
            if (cutDist >= realDist) return;
            physics.beamBodies[ind].distance = cutDist;
            // With the reflection and the hit target cleared, the cut beam neither bounces nor
            // hits anything beyond the field.
            isReflected[ind] = false;
            reflectionDistance[ind] = Fix.Zero;
            hitTransforms[ind] = null;
        }

        // Entry parameter: distance along the body's ray to the field boundary.
        // None (false) if the body starts inside the field, or its path misses it.
        private static bool EntryDistance(Vec2 origin, Vec2 dir, MirrorFieldState field, out Fix t)
        {
            t = Fix.Zero;
            Vec2 L = origin - field.Center;
            Fix cDist = Vec2.SqrMagnitude(L) - field.Radius * field.Radius;
            if (cDist <= Fix.Zero) return false;   // starting inside the field: no crossing yet
            Fix b = Vec2.Dot(L, dir);
            Fix disc = b * b - cDist;
            if (disc < Fix.Zero) return false;     // missing the circle
            // With a unit dir, this is the nearer root of t² + 2bt + cDist = 0. Example: origin
            // (0,0), center (5,0), radius 1, dir (1,0) gives b = -5, disc = 1 and t = 4.
            t = -b - Fix.Sqrt(disc);
            // A t of zero or less means the crossing lies behind the origin.
            return t > Fix.Zero;
        }
    }
}
