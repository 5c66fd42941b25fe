/*
 * Emits point-sprite particles. AddParticle writes each particle into a ring array once. Draw
 * uploads only the newly added range to the vertex buffer and draws every active particle as a
 * point, passing CurrentTime and the settings to the effect. Update retires particles older than
 * Duration and reuses a retired slot only after three more draws. Initialize must run before
 * LoadContent, because the buffer size comes from the MaxParticles set in InitializeSettings.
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
    public abstract class ParticleSystem : DrawableGameComponent
    {
        /// <summary>
        /// Static, so every particle system draws from the same generator.
        /// </summary>
        static Random random = new Random();

        ParticleSettings settings = new ParticleSettings();
        ContentManager content;
        Effect effect;
        Texture2D texture;
        VertexDeclaration vertexDeclaration;
        VertexBuffer vertexBuffer;
        ParticleVertex[] particles;
        Matrix view, projection;
        Vector2 offset;
        /// <summary>
        /// Seconds since the last reset. It returns to 0 whenever no active or new particles
        /// remain, so it stays small.
        /// </summary>
        float currentTime;
        /// <summary>
        /// Counts Draw calls. A retired particle's Time field holds the count at which it retired.
        /// </summary>
        int drawCounter;

        // ring buffer: active (uploaded), new (not uploaded yet), free, and retired
        // ones kept for a few draws before their slots are reused
        int firstActiveParticle, firstNewParticle, firstFreeParticle, firstRetiredParticle;

        public ParticleSystem(Game game, ContentManager content)
            : base(game)
        {
            this.content = content;
        }

        protected abstract void InitializeSettings(ParticleSettings settings);

        public override void Initialize()
        {
            // Settings must be filled before MaxParticles sizes the array.
            InitializeSettings(settings);
            particles = new ParticleVertex[settings.MaxParticles];
            base.Initialize();
        }

        protected override void LoadContent()
        {
            texture = content.Load<Texture2D>(settings.TextureName);
            effect = content.Load<Effect>("Shaders/ParticleEffect");
            vertexDeclaration = new VertexDeclaration(GraphicsDevice, ParticleVertex.VertexElements);
            // Same length as the array, so a particle's index is also its vertex index.
            vertexBuffer = new VertexBuffer(GraphicsDevice, ParticleVertex.SizeInBytes * particles.Length, BufferUsage.WriteOnly);
        }

        public void SetCamera(Matrix view, Matrix projection)
        {
            this.view = view;
            this.projection = projection;
        }

        public void setOffset(Vector2 offset)
        {
            this.offset = offset;
        }

        /// <summary>
        /// Adds random horizontal speed in a random direction in the XZ plane, plus random vertical
        /// speed. It silently drops the particle when the ring is full. With MaxParticles 5,
        /// firstRetiredParticle 0 and firstFreeParticle 4, next wraps to 0 and the call returns.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            int next = (firstFreeParticle + 1) % particles.Length;
            if (next == firstRetiredParticle)
                return;

            float horizontal = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
            double angle = random.NextDouble() * MathHelper.TwoPi;
            velocity.X += horizontal * (float)Math.Cos(angle);
            velocity.Z += horizontal * (float)Math.Sin(angle);
            velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

            particles[firstFreeParticle].Position = position;
            particles[firstFreeParticle].Velocity = velocity;
            particles[firstFreeParticle].Random = new Color((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256));
            // Birth time, which Update compares against Duration.
            particles[firstFreeParticle].Time = currentTime;
            firstFreeParticle = next;
        }

        public override void Update(GameTime gameTime)
        {
            currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

            float duration = (float)settings.Duration.TotalSeconds;
            // Particles are appended in birth order and share one Duration, so expiry stops at the
            // first one still alive. It also stops at firstNewParticle, so particles not yet
            // uploaded are never retired. Only Duration is checked here, not DurationRandomness.
            while (firstActiveParticle != firstNewParticle && currentTime - particles[firstActiveParticle].Time >= duration)
            {
                // From here on, Time stores the draw count at retirement, not a birth time.
                particles[firstActiveParticle].Time = drawCounter;
                firstActiveParticle = (firstActiveParticle + 1) % particles.Length;
            }
            // A retired slot is freed once three draws have passed since it retired.
            while (firstRetiredParticle != firstActiveParticle && drawCounter - (int)particles[firstRetiredParticle].Time >= 3)
                firstRetiredParticle = (firstRetiredParticle + 1) % particles.Length;

            // With nothing active, no birth time depends on the clock, so it can restart at 0.
            if (firstActiveParticle == firstFreeParticle)
                currentTime = 0;
            // Retired entries compare against drawCounter, so it resets only when none remain.
            if (firstRetiredParticle == firstActiveParticle)
                drawCounter = 0;
        }

        public override void Draw(GameTime gameTime)
        {
            GraphicsDevice device = GraphicsDevice;

            // Uploads only the new range. A wrapped range is split: with 10 slots,
            // firstNewParticle 8 and firstFreeParticle 2, slots 8-9 are sent, then slots 0-1.
            if (firstNewParticle != firstFreeParticle)
            {
                int stride = ParticleVertex.SizeInBytes;
                if (firstNewParticle < firstFreeParticle)
                    vertexBuffer.SetData(firstNewParticle * stride, particles, firstNewParticle, firstFreeParticle - firstNewParticle, stride);
                else
                {
                    vertexBuffer.SetData(firstNewParticle * stride, particles, firstNewParticle, particles.Length - firstNewParticle, stride);
                    if (firstFreeParticle > 0)
                        vertexBuffer.SetData(0, particles, 0, firstFreeParticle, stride);
                }
                firstNewParticle = firstFreeParticle;
            }

            // New particles were just uploaded, so this range covers them too.
            if (firstActiveParticle != firstFreeParticle)
            {
                // the effect is shared by all systems: set everything each draw
                effect.Parameters["View"].SetValue(view);
                effect.Parameters["Projection"].SetValue(projection);
                effect.Parameters["ViewportHeight"].SetValue((float)device.Viewport.Height);
                effect.Parameters["CurrentTime"].SetValue(currentTime);
                effect.Parameters["Duration"].SetValue((float)settings.Duration.TotalSeconds);
                effect.Parameters["DurationRandomness"].SetValue(settings.DurationRandomness);
                effect.Parameters["Gravity"].SetValue(settings.Gravity);
                effect.Parameters["EndVelocity"].SetValue(settings.EndVelocity);
                effect.Parameters["MinColor"].SetValue(settings.MinColor.ToVector4());
                effect.Parameters["MaxColor"].SetValue(settings.MaxColor.ToVector4());
                effect.Parameters["RotateSpeed"].SetValue(new Vector2(settings.MinRotateSpeed, settings.MaxRotateSpeed));
                effect.Parameters["StartSize"].SetValue(new Vector2(settings.MinStartSize, settings.MaxStartSize));
                effect.Parameters["EndSize"].SetValue(new Vector2(settings.MinEndSize, settings.MaxEndSize));
                effect.Parameters["Offset"].SetValue(offset);
                effect.Parameters["Texture"].SetValue(texture);

                // Depth is tested but not written, so particles are hidden by scene geometry
                // without hiding each other. Afterwards only point sprites and depth writes are
                // switched back.
                device.RenderState.PointSpriteEnable = true;
                device.RenderState.AlphaBlendEnable = true;
                device.RenderState.SourceBlend = settings.SourceBlend;
                device.RenderState.DestinationBlend = settings.DestinationBlend;
                device.RenderState.DepthBufferEnable = true;
                device.RenderState.DepthBufferWriteEnable = false;
                device.VertexDeclaration = vertexDeclaration;
                device.Vertices[0].SetSource(vertexBuffer, 0, ParticleVertex.SizeInBytes);

                effect.Begin();
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    pass.Begin();
                    // Draws a wrapped active range in two calls, as with the upload.
                    if (firstActiveParticle < firstFreeParticle)
                        device.DrawPrimitives(PrimitiveType.PointList, firstActiveParticle, firstFreeParticle - firstActiveParticle);
                    else
                    {
                        device.DrawPrimitives(PrimitiveType.PointList, firstActiveParticle, particles.Length - firstActiveParticle);
                        if (firstFreeParticle > 0)
                            device.DrawPrimitives(PrimitiveType.PointList, 0, firstFreeParticle);
                    }
                    pass.End();
                }
                effect.End();

                device.RenderState.PointSpriteEnable = false;
                device.RenderState.DepthBufferWriteEnable = true;
            }
            // Counts every Draw, even one that draws nothing.
            drawCounter++;
        }
    }
}
