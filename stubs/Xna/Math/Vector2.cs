// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Vector2: real math in XNA's conventions,
// handed on to System.Numerics.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Reinterprets itself as System.Numerics.Vector2 only for Length. Arithmetic and exact
    /// equality are written out per component.
    /// </summary>
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static Vector2 Zero => new Vector2(0f, 0f);

        internal System.Numerics.Vector2 ToNumerics() => Unsafe.BitCast<Vector2, System.Numerics.Vector2>(this);
        internal static Vector2 FromNumerics(System.Numerics.Vector2 v) => Unsafe.BitCast<System.Numerics.Vector2, Vector2>(v);

        public float Length()
        {
            return ToNumerics().Length();
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator -(Vector2 v) => new Vector2(-v.X, -v.Y);
        public static Vector2 operator *(Vector2 v, float s) => new Vector2(v.X * s, v.Y * s);
        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public bool Equals(Vector2 other) => this == other;
        public override bool Equals(object obj) => obj is Vector2 v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y);

    }
}
