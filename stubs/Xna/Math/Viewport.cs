// Stand-in for XNA 3.1 Microsoft.Xna.Framework.Graphics.Viewport: the screen rectangle and depth
// range, with Project and Unproject computed exactly as XNA does.

namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// Combines world, view and projection in that order and divides by w unless w is 1. It then
    /// maps to pixels with y flipped; Unproject runs the same steps backward through the inverse.
    /// </summary>
    public struct Viewport
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public float MinDepth;
        public float MaxDepth;

        public Viewport(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            MinDepth = 0f;
            MaxDepth = 1f;
        }

        public Vector3 Project(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix matrix = world * view * projection;
            Vector3 v = Vector3.Transform(source, matrix);
            float w = source.X * matrix.M14 + source.Y * matrix.M24 + source.Z * matrix.M34 + matrix.M44;
            if (!WithinEpsilon(w, 1f))
            {
                v /= w;
            }
            v.X = (v.X + 1f) * 0.5f * Width + X;
            v.Y = (-v.Y + 1f) * 0.5f * Height + Y;
            v.Z = v.Z * (MaxDepth - MinDepth) + MinDepth;
            return v;
        }

        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix matrix = Matrix.Invert(world * view * projection);
            source.X = (source.X - X) / Width * 2f - 1f;
            source.Y = -((source.Y - Y) / Height * 2f - 1f);
            source.Z = (source.Z - MinDepth) / (MaxDepth - MinDepth);
            Vector3 v = Vector3.Transform(source, matrix);
            float w = source.X * matrix.M14 + source.Y * matrix.M24 + source.Z * matrix.M34 + matrix.M44;
            if (!WithinEpsilon(w, 1f))
            {
                v /= w;
            }
            return v;
        }

        private static bool WithinEpsilon(float a, float b)
        {
            float d = a - b;
            return -float.Epsilon <= d && d <= float.Epsilon;
        }
    }
}
