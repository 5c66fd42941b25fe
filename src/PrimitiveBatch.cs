/*
 * Collects coloured vertices between Begin and End and draws them with a BasicEffect that uses
 * vertex colours. Begin sets the primitive type and camera and clears the list. End works out the
 * primitive count and issues one DrawUserPrimitives per effect pass. The vertices stay in the list
 * after End until the next Begin.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ChristTree
{
    public class PrimitiveBatch
    {
        GraphicsDevice device;
        BasicEffect basicEffect;
        VertexDeclaration vertexDeclaration;
        List<VertexPositionColor> vertices = new List<VertexPositionColor>();
        PrimitiveType primitiveType;

        public PrimitiveBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
            basicEffect = new BasicEffect(device, null);
            basicEffect.VertexColorEnabled = true;
            vertexDeclaration = new VertexDeclaration(device, VertexPositionColor.VertexElements);
        }

        public void Begin(PrimitiveType primitiveType, Matrix view, Matrix projection)
        {
            this.primitiveType = primitiveType;
            vertices.Clear();
            basicEffect.World = Matrix.Identity;
            basicEffect.View = view;
            basicEffect.Projection = projection;
        }

        public void AddVertex(Vector3 position, Color color)
        {
            vertices.Add(new VertexPositionColor(position, color));
        }

        public void End()
        {
            int n = vertices.Count;
            // For 7 vertices: LineList gives 3 lines, with the last vertex ignored. TriangleList
            // gives 2, LineStrip 6 and TriangleStrip 5. Any other type, such as PointList, counts
            // one primitive per vertex.
            int count = primitiveType == PrimitiveType.LineList ? n / 2
                : primitiveType == PrimitiveType.TriangleList ? n / 3
                : primitiveType == PrimitiveType.LineStrip ? n - 1
                : primitiveType == PrimitiveType.TriangleStrip ? n - 2
                : n;
            // Too few vertices, such as one vertex for a LineList or none at all, draws nothing.
            if (count <= 0)
                return;

            device.VertexDeclaration = vertexDeclaration;
            basicEffect.Begin();
            foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                // Copies the vertex list to a new array on every pass.
                device.DrawUserPrimitives(primitiveType, vertices.ToArray(), 0, count);
                pass.End();
            }
            basicEffect.End();
        }
    }
}
