/*
 * Drives game classes directly on a running Session rather than through play. Each test builds a
 * session, waits briefly, calls one class's public methods and checks the results against content
 * models, media player and sound state, the session's text output or pixels read back from a
 * texture. Helpers read raw bytes from graphics resources and project a world position to a screen
 * point with the session camera. The picking tests use that projection to aim at what is drawn.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace ChristTree.Tests
{
    // Job 16: the public calls that nothing in the game makes, each through its class, on a loaded game.
    public class ClassTests
    {
        /// <summary>
        /// Fixed frame of 20 ms with zero total time. Twenty-five of them make half a second and
        /// fifty make a full second.
        /// </summary>
        static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(20));

        /// <summary>
        /// Copies a resource's first size bytes into a fresh array so two buffers can be compared
        /// byte for byte.
        /// </summary>
        static byte[] Bytes(GraphicsResource resource, int size)
        {
            byte[] data = new byte[size];
            resource.GetData(data);
            return data;
        }

        /// <summary>
        /// Projects through world, the camera's view and projection and the device viewport, then
        /// drops depth to leave the pixel where the position appears.
        /// </summary>
        static Vector2 OnScreen(Session s, Vector3 position, Matrix world)
        {
            Camera camera = s.Get<Camera>("camera");
            Vector3 p = s.Game.GraphicsDevice.Viewport.Project(position, camera.Projection, camera.View, world);
            return new Vector2(p.X, p.Y);
        }

        [Fact]
        public void HDMeshJoinsAllMeshesIntoOneBufferAndDrawsThemInFurLayers()
        {
            using (Session s = new Session().Wait(0.02))
            {
                Model model = s.Game.Content.Load<Model>("Models/TreeX");
                Effect fur = s.Game.Content.Load<Effect>("Shaders/FurEffect");
                Camera camera = s.Get<Camera>("camera");
                HDMesh mesh = new HDMesh();
                mesh.importModel(model, s.Game.GraphicsDevice);

                // Concatenating each mesh's buffers in mesh order gives exactly what the joined
                // buffers must hold. The indices are therefore expected unchanged, not offset per
                // mesh.
                byte[] vertices = model.Meshes.SelectMany(m => Bytes(m.VertexBuffer, m.VertexBuffer.SizeInBytes)).ToArray();
                byte[] indices = model.Meshes.SelectMany(m => Bytes(m.IndexBuffer, m.IndexBuffer.SizeInBytes)).ToArray();
                VertexBuffer vertexBuffer = Session.Field<VertexBuffer>(mesh, "vertexBuffer");
                IndexBuffer indexBuffer = Session.Field<IndexBuffer>(mesh, "indexBuffer");
                Assert.Equal(8, model.Meshes.Count);
                Assert.Equal(vertices, Bytes(vertexBuffer, vertexBuffer.SizeInBytes));
                Assert.Equal(indices, Bytes(indexBuffer, indexBuffer.SizeInBytes));

                mesh.setEffect(fur);
                mesh.setTextures(s.Game.Content.Load<Texture2D>("Models/fur"), s.Game.Content.Load<Texture2D>("Models/fur_tree"),
                    s.Game.Content.Load<Texture2D>("Models/bark"));
                mesh.setParameters(1.6f, 8);
                mesh.DrawTree(Frame, s.Game.GraphicsDevice, camera.View, camera.Projection);
                // After drawing with 8 layers, the effect is expected to be left at 7/8 = 0.875.
                Assert.Equal(7f / 8, fur.Parameters["CurrentLayer"].Value);

                // Drawing HotSpot02 must leave mesh 3's effect textured and placed by the
                // mesh.bones entry of that mesh's parent bone.
                mesh.DrawHotSpot(camera.View, camera.Projection, "HotSpot02");
                BasicEffect effect = (BasicEffect)model.Meshes[3].Effects[0];
                Assert.True(effect.TextureEnabled);
                Assert.Equal(mesh.bones[model.Meshes[3].ParentBone.Index], effect.World);
            }
        }

        [Fact]
        public void ObjectPickingFindsTheTrunkAndNothingInTheSky()
        {
            using (Session s = new Session().Wait(0.02))
            {
                Model model = s.Game.Content.Load<Model>("Models/TreeX");
                Matrix[] bones = new Matrix[model.Bones.Count];
                model.CopyAbsoluteBoneTransformsTo(bones);
                Camera camera = s.Get<Camera>("camera");
                // Mesh 0's bounding-sphere centre, projected with an identity world, lands on the
                // trunk. Pixel (5, 5) near the top-left corner is expected to hit nothing.
                Vector2 trunk = OnScreen(s, model.Meshes[0].BoundingSphere.Center, Matrix.Identity);

                Assert.Equal("Main", ObjectPicking.PickObject(trunk, model, Matrix.Identity, bones, camera.View, camera.Projection, null));
                Assert.Null(ObjectPicking.PickObject(new Vector2(5, 5), model, Matrix.Identity, bones, camera.View, camera.Projection, null));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void PickingAScreenPointFindsTheSpotDrawnThere(bool lights)
        {
            using (Session s = new Session().Wait(0.02))
            {
                TheTree tree = s.Tree;
                Camera camera = s.Get<Camera>("camera");
                // Shaking every branch and then waiting 0.2 means the spots are projected with
                // whatever displacement the shake has left, not only at rest.
                foreach (TheTree.Branch b in tree.Branches)
                    tree.ShakeBranch(b, 0.02f);
                s.Wait(0.2);
                foreach (TheTree.Branch b in tree.Branches)
                    foreach (TheTree.GlassBall spot in lights ? b.lights : b.glassBalls)
                    {
                        // The picked spot below is projected with the same
                        // displacement-times-PositionMatrix product, so both points are in the
                        // same screen space.
                        Vector2 point = OnScreen(s, spot.hotSpot.Center, b.displacement * spot.PositionMatrix);
                        TheTree.GlassBall picked = lights ? tree.PickLightSpot(point, camera.View, camera.Projection)
                            : tree.PickHotSpot(point, camera.View, camera.Projection);

                        // a spot in front may cover it: it must be drawn at the point (a spot is at most 16 pixels in radius here)
                        Assert.Equal(lights, picked.isLight);
                        Assert.InRange((OnScreen(s, picked.hotSpot.Center, picked.Parent.displacement * picked.PositionMatrix) - point).Length(), 0, 16);
                    }
                Assert.Null(lights ? tree.PickLightSpot(new Vector2(5, 5), camera.View, camera.Projection)
                    : tree.PickHotSpot(new Vector2(5, 5), camera.View, camera.Projection));
            }
        }

        [Fact]
        public void AudioManagerPlaysPausesAndResumesSongsAndPlaysSounds()
        {
            using (Session s = new Session().Wait(0.02))
            {
                AudioManager audio = s.Get<AudioManager>("soundManager");
                // music unloaded and the same song loaded again plays again
                audio.LoadSong("Silent Night", true);
                audio.UnloadContentMusic();
                audio.LoadSong("Silent Night", true);
                // Split counts occurrences as parts minus one: output holding the song line twice
                // splits into three parts, giving 2.
                Assert.Equal(2, s.Output.Split("(song: Silent Night)").Length - 1);

                audio.LoadAlbum(new[] { "Silent Night", "We Wish You" }, false);
                audio.PlaySong("We Wish You");
                Assert.Contains("(song: We Wish You)", s.Output);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                audio.PauseSong();
                Assert.Equal(MediaState.Paused, MediaPlayer.State);
                audio.ResumeSong();
                Assert.Equal(MediaState.Playing, MediaPlayer.State);

                audio.PlaySound("bottle");
                Assert.Contains("(sound: bottle)", s.Output);

                // finished sounds free their slots for later ones, which pause and resume
                for (int i = 0; i < 130; i++)
                    audio.PlaySound("bottle");
                s.Wait(0.25);
                SoundEffectInstance sound = audio.PlaySound("bottle");
                audio.PauseSound();
                Assert.Equal(SoundState.Paused, sound.State);
                audio.ResumeSound();
                Assert.Equal(SoundState.Playing, sound.State);

                // a disabled manager starts its sounds paused
                audio.Enabled = false;
                Assert.Equal(SoundState.Paused, audio.PlaySound("bottle").State);
            }
        }

        [Fact]
        public void FadeSongTakesTheVolumeDownOverItsDurationAndThenLeavesIt()
        {
            using (Session s = new Session().Wait(0.02))
            {
                AudioManager audio = s.Get<AudioManager>("soundManager");
                audio.MusicVolume = 0.5f;
                // Fading from 0.5 to 0 over 1 s takes 25 frames of 20 ms to reach 0.5 s, which is
                // halfway, giving 0.25 to four decimals. Twenty-five more frames reach 1 s and
                // exactly 0.
                audio.FadeSong(0, TimeSpan.FromSeconds(1));
                for (int i = 0; i < 25; i++)
                    audio.Update(Frame);
                Assert.Equal(0.25f, MediaPlayer.Volume, 4);
                for (int i = 0; i < 25; i++)
                    audio.Update(Frame);
                Assert.Equal(0f, MediaPlayer.Volume);

                // Once the fade is over, a new MusicVolume shows on the next update, so the
                // finished fade no longer holds the volume down.
                audio.MusicVolume = 0.8f;
                audio.Update(Frame);
                Assert.Equal(0.8f, MediaPlayer.Volume);
            }
        }

        [Theory]
        [InlineData(0f, 255, 255, 255)]
        [InlineData(0.5f, 80, 111, 255)]
        public void MakeTransparentClearsBlackAndFadesPixelsDarkerThanTheThreshold(float threshold, int grey, int red, int white)
        {
            using (Session s = new Session().Wait(0.02))
            {
                Texture2D texture = new Texture2D(s.Game.GraphicsDevice, 2, 2);
                texture.SetData(new[] { Color.Black, new Color(40, 40, 40), new Color(255, 0, 0), Color.White });
                Utils.MakeTransparent(ref texture, threshold);

                Color[] pixels = new Color[4];
                texture.GetData(pixels);
                Assert.Equal(new[] { 0, grey, red, white }, pixels.Select(p => (int)p.A));
                // The grey pixel keeps its 40 colour channels, and only its alpha changes.
                Assert.Equal(new Color(40, 40, 40, (byte)grey), pixels[1]);
            }
        }
    }
}
