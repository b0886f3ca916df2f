// Stand-in for the game's fixed-point maths: only what the plug-in and the game's stand-in call.
// Fix is a 32.32 fixed-point number; Vec2 a pair of them.
using System;

namespace BoplFixedMath
{
    public readonly struct Fix
    {
        private const double OneRaw = 4294967296.0;
        private readonly long _raw;
        private Fix(long raw) { _raw = raw; }

        public static readonly Fix Zero = new(0);
        public static readonly Fix One = new(1L << 32);
        public static readonly Fix MaxValue = new(long.MaxValue);

        public static explicit operator Fix(double d) => new((long)Math.Round(d * OneRaw));
        public static explicit operator Fix(float f) => (Fix)(double)f;
        public static explicit operator Fix(long l) => new(l << 32);
        public static explicit operator float(Fix f) => (float)(f._raw / OneRaw);
        public static explicit operator double(Fix f) => f._raw / OneRaw;

        public static Fix operator +(Fix a, Fix b) => new(a._raw + b._raw);
        public static Fix operator -(Fix a, Fix b) => new(a._raw - b._raw);
        public static Fix operator -(Fix a) => new(-a._raw);
        public static Fix operator *(Fix a, Fix b) => new((long)(((Int128)a._raw * b._raw) >> 32));
        public static Fix operator /(Fix a, Fix b) => new((long)(((Int128)a._raw << 32) / b._raw));
        public static bool operator <(Fix a, Fix b) => a._raw < b._raw;
        public static bool operator >(Fix a, Fix b) => a._raw > b._raw;
        public static bool operator <=(Fix a, Fix b) => a._raw <= b._raw;
        public static bool operator >=(Fix a, Fix b) => a._raw >= b._raw;
        public static bool operator ==(Fix a, Fix b) => a._raw == b._raw;
        public static bool operator !=(Fix a, Fix b) => a._raw != b._raw;

        public static Fix Min(Fix a, Fix b) => a < b ? a : b;
        public static Fix Max(Fix a, Fix b) => a > b ? a : b;
        public static Fix Sqrt(Fix f) => f <= Zero ? Zero : (Fix)Math.Sqrt((double)f);

        public override bool Equals(object obj) => obj is Fix f && f._raw == _raw;
        public override int GetHashCode() => _raw.GetHashCode();
        public override string ToString() => ((double)this).ToString("0.###");
    }
}

public struct Vec2
{
    public BoplFixedMath.Fix x, y;
    public Vec2(BoplFixedMath.Fix x, BoplFixedMath.Fix y) { this.x = x; this.y = y; }

    public static Vec2 zero => default;
    public static Vec2 operator +(Vec2 a, Vec2 b) => new(a.x + b.x, a.y + b.y);
    public static Vec2 operator -(Vec2 a, Vec2 b) => new(a.x - b.x, a.y - b.y);
    public static Vec2 operator -(Vec2 a) => new(-a.x, -a.y);
    public static Vec2 operator *(Vec2 a, BoplFixedMath.Fix f) => new(a.x * f, a.y * f);
    public static explicit operator UnityEngine.Vector3(Vec2 v) => new((float)v.x, (float)v.y, 0f);

    public static BoplFixedMath.Fix Dot(Vec2 a, Vec2 b) => a.x * b.x + a.y * b.y;
    public static BoplFixedMath.Fix SqrMagnitude(Vec2 v) => Dot(v, v);
    public static Vec2 ComplexMul(Vec2 a, Vec2 b) => new(a.x * b.x - a.y * b.y, a.x * b.y + a.y * b.x);

    /// <summary>The unit vector along v, or zero for a zero vector.</summary>
    public static Vec2 NormalizedSafe(Vec2 v)
    {
        BoplFixedMath.Fix length = BoplFixedMath.Fix.Sqrt(SqrMagnitude(v));
        return length == BoplFixedMath.Fix.Zero ? zero : new Vec2(v.x / length, v.y / length);
    }

    public override string ToString() => $"({x}, {y})";
}
