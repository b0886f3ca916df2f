// Stand-in for the game's deterministic physics: only what the plug-in and the game's stand-in call.
// Circles and rounded rectangles as signed distances, bodies in straight-line motion with gravity,
// wall and water hits handed to grenades, circle casts, raycasts and the beams. Plain maths.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using BoplFixedMath;
using UnityEngine;
using Object = UnityEngine.Object;

public class FixTransform : MonoUpdatable
{
    private Vec2 _position;
    private Fix _rotation;
    public Vec2 offset;

    public Vec2 position
    {
        get => _position;
        set
        {
            _position = value;
            transform.position = new Vector3((float)value.x, (float)value.y, transform.position.z);
        }
    }

    /// <summary>In radians.</summary>
    public Fix rotation
    {
        get => _rotation;
        set
        {
            _rotation = value;
            transform.rotation = Quaternion.Euler(0f, 0f, (float)value * Mathf.Rad2Deg);
        }
    }

    public Vec2 right => new((Fix)Math.Cos((double)_rotation), (Fix)Math.Sin((double)_rotation));

    public Vec2 up
    {
        get => new(-right.y, right.x);
        set => rotation = (Fix)(Math.Atan2((double)value.y, (double)value.x) - Math.PI / 2);
    }

    public static GameObject InstantiateFixed(GameObject prefab, Vec2 position)
    {
        GameObject go = Object.Instantiate(prefab);
        go.GetComponent<FixTransform>().position = position;
        return go;
    }
}

public interface IPhysicsCollider
{
    Vec2 position { get; }
    Fix Scale { get; }
    Vec2 velocity { get; set; }
    bool IsDestroyed { get; }
    bool initHasBeenCalled { get; }
}

/// <summary>The stand-in's shared collider part: a shape known to DetPhysics by its signed distance.</summary>
public abstract class PhysicsShape : MonoUpdatable, IPhysicsCollider
{
    [NonSerialized] private bool _initHasBeenCalled;
    private Fix _scale = Fix.One;

    public FixTransform fixTrans => GetComponent<FixTransform>();
    public Vec2 position => fixTrans.position;
    public Fix Scale { get => _scale; set => _scale = value; }
    public bool initHasBeenCalled => _initHasBeenCalled;

    public Vec2 velocity
    {
        get => GetComponent<BoplBody>()?.velocity ?? Vec2.zero;
        set { BoplBody body = GetComponent<BoplBody>(); if (body != null) body.velocity = value; }
    }

    internal PhysicsParent Parent => new() { fixTrans = fixTrans, instanceId = GetInstanceID(), monobehaviourCollider = this };
    internal int Layer => gameObject.layer;
    internal bool Live => !IsDestroyed && _initHasBeenCalled && gameObject.activeInHierarchy;

    protected void InitShape()
    {
        _initHasBeenCalled = true;
        DetPhysics.Get().Colliders.Add(this);
    }

    /// <summary>Signed distance from the point to the shape's edge: negative inside.</summary>
    internal abstract double Distance(double x, double y);

    /// <summary>The outward normal at the edge point closest to the point.</summary>
    internal abstract (double x, double y) Normal(double x, double y);
}

public class DPhysicsCircle : PhysicsShape
{
    public Fix radius = (Fix)0.5;

    private void Awake() => InitShape();

    internal double Radius => (double)(radius * Scale);

    internal override double Distance(double x, double y)
    {
        Vec2 c = position;
        return Math.Sqrt(Sq(x - (double)c.x) + Sq(y - (double)c.y)) - Radius;
    }

    internal override (double x, double y) Normal(double x, double y)
    {
        Vec2 c = position;
        double dx = x - (double)c.x, dy = y - (double)c.y, d = Math.Sqrt(dx * dx + dy * dy);
        return d > 0 ? (dx / d, dy / d) : (0, 1);
    }

    private static double Sq(double v) => v * v;
}

public class DPhysicsRoundedRect : PhysicsShape
{
    public Fix radius = (Fix)0.5;
    private Vec2 extents = new(Fix.One, Fix.One);
    public bool manuallyCallInit;

    private void Awake()
    {
        if (!manuallyCallInit) InitShape();
    }

    public Vec2 CalcExtents() => extents;
    public void SetExtents(Vec2 halfExtents) => extents = halfExtents;
    public void ManualInit() { if (!initHasBeenCalled) InitShape(); }

    /// <summary>Moves the drawn transform to the physics position.</summary>
    public void UpdatePhysicsPositions() => fixTrans.position = fixTrans.position;

    /// <summary>The point in the rectangle's own frame: centred and unrotated.</summary>
    internal (double x, double y) ToLocal(double x, double y)
    {
        FixTransform t = fixTrans;
        Vec2 c = t.position + Vec2.ComplexMul(t.right, t.offset);
        double a = -(double)t.rotation, dx = x - (double)c.x, dy = y - (double)c.y;
        return (dx * Math.Cos(a) - dy * Math.Sin(a), dx * Math.Sin(a) + dy * Math.Cos(a));
    }

