/*
 * Orbits a point 15 units above the origin and rebuilds the view and projection matrices on every
 * Update. cameraType chooses how the orbit angles change. MANUAL applies right-stick and trigger
 * input from every connected gamepad and then clamps the results. AUTO slowly decreases the
 * rotation, and STOP leaves the angles as set. View, Projection and Position hold the values
 * computed by the last Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace ChristTree
{
    public class Camera : GameComponent
    {
        public enum CAMERA_TYPE { STOP, MANUAL, AUTO};

        public CAMERA_TYPE cameraType;

        private float cameraArc = 0;
        private float cameraHeight = 10;

        /// <summary>
        /// Angles are in degrees; Update converts them to radians when building the view.
        /// </summary>
        private float cameraRotation = -40;
        private float cameraDistance = 60;

        public bool DisableZoom = false;

        private Matrix view;
        private Matrix projection;

        private Vector3 position;

        private KeyboardState currentKeyboardState = new KeyboardState();
        private GamePadState currentGamePadState = new GamePadState();

        public float CameraArc
        {
            get { return cameraArc; }
            set { cameraArc = value; }
        }

        public float CameraRotation
        {
            get { return cameraRotation; }
            set { cameraRotation = value; }
        }

        public float CameraDistance
        {
            get { return cameraDistance; }
            set { cameraDistance = value; }
        }

        public Vector3 Position
        {
            get { return position; }
        }

        public Matrix View
        {
            get
            {
                return view;
            }
        }

        public Matrix Projection
        {
            get
            {
                return projection;
            }
        }

        public Camera(Game game)
            : base(game)
        {
            SetDefaultCamera();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public void SetDefaultCamera()
        {
            cameraArc = 0;
            cameraHeight = 10;

            cameraArc = 0;
            cameraRotation = -40;
            cameraDistance = 60;
        }

        private void ControllerHandle(GameTime gameTime)
        {
            // Scaling by elapsed milliseconds keeps the rate independent of frame time. Example: a
            // right stick fully up (Y = 1) over a 16 ms frame lowers cameraArc by 1 × 16 × 0.05 ×
            // 0.65 = 0.52 degrees.
            float Duration = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            float dampness = 0.65f;

            if (cameraType == CAMERA_TYPE.MANUAL)
            {
                // Every connected gamepad among the four player indices contributes, so two pads
                // pushing the same way double the change.
                for (int i = 0; i < 4; i++)
                {
                    if (GamePad.GetCapabilities((PlayerIndex)i).GamePadType == GamePadType.GamePad)
                    {
                        currentGamePadState = GamePad.GetState((PlayerIndex)i);

                        {
                            cameraArc -= currentGamePadState.ThumbSticks.Right.Y * Duration * 0.05f * dampness;
                            cameraHeight -= currentGamePadState.ThumbSticks.Right.Y * Duration * 0.04f * dampness;
                            cameraRotation -= currentGamePadState.ThumbSticks.Right.X * Duration * 0.05f * dampness;

                            if (DisableZoom == false)
                            {
                                // The left trigger increases the distance and the right trigger
                                // decreases it; a full trigger over 16 ms moves 16 × 0.25 × 0.65 =
                                // 2.6 units.
                                cameraDistance += currentGamePadState.Triggers.Left * Duration * 0.25f * dampness;
                                cameraDistance -= currentGamePadState.Triggers.Right * Duration * 0.25f * dampness;
                            }
                        }
                    }
                }
            }

            // Keeps the arc in [-80, 11] degrees and the distance in [45, 130]; this runs only in
            // MANUAL mode, so values set through the properties in other modes are kept as given.
            if (cameraArc > 11)
                cameraArc = 11;
            else if (cameraArc < -80)
                cameraArc = -80;

            if (cameraDistance > 130)
                cameraDistance = 130;
            else if (cameraDistance < 45)
                cameraDistance = 45;
        }

        private void AutomaticCamera(GameTime gameTime)
        {
        }

        public override void Update(GameTime gameTime)
        {
            // AUTO turns the rotation by 0.1 × 0.05 = 0.005 degrees per elapsed millisecond, about
            // 0.08 degrees for a 16 ms frame.
            if (cameraType == CAMERA_TYPE.MANUAL)
                ControllerHandle(gameTime);
            else if (cameraType == CAMERA_TYPE.AUTO)
                   cameraRotation -= gameTime.ElapsedGameTime.Milliseconds * 0.1f * 0.05f;

            // The world is rotated about Y by cameraRotation, then about X by cameraArc, then
            // viewed from (0, 15, -cameraDistance) toward (0, 15, 0), so the camera orbits the
            // vertical axis at height 15.
            view = Matrix.CreateTranslation(Vector3.Zero) *
                   Matrix.CreateRotationY(MathHelper.ToRadians(cameraRotation)) *
                   Matrix.CreateRotationX(MathHelper.ToRadians(cameraArc)) *
                   Matrix.CreateLookAt(new Vector3(0, 15, -cameraDistance), new Vector3(0, 15, 0), Vector3.Up);
                
            // Transforming the origin by the inverse view gives the camera's world-space position.
            position = Vector3.Transform(Vector3.Zero, Matrix.Invert(view));

            // Aspect ratio follows the current window size on every frame, so a resized window
            // needs no extra handling.
            float aspectRatio =
                (float)Game.Window.ClientBounds.Width / Game.Window.ClientBounds.Height;

            projection =
                Matrix.CreatePerspectiveFieldOfView( MathHelper.ToRadians(60f), aspectRatio, 1f, 3000f);
            base.Update(gameTime);
        }
    }
}
