/*
 * Configures ParticleSystem for snow: up to 4999 live flakes that drift slowly outward and
 * downward, fall under gravity, live about two seconds, and are drawn additively.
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
    class SnowShakeParticleSystem : ParticleSystem
    {
        public SnowShakeParticleSystem(Game game, ContentManager content)
            : base(game, content)
        { }

        protected override void InitializeSettings(ParticleSettings settings)
        {
            settings.TextureName = "Textures/SnowFlake";

            settings.MaxParticles = 5000;

            // The CPU retires a flake after exactly 2 s. DurationRandomness is only passed to the
            // effect.
            settings.Duration = TimeSpan.FromSeconds(2);

            settings.DurationRandomness = 1;

            settings.MinHorizontalVelocity = 0;
            settings.MaxHorizontalVelocity = 0.5f;

            settings.MinVerticalVelocity = 0;
            // Lerp works with min above max, so the added vertical speed lies between 0 and -1,
            // always downward or zero.
            settings.MaxVerticalVelocity = -1;

            settings.EndVelocity = 0.5f;

            settings.Gravity = new Vector3(0, -2, 0);

            settings.MinColor = new Color(200, 200, 230, 255);
            settings.MaxColor = Color.Snow;

            settings.MinStartSize = 0.1f;
            settings.MaxStartSize = 0.3f;

            settings.MinEndSize = 0.2f;
            settings.MaxEndSize = 0.4f;

            settings.SourceBlend = Blend.SourceAlpha;
            // With Blend.One as the destination, flake colours add to the scene, so overlapping
            // flakes get brighter.
            settings.DestinationBlend = Blend.One;
        }
    }
}
