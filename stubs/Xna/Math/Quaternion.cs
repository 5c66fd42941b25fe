// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Quaternion: real math in XNA's conventions,
// handed on to System.Numerics.Quaternion.
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Keeps XNA's four fields in order so BitCast can reinterpret it as
    /// System.Numerics.Quaternion, which does the math.
    /// </summary>
    public struct Quaternion
    {
        public float X;
        public float Y;
        public float Z;
        public float W;

        public Quaternion(float x, float y, float z, float w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        internal System.Numerics.Quaternion ToNumerics() => Unsafe.BitCast<Quaternion, System.Numerics.Quaternion>(this);
        internal static Quaternion FromNumerics(System.Numerics.Quaternion q) => Unsafe.BitCast<System.Numerics.Quaternion, Quaternion>(q);

        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            return FromNumerics(System.Numerics.Quaternion.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        // value1's rotation followed by value2's (value2 * value1), as in XNA.
        public static Quaternion Concatenate(Quaternion value1, Quaternion value2)
        {
            return FromNumerics(System.Numerics.Quaternion.Concatenate(value1.ToNumerics(), value2.ToNumerics()));
        }

    }
}
