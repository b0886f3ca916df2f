using BoplFixedMath;
using UnityEngine;

namespace BoplGooSwap;

/// <summary>
/// One live goo patch: who threw it, the platform it sits on, its position in the platform's local terms,
/// its size and colour, and its visual.
/// </summary>
internal sealed class GooPatch
{
    public int OwnerId;
    public StickyRoundedRectangle Platform;
    /// <summary>
    /// Stored in the platform's local terms, so WorldPoint is recomputed from the platform on each
    /// call.
    /// </summary>
    public Fix LocalPos;
    public Fix Radius;
    public Color Tint; // the thrower's color
    /// <summary>The patch's visual object and its renderer.</summary>
    public GameObject Visual;
    public SpriteRenderer VisualRenderer;

    /// <summary>
    /// The second argument, zero, offsets nothing from the stored point.
    /// </summary>
    public Vec2 WorldPoint() => Platform.PositionFromLocalPlayerPos(LocalPos, Fix.Zero);
}

/// <summary>
/// One goo shot in flight: the platform and local point it's headed for, its size and colour, how much of its
/// flight time remains out of the total, where it started, its arc, where it last dripped, and its visual.
/// </summary>
internal sealed class GooShot
{
    public int OwnerId;
    public StickyRoundedRectangle Platform;
    public Fix LocalPos;
    public Fix Radius;
    public Color Tint;
    /// <summary>
    /// Remaining out of Total gives the share of the flight still to go.
    /// </summary>
    public Fix Remaining;
    public Fix Total;
    public Vector2 Start;
    public float Arc;
    public Vector2 LastDrip;
    public GameObject Visual;
    public SpriteRenderer VisualRenderer;
}
