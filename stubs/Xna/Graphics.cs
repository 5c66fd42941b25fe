// Stand-in for XNA 3.1's graphics device, buffers, textures, render targets, SpriteBatch and SpriteFont:
// a renderer that keeps all its state and draws no pixels. The text that a presented frame drew with
// SpriteBatch.DrawString is the screen: when it differs from the last one printed, it is printed to
// standard output, each string once, in drawing order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum PrimitiveType { PointList = 1, LineList, LineStrip, TriangleList, TriangleStrip, TriangleFan }
    public enum Blend { Zero = 1, One, SourceColor, InverseSourceColor, SourceAlpha, InverseSourceAlpha, DestinationAlpha, InverseDestinationAlpha, DestinationColor, InverseDestinationColor }
    public enum BlendFunction { Add = 1, Subtract, ReverseSubtract, Min, Max }
    public enum CullMode { None = 1, CullClockwiseFace, CullCounterClockwiseFace }
    public enum BufferUsage { None, WriteOnly = 8, Points = 64 }
    public enum SurfaceFormat { Color = 1 }
    public enum IndexElementSize { SixteenBits, ThirtyTwoBits }
    public enum VertexElementFormat { Single, Vector2, Vector3, Vector4, Color = 4 + 0x10 }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Normal = 3, TextureCoordinate = 5, Color = 10, PointSize = 4 }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None, SaveState }
    public enum SpriteEffects { None, FlipHorizontally, FlipVertically }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
    }

    public class RenderState
    {
        public bool AlphaBlendEnable { get; set; }
        public Blend AlphaSourceBlend { get; set; }
        public Blend AlphaDestinationBlend { get; set; }
        public BlendFunction AlphaBlendOperation { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public CullMode CullMode { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public bool PointSpriteEnable { get; set; }
    }

    public class VertexStream
    {
        public VertexBuffer VertexBuffer { get; private set; }
        public int OffsetInBytes { get; private set; }
        public int VertexStride { get; private set; }

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            VertexBuffer = vb;
            OffsetInBytes = offsetInBytes;
            VertexStride = vertexStride;
        }
    }

    public class VertexStreamCollection
    {
        readonly VertexStream[] streams = { new VertexStream(), new VertexStream() };

        public VertexStream this[int index]
        {
            get { return streams[index]; }
        }
    }

    public class GraphicsDevice
    {
        readonly List<string> frameText = new List<string>();
        List<string> shownText;

        internal GraphicsDevice(int width, int height)
        {
            PresentationParameters = new PresentationParameters { BackBufferWidth = width, BackBufferHeight = height, BackBufferFormat = SurfaceFormat.Color };
            Viewport = new Viewport(0, 0, width, height);
            RenderState = new RenderState { CullMode = CullMode.CullCounterClockwiseFace, DepthBufferEnable = true, DepthBufferWriteEnable = true };
            Vertices = new VertexStreamCollection();
        }

        public PresentationParameters PresentationParameters { get; private set; }
        public Viewport Viewport { get; private set; }
        public RenderState RenderState { get; private set; }
        public VertexStreamCollection Vertices { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public IndexBuffer Indices { get; set; }

        public void Clear(Color color)
        {
        }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount)
        {
        }

        public void DrawUserPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int primitiveCount) where T : struct
        {
        }

        /// <summary>
        /// Drawing is not redirected, so a render target's GetTexture stays blank; in XNA 3.1 it
        /// holds what was drawn while that target was set.
        /// </summary>
        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget)
        {
        }

        /// <summary>
        /// Copies nothing: the resolve texture keeps its bytes, zero unless SetData wrote them,
        /// while XNA 3.1 fills it with the back buffer's pixels.
        /// </summary>
        public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
        {
        }

        internal void AddText(string text)
        {
            if (!frameText.Contains(text))
                frameText.Add(text);
        }

        internal void Present()
        {
            if (shownText == null || !shownText.SequenceEqual(frameText))
            {
                Console.WriteLine("--- screen ---");
                foreach (string text in frameText)
                    Console.WriteLine(text);
                shownText = new List<string>(frameText);
            }
            frameText.Clear();
        }
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat elementFormat, VertexElementMethod elementMethod, VertexElementUsage elementUsage, byte usageIndex)
        {
            Stream = stream;
            Offset = offset;
            VertexElementFormat = elementFormat;
            VertexElementMethod = elementMethod;
            VertexElementUsage = elementUsage;
            UsageIndex = usageIndex;
        }

        public short Stream;
        public short Offset;
        public VertexElementFormat VertexElementFormat;
        public VertexElementMethod VertexElementMethod;
        public VertexElementUsage VertexElementUsage;
        public byte UsageIndex;
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice graphicsDevice, VertexElement[] elements)
        {
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VertexPositionColor
    {
        public const int SizeInBytes = 16;
        public Vector3 Position;
        public Color Color;

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };
    }

    // Real byte storage behind GetData/SetData, shared by vertex buffers, index buffers and textures.
    public abstract class GraphicsResource
    {
        internal byte[] data;

        internal GraphicsResource(int sizeInBytes)
        {
            data = new byte[sizeInBytes];
        }

        public void GetData<T>(T[] data) where T : struct
        {
            Span<byte> target = MemoryMarshal.AsBytes(data.AsSpan());
            this.data.AsSpan(0, Math.Min(target.Length, this.data.Length)).CopyTo(target);
        }

        public void SetData<T>(T[] data) where T : struct
        {
            SetData(0, data, 0, data.Length, Marshal.SizeOf<T>());
        }

        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int stride) where T : struct
        {
            Span<byte> source = MemoryMarshal.AsBytes(data.AsSpan(startIndex, elementCount));
            if (offsetInBytes + source.Length > this.data.Length)
                throw new ArgumentException("The data is larger than the resource.");
            source.CopyTo(this.data.AsSpan(offsetInBytes));
        }
    }

    public class VertexBuffer : GraphicsResource
    {
        public VertexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage)
            : base(sizeInBytes)
        {
        }

        public int SizeInBytes
        {
            get { return data.Length; }
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        public IndexBuffer(GraphicsDevice graphicsDevice, int sizeInBytes, BufferUsage usage, IndexElementSize elementSize)
            : base(sizeInBytes)
        {
            IndexElementSize = elementSize;
        }

        public IndexElementSize IndexElementSize { get; private set; }

        public int SizeInBytes
        {
            get { return data.Length; }
        }
    }

    public abstract class Texture : GraphicsResource
    {
        internal Texture(int sizeInBytes)
            : base(sizeInBytes)
        {
        }
    }

    // Blank pixels: four bytes of Color each, all zero until SetData.
    public class Texture2D : Texture
    {
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
            : base(width * height * 4)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    public class TextureCube : Texture
    {
        internal TextureCube(int size)
            : base(0)
        {
            Size = size;
        }

        public int Size { get; private set; }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height)
        {
        }
    }

    public class RenderTarget2D
    {
        readonly Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
        {
            texture = new Texture2D(graphicsDevice, width, height);
        }

        public Texture2D GetTexture()
        {
            return texture;
        }
    }

    public class SpriteFont
    {
        readonly float size;

        internal SpriteFont(float size, float spacing)
        {
            this.size = size;
            Spacing = spacing;
            // The line height is worked out from the size here, while XNA reads it from the
            // compiled font: size 12 gives 16, and size 10 gives 13.33, rounded up to 14.
            LineSpacing = (int)Math.Ceiling(size * 4 / 3);
        }

        public float Spacing { get; private set; }
        public int LineSpacing { get; private set; }

        /// <summary>
        /// Width is an estimate in which every character counts size * 0.6 + Spacing, so "Play" at
        /// size 10 with Spacing 0 measures 24 by 14; XNA adds up each glyph's own width and kerning
        /// instead.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            int longest = lines.Max(line => line.Length);
            return new Vector2(longest * (size * 0.6f + Spacing), lines.Length * LineSpacing);
        }
    }

    public class SpriteBatch
    {
        bool begun;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }

        public void Begin()
        {
            Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            if (begun)
                throw new InvalidOperationException("Begin cannot be called again until End has been successfully called.");
            begun = true;
        }

        public void End()
        {
            CheckBegun();
            begun = false;
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            CheckBegun();
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            CheckBegun();
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            CheckBegun();
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            CheckBegun();
            GraphicsDevice.AddText(text);
        }

        void CheckBegun()
        {
            if (!begun)
                throw new InvalidOperationException("Begin must be called successfully before a Draw or End can be called.");
        }
    }
}
