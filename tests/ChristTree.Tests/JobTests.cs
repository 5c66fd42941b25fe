using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace ChristTree.Tests
{
    // One test a job (../shared/JOBS.md), through GameEngine as the program joins it.
    public class JobTests
    {
        [Fact]
        public void StartShowsLogoThenTitleThenMenuWithTheFirstSong()
        {
            using (Session s = new Session())
            {
                s.Wait(3);
                Assert.Contains("BRIGHTLAKE", s.Screen);
                s.Wait(1);
                Assert.Contains("(Trial)", s.Screen);
                Assert.Contains("Press START", s.Screen);
                s.Press("Start");
                Assert.Contains("New Tree", s.Screen);
                Assert.Contains("(song: Jingle Bells Calm)", s.Output);
            }
        }
    }
}
