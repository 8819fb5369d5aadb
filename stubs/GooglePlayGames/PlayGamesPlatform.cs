// Stands in for the Google Play Games plugin's PlayGamesPlatform: Unity's Social platform for Play Games, which
// hands sign-in and achievements to the client that the game's PlayGamesClientFactory gives.
// For tests only: FailNextLogin() makes the next sign-in fail; Reset() signs out and forgets unlocked achievements.
using System;
using GooglePlayGames.Android;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public static bool DebugLogEnabled;

        internal readonly IPlayGamesClient client;
        readonly PlayGamesLocalUser user;

        PlayGamesPlatform(IPlayGamesClient client)
        {
            this.client = client;
            user = new PlayGamesLocalUser(this);
        }

        public static PlayGamesPlatform Activate()
        {
            var platform = new PlayGamesPlatform(PlayGamesClientFactory.GetPlatformPlayGamesClient());
            Social.Active = platform;
            return platform;
        }

        public ILocalUser localUser
        {
            get { return user; }
        }

        public void Authenticate(ILocalUser unused, Action<bool> callback)
        {
            client.Authenticate(callback);
        }

        public bool IsAuthenticated()
        {
            return client.IsAuthenticated();
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            // Play Games achievements are all-or-nothing here: full progress unlocks.
            if (progress >= 100.0)
                client.UnlockAchievement(achievementID, callback);
            else if (callback != null)
                callback(false);
        }

        public void SignOut()
        {
            client.SignOut();
        }

        public static void FailNextLogin()
        {
            AndroidClient.failNextLogin = true;
        }

        public static void Reset()
        {
            AndroidClient.Reset();
        }
    }

    // Social.localUser while Play Games is the active platform.
    public class PlayGamesLocalUser : ILocalUser
    {
        readonly PlayGamesPlatform platform;

        internal PlayGamesLocalUser(PlayGamesPlatform platform)
        {
            this.platform = platform;
        }

        public bool authenticated
        {
            get { return platform.IsAuthenticated(); }
        }

        public void Authenticate(Action<bool> callback)
        {
            platform.Authenticate(this, callback);
        }
    }
}
