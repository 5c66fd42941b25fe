/*
 * Draws a cube model textured with a cube map and centred on the camera, so the sky never gets
 * nearer as the camera moves. LoadContent is this class's own public method, so the caller must
 * invoke it before DrawCube. DrawCube saves the depth-write and cull states, changes them for the
 * cube, and puts them back afterwards.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ChristTree
{
    public class SkyBox : GameComponent
    {
        // the cube has a half-size of 1; scale it between the near and far planes
        const float Size = 100;

        Model model;
        TextureCube texture;
        Effect effect;

        public SkyBox(Game game)
            : base(game)
        { }

        public void LoadContent()
        {
            model = Game.Content.Load<Model>("Models/SkyBox");
            texture = Game.Content.Load<TextureCube>("Textures/Park512b");
            effect = Game.Content.Load<Effect>("Shaders/SkyBox");
            // Replaces each part's effect, so mesh.Draw renders with the sky shader.
            foreach (ModelMesh mesh in model.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = effect;
        }

        public void DrawCube(GameTime gameTime, Matrix view, Matrix projection, Vector3 cameraPosition)
        {
            RenderState renderState = Game.GraphicsDevice.RenderState;
            // Saved so the caller's state is restored after drawing.
            bool depthWrite = renderState.DepthBufferWriteEnable;
            CullMode cullMode = renderState.CullMode;
            renderState.DepthBufferWriteEnable = false;
            // With culling off, the faces are drawn when seen from inside the cube.
            renderState.CullMode = CullMode.None;

            effect.Parameters["View"].SetValue(view);
            effect.Parameters["Projection"].SetValue(projection);
            effect.Parameters["CubeTexture"].SetValue(texture);
            foreach (ModelMesh mesh in model.Meshes)
            {
                // The bone transform comes first, then scaling to ±100, then a move to the camera.
                effect.Parameters["World"].SetValue(mesh.ParentBone.Transform * Matrix.CreateScale(Size) * Matrix.CreateTranslation(cameraPosition));
                mesh.Draw();
            }

            renderState.DepthBufferWriteEnable = depthWrite;
            renderState.CullMode = cullMode;
        }
    }
}
