/*
 * Configures a spark particle system by filling the ParticleSettings given to its
 * InitializeSettings override. Its particles are small and short-lived, start moving in random
 * directions and sink under a slight gravity. They fade from gray to transparent dark gray.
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
    class SparkParticleSystem : ParticleSystem
    {
        public SparkParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/spark";

            settings.MaxParticles = 20000;

            // Lifetime 1.5 s with duration randomness 2; the horizontal and vertical velocity
            // ranges below are both -1 to 1.
            settings.Duration = TimeSpan.FromSeconds(1.5);

            settings.DurationRandomness = 2;

            settings.MinHorizontalVelocity = -1f;
            settings.MaxHorizontalVelocity = 1;

            settings.MinVerticalVelocity = -1;
            settings.MaxVerticalVelocity = 1;

            settings.EndVelocity = 0;

            // Gravity pulls downward by 0.1 along Y.
            settings.Gravity = new Vector3(0, -0.1f, 0);

            settings.MinColor = Color.Gray;
            // Setting the alpha after each color gives a MinColor of gray at alpha 250 and a
            // MaxColor of dark gray at alpha 0.
            settings.MinColor.A = 250;
            settings.MaxColor = Color.DarkGray;
            settings.MaxColor.A = 0;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 0.1f;
            settings.MaxStartSize = 0.1f;

            settings.MinEndSize = 0.1f;
            settings.MaxEndSize = 0.1f;

            // Use additive blending.
            settings.SourceBlend = Blend.One;
            // This blend adds the particle color to the destination multiplied by the particle
            // color.
            settings.DestinationBlend = Blend.SourceColor;
        }
    }
}
