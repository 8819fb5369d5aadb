/*
 * Checks that a fresh session reaches the main menu through initial loading with the resource
 * counter shown, and that SecurePlayerPrefs values read back after the queued saves have finished.
 * A value is refused once its "_compare" entry has been overwritten with another key's entry.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void StartPassesSplashAndLoadingToTheMainMenu()
    {
        using (var game = GameSession.AtMenu())
        {
            Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);
            Assert.Contains("InitialLoading", game.Log);
            Assert.Contains("Main Menu/TopCenter/Resource/control_text: ×000000", game.Show());
        }
    }

    [Fact]
    public void SecurePrefsReadBackAfterTheJobsRanAndRefuseATamperedCompare()
    {
        using (var game = GameSession.AtMenu())
        {
            SecurePlayerPrefs.SetInt("testValue", 1234);
            SecurePlayerPrefs.SetString("tampered", "abc");
            game.WaitForSaves();
            Assert.Equal(1234, SecurePlayerPrefs.GetInt("testValue"));
            Assert.Equal("abc", SecurePlayerPrefs.GetString("tampered"));

            // Copying testValue's compare entry over tampered's leaves tampered's stored value
            // unchanged but mismatched with its check, so the read below returns the supplied
            // default instead of "abc".
            UnityEngine.PlayerPrefs.SetString("tampered_compare", UnityEngine.PlayerPrefs.GetString("testValue_compare"));
            Assert.Equal("default", SecurePlayerPrefs.GetString("tampered", "default"));
        }
    }
}
