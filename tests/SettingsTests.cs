/*
 * Tests drive a running game through scripted `Run` commands ("tap", "frames", "touch", "key") and
 * check both static game state and the scene text that `Show()` prints. Several tests quit or
 * save, call `Restart()` and build a new session at the menu to check what persisted. Saves
 * complete asynchronously, so each restart waits first, through `WaitForQuit` or
 * `ObjectivesTests.WaitForSavedPrefs`. The `game` variable is reassigned on every restart, so each
 * `finally` disposes the latest session.
 */
using System;
using System.Globalization;
using System.IO;
using Xunit;

public class SettingsTests
{
    /// <summary>
    /// Hierarchy path of the settings group as `Show()` prints it; assertions on settings controls
    /// prefix their names with it.
    /// </summary>
    const string Panel = "[]UI Camera/Panel Manager/Settings/Group/";

    /// <summary>Drags a slider's knob with touch 0 from one screen x to another (the y is the slider's, as `show` prints it).</summary>
    static void Drag(GameSession game, int fromX, int toX, int y)
    {
        // The drag begins at fromX, moves once to the midpoint and ends at toX, with a frame
        // between steps and two after the release; for example, Drag(560, 424) passes through 492.
        // Invariant culture keeps the command text independent of the machine's culture.
        game.Run(string.Format(CultureInfo.InvariantCulture, "touch began {0} {1}", fromX, y), "frames 1",
                 string.Format(CultureInfo.InvariantCulture, "touch moved {0} {1}", (fromX + toX) / 2, y), "frames 1",
                 string.Format(CultureInfo.InvariantCulture, "touch ended {0} {1}", toX, y), "frames 2");
    }

    /// <summary>
    /// The quit is not immediate after "Yes" (see the quit-dialog test below), so `WaitForQuit`
    /// comes before the check of the engine's quit flag.
    /// </summary>
    static void Quit(GameSession game)
    {
        game.Run("tap Exit Button", "frames 30", "tap Button Yes");
        game.WaitForQuit();
        Assert.True(UnityEngine.EngineLoop.QuitRequested);
    }

    [Fact]
    public void LanguageVolumeAndStatsComeBackAfterQuittingThroughTheDialog()
    {
        GameSession game = GameSession.AtMenu();
        try
        {
            // From the starting language, one tap of the language control selects TR, the first
            // entry of the cycle tested below.
            game.Run("tap Settings Button", "frames 60", "tap Language Control", "frames 5");
            Assert.Contains("Music Slider: slider 1.00, screen 280 504 to 568 504", game.Show());
            // The music slider spans x 280 to 568 (288 px), so releasing at 424 gives (424 - 280)
            // / 288 = 0.5.
            Drag(game, 560, 424, 504);
            Assert.Equal(0.5f, GalvoTix.Audio.MusicVolume, 2);
            game.Run("tap Button Back", "frames 60");
            // High score and distance are set directly, just before quitting, to check that the
            // quit dialog's "Yes" saves them.
            GalvoTix.Score.HighScore = 1234.6f;
            GalvoTix.Score.HighDistance = 415.6f;
            Quit(game);

            game = GameSession.AtMenu(game.Restart());
            Assert.Equal(LanguageManager.Languages.TR, GalvoTix.Language.CurrentLanguage);
            Assert.Equal(0.5f, GalvoTix.Audio.MusicVolume, 2);
            game.Run("tap Settings Button", "frames 60");
            string settings = game.Show();
            Assert.Contains(Panel + "Title: Ayarlar", settings);
            Assert.Contains("Music Slider: slider 0.50", settings);
            game.Run("tap Button Back", "frames 60", "tap Stats Button", "frames 60");
            string stats = game.Show();
            Assert.Contains("Mover/hiScore/Title/control_text: En Yüksek Skor", stats);
            // With the default N0 format, 1234.6 would round to 1,235; the expected 1,234 shows
            // the value is truncated.
            Assert.Contains("Mover/hiScore/control_text: " + 1234f.ToString("N0"), stats);   // stored as int: the fraction is dropped
            // 415.6 shows as 415, so the distance is truncated as well.
            Assert.Contains("Mover/hiDistance/control_text: 415", stats);
        }
        finally
        {
            game.Dispose();
        }
    }

