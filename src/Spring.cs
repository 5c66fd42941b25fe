/*
 * A one-dimensional damped spring. The caller sets its parameters and mass, kicks it with
 * addForce, and calls Update every frame. Update integrates in substeps of at most 1/120 s, then X
 * gives the displacement and XChange how far it moved during that Update.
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
    public class Spring
    {
        // parameter units to seconds: restoring torque, drag and impulse scales
        const float StiffnessScale = 60f, FrictionScale = 1.5f, ImpulseScale = 20f;
        /// <summary>
        /// The frame is split into equal substeps: dt 0.02 gives ceil(2.4) = 3 steps of about
        /// 0.0067 s, and dt 0 still gives one step of length 0.
        /// </summary>
        const int StepsPerSecond = 120;

        float stiffness, friction, damping;
        float mass = 1, additionalMass;
        float velocity;

        public float X { get; private set; }
        public float XChange { get; private set; }

        public void setParameters(float stiffness, float friction, float damping)
        {
            this.stiffness = stiffness;
            this.friction = friction;
            this.damping = damping;
        }

        public void setMass(float mass)
        {
            this.mass = mass;
        }

        public void addAdditionalMass(float mass)
        {
            additionalMass += mass;
        }

        float Mass
        {
            // Clamped so that negative added mass cannot reach zero or below: mass 1 with
            // additional -2 gives 0.01.
            get { return Math.Max(mass + additionalMass, 0.01f); }
        }

        public void addForce(float force)
        {
            // An instant change of velocity: force 1 on mass 2 adds 10.
            velocity += force * ImpulseScale / Mass;
        }

        public void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            int steps = Math.Max(1, (int)Math.Ceiling(dt * StepsPerSecond));
            float h = dt / steps, m = Mass, oldX = X;

            // semi-implicit Euler; friction is drag over the mass, damping a loss of
            // velocity per 1/60 s whatever the mass
            for (int i = 0; i < steps; i++)
            {
                // The velocity is updated first, and X then moves with the new velocity. With
                // stiffness 1, mass 1 and X 1, the restoring acceleration is -60.
                velocity += (-(stiffness * StiffnessScale * X + friction * FrictionScale * velocity) / m
                    - damping * 60 * velocity) * h;
                X += velocity * h;
            }
            // This is the size of the movement over the whole frame, not the distance travelled,
            // so an oscillation within one frame can read as small.
            XChange = Math.Abs(X - oldX);
        }
    }
}
