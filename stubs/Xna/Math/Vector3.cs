// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Vector3: real math in XNA's conventions
// (row vectors, right-handed), handed on to System.Numerics.
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Reinterprets itself as System.Numerics.Vector3 for length, distance, dot and both
    /// transforms, and writes out the component operators itself. It offers only a subset of XNA's
    /// Vector3 members.
    /// </summary>
    public struct Vector3 : IEquatable<Vector3>
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public Vector3(float value)
        {
            X = value;
            Y = value;
            Z = value;
        }

        public Vector3(Vector2 value, float z)
        {
            X = value.X;
            Y = value.Y;
            Z = z;
        }

        public static Vector3 Zero => new Vector3(0f, 0f, 0f);
        public static Vector3 One => new Vector3(1f, 1f, 1f);
        public static Vector3 Up => new Vector3(0f, 1f, 0f);

        internal System.Numerics.Vector3 ToNumerics() => Unsafe.BitCast<Vector3, System.Numerics.Vector3>(this);
        internal static Vector3 FromNumerics(System.Numerics.Vector3 v) => Unsafe.BitCast<System.Numerics.Vector3, Vector3>(v);

        public float Length()
        {
            return ToNumerics().Length();
        }

        public float LengthSquared()
        {
            return ToNumerics().LengthSquared();
        }

        public void Normalize()
        {
            float inv = 1f / Length();
            X *= inv;
            Y *= inv;
            Z *= inv;
        }

        public static float Distance(Vector3 value1, Vector3 value2)
        {
            return System.Numerics.Vector3.Distance(value1.ToNumerics(), value2.ToNumerics());
        }

        public static float Dot(Vector3 vector1, Vector3 vector2)
        {
            return System.Numerics.Vector3.Dot(vector1.ToNumerics(), vector2.ToNumerics());
        }

        public static Vector3 Transform(Vector3 position, Matrix matrix)
        {
            return FromNumerics(System.Numerics.Vector3.Transform(position.ToNumerics(), matrix.ToNumerics()));
        }

        public static Vector3 TransformNormal(Vector3 normal, Matrix matrix)
        {
            return FromNumerics(System.Numerics.Vector3.TransformNormal(normal.ToNumerics(), matrix.ToNumerics()));
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3 operator -(Vector3 v) => new Vector3(-v.X, -v.Y, -v.Z);
        public static Vector3 operator *(Vector3 a, Vector3 b) => new Vector3(a.X * b.X, a.Y * b.Y, a.Z * b.Z);
        public static Vector3 operator *(Vector3 v, float s) => new Vector3(v.X * s, v.Y * s, v.Z * s);
        public static Vector3 operator /(Vector3 v, float d) => new Vector3(v.X / d, v.Y / d, v.Z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public bool Equals(Vector3 other) => this == other;
        public override bool Equals(object obj) => obj is Vector3 v && this == v;
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);

    }
}
