// Stand-in for UnityEngine.Application (with SystemLanguage): an Android player with hooks for the console player.
using System;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, Unknown, Hungarian = Hugarian
    }

    public static class Application
    {
        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        /// <summary>Settable (not Unity): the player's --data option; PlayerPrefs live here.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-player-data");
        /// <summary>Settable (not Unity) so a run can pretend another device language.</summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Loads the level at the end of the frame: scene objects go (OnDisable/OnDestroy), then EngineLoop.LevelLoader builds it.</summary>
        public static void LoadLevel(int index) { EngineLoop.RequestLevel(index); }

        /// <summary>Sends OnApplicationQuit to every behaviour, writes PlayerPrefs and sets EngineLoop.QuitRequested.</summary>
        public static void Quit()
        {
            if (EngineLoop.QuitRequested) return;
            EngineLoop.SendToAll("OnApplicationQuit");
            PlayerPrefs.Save();
            EngineLoop.QuitRequested = true;
        }

        public static void OpenURL(string url) { Console.WriteLine("OpenURL: " + url); }

        internal static void Reset()
        {
            systemLanguage = SystemLanguage.English;
            targetFrameRate = -1;
        }
    }
}
