/*
 * Plays a timed splash logo. The studio text is drawn, captured from the back buffer, drawn again
 * through a god-rays shader whose strength and light position move with time, captured once more,
 * copied back and overlaid with fading text. initContent must run first to load the shader and
 * fonts and to create a resolve texture matching the back buffer. draw is then called each frame
 * with the elapsed milliseconds. After the clock passes its finish point, an intro screen shows
 * while introTime is positive, and otherwise isFinished is set; restart rewinds the clock.
 */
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
    public class Logo
    {
        const string LogoText = "BRIGHTLAKE \n    STUDIO";

        Effect godRays;

        SpriteFont font;

        GraphicsDevice graphics;
        ShaderSpriteBatch spriteBatch;
        ResolveTexture2D texture;

        float currentTimeSec = 0;

        Vector2 raySourcePos = new Vector2(.5f, .5f);
        Vector2 textPos = Vector2.Zero;

        public bool isFinished = false;

        /// <summary>
        /// The finish test divides the clock by speedFactor, while the clock grows by speedFactor
        /// per real second. So the animation lasts 3.5 real seconds, which is a clock value of 6.3.
        /// </summary>
        const float finishTime = 3.5f;
        const float speedFactor = 1.8f;

        const float introTimeStart = 0;
        /// <summary>
        /// Counts down in the same units as draw's elapsed argument. The intro content is loaded,
        /// and the intro screen drawn, only while this value is above zero.
        /// </summary>
        float introTime;

        Texture2D introXNABox;
        Rectangle introXNABoxRect;

        SpriteFont introFont;

        public void initContent(ContentManager content, ref ShaderSpriteBatch pShaderSpriteBatch, GraphicsDevice pGraphics)
        {
            if (introTime > 0)
            {
                introXNABox = content.Load<Texture2D>("XNABox");

                introFont = content.Load<SpriteFont>("GameFont");

                introXNABoxRect = new Rectangle(20, 20, 600, 680);
            }

            godRays = content.Load<Effect>(@"Shaders/LogoGodRays");

            font = content.Load<SpriteFont>("LogoFont");

            this.spriteBatch = pShaderSpriteBatch;
            this.graphics = pGraphics;

            PresentationParameters pp = this.graphics.PresentationParameters;
            SurfaceFormat format = this.graphics.PresentationParameters.BackBufferFormat;
            // Same size and format as the back buffer, so ResolveBackBuffer can copy the whole
            // frame into it.
            texture = new ResolveTexture2D(this.graphics, pp.BackBufferWidth, pp.BackBufferHeight, 1, format);

            // Centre of the screen; print centres the text on this point.
            textPos = new Vector2(pp.BackBufferWidth / 2, pp.BackBufferHeight / 2);

            currentTimeSec = 0;
        }

        public void restart()
        {
            // introTime is left as it is, so a finished intro is not shown again.
            currentTimeSec = 0;
            isFinished = false;
        }
        Color colorDarkGray = new Color(70, 70, 70);

        public void draw(float elapsedMiliseconds)
        {
            // Past the finish time, each call either shows the intro frame and counts introTime
            // down, or, when introTime is zero or below, marks the logo finished and draws
            // nothing.
            if ((currentTimeSec / speedFactor) > finishTime)
            {
                if (introTime > 0)
                {
                    graphics.Clear(Color.Black);

                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);


                    Color colorIntro = Color.White;
                    Color fadeColorIntro = colorDarkGray;
                    if (introTime > 0)
                    {
                        // With wholeTime zero, getColorBeetween returns its start colour
                        // unchanged.
                        colorIntro = getColorBeetween(Color.Black, Color.White, -introTime, 0);
                        fadeColorIntro = getColorBeetween(Color.Black, colorDarkGray, -introTime, 0);
                    }

                    if (introTime < 0)
                    {
                        colorIntro = getColorBeetween(Color.White, Color.Black, -introTime, 0);
                        fadeColorIntro = getColorBeetween(colorDarkGray, Color.Black, -introTime, 0);
                    }

                    spriteBatch.Draw(introXNABox, introXNABoxRect, Color.White);
                    print(introFont, new Vector2(1150, 275), "find it on", colorIntro, fadeColorIntro);
                    print(introFont, new Vector2(1320, 325), "XBox Live Indie Games", colorIntro, fadeColorIntro);

                    spriteBatch.End();

                    introTime -= elapsedMiliseconds;
                    return;
                }
                isFinished = true;
                return;
            }

            if (!isFinished)
            {
                graphics.Clear(Color.Black);
                // At 16 ms per frame the clock gains 1.8 × 0.016 = 0.0288 per call.
                currentTimeSec += speedFactor * (elapsedMiliseconds / 1000);

                spriteBatch.BeginFont();

                print(font, textPos, LogoText,
                    getColorBeetween(Color.SeaGreen, Color.SkyBlue, currentTimeSec, 6),
                    getColorBeetween(Color.SlateBlue, Color.Snow, currentTimeSec, 6));

                spriteBatch.End();

                // Captures the text-only frame. After the clear that follows, the text survives
                // only in texture.
                graphics.ResolveBackBuffer(texture);

                graphics.Clear(Color.Black);

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

                godRays.Begin();
                // Power falls linearly from 2.9 at clock 0 to 0 at clock 5.2, and goes negative
                // after that.
                godRays.Parameters["Power"].SetValue(2.9f - (2.9f * (currentTimeSec / 5.2f)));
                godRays.Parameters["DistFactor"].SetValue(.1f);
                // The light sits at the horizontal centre and moves up from y = 1.3 by 0.5 per
                // clock unit, reaching 0 at clock 2.6. The 3.8 cap would apply only from clock
                // 7.6, after the animation ends at 6.3.
                godRays.Parameters["ScreenLightPos"].SetValue(new Vector2(raySourcePos.X, raySourcePos.Y + .8f - Math.Min((currentTimeSec * .5f), 3.8f)));
                godRays.CurrentTechnique.Passes[0].Begin();

                spriteBatch.Draw(texture, Vector2.Zero, Color.White);

                godRays.CurrentTechnique.Passes[0].End();
                godRays.End();


                spriteBatch.End();

                // The second capture holds the shaded result. It is then drawn back without
                // blending, so it fully replaces the cleared frame before the text is laid on top.
                graphics.ResolveBackBuffer(texture);

                graphics.Clear(Color.Black);

                spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);

                spriteBatch.Draw(texture, Vector2.Zero, Color.White);

                spriteBatch.End();

                spriteBatch.BeginFont();
                // The front colour darkens from white, and the shadow lightens from black, by 0.4
                // per clock unit; each reaches the other end at clock 2.5.
                print(font, textPos, LogoText,
                    new Color(1 - (currentTimeSec * .4f), 1 - (currentTimeSec * .4f), 1 - (currentTimeSec * .4f)),
                    new Color(0 + (currentTimeSec * .4f), 0 + (currentTimeSec * .4f), 0 + (currentTimeSec * .4f)));

                spriteBatch.End();
            }
        }

        /// <summary>
        /// Blends each RGB channel linearly, with t capped at 1 once currTime reaches wholeTime.
        /// For example, a channel going from 0 to 200 with currTime 3 and wholeTime 6 gives 100.
        /// Alpha is kept from start.
        /// </summary>
        Color getColorBeetween(Color start, Color end, float currTime, float wholeTime)
        {
            Color nc = start;

            if (wholeTime != 0)
            {
                float t = Math.Min(currTime, wholeTime) / wholeTime;

                nc.R = (byte)(start.R + (int)(t * (end.R - start.R)));
                nc.G = (byte)(start.G + (int)(t * (end.G - start.G)));
                nc.B = (byte)(start.B + (int)(t * (end.B - start.B)));
            }

            return nc;
        }


        void print(SpriteFont spf, Vector2 pos, string s, Color cfront, Color cback)
        {
            print(spf, pos, s, cfront, cback, 1);
        }
        void print(SpriteFont spf, Vector2 pos, string s, Color cfront, Color cback, float scale)
        {
            // Non-breaking spaces are shown as commas.
            s = s.Replace('\u00A0', ',');

            // Half the measured size is used as the origin, so the text is centred on pos. The
            // front copy is drawn 3 pixels up and left of its shadow.
            Vector2 measure = spf.MeasureString(s);

            //shadow
            spriteBatch.DrawString(
                spf,
                s,
                pos,
                cback,
                0,
                new Vector2(measure.X / 2, measure.Y / 2),
                scale,
                SpriteEffects.None,
                0
                );

            //draw font
            spriteBatch.DrawString(
                spf,
                s,
                pos + new Vector2(-3.0f, -3.0f),
                cfront,
                0,
                new Vector2(measure.X / 2, measure.Y / 2),
                scale,
                SpriteEffects.None,
                0
                );
        }
    }
}
