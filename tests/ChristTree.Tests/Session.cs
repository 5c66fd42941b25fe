using System;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

// The stand-ins keep process-wide state (pads, media player, Guide, XTrace, standard output).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChristTree.Tests
{
    // The game as the program joins it, run at a fixed 60 frames a second: pad commands in through the
    // stand-in's entry, the screen's text, sounds and songs out on standard output.
    sealed class Session : IDisposable
    {
        readonly StringWriter output = new StringWriter();
        /// <summary>
        /// The console writer from before the session is put back in Dispose.
        /// </summary>
        readonly TextWriter console = Console.Out;
        public readonly GameEngine Game;

        // The storage device's folder lives under this session's own local application data.
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "christtree-" + Guid.NewGuid());

        public Session()
        {
            // This must be set before GameEngine is built, so its storage folder lands under
            // Folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
            // Capture starts before the game exists, so everything it prints is recorded.
            Console.SetOut(output);
            // XTrace errors are process-wide, so errors from an earlier session would otherwise
            // carry over.
            XTrace.getErrors().Clear();
            Game = new GameEngine();
            // With a fixed step of 1/60 s, each Tick is one frame.
            Game.IsFixedTimeStep = true;
            Game.TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        }

        public string Output
        {
            get { return output.ToString(); }
        }

        // The text of the screen printed last.
        public string Screen
        {
            // If no screen has been printed, LastIndexOf gives -1 and Substring throws
            // ArgumentOutOfRangeException.
            get { return Output.Substring(Output.LastIndexOf("--- screen ---")); }
        }

        public Session Wait(double seconds)
        {
            // Runs the ceiling of seconds * 60 frames: 0.02 gives 2 and 2.2 gives 132.
            for (int i = 0; i < seconds * 60; i++)
                Game.Tick();
            return this;
        }

        // Each command pressed for a frame, then released for a frame.
        public Session Press(params string[] commands)
        {
            foreach (string command in commands)
            {
                GamePad.Enqueue(command);
                Game.Tick();
                Game.Tick();
            }
            return this;
        }

        public Session Menu()
        {
            // 240 frames pass before Start is pressed.
            return Wait(4).Press("Start");
        }

        public Session NewTree()
        {
            return Menu().Press("A").Wait(0.1);
        }

        public TheTree Tree
        {
            get { return Get<TheTree>("Tree"); }
        }

        public PlayerUI Player(int index)
        {
            return Get<PlayerUI[]>("playerUI")[index];
        }

        public bool Exiting
        {
            get { return Field<bool>(Game, "exiting"); }
        }

        public T Get<T>(string field)
        {
            return Field<T>(Game, field);
        }

        // A field of the object or of one of its base classes, private ones included.
        public static T Field<T>(object owner, string field)
        {
            Type type = owner.GetType();
            // A name no type declares walks past object to a null type and ends in a
            // NullReferenceException.
            while (type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public) == null)
                type = type.BaseType;
            return (T)type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        public void Dispose()
        {
            // The console writer is restored first, so later sessions write to the real console.
            Console.SetOut(console);
            Game.Dispose();
            // The folder only exists if the game wrote something.
            if (Directory.Exists(Folder))
                Directory.Delete(Folder, true);
        }
    }
}
