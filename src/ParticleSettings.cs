/*
 * A plain bag of mutable fields that a ParticleSystem subclass fills in InitializeSettings.
 * MaxParticles is read once in Initialize to size the ring array and the vertex buffer. The
 * velocity ranges are applied on the CPU in AddParticle, and the other fields go to the particle
 * effect on every Draw.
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
    public class ParticleSettings
    {
        public string TextureName;
        /// <summary>
        /// The ring always keeps one slot empty, so at most MaxParticles - 1 particles are alive at
        /// once.
        /// </summary>
        public int MaxParticles = 100;
        public TimeSpan Duration = TimeSpan.FromSeconds(1);
        public float DurationRandomness;
        public float MinHorizontalVelocity;
        public float MaxHorizontalVelocity;
        public float MinVerticalVelocity;
        public float MaxVerticalVelocity;
        public float EndVelocity = 1;
        public Vector3 Gravity = Vector3.Zero;
        public Color MinColor = Color.White;
        public Color MaxColor = Color.White;
        public float MinRotateSpeed;
        public float MaxRotateSpeed;
        public float MinStartSize = 1;
        public float MaxStartSize = 1;
        public float MinEndSize = 1;
        public float MaxEndSize = 1;
        public Blend SourceBlend = Blend.SourceAlpha;
        public Blend DestinationBlend = Blend.InverseSourceAlpha;
    }
}