    internal Vec2 ToWorld(double x, double y, bool direction = false)
    {
        FixTransform t = fixTrans;
        double a = (double)t.rotation, wx = x * Math.Cos(a) - y * Math.Sin(a), wy = x * Math.Sin(a) + y * Math.Cos(a);
        Vec2 c = direction ? Vec2.zero : t.position + Vec2.ComplexMul(t.right, t.offset);
        return new Vec2(c.x + (Fix)wx, c.y + (Fix)wy);
    }

    internal double Ex => (double)extents.x;
    internal double Ey => (double)extents.y;
    internal double R => (double)radius;

    internal override double Distance(double x, double y)
    {
        (double lx, double ly) = ToLocal(x, y);
        double qx = Math.Abs(lx) - Ex, qy = Math.Abs(ly) - Ey;
        double ox = Math.Max(qx, 0), oy = Math.Max(qy, 0);
        return Math.Sqrt(ox * ox + oy * oy) + Math.Min(Math.Max(qx, qy), 0) - R;
    }

    internal override (double x, double y) Normal(double x, double y)
    {
        (double lx, double ly) = ToLocal(x, y);
        (double nx, double ny) = LocalNormal(lx, ly);
        Vec2 n = ToWorld(nx, ny, true);
        return ((double)n.x, (double)n.y);
    }

    internal (double x, double y) LocalNormal(double lx, double ly)
    {
        double qx = Math.Abs(lx) - Ex, qy = Math.Abs(ly) - Ey;
        if (qx > 0 || qy > 0)
        {
            double ox = Math.Max(qx, 0) * Math.Sign(lx), oy = Math.Max(qy, 0) * Math.Sign(ly), d = Math.Sqrt(ox * ox + oy * oy);
            return (ox / d, oy / d);
        }
        return qx > qy ? (Math.Sign(lx) == 0 ? 1 : Math.Sign(lx), 0) : (0, Math.Sign(ly) == 0 ? 1 : Math.Sign(ly));
    }
}

public class BoplBody : MonoUpdatable
{
    private Fix mass = Fix.One;
    private Fix momentOfInertia = Fix.One;
    public Fix gravityScale = Fix.One;
    public Vec2 StartVelocity;
    public Fix StartAngularVelocity;
    [NonSerialized] public Vec2 velocity;
    /// <summary>Set while a player holds the item.</summary>
    public bool isBeingHeld;

    public Vec2 position { get => GetComponent<FixTransform>().position; set => GetComponent<FixTransform>().position = value; }
    public bool IsBeingHeld() => isBeingHeld;

    private void Awake()
    {
        velocity = StartVelocity;
        DetPhysics.Get().Bodies.Add(this);
    }
}

public struct PhysicsParent
{
    public FixTransform fixTrans;
    public int instanceId;
    public IPhysicsCollider monobehaviourCollider;
}

public struct RaycastInformation
{
    public Fix nearDist;
    public Vec2 nearPos;
    public PhysicsParent pp;
    internal bool hit;
    public bool HitSomething() => hit;
}

public struct CollisionInformation
{
    public int layer;
    public PhysicsParent colliderPP;
}

/// <summary>Knows every collider and body; moves bodies, hands out hits, answers casts and runs the beams.</summary>
public class DetPhysics
{
    public struct BeamBody
    {
        public int id;
        public Vec2 position;
        public Vec2 direction;
        public Fix distance;
    }

    private static readonly DetPhysics Instance = new();
    private static readonly Fix Gravity = (Fix)(-20L);
    internal readonly List<PhysicsShape> Colliders = new();
    internal readonly List<BoplBody> Bodies = new();

    public BeamBody[] beamBodies = new BeamBody[100];
    public Fix maxBeamDistance = (Fix)30L;
    public LayerMask beamHitMask = LayerMask.GetMask("wall", "Player");
    private int beamsThisFrame;
    private bool beamsRaycast;
    private bool[] beamIsReflected = new bool[100];
    private Fix[] beamReflectionDistance = new Fix[100];
    private FixTransform[] beamRaycastHitRRs = new FixTransform[100];

    public static DetPhysics Get() => Instance;

    /// <summary>Adds a beam for this frame; the next tick raycasts it.</summary>
    public void AddBeam(int id, Vec2 position, Vec2 direction)
    {
        if (beamsRaycast) { beamsThisFrame = 0; beamsRaycast = false; }
        beamBodies[beamsThisFrame++] = new BeamBody { id = id, position = position, direction = Vec2.NormalizedSafe(direction) };
    }

