// Stand-in for XNA 3.1's GamerServices (Xbox LIVE sign-in and the Marketplace), which can't be had
// here. The Marketplace answers unpaid: IsTrialMode is true whatever SimulateTrialMode says, until a
// test's own call to the internal MarkPurchased (visible to the test assembly alone); ShowMarketplace
// buys nothing. Nobody is signed in at the start; ShowSignIn signs in a local (offline) profile on
// player one, its gamertag the user's login name, so IsSignedInToLive is false.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        static bool purchased;

        public static bool SimulateTrialMode { get; set; }

        public static bool IsTrialMode
        {
            get { return !purchased; }
        }

        public static bool IsVisible
        {
            get { return false; }
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers.Count == 0)
                Gamer.signedIn.Add(new SignedInGamer(Environment.UserName, PlayerIndex.One));
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        internal static void MarkPurchased()
        {
            purchased = true;
        }

        // A new game starts unpaid, with nobody signed in.
        internal static void Reset()
        {
            purchased = false;
            Gamer.signedIn.Clear();
        }
    }

    public class SignedInGamerCollection : ReadOnlyCollection<SignedInGamer>
    {
        internal SignedInGamerCollection(IList<SignedInGamer> list)
            : base(list)
        {
        }
    }

    public abstract class Gamer
    {
        internal static readonly List<SignedInGamer> signedIn = new List<SignedInGamer>();

        public string Gamertag { get; protected set; }

        public static SignedInGamerCollection SignedInGamers
        {
            get { return new SignedInGamerCollection(signedIn); }
        }
    }

    public class SignedInGamer : Gamer
    {
        readonly GamerProfile profile = new GamerProfile();

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public bool IsSignedInToLive
        {
            get { return false; }
        }

        public GamerProfile GetProfile()
        {
            return profile;
        }
    }

    public class GamerProfile
    {
        internal GamerProfile()
        {
            GamerPicture = new Texture2D(null, 64, 64);
        }

        public Texture2D GamerPicture { get; private set; }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game)
            : base(game)
        {
        }
    }
}
