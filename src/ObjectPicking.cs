using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ChristTree
{
    /// <summary>
    /// Static helpers that turn a screen position into a world-space ray and test it against mesh
    /// bounding spheres. They are coarse tests: a hit on a sphere is not a hit on a triangle.
    /// </summary>
    public class ObjectPicking
    {
        /// <summary>
        /// Must be assigned before any pick, because CalculateCursorRay reads its Viewport.
        /// </summary>
        public static GraphicsDevice device;

        public ObjectPicking()
        {
        }

        /// <summary>
        /// Returns the name of the first mesh whose bounding sphere the cursor ray hits, or null
        /// when none is hit.
        /// </summary>
        public static string PickObject(Vector2 cursorPosition, Model model, Matrix modelTransform, Matrix[] bones,
            Matrix view, Matrix projection, string _meshName)
        {
            Ray cursorRay = CalculateCursorRay(cursorPosition, projection, view);

            return RayIntersectsModel(cursorRay, model, modelTransform, bones, _meshName);
        }


        public static Ray CalculateCursorRay(Vector2 Position, Matrix projectionMatrix, Matrix viewMatrix)
        {
            //create 2 positions of the mouse on the screen, one that is on the far clip plane, one that is on the near clip plane

            // notice that the Z value of the screenspace position is 0 for the position on the near clip plane, while the z value is 1 for the position at the far clip plane.

            Vector3 nearScreenPoint = new Vector3(Position, 0);
            // Screen depth 0 unprojects onto the near clip plane and depth 1 onto the far plane,
            // so the two points span the visible depth under the cursor.
            Vector3 farScreenPoint = new Vector3(Position, 1);

            Vector3 nearPoint;
            Vector3 farPoint;

            // unprojecting the screen space positions gives us the world space positions.
            nearPoint = device.Viewport.Unproject(nearScreenPoint, projectionMatrix, viewMatrix, Matrix.Identity);
            // Identity world, because the points are wanted in world space rather than in some
            // model's space.
            farPoint = device.Viewport.Unproject(farScreenPoint, projectionMatrix, viewMatrix, Matrix.Identity);

            // find the direction vector that goes from the nearPoint to the farPoint and normalize it…

            Vector3 direction = farPoint - nearPoint;

            direction.Normalize();

            // and then create a new ray using nearPoint as the source.
            return new Ray(nearPoint, direction);
        }


        public static bool RayIntersectsSphere(Ray ray, BoundingSphere sphere, Matrix transform)
        {
            // Apply the supplied transformation matrix to the bounding sphere.
            sphere = TransformBoundingSphere(sphere, transform);

            // Perform the ray to sphere intersection test.
            if (sphere.Intersects(ray).HasValue)
                return true;
            else
                return false;
        }

        // tests for intersection between the ray and the model, by applying the correct transformation matrix to the meshes' original bounding sphere and performing the ray-sphere 
        // intersection test for each mesh.
        static string RayIntersectsModel(Ray ray, Model model,
            Matrix worldTransform, Matrix[] absoluteBoneTransforms, string _meshName)
        {
            // Loop over all meshes that belong to this model.
            for (int index = 0; index < model.Meshes.Count; index++)
            {
                ModelMesh mesh = model.Meshes[index];

                // A null name tests every mesh. Otherwise the match is a case-sensitive substring,
                // so "Ball" also matches "Ball12".
                if (_meshName != null)
                {
                    if (!mesh.Name.Contains(_meshName))
                        continue;
                }

                // calculate the transformation matrix that belongs to this particular mesh
                Matrix meshTransform = absoluteBoneTransforms[mesh.ParentBone.Index] * worldTransform;

                // Apply the meshTransform to the mesh's default (untransformed) BoundingSphere.
                BoundingSphere transformedSphere = TransformBoundingSphere(mesh.BoundingSphere, meshTransform);

                // if a collision occurred, break out of the loop XNA-style
                if (transformedSphere.Intersects(ray).HasValue)
                {
                    // Meshes are tried in model order, so the first hit wins even when another
                    // mesh lies nearer the camera.
                    return mesh.Name;
                }
            }

            return null;
        }


        static BoundingSphere TransformBoundingSphere(BoundingSphere sphere, Matrix transform)
        {
            BoundingSphere transformedSphere;
            Vector3 scale = new Vector3(sphere.Radius);

            // we’d like to multiply our sphere's radius by the highest scale value in the transformation matrix. So we transform the size vector using TransformNormal, 
            // and then find its highest value.
            scale = Vector3.TransformNormal(scale, transform);
            // The largest scaled axis keeps the sphere enclosing the mesh under non-uniform scale.
            // For example, radius 2 under scale (1, 3, 1) becomes 6. TransformNormal ignores
            // translation, which is handled for the centre below.
            transformedSphere.Radius = Math.Max(scale.X, Math.Max(scale.Y, scale.Z));

            // Transform the center of the bounding sphere by the transformation matrix.
            transformedSphere.Center = Vector3.Transform(sphere.Center, transform);

            return transformedSphere;
        }
    }
}
