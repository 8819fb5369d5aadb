using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the player (the scene the program itself builds) on a fresh data folder, with the service
/// stand-ins reset, and runs the player's typed commands. Everything the game prints is captured.
/// </summary>
public sealed class GameSession : IDisposable
{
    public readonly string DataDir;
    readonly StringWriter _log = new StringWriter();
    readonly TextWriter _console = Console.Out;

    public GameSession(string dataDir = null)
    {
        DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        Console.SetOut(_log);
        AdColony.Reset();
        ApplifierImpactMobile.Reset();
        RevMobSDK.RevMob.Reset();
        OnePF.OpenIAB.Reset();
        FacebookAndroid.Reset();
        TwitterAndroid.Reset();
        GooglePlayGames.PlayGamesPlatform.Reset();
        FlurryAgent.Events.Clear();
        PlayerHost.Start(DataDir);
    }

    /// <summary>Everything printed so far (Debug.Log, stand-in prints, command errors, show).</summary>
    public string Log { get { return _log.ToString(); } }

    /// <summary>Runs typed commands, one a line; returns what they printed.</summary>
    public string Run(params string[] commands)
    {
        var output = new StringWriter();
        foreach (var command in commands)
            PlayerHost.Execute(command, output);
        _log.Write(output.ToString());
        return output.ToString();
    }

    public string Show() { return Run("show"); }

    public void Frames(int count) { Run("frames " + count); }

    /// <summary>Runs frames until the game quits (the quit dialog's Yes waits for its save to be stored).</summary>
    public void WaitForQuit()
    {
        for (int i = 0; i < 2000 && !EngineLoop.QuitRequested; i++)
            EngineLoop.Frame();
    }

    /// <summary>Runs frames until the queued SecurePlayerPrefs writes (ThreadManager jobs) are stored.</summary>
    public void WaitForSaves()
    {
        for (int i = 0; i < 2000 && GalvoTix.ThreadManager.IsAnyThreadRunning(); i++)
            EngineLoop.Frame();
    }

    /// <summary>Quits (PlayerPrefs written) and starts the player again on the same data folder.</summary>
    public GameSession Restart()
    {
        if (!EngineLoop.QuitRequested)
            WaitForSaves();
        Application.Quit();
        Console.SetOut(_console);
        return new GameSession(DataDir);
    }

    public void Dispose()
    {
        if (!EngineLoop.QuitRequested)
            Application.Quit();
        Console.SetOut(_console);
    }
}
