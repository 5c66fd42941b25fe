/*
 * Configures an explosion particle system by filling the ParticleSettings given to its
 * InitializeSettings override. Its particles have no velocity or rotation of their own. They fade
 * from alpha 200 to 0, shrink to a fixed end size and blend additively.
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
    class ExplosionParticleSystem : ParticleSystem
    {
        public ExplosionParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/Explosion";

            settings.MaxParticles = 20000;

            // Lifetime 0.8 s with duration randomness 1.
            settings.Duration = TimeSpan.FromSeconds(0.8f);

            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = 0.0f;
            settings.MaxHorizontalVelocity = 0.0f;

            settings.MinVerticalVelocity = 0;
            settings.MaxVerticalVelocity = 0;

            settings.EndVelocity = 0;

            settings.MinColor = Color.White;
            // Setting the alpha after White changes only that channel: MinColor is white at alpha
            // 200 and MaxColor white at alpha 0.
            settings.MinColor.A = 200;
            settings.MaxColor =  Color.White;
            settings.MaxColor.A = 0;

            settings.MinRotateSpeed = 0;
            settings.MaxRotateSpeed = 0;

            settings.MinStartSize = 0.5f;
            // The start size ranges from 0.5 to 1.6, while the end size is fixed at 0.1.
            settings.MaxStartSize = 0.5f+1.1f;

            settings.MinEndSize = 0.1f;
            settings.MaxEndSize = 0.1f;

            // Use additive blending.
            settings.SourceBlend = Blend.One;
            // One for both factors adds the particle color to what is already drawn.
            settings.DestinationBlend = Blend.One;
        }
    }
}
