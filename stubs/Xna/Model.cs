// Stand-in for XNA 3.1's Model: read from a Wavefront .obj, each o/g group a ModelMesh named after it,
// with its own bone, one part, a vertex buffer of position/normal/texture coordinate, 16-bit indices,
// a BoundingSphere from its vertices and a BasicEffect. Draw draws nothing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public class ModelBone
    {
        internal ModelBone(int index)
        {
            Index = index;
            Transform = Matrix.Identity;
        }

        public int Index { get; private set; }
        public Matrix Transform { get; set; }
    }

    public class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> list)
            : base(list)
        {
        }
    }

    public class ModelMeshPart
    {
        public Effect Effect { get; set; }
        public VertexDeclaration VertexDeclaration { get; internal set; }
        public int StreamOffset { get; internal set; }
        public int VertexStride { get; internal set; }
        public int BaseVertex { get; internal set; }
        public int NumVertices { get; internal set; }
        public int StartIndex { get; internal set; }
        public int PrimitiveCount { get; internal set; }
    }

    public class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> list)
            : base(list)
        {
        }
    }

    public class ModelEffectCollection : ReadOnlyCollection<Effect>
    {
        internal ModelEffectCollection(IList<Effect> list)
            : base(list)
        {
        }
    }

    public class ModelMesh
    {
        public string Name { get; internal set; }
        public ModelBone ParentBone { get; internal set; }
        public BoundingSphere BoundingSphere { get; internal set; }
        public VertexBuffer VertexBuffer { get; internal set; }
        public IndexBuffer IndexBuffer { get; internal set; }
        public ModelMeshPartCollection MeshParts { get; internal set; }

        public ModelEffectCollection Effects
        {
            get { return new ModelEffectCollection(MeshParts.Select(p => p.Effect).Distinct().ToList()); }
        }

        /// <summary>
        /// Unlike XNA, whose Draw sets each part's vertex declaration and buffers and issues an
        /// indexed draw inside every pass, this stub only begins and ends each part's effect and
        /// its passes, so effect state changes still happen but no geometry is sent.
        /// </summary>
        public void Draw()
        {
            foreach (ModelMeshPart part in MeshParts)
            {
                part.Effect.Begin();
                foreach (EffectPass pass in part.Effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    pass.End();
                }
                part.Effect.End();
            }
        }
    }

    public class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> list)
            : base(list)
        {
        }
    }

    public class Model
    {
        const int Stride = 32;

        static readonly VertexElement[] Elements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        Model(IList<ModelMesh> meshes, IList<ModelBone> bones)
        {
            Meshes = new ModelMeshCollection(meshes);
            Bones = new ModelBoneCollection(bones);
        }

        public ModelMeshCollection Meshes { get; private set; }
        public ModelBoneCollection Bones { get; private set; }

        /// <summary>
        /// Each bone's own Transform is copied as is, while XNA multiplies every bone's Transform
        /// by its parent's absolute transform. Bones here have no parent, so the results agree only
        /// while no bone hierarchy is involved.
        /// </summary>
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < Bones.Count; i++)
                destinationBoneTransforms[i] = Bones[i].Transform;
        }

        internal static Model FromObj(GraphicsDevice device, string[] lines)
        {
            List<Vector3> positions = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> texCoords = new List<Vector2>();
            List<KeyValuePair<string, List<string[]>>> groups = new List<KeyValuePair<string, List<string[]>>>();
            foreach (string line in lines)
            {
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (f.Length == 0)
                    continue;
                if (f[0] == "v")
                    positions.Add(new Vector3(Number(f[1]), Number(f[2]), Number(f[3])));
                else if (f[0] == "vn")
                    normals.Add(new Vector3(Number(f[1]), Number(f[2]), Number(f[3])));
                else if (f[0] == "vt")
                    texCoords.Add(new Vector2(Number(f[1]), Number(f[2])));
                else if (f[0] == "o" || f[0] == "g")
                    groups.Add(new KeyValuePair<string, List<string[]>>(f.Length > 1 ? f[1] : "", new List<string[]>()));
                else if (f[0] == "f")
                {
                    if (groups.Count == 0)
                        groups.Add(new KeyValuePair<string, List<string[]>>("", new List<string[]>()));
                    groups[groups.Count - 1].Value.Add(f.Skip(1).ToArray());
                }
            }

            List<ModelMesh> meshes = new List<ModelMesh>();
            List<ModelBone> bones = new List<ModelBone>();
            foreach (KeyValuePair<string, List<string[]>> group in groups.Where(g => g.Value.Count > 0))
            {
                List<float> vertices = new List<float>();
                List<short> indices = new List<short>();
                List<Vector3> points = new List<Vector3>();
                foreach (string[] face in group.Value)
                {
                    int first = points.Count;
                    foreach (string corner in face)
                    {
                        string[] refs = corner.Split('/');
                        Vector3 position = positions[Index(refs[0], positions.Count)];
                        Vector2 uv = refs.Length > 1 && refs[1] != "" ? texCoords[Index(refs[1], texCoords.Count)] : Vector2.Zero;
                        Vector3 normal = refs.Length > 2 && refs[2] != "" ? normals[Index(refs[2], normals.Count)] : Vector3.Zero;
                        vertices.AddRange(new[] { position.X, position.Y, position.Z, normal.X, normal.Y, normal.Z, uv.X, uv.Y });
                        points.Add(position);
                    }
                    for (int i = first + 2; i < points.Count; i++)
                        indices.AddRange(new[] { (short)first, (short)(i - 1), (short)i });
                }

                ModelBone bone = new ModelBone(bones.Count);
                bones.Add(bone);
                VertexBuffer vertexBuffer = new VertexBuffer(device, vertices.Count * 4, BufferUsage.WriteOnly);
                vertexBuffer.SetData(vertices.ToArray());
                IndexBuffer indexBuffer = new IndexBuffer(device, indices.Count * 2, BufferUsage.WriteOnly, IndexElementSize.SixteenBits);
                indexBuffer.SetData(indices.ToArray());
                ModelMeshPart part = new ModelMeshPart
                {
                    Effect = new BasicEffect(device, null),
                    VertexDeclaration = new VertexDeclaration(device, Elements),
                    VertexStride = Stride,
                    NumVertices = points.Count,
                    PrimitiveCount = indices.Count / 3
                };
                meshes.Add(new ModelMesh
                {
                    Name = group.Key,
                    ParentBone = bone,
                    BoundingSphere = BoundingSphere.CreateFromPoints(points),
                    VertexBuffer = vertexBuffer,
                    IndexBuffer = indexBuffer,
                    MeshParts = new ModelMeshPartCollection(new[] { part })
                });
            }
            return new Model(meshes, bones);
        }

        static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }

        static int Index(string text, int count)
        {
            int index = int.Parse(text, CultureInfo.InvariantCulture);
            return index < 0 ? count + index : index - 1;
        }
    }
}
