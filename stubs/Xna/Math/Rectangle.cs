// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Rectangle: integer rectangle as in XNA.
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Offers only fields and field-by-field equality, none of XNA's Contains, Intersects or edge
    /// properties.
    /// </summary>
    public struct Rectangle : IEquatable<Rectangle>
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public static bool operator ==(Rectangle a, Rectangle b) =>
            a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Rectangle a, Rectangle b) => !(a == b);

        public bool Equals(Rectangle other) => this == other;
        public override bool Equals(object obj) => obj is Rectangle r && this == r;
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
    }
}
