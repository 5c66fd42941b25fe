/*
 * Drives the whole game through a Session, feeding it simulated time, pad presses and menu
 * choices, then checks the text it leaves on Screen and Output and the live state of the tree,
 * players, camera and audio. Each test opens its own Session in a using block, so nothing carries
 * over between tests. Menu and NewTree bring a test to its starting point, and they can be chained
 * because they return the session. Output keeps every "(sound: …)" and "(song: …)" line written so
 * far, while Screen holds the latest frame's text. Session.Field reads named fields that have no
 * public accessor.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace ChristTree.Tests
{
    // One test a job (../shared/JOBS.md), through GameEngine as the program joins it.
    public class JobTests
    {
        /// <summary>
        /// Counts occurrences by splitting on the part: "a(x)b(x)" splits into three pieces, so the
        /// result is 2.
        /// </summary>
        static int Count(string text, string part)
        {
            return text.Split(new[] { part }, StringSplitOptions.None).Length - 1;
        }

        [Fact]
        public void StartShowsLogoThenTitleThenMenuWithTheFirstSong()
        {
            using (Session s = new Session())
            {
                // The waits are split so the logo is seen after three seconds and the title one
                // second later, before Start is pressed.
                s.Wait(3);
                Assert.Contains("BRIGHTLAKE", s.Screen);
                s.Wait(1);
                Assert.Contains("(Trial)", s.Screen);
                Assert.Contains("Press START", s.Screen);
                s.Press("Start");
                Assert.Contains("New Tree", s.Screen);
                // Output is cumulative, so the first song is still found after the menu has
                // replaced the title.
                Assert.Contains("(song: Jingle Bells Calm)", s.Output);
            }
        }

        [Fact]
        public void MenuShowsTheTrialEntriesMovesChoosesAndResumes()
        {
            using (Session s = new Session())
            {
                s.Menu();
                // Carriage returns are stripped so the exact match does not depend on line
                // endings; in trial mode the list has no Load entry.
                Assert.Equal("--- screen ---\n(Trial)\nNew Tree\nNew Decorated Tree\nCredits\nHelp\nBuy\nExit\n", s.Screen.Replace("\r", ""));
                // Down, down, up leaves the cursor on the second entry, so A starts a decorated
                // tree and its trial countdown.
                s.Press("down", "down", "up", "A");
                Assert.Contains("Trial time left: 29s", s.Screen);
                // Back pauses into a menu offering Resume; after Start the countdown shows the
                // same value.
                s.Press("Back");
                Assert.Contains("Resume", s.Screen);
                s.Press("Start");
                Assert.Contains("Trial time left: 29s", s.Screen);
            }
        }

        [Fact]
        public void NewTreeIsBareWithACursorAndBadgeForThePad()
        {
            using (Session s = new Session())
            {
                s.NewTree();
                // On a bare tree no glass ball or light on any branch hangs.
                Assert.All(s.Tree.Branches, b => Assert.DoesNotContain(b.glassBalls.Concat(b.lights), g => g.IsHanging));
                Assert.True(s.Player(0).getHotSpot().Selected);
                // The arrow model's first mesh part is drawn in the player's cursor colour.
                BasicEffect arrow = (BasicEffect)Session.Field<Model>(s.Player(0), "arrow").Meshes[0].MeshParts[0].Effect;
                Assert.Equal(Session.Field<Color>(s.Player(0), "cursorColor").ToVector3(), arrow.DiffuseColor);
                Assert.Contains("Pad #1", s.Screen);
                Assert.DoesNotContain("Pad #2", s.Screen);

                // Moving twice the screen height down still leaves the cursor inside the screen.
                s.Player(0).move(0, Config.ScreenHeight * 2);
                Assert.InRange(s.Player(0).getPosition.Y, 0, Config.ScreenHeight);
            }
        }

        [Fact]
        public void NewDecoratedTreeHangsEverySpotAndRingsTheTopStar()
        {
            using (Session s = new Session())
            {
                // From the pause menu, Back, down, A starts a decorated tree; the short wait lets
                // the top-star bell play.
                s.NewTree().Press("Back", "down", "A").Wait(0.1);
                Assert.All(s.Tree.Branches, b => Assert.All(b.glassBalls.Concat(b.lights), g => Assert.True(g.IsHanging)));
                Assert.Contains("(sound: belltree)", s.Output);
            }
        }

        [Fact]
        public void DecoratingHangsChangesCancelsCopiesMovesAndRemoves()
        {
            using (Session s = new Session())
            {
                PlayerUI player = s.NewTree().Player(0);
                TheTree.GlassBall first = player.getHotSpot();
                // A on the bare starting spot hangs a decoration there and plays put4.
                s.Press("A");
                Assert.True(first.IsHanging);
                Assert.Contains("(sound: put4)", s.Output);

                TheTree.DecorationType type = first.type;
                Color color = first.BallColor;
                // A on the now hung spot opens its properties, Y changes the type and RB the
                // colour; B then cancels both.
                s.Press("A", "Y", "RB");
                Assert.Contains("Cancel", s.Screen);
                Assert.NotEqual(type, first.type);
                s.Press("B");
                Assert.Equal(type, first.type);
                Assert.Equal(color, first.BallColor);

                // X copies the decoration, right moves to the neighbour, and X there hangs the
                // copy, so put4 has now played twice.
                s.Press("X", "right", "X");
                TheTree.GlassBall second = player.getHotSpot();
                Assert.Same(first.nextSpotRight, second);
                Assert.True(second.IsHanging);
                Assert.Equal(type, second.type);
                Assert.Equal(2, Count(s.Output, "(sound: put4)"));

                // Back on the first spot, B takes the decoration off, plays the bottle sound and
                // starts spark particles.
                s.Press("left", "B");
                Assert.Same(first, player.getHotSpot());
                Assert.False(first.IsHanging);
                Assert.Contains("(sound: bottle)", s.Output);
                Assert.True(Session.Field<int>(s.Get<SparkParticleSystem>("spark"), "firstFreeParticle") > 0);

                s.Press("up");
                Assert.Same(first.nextSpotUp, player.getHotSpot());
                s.Press("down");
                // The test compares with nextSpotUp.nextSpotDown rather than the first spot, since
                // going up and back down need not return to the same spot.
                Assert.Same(first.nextSpotUp.nextSpotDown, player.getHotSpot());
            }
        }

        [Fact]
        public void LeftStickClickSwitchesBetweenDecorationsAndLights()
        {
            using (Session s = new Session())
            {
                s.NewTree();
                // The click is queued and ticked by hand: the tree's hot-spot mode changes on the
                // first tick and the message appears on the second.
                Microsoft.Xna.Framework.Input.GamePad.Enqueue("LS");
                s.Game.Tick();
                Assert.Equal(TheTree.ForceShowHotSpots.LIGHTS, s.Tree.forceShowHotSpots);
                s.Game.Tick();
                Assert.Contains("Player1 has switched to mode Lights", s.Screen);
                Assert.True(s.Player(0).getHotSpot().isLight);
                s.Press("A");
                Assert.Contains("(sound: put3)", s.Output);
                s.Press("LS");
                Assert.Contains("Player1 has switched to mode Decorations", s.Screen);
                Assert.False(s.Player(0).getHotSpot().isLight);
            }
        }

        [Fact]
        public void CameraTurnsZoomsStepsInSnowAndSwitchesToAutomatic()
        {
            using (Session s = new Session())
            {
                Camera camera = s.NewTree().Get<Camera>("camera");
                float rotation = camera.CameraRotation;
                // Both stick inputs are queued before the wait, so turning and zooming run in the
                // same 1.6 seconds.
                Microsoft.Xna.Framework.Input.GamePad.Enqueue("look right 1");
                Microsoft.Xna.Framework.Input.GamePad.Enqueue("zoom out 0.5");
                s.Wait(1.6);
                Assert.True(camera.CameraRotation < rotation - 25);
                Assert.True(camera.CameraDistance > 60);
                Assert.Contains("(sound: snowstep)", s.Output);

                // The right stick click hands the camera to automatic, which keeps lowering the
                // rotation without input and hides the pad badge.
                s.Press("RS");
                Assert.Contains("Player1 has switched camera to Automatic", s.Screen);
                rotation = camera.CameraRotation;
                s.Wait(1);
                Assert.True(camera.CameraRotation < rotation);
                Assert.DoesNotContain("Pad #1", s.Screen);
            }
        }

        [Fact]
        public void AnotherPadJoinsWithItsOwnCursorAndBadge()
        {
            using (Session s = new Session())
            {
                // "3 A" presses A on the third pad, which joins as Player(2) and hangs on its own
                // spot while player one's spot stays bare.
                s.NewTree().Press("3 A");
                Assert.Contains("Pad #1", s.Screen);
                Assert.Contains("Pad #3", s.Screen);
                Assert.NotSame(s.Player(0).getHotSpot(), s.Player(2).getHotSpot());
                Assert.True(s.Player(2).getHotSpot().IsHanging);
                Assert.False(s.Player(0).getHotSpot().IsHanging);
            }
        }

        [Fact]
        public void RadioShowsItsLineChangesChannelAndVolume()
        {
            using (Session s = new Session())
            {
                s.Menu();
                // The radio is used only after a purchase is marked.
                Guide.MarkPurchased();
                // The first dpad right shows the radio line, the second changes channel to the
                // next song.
                s.Press("dpad right");
                Assert.Contains("Music: Jingle Bells Calm. 50%", s.Screen);
                s.Press("dpad right");
                Assert.Contains("(song: Silent Night)", s.Output);
                // Volume moves in steps of ten: one up takes 50% to 60%, and six downs take 60% to
                // 0%.
                s.Press("dpad up");
                Assert.Contains("Music: Silent Night. 60%", s.Screen);
                // Two lefts from Silent Night land on the automatic channel.
                s.Press("dpad left", "dpad left");
                Assert.Contains("Music: [Auto]Jingle Bells Calm. 60%", s.Screen);
                s.Press("dpad down", "dpad down", "dpad down", "dpad down", "dpad down", "dpad down");
                Assert.Contains("Music: [Auto]Jingle Bells Calm. 0%", s.Screen);
                // One more left with the volume at 0% leaves the media player stopped.
                s.Press("dpad left");
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
            }
        }

        [Fact]
        public void SaveWritesTheTreeAndLoadReadsItBack()
        {
            using (Session s = new Session())
            {
                s.Wait(0.1);
                Guide.MarkPurchased();
                // With a purchase marked the menu offers Load.
                s.Menu();
                Assert.Contains("Load", s.Screen);
                // A starts a new tree, A hangs one decoration, and Start opens the menu, which now
                // offers Save.
                s.Press("A", "A", "Start");
                Assert.Contains("Save", s.Screen);
                s.Press("down", "down", "down", "A");
                Assert.Contains("Save successfully", s.Screen);
                // The save is written under the session folder at SavedGames/ChristTree/tree.xml.
                Assert.True(File.Exists(Path.Combine(s.Folder, "SavedGames", "ChristTree", "tree.xml")));

                // After the confirmation, three ups and A start a new bare tree, so nothing hangs
                // until the load brings the one decoration back.
                s.Press("A", "up", "up", "up", "A");
                Assert.Equal(0, s.Tree.Branches.Sum(b => b.glassBalls.Count(g => g.IsHanging)));
                s.Press("Start", "down", "down", "A");
                Assert.Contains("Load successfully", s.Screen);
                Assert.Equal(1, s.Tree.Branches.Sum(b => b.glassBalls.Count(g => g.IsHanging)));
            }
        }

        [Fact]
        public void TrialBuyScreenSignsInALocalProfileThatCannotBuy()
        {
            using (Session s = new Session())
            {
                // Four downs from New Tree reach Buy, the fifth trial entry.
                s.Menu().Press("down", "down", "down", "down", "A");
                Assert.Contains("Full version gives you:", s.Screen);
                // The first X signs in a local profile named after the current user; the second
                // tries to buy, is refused, and trial mode stays on.
                s.Press("X");
                Assert.Equal(Environment.UserName, Gamer.SignedInGamers.Single().Gamertag);
                s.Press("X");
                Assert.Contains("You are signed in to local account.\nOnly Xbox LIVE account can buy.", s.Screen);
                Assert.True(Guide.IsTrialMode);
            }
        }

        [Fact]
        public void CreditsAndHelpReturnToTheMenu()
        {
            using (Session s = new Session())
            {
                // Two downs reach Credits; after returning the cursor stays there, so one down
                // reaches Help.
                s.Menu().Press("down", "down", "A");
                Assert.Contains("Programming: Alex Doe, Sam Roe", s.Screen);
                s.Press("A");
                Assert.Contains("New Decorated Tree", s.Screen);
                s.Press("down", "A");
                Assert.Equal("--- screen ---\nPress A button\n", s.Screen.Replace("\r", ""));
                s.Press("A");
                Assert.Contains("New Decorated Tree", s.Screen);
            }
        }

        [Fact]
        public void WeatherSnowsSwingsBranchesInGustsAndBlinksLights()
        {
            using (Session s = new Session())
            {
                // Down, A starts a decorated tree, which has at least one blinking light and snow
                // particles falling.
                s.Menu().Press("down", "A");
                Assert.True(Session.Field<int>(s.Get<SnowParticleSystem>("snow"), "firstFreeParticle") > 0);
                TheTree.GlassBall blink = s.Tree.Branches.SelectMany(b => b.lights).First(l => l.type == TheTree.DecorationType.LIGHT_BLINK);
                // Two readings taken 1.05 seconds apart differ, so the light changes state in that
                // span.
                s.Wait(1.05);
                bool on = blink.IsOn;
                s.Wait(1.05);
                Assert.NotEqual(on, blink.IsOn);
                // Up to 1200 ticks are run until the bell of a gust sounds; a wind sound must have
                // played by then, and 0.3 seconds later some branch spring is off rest.
                for (int i = 0; i < 1200 && !s.Output.Contains("(sound: bombbell)"); i++)
                    s.Game.Tick();
                Assert.Matches(@"\(sound: wind[12]\)", s.Output);
                s.Wait(0.3);
                Assert.Contains(s.Tree.Branches, b => Math.Abs(b.spring.X) > 0.01f);
            }
        }

        [Fact]
        public void ExitInTheMenuEndsTheProgram()
        {
            // Console.In is swapped for a script and restored in finally so later tests read the
            // real input again.
            TextReader input = Console.In;
            // Five downs from New Tree reach Exit; if A ends the program, the closing wait of 60
            // never runs and Run returns well under 30 seconds.
            Console.SetIn(new StringReader("wait 4\nStart\ndown\ndown\ndown\ndown\ndown\nA\nwait 60\n"));
            try
            {
                using (Session s = new Session())
                {
                    Stopwatch clock = Stopwatch.StartNew();
                    s.Game.Run();
                    Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30));
                    Assert.Equal(5, Count(s.Output, "(sound: menuchoose)"));
                }
            }
            finally
            {
                Console.SetIn(input);
            }
        }

        [Fact]
        public void AnErrorInAFramePutsItsTraceOnTheScreen()
        {
            using (Session s = new Session())
            {
                // With the silent sound pack no sound is loaded, so the put4 that A plays fails
                // and its message is put on the screen.
                s.NewTree().Get<AudioManager>("soundManager").LoadSoundPack(Config.Sound_Packs.Silence);
                s.Press("A");
                Assert.Contains("Sound 'put4' not found", s.Screen);
            }
        }
    }
}