    private IEnumerable<PhysicsShape> Live(int mask)
    {
        Colliders.RemoveAll(c => c.IsDestroyed);
        return Colliders.Where(c => c.Live && (mask & 1 << c.Layer) != 0).ToArray();
    }

    public int CircleCastAll(Vec2 center, Fix radius, LayerMask mask, ref PhysicsParent[] buffer)
    {
        int count = 0;
        foreach (PhysicsShape c in Live(mask))
        {
            if (c.Distance((double)center.x, (double)center.y) > (double)radius) continue;
            if (count == buffer.Length) Array.Resize(ref buffer, buffer.Length * 2);
            buffer[count++] = c.Parent;
        }
        return count;
    }

    public RaycastInformation RaycastToClosest(Vec2 origin, Vec2 dir, Fix maxDist, LayerMask mask) =>
        Raycast(Live(mask), origin, dir, maxDist);

    public RaycastInformation RaycastToClosestRoundedRect(Vec2 origin, Vec2 dir, Fix maxDist) =>
        Raycast(Live(~0).OfType<DPhysicsRoundedRect>(), origin, dir, maxDist);

    /// <summary>The nearest edge crossed along the ray; a shape the ray starts inside is not hit.</summary>
    private static RaycastInformation Raycast(IEnumerable<PhysicsShape> shapes, Vec2 origin, Vec2 dir, Fix maxDist)
    {
        var best = new RaycastInformation { nearDist = maxDist };
        double ox = (double)origin.x, oy = (double)origin.y, dx = (double)dir.x, dy = (double)dir.y;
        foreach (PhysicsShape s in shapes)
        {
            if (s.Distance(ox, oy) <= 0) continue;
            double t = 0;
            for (int i = 0; i < 200 && t <= (double)best.nearDist; i++)
            {
                double d = s.Distance(ox + dx * t, oy + dy * t);
                if (d < 1e-4)
                {
                    best = new RaycastInformation { hit = true, nearDist = (Fix)t, nearPos = new Vec2((Fix)(ox + dx * t), (Fix)(oy + dy * t)), pp = s.Parent };
                    break;
                }
                t += d;
            }
        }
        return best;
    }

