// Stand-in for XNA 3.1 Microsoft.Xna.Framework.BoundingSphere: real math in XNA's conventions.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;

        public BoundingSphere(Vector3 center, float radius)
        {
            Center = center;
            Radius = radius;
        }

        // As XNA: 0 when the ray starts inside, else the distance to the near surface (for a unit
        // direction), null when the sphere is behind the ray or missed.
        public float? Intersects(Ray ray)
        {
            Vector3 toCenter = Center - ray.Position;
            float distanceSquared = toCenter.LengthSquared();
            float radiusSquared = Radius * Radius;
            if (distanceSquared <= radiusSquared)
            {
                return 0f;
            }
            float along = Vector3.Dot(toCenter, ray.Direction);
            if (along < 0f)
            {
                return null;
            }
            float missSquared = distanceSquared - along * along;
            if (missSquared > radiusSquared)
            {
                return null;
            }
            return along - MathF.Sqrt(radiusSquared - missSquared);
        }

        // Centre of the points' bounding box, radius the farthest point from it.
        public static BoundingSphere CreateFromPoints(IEnumerable<Vector3> points)
        {
            List<Vector3> list = new List<Vector3>(points);
            System.Numerics.Vector3 min = list[0].ToNumerics();
            System.Numerics.Vector3 max = min;
            foreach (Vector3 p in list)
            {
                min = System.Numerics.Vector3.Min(min, p.ToNumerics());
                max = System.Numerics.Vector3.Max(max, p.ToNumerics());
            }
            Vector3 center = Vector3.FromNumerics((min + max) * 0.5f);
            float radius = 0f;
            foreach (Vector3 p in list)
            {
                radius = MathF.Max(radius, Vector3.Distance(center, p));
            }
            return new BoundingSphere(center, radius);
        }
    }
}
