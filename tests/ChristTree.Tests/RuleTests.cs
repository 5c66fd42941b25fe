/*
 * Checks the rules the jobs rest on: tree layout and neighbours, hanging weight, saving and
 * loading, the properties panel of PlayerUI, branch springs, album playback, trial expiry, camera
 * limits and colour lookup. Most tests take a Session run for 0.02 seconds so the tree and players
 * exist, then call those objects directly; some go through pad presses instead. Spots picks a
 * branch's glass balls or lights, AddedMass reads a spring's extra weight, and Describe flattens
 * every spot to one string so two trees compare with a single Equal. Spring tests need no session
 * and step it with a fixed 1/60 second frame.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace ChristTree.Tests
{
    // The rules and error paths the jobs rest on, related cases grouped.
    public class RuleTests
    {
        static TheTree.GlassBall[] Spots(TheTree.Branch b, bool lights)
        {
            return lights ? b.lights : b.glassBalls;
        }

        static float AddedMass(TheTree.Branch b)
        {
            return Session.Field<float>(b.spring, "additionalMass");
        }

        static string Describe(TheTree tree)
        {
            // Spots are listed branch by branch, glass balls before lights, and Scale is formatted
            // with "R" so a loaded float must match exactly.
            return string.Join(";", tree.Branches.SelectMany(b => b.glassBalls.Concat(b.lights)).Select(g =>
                g.IsHanging + " " + g.type + " " + g.BallColor.R + "," + g.BallColor.G + "," + g.BallColor.B + "," + g.BallColor.A + " " + g.Scale.ToString("R")));
        }

        // TheTree

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NewTreeHas44BranchesOfThreeSpotsAndThreeLightsBareOrAllHung(bool decorated)
        {
            // Both cases go through generateNewTree, bare or decorated.
            using (Session s = new Session().Wait(0.02))
            {
                TheTree tree = s.Tree;
                tree.generateNewTree(decorated);
                Assert.Equal(44, tree.Branches.Length);
                foreach (TheTree.Branch b in tree.Branches)
                {
                    Assert.Equal(3, b.glassBalls.Length);
                    Assert.Equal(3, b.lights.Length);
                    foreach (TheTree.GlassBall g in b.glassBalls.Concat(b.lights))
                    {
                        Assert.Equal(decorated, g.IsHanging);
                        Assert.Same(b, g.Parent);
                        // Light types are the enum values from LIGHT upward, so isLight must agree
                        // with that comparison.
                        Assert.Equal(g.isLight, g.type >= TheTree.DecorationType.LIGHT);
                    }
                    Assert.DoesNotContain(b.glassBalls, g => g.isLight);
                    Assert.All(b.lights, g => Assert.True(g.isLight));
                }
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SpotNeighboursWrapAroundEachLevelAndClimbToTheNearestSpot(bool lights)
        {
            using (Session s = new Session().Wait(0.02))
            {
                TheTree.Branch[] branches = s.Tree.Branches;
                // Each level is four branches of three spots, twelve around; (k + 12) % 12 wraps
                // k, so for level 2 and k = -1 it gives 11, branch 2 * 4 + 3 = 11 and spot 2.
                Func<int, int, TheTree.GlassBall> at = (level, k) => Spots(branches[level * 4 + (k + 12) % 12 / 3], lights)[(k + 12) % 12 % 3];
                // Picks, by world distance, the spot of the given level closest to the given spot.
                Func<int, TheTree.GlassBall, TheTree.GlassBall> nearest = (level, spot) => Enumerable.Range(0, 12).Select(k => at(level, k))
                    .OrderBy(g => Vector3.Distance(g.WorldPosition, spot.WorldPosition)).First();
                // 44 branches make 11 levels; level 10 has no spot above and level 0 none below.
                for (int level = 0; level < 11; level++)
                    for (int k = 0; k < 12; k++)
                    {
                        TheTree.GlassBall spot = at(level, k);
                        Assert.Same(at(level, k + 1), spot.nextSpotRight);
                        Assert.Same(at(level, k - 1), spot.nextSpotLeft);
                        Assert.Same(level == 10 ? null : nearest(level + 1, spot), spot.nextSpotUp);
                        Assert.Same(level == 0 ? null : nearest(level - 1, spot), spot.nextSpotDown);
                    }
            }
        }

        [Fact]
        public void HangingSetsTheSpotAndMakesTheBranchHeavier()
        {
            using (Session s = new Session().Wait(0.02))
            {
                TheTree tree = s.Tree;
                tree.generateNewTree(false);
                TheTree.Branch branch = tree.Branches[21];
                float mass = AddedMass(branch);
                // The two hangs add 0.01 and 0.005, so the branch gains 0.015.
                tree.AddGlassBall(branch.glassBalls[1], 0.01f, Color.Red, 1.2f, TheTree.DecorationType.STAR);
                tree.AddLight(branch.lights[2], 0.005f, Color.Blue, 0.5f, TheTree.DecorationType.LIGHT);

                TheTree.GlassBall ball = branch.glassBalls[1], light = branch.lights[2];
                Assert.Equal(new { IsHanging = true, isLight = false, BallColor = Color.Red, Scale = 1.2f, type = TheTree.DecorationType.STAR },
                    new { ball.IsHanging, ball.isLight, ball.BallColor, ball.Scale, ball.type });
                Assert.Equal(new { IsHanging = true, isLight = true, BallColor = Color.Blue, Scale = 0.5f, IsOn = true },
                    new { light.IsHanging, light.isLight, light.BallColor, light.Scale, light.IsOn });
                Assert.Equal(0.015f, AddedMass(branch) - mass, 5);

                // a replaced decoration or light takes its weight off the branch
                tree.AddGlassBall(ball, 0.02f, Color.Red, 1.2f, TheTree.DecorationType.BALL);
                tree.AddLight(light, 0.03f, Color.Blue, 0.5f, TheTree.DecorationType.LIGHT);
                Assert.Equal(0.05f, AddedMass(branch) - mass, 5);
                Assert.Equal(0f, Session.Field<float>(ball.spring, "additionalMass"));
                Assert.Equal(0f, Session.Field<float>(light.spring, "additionalMass"));
            }
        }

        [Fact]
        public void SaveThenLoadGivesBackTheSameTreeAndAShortStreamThrows()
        {
            using (Session s = new Session().Wait(0.02))
            {
                TheTree tree = s.Tree;
                tree.generateNewTree(false);
                tree.AddGlassBall(tree.Branches[3].glassBalls[0], 0.01f, Color.Orange, 1.7f, TheTree.DecorationType.BALL_HOLE);
                tree.AddLight(tree.Branches[40].lights[2], 0.005f, Color.Yellow, 0.3f, TheTree.DecorationType.LIGHT_FLIP_FLOP);
                string saved = Describe(tree);
                MemoryStream stream = new MemoryStream();
                // The bytes are kept so the same data can be loaded whole and then cut to half.
                tree.Save(stream);
                byte[] data = stream.ToArray();

                // A decorated tree replaces the saved one, so the load has to change every spot
                // back.
                tree.generateNewTree(true);
                Assert.NotEqual(saved, Describe(tree));
                tree.Load(new MemoryStream(data));
                Assert.Equal(saved, Describe(tree));

                // Half the saved bytes end the stream early and Load throws EndOfStreamException.
                Assert.Throws<EndOfStreamException>(() => tree.Load(new MemoryStream(data, 0, data.Length / 2)));
            }
        }

        [Fact]
        public void LoadWithNoSaveSaysNotFoundAndAShortSaveFails()
        {
            using (Session s = new Session().Wait(0.02))
            {
                Guide.MarkPurchased();
                // With a purchase marked, down, down, A is Load, which finds no save file yet.
                s.Menu().Press("down", "down", "A");
                Assert.Contains("File with save for player  not found.", s.Screen);
                // A ten-byte file under the save path makes the next load attempt fail.
                File.WriteAllBytes(Path.Combine(s.Folder, "SavedGames", "ChristTree", "tree.xml"), new byte[10]);
                s.Press("A", "A");
                Assert.Contains("Load failed!", s.Screen);
            }
        }

        // PlayerUI, on player one's cursor

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AOnABareSpotHangsARandomDecorationOfItsKind(bool lights)
        {
            using (Session s = new Session().Wait(0.02))
            {
                TheTree tree = s.Tree;
                tree.generateNewTree(false);
                PlayerUI ui = s.Player(0);
                ui.setHotspot(Spots(tree.Branches[7], lights)[1]);
                // A on a bare spot returns HANG_OBJECT and keeps the panel hidden.
                ui.PressAButton();
                Assert.Equal(PlayerUI.UI_ACTIONS.HANG_OBJECT, ui.getAction());
                Assert.False(ui.IsVisible);
                // The random type is 0 to 4 for decorations and 5 to 7 for lights.
                Assert.InRange((int)ui.DecorationType, lights ? 5 : 0, lights ? 7 : 4);
            }
        }

        [Theory]
        [InlineData(TheTree.DecorationType.DIAMOND)]
        [InlineData(TheTree.DecorationType.STAR)]
        [InlineData(TheTree.DecorationType.LIGHT)]
        [InlineData(TheTree.DecorationType.LIGHT_BLINK)]
        [InlineData(TheTree.DecorationType.LIGHT_FLIP_FLOP)]
        public void BAfterChangesInPropertiesCancelsBackToTheDecorationAsItWas(TheTree.DecorationType type)
        {
            using (Session s = new Session().Wait(0.02))
            {
                TheTree tree = s.Tree;
                bool light = type >= TheTree.DecorationType.LIGHT;
                TheTree.GlassBall spot = Spots(tree.Branches[9], light)[0];
                // The spot's type is set to the case under test, and A opens its panel.
                spot.type = type;
                PlayerUI ui = s.Player(0);
                ui.setHotspot(spot);
                ui.PressAButton();
                Assert.True(ui.IsVisible);
                // IsOn is read only for lights; for glass balls the && stops before it.
                var before = new { spot.type, spot.BallColor, spot.Scale, IsOn = light && spot.IsOn };
                ui.PressYButton();
                ui.PressRBButton();
                // Y and RB together must change at least one of type, colour, scale or on state.
                Assert.NotEqual(before, new { spot.type, spot.BallColor, spot.Scale, IsOn = light && spot.IsOn });

                // B returns CANCEL and puts back every captured value.
                ui.PressBButton();
                Assert.Equal(PlayerUI.UI_ACTIONS.CANCEL, ui.getAction());
                Assert.Equal(before, new { spot.type, spot.BallColor, spot.Scale, IsOn = light && spot.IsOn });
            }
        }

        [Fact]
        public void AOnAHungSpotOpensPropertiesWhereYAndTheShouldersChangeItAndAAccepts()
        {
            using (Session s = new Session().Wait(0.02))
            {
                TheTree tree = s.Tree;
                ColorMatch colors = new ColorMatch();
                TheTree.GlassBall spot = tree.Branches[12].glassBalls[2];
                tree.AddGlassBall(spot, 0.01f, Color.Red, 1.2f, TheTree.DecorationType.BALL);
                PlayerUI ui = s.Player(0);
                ui.setHotspot(spot);
                ui.PressAButton();
                Assert.True(ui.IsVisible);
                Assert.Equal(PlayerUI.UI_ACTIONS.NONE, ui.getAction());

                // Y moves a BALL on to DIAMOND.
                ui.PressYButton();
                Assert.Equal(TheTree.DecorationType.DIAMOND, spot.type);
                ui.PressRBButton();
                // RB raises the colour index and LB lowers it by one; right > 0 shows RB did not
                // stay on the first colour.
                int right = colors.getIndex(spot.BallColor);
                ui.PressLBButton();
                Assert.True(right > 0 && colors.getIndex(spot.BallColor) == right - 1);
                Color accepted = spot.BallColor;
                // A accepts the changes and closes the panel.
                ui.PressAButton();
                Assert.False(ui.IsVisible);

                // accepted: what a later cancel goes back to
                ui.PressAButton();
                ui.PressYButton();
                ui.PressBButton();
                Assert.Equal(TheTree.DecorationType.DIAMOND, spot.type);
                Assert.Equal(accepted, spot.BallColor);
            }
        }

        [Fact]
        public void PadAHangsOnABareSpotAndBInItsUntouchedPropertiesTakesItOff()
        {
            using (Session s = new Session().NewTree())
            {
                TheTree.GlassBall spot = s.Player(0).getHotSpot();
                float mass = AddedMass(spot.Parent);
                s.Press("A");
                Assert.True(spot.IsHanging);
                Assert.Contains("(sound: put4)", s.Output);
                // Hanging through the pad adds 0.01 to the branch, and taking it off puts the mass
                // back.
                Assert.Equal(0.01f, AddedMass(spot.Parent) - mass, 5);

                s.Press("A", "B");
                Assert.False(spot.IsHanging);
                Assert.Contains("(sound: bottle)", s.Output);
                Assert.Equal(mass, AddedMass(spot.Parent), 5);
            }
        }

        [Fact]
        public void XInPropertiesCopiesTheDecorationAndXOnAnotherSpotHangsTheCopy()
        {
            using (Session s = new Session().Wait(0.02))
            {
                TheTree tree = s.Tree;
                tree.generateNewTree(false);
                TheTree.GlassBall from = tree.Branches[2].glassBalls[0];
                tree.AddGlassBall(from, 0.01f, Color.Silver, 1.9f, TheTree.DecorationType.DIAMOND_TEAR);
                PlayerUI ui = s.Player(0);
                ui.setHotspot(from);
                ui.PressAButton();
                // X inside the panel copies and closes it, with no action.
                ui.PressXButton();
                Assert.Equal(PlayerUI.UI_ACTIONS.NONE, ui.getAction());
                Assert.False(ui.IsVisible);

                // The hot spot is cleared before the cursor is placed on another branch.
                ui.setHotspot(null);
                ui.setHotspot(tree.Branches[30].glassBalls[2]);
                // X on the other spot returns HANG_OBJECT with the copied type, colour and size.
                ui.PressXButton();
                Assert.Equal(PlayerUI.UI_ACTIONS.HANG_OBJECT, ui.getAction());
                Assert.Equal(TheTree.DecorationType.DIAMOND_TEAR, ui.DecorationType);
                Assert.Equal(Color.Silver, ui.DecorationColor);
                Assert.Equal(1.9f, ui.DecorationSize);
            }
        }

        // Spring, with a branch's parameters

        static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60));

        /// <summary>
        /// Builds a spring with the branch's parameters and mass 3, adds the hung weight, and gives
        /// it a 0.1 push, so it starts to swing.
        /// </summary>
        static Spring BranchSpring(float hung)
        {
            Spring spring = new Spring();
            spring.setParameters(1.3f, 1.0f, 0.01f);
            spring.setMass(3.0f);
            spring.addAdditionalMass(hung);
            spring.addForce(0.1f);
            return spring;
        }

        /// <summary>
        /// Counts updates, the first included, until X is no longer above zero.
        /// </summary>
        static int FramesToSwingBack(Spring spring)
        {
            int frames = 1;
            for (spring.Update(Frame); spring.X > 0; frames++)
                spring.Update(Frame);
            return frames;
        }

        [Fact]
        public void AnImpulseSwingsTheSpringBothWaysAndItSettlesBackToRest()
        {
            Spring spring = BranchSpring(0);
            float min = 0, max = 0;
            // Runs 20 seconds of frames; XChange must match the absolute step of X each frame.
            for (int i = 0; i < 60 * 20; i++)
            {
                float x = spring.X;
                spring.Update(Frame);
                Assert.Equal(Math.Abs(spring.X - x), spring.XChange, 6);
                min = Math.Min(min, spring.X);
                max = Math.Max(max, spring.X);
            }
            // The swing passes above 0.05 and below -0.02, then ends within 0.001 of rest.
            Assert.True(max > 0.05f && min < -0.02f);
            Assert.InRange(spring.X, -0.001f, 0.001f);
        }

        [Fact]
        public void AHeavierSpringSwingsMoreSlowly()
        {
            // Three extra units of mass make the swing back take over 1.2 times as many frames.
            Assert.True(FramesToSwingBack(BranchSpring(3)) > FramesToSwingBack(BranchSpring(0)) * 1.2f);
        }

        // AudioManager

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AnAlbumMovesOnToTheNextSongWhenOneEndsAndWrapsAround(bool ownContentFolders)
        {
            using (Session s = new Session().Wait(0.02))
            {
                string folder = s.Game.Content.RootDirectory;
                // One case builds an AudioManager with the content root passed for both folders,
                // the other uses the game's own.
                AudioManager audio = ownContentFolders ? new AudioManager(s.Game, folder, folder) : s.Get<AudioManager>("soundManager");
                audio.LoadAlbum(new[] { "Silent Night", "We Wish You", "Oh Holy Night" }, true);
                // After 9.1 seconds the looping album has played all three songs and started over
                // with Silent Night.
                s.Wait(9.1);
                // a new album loaded while a song plays starts from its first song when that one ends
                audio.LoadAlbum(new[] { "Jingle Bells", "Deck the Halls B" }, false);
                s.Wait(3.1);
                string[] songs = s.Output.Split('\n').Where(l => l.StartsWith("(song: ")).ToArray();
                // The second album, loaded without looping, starts with its first song once Silent
                // Night ends.
                Assert.Equal(new[] { "(song: Silent Night)", "(song: We Wish You)", "(song: Oh Holy Night)", "(song: Silent Night)", "(song: Jingle Bells)" }, songs);
            }
        }

        [Fact]
        public void SongsAndSoundsNotLoadedAreNotFound()
        {
            using (Session s = new Session().Wait(0.02))
            {
                AudioManager audio = s.Get<AudioManager>("soundManager");
                // Unknown names throw ArgumentException with the exact message.
                Assert.Equal("Song 'Carol' not found", Assert.Throws<ArgumentException>(() => audio.PlaySong("Carol")).Message);
                Assert.Equal("Sound 'trumpet' not found", Assert.Throws<ArgumentException>(() => audio.PlaySound("trumpet")).Message);

                // put1 plays before the silent pack is loaded and throws after it.
                audio.PlaySound("put1");
                audio.LoadSoundPack(Config.Sound_Packs.Silence);
                Assert.Throws<ArgumentException>(() => audio.PlaySound("put1"));
            }
        }

        // Through the game: menu, trial, camera

        [Fact]
        public void ADecoratedTreeGivesThirtyTrialSecondsThenXAsksToSignInAndAExits()
        {
            using (Session s = new Session().Menu())
            {
                // Down, A starts a decorated tree with 30 trial seconds; it has not expired 29
                // seconds later but has 3 seconds after that.
                s.Press("down", "A");
                Assert.Contains("Trial time left: 30s", s.Output);
                s.Wait(29);
                Assert.DoesNotContain("Trial Expired!", s.Output);
                s.Wait(3);
                Assert.Contains("Trial Expired!", s.Screen);

                // X signs in one gamer without exiting; only A starts the exit.
                s.Press("X");
                Assert.Single(Gamer.SignedInGamers);
                Assert.False(s.Exiting);
                s.Press("A");
                Assert.True(s.Exiting);
            }
        }

        [Fact]
        public void CameraZoomStopsAt45And130AndTiltAtMinus80And11()
        {
            using (Session s = new Session().NewTree())
            {
                Camera camera = s.Get<Camera>("camera");
                // Each hold runs past its limit, so zoom stops at 130 and 45 and tilt at -80 and
                // 11.
                s.Press("zoom out 2").Wait(2.2);
                Assert.Equal(130, camera.CameraDistance);
                s.Press("zoom in 2").Wait(2.2);
                Assert.Equal(45, camera.CameraDistance);
                s.Press("look up 4").Wait(4.2);
                Assert.Equal(-80, camera.CameraArc);
                s.Press("look down 4").Wait(4.2);
                Assert.Equal(11, camera.CameraArc);
            }
        }

        [Fact]
        public void ColorMatchClampsIndicesAndKnowsNoOtherColours()
        {
            ColorMatch colors = new ColorMatch();
            // Indices are clamped: -1 gives the first colour, Red, and one past the end the last,
            // White; Black is not in the list, so its index is -1.
            Assert.Equal(Color.Red, colors.getColor(-1));
            Assert.Equal(Color.White, colors.getColor(colors.getMaxIndex + 1));
            Assert.Equal(-1, colors.getIndex(Color.Black));
        }
    }
}
