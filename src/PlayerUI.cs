/*
 * Runs one player's on-screen editing interface for hanging and restyling ornaments on the tree.
 * The cursor either follows stick input through move or, once setHotspot binds an ornament, sits
 * on that ornament's projected screen position. The Press*Button methods form a small state
 * machine between CURSOR and SELECT_PROPERTIES. They edit pending color, scale and type, preview
 * them on the ornament, and leave a one-shot request that the caller collects with getAction.
 * oryginalDecoration holds the committed look, which A commits to and B restores from. LoadContent
 * must run before Update, Draw or any button method, because it creates the textures, the palette
 * and that snapshot.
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

namespace ChristTree
{
    /// <summary>
    /// The constructor stores only the device, the sprite batch and the player colour; each player
    /// gets one instance, and its cursor and arrow are tinted with cursorColor.
    /// </summary>
    public class PlayerUI
    {
        /// <summary>
        /// How long a button highlight lasts, in seconds. A press sets its timer to this, Update
        /// subtracts the elapsed seconds, and Draw uses timer * 1020 as the alpha, so 0.25 * 1020 =
        /// 255 at the press and the highlight fades to 0 after a quarter second.
        /// </summary>
        const float BUTTON_TIME = 0.25f;
        /// <summary>
        /// move resets cursorShowTime to this value whenever the delta is nonzero; LoadContent
        /// starts it at FADE_TIME.
        /// </summary>
        public const float VISIBLE_TIME = 5000f;
        public const float FADE_TIME = 3000f;

        /// <summary>
        /// Draw shows the 3D arrow in CURSOR and SELECT_PROPERTIES but draws the button hints and
        /// colour picker only in SELECT_PROPERTIES; IsVisible reports PICK_OBJECT or
        /// SELECT_PROPERTIES.
        /// </summary>
        public enum UI_STATE
        {
            INACTIVE,
            CURSOR,
            PICK_OBJECT,
            SELECT_PROPERTIES,
        }

        /// <summary>
        /// A request held in action until getAction reads it and resets it to NONE, so the caller
        /// sees each request exactly once.
        /// </summary>
        public enum UI_ACTIONS
        {
            NONE,
            HANG_OBJECT,
            REMOVE_OBJECT,
            CANCEL,
            CHANGE_PROPERTIES,
        }

        UI_STATE uiState;
        UI_ACTIONS action;
        GraphicsDevice device;
        ShaderSpriteBatch spriteBatch;
        public float cursorShowTime = 5000f;
        /// <summary>
        /// Countdown in seconds. Every button press resets it and Update lowers it. Once it is at
        /// or below zero Draw stops drawing the arrow, and once it is below zero Draw dims the
        /// player badge to alpha 60.
        /// </summary>
        public float secondsVisible = Config.cursorSecondsVisible;
        
        public PlayerIndex PlyIndx;
        SignedInGamer gamer;
        Texture2D gamerPicture;
        Model arrow;
        /// <summary>
        /// Phase angle that grows by pi per second, so the sine in Update repeats every two
        /// seconds.
        /// </summary>
        float arrowBounce;
        Matrix arrowTransform;
        Matrix arrowScale;
        Texture2D cursorTexture;
        Rectangle cursorRect;
        Rectangle cursorRectDest;
        /// <summary>
        /// Base unit, in pixels, for the cursor rectangle, the button offsets and scale, and the
        /// colour-picker spacing.
        /// </summary>
        int cursorSize;
        Color cursorColor;
        Texture2D ButtonA, ButtonB, ButtonX, ButtonY, ButtonRB, ButtonLB, ButtonLT, ButtonRT;
        Rectangle buttonRect, buttonBRect, buttonTRect;
        float buttonScale;
        Vector2 buttonOrigin, buttonBOrigin, buttonTOrigin;
        Vector2 ButtonAPos;
        Vector2 ButtonBPos;
        Vector2 ButtonXPos;
        Vector2 ButtonYPos;
        Vector2 ButtonRBPos;
        Vector2 ButtonLBPos;
        Vector2 ButtonLTPos;
        Vector2 ButtonRTPos;
        /// <summary>
        /// Remaining highlight time for each button. Update lets these go negative and Draw clamps
        /// them at zero.
        /// </summary>
        float ButtonAPressed;
        float ButtonBPressed;
        float ButtonXPressed;
        float ButtonYPressed;
        float ButtonRBPressed;
        float ButtonLBPressed;
        float ButtonLTPressed;
        float ButtonRTPressed;
        /// <summary>
        /// Gates drawing of the 3D arrow and the corner badge; set true by LoadContent and changed
        /// by setActive.
        /// </summary>
        bool Active;
        /// <summary>
        /// True when pending properties differ from the snapshot or a random or pasted look has
        /// just been requested. It decides whether A reads "Accept" and whether B cancels or
        /// removes.
        /// </summary>
        bool isChanged;
        /// <summary>
        /// Set by copyProperties; until then X in CURSOR state pastes nothing.
        /// </summary>
        bool hasCopy;

        // for cusor
        bool CursorMoved;
        Random rnd = new Random();

        // player state
        Vector2 position2D;
        Vector3 position3D;

        public float moveDelay = Config.MoveDelay;

        // current hotspot decoration
        Color decorationColor;
        float decorationScale;
        /// <summary>
        /// Committed look of the selected ornament. Its Name ties it to that ornament so
        /// cancelProperties restores only the ornament it was taken from.
        /// </summary>
        TheTree.GlassBall oryginalDecoration;
        TheTree.DecorationType decorationType;
        /// <summary>
        /// Clipboard filled by X while editing and pasted by X in CURSOR state.
        /// </summary>
        Color copyDecorationColor;
        float copyDecorationScale;
        TheTree.DecorationType copyDecorationType;

        Rectangle colorFrameRect;
        Rectangle colorInkRect;
        Texture2D colorTexture;
        Vector2 colorOrigin;
        /// <summary>
        /// Palette the colour index walks through; LB and RB keep colorIndex within 0..getMaxIndex.
        /// </summary>
        ColorMatch colorMatch;
        int colorIndex;

        enum Align { LEFT, RIGHT, CENTER, TOP, BOTTOM};

        /// <summary>
        /// hotSpot and hotSpotSelected are set and cleared together in setHotspot; lastHotSpot
        /// keeps the most recently released ornament.
        /// </summary>
        TheTree.GlassBall lastHotSpot = null;
        TheTree.GlassBall hotSpot = null;
        bool hotSpotSelected = false;

        public PlayerUI(Game game, ShaderSpriteBatch _sb, Color c)
        {
            arrowScale = Matrix.CreateScale(1.9f);
            device = game.GraphicsDevice;
            spriteBatch = _sb;
            cursorColor = c;
        }

        SpriteFont font;

        public SignedInGamer Gamer { get { return gamer; } }

        SignedInGamer old_gamer = null;
        public void setGamer(SignedInGamer g)
        {
            if (g != null && gamer != null)
            {
                old_gamer = gamer;
            }

            gamer = g;

            if (gamer != null && old_gamer == null)
            {
                gamerPicture = gamer.GetProfile().GamerPicture;
                old_gamer = gamer;
                return;
            }

            if (gamer != null && old_gamer != null && gamer.Gamertag != old_gamer.Gamertag)
            {
                gamerPicture = gamer.GetProfile().GamerPicture;
                old_gamer = gamer;
                return;
            }

            if (gamer != null && gamerPicture == null)
            {
                gamerPicture = gamer.GetProfile().GamerPicture;
                old_gamer = gamer;
                return;
            }

        
            

        }

        public bool IsVisible
        {
            get { return uiState == UI_STATE.PICK_OBJECT || uiState == UI_STATE.SELECT_PROPERTIES; }
        }

        public bool IsActive
        {
            get { return Active; }
        }
        public void setActive(bool flag)
        {
            Active = flag;
        }

        public TheTree.GlassBall getLastHotSpot()
        {
            return lastHotSpot;
        }

        public TheTree.GlassBall getHotSpot()
        {
            return hotSpot;
        }

        /// <summary>
        /// Read-and-clear: a second call in the same frame returns NONE.
        /// </summary>
        public UI_ACTIONS getAction()
        {
            UI_ACTIONS a = action;
            action = UI_ACTIONS.NONE;
            return a;
        }

        public Color DecorationColor
        {
            get { return decorationColor; }
        }

        public float DecorationSize
        {
            get { return decorationScale; }
        }

        public TheTree.DecorationType DecorationType
        {
            get { return decorationType; }
        }

        public bool IsMoved
        {
            get
            {
                return CursorMoved;
            }
        }

        public TheTree.GlassBall OryginalDecoration
        {
            get{ return oryginalDecoration; }
        }


        /// <summary>
        /// Copies the ornament's current look into the snapshot, so later cancels return to it.
        /// Steady lights are switched on. Blinking lights take the opposite of TheTree.blinkFlag on
        /// both the ornament and the snapshot. The choice follows decorationType, not the
        /// ornament's own type. hotSpot must be non-null.
        /// </summary>
        void AcceptChanges()
        {
            oryginalDecoration.BallColor = hotSpot.BallColor;
            oryginalDecoration.Scale = hotSpot.Scale;
            oryginalDecoration.type = hotSpot.type;
            if (decorationType == TheTree.DecorationType.LIGHT)
                hotSpot.IsOn = oryginalDecoration.IsOn = true;
            if (decorationType == TheTree.DecorationType.LIGHT_BLINK)
                hotSpot.IsOn = oryginalDecoration.IsOn = !TheTree.blinkFlag;

            isChanged = false;
        }

        /// <summary>
        /// Live preview: pushes the pending values onto the ornament, but only while in
        /// SELECT_PROPERTIES, so presses in CURSOR state never alter it.
        /// </summary>
        void UpdateProperties()
        {
            
            if (uiState == UI_STATE.SELECT_PROPERTIES)
            {
                hotSpot.BallColor = decorationColor;
                hotSpot.Scale = decorationScale;
                hotSpot.type = decorationType;
            }
        }
        /// <summary>
        /// Loads all assets and sets every default. The UI starts Active in CURSOR state with a
        /// fresh, unnamed snapshot and a cleared clipboard.
        /// </summary>
        public void LoadContent(ContentManager Content)
        {
            arrow = Content.Load<Model>("Models/Arrow");
            ButtonA = Content.Load<Texture2D>("Textures/ButtonA");
            ButtonB = Content.Load<Texture2D>("Textures/ButtonB");
            ButtonX = Content.Load<Texture2D>("Textures/ButtonX");
            ButtonY = Content.Load<Texture2D>("Textures/ButtonY");
            ButtonRB = Content.Load<Texture2D>("Textures/ButtonRB");
            ButtonLB = Content.Load<Texture2D>("Textures/ButtonLB");
            ButtonRT = Content.Load<Texture2D>("Textures/ButtonRT");
            ButtonLT = Content.Load<Texture2D>("Textures/ButtonLT");
            colorTexture = Content.Load<Texture2D>("Textures/ColorRect");

            position2D = Vector2.Zero;
            cursorTexture = Content.Load<Texture2D>("Cursor3");
            cursorShowTime = FADE_TIME;
            font = Content.Load<SpriteFont>("GameFont");
            cursorSize = 32;
            cursorRect = new Rectangle(0, 0, cursorTexture.Width, cursorTexture.Height);
            cursorRectDest = new Rectangle(0, 0, cursorSize, cursorSize);

            //buttons
            // =============
            buttonRect = new Rectangle(0, 0, ButtonA.Width, ButtonA.Height);
            buttonBRect = new Rectangle(0, 0, ButtonRB.Width, ButtonRB.Height);
            buttonTRect = new Rectangle(0, 0, ButtonRT.Width, ButtonRT.Height);
            // The face buttons are drawn cursorSize pixels wide; for example a 64-pixel texture
            // gets scale 32 / 64 = 0.5.
            buttonScale = (float)cursorSize / ButtonA.Width;
            buttonOrigin = new Vector2(ButtonA.Width / 2, ButtonA.Height / 2);
            buttonBOrigin = new Vector2(ButtonRB.Width / 2, ButtonRB.Width / 2);
            buttonTOrigin = new Vector2(ButtonRT.Width / 2, ButtonRT.Width / 2);
            // Offsets from the cursor in screen pixels, with Y growing downward. With cursorSize
            // 32, A is at (32, -16), right and up; B at (32, 16); X at (-32, -16); Y at (-32, 16);
            // LB and RB at (-70.4, -33.6) and (70.4, -33.6).
            ButtonAPos = new Vector2((float)cursorSize, (float)-cursorSize / 2);
            ButtonBPos = new Vector2((float)cursorSize, (float)cursorSize / 2);
            ButtonXPos = new Vector2((float)-cursorSize, (float)- cursorSize / 2);
            ButtonYPos = new Vector2((float)-cursorSize, (float)cursorSize / 2);
            ButtonLBPos = new Vector2(-cursorSize*2.2f, -cursorSize * 1.05f);
            ButtonRBPos = new Vector2(cursorSize*2.2f, -cursorSize * 1.05f);
            ButtonAPressed = ButtonBPressed = ButtonXPressed = ButtonYPressed = ButtonRBPressed = ButtonLBPressed = ButtonLTPressed = ButtonRTPressed = 0f;

            // color picker
            colorFrameRect = new Rectangle(0, 0, colorTexture.Width, colorTexture.Height);
            colorInkRect = new Rectangle(1, 1, colorTexture.Width-2, colorTexture.Height-2);
            colorOrigin = new Vector2(colorTexture.Width / 2, colorTexture.Height / 2);
            colorMatch = new ColorMatch();
            // Starting palette entry for a new decoration.
            colorIndex = 5;

            // default decoration properties
            decorationScale = 1.0f;
            decorationColor = colorMatch.getColor(colorIndex);
            decorationType = TheTree.DecorationType.BALL;

            Active = true;
            hasCopy = false;

            // components for cursor
            uiState = UI_STATE.CURSOR;

            // default settings for new decorations
            oryginalDecoration = new TheTree.GlassBall();

            // Starting cursor position, inside the 0..1216 by 0..656 range that move clamps to.
            position2D.X = 576;
            position2D.Y = 360;
            
        }

        /// <summary>
        /// Adds the stick delta, then clamps, so the cursor never leaves the range; from X = 1200,
        /// move(30, 0) gives 1230, clamped to 1216. A zero delta clears CursorMoved on each call.
        /// While an ornament is selected, Update replaces this position with the ornament's
        /// projection.
        /// </summary>
        public void move(float x, float y)
        {
            position2D.X += x;
            position2D.Y += y;

            if (x != 0f || y != 0f)
            {
                CursorMoved = true;
                cursorShowTime = VISIBLE_TIME;
            }
            else
                CursorMoved = false;

            position2D.X = MathHelper.Clamp(position2D.X, 0, 1216);
            position2D.Y = MathHelper.Clamp(position2D.Y, 0, 656);
        }

        /// <summary>
        /// In CURSOR or SELECT_PROPERTIES, hotSpot is dereferenced, so an ornament must be bound
        /// first. In CURSOR on a hanging ornament, A snapshots it and enters editing. On an empty
        /// spot, A rolls a random look and requests HANG_OBJECT.
        /// </summary>
        public void PressAButton()
        {
            
            secondsVisible = Config.cursorSecondsVisible;
            if (uiState == UI_STATE.CURSOR)
            {
                if (hotSpot.IsHanging)
                {
                    AcceptChanges();
                    // Copies the on/off state into the snapshot for types that AcceptChanges
                    // leaves untouched, so cancelling restores it too.
                    oryginalDecoration.IsOn = hotSpot.IsOn;
                    uiState = UI_STATE.SELECT_PROPERTIES;
                    isChanged = false;                    
                }
                else
                {
                    if (hotSpot.isLight)
                    {
                        // For light spots, Next(3) gives 0..2, added to LIGHT, which selects one
                        // of the three enum values starting at LIGHT. The scale falls in [0.1,
                        // 1.0).
                        decorationType = (TheTree.DecorationType)(rnd.Next(3) + (int)TheTree.DecorationType.LIGHT);
                        decorationColor = colorMatch.getRandomColor();
                        decorationScale = (float)rnd.NextDouble()*0.9f + 0.1f;
                        // Keeps colorIndex in step with the random colour, so LB and RB step from
                        // it.
                        colorIndex = colorMatch.getIndex(decorationColor);
                    }
                    else
                    {
                        // For other spots, Next(5) picks one of the first five enum values. The
                        // scale is 0.6 + [0, 1.4), so it falls in [0.6, 2.0).
                        decorationType = (TheTree.DecorationType)rnd.Next(5);
                        decorationScale = (float)rnd.NextDouble()*1.4f + 0.6f;
                        decorationColor = colorMatch.getRandomColor();
                        colorIndex = colorMatch.getIndex(decorationColor);
                    }
                    isChanged = true;
                    action = UI_ACTIONS.HANG_OBJECT;
                }

            }

            else if (uiState == UI_STATE.SELECT_PROPERTIES)
            {
                
                // While editing, A with changes commits them and returns to CURSOR. Without
                // changes it rolls a new random look as above, requests a hang and stays in
                // editing.
                if (isChanged)
                {
                    AcceptChanges();
                    uiState = UI_STATE.CURSOR;
                    action = UI_ACTIONS.NONE;
                }
                else
                {
                    if (hotSpot.isLight)
                    {
                        decorationType = (TheTree.DecorationType)(rnd.Next(3) + (int)TheTree.DecorationType.LIGHT);
                        decorationColor = colorMatch.getRandomColor();
                        decorationScale = (float)rnd.NextDouble()*0.9f + 0.1f;
                        colorIndex = colorMatch.getIndex(decorationColor);
                    }
                    else
                    {
                        decorationType = (TheTree.DecorationType)rnd.Next(5);
                        decorationScale = (float)rnd.NextDouble()*1.4f + 0.6f;
                        decorationColor = colorMatch.getRandomColor();
                        colorIndex = colorMatch.getIndex(decorationColor);
                    }
                    action = UI_ACTIONS.HANG_OBJECT;
                    isChanged = true;
                }
            }
            else
                action = UI_ACTIONS.NONE;

            // The highlight starts even when the press changed nothing.
            ButtonAPressed = BUTTON_TIME;
        }

        /// <summary>
        /// Acts only on a hanging ornament; otherwise neither the action nor the highlight changes.
        /// In CURSOR it requests removal. While editing with changes it reverts from the snapshot
        /// and reports CANCEL, staying in editing. While editing without changes it leaves editing
        /// and requests removal.
        /// </summary>
        public void PressBButton()
        {
            secondsVisible = Config.cursorSecondsVisible;
            if (hotSpot != null && hotSpot.IsHanging)
            {
                if (uiState == UI_STATE.CURSOR)
                {
                    action = UI_ACTIONS.REMOVE_OBJECT;
                }
                else if (uiState == UI_STATE.SELECT_PROPERTIES && isChanged)
                {
                    cancelProperties();
                    action = UI_ACTIONS.CANCEL;
                    isChanged = false;
                }
                else if (uiState == UI_STATE.SELECT_PROPERTIES && !isChanged)
                {
                    uiState = UI_STATE.CURSOR;
                    action = UI_ACTIONS.REMOVE_OBJECT;
                }
                else
                    action = UI_ACTIONS.NONE;

                ButtonBPressed = BUTTON_TIME;
            }
        }

        /// <summary>
        /// While editing a hanging ornament, X copies the pending look and returns to CURSOR. In
        /// CURSOR with a clipboard, it loads the copy as the pending look and requests HANG_OBJECT.
        /// </summary>
        public void PressXButton()
        {
            secondsVisible = Config.cursorSecondsVisible;
            if (uiState == UI_STATE.SELECT_PROPERTIES && hotSpot.IsHanging)
            {
                copyProperties();
                action = UI_ACTIONS.NONE;
                uiState = UI_STATE.CURSOR;
            }
            else if (uiState == UI_STATE.CURSOR && hasCopy)
            {
                pasteProperties();
                action = UI_ACTIONS.HANG_OBJECT;
            }

            ButtonXPressed = BUTTON_TIME;
        }

        /// <summary>
        /// Cycles the type forward while editing. If the next enum value exists it is taken, and
        /// light spots update IsOn at once for the steady and blinking modes. Non-light spots fall
        /// back to BALL whenever the new type is beyond STAR. When no next value exists, lights
        /// wrap to LIGHT and the others wrap to BALL.
        /// </summary>
        public void PressYButton()
        {
            secondsVisible = Config.cursorSecondsVisible;
            if (uiState == UI_STATE.SELECT_PROPERTIES)
            {
                isChanged = true;

                if (Enum.IsDefined(typeof(TheTree.DecorationType), (TheTree.DecorationType)((int)decorationType + 1)))
                {
                    decorationType = (TheTree.DecorationType)((int)decorationType + 1);

                    if (hotSpot.isLight)
                    {
                        if (decorationType == TheTree.DecorationType.LIGHT)
                            hotSpot.IsOn = true;
                        if (decorationType == TheTree.DecorationType.LIGHT_BLINK)
                            hotSpot.IsOn = !TheTree.blinkFlag;

                    }

                    if (!hotSpot.isLight && decorationType > TheTree.DecorationType.STAR)
                        decorationType = TheTree.DecorationType.BALL;
                }
                else if (hotSpot.isLight)
                    decorationType = TheTree.DecorationType.LIGHT;
                else
                    decorationType = TheTree.DecorationType.BALL;
                
                uiState = UI_STATE.SELECT_PROPERTIES;
                UpdateProperties();
            }
            action = UI_ACTIONS.NONE;
            ButtonYPressed = BUTTON_TIME;
        }

        /// <summary>
        /// Steps one palette entry down, clamped at 0, so LB at index 0 leaves the colour
        /// unchanged. The ornament's current alpha is kept, so transparency survives the change.
        /// </summary>
        public void PressLBButton()
        {
            secondsVisible = Config.cursorSecondsVisible;
            if (uiState == UI_STATE.SELECT_PROPERTIES)
            {
                colorIndex--;
                if (colorIndex < 0)
                    colorIndex = 0;
                decorationColor = colorMatch.getColor(colorIndex);
                decorationColor.A = hotSpot.BallColor.A;
                uiState = UI_STATE.SELECT_PROPERTIES;
                UpdateProperties();
                isChanged = true;
            }
            action = UI_ACTIONS.NONE;
            ButtonLBPressed = BUTTON_TIME;
        }

        /// <summary>
        /// Steps one palette entry up, clamped at getMaxIndex; the alpha is kept as with LB.
        /// </summary>
        public void PressRBButton()
        {
            secondsVisible = Config.cursorSecondsVisible;
            if (uiState == UI_STATE.SELECT_PROPERTIES)
            {

                colorIndex++;
                if (colorIndex > colorMatch.getMaxIndex)
                    colorIndex = colorMatch.getMaxIndex;
                decorationColor = colorMatch.getColor(colorIndex);
                decorationColor.A = hotSpot.BallColor.A;
                uiState = UI_STATE.SELECT_PROPERTIES;
                UpdateProperties();
                isChanged = true;
            }
            action = UI_ACTIONS.NONE;
            ButtonRBPressed = BUTTON_TIME;
        }

        public Vector2 getPosition
        {
            get { return position2D; }
        }


        /// <summary>
        /// Restores the ornament and the pending values from the snapshot, but only if the bound
        /// ornament is the snapshotted one (matching Name) and still hangs. colorIndex is then
        /// resynced so the picker shows the restored colour.
        /// </summary>
        public void cancelProperties()
        {
            if (hotSpot != null && hotSpot.Name == oryginalDecoration.Name && hotSpot.IsHanging)
            {
                // privents worning when restoring default properties after delete object
                hotSpot.BallColor = oryginalDecoration.BallColor;
                hotSpot.Scale = oryginalDecoration.Scale;
                hotSpot.type = oryginalDecoration.type;
                hotSpot.IsOn = oryginalDecoration.IsOn;

                decorationColor = oryginalDecoration.BallColor;
                decorationScale = oryginalDecoration.Scale;
                decorationType = oryginalDecoration.type;
                colorIndex = colorMatch.getIndex(decorationColor);
                isChanged = false;
            }
        }

        /// <summary>
        /// Changes only the pending values; the caller applies them after PressXButton reports
        /// HANG_OBJECT.
        /// </summary>
        public void pasteProperties()
        {
            decorationColor = copyDecorationColor;
            decorationScale = copyDecorationScale;
            decorationType = copyDecorationType;
        }

        public void copyProperties()
        {
            copyDecorationColor = decorationColor;
            copyDecorationScale = decorationScale;
            copyDecorationType = decorationType;
            hasCopy = true;
        }
   
        /// <summary>
        /// Binding happens only while nothing is selected, so a new ornament is ignored until a
        /// null call releases the current one. On binding, the pending values are seeded from the
        /// ornament and the type is forced into the right family: a light spot below LIGHT becomes
        /// LIGHT, and a non-light spot beyond STAR becomes BALL. The snapshot's Name is set for
        /// cancelProperties.
        /// </summary>
        public void setHotspot(TheTree.GlassBall _hotspot)
        {
            //if hotspot is set properly and not selected...
            if (_hotspot != null && _hotspot.Name != null && hotSpot == null && !hotSpotSelected)
            {
                if (hotSpot == null || hotSpot.Name != oryginalDecoration.Name)
                {
                    hotSpotSelected = true;
                    hotSpot = _hotspot;
                    hotSpot.Selected = true;

                    decorationColor = hotSpot.BallColor;
                    decorationScale = hotSpot.Scale;
                    decorationType = hotSpot.type;
                    uiState = UI_STATE.CURSOR;

                    oryginalDecoration.Name = hotSpot.Name;

                    if (hotSpot.isLight && decorationType < TheTree.DecorationType.LIGHT)
                        decorationType = TheTree.DecorationType.LIGHT;
                    if (!hotSpot.isLight && decorationType > TheTree.DecorationType.STAR)
                        decorationType = TheTree.DecorationType.BALL;

                }
            }
            //if hotspot is not set but ui state is, object is removed.
            else if (_hotspot == null && hotSpotSelected)
            {
                if (uiState == UI_STATE.SELECT_PROPERTIES)
                {
                    AcceptChanges();
                    decorationColor = hotSpot.BallColor;
                    decorationScale = hotSpot.Scale;
                    decorationType = hotSpot.type;
                }
                if (hotSpot != null)
                {
                    hotSpot.Selected = false;
                    lastHotSpot = hotSpot;
                }
                hotSpot = null;
                hotSpotSelected = false;

                uiState = UI_STATE.CURSOR;
            }

        }



        /// <summary>
        /// Call once per frame before Draw. It lowers the visibility countdown, pins the cursor to
        /// the selected ornament, advances the arrow bounce and decays the button highlight timers.
        /// </summary>
        public void Update(GameTime gameTime, Matrix view, Matrix projection)
        {
            secondsVisible -= (gameTime.ElapsedGameTime.Milliseconds / 1000f);

            if (hotSpotSelected)
            {
                float s = (1f / hotSpot.Parent.Scale)*10f;
                // Projects the ornament's centre through the same chain of transforms used for the
                // arrow (centre translation, parent displacement, position matrix). The resulting
                // viewport pixels become the cursor position, so the HUD follows the ornament as
                // the camera moves.
                Vector3 projected = device.Viewport.Project(Vector3.Zero, projection, view, Matrix.CreateScale(s,s,s)* Matrix.CreateTranslation(hotSpot.hotSpot.Center) * hotSpot.Parent.displacement * hotSpot.PositionMatrix);
                position2D.X = projected.X;
                position2D.Y = projected.Y;
            }

            // uipdate cursor position on the screen
            cursorRectDest.X = (int)position2D.X - (cursorSize / 2);
            cursorRectDest.Y = (int)position2D.Y - (cursorSize / 2);
            cursorRectDest.Width = cursorSize;
            cursorRectDest.Width = cursorSize;

            // update 3d cursor animation
            arrowBounce += (float)Math.PI * (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Vertical offset between 1 and 3 units, on top of which arrowScale and the ornament
            // placement apply.
            arrowTransform = Matrix.CreateTranslation(0f, 2f + (float)Math.Sin(arrowBounce), 0f);

            //update buttons state
            ButtonAPressed -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            ButtonBPressed -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            ButtonXPressed -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            ButtonYPressed -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            ButtonRBPressed -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            ButtonLBPressed -= (float)gameTime.ElapsedGameTime.TotalSeconds;

        }

        /// <summary>
        /// Draws four layers in order: the 3D arrow over the ornament, the button glyphs and
        /// labels, the colour picker with press highlights, and the player badge in a screen
        /// corner.
        /// </summary>
        public void Draw(GameTime gameTime, Matrix view, Matrix projection, Camera.CAMERA_TYPE cameraType)
        {
            device.RenderState.AlphaBlendEnable = false;
            device.RenderState.CullMode = CullMode.None;
            // Depth testing is off so the arrow stays visible through the tree geometry.
            device.RenderState.DepthBufferEnable = false;
            device.RenderState.DepthBufferWriteEnable = true;

            // 3d cursor
            if (uiState == UI_STATE.CURSOR || uiState == UI_STATE.SELECT_PROPERTIES)
            {
                if (hotSpot != null && secondsVisible > 0f && Active)
                    DrawMesh(
                        arrow.Meshes[0],
                        view,
                        projection,
                        arrowTransform * arrowScale * Matrix.CreateTranslation(hotSpot.hotSpot.Center) * hotSpot.Parent.displacement * hotSpot.PositionMatrix,
                        cursorColor);

            }

            // HUD content
            device.RenderState.CullMode = CullMode.None;
            device.RenderState.DepthBufferEnable = true;
            device.RenderState.DepthBufferWriteEnable = true;
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
            // Button hints appear only while editing; B is drawn only for a hanging ornament, the
            // only case in which PressBButton acts.
            if (uiState == UI_STATE.SELECT_PROPERTIES)
            {
                // buttons...
                spriteBatch.Draw(ButtonA, position2D + ButtonAPos, buttonRect, Color.White, 0f, buttonOrigin, buttonScale, SpriteEffects.None, 0f);
                if (hotSpot.IsHanging)
                     spriteBatch.Draw(ButtonB, position2D + ButtonBPos, buttonRect, Color.White, 0f, buttonOrigin, buttonScale, SpriteEffects.None, 0f);
                spriteBatch.Draw(ButtonX, position2D + ButtonXPos, buttonRect, Color.White, 0f, buttonOrigin, buttonScale, SpriteEffects.None, 0f);
                spriteBatch.Draw(ButtonY, position2D + ButtonYPos, buttonRect, Color.White, 0f, buttonOrigin, buttonScale, SpriteEffects.None, 0f);
                spriteBatch.Draw(ButtonRB, position2D + ButtonRBPos, buttonBRect, Color.White, 0f, buttonBOrigin, buttonScale*0.5f, SpriteEffects.None, 0f);
                spriteBatch.Draw(ButtonLB, position2D + ButtonLBPos, buttonBRect, Color.White, 0f, buttonBOrigin, buttonScale * 0.5f , SpriteEffects.None, 0f);

                // text
                Vector2 moveX = Vector2.Zero;
                // Puts the label beside the button. For a 64-pixel texture, the origin is 32 and
                // the offset is 32 / 2 + 6 = 22 pixels. Labels are left-aligned to the right of A
                // and B and right-aligned to the left of X and Y.
                moveX.X = buttonOrigin.X / 2f + 6;
                float scale = 0.5f;
                
                // A reads "Accept" only for a hanging ornament with changes, matching the commit
                // branch of PressAButton.
                if(!hotSpot.IsHanging)
                    print(position2D +  ButtonAPos + moveX, "Hang random", Color.WhiteSmoke, scale, Align.LEFT);
                else if (isChanged)
                    print(position2D + ButtonAPos + moveX, "Accept", Color.WhiteSmoke, scale, Align.LEFT);
                else
                    print(position2D + ButtonAPos + moveX, "Hang random", Color.WhiteSmoke, scale, Align.LEFT);

                moveX.X = buttonOrigin.X / 2f + 6;
                // Matches PressBButton: "Remove" when nothing is pending and "Cancel" when
                // something is.
                if (uiState == UI_STATE.SELECT_PROPERTIES && hotSpot.IsHanging && !isChanged)
                    print(position2D + ButtonBPos + moveX, "Remove", Color.WhiteSmoke, scale, Align.LEFT);
                else if (uiState == UI_STATE.SELECT_PROPERTIES && hotSpot.IsHanging && isChanged)
                    print(position2D + ButtonBPos + moveX, "Cancel", Color.WhiteSmoke, scale, Align.LEFT);

                                
                if (hotSpot.IsHanging)
                {
                    moveX.X = -buttonOrigin.X / 2f - 6;
                    print(position2D + ButtonXPos + moveX, "Copy current", Color.WhiteSmoke, scale, Align.RIGHT);
                }
                else if (hasCopy)
                {
                    moveX.X = -buttonOrigin.X / 2f - 6;
                    print(position2D + ButtonXPos + moveX, "Hang copied", Color.WhiteSmoke, scale, Align.RIGHT);
                }
                else
                {
                    moveX.X = -buttonOrigin.X/2f-6;
                    print(position2D + ButtonXPos + moveX, "No Copy", Color.WhiteSmoke, scale, Align.RIGHT);
                }
                moveX.X = -buttonOrigin.X/2f-6;
                // The type's enum value indexes TheTree.DecorationNames for its display name.
                print(position2D + ButtonYPos + moveX, "Type (" + TheTree.DecorationNames[(int)decorationType] + ")", Color.WhiteSmoke, scale, Align.RIGHT);
            }

            spriteBatch.End();

            if (uiState == UI_STATE.SELECT_PROPERTIES)
            {
                // The picker is centred horizontally on the cursor, at the height of the LB and RB
                // row.
                DrawColorPicker(position2D + new Vector2(0, ButtonRBPos.Y - (colorFrameRect.Height / 2)+5), colorIndex);
                // The additive pass brightens each recently pressed button. For example, 0.1 s
                // left gives alpha 0.1 * 1020 = 102.
                spriteBatch.Begin(SpriteBlendMode.Additive, SpriteSortMode.Deferred, SaveStateMode.None);
                float fadeMSeconds = 1000 * 1.02f;
                Color c = Color.White;
                c.A = (byte)Math.Max(ButtonAPressed * fadeMSeconds, 0f);
                spriteBatch.Draw(ButtonA, position2D + ButtonAPos, buttonRect, c, 0f, buttonOrigin, buttonScale, SpriteEffects.None, 0f);
                c.A = (byte)Math.Max(ButtonBPressed * fadeMSeconds, 0f);
                spriteBatch.Draw(ButtonB, position2D + ButtonBPos, buttonRect, c, 0f, buttonOrigin, buttonScale, SpriteEffects.None, 0f);
                c.A = (byte)Math.Max(ButtonXPressed * fadeMSeconds, 0f);
                spriteBatch.Draw(ButtonX, position2D + ButtonXPos, buttonRect, c, 0f, buttonOrigin, buttonScale, SpriteEffects.None, 0f);
                c.A = (byte)Math.Max(ButtonYPressed * fadeMSeconds, 0f);
                spriteBatch.Draw(ButtonY, position2D + ButtonYPos, buttonRect, c, 0f, buttonOrigin, buttonScale, SpriteEffects.None, 0f);
                c.A = (byte)Math.Max(ButtonRBPressed * fadeMSeconds, 0f);
                spriteBatch.Draw(ButtonRB, position2D + ButtonRBPos, buttonBRect, c, 0f, buttonBOrigin, buttonScale*0.5f, SpriteEffects.None, 0f);
                c.A = (byte)Math.Max(ButtonLBPressed * fadeMSeconds, 0f);
                spriteBatch.Draw(ButtonLB, position2D + ButtonLBPos, buttonBRect, c, 0f, buttonBOrigin, buttonScale*0.5f , SpriteEffects.None, 0f);
                spriteBatch.End();
            }
            // Places the badge by pad inside the safe area: One top left, Two top right, Three
            // bottom left, Four bottom right. An 84-pixel tinted frame surrounds a 64-pixel
            // picture. The badge is hidden in the AUTO camera.
            if (Active && cameraType != Camera.CAMERA_TYPE.AUTO)
            {
                Vector2 topLeft = Vector2.Zero;
                if (PlyIndx == PlayerIndex.One)
                    topLeft = new Vector2(Config.SafeAreaLeft + 20, Config.SafeAreaTop + 20);
                if (PlyIndx == PlayerIndex.Two)
                    topLeft = new Vector2(Config.SafeAreaRight - 20 - 64, Config.SafeAreaTop + 20);
                if (PlyIndx == PlayerIndex.Three)
                    topLeft = new Vector2(Config.SafeAreaLeft + 20, Config.SafeAreaBottom - 20 - 64);
                if (PlyIndx == PlayerIndex.Four)
                    topLeft = new Vector2(Config.SafeAreaRight - 20 - 64, Config.SafeAreaBottom - 20 - 64);

                Color c = cursorColor;
                if (secondsVisible < 0)
                    c.A = 60;

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                spriteBatch.Draw(colorTexture, new Rectangle((int)topLeft.X - 10, (int)topLeft.Y - 10, 84, 84), c);

                spriteBatch.End();
                c = Color.WhiteSmoke;
                if (secondsVisible < 0)
                    c.A = 60;

                spriteBatch.BeginFont();
                // The pad number is shown one-based, so PlayerIndex.Two prints "Pad #2".
                print(new Vector2(topLeft.X + 32, topLeft.Y + 32), "Pad #" + ((int)PlyIndx + 1), c, 0.5f, Align.CENTER);
                spriteBatch.End();
                
                c = Color.White;
                if (secondsVisible < 0)
                    c.A = 60;

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
                if (gamer != null && gamerPicture != null)
                    spriteBatch.Draw(gamerPicture, topLeft, c);

                spriteBatch.End();
            }
        }

        /// <summary>
        /// Draws a white frame and, over it, the colour swatch at 80% size, both with alpha layer *
        /// 255. In the BackToFront batch a larger depth draws further back, so each frame sits just
        /// behind its swatch, and swatches nearer the selection draw on top.
        /// </summary>
        void DrawColorFrame(Vector2 pos, Color c, float scale, float layer)
        {
            Color d = Color.White;
            d.A = (byte)(layer*255);
            c.A = d.A;
            spriteBatch.Draw(colorTexture, pos, colorFrameRect, d, 0f, colorOrigin, scale, SpriteEffects.None, 1 - layer + 0.001f);
            spriteBatch.Draw(colorTexture, pos, colorFrameRect, c, 0f, colorOrigin, scale*0.8f, SpriteEffects.None, 1-layer);
        }

        /// <summary>Displays up to 10 colors around the current one.</summary>
        void DrawColorPicker(Vector2 pos, int colorIndex)
        {
            spriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.None);

            Vector2 offset = Vector2.Zero;
            for (int i = colorIndex - 5; i < colorIndex + 5; i++)
                if (i >= 0 && i <= colorMatch.getMaxIndex)
                {
                    float layer = (1f - Math.Abs(i - colorIndex) * 0.15f);
                    float scale = 1f - Math.Abs(i - colorIndex) * 0.05f;
                    if (i - colorIndex != 0)
                        offset.X = 200f * ((float)(i - colorIndex) / cursorSize);
                    else
                        offset.X = 0;
                    offset.Y = 0;
                    DrawColorFrame(pos + offset, colorMatch.getColor(i), scale * 0.66f, layer);
                }
            spriteBatch.End();
        }

        /// <summary>
        /// Cuts the number's text to three characters, so 1.25 shows as "1.2" and 0.6 as "0.6".
        /// </summary>
        void DrawScale(Vector2 pos, float scale)
        {
            string s = scale + "";
            if (s.Length > 3)
                s = s.Remove(3, s.Length - 3);
            spriteBatch.Begin();
            print(pos, s, Color.WhiteSmoke, 1f, Align.BOTTOM);
            spriteBatch.End();
        }


        /// <summary>
        /// Only the first mesh part's effect is configured, and it must be a BasicEffect. The
        /// colour bytes become the 0..1 diffuse colour, so R = 255 gives 1.0.
        /// </summary>
        void DrawMesh(ModelMesh mesh, Matrix view, Matrix projection, Matrix position, Color col)
        {
            BasicEffect effect = (BasicEffect)mesh.MeshParts[0].Effect;
            effect.View = view;
            effect.Projection = projection;
            effect.World = position;
            effect.DiffuseColor = new Vector3(col.R/255f, col.G/255f, col.B/255f);
            effect.EnableDefaultLighting();
            mesh.Draw();

        }


        /// <summary>
        /// Non-breaking spaces are shown as commas. The alignment is applied as the sprite origin
        /// in unscaled string units, so LEFT centres the text vertically on pos. The black copy at
        /// pos, under the coloured copy drawn 2 pixels up and left, gives a drop shadow.
        /// </summary>
        void print(Vector2 pos, string s, Color c, float scale, Align align)
        {
            s = s.Replace('\xA0', ',');
            Vector2 bounds = font.MeasureString(s);
            Vector2 offset = Vector2.Zero;
            if (align == Align.LEFT)
                offset = new Vector2(0, bounds.Y / 2);
            else if (align == Align.RIGHT)
                offset = new Vector2(bounds.X, bounds.Y / 2);
            else if (align == Align.CENTER)
                offset = new Vector2(bounds.X / 2, bounds.Y / 2);
            else if (align == Align.TOP)
                offset = new Vector2(bounds.X / 2, 0);
            else if (align == Align.BOTTOM)
                offset = new Vector2(bounds.X / 2, bounds.Y);

            spriteBatch.DrawString(font, s, pos, Color.Black, 0f, offset, scale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, s, pos + new Vector2(-2, -2), c, 0f, offset, scale, SpriteEffects.None, 0);
        }
    }



}