    internal void Step(Fix dt)
    {
        Bodies.RemoveAll(b => b.IsDestroyed);
        int wall = LayerMask.NameToLayer("wall"), water = LayerMask.NameToLayer("Water");
        foreach (BoplBody body in Bodies.ToArray())
        {
            if (body.IsDestroyed || !body.gameObject.activeInHierarchy || body.IsBeingHeld()) continue;
            body.velocity = body.velocity + new Vec2(Fix.Zero, Gravity * body.gravityScale * dt);
            body.position = body.position + body.velocity * dt;
            GrenadeExplode explode = body.GetComponent<GrenadeExplode>();
            DPhysicsCircle circle = body.GetComponent<DPhysicsCircle>();
            if (explode == null || circle == null) continue;
            if (body.position.y < SceneBounds.WaterHeight)
            {
                explode.OnCollide(new CollisionInformation { layer = water });
                continue;
            }
            foreach (PhysicsShape c in Live(1 << wall))
            {
                if (body.IsDestroyed) break;
                if (c.gameObject != body.gameObject && c.Distance((double)body.position.x, (double)body.position.y) <= circle.Radius)
                    explode.OnCollide(new CollisionInformation { layer = wall, colliderPP = c.Parent });
            }
        }
        if (beamsThisFrame > 0 && !beamsRaycast)
        {
            UpdateBeams();
            beamsRaycast = true;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateBeams()
    {
        for (int ind = 0; ind < beamsThisFrame; ind++) RaycastBeam(ind);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RaycastBeam(int ind)
    {
        RaycastInformation hit = RaycastToClosest(beamBodies[ind].position, beamBodies[ind].direction, maxBeamDistance, beamHitMask);
        beamBodies[ind].distance = hit.nearDist;
        beamIsReflected[ind] = false;
        beamReflectionDistance[ind] = Fix.Zero;
        beamRaycastHitRRs[ind] = hit.HitSomething() ? hit.pp.fixTrans : null;
    }

    /// <summary>Clears every beam, for a new round.</summary>
    internal void ResetBeams()
    {
        beamsThisFrame = 0;
        beamsRaycast = false;
        Array.Clear(beamBodies);
    }
}

public class StickyRoundedRectangle : MonoUpdatable
{
    public int pickupPlayerFrames;

    private DPhysicsRoundedRect Shape => GetComponent<DPhysicsRoundedRect>();

    public GameObject ThisGameObject() => gameObject;
    public SpriteRenderer GetSpriteRenderer() => GetComponent<SpriteRenderer>();
    public BoplBody GetGroundBody() => GetComponent<BoplBody>();

    public Vec2 GetClosestPoint(Vec2 pos)
    {
        (double x, double y) = ((double)pos.x, (double)pos.y);
        double d = Shape.Distance(x, y);
        (double nx, double ny) = Shape.Normal(x, y);
        return new Vec2((Fix)(x - nx * d), (Fix)(y - ny * d));
    }

    /// <summary>The outward normal at the edge point closest to pos.</summary>
    public Vec2 currentNormal(Vec2 pos)
    {
        (double nx, double ny) = Shape.Normal((double)pos.x, (double)pos.y);
        return new Vec2((Fix)nx, (Fix)ny);
    }

    /// <summary>The edge point closest to pos as a distance along the edge, counter-clockwise from the right side's bottom.</summary>
    public Fix LocalPlayerPosFromPos(Vec2 pos, Fix offset)
    {
        DPhysicsRoundedRect s = Shape;
        (double lx, double ly) = s.ToLocal((double)pos.x, (double)pos.y);
        (double nx, double ny) = s.LocalNormal(lx, ly);
        double d = s.Distance((double)pos.x, (double)pos.y);
        double bx = lx - nx * d, by = ly - ny * d, along = 0, best = double.MaxValue, result = 0;
        foreach (Segment seg in Segments(s))
        {
            (double u, double dist) = seg.Project(bx, by);
            if (dist < best) { best = dist; result = along + u; }
            along += seg.Length;
        }
        return (Fix)result;
    }

    /// <summary>The edge point at that distance along the edge, moved out along the normal by offset.</summary>
    public Vec2 PositionFromLocalPlayerPos(Fix localPos, Fix offset)
    {
        DPhysicsRoundedRect s = Shape;
        Segment[] segs = Segments(s).ToArray();
        double total = segs.Sum(g => g.Length), u = ((double)localPos % total + total) % total;
        foreach (Segment seg in segs)
        {
            if (u <= seg.Length || seg == segs[^1])
            {
                (double x, double y, double nx, double ny) = seg.At(Math.Min(u, seg.Length));
                return s.ToWorld(x + nx * (double)offset, y + ny * (double)offset);
            }
            u -= seg.Length;
        }
        return Vec2.zero;
    }

    /// <summary>The edge in the shape's frame: four sides, each followed by its rounded corner.</summary>
    private static IEnumerable<Segment> Segments(DPhysicsRoundedRect s)
    {
        double ex = s.Ex, ey = s.Ey, r = s.R;
        double[] cx = { ex, -ex, -ex, ex }, cy = { ey, ey, -ey, -ey }, snx = { 1, 0, -1, 0 }, sny = { 0, 1, 0, -1 };
        for (int k = 0; k < 4; k++)
        {
            int prev = (k + 3) % 4;
            yield return new Segment(cx[prev] + snx[k] * r, cy[prev] + sny[k] * r, cx[k] + snx[k] * r, cy[k] + sny[k] * r, snx[k], sny[k]);
            if (r > 0) yield return new Segment(cx[k], cy[k], r, k * Math.PI / 2);
        }
    }

    private sealed class Segment
    {
        private readonly double _ax, _ay, _bx, _by, _nx, _ny, _r, _start;
        private readonly bool _arc;
        public readonly double Length;

        public Segment(double ax, double ay, double bx, double by, double nx, double ny)
        {
            (_ax, _ay, _bx, _by, _nx, _ny) = (ax, ay, bx, by, nx, ny);
            Length = Math.Sqrt((bx - ax) * (bx - ax) + (by - ay) * (by - ay));
        }

        public Segment(double cx, double cy, double r, double start)
        {
            (_ax, _ay, _r, _start, _arc) = (cx, cy, r, start, true);
            Length = r * Math.PI / 2;
        }

        public (double x, double y, double nx, double ny) At(double u)
        {
            if (_arc)
            {
                double phi = _start + u / _r;
                return (_ax + Math.Cos(phi) * _r, _ay + Math.Sin(phi) * _r, Math.Cos(phi), Math.Sin(phi));
            }
            double t = Length > 0 ? u / Length : 0;
            return (_ax + (_bx - _ax) * t, _ay + (_by - _ay) * t, _nx, _ny);
        }

        public (double u, double dist) Project(double x, double y)
        {
            double u;
            if (_arc)
            {
                double phi = Math.Atan2(y - _ay, x - _ax) - _start;
                phi = (phi % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI);
                if (phi > Math.PI * 1.25) phi = 0;
                u = Math.Min(phi, Math.PI / 2) * _r;
            }
            else
            {
                u = Length > 0 ? Math.Clamp(((x - _ax) * (_bx - _ax) + (y - _ay) * (_by - _ay)) / Length, 0, Length) : 0;
            }
            (double px, double py, _, _) = At(u);
            return (u, Math.Sqrt((x - px) * (x - px) + (y - py) * (y - py)));
        }
    }
}
