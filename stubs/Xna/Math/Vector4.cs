// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Vector4: real math in XNA's conventions
// (row vectors), handed on to System.Numerics.
using System;
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Only fields, the System.Numerics reinterpretation and exact per-component equality, without
    /// XNA's vector arithmetic.
    /// </summary>
    public struct Vector4 : IEquatable<Vector4>
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Vector4(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        internal System.Numerics.Vector4 ToNumerics() => Unsafe.BitCast<Vector4, System.Numerics.Vector4>(this);
        internal static Vector4 FromNumerics(System.Numerics.Vector4 v) => Unsafe.BitCast<System.Numerics.Vector4, Vector4>(v);

        public static bool operator ==(Vector4 a, Vector4 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z && a.W == b.W;
        public static bool operator !=(Vector4 a, Vector4 b) => !(a == b);

        public bool Equals(Vector4 other) => this == other;
        public override bool Equals(object obj) => obj is Vector4 v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z, W);
    }
}
