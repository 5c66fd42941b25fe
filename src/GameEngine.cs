/*
 * Runs a 3D tree-decorating game in which up to four gamepads move cursors over hang spots and
 * hang glass balls or lights on the tree. Each frame, Update applies the trial and licence rules,
 * counts down the overlay timers and refreshes the menu entries. It then hands every pad to
 * controllerHandle, which acts according to GameState, and after that it updates the camera, the
 * tree, the particles and the player cursors. Draw renders either the logo or the scene with its
 * overlays, and it dims a copy of the back buffer under every non-play screen. Saving and loading
 * pass SaveTree and LoadTree as stream callbacks to the shared EasyStorage device. Any exception
 * is routed to XTrace, and once one is recorded Draw shows only the error list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using EasyStorage;
using System.IO;


namespace ChristTree
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class GameEngine : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Milliseconds a status line stays visible. Draw keeps it opaque down to 2500 ms left and
        /// then fades it; for example, at 1250 ms the alpha is Lerp(0, 255, 1250*2/5000) = 127.
        /// </summary>
        private const float currentInformationPlayTime = 5000;

        /// <summary>
        /// One cursor/panel per gamepad slot, indexed by PlayerIndex 0–3. The slots are filled in
        /// LoadContent, so controllerHandle and Update rely on LoadContent having run first.
        /// </summary>
        private PlayerUI[] playerUI = new PlayerUI[4];
        /// <summary>
        /// Text shown near the top of the screen in PLAY while currentInformationTimeLeft is
        /// positive. It is built from the player number and, when a gamer is signed in on that pad,
        /// the gamertag.
        /// </summary>
        private string currentInformation = "";

        /// <summary>
        /// Base save name. Save and load put the pad's gamertag in front of it, so a pad with no
        /// signed-in gamer uses the bare name.
        /// </summary>
        private const String fileName = "tree.xml";
        /// <summary>
        /// Texts that updateMenu writes into the empty MenuStrings slots when the matching entry
        /// becomes available.
        /// </summary>
        private const String menuStringResume = "Resume";
        private const String menuStringSaveTree = "Save";
        private const String menuStringLoadTree = "Load";
        private const String menuStringBuy = "Buy";

        /// <summary>
        /// Screen states. controllerHandle decides per state which buttons mean anything, and Draw
        /// picks the overlay for each state. LOGO becomes START in Draw once the logo finishes, and
        /// START becomes MENU on a Start press.
        /// </summary>
        private enum GAME_STATE
        { 
            LOGO = 0,
            START = 1,
            MESSAGE = 2,
            MENU = 3,
            PLAY = 4,
            CREDITS = 5,
            HELP = 6,
            EXIT = 7,
            TRIAL_EXPIRED = 8,
            BUY = 9
        }

        /// <summary>
        /// Each value is also the index of its text in MenuStrings, so the two lists must stay in
        /// the same order. An empty text at an index hides that entry from both drawing and
        /// navigation.
        /// </summary>
        private enum MENU_ENTRY
        { 
            RESUME = 0,
            NEW_TREE = 1,
            NEW_DECORATED_TREE = 2,
            LOAD_TREE = 3,
            SAVE_TREE = 4,
            CREDITS = 5,
            HELP = 6,
            BUY = 7,
            EXIT = 8
        }

        /// <summary>
        /// Remaining trial time in milliseconds. It only decreases while the game is in trial mode
        /// and in PLAY, and new-tree menu actions reset it.
        /// </summary>
        private float trialTime = Config.TrialNew;

        /// <summary>
        /// Kinds of message shown on the MESSAGE screen; setMessage turns each into its text.
        /// </summary>
        private enum MSG_TYPE
        {
            NO_MESSAGE = 0,
            BUY_NOTSIGNED_ONLY_LIVE = 1,
            BUY_LOCAL_ONLY_LIVE = 2,
            SAVE_CORRUPT = 3,
            LOAD_CORRUPT = 4,
            STORAGE_TEST_FAILED = 5,
            LOAD_SUCCESSFULLY = 6,
            SAVE_SUCCESSFULLY = 7,
        }

        GraphicsDeviceManager graphics;
        ShaderSpriteBatch spriteBatch;
        SpriteFont font;

        Camera camera;
        TheTree Tree;
        SkyBox skyBox;
        SnowParticleSystem snow;

        Random rnd = new Random();
        /// <summary>
        /// Millisecond countdown for the one-off "windstartsnow" sound. It is decremented inside
        /// the per-pad loop, so each active pad takes elapsed time off it every frame.
        /// </summary>
        float snowAppers = 1500;

        ExplosionParticleSystem explosion;
        SparkParticleSystem spark;

        PrimitiveBatch primitiveBatch;
        /// <summary>
        /// Screen-sized copy of the back buffer in the back buffer's format. Draw resolves the
        /// scene into it and redraws it darkened behind the menu-type screens.
        /// </summary>
        ResolveTexture2D texture;

        GamerProfile gamer;

        //now only used for trace
        SpriteFont traceFont;

        AudioManager soundManager;

        float dot;
        /// <summary>
        /// Milliseconds left for currentInformation; Update lowers it and clamps it to
        /// 0..currentInformationPlayTime.
        /// </summary>
        float currentInformationTimeLeft = 0;

        /// <summary>
        /// The shared device is added as a component in the constructor. saveDevice is only
        /// assigned from it after PromptForDevice outside trial mode, which is also the only case
        /// in which updateMenu shows the Load and Save entries.
        /// </summary>
        SharedSaveDevice sharedSaveDevice;
        GamerServicesComponent guide;
        ISaveDevice saveDevice;

        /// <summary>
        /// Text for the MESSAGE screen, written only by setMessage.
        /// </summary>
        String message;

        Texture2D Title;
        Texture2D Help;

        /// <summary>
        /// Y position of the "(Trial)" label, 30 px below the top of the safe area.
        /// </summary>
        int titleHeight; //hight of title position
        Logo logo;

        BloomComponent bloom; //cool effect

        /// <summary>
        /// Camera rotation at the last footstep sound. A new step plays once the rotation has moved
        /// more than 25 from this value.
        /// </summary>
        float lastCameraRotation;

        /// <summary>
        /// Count of footstep sounds; every third step, starting with the first, also plays a breath
        /// sound.
        /// </summary>
        int steps;

        float windForce;
        float windTime = 3.5f;
        Vector3 windDirection = Vector3.Zero;
        bool windBlow = false;


        Vector2 r2d;
        Vector2 spot2d;
        Vector3 p1, p2;

        /// <summary>
        /// Scratch hang spot shared by the stick and mode-switch handlers in controllerHandle, and
        /// reassigned before each use.
        /// </summary>
        TheTree.GlassBall spot;

        //menu
        private String[] MenuStrings = new string[] { "", "New Tree", "New Decorated Tree", "", "", "Credits", "Help","Buy", "Exit" };
        private MENU_ENTRY MenuEntry = MENU_ENTRY.NEW_TREE;
        Color fadeBkgMenu = new Color(80, 80, 80);
        Color optionMenuColor = Color.Snow;
        Color optionMenuSelectedColor = Color.DarkGreen;
        /// <summary>
        /// Seconds until a held stick repeats a menu step. A single value is shared by all pads and
        /// is clamped to -1..Config.MenuDelay.
        /// </summary>
        float menuDelay = Config.MenuDelay;

        /// <summary>
        /// Set when the first trial countdown starts, so that a later New Tree does not refill
        /// trialTime.
        /// </summary>
        bool trialStarted = false;
        /// <summary>
        /// Stays true until PLAY has been reached once; while it is true, Start on the menu does
        /// not jump into PLAY.
        /// </summary>
        bool firstMenu = true;
        bool bloomf = true;

        GAME_STATE GameState = GAME_STATE.LOGO;
        /// <summary>
        /// Copied from GameState at the end of every Update, so within an Update it holds the state
        /// from the end of the previous one.
        /// </summary>
        GAME_STATE LastGameState = GAME_STATE.LOGO;

        /// <summary>
        /// Previous pad state per slot. A button counts as pressed only when it is Pressed now and
        /// was Released in this copy, so holding it fires once. The copy is only refreshed for pads
        /// that report the GamePad type.
        /// </summary>
        private GamePadState[] oGamePadSt = new GamePadState[4];

        /// <summary>
        /// Milliseconds since the menu selection changed, capped at Config.MenuSelectedEffectTime.
        /// printMenu uses it as the lerp factor for the highlight colour and scale.
        /// </summary>
        float optionMenuSelectedTime = 0;

        
        /// <summary>
        /// Decides where A on the MESSAGE screen leads: after a successful load it goes to PLAY,
        /// and after any other message to MENU.
        /// </summary>
        MSG_TYPE lastMsgType = MSG_TYPE.NO_MESSAGE;

        /// <summary>
        /// Index 0 stops music, index 1 plays the whole album through loadAlbum, and each index
        /// from 2 on is a single song name passed to LoadSong. The default channel 2 is the first
        /// song.
        /// </summary>
        protected string[] radio = new string[] { "[Silence]", "[Auto]", "Jingle Bells Calm", "Silent Night",  "Angels We Have Heard (piano)", "Oh Holy Night", "It Came Upon a Midnight Clear", "We Wish You",  "Jingle Bells", "Deck the Halls B" };
        protected int radioChannel = 2;
        /// <summary>
        /// Milliseconds the music overlay stays up. It is opaque down to 1500 ms; for example, at
        /// 750 ms left the alpha is Lerp(0, 255, 750*2/3000) = 127.
        /// </summary>
        protected const float SHOW_TIME_RADIO = 3000;
        protected float showTimeLeftRadio = 0;

        /// <summary>
        /// Feature list printed on both the Trial Expired and the Buy screens.
        /// </summary>
        private string trialFull = "Full version gives you:\n" +
            "- Unlimited Play Time\n" +
            "- Save/Load Tree\n" +
            "- 8 Christmas Songs";

        public GameEngine()
        {
            // Fixed back buffer size from Config, with a variable time step and no vertical sync,
            // so Update and Draw run as fast as they can. Timers therefore use the elapsed time of
            // each frame.
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = Config.ScreenWidth;
            graphics.PreferredBackBufferHeight = Config.ScreenHeight;
            IsFixedTimeStep = false;
            graphics.SynchronizeWithVerticalRetrace = false;
            graphics.IsFullScreen = false;
            Content.RootDirectory = "Content";

            // The safe area must be computed before titleHeight, which reads SafeAreaTop.
            Config.calcSafeArea(5);
            titleHeight = Config.SafeAreaTop + 30;
            // The gamer services component is not put in Components; Initialize and Update call it
            // directly.
            guide = new GamerServicesComponent(this);
            // With simulation off, Guide.IsTrialMode reports the real licence state.
            Guide.SimulateTrialMode = false;

            sharedSaveDevice = new SharedSaveDevice("ChristTree");

            Components.Add(sharedSaveDevice);
            // Cancelling the device selector or losing the device answers Force, so the player is
            // made to choose a storage device.
            sharedSaveDevice.DeviceSelectorCanceled += (s, e) => e.Response = SaveDeviceEventResponse.Force;
            sharedSaveDevice.DeviceDisconnected += (s, e) => e.Response = SaveDeviceEventResponse.Force;
        }

        /// <summary>
        /// See if we can write to the storage device
        /// </summary>
        private void TestDevice()
        {
            // Writes the base file if it is missing and then checks that it exists. Either a
            // failed check or any exception switches to the MESSAGE screen with the storage-test
            // text. saveDevice must already be assigned.
            try
            {
                if (!saveDevice.FileExists(fileName))
                    saveDevice.Save(fileName, SaveTree);

                if (!saveDevice.FileExists(fileName))
                {
                    setMessage(MSG_TYPE.STORAGE_TEST_FAILED,"");
                }
            }
            catch (Exception)
            {
                setMessage(MSG_TYPE.STORAGE_TEST_FAILED,"");
            }
        }

        private void SaveTree(StreamWriter writer)
        {
            // Callback for saveDevice.Save; TheTree writes its own format to the underlying
            // stream.
            Tree.Save(writer.BaseStream);
        }

        private void LoadTree(StreamReader reader)
        {
            // Callback for saveDevice.Load; TheTree reads from the same kind of stream that
            // SaveTree wrote.
            Tree.Load(reader.BaseStream);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            camera = new Camera(this);
            // Taken right after the camera is built, so footstep detection starts from the initial
            // rotation.
            lastCameraRotation = camera.CameraRotation;

            Tree = new TheTree(this);
            primitiveBatch = new PrimitiveBatch(GraphicsDevice);
            
            skyBox = new SkyBox(this);
            skyBox.Initialize();

            soundManager = new AudioManager(this);
            soundManager.Initialize();

            guide.Initialize();


            // Object picking keeps a static reference to the graphics device.
            ObjectPicking.device = GraphicsDevice;

            PresentationParameters pp = GraphicsDevice.PresentationParameters;
            SurfaceFormat format = pp.BackBufferFormat;
            // The resolve target must match the back buffer size and format, because Draw resolves
            // the whole back buffer into it.
            texture = new ResolveTexture2D(GraphicsDevice, Config.ScreenWidth, Config.ScreenHeight, 1, format);

            // Called last, so the components added in the constructor are initialized after the
            // fields above exist.
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Created first because the PlayerUI panels further down receive this batch.
            spriteBatch = new ShaderSpriteBatch(GraphicsDevice, Content);
            Tree.LoadContent(Content);
            font = Content.Load<SpriteFont>("GameFont");
            traceFont = Content.Load<SpriteFont>("GameFont");

            skyBox.LoadContent();

            // Each particle system is created with the content manager and initialized here,
            // before Update and Draw use them.
            snow = new SnowParticleSystem(this, Content);
            snow.Initialize();

            explosion = new ExplosionParticleSystem(this, Content);
            explosion.Initialize();


            spark = new SparkParticleSystem(this, Content);
            spark.Initialize();

            bloom = new BloomComponent(this);
            bloom.Initialize();

            // Uses the first bloom preset.
            bloom.Settings = BloomSettings.PresetSettings[0];

            Title = Content.Load<Texture2D>("Textures/Title");
            // Utils.MakeTransparent receives the texture by ref, so the field may be replaced with
            // a processed texture.
            Utils.MakeTransparent(ref  Title);

            Help = Content.Load<Texture2D>("Textures/Help");
            Utils.MakeTransparent(ref  Help);
            
            soundManager.LoadSoundPack(Config.Sound_Packs.Default);

            logo = new Logo();
            // The logo receives the sprite batch by ref and uses it to draw the LOGO state.
            logo.initContent(Content,ref spriteBatch,GraphicsDevice);


            soundManager.MusicVolume = 0.5f;


            // One cursor colour per pad slot: green, red, yellow, blue for players 1 to 4.
            playerUI[0] = new PlayerUI(this, spriteBatch, Color.Green);
            playerUI[1] = new PlayerUI(this, spriteBatch, Color.Red);
            playerUI[2] = new PlayerUI(this, spriteBatch, Color.Yellow);
            playerUI[3] = new PlayerUI(this, spriteBatch, Color.Blue);

            for (int i = 0; i < 4; i++)
            {
                playerUI[i].LoadContent(Content);
                // All cursors start inactive; controllerHandle activates a slot once a connected
                // gamepad is seen in PLAY.
                playerUI[i].setActive(false);
            }

        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        void makeExplosion(TheTree.GlassBall spot)
        {
            // World position of the spot: the hot spot centre is moved by the branch displacement
            // and then by the spot's position matrix. The particles then start 2 units above that
            // point for a light and 2.5 below it for a ball.
            Vector3 p = (Matrix.CreateTranslation(spot.hotSpot.Center) * spot.Parent.displacement * spot.PositionMatrix).Translation;
            if (spot.isLight)
                p.Y += 2;
            else
                p.Y -= 2.5f;

            Vector3 delta = Vector3.Zero;
            // 25 explosion particles jittered by up to ±0.4 on each axis around the point, with no
            // velocity.
            for (int i = 0; i < 25; i++)
            {
                delta = p;
                delta.X += ((float)rnd.NextDouble() * 0.8f) - 0.4f;
                delta.Y += ((float)rnd.NextDouble() * 0.8f) - 0.4f;
                delta.Z += ((float)rnd.NextDouble() * 0.8f) - 0.4f;
                explosion.AddParticle(delta, Vector3.Zero);
            }

            for (int i = 0; i < 200; i++)
            {
                delta = p;
                // These lines assign rather than add, so delta becomes a random vector in the cube
                // ±0.5, and after normalizing it is a random direction. Each spark leaves the
                // point at speed 3 in its own direction.
                delta.X = (float)rnd.NextDouble() * 1.0f - 0.5f;
                delta.Y = (float)rnd.NextDouble() * 1.0f - 0.5f;
                delta.Z = (float)rnd.NextDouble() * 1.0f - 0.5f;
                delta.Normalize();
                spark.AddParticle(p, delta * 3);
            }

            soundManager.PlaySound("bottle", 0.4f);
        }

        TheTree.GlassBall getFreeSpot()
        {
            // Searches from the first branch.
            return getFreeSpot(0);
        }

        TheTree.GlassBall getFreeSpot(int index)
        {
            // Returns ball slot 1 of the first branch, at or after index, whose slot-1 ball is not
            // Selected. For example, with index 3 and branches 3 and 4 taken, branch 5's ball is
            // returned. Returns null when no later branch is free.
            for (int i = index; i < Tree.Branches.Length; i++)
            {
                if (!Tree.Branches[i].glassBalls[1].Selected)
                {
                    return Tree.Branches[i].glassBalls[1];
                }
            }
            return null;
        }

        public void controllerHandle(GameTime gameTime)
        {       
            // While the system guide is open, no pad input is handled and the previous pad states
            // are not refreshed.
            if (Guide.IsVisible) return;

            // Outside trial mode, every frame without a valid storage device prompts for one and
            // points saveDevice at the shared device.
            if (!sharedSaveDevice.HasValidStorageDevice && !Guide.IsTrialMode)
            {
                sharedSaveDevice.PromptForDevice();
                saveDevice = sharedSaveDevice;
            }
 
            // Reset every frame; holding the left stick button sets it again further down.
            Tree.forceShowHotSpots = TheTree.ForceShowHotSpots.NONE;

            for (int ji = 0; ji < 4; ji++)
            {
                // ji is both the array index and the PlayerIndex of the pad.
                GamePadState oGamePadState = GamePad.GetState((PlayerIndex)ji);

                if (GameState == GAME_STATE.PLAY)
                {
                    // A slot is active only while a standard gamepad is connected. The gamer is
                    // cleared here and set again just below from the signed-in list, so a player
                    // who signs out loses the gamer on the next frame.
                    bool lastPadConnected = playerUI[ji].IsActive;
                    playerUI[ji].setActive(oGamePadState.IsConnected &&
                            GamePad.GetCapabilities((PlayerIndex)ji).GamePadType == GamePadType.GamePad);
                    playerUI[ji].PlyIndx = (PlayerIndex) ji;
                    playerUI[ji].setGamer(null);

                    // A new packet number means the pad's input changed, which refills the
                    // cursor's visibility time.
                    if (oGamePadState.PacketNumber != oGamePadSt[ji].PacketNumber)
                        playerUI[ji].secondsVisible = Config.cursorSecondsVisible;

                    // Three cases. A pad that just disconnected loses its cursor spot. A cursor
                    // whose visibility ran out is taken off its spot. A visible cursor without a
                    // spot is placed on the first free branch at or after the one it last used, or
                    // from branch 0 if it has never had one.
                    if (!playerUI[ji].IsActive && lastPadConnected != playerUI[ji].IsActive)
                    {
                        playerUI[ji].setHotspot(null);
                    }
                    else
                    if (playerUI[ji].IsActive && playerUI[ji].secondsVisible <= 0 && playerUI[ji].getHotSpot() != null)
                    {
                        playerUI[ji].setHotspot(null);
                    }
                    else
                    if (playerUI[ji].IsActive && playerUI[ji].getHotSpot() == null && playerUI[ji].secondsVisible > 0)
                    {
                        if (playerUI[ji].getLastHotSpot() != null)
                        {
                            playerUI[ji].setHotspot(getFreeSpot(playerUI[ji].getLastHotSpot().ParentIndex));
                        }
                        else
                        {
                            playerUI[ji].setHotspot(getFreeSpot());
                        }
                    }
                }

                // Links the slot to the signed-in gamer with the same PlayerIndex, if there is
                // one.
                for (int i = 0; i < Gamer.SignedInGamers.Count; i++)
                {
                    if (ji == (int)Gamer.SignedInGamers[i].PlayerIndex)
                    {
                        playerUI[ji].setGamer(Gamer.SignedInGamers[i]);
                        break;
                    }
                }
              
                // Only standard gamepads get any of the handling below, including the saving of
                // their previous state.
                if (GamePad.GetCapabilities((PlayerIndex)ji).GamePadType == GamePadType.GamePad)
                {
                    //Music Selector
                    if (GameState == GAME_STATE.PLAY || GameState == GAME_STATE.MENU)
                    {
                        // musicSelector runs before the overlay timer is set and only acts while
                        // the overlay is already visible. So the first left/right press just shows
                        // the overlay and later presses change the channel.
                        if (oGamePadState.DPad.Right == ButtonState.Pressed && oGamePadSt[ji].DPad.Right == ButtonState.Released)
                        {
                            musicSelector(1);
                            showTimeLeftRadio = SHOW_TIME_RADIO;
                        }

                        if (oGamePadState.DPad.Left == ButtonState.Pressed && oGamePadSt[ji].DPad.Left == ButtonState.Released)
                        {
                            musicSelector(-1);
                            showTimeLeftRadio = SHOW_TIME_RADIO;
                        }

                        if (oGamePadState.DPad.Down == ButtonState.Pressed && oGamePadSt[ji].DPad.Down == ButtonState.Released)
                        {
                            // Up/down change the music volume in steps of 0.1 within 0..1; for
                            // example, from 0.5 five Down presses reach 0 and further presses stay
                            // there.
                            soundManager.MusicVolume = MathHelper.Clamp(
                                soundManager.MusicVolume - 0.1f, 0, 1);
                            showTimeLeftRadio = SHOW_TIME_RADIO;
                        }

                        if (oGamePadState.DPad.Up == ButtonState.Pressed && oGamePadSt[ji].DPad.Up == ButtonState.Released)
                        {
                            soundManager.MusicVolume = MathHelper.Clamp(
                                soundManager.MusicVolume + 0.1f, 0, 1);
                            showTimeLeftRadio = SHOW_TIME_RADIO;
                        }
                    }
                    //end of music selector


                    if (GameState == GAME_STATE.PLAY && playerUI[ji].IsActive)
                    {
                        PlayerUI e = playerUI[ji];

                        // The menu freezes a manual camera as STOP, and any active pad in PLAY
                        // turns it back to MANUAL.
                        if (camera.cameraType == Camera.CAMERA_TYPE.STOP)
                            camera.cameraType = Camera.CAMERA_TYPE.MANUAL;

                        //camera switcher
                        if (oGamePadState.Buttons.RightStick == ButtonState.Pressed &&
                            oGamePadSt[ji].Buttons.RightStick == ButtonState.Released)
                        {
                            if (playerUI[ji].Gamer != null) 
                                currentInformation = "Player"+ (ji+1) + " (" + playerUI[ji].Gamer.Gamertag + ")" +
                                "  has switched camera to "; 
                            else
                                currentInformation =  "Player" + (ji + 1) + " has switched camera to ";

                            if (camera.cameraType == Camera.CAMERA_TYPE.MANUAL)
                            {
                                currentInformationTimeLeft = currentInformationPlayTime;
                                currentInformation += "Automatic";
                                camera.cameraType = Camera.CAMERA_TYPE.AUTO;
                            }
                            else
                             if(camera.cameraType == Camera.CAMERA_TYPE.AUTO)
                             {
                                 currentInformationTimeLeft = currentInformationPlayTime;
                                 currentInformation += "Manual";
                                 camera.cameraType = Camera.CAMERA_TYPE.MANUAL;
                             }
                        }

                        //kierunek wybrania przycisków
                        if (oGamePadState.ThumbSticks.Left.X > Config.StickDeltaMove)
                        {
                            // A step happens when the stick first crosses the threshold, or when
                            // moveDelay has fallen below 0 while the stick is still held, which
                            // gives auto-repeat about every Config.MoveDelay seconds. The cursor
                            // skips right past Selected spots onto the first free neighbour.
                            if (oGamePadSt[ji].ThumbSticks.Left.X < Config.StickDeltaMove || playerUI[ji].moveDelay < 0)
                            {
                                spot = playerUI[ji].getHotSpot();
                                while (spot.nextSpotRight.Selected)
                                {
                                    spot = spot.nextSpotRight;
                                }
                                playerUI[ji].setHotspot(null);
                                playerUI[ji].setHotspot(spot.nextSpotRight);

                                playerUI[ji].moveDelay = Config.MoveDelay;
                            }
                        }

                        if (oGamePadState.ThumbSticks.Left.X < -Config.StickDeltaMove)
                        {
                            // Same as the right move, but walking the nextSpotLeft links.
                            if (oGamePadSt[ji].ThumbSticks.Left.X > -Config.StickDeltaMove || playerUI[ji].moveDelay < 0)
                            {
                                spot = playerUI[ji].getHotSpot();
                                while (spot.nextSpotLeft.Selected)
                                {
                                    spot = spot.nextSpotLeft;
                                }
                                playerUI[ji].setHotspot(null);
                                playerUI[ji].setHotspot(spot.nextSpotLeft);

                                playerUI[ji].moveDelay = Config.MoveDelay;
                            }
                        }
                        if (oGamePadState.ThumbSticks.Left.Y > Config.StickDeltaMove)
                        {
                            // Vertical neighbours can be missing at the ends, so the walk stops at
                            // null. The cursor only moves if a free spot is found, while the
                            // repeat delay is reset whenever there is any upper neighbour.
                            if (oGamePadSt[ji].ThumbSticks.Left.Y < Config.StickDeltaMove || playerUI[ji].moveDelay < 0)
                            {
                                spot = playerUI[ji].getHotSpot();
                                if (spot.nextSpotUp != null)
                                {
                                    while (spot.nextSpotUp != null && spot.nextSpotUp.Selected)
                                    {
                                        spot = spot.nextSpotUp;
                                    }
                                    if (spot.nextSpotUp != null && !spot.nextSpotUp.Selected)
                                    {
                                        playerUI[ji].setHotspot(null);
                                        playerUI[ji].setHotspot(spot.nextSpotUp);
                                    }

                                    playerUI[ji].moveDelay = Config.MoveDelay;
                                }
                            }
                        }
                        if (oGamePadState.ThumbSticks.Left.Y < -Config.StickDeltaMove)
                        {
                            // Same as the up move, but along the nextSpotDown links.
                            if (oGamePadSt[ji].ThumbSticks.Left.Y > -Config.StickDeltaMove || playerUI[ji].moveDelay < 0)
                            {
                                spot = playerUI[ji].getHotSpot();
                                if (spot.nextSpotDown != null)
                                {
                                    while (spot.nextSpotDown != null && spot.nextSpotDown.Selected)
                                    {
                                        spot = spot.nextSpotDown;
                                    }
                                    if (spot.nextSpotDown != null && !spot.nextSpotDown.Selected)
                                    {
                                        playerUI[ji].setHotspot(null);
                                        playerUI[ji].setHotspot(spot.nextSpotDown);
                                    }

                                    playerUI[ji].moveDelay = Config.MoveDelay;
                                }
                            }
                        }

                        //frezowanie kursora
                        playerUI[ji].moveDelay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        // Counted down every frame whatever the stick does, and the clamp keeps
                        // the value within -1..Config.MoveDelay. The lower bound stops the value
                        // from drifting far below zero while the stick is centred, so a new hold
                        // repeats after at most one delay.
                        playerUI[ji].moveDelay = MathHelper.Clamp(playerUI[ji].moveDelay, -1, Config.MoveDelay);


                        // While the stick button is held, the tree shows the kind of spot that a
                        // release will switch to: everything when there is no cursor, balls when
                        // the cursor is on a light, lights when it is on a ball.
                        if (oGamePadState.Buttons.LeftStick == ButtonState.Pressed)
                        {
                            spot = playerUI[ji].getHotSpot();
                            if (spot == null)
                            {
                                Tree.forceShowHotSpots = TheTree.ForceShowHotSpots.ALL;
                            }
                            else
                                if (spot.isLight)
                                {
                                    Tree.forceShowHotSpots = TheTree.ForceShowHotSpots.BALLS;
                                }
                                else
                                {
                                    Tree.forceShowHotSpots = TheTree.ForceShowHotSpots.LIGHTS;
                                }
                        }

                        // On release the mode swaps. With no cursor, the player starts on ball
                        // slot 1 of branch ji * BRANCHES_PER_LEVEL, so each player starts on a
                        // different branch. Otherwise the cursor jumps to the light or ball with
                        // the same Index on the same branch and walks right past Selected ones. No
                        // announcement timer is set when there was no cursor.
                        if (oGamePadState.Buttons.LeftStick == ButtonState.Released && oGamePadSt[ji].Buttons.LeftStick == ButtonState.Pressed)
                        {
                            spot = playerUI[ji].getHotSpot();
                            if (playerUI[ji].Gamer != null)
                                currentInformation = "Player" + (ji + 1) + " (" + playerUI[ji].Gamer.Gamertag + ")" +
                                "  has switched to mode ";
                            else
                                currentInformation = "Player" + (ji + 1) + " has switched to mode ";

                            if (spot == null)
                            {
                                e.setHotspot(Tree.Branches[ji * TheTree.BRANCHES_PER_LEVEL].glassBalls[1]);
                            }
                            else
                                if (spot.isLight == false)
                                {
                                    playerUI[ji].setHotspot(null);
                                    spot = spot.Parent.lights[spot.Index];
                                    while (spot.Selected)
                                    {
                                        spot = spot.nextSpotRight;
                                    }
                                    playerUI[ji].setHotspot(spot);
                                    //jesli bylismy na wskazniku swiatel, ruch glowy pozwala 
                                    //zmienic szybko wskaznki na lampki
                                    playerUI[ji].moveDelay = Config.MoveDelay;
                                    currentInformationTimeLeft = currentInformationPlayTime;
                                    currentInformation += "Lights";
                                }
                                else
                                {
                                    playerUI[ji].setHotspot(null);
                                    spot = spot.Parent.glassBalls[spot.Index];
                                    while (spot.Selected)
                                    {
                                        spot = spot.nextSpotRight;
                                    }
                                    playerUI[ji].setHotspot(spot);
                                    //jesli bylismy na wskazniku szklanych kul, ruch glowy pozwala 
                                    //zmienic szybko wskaznki na szklane kule
                                    playerUI[ji].moveDelay = Config.MoveDelay;
                                    currentInformationTimeLeft = currentInformationPlayTime;
                                    currentInformation += "Decorations";
                                }
                        }

                        // && binds tighter than ||, so Start and Back are each edge-tested on
                        // their own, and either one opens the menu.
                        if (oGamePadState.Buttons.Start == ButtonState.Pressed &&
                        oGamePadSt[ji].Buttons.Start == ButtonState.Released || oGamePadState.Buttons.Back == ButtonState.Pressed &&
                        oGamePadSt[ji].Buttons.Back == ButtonState.Released)
                        {
                            GameState = GAME_STATE.MENU;
                        }

                        // Game.IsActive is false while the window lacks focus; then sounds and
                        // music are paused instead of handling actions.
                        if (IsActive)
                        {

                            if (e.IsActive)
                            {
                                if (oGamePadState.Buttons.A == ButtonState.Pressed &&
                                    oGamePadSt[ji].Buttons.A == ButtonState.Released)
                                {
                                    e.PressAButton();
                                }
                                if (oGamePadState.Buttons.B == ButtonState.Pressed &&
                                    oGamePadSt[ji].Buttons.B == ButtonState.Released)
                                {
                                    e.PressBButton();
                                }
                                if (oGamePadState.Buttons.X == ButtonState.Pressed &&
                                    oGamePadSt[ji].Buttons.X == ButtonState.Released)
                                {
                                    e.PressXButton();
                                }

                                // Y and the shoulder buttons only act while the player's panel is
                                // visible; A, B and X act at any time.
                                if (e.IsVisible)
                                {
                                    if (oGamePadState.Buttons.Y == ButtonState.Pressed &&
                                        oGamePadSt[ji].Buttons.Y == ButtonState.Released)
                                    {
                                        e.PressYButton();
                                    }

                                    if (oGamePadState.Buttons.LeftShoulder == ButtonState.Pressed &&
                                        oGamePadSt[ji].Buttons.LeftShoulder == ButtonState.Released)
                                    {
                                        e.PressLBButton();
                                    }
                                    if (oGamePadState.Buttons.RightShoulder == ButtonState.Pressed &&
                                        oGamePadSt[ji].Buttons.RightShoulder == ButtonState.Released)
                                    {
                                        e.PressRBButton();
                                    }
                                }

                                //--co ma wykonac(action) dla spxecyficznej osoby(e)
                                PlayerUI.UI_ACTIONS action = e.getAction();
                                // Hanging and changing properties both call AddGlassBall or
                                // AddLight, chosen by the kind of spot. Lights take the chosen
                                // colour with its alpha set to Config.LightPower.
                                if (action == PlayerUI.UI_ACTIONS.HANG_OBJECT || action == PlayerUI.UI_ACTIONS.CHANGE_PROPERTIES)
                                {
                                    //sprawdz, czy dodajemy kule szklana czy lampke
                                    if (!e.getHotSpot().isLight)
                                    {
                                        Tree.AddGlassBall(e.getHotSpot(), 0.01f, e.DecorationColor, e.DecorationSize, e.DecorationType);
                                        //zakoncz sprawdzanie, czy dodajemy kule szklana czy lampke
                                        //przygraj dzwiek zarazem
                                        soundManager.PlaySound("put4", 0.45f);
                                    }
                                    else
                                    {
                                        Color c = e.DecorationColor;
                                        c.A = Config.LightPower;
                                        Tree.AddLight(e.getHotSpot(), 0.005f, c, e.DecorationSize, e.DecorationType);
                                        soundManager.PlaySound("put3", 0.35f);
                                    }
                                }
                                else
                                    if (action == PlayerUI.UI_ACTIONS.REMOVE_OBJECT)
                                    {
                                        //teraz zdejmujemy lampke lub bombke
                                        TheTree.GlassBall removedSpot = e.getHotSpot();
                                        // The explosion is made first, while the spot still holds
                                        // its position. The spot's weight is then taken off the
                                        // branch spring and zeroed, so a later removal subtracts
                                        // nothing.
                                        makeExplosion(removedSpot);
                                        removedSpot.IsHanging = false;
                                        removedSpot.Parent.spring.addAdditionalMass(-removedSpot.Weight);
                                        removedSpot.Weight = 0;
                                        //zakoncz zdejmowanie bombki lub lampki                        
                                    }
                            }

                            // Starts at 1500 and decreases until it lies in [-5000, 0). Then the
                            // sound plays and the value jumps to -6000, below that range, so the
                            // decrements that follow never play it again.
                            if (snowAppers < 0 && snowAppers >= -5000)
                            {
                                snowAppers = -6000;
                                soundManager.PlaySound("windstartsnow", 0.05f, false);
                            }
                            else
                            {
                                snowAppers -= gameTime.ElapsedGameTime.Milliseconds;
                            }

                            // Wind sounds are requested every frame while the tree has wind. Above
                            // 0.5, for example force 0.8, "wind2" gets 0.45 and 0.075 as its first
                            // two numbers. Otherwise, for example force 0.3, "wind1" gets 0.5 and
                            // 0.075.
                            if (Tree.WindForce > 0)
                            {
                                if (Tree.WindForce > 0.5f)
                                {
                                    soundManager.PlaySound("wind2", (Tree.WindForce - 0.2f) * 0.75f, (Tree.WindForce - 0.5f) / 4, 0, false, -1);
                                    soundManager.PlaySound("bombbell", 0.5f);
                                }
                                else
                                {
                                    soundManager.PlaySound("wind1", Tree.WindForce + 0.2f, Tree.WindForce / 4, 0, false, -1);
                                    soundManager.PlaySound("bombbell", 0.25f);
                                }
                            }

                            // In manual camera mode, each turn of more than 25 plays a footstep
                            // panned -0.5 when the rotation grew and +0.5 when it shrank. Steps 1,
                            // 4, 7 and so on also breathe.
                            if (Math.Abs(camera.CameraRotation - lastCameraRotation) > 25 && camera.cameraType == Camera.CAMERA_TYPE.MANUAL)
                            {
                                steps++;
                                float pan = 0.5f;
                                if (camera.CameraRotation - lastCameraRotation > 0)
                                    pan *= -1;

                                soundManager.PlaySound("snowstep", (float)rnd.NextDouble() * 0.125f + 0.1f, ((float)rnd.NextDouble() / 2 - 0.25f) / 2, pan, false, -1);
                                if (steps % 3 == 1)
                                    soundManager.PlaySound("breath", (float)rnd.NextDouble() * 0.15f + 0.1f, 0, 0, false, -1);

                                lastCameraRotation = camera.CameraRotation;
                            }

                            // Resumed every frame while the window is focused, which undoes the
                            // pause from the branch below.
                            soundManager.ResumeSong();
                            soundManager.ResumeSound();
                        }
                        else
                        {
                            soundManager.PauseSound();
                            soundManager.PauseSong();
                        }
                    }
                    else if (GameState == GAME_STATE.MENU)
                    {
                        // Start only returns to PLAY after a game has been played; on the first
                        // menu a tree must be chosen.
                        if (!firstMenu)
                        {
                            if (oGamePadState.Buttons.Start == ButtonState.Pressed &&
                            oGamePadSt[ji].Buttons.Start == ButtonState.Released)
                            {
                                GameState = GAME_STATE.PLAY;
                            }
                        }

                        // A manual camera is frozen in the menu, while an automatic camera keeps
                        // moving behind it.
                        if (camera.cameraType == Camera.CAMERA_TYPE.MANUAL)
                        {
                            camera.cameraType = Camera.CAMERA_TYPE.STOP;
                        }
                        //--menu
                        if (oGamePadState.ThumbSticks.Left.Y < -0.3f)
                        {
                            // The stick moves the selection down on Y below -0.3 and up on Y above
                            // 0.3, using the same edge-or-repeat rule as the cursor but with the
                            // shared menuDelay.
                            if (oGamePadSt[ji].ThumbSticks.Left.Y > -0.3f || menuDelay < 0)
                            {
                                iterateMenu(1);

                                menuDelay = Config.MenuDelay;
                            }
                        }
                        if (oGamePadState.ThumbSticks.Left.Y > 0.3f)
                        {
                            if (oGamePadSt[ji].ThumbSticks.Left.Y < 0.3f || menuDelay < 0)
                            {
                                iterateMenu(-1);

                                menuDelay = Config.MenuDelay;
                            }
                        }

                        menuDelay -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                        menuDelay = MathHelper.Clamp(menuDelay, -1, Config.MenuDelay);

                        if (oGamePadState.Buttons.A == ButtonState.Pressed && oGamePadSt[ji].Buttons.A == ButtonState.Released)
                        {
                            if (MenuEntry == MENU_ENTRY.RESUME)
                            {
                                GameState = GAME_STATE.PLAY;
                            }
                            else if (MenuEntry == MENU_ENTRY.NEW_TREE)
                            {
                                // A new tree resets the camera and clears every cursor, then keeps
                                // all cursors visible for 5 s so players see where they start.
                                GameState = GAME_STATE.PLAY;
                                Tree.generateNewTree(false);
                                camera.SetDefaultCamera();

                                for (int i = 0; i < 4; i++)
                                {
                                    playerUI[i].setHotspot(null);
                                    playerUI[i].secondsVisible = 5;
                                }

                                // Only the first new tree of a trial session starts the countdown
                                // at TrialNew; later plain new trees keep the time that is left.
                                if ((!trialStarted && Guide.IsTrialMode))
                                {
                                    trialTime = Config.TrialNew;
                                    trialStarted = true;
                                }
                            }
                            else if (MenuEntry == MENU_ENTRY.NEW_DECORATED_TREE)
                            {
                                GameState = GAME_STATE.PLAY;
                                Tree.generateNewTree(true);
                                camera.SetDefaultCamera();

                                for (int i = 0; i < 4; i++)
                                {
                                    playerUI[i].setHotspot(null);
                                    playerUI[i].secondsVisible = 5;
                                }

                                // A decorated tree starts the countdown at TrialNewDecorated on
                                // first use, and on later use it cuts any larger remaining time
                                // down to that value. A smaller remainder is left as it is.
                                if ((!trialStarted && Guide.IsTrialMode) || trialTime > Config.TrialNewDecorated)
                                {
                                    trialTime = Config.TrialNewDecorated;
                                    trialStarted = true;
                                }
                            }
                            else if (MenuEntry == MENU_ENTRY.SAVE_TREE)
                            {
                                // The save name is the gamertag followed by "tree.xml"; for
                                // example, gamertag "Snow" gives "Snowtree.xml". Every outcome
                                // goes to the MESSAGE screen, and a false result or an exception
                                // counts as failure.
                                String gamerTag = playerUI[ji].Gamer != null ? playerUI[ji].Gamer.Gamertag : "";
                                try
                                {
                                    if (saveDevice.Save(gamerTag + fileName, SaveTree))
                                        setMessage(MSG_TYPE.SAVE_SUCCESSFULLY,"\nfor player "+ gamerTag + ".");
                                    else
                                        setMessage(MSG_TYPE.SAVE_CORRUPT, "\nfor player " + gamerTag + ".");
                                }
                                catch (Exception)
                                {
                                    setMessage(MSG_TYPE.SAVE_CORRUPT, "\nfor player " + gamerTag + ".");
                                }
                            }
                            else if (MenuEntry == MENU_ENTRY.LOAD_TREE)
                            {
                                // Load uses the same name as save. A missing file shows a plain
                                // not-found text. A successful load resets the camera and clears
                                // the cursors, and an exception asks for a storage device again.
                                String gamerTag = playerUI[ji].Gamer != null ? playerUI[ji].Gamer.Gamertag : "";
                                try
                                {
                                    if (saveDevice.FileExists(gamerTag + fileName))
                                    {
                                        if (saveDevice.Load(gamerTag + fileName, LoadTree))
                                        {
                                            setMessage(MSG_TYPE.LOAD_SUCCESSFULLY, "\nfor player " + gamerTag + ".");
                                            camera.SetDefaultCamera();

                                            for (int i = 0; i < 4; i++)
                                            {
                                                playerUI[i].setHotspot(null);
                                            }
                                        }
                                        else
                                            setMessage(MSG_TYPE.LOAD_CORRUPT , "\nfor player " + gamerTag + ".");
                                    }
                                    else
                                    {
                                        //load abort
                                        setMessage(MSG_TYPE.NO_MESSAGE, "File with save for player " + gamerTag + " not found.");
                                    }
                                }
                                catch (Exception)
                                {
                                    setMessage(MSG_TYPE.LOAD_CORRUPT,"\n for player " + gamerTag);
                                   
                                    sharedSaveDevice.PromptForDevice();
                                }                   
                            }
                            else if (MenuEntry == MENU_ENTRY.HELP)
                            {
                                GameState = GAME_STATE.HELP;
                            }
                            else if (MenuEntry == MENU_ENTRY.CREDITS)
                            {
                                GameState = GAME_STATE.CREDITS;
                            }
                            else if (MenuEntry == MENU_ENTRY.BUY)
                            {
                                GameState = GAME_STATE.BUY;
                            }
                            else if (MenuEntry == MENU_ENTRY.EXIT)
                            {
                                    Exit();
                            }
                        }
                    }
                    else if (GameState == GAME_STATE.START)
                    {
                        if (oGamePadState.Buttons.Start == ButtonState.Pressed && oGamePadSt[ji].Buttons.Start == ButtonState.Released)
                        {
                            // Leaving the start screen outside trial mode asks for a storage
                            // device first, then starts the current radio channel's song and opens
                            // the menu.
                            if (!Guide.IsTrialMode)
                            {
                                sharedSaveDevice.PromptForDevice();
                                saveDevice = sharedSaveDevice;
                            }

                            soundManager.LoadSong(radio[radioChannel], true);
                            GameState = GAME_STATE.MENU;
                        }
                    }
                    else if (GameState == GAME_STATE.MESSAGE)
                    {
                        if (oGamePadState.Buttons.A == ButtonState.Pressed && oGamePadSt[ji].Buttons.A == ButtonState.Released)
                        {
                            // setMessage always switches to MESSAGE, so the state assignment has
                            // to come after this call.
                            if (lastMsgType == MSG_TYPE.LOAD_SUCCESSFULLY)
                            {
                                setMessage(MSG_TYPE.NO_MESSAGE, "");
                                GameState = GAME_STATE.PLAY;
                            }
                            else
                            {
                                setMessage(MSG_TYPE.NO_MESSAGE, "");
                                GameState = GAME_STATE.MENU;
                            }
                        }
                    }
                    else if (GameState == GAME_STATE.CREDITS || GameState == GAME_STATE.HELP)
                    {
                        if (oGamePadState.Buttons.A == ButtonState.Pressed && oGamePadSt[ji].Buttons.A == ButtonState.Released)
                        {
                            GameState = GAME_STATE.MENU;
                        }
                    }
                    else if (GameState == GAME_STATE.TRIAL_EXPIRED)
                    {
                        if (oGamePadState.Buttons.A == ButtonState.Pressed && oGamePadSt[ji].Buttons.A == ButtonState.Released)
                        {
                            // In trial mode A quits; with a full licence it returns to PLAY, and
                            // Update also does that on its own once the licence changes.
                            if (Guide.IsTrialMode)
                                Exit();
                            else
                                GameState = GAME_STATE.PLAY;
                        }
                        if (Guide.IsTrialMode)
                        {
                            if (oGamePadState.Buttons.X == ButtonState.Pressed && oGamePadSt[ji].Buttons.X == ButtonState.Released)
                            {
                                buyProcess(ji);
                            }
                        }
                    }
                    else if (GameState == GAME_STATE.BUY)
                    {
                        // A goes back to the menu and X starts buying. Update leaves this screen
                        // by itself once the licence is full.
                        if (oGamePadState.Buttons.A == ButtonState.Pressed && oGamePadSt[ji].Buttons.A == ButtonState.Released)
                        {
                            GameState = GAME_STATE.MENU;
                        }

                        if (oGamePadState.Buttons.X == ButtonState.Pressed && oGamePadSt[ji].Buttons.X == ButtonState.Released)
                        {
                            buyProcess(ji);
                        }
                    }
                    //--backup
                    oGamePadSt[ji] = oGamePadState;
                }
            }
        }

        //buy process
        public void buyProcess(int i)
        {
            // A pad with no signed-in gamer gets the sign-in screen and nothing else; the player
            // has to press again after signing in.
            if (!relogin(i))
            {
                return;
            }

            // With the guide closed, a gamer signed in to LIVE opens the marketplace. A local-only
            // profile gets a message that includes its gamertag instead.
            if (!Guide.IsVisible)
            {
                if (playerUI[i].Gamer != null)
                {
                    if (playerUI[i].Gamer.IsSignedInToLive)
                    {
                        Guide.ShowMarketplace((PlayerIndex)i);
                    }
                    else
                    {
                        setMessage(MSG_TYPE.BUY_LOCAL_ONLY_LIVE, "\n\nYou are signed as " + playerUI[i].Gamer.Gamertag + ".");
                    }
                    return;
                }
                else
                {
                    setMessage(MSG_TYPE.BUY_NOTSIGNED_ONLY_LIVE, "");
                }
            }
            return;
        }

        public void updateGamerProfile()
        {
            // Clears every slot first, so that slots whose gamer signed out end up empty. Then
            // each signed-in gamer is placed in the slot of its PlayerIndex and its profile is
            // requested.
            for (int i = 0; i < 4; i++)
            {
                playerUI[i].setGamer(null);
            }

            foreach (SignedInGamer signedInGamer in Gamer.SignedInGamers)
            {
                playerUI[(int)signedInGamer.PlayerIndex].setGamer(signedInGamer);
                playerUI[(int)signedInGamer.PlayerIndex].Gamer.GetProfile();
            }
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Any exception in a frame goes to XTrace; Draw then shows only the error list instead
            // of the game.
            try
            {
                // Keeps the selection on a visible entry: Resume when it exists, otherwise New
                // Tree.
                if (MenuStrings[(int)MenuEntry] == "")
                {
                    if (MenuStrings[(int)MENU_ENTRY.RESUME] != "")
                    {
                        MenuEntry = MENU_ENTRY.RESUME;
                    }
                    else
                    {
                        MenuEntry = MENU_ENTRY.NEW_TREE;
                    }
                }

                // Once the game is no longer in trial mode, the Buy and Trial Expired screens
                // close themselves.
                if (GameState == GAME_STATE.BUY && !Guide.IsTrialMode)
                {
                    GameState = GAME_STATE.MENU;

                }

                if (GameState == GAME_STATE.TRIAL_EXPIRED && !Guide.IsTrialMode)
                {
                    GameState = GAME_STATE.PLAY;
                }

                // TimeSpan.Milliseconds is only the millisecond part, which equals the whole frame
                // time for frames under a second. At expiry the value is held at -1 and the trial
                // screen opens.
                if (Guide.IsTrialMode && GameState == GAME_STATE.PLAY)
                {
                    trialTime -= gameTime.ElapsedGameTime.Milliseconds;
                    if (trialTime < 0) 
                    { 
                        trialTime = -1; 
                        GameState = GAME_STATE.TRIAL_EXPIRED; 
                    }
                }

                // Both overlay timers count down in milliseconds and stop at 0.
                showTimeLeftRadio = MathHelper.Clamp(showTimeLeftRadio - gameTime.ElapsedGameTime.Milliseconds, 0, SHOW_TIME_RADIO);

                currentInformationTimeLeft = MathHelper.Clamp(currentInformationTimeLeft - gameTime.ElapsedGameTime.Milliseconds, 0, currentInformationPlayTime);

                // Runs before controllerHandle, so the menu entries are current when A selects
                // one.
                updateMenu(gameTime);

                controllerHandle(gameTime);


                // While the window is focused and the logo is over, 10 snowflakes a frame start at
                // height 100 over a 300×300 square centred on the origin, falling with velocity
                // (2, -5, 0).
                if (IsActive)
                {
                    if (GameState != GAME_STATE.LOGO)
                    {
                        Vector3 p = Vector3.Zero;

                        //create some snow" era begining 
                        for (int i = 0; i < 10; i++)
                        {
                            p.X = (float)rnd.NextDouble() * 300 - 150;
                            p.Z = (float)rnd.NextDouble() * 300 - 150;
                            p.Y = 100;

                            snow.AddParticle(p, new Vector3(2, -5, 0));
                        }
                    }
               }

                // The world keeps updating in every state, so the tree and snow stay animated
                // behind the menu screens.
                camera.Update(gameTime);

                Tree.Update(gameTime);
                
                snow.Update(gameTime);
                spark.Update(gameTime);
                explosion.Update(gameTime);


                //aktualizacja tempa, sama animacja w playerUI.Draw
                for (int i = 0; i < 4; i++)
                {
                    // Every slot is updated with the current view and projection, whether or not
                    // it is active.
                    playerUI[i].Update(gameTime, camera.View, camera.Projection);
                }

                //przejscie z LOGO -> MENU
                if (LastGameState == GAME_STATE.LOGO && GameState == GAME_STATE.MENU)
                {
                    loadAlbum();
                }

                //granie dzwiekow podczas animacji zmiany swiatel
                if (Tree.topStarVisibleEvent && GameState == GAME_STATE.PLAY)
                {
                    // Plays while the tree reports its top-star event during PLAY.
                    soundManager.PlaySound("belltree", 0.05f);
                }


                // Recorded after all state changes of this Update.
                LastGameState = GameState;

                guide.Update(gameTime);

                // Components, including the save device, are only updated after the logo and start
                // screens.
                if (GameState != GAME_STATE.LOGO && GameState != GAME_STATE.START)
                    base.Update(gameTime);
            }
            catch (Exception e)
            {
                XTrace.traceError(e);
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Once XTrace holds any error, each frame shows only the error list on black.
            if (XTrace.hasErrors())
            {
                GraphicsDevice.Clear(Color.Black);
                drawTrace();
            }
            else
            {
                try
                {
                    if (GameState == GAME_STATE.LOGO)
                    {
                        // The logo gets the frame time in milliseconds, and the state moves to
                        // START here, in Draw, once it finishes.
                        logo.draw((float)gameTime.ElapsedGameTime.TotalMilliseconds);

                        if (logo.isFinished)
                        {
                            GameState = GAME_STATE.START;
                        }
                    }
                    else
                    {
                        GraphicsDevice.Clear(Color.Black);

                        // Scene order: sky box, then the tree, then bloom over what has been drawn
                        // so far. Particles and text come after bloom.
                        skyBox.DrawCube(gameTime, camera.View, camera.Projection, camera.Position);

                        Tree.Draw(gameTime, camera.View, camera.Projection, camera.Position);

                        //setting bloom -> RenderTraget2D
                        if (bloomf)
                            bloom.Draw(gameTime);


                        // Trial time is shown in whole seconds, cut down rather than rounded; for
                        // example, 12999 ms is shown as "12s".
                        if (Guide.IsTrialMode && GameState == GAME_STATE.PLAY)
                        {
                            spriteBatch.BeginFont();
                            printNoAlign(new Vector2(Config.SafeAreaLeft + 20, Config.SafeAreaTop + 130), "Trial time left: " +
                                (int)(trialTime/1000) + "s", Color.WhiteSmoke, 0.7f);
                            spriteBatch.End();
                        }

                        snow.SetCamera(camera.View, camera.Projection);
                        snow.setOffset(Vector2.Zero);
                        snow.Draw(gameTime);

                        spark.SetCamera(camera.View, camera.Projection);
                        spark.Draw(gameTime);

                        explosion.SetCamera(camera.View, camera.Projection);
                        explosion.Draw(gameTime);

                        // Particle systems get the camera matrices every frame before they draw.
                        Tree.DrawParticles(gameTime, camera.View, camera.Projection);

                        if (GameState == GAME_STATE.PLAY)
                        {
                            // Cursors are only drawn in PLAY, each told the camera type.
                            for (int i = 0; i < 4; i++)
                            {
                                playerUI[i].Draw(gameTime, camera.View, camera.Projection, camera.cameraType);
                            }
                        }

                        if (GameState == GAME_STATE.MENU || GameState == GAME_STATE.PLAY)
                        {
                            if (showTimeLeftRadio > 0)
                            {
                                Color c = Color.Snow;
                                if (showTimeLeftRadio >= 1500)
                                {
                                    c.A = 255;
                                }
                                else
                                {
                                    // Fades over the last 1500 ms; alpha reaches 0 as the timer
                                    // reaches 0.
                                    c.A = (byte)MathHelper.Lerp(0, 255, (showTimeLeftRadio * 2) / SHOW_TIME_RADIO);
                                }
                                String s = radio[radioChannel];
                                // On the Auto channel the current song name is appended right
                                // after the channel label. The volume is shown as a whole
                                // percentage, such as "Music: Silent Night. 50%", and not for
                                // Silence.
                                if (radioChannel == 1)
                                    s += soundManager.CurrentSong;
                                s = "Music: " + s + ((radioChannel == 0) ? "" : ". " + (soundManager.MusicVolume * 100).ToString("0") + "%");
                                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                                print(new Vector2(640, Config.SafeAreaBottom - 30), s, c, 0.75f);
                                spriteBatch.End();
                            }
                        }

                        if (GameState == GAME_STATE.PLAY)
                        {
                            if (currentInformationTimeLeft > 0)
                            {
                                Color c = Color.Snow;
                                if (currentInformationTimeLeft >= 2500)
                                {
                                    c.A = 255;
                                }
                                else
                                {
                                    // Same fade rule as the music overlay, over the last 2500 ms
                                    // of 5000.
                                    c.A = (byte)MathHelper.Lerp(0, 255, (currentInformationTimeLeft * 2) / currentInformationPlayTime);

                                }
                                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                                print(new Vector2(640, Config.SafeAreaTop + 30), currentInformation, c, 0.75f);
                                spriteBatch.End();
                            }
                        }

                        // Menu-type screens copy the finished scene into the resolve texture,
                        // clear the screen, and redraw the copy tinted (80, 80, 80), about a third
                        // of its brightness. This must happen after the scene and before the
                        // screen text.
                        if (GameState == GAME_STATE.MENU || GameState == GAME_STATE.CREDITS || GameState == GAME_STATE.HELP 
                            || GameState == GAME_STATE.START || GameState == GAME_STATE.MESSAGE || GameState == GAME_STATE.TRIAL_EXPIRED
                            || GameState == GAME_STATE.BUY)
                        {
                            //kopiowanie bufora do renderowania ekranu i zmiana go na ciemniejszy
                            GraphicsDevice.ResolveBackBuffer(texture);
                            GraphicsDevice.Clear(Color.Black);
                            spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
                            spriteBatch.Draw(texture, Vector2.Zero, fadeBkgMenu);
                            spriteBatch.End();
                        }

                    // Only one text screen is drawn, chosen by GameState; PLAY and LOGO draw none
                    // here.
                    if (GameState == GAME_STATE.MENU)
                    {
                        printMenu();
                    }
                    else
                    if (GameState == GAME_STATE.CREDITS)
                    {
                        printCredits();
                    }
                    else
                    if (GameState == GAME_STATE.HELP)
                    {
                        printHelp();
                    }
                    else
                    if (GameState == GAME_STATE.START)
                    {
                        printStart();
                    }
                    else
                    if (GameState == GAME_STATE.MESSAGE)
                    {
                        printMessage();
                    }
                    else
                    if (GameState == GAME_STATE.TRIAL_EXPIRED)
                    {
                        printTrial();
                    }
                    else
                    if (GameState == GAME_STATE.BUY)
                    {
                        printBuy();
                    }
                    }

                    // Draws the registered components after the game's own drawing.
                    base.Draw(gameTime);


                }
                catch (Exception e)
                {
                    XTrace.traceError(e);
                }
            }

        }
        public void musicSelector(int deltaIndex)
        {
            // Only acts while the music overlay is already showing. In trial mode the channel
            // stays fixed but the current song is still reloaded.
            if (showTimeLeftRadio > 0)
            {
                if (!Guide.IsTrialMode)
                    radioChannel = (int)MathHelper.Clamp(radioChannel + deltaIndex, 0, radio.Count() - 1);

                // Channel 0 unloads the music and stops the media player, and channel 1 loads the
                // whole album.
                if (radioChannel == 0)
                {
                    soundManager.UnloadContentMusic();
                    MediaPlayer.Stop();
                }
                else
                if (radioChannel == 1)
                {
                    loadAlbum();
                }
                else
                    soundManager.LoadSong(radio[radioChannel], true);
            }
        }


        private void updateMenu(GameTime gameTime)
        {
            // Save appears once PLAY is reached outside trial mode, and Load appears whenever the
            // game is outside trial mode. Resume appears after the first PLAY. None of these three
            // is emptied again in this code.
            if (GameState == GAME_STATE.PLAY && !Guide.IsTrialMode)
            {
                MenuStrings[(int)MENU_ENTRY.SAVE_TREE] = menuStringSaveTree;
            }

            if (!Guide.IsTrialMode)
            {
                MenuStrings[(int)MENU_ENTRY.LOAD_TREE] = menuStringLoadTree;
            }

            if (GameState == GAME_STATE.PLAY)
            {
                MenuStrings[(int)MENU_ENTRY.RESUME] = menuStringResume;
            }

            if (GameState == GAME_STATE.PLAY)
            {
                firstMenu = false;
            }

            // Buy is rewritten every frame, shown only in trial mode.
            MenuStrings[(int)MENU_ENTRY.BUY] = Guide.IsTrialMode ? menuStringBuy : "";
            

            // A hidden selection steps toward index 0. If Resume is also empty, the step stops
            // there and the check at the top of the next Update moves the selection on to New
            // Tree. No sound plays, since the starting entry is empty.
            if (MenuStrings[(int)MenuEntry] == "")
            {
                iterateMenu(-(int)MenuEntry);
            }


            // Grows by the frame time until the highlight effect completes.
            optionMenuSelectedTime = MathHelper.Clamp(optionMenuSelectedTime + gameTime.ElapsedGameTime.Milliseconds, 0, Config.MenuSelectedEffectTime);
        }

        private void printMenu()
        {
            DrawTitle();
            

            spriteBatch.BeginFont();

            //parametry skalowania w menu
            float scale = 1.2f;
            // Entries are stacked downward in 40 px steps, the first at SafeAreaTop + 240, and
            // empty entries take no row, so the list has no gaps.
            int optionStartH = Config.SafeAreaTop + 200;

            int optionPlus = 40;
            int position = optionStartH;

            for (int i = 0; i < MenuStrings.Count(); i++)
            {
                if (MenuStrings[i] != "")
                {
                    position += optionPlus;
                    

                    // The selected entry blends its colour toward dark green and its scale from
                    // 1.2 to 1.5 as the effect time grows; halfway through, the scale is 1.35.
                    print(new Vector2(640, position), MenuStrings[i], (int)MenuEntry == i ? Color.Lerp(optionMenuColor, optionMenuSelectedColor, optionMenuSelectedTime / Config.MenuSelectedEffectTime)
                        : optionMenuColor, (int)MenuEntry == i ? MathHelper.Lerp(scale, scale * 1.25f, optionMenuSelectedTime / Config.MenuSelectedEffectTime) : scale);
                }
            }
            spriteBatch.End();
        }

        private void printCredits()
        {
            float scale = 1f;    
            spriteBatch.BeginFont();

            // All credit lines are centred at x = 640, at fixed offsets below h; the heading is
            // drawn 1.35 times larger.
            int h = 65 + Config.SafeAreaTop;
            print(new Vector2(640, h), "Credits", optionMenuSelectedColor, scale * 1.35f);
            print(new Vector2(640, 75 + h), "Northwind Pixels", optionMenuSelectedColor , scale);
            print(new Vector2(640, 125 + h), "Programming: Alex Doe, Sam Roe", optionMenuColor, scale);
            print(new Vector2(640, 175 + h), "Graphics: Sam Roe", optionMenuColor, scale);
            print(new Vector2(640, 225 + h), "Sound effects: Alex Doe", optionMenuColor, scale);
            print(new Vector2(640, 325 + h), "Thanks for", optionMenuSelectedColor , scale);
            print(new Vector2(640, 375 + h), "Music: Kevin MacLeod", optionMenuColor, scale);
            print(new Vector2(640, 425 + h), "Background Cubemap Texture: Humus (Emil Persson)", optionMenuColor, scale);
            // A on the credits or help screen goes back to the menu.
            print(new Vector2(640, Config.SafeAreaBottom - 50), "Press A button", Color.Snow, 1f);
            spriteBatch.End();
        }

        private void printHelp()
        {
            // The help image is drawn first and the prompt on top of it.
            DrawHelp();
            spriteBatch.BeginFont();
            print(new Vector2(640, Config.SafeAreaBottom - 50), "Press A button", Color.Snow, 1f);
            spriteBatch.End();
        }

        private void printStart()
        {
            DrawTitle();

            spriteBatch.BeginFont();
            // The start prompt sits at a fixed y of 540 rather than relative to the safe area.
            print(new Vector2(640, 540), "Press START", Color.Snow, 1f);
            spriteBatch.End();
        }

        private void printTrial()
        {
            DrawTitle();
            spriteBatch.BeginFont();
            // The leading spaces in the heading shift it within the multi-line text, which print
            // centres as one block.
            print(new Vector2(640, Config.SafeAreaTop + 300), "      Trial Expired!\n" + trialFull, Color.Snow, 1);
            print(new Vector2(640, Config.SafeAreaBottom - 90), "Press X button to Buy", Color.Snow, 1f);
            print(new Vector2(640, Config.SafeAreaBottom - 50), "Press A button to Exit", Color.Snow, 1f);
            spriteBatch.End();
        }

        private void printBuy()
        {
            DrawTitle();
            spriteBatch.BeginFont();
            print(new Vector2(640, Config.SafeAreaTop + 300), trialFull, Color.Snow, 1);
            // X starts buying and A goes back to the menu; both are handled in controllerHandle.
            print(new Vector2(640, Config.SafeAreaBottom - 90), "Press X button to Buy", Color.Snow, 1f);
            print(new Vector2(640, Config.SafeAreaBottom - 50), "Press A button to Back", Color.Snow, 1f);
            spriteBatch.End();
        }

        private void setMessage(MSG_TYPE msgType, string str)
        {
            // Every call switches to the MESSAGE screen and records the type, which later decides
            // where A leads.
            GameState = GAME_STATE.MESSAGE;
            lastMsgType = msgType;

            // NO_MESSAGE shows only the suffix; it is used for the file-not-found text and to
            // clear the message.
            if (msgType == MSG_TYPE.NO_MESSAGE)
            {
                message = "";
            }
            else
            if (msgType == MSG_TYPE.BUY_NOTSIGNED_ONLY_LIVE)
            {
                message = "You are not signed in.\n";
                message += "Sign in to Xbox LIVE account in order to buy";
            }
            else
            if (msgType == MSG_TYPE.BUY_LOCAL_ONLY_LIVE)
            {
                message = "You are signed in to local account.\n";
                message += "Only Xbox LIVE account can buy.";
            }
            else
            if (msgType == MSG_TYPE.SAVE_CORRUPT)
            {
                message = "Save failed!";
            }
            else
            if (msgType == MSG_TYPE.LOAD_CORRUPT)
            {
                message = "Load failed!";
            }
            else
            if (msgType == MSG_TYPE.SAVE_SUCCESSFULLY)
            {
                message = "Save successfully";
            }
            else
            if (msgType == MSG_TYPE.LOAD_SUCCESSFULLY)
            {
                message = "Load successfully";
            }
            else
            if (msgType == MSG_TYPE.STORAGE_TEST_FAILED)
            {
                message = "Storage device test failed!";
            }

            // The suffix is always appended; for example, SAVE_SUCCESSFULLY with gamertag "Snow"
            // reads "Save successfully\nfor player Snow.".
            message += str;
        }

        private void printMessage()
        {
            DrawTitle();
            spriteBatch.BeginFont();
            // The message is centred on the screen centre (640, 360).
            print(new Vector2(640, 360), message, Color.Snow, 1);
            print(new Vector2(640, Config.SafeAreaBottom - 50), "Press A button", Color.Snow, 1f);
            spriteBatch.End();
        }

        private void DrawTitle()
        {
            // In trial mode the label is drawn first, in its own batch, and the title image is
            // drawn after it.
            if (Guide.IsTrialMode)
            {
                spriteBatch.BeginFont();
                print(new Vector2(640, titleHeight), "(Trial)", Color.Green, 1.2f);
                spriteBatch.End();

            }

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            // The title image is drawn full size from the top-left corner.
            spriteBatch.Draw(Title, Vector2.Zero, Color.White);
            spriteBatch.End();

        }


        private void DrawHelp()
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            // The help image is drawn full size from the top-left corner.
            spriteBatch.Draw(Help, Vector2.Zero, Color.White);
            spriteBatch.End();
        }

        private void iterateMenu(int deltaIndex)
        {
            
            // The selection sound only plays when the current entry is visible, so the recursive
            // steps over hidden entries stay silent.
            if (MenuStrings[(int)MenuEntry] != "") 
                soundManager.PlaySound("menuchoose", 0.25f);

            // A zero step, or a step that would leave the range 0..8, changes nothing.
            if (deltaIndex == 0 || (int)MenuEntry + deltaIndex > MenuStrings.Count() - 1 ||
                (int)MenuEntry + deltaIndex < 0)
                return;

            MenuEntry = (MENU_ENTRY)((int)MenuEntry + deltaIndex);

            // Hidden entries are skipped by stepping again in the same direction. From New Tree
            // with Resume hidden, a step of -1 lands on Resume, the next step would leave the
            // range, and the selection stays on the hidden Resume until Update moves it.
            if (MenuStrings[(int)MenuEntry] == "")
            {
                iterateMenu(deltaIndex);
            }

            // Restarts the highlight effect for the new entry.
            optionMenuSelectedTime = 0;
        }

        private void print(Vector2 pos, string s, Color c, float scale)
        {
            // Non-breaking spaces are drawn as commas.
            s = s.Replace('\u00a0', ',');

            // The origin is half the unscaled text size, and DrawString scales around it, so the
            // text stays centred on pos at any scale.
            Vector2 origin = font.MeasureString(s);
            // A black copy at pos is drawn under the coloured text, which is moved 2 px up and
            // left, so the shadow seems to fall down and to the right.
            spriteBatch.DrawString(font, s, pos, Color.Black, 0, new Vector2(origin.X / 2, origin.Y / 2), scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, s, pos + new Vector2(-2, -2), c, 0, new Vector2(origin.X / 2, origin.Y / 2), scale, SpriteEffects.None, 0);
        }

       
        private void printNoAlign(Vector2 pos, string s, Color c, float scale)
        {
            // Same shadowed drawing as print, but pos is the top-left corner of the text.
            s = s.Replace('\u00a0', ',');

            Vector2 origin = font.MeasureString(s);
            spriteBatch.DrawString(font, s, pos, Color.Black, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, s, pos + new Vector2(-2, -2), c, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
        /*
         * 
         * *** METODY SAM-DEBUGINGOWE ***
         * 
         */

        private void DrawLine(Vector3 start, Vector3 end, Color startColor, Color endColor)
        {
            // Draws one world-space line, with its own Begin/End, using the current camera
            // matrices.
            primitiveBatch.Begin(PrimitiveType.LineList, camera.View, camera.Projection);

            primitiveBatch.AddVertex(start, startColor);
            primitiveBatch.AddVertex(end, endColor);

            primitiveBatch.End();
        }

        private void drawTrace()
        {
            spriteBatch.BeginFont();
            // Each error starts below the previous ones at SafeAreaTop + i*10 plus the heights of
            // all earlier errors.
            List<String> s = XTrace.getErrors();
            int lastY = 0;
            for (int i = 0; i < s.Count; i++)
            {
                lastY += printTrace(new Vector2(Config.SafeAreaLeft, Config.SafeAreaTop + i * 10 + lastY), s[i]);
            }
            spriteBatch.End();        
        }

        private int printTrace(Vector2 pos, string s)
        {
            s = s.Replace('\u00a0', ',');

            // Returns the unscaled text height while the text itself is drawn at 0.3 scale, so
            // each line gets the full font height of room.
            Vector2 origin = traceFont.MeasureString(s);
            spriteBatch.DrawString(traceFont, s, pos, Color.White, 0, Vector2.Zero, 0.3f, SpriteEffects.None, 0);
            return (int)origin.Y;
        }


        public bool relogin(int pidx) 
        {
            // With no gamer on this slot, the sign-in screen opens for one pane with local
            // profiles allowed, and the caller is told to stop.
            if (playerUI[pidx].Gamer == null)
            {
                if (!Guide.IsVisible)
                {
                    Guide.ShowSignIn(1, false);
                }
                return false;
            }
            return true;
        }

        private void loadAlbum()
        {
            //load all music except silence and Auto play
            string[] radioExceptSilenceAndAuto = new string[(radio.Count() - 2)];

            // Copies channels 2 to 9 into an array of 8 names, radio[i] going to [i - 2], so
            // silence and auto are never part of the album.
            for (int i = 2; i < radio.Count(); i++)
            {
                radioExceptSilenceAndAuto[i - 2] = radio[i];
            }

            soundManager.LoadAlbum(radioExceptSilenceAndAuto, true);
        }
    }
}