    /// <summary>
    /// Changes values in each of the five save scopes and saves each scope on its own, then checks
    /// every value after a restart.
    /// </summary>
    [Fact]
    public void EachSaveScopeComesBackOnTheNextStart()
    {
        GameSession game = GameSession.AtMenu();
        try
        {
            GalvoTix.Audio.SFXVolume = 0.25f;
            GalvoTix.Input.Sensivity = 0.025f;
            GalvoTix.Language.CurrentLanguage = LanguageManager.Languages.DE;
            GalvoTix.Tutorial.IsEnabled = false;
            GalvoTix.AdManager.isAdsEnabled = false;
            GalvoTix.CameraManager.CameraMode = CameraManager.GameCameraMode.Smart;
            GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Settings);

            GalvoTix.Score.DepositResources(777);
            GalvoTix.Score.GlobalDistance = 5000.5f;
            GalvoTix.Combo.GlobalHighestComboLevel = 12;
            GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Score);

            GalvoTix.Shop.leveledItems["magnet"].Level = 2;
            GalvoTix.Shop.customizationItems["cometPanStarrs"].isBought = true;
            GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Shop);

            GalvoTix.Objectives.MoonsCollected = 7;
            GalvoTix.Objectives.Secrets["youFoundIt"][0].isCompleted = true;
            GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Objectives);

            GalvoTix.Social.isAppRated = true;
            GalvoTix.SaveLoad.Save(SaveLoadManager.Scope.Social);
            // The prefs are written after these frames; the restart must wait for them, or the new
            // session loads old data.
            game.Frames(5);
            ObjectivesTests.WaitForSavedPrefs(game);

            game = GameSession.AtMenu(game.Restart());
            Assert.Equal(0.25f, GalvoTix.Audio.SFXVolume, 3);
            Assert.Equal(0.025f, GalvoTix.Input.Sensivity);
            Assert.Equal(LanguageManager.Languages.DE, GalvoTix.Language.CurrentLanguage);
            Assert.False(GalvoTix.Tutorial.IsEnabled);
            Assert.False(GalvoTix.AdManager.isAdsEnabled);
            Assert.Equal(CameraManager.GameCameraMode.Smart, GalvoTix.CameraManager.CameraMode);

            Assert.Equal(777, GalvoTix.Score.AvaibleTotalResourcesActual);
            Assert.Equal(5000.5f, GalvoTix.Score.GlobalDistance, 2);
            Assert.Equal(12, GalvoTix.Combo.GlobalHighestComboLevel);

            Assert.Equal(2, GalvoTix.Shop.leveledItems["magnet"].Level);
            Assert.True(GalvoTix.Shop.customizationItems["cometPanStarrs"].isBought);
            // An item that was never bought must stay unbought, so the load restores item flags
            // individually rather than setting them all.
            Assert.False(GalvoTix.Shop.customizationItems["cometSteamPunk"].isBought);

            Assert.Equal(7, GalvoTix.Objectives.MoonsCollected);
            Assert.True(GalvoTix.Objectives.IsObjectiveCompleted("youFoundIt", 0, ObjectivesManager.ObjectiveType.Secret));

            Assert.True(GalvoTix.Social.isAppRated);
        }
        finally
        {
            game.Dispose();
        }
    }

    [Fact]
    public void TheDayStreakGrowsAfterAStartOnTheNextDayAndRestartsOtherwise()
    {
        GameSession game = GameSession.AtMenu();
        try
        {
            // The prefs are written directly: a one-day streak whose last run was yesterday, dated
            // in the current culture's long date format ("D").
            SecurePlayerPrefs.SetInt("sequentDays", 1);
            SecurePlayerPrefs.SetString("lastRun", DateTime.Now.AddDays(-1).ToString("D"));
            ObjectivesTests.WaitForSavedPrefs(game);

            game = GameSession.AtMenu(game.Restart());
            // A start on the day after the last run raises the streak from 1 to 2 and completes
            // objective "repeat" at index 0.
            Assert.Equal(2, GalvoTix.Objectives.SequentDays);
            Assert.True(GalvoTix.Objectives.IsObjectiveCompleted("repeat", 0));
            ObjectivesTests.WaitForSavedPrefs(game);

            // Started again the same day: the streak stays.
            game = GameSession.AtMenu(game.Restart());
            Assert.Equal(2, GalvoTix.Objectives.SequentDays);
            Assert.True(GalvoTix.Objectives.IsObjectiveCompleted("repeat", 0));

            // A day missed: the streak starts over, and stays over on a later start that day.
            SecurePlayerPrefs.SetString("lastRun", DateTime.Now.AddDays(-3).ToString("D"));
            ObjectivesTests.WaitForSavedPrefs(game);
            game = GameSession.AtMenu(game.Restart());
            Assert.Equal(0, GalvoTix.Objectives.SequentDays);
            ObjectivesTests.WaitForSavedPrefs(game);
            game = GameSession.AtMenu(game.Restart());
            Assert.Equal(0, GalvoTix.Objectives.SequentDays);
        }
        finally
        {
            game.Dispose();
        }
    }

    [Fact]
    public void TheLanguageToggleGoesThroughTheSixLanguagesAndEveryTextFollows()
    {
        using (var game = GameSession.AtMenu())
        {
            game.Run("tap Settings Button", "frames 60");
            // Each language's texts come from a JSON file named "languageData-<code>…" in this
            // folder; the first match is parsed with MiniJSON into a dictionary keyed by text id.
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", "Text Assets");
            // The expected order of the toggle; the sixth tap lands on EN.
            string[] order = { "TR", "FR", "IT", "DE", "ES", "EN" };
            foreach (var code in order)
            {
                game.Run("tap Language Control", "frames 5");
                Assert.Equal(code, GalvoTix.Language.CurrentLanguage.ToString());
                var file = (System.Collections.Generic.Dictionary<string, object>)MiniJSON.Json.Deserialize(
                    File.ReadAllText(Directory.GetFiles(dir, "languageData-" + code + "*")[0]));
                string shown = game.Show();
                Assert.Contains(Panel + "Title: " + file["settings"], shown);
                Assert.Contains(Panel + "Audio/Music/Music Text Button/control_text: " + file["music"], shown);
                Assert.Contains(Panel + "Ads/Ads/Ads Control/control_text: " + file["on"], shown);
                // The language control shows the translation of the language code itself, looked
                // up in the current language.
                Assert.Contains(Panel + "Game/Language/Language Control/control_text: " + GalvoTix.Language.GetTranslation(code), shown);
            }

            // Panels opened later read the language again.
            game.Run("tap Language Control", "frames 5", "tap Button Back", "frames 60", "tap Stats Button", "frames 60");
            Assert.Contains("Stats/Group/Title: " + GalvoTix.Language.GetTranslation("stats"), game.Show());
        }
    }

    [Fact]
    public void QuitDialogNoStaysInTheMenuAndYesSavesAndQuits()
    {
        GameSession game = GameSession.AtMenu();
        try
        {
            // Escape in the menu opens the quit dialog, and the game enters the Closing state.
            game.Run("key Escape", "frames 30");
            Assert.Equal(GalvoTix.States.Closing, GalvoTix.instance.CurrentState);
            Assert.Contains("Popup/MessageBox/Box/Desc: " + GalvoTix.Language.GetTranslation("quitGameDesc"), game.Show());
            // A double tap while the dialog is open neither quits nor wipes the save.
            game.Run("touch began 640 600", "frames 1", "touch ended 640 600", "frames 1", "touch began 640 600", "frames 1", "touch ended 640 600", "frames 30");
            Assert.False(UnityEngine.EngineLoop.QuitRequested);
            game.Run("tap Button No", "frames 30");
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);
            Assert.False(UnityEngine.EngineLoop.QuitRequested);
            // After "No", the menu must still work: Play and then Back return to MainMenu.
            game.Run("tap Play Button", "frames 60", "tap Back Icon", "frames 60");
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);

            GalvoTix.Score.DepositResources(321);
            game.Run("tap Exit Button", "frames 30", "tap Button Yes");
            // Right after "Yes" the quit has not been requested yet; it follows only once
            // `WaitForQuit` has run.
            Assert.False(UnityEngine.EngineLoop.QuitRequested);
            game.WaitForQuit();
            Assert.True(UnityEngine.EngineLoop.QuitRequested);

            game = GameSession.AtMenu(game.Restart());
            // The 321 resources deposited before "Yes" come back, so confirming the quit saved
            // them.
            Assert.Equal(321, GalvoTix.Score.AvaibleTotalResourcesActual);
        }
        finally
        {
            game.Dispose();
        }
    }

    [Fact]
    public void SensitivitySnapsToThePresetOfTheBandTheKnobIsLeftIn()
    {
        using (var game = GameSession.AtMenu())
        {
            game.Run("tap Settings Button", "frames 60");
            // The sensitivity slider spans x 856 to 1144 (288 px) and starts at 0.51.
            Assert.Contains("Sensivity Slider: slider 0.51, screen 856 504 to 1144 504", game.Show());

            // Released at 1080: (1080 - 856) / 288 ≈ 0.78, which gives sensitivity 0.025 and a
            // minimum drag speed of 12; the knob then moves to that preset's position, 0.94.
            Drag(game, 1000, 1080, 504);   // 0.78: the right band
            Assert.Equal(0.025f, GalvoTix.Input.Sensivity);
            Assert.Equal(12f, GalvoTix.Input.MinDragSpeed);
            game.Frames(60);
            Assert.Contains("Sensivity Slider: slider 0.94", game.Show());

            // Released at 900: (900 - 856) / 288 ≈ 0.15, which gives sensitivity 0.125, and the
            // knob moves to 0.06.
            Drag(game, 1120, 900, 504);    // 0.15: the left band
            Assert.Equal(0.125f, GalvoTix.Input.Sensivity);
            game.Frames(60);
            Assert.Contains("Sensivity Slider: slider 0.06", game.Show());
        }
    }

    [Fact]
    public void TurningAdsOffAsksFirstAndTheAnswerDecides()
    {
        using (var game = GameSession.AtMenu())
        {
            // Tapping the ads control while ads are on opens a confirmation dialog instead of
            // switching them off.
            game.Run("tap Settings Button", "frames 60", "tap Ads Control", "frames 20");
            Assert.Contains("Popup/MessageBox/Box/Button Yes/control_text: :(", game.Show());
            game.Run("tap Button No", "frames 20");
            Assert.True(GalvoTix.AdManager.isAdsEnabled);
            Assert.Contains(Panel + "Ads/Ads/Ads Control/control_text: On", game.Show());

            game.Run("tap Ads Control", "frames 20", "tap Button Yes", "frames 20");
            Assert.False(GalvoTix.AdManager.isAdsEnabled);
            Assert.Contains("Flurry event: Ads_Disable_YES", game.Log);
            Assert.Contains(Panel + "Ads/Ads/Ads Control/control_text: Off", game.Show());

            // Turning ads back on needs no confirmation; one tap is enough.
            game.Run("tap Ads Control", "frames 5");
            Assert.True(GalvoTix.AdManager.isAdsEnabled);
        }
    }
}
