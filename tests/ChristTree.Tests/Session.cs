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
        readonly TextWriter console = Console.Out;
        public readonly GameEngine Game;

        public Session()
        {
            Console.SetOut(output);
            XTrace.getErrors().Clear();
            Game = new GameEngine();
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
            get { return Output.Substring(Output.LastIndexOf("--- screen ---")); }
        }

        public Session Wait(double seconds)
        {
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
            return Wait(4).Press("Start");
        }

        public Session NewTree()
        {
            return Menu().Press("A").Wait(0.1);
        }

        public T Get<T>(string field)
        {
            return Field<T>(Game, field);
        }

        public static T Field<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        public void Dispose()
        {
            Console.SetOut(console);
            Game.Dispose();
        }
    }
}
