/*
 * Applies a bloom post-process to whatever the back buffer holds when Draw runs. The frame is
 * copied into resolveTarget, pixels above BloomThreshold are extracted into a half-size target,
 * and that result is blurred horizontally and then vertically by ping-ponging between two
 * half-size targets. The blurred highlights are then blended with the copied frame onto the
 * screen. LoadContent must run before Draw, since it loads the effects and sizes every target from
 * the back buffer at that moment. Settings is read on every Draw, and the blur weights are rebuilt
 * each frame, so a new preset takes effect at once.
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
    public class BloomComponent : DrawableGameComponent
    {
        // must match the array length in GaussianBlur.fx
        const int SampleCount = 15;

        SpriteBatch spriteBatch;
        Effect bloomExtractEffect, gaussianBlurEffect, bloomCombineEffect;
        ResolveTexture2D resolveTarget;
        RenderTarget2D renderTarget1, renderTarget2;
        int width, height;

        /// <summary>
        /// Defaults to the first preset; assigning another BloomSettings takes effect on the next
        /// Draw.
        /// </summary>
        public BloomSettings Settings = BloomSettings.PresetSettings[0];

        public BloomComponent(Game game)
            : base(game)
        { }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            bloomExtractEffect = Game.Content.Load<Effect>("Shaders/BloomExtract");
            gaussianBlurEffect = Game.Content.Load<Effect>("Shaders/GaussianBlur");
            bloomCombineEffect = Game.Content.Load<Effect>("Shaders/BloomCombine");

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            SurfaceFormat format = pp.BackBufferFormat;
            resolveTarget = new ResolveTexture2D(GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, format);
            // Bloom works at half resolution, so a 1280x720 back buffer gives 640x360 targets, and
            // the blur's texel steps are 1/640 and 1/360.
            width = pp.BackBufferWidth / 2;
            height = pp.BackBufferHeight / 2;
            renderTarget1 = new RenderTarget2D(GraphicsDevice, width, height, 1, format);
            renderTarget2 = new RenderTarget2D(GraphicsDevice, width, height, 1, format);
        }

        public override void Draw(GameTime gameTime)
        {
            // Copies what has been drawn so far into a readable texture, so the scene must already
            // be drawn when this component's Draw runs.
            GraphicsDevice.ResolveBackBuffer(resolveTarget);

            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(Settings.BloomThreshold);
            DrawQuad(resolveTarget, renderTarget1, bloomExtractEffect);

            // Horizontal pass: taps step along x in texels of the half-size target.
            SetBlurParameters(1.0f / width, 0);
            DrawQuad(renderTarget1.GetTexture(), renderTarget2, gaussianBlurEffect);

            SetBlurParameters(0, 1.0f / height);
            // The vertical pass writes back into renderTarget1, so after both passes it holds the
            // blurred highlights.
            DrawQuad(renderTarget2.GetTexture(), renderTarget1, gaussianBlurEffect);

            // Switches to the back buffer so the combined image lands on screen.
            GraphicsDevice.SetRenderTarget(0, null);
            bloomCombineEffect.Parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
            bloomCombineEffect.Parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
            bloomCombineEffect.Parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
            bloomCombineEffect.Parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);
            // BaseTexture is the full-size unblurred frame; the bloom texture goes in as Texture
            // inside DrawQuad.
            bloomCombineEffect.Parameters["BaseTexture"].SetValue(resolveTarget);
            // This quad covers the whole viewport, while the passes above cover only the half-size
            // targets.
            DrawQuad(renderTarget1.GetTexture(), GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, bloomCombineEffect);
        }

        /// <summary>
        /// Draws at the half-size width and height, then restores the back buffer as the target.
        /// </summary>
        void DrawQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            GraphicsDevice.SetRenderTarget(0, renderTarget);
            DrawQuad(texture, width, height, effect);
            GraphicsDevice.SetRenderTarget(0, null);
        }

        /// <summary>
        /// In Immediate mode SpriteBatch applies its own state at Begin, so the effect pass begun
        /// after it replaces the pixel shader for the one Draw. Only pass 0 is used.
        /// </summary>
        void DrawQuad(Texture2D texture, int w, int h, Effect effect)
        {
            effect.Parameters["Texture"].SetValue(texture);
            // SpriteBlendMode.None makes the quad overwrite the target instead of blending with
            // it.
            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Immediate, SaveStateMode.None);
            effect.Begin();
            effect.CurrentTechnique.Passes[0].Begin();
            spriteBatch.Draw(texture, new Rectangle(0, 0, w, h), Color.White);
            spriteBatch.End();
            effect.CurrentTechnique.Passes[0].End();
            effect.End();
        }

        /// <summary>
        /// Fills 15 taps: tap 0 at the centre, then pairs. With i = 0, taps 1 and 2 sit at +1.5 and
        /// -1.5 texels with weight Gaussian(1). With i = 6, taps 13 and 14 sit at ±13.5 texels with
        /// weight Gaussian(7).
        /// </summary>
        void SetBlurParameters(float dx, float dy)
        {
            float[] weights = new float[SampleCount];
            Vector2[] offsets = new Vector2[SampleCount];
            weights[0] = Gaussian(0);
            float total = weights[0];

            // pairs of taps on each side, placed between texels to use linear filtering
            for (int i = 0; i < SampleCount / 2; i++)
            {
                float weight = Gaussian(i + 1);
                weights[i * 2 + 1] = weight;
                weights[i * 2 + 2] = weight;
                total += weight * 2;
                Vector2 delta = new Vector2(dx, dy) * (i * 2 + 1.5f);
                offsets[i * 2 + 1] = delta;
                offsets[i * 2 + 2] = -delta;
            }
            // Dividing by the total makes the weights sum to 1, so the blur keeps overall
            // brightness.
            for (int i = 0; i < SampleCount; i++)
                weights[i] /= total;

            gaussianBlurEffect.Parameters["SampleWeights"].SetValue(weights);
            gaussianBlurEffect.Parameters["SampleOffsets"].SetValue(offsets);
        }

        /// <summary>
        /// The leading factor cancels when SetBlurParameters normalises, so only the exponent
        /// shapes the curve. With BlurAmount 4, Gaussian(7) is exp(-49/32), about 0.22 of
        /// Gaussian(0).
        /// </summary>
        float Gaussian(float n)
        {
            float theta = Settings.BlurAmount;
            return (float)(1.0 / Math.Sqrt(2 * Math.PI * theta) * Math.Exp(-(n * n) / (2 * theta * theta)));
        }
    }
}
