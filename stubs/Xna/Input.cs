// Stand-in for XNA 3.1's gamepads: four pads driven by text commands, one a line (the grammar is in
// the README), from standard input or from GamePad.Enqueue, applied one a frame. Pad 1 is connected
// from the start, a pad named by a command from then on. A button, DPad or stick command holds for one
// frame, then releases; look and zoom hold for their seconds; wait holds nothing. PacketNumber changes
// whenever a pad's state changes. When the input has ended and its last command has run, the game exits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }
    public enum GamePadType { Unknown, GamePad }

    /// <summary>
    /// Only these flags exist; XNA's Buttons also has BigButton and flags for the triggers and the
    /// thumbstick directions.
    /// </summary>
    [Flags]
    public enum Buttons
    {
        DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32, LeftStick = 64, RightStick = 128,
        LeftShoulder = 256, RightShoulder = 512, A = 4096, B = 8192, X = 16384, Y = 32768
    }

    public struct GamePadButtons
    {
        readonly Buttons pressed;

        internal GamePadButtons(Buttons pressed)
        {
            this.pressed = pressed;
        }

        internal static ButtonState Of(Buttons pressed, Buttons button)
        {
            return (pressed & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }

        public ButtonState A { get { return Of(pressed, Buttons.A); } }
        public ButtonState B { get { return Of(pressed, Buttons.B); } }
        public ButtonState X { get { return Of(pressed, Buttons.X); } }
        public ButtonState Y { get { return Of(pressed, Buttons.Y); } }
        public ButtonState Start { get { return Of(pressed, Buttons.Start); } }
        public ButtonState Back { get { return Of(pressed, Buttons.Back); } }
        public ButtonState LeftShoulder { get { return Of(pressed, Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return Of(pressed, Buttons.RightShoulder); } }
        public ButtonState LeftStick { get { return Of(pressed, Buttons.LeftStick); } }
        public ButtonState RightStick { get { return Of(pressed, Buttons.RightStick); } }
    }

    public struct GamePadDPad
    {
        readonly Buttons pressed;

        internal GamePadDPad(Buttons pressed)
        {
            this.pressed = pressed;
        }

        public ButtonState Up { get { return GamePadButtons.Of(pressed, Buttons.DPadUp); } }
        public ButtonState Down { get { return GamePadButtons.Of(pressed, Buttons.DPadDown); } }
        public ButtonState Left { get { return GamePadButtons.Of(pressed, Buttons.DPadLeft); } }
        public ButtonState Right { get { return GamePadButtons.Of(pressed, Buttons.DPadRight); } }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left;
        public Vector2 Right;
    }

    public struct GamePadTriggers
    {
        public float Left;
        public float Right;
    }

    /// <summary>
    /// Has no IsButtonDown or IsButtonUp, unlike XNA's GamePadState, so callers go through Buttons,
    /// DPad, ThumbSticks and Triggers.
    /// </summary>
    public struct GamePadState
    {
        internal Buttons pressed;
        internal GamePadThumbSticks sticks;
        internal GamePadTriggers triggers;

        public bool IsConnected { get; internal set; }
        public int PacketNumber { get; internal set; }
        public GamePadButtons Buttons { get { return new GamePadButtons(pressed); } }
        public GamePadDPad DPad { get { return new GamePadDPad(pressed); } }
        public GamePadThumbSticks ThumbSticks { get { return sticks; } }
        public GamePadTriggers Triggers { get { return triggers; } }

        internal bool SameInput(GamePadState other)
        {
            return pressed == other.pressed && sticks.Left == other.sticks.Left && sticks.Right == other.sticks.Right
                && triggers.Left == other.triggers.Left && triggers.Right == other.triggers.Right;
        }
    }

    public struct GamePadCapabilities
    {
        public GamePadType GamePadType { get; internal set; }
    }

    /// <summary>
    /// Empty: there is no keyboard to read, and none of XNA's IsKeyDown, IsKeyUp or GetPressedKeys.
    /// </summary>
    public struct KeyboardState
    {
    }

    public static class GamePad
    {
        class Command
        {
            public int Pad;
            public GamePadState State;
            public TimeSpan Hold;
            public bool Wait;
        }

        static readonly Queue<Command> commands = new Queue<Command>();
        static readonly GamePadState[] states = new GamePadState[4];
        static TimeSpan holdLeft;
        static bool release;
        static bool inputEnded;

        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            lock (commands)
                return states[(int)playerIndex];
        }

        public static GamePadCapabilities GetCapabilities(PlayerIndex playerIndex)
        {
            bool connected = GetState(playerIndex).IsConnected;
            return new GamePadCapabilities { GamePadType = connected ? GamePadType.GamePad : GamePadType.Unknown };
        }

        static readonly Dictionary<string, Buttons> ButtonWords = new Dictionary<string, Buttons>
        {
            { "a", Buttons.A }, { "b", Buttons.B }, { "x", Buttons.X }, { "y", Buttons.Y }, { "start", Buttons.Start }, { "back", Buttons.Back },
            { "lb", Buttons.LeftShoulder }, { "rb", Buttons.RightShoulder }, { "ls", Buttons.LeftStick }, { "rs", Buttons.RightStick }
        };

        // Queues one command line; throws FormatException for a line outside the grammar.
        public static void Enqueue(string line)
        {
            string[] words = line.Trim().ToLowerInvariant().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            Command command = new Command();
            int n = 0;
            if (words.Length > 1 && words[0].Length == 1 && words[0][0] >= '1' && words[0][0] <= '4')
                command.Pad = words[n++][0] - '1';
            int count = words.Length - n;
            string verb = count > 0 ? words[n] : "";
            string what = count > 1 ? words[n + 1] : "";
            if (verb == "wait" && count == 2)
            {
                command.Wait = true;
                command.Hold = Seconds(what);
            }
            else if (verb == "look" && Direction(what) != Vector2.Zero && count == 3)
            {
                command.State.sticks.Right = Direction(what);
                command.Hold = Seconds(words[n + 2]);
            }
            else if (verb == "zoom" && (what == "in" || what == "out") && count == 3)
            {
                command.State.triggers.Right = what == "in" ? 1 : 0;
                command.State.triggers.Left = what == "out" ? 1 : 0;
                command.Hold = Seconds(words[n + 2]);
            }
            else if (verb == "dpad" && Direction(what) != Vector2.Zero && count == 2)
                command.State.pressed = (Buttons)Enum.Parse(typeof(Buttons), "DPad" + what, true);
            else if (count == 1 && Direction(verb) != Vector2.Zero)
                command.State.sticks.Left = Direction(verb);
            else if (count == 1 && ButtonWords.ContainsKey(verb))
                command.State.pressed = ButtonWords[verb];
            else
                throw new FormatException("unknown pad command: " + line.Trim());
            lock (commands)
                commands.Enqueue(command);
        }

        static Vector2 Direction(string word)
        {
            return word == "up" ? new Vector2(0, 1) : word == "down" ? new Vector2(0, -1) : word == "left" ? new Vector2(-1, 0) : word == "right" ? new Vector2(1, 0) : Vector2.Zero;
        }

        static TimeSpan Seconds(string word)
        {
            double seconds;
            if (!double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
                throw new FormatException("not a number of seconds: " + word);
            return TimeSpan.FromSeconds(seconds);
        }

        internal static void ReadCommands(TextReader input)
        {
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    try
                    {
                        if (line.Trim().Length > 0)
                            Enqueue(line);
                    }
                    catch (FormatException e)
                    {
                        Console.WriteLine("(" + e.Message + ")");
                    }
                }
                lock (commands)
                    inputEnded = true;
            });
            reader.IsBackground = true;
            reader.Start();
        }

        // Sets the pads for the next frame; true when the input has ended and its last command has run.
        internal static bool Advance(TimeSpan elapsed)
        {
            lock (commands)
            {
                if (holdLeft > TimeSpan.Zero)
                {
                    holdLeft -= elapsed;
                    return false;
                }
                for (int i = 0; i < 4; i++)
                    Set(i, new GamePadState());
                if (release || commands.Count == 0)
                {
                    release = false;
                    return commands.Count == 0 && inputEnded;
                }
                Command command = commands.Dequeue();
                if (!command.Wait)
                {
                    states[command.Pad].IsConnected = true;
                    Set(command.Pad, command.State);
                }
                release = command.Hold == TimeSpan.Zero;
                holdLeft = command.Hold - elapsed;
                return false;
            }
        }

        static void Set(int pad, GamePadState state)
        {
            GamePadState old = states[pad];
            state.IsConnected = old.IsConnected;
            state.PacketNumber = old.PacketNumber + (state.SameInput(old) ? 0 : 1);
            states[pad] = state;
        }

        // A new game starts with pad 1 connected, the others not, nothing pressed and nothing queued.
        internal static void Reset()
        {
            lock (commands)
            {
                commands.Clear();
                Array.Clear(states, 0, 4);
                states[0].IsConnected = true;
                holdLeft = TimeSpan.Zero;
                release = false;
                inputEnded = false;
            }
        }
    }
}
