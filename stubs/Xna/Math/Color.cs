// Stand-in for XNA 3.1's Color (here in Microsoft.Xna.Framework, as the game's code uses it):
// four bytes R, G, B, A; float channels clamped to 0..1 and rounded as XNA does.
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// The fields sit in memory in R, G, B, A order, unlike XNA 3.1, whose Color is a packed 32-bit
    /// value with blue in the lowest byte and alpha in the highest, so code that reads or writes
    /// raw bytes sees a different order here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Color : IEquatable<Color>
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
            A = 255;
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        public Color(float r, float g, float b, float a)
        {
            R = ToByte(r);
            G = ToByte(g);
            B = ToByte(b);
            A = ToByte(a);
        }

        // XNA's PackUNorm: NaN is 0, clamp to 0..1, scale by 255, round to nearest (ties to even).
        private static byte ToByte(float value)
        {
            if (float.IsNaN(value))
            {
                return 0;
            }
            return (byte)MathF.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }

        public Vector3 ToVector3()
        {
            return new Vector3(R / 255f, G / 255f, B / 255f);
        }

        public Vector4 ToVector4()
        {
            return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);
        }

        // XNA's fixed-point blend: amount clamped to 0..1 in 16-bit steps.
        public static Color Lerp(Color value1, Color value2, float amount)
        {
            int t = (int)MathF.Round(Math.Clamp(float.IsNaN(amount) ? 0f : amount, 0f, 1f) * 65536f);
            return new Color(
                (byte)(value1.R + (((value2.R - value1.R) * t) >> 16)),
                (byte)(value1.G + (((value2.G - value1.G) * t) >> 16)),
                (byte)(value1.B + (((value2.B - value1.B) * t) >> 16)),
                (byte)(value1.A + (((value2.A - value1.A) * t) >> 16)));
        }

        public static bool operator ==(Color a, Color b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        public static bool operator !=(Color a, Color b) => !(a == b);

        public bool Equals(Color other) => this == other;
        public override bool Equals(object obj) => obj is Color c && this == c;
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);

        public static Color Black => new Color(0, 0, 0, 255);
        public static Color White => new Color(255, 255, 255, 255);
        public static Color Snow => new Color(255, 250, 250, 255);
        public static Color WhiteSmoke => new Color(245, 245, 245, 255);
        public static Color Yellow => new Color(255, 255, 0, 255);
        public static Color Green => new Color(0, 128, 0, 255);
        public static Color DarkGreen => new Color(0, 100, 0, 255);
        public static Color SeaGreen => new Color(46, 139, 87, 255);
        public static Color Red => new Color(255, 0, 0, 255);
        public static Color Blue => new Color(0, 0, 255, 255);
        public static Color SlateBlue => new Color(106, 90, 205, 255);
        public static Color SkyBlue => new Color(135, 206, 235, 255);
        public static Color Violet => new Color(238, 130, 238, 255);
        public static Color Purple => new Color(128, 0, 128, 255);
        public static Color Orange => new Color(255, 165, 0, 255);
        public static Color Silver => new Color(192, 192, 192, 255);
        public static Color Gray => new Color(128, 128, 128, 255);
        public static Color DarkGray => new Color(169, 169, 169, 255);
    }
}
