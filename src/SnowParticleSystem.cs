/*
 * Configures a snow particle system with long-lived, slowly falling flakes by filling the
 * ParticleSettings given to its InitializeSettings override.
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
    class SnowParticleSystem : ParticleSystem
    {
        public SnowParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/SnowFlake";

            settings.MaxParticles = 20000;

            // Lifetime 30 s with duration randomness 2.
            settings.Duration = TimeSpan.FromSeconds(30);

            settings.DurationRandomness = 2;

            settings.MinHorizontalVelocity = -1f;
            settings.MaxHorizontalVelocity = 1;

            // Both vertical bounds are negative, giving downward speeds between 1 and 3, with
            // horizontal drift between -1 and 1.
            settings.MinVerticalVelocity = -1;
            settings.MaxVerticalVelocity = -3;

            settings.EndVelocity =0;

            // Colors range from a pale blue-grey at full alpha to Snow.
            settings.MinColor = new Color(145, 145, 200, 255);
            settings.MaxColor = Color.Snow;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 0.1f;
            settings.MaxStartSize = 0.5f;

            settings.MinEndSize = 0.6f;
            settings.MaxEndSize = 0.6f;

            // Use additive blending.
            settings.SourceBlend = Blend.SourceAlpha;
            // SourceAlpha with One adds the particle color, scaled by its alpha, onto the frame.
            settings.DestinationBlend = Blend.One;
        }
    }
}
