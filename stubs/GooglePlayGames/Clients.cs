// Stands in for the Google Play Games plugin's client API (IPlayGamesClient, DummyClient, AndroidClient) and
// its multiplayer types (Invitation, TurnBasedMatch). AndroidClient signs one local player in and keeps the
// achievements unlocked (printed); DummyClient, the editor's client, cannot sign in.
using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi
{
    public interface IPlayGamesClient
    {
        void Authenticate(Action<bool> callback);
        bool IsAuthenticated();
        void SignOut();
        void UnlockAchievement(string achievementId, Action<bool> callback);
    }

    public class DummyClient : IPlayGamesClient
    {
        public void Authenticate(Action<bool> callback)
        {
            if (callback != null)
                callback(false);
        }

        public bool IsAuthenticated()
        {
            return false;
        }

        public void SignOut()
        {
        }

        public void UnlockAchievement(string achievementId, Action<bool> callback)
        {
            if (callback != null)
                callback(false);
        }
    }
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
    public class Invitation
    {
    }

    public class TurnBasedMatch
    {
    }
}

namespace GooglePlayGames.Android
{
    public class AndroidClient : GooglePlayGames.BasicApi.IPlayGamesClient
    {
        // The device's account: kept across clients, cleared by PlayGamesPlatform.Reset().
        public static readonly HashSet<string> UnlockedAchievements = new HashSet<string>();
        static bool signedIn;
        internal static bool failNextLogin;

        /// <summary>
        /// Signs in at once with no account picker and no call to Google Play services; only a
        /// preceding FailNextLogin makes it fail.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            if (failNextLogin)
            {
                failNextLogin = false;
                signedIn = false;
                Console.WriteLine("Play Games: sign-in failed");
            }
            else if (!signedIn)
            {
                signedIn = true;
                Console.WriteLine("Play Games: local player signed in");
            }
            if (callback != null)
                callback(signedIn);
        }

        public bool IsAuthenticated()
        {
            return signedIn;
        }

        public void SignOut()
        {
            signedIn = false;
            Console.WriteLine("Play Games: signed out");
        }

        /// <summary>
        /// Unlocks into the static set only, with no server call; the callback reports the sign-in
        /// state, not whether the achievement was new.
        /// </summary>
        public void UnlockAchievement(string achievementId, Action<bool> callback)
        {
            if (signedIn && UnlockedAchievements.Add(achievementId))
                Console.WriteLine("Play Games: achievement unlocked " + achievementId);
            if (callback != null)
                callback(signedIn);
        }

        internal static void Reset()
        {
            signedIn = false;
            failNextLogin = false;
            UnlockedAchievements.Clear();
        }
    }
}
