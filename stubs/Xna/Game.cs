// Stand-in for XNA 3.1's game loop (Game, its components, GameTime, the window and the graphics
// device manager). Run() initializes, then runs Update and Draw about 60 times a second of real time
// until Exit(); Tick() runs one frame. A new game starts the host afresh: pads, media player, sign-in
// and Marketplace licence (unpaid).
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Runs one Update and Draw per Tick with a fixed step of TargetElapsedTime, unlike XNA, which
    /// catches up a late frame with extra Updates. Components run in collection order, not sorted
    /// by UpdateOrder and DrawOrder, IsActive is always true, and Dispose does nothing.
    /// </summary>
    public enum PlayerIndex { One, Two, Three, Four }

    public class GameTime
    {
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public interface IGameComponent
    {
        void Initialize();
    }

    public interface IUpdateable
    {
        bool Enabled { get; }
        void Update(GameTime gameTime);
    }

    public class GameComponentCollection : Collection<IGameComponent>
    {
    }

    public class GameWindow
    {
        readonly Game game;

        internal GameWindow(Game game)
        {
            this.game = game;
        }

        /// <summary>
        /// Always the back-buffer size at origin 0,0, not the window's client area as in XNA.
        /// </summary>
        public Rectangle ClientBounds
        {
            get
            {
                PresentationParameters pp = game.GraphicsDevice.PresentationParameters;
                return new Rectangle(0, 0, pp.BackBufferWidth, pp.BackBufferHeight);
            }
        }
    }

    public class GameComponent : IGameComponent, IUpdateable
    {
        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        public Game Game { get; private set; }
        public bool Enabled { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game)
            : base(game)
        {
            Visible = true;
        }

        public bool Visible { get; set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return Game.GraphicsDevice; }
        }

        public override void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }
    }

    public class GraphicsDeviceManager
    {
        GraphicsDevice device;

        public GraphicsDeviceManager(Game game)
        {
            game.graphics = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool SynchronizeWithVerticalRetrace { get; set; }
        public bool IsFullScreen { get; set; }

        /// <summary>
        /// Created on first read with the preferred size. SynchronizeWithVerticalRetrace and
        /// IsFullScreen are never read here, whereas XNA applies them to the device.
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            get
            {
                if (device == null)
                    device = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
                return device;
            }
        }
    }

    public class Game : IDisposable
    {
        internal GraphicsDeviceManager graphics;
        readonly Stopwatch clock = new Stopwatch();
        TimeSpan totalTime;
        bool initialized;
        bool exiting;

        public Game()
        {
            Components = new GameComponentCollection();
            Content = new ContentManager(null);
            Window = new GameWindow(this);
            IsFixedTimeStep = true;
            TargetElapsedTime = TimeSpan.FromTicks(166667);
            GamePad.Reset();
            MediaPlayer.Reset();
            Guide.Reset();
        }

        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; private set; }
        public GameWindow Window { get; private set; }
        public bool IsFixedTimeStep { get; set; }
        public TimeSpan TargetElapsedTime { get; set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphics == null ? null : graphics.GraphicsDevice; }
        }

        public bool IsActive
        {
            get { return true; }
        }

        protected virtual void Initialize()
        {
            for (int i = 0; i < Components.Count; i++)
                Components[i].Initialize();
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
            for (int i = 0; i < Components.Count; i++)
            {
                IUpdateable component = Components[i] as IUpdateable;
                if (component != null && component.Enabled)
                    component.Update(gameTime);
            }
        }

        protected virtual void Draw(GameTime gameTime)
        {
            for (int i = 0; i < Components.Count; i++)
            {
                DrawableGameComponent component = Components[i] as DrawableGameComponent;
                if (component != null && component.Visible)
                    component.Draw(gameTime);
            }
        }

        public void Exit()
        {
            exiting = true;
        }

        public void Run()
        {
            // Gamepad input comes from commands on standard input, which XNA does not read.
            GamePad.ReadCommands(Console.In);
            while (!exiting)
            {
                TimeSpan start = clock.Elapsed;
                Tick();
                TimeSpan rest = TargetElapsedTime - (clock.Elapsed - start);
                if (rest > TimeSpan.Zero)
                    Thread.Sleep(rest);
            }
            UnloadContent();
        }

        public void Tick()
        {
            if (!initialized)
            {
                initialized = true;
                Initialize();
                clock.Start();
            }

            TimeSpan elapsed = TargetElapsedTime;
            if (!IsFixedTimeStep)
            {
                elapsed = clock.Elapsed - totalTime;
                elapsed = elapsed < TimeSpan.Zero ? TimeSpan.Zero : elapsed;
            }
            totalTime += elapsed;
            GameTime gameTime = new GameTime(totalTime, elapsed);

            if (GamePad.Advance(elapsed))
                Exit();
            MediaPlayer.Advance(elapsed);
            SoundEffect.Clock += elapsed;
            Update(gameTime);
            Draw(gameTime);
            GraphicsDevice.Present();
        }

        public void Dispose()
        {
        }
    }
}
