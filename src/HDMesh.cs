/*
 * Draws a model as layered shell fur. importModel records per-mesh offsets and counts, packs the
 * vertex and index bytes of all meshes into one pair of device buffers, and caches absolute bone
 * transforms. DrawTree binds each mesh's own buffers and redraws its first part once per layer
 * through the fur effect. That effect uses the textures, hair length and layer count set
 * beforehand, per-mesh Y rotations from displacements, and ten randomly placed coloured lights.
 * setTextures, setParameters, setEffect and importModel must all run before DrawTree, which reads
 * their fields without checks. DrawHotSpot redraws one named mesh with its own basic effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ChristTree {
    public class HDMesh {
        /// <summary>
        /// Per-mesh record built by importModel. The Start and Size fields are byte offsets and
        /// lengths into the packed buffers. VertexIndex and PrimitiveIndex are running totals of
        /// the vertices and primitives of earlier meshes, counted from each mesh's first part only.
        /// </summary>
        struct MeshData {
            public int VertexStartIndex;
            public int VertexBufferSize;
            public int IndexStartIndex;
            public int IndexBufferSize;
            public int VertexCount;
            public int PrimitiveCount;
            public int PrimitiveIndex;
            public int VertexIndex;
            public Texture2D Texture;
            public int BoneIndex;
            public String Name;
        }

        private VertexDeclaration vertexDeclaration;
        private VertexBuffer vertexBuffer;
        private IndexBuffer indexBuffer;
        List<MeshData> modelData = new List<MeshData>();
        public Model model3D;
        public Matrix[] bones;
        Effect furEffect;
        Vector3 displacement = Vector3.Zero;
        /// <summary>
        /// Keyed by mesh name. DrawTree turns a found value into a rotation of minus that value
        /// about Y for that mesh; a mesh without an entry gets a zero rotation.
        /// </summary>
        public Dictionary<string, float> displacements = new Dictionary<string, float>();
        Texture2D furSampler;
        Texture2D furTexture;
        Texture2D modelTexture;

        float maxHairLength;
        int nrOfLayers;

        /// <summary>
        /// DrawTree fills all ten slots and tells the effect the count is ten, so these arrays must
        /// keep this length.
        /// </summary>
        public Vector4[] lightsColors = new Vector4[10]; // assumed <= 10 lights
        public Vector3[] lightsPositions = new Vector3[10];

        Random rnd = new Random();

        public HDMesh() {

        }

        public void setTextures(Texture2D _furSampler, Texture2D _furTexture, Texture2D _modelTexture) {
            furSampler = _furSampler;
            furTexture = _furTexture;
            modelTexture = _modelTexture;
        }

        public void setParameters(float hairLength, int layers) {
            maxHairLength = hairLength;
            nrOfLayers = layers;
        }

        public void importModel(Model model, GraphicsDevice device) {
            this.model3D = model;
            int vertexStartIndex = 0;
            int indexStartIndex = 0;
            // The declaration of the first part of the first mesh is taken for the whole model.
            vertexDeclaration = model.Meshes[0].MeshParts[0].VertexDeclaration;

            int tempMeshVertices = 0;
            int tempMeshPrimitives = 0;

            // First pass: each mesh's offsets are the running byte totals before it is added. For
            // example, meshes of 1200 and 800 vertex bytes get starts 0 and 1200, and the total
            // becomes 2000.
            foreach (ModelMesh mesh in model.Meshes) {
                MeshData tempMeshData = new MeshData();
                tempMeshData.VertexStartIndex = vertexStartIndex;
                tempMeshData.VertexBufferSize = mesh.VertexBuffer.SizeInBytes;
                tempMeshData.IndexStartIndex = indexStartIndex;
                tempMeshData.IndexBufferSize = mesh.IndexBuffer.SizeInBytes;
                tempMeshData.VertexCount = mesh.MeshParts[0].NumVertices;
                tempMeshData.PrimitiveCount = mesh.MeshParts[0].PrimitiveCount;
                tempMeshData.PrimitiveIndex = tempMeshPrimitives;
                tempMeshData.VertexIndex = tempMeshVertices;
                tempMeshData.Texture = ((BasicEffect)mesh.MeshParts[0].Effect).Texture;
                tempMeshData.BoneIndex = mesh.ParentBone.Index;
                tempMeshData.Name = mesh.Name;

                vertexStartIndex += mesh.VertexBuffer.SizeInBytes;
                indexStartIndex += mesh.IndexBuffer.SizeInBytes;

                this.modelData.Add(tempMeshData);

                tempMeshVertices += mesh.MeshParts[0].NumVertices;
                tempMeshPrimitives += mesh.MeshParts[0].PrimitiveCount;
            }

            // After the loop the running totals equal the full byte sizes, so they size both
            // device buffers. The index element size comes from the first mesh and is applied to
            // the whole buffer.
            vertexBuffer = new VertexBuffer(device, vertexStartIndex, BufferUsage.WriteOnly);
            indexBuffer = new IndexBuffer(device, indexStartIndex, BufferUsage.WriteOnly, model.Meshes[0].IndexBuffer.IndexElementSize);

            byte[] vertexData = new byte[vertexStartIndex];
            byte[] indexData = new byte[indexStartIndex];

            byte[] data = null;

            // Second pass copies each mesh's raw bytes to the offset recorded for it, pairing mesh
            // i with modelData entry i because entries were added in mesh order.
            for (int i = 0; i < model.Meshes.Count; i++) {
                ModelMesh tempMesh = model.Meshes[i];
                data = new byte[tempMesh.VertexBuffer.SizeInBytes];
                tempMesh.VertexBuffer.GetData(data);
                data.CopyTo(vertexData, this.modelData[i].VertexStartIndex);
                data = null;

                data = new byte[tempMesh.IndexBuffer.SizeInBytes];
                tempMesh.IndexBuffer.GetData(data);
                data.CopyTo(indexData, this.modelData[i].IndexStartIndex);

                data = null;
            }
            data = null;

            this.vertexBuffer.SetData(vertexData);
            vertexData = null;

            indexBuffer.SetData(indexData);
            indexData = null;

            // Absolute transforms are cached here once. DrawTree and DrawHotSpot read this array,
            // so later changes to the model's bones are not seen until importModel runs again.
            bones = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(this.bones);
        }

        public void setEffect(Effect _effect) {
            this.furEffect = _effect;
        }



        public void DrawTree(GameTime gameTime, GraphicsDevice device, Matrix view, Matrix projection) {

            // Lights are generated on a draw where the first light's red channel is zero, which
            // holds on the first call because the array starts zeroed.
            if (lightsColors[0].X == 0) {
                for (int i = 0; i < 10; ++i) {
                    float r = (float)rnd.NextDouble();
                    float g = (float)rnd.NextDouble();
                    float b = (float)rnd.NextDouble();
                    // The fourth component is a weighted sum of the three random channels.
                    // Positions fall between -25 and 25 on x and z, and between -15 and 30 on y.
                    lightsColors[i] = new Vector4(r, g, b, r * 0.219f + g * .699f + b * .82f);
                    lightsPositions[i] = new Vector3((float)rnd.NextDouble() * 50 - 25, (float)rnd.NextDouble() * 45 - 15, (float)rnd.NextDouble() * 50 - 25);
                }
            }



            this.furEffect.Parameters["View"].SetValue(view);
            this.furEffect.Parameters["Projection"].SetValue(projection);

            this.furEffect.Parameters["MaxHairLength"].SetValue(this.maxHairLength);
            this.furEffect.Parameters["Displacement"].SetValue(this.displacement);
            this.furEffect.Parameters["FurTexture"].SetValue(this.furSampler);
            this.furEffect.Parameters["FurColorTexture"].SetValue(this.furTexture);
            this.furEffect.Parameters["Texture"].SetValue(this.modelTexture);

            this.furEffect.Parameters["SmallLightCount"].SetValue(10);
            this.furEffect.Parameters["SmallLightColor"].SetValue(lightsColors);
            this.furEffect.Parameters["SmallLightPosition"].SetValue(lightsPositions);

            // The effect is begun once around all meshes and layers; only the pass is begun and
            // ended per draw call.
            this.furEffect.Begin();
            for (int i = 0; i < this.model3D.Meshes.Count; i++) {
                ModelMesh tempMesh = this.model3D.Meshes[i];

                ModelMesh mesh = tempMesh;
                // A mesh whose name contains "Branch" is drawn with the geometry of the third
                // mesh. It keeps its own bone transform and rotation, because World and Rotation
                // below read tempMesh.
                if (tempMesh.Name.Contains("Branch"))
                {
                    mesh = this.model3D.Meshes[2];
                }

                ModelMeshPart part = mesh.MeshParts[0];

                this.furEffect.Parameters["World"].SetValue(this.bones[tempMesh.ParentBone.Index]);

                if (displacements.ContainsKey(tempMesh.Name))
                    this.furEffect.Parameters["Rotation"].SetValue(new Vector3(0, -displacements[tempMesh.Name], 0));
                else
                    this.furEffect.Parameters["Rotation"].SetValue(Vector3.Zero);

                // Binds the chosen mesh's own vertex and index buffers rather than the packed
                // buffers built in importModel.
                device.VertexDeclaration = part.VertexDeclaration;
                device.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                device.Indices = mesh.IndexBuffer;

                // Shell loop: the same triangles are drawn once per layer, with CurrentLayer
                // stepping by 1/nrOfLayers. For example, 4 layers give 0, 0.25, 0.5 and 0.75, so 1
                // is never reached. With zero layers the mesh is not drawn. CommitChanges pushes
                // the new value while the effect is already begun.
                for (int layer = 0; layer < this.nrOfLayers; layer++) {
                    this.furEffect.Parameters["CurrentLayer"].SetValue((float)layer / this.nrOfLayers);
                    this.furEffect.CommitChanges();

                    this.furEffect.CurrentTechnique.Passes[0].Begin();

                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);

                    this.furEffect.CurrentTechnique.Passes[0].End();
                }
            }
            this.furEffect.End();
        }

        /// <summary>
        /// Draws every mesh named meshName with its own BasicEffects, setting texturing, the cached
        /// bone transform and the given camera. If no name matches, nothing is drawn.
        /// </summary>
        public void DrawHotSpot(Matrix view, Matrix projection, string meshName) {
            foreach (ModelMesh m in model3D.Meshes) {
                if (m.Name.Equals(meshName)) {
                    foreach (BasicEffect be in m.Effects) {
                        be.TextureEnabled = true;
                        be.World = bones[m.ParentBone.Index];
                        be.View = view;
                        be.Projection = projection;

                        m.Draw();
                    }
                }
            }
        }


    }
}
