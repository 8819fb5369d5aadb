// Stands in for the RevMob Unity SDK (namespace RevMobSDK: full-screen and pop-up ads). There is no ad network:
// the session does not start (Start reports SessionNotStarted) and no ad is shown until a test makes one available. For tests only:
// RevMob.MakeAdAvailable() starts the session (SessionIsStarted on the listener object named in Start) and
// lets the next Show() display one ad (AdDisplayed); Reset() forgets the session and ads.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RevMobSDK
{
    public interface IRevMobListener
    {
        void SessionIsStarted();
        void SessionNotStarted(string message);
        void AdDisplayed(string revMobAdType);
    }

    public class RevMob
    {
        public enum Position { TOP, BOTTOM }

        static string listenerName;
        static bool sessionStarted;
        static int adsToShow;

        public static RevMob Start(Dictionary<string, string> appIds, string gameObjectName)
        {
            listenerName = gameObjectName;
            if (!sessionStarted)
            {
                Console.WriteLine("RevMob: session not started (no ad network)");
                IRevMobListener listener = Listener();
                if (listener != null)
                    listener.SessionNotStarted("no ad network");
            }
            return new RevMob();
        }

        public RevMobFullscreen CreateFullscreen(string placementId) { return new RevMobFullscreen(); }
        public RevMobPopup CreatePopup(string placementId) { return new RevMobPopup(); }
        public RevMobLink CreateAdLink(string placementId) { return new RevMobLink(); }
        public RevMobBanner CreateBanner(Position position, int x, int y, int w, int h) { return new RevMobBanner(); }

        public static void MakeAdAvailable()
        {
            adsToShow++;
            if (!sessionStarted)
            {
                sessionStarted = true;
                IRevMobListener listener = Listener();
                if (listener != null)
                    listener.SessionIsStarted();
            }
        }

        public static void Reset()
        {
            listenerName = null;
            sessionStarted = false;
            adsToShow = 0;
        }

        internal static void Show(RevMobAd ad, string type)
        {
            if (ad.released || adsToShow == 0)
                return;
            adsToShow--;
            Console.WriteLine("RevMob: showing " + type + " ad");
            IRevMobListener listener = Listener();
            if (listener != null)
                listener.AdDisplayed(type);
        }

        static IRevMobListener Listener()
        {
            GameObject go = listenerName == null ? null : GameObject.Find(listenerName);
            if (go == null)
                return null;
            foreach (MonoBehaviour behaviour in go.GetComponents<MonoBehaviour>())
                if (behaviour is IRevMobListener)
                    return (IRevMobListener)behaviour;
            return null;
        }
    }

    public class RevMobAd
    {
        internal bool released;
        public void Release() { released = true; }
    }

    public class RevMobFullscreen : RevMobAd
    {
        public void Show() { RevMob.Show(this, "Fullscreen"); }
    }

    public class RevMobPopup : RevMobAd
    {
        public void Show() { RevMob.Show(this, "Popup"); }
    }

    public class RevMobLink : RevMobAd { }

    public class RevMobBanner : RevMobAd { }
}
