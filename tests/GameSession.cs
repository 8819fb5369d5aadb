using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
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
        {
            int count;
            var words = command.Split(' ');
            if (words.Length == 2 && words[0] == "frames" && int.TryParse(words[1], out count))
            {
                for (int i = 0; i < count && !EngineLoop.QuitRequested; i++)
                    Frame();
                continue;
            }
            PlayerHost.Execute(command, output);
        }
        _log.Write(output.ToString());
        return output.ToString();
    }

    public string Show() { return Run("show"); }

    /// <summary>A new player on a fresh data folder (or the given, just started session) run past the splash to the main menu.</summary>
    public static GameSession AtMenu(GameSession game = null)
    {
        game = game ?? new GameSession();
        game.Frames(600);
        Xunit.Assert.Equal(GalvoTix.States.MainMenu, GalvoTix.instance.CurrentState);
        return game;
    }

    /// <summary>Typed from the main menu: the first-run tutorial off in Settings, Play, Play Icon, then some frames of the run.</summary>
    public void StartRun(int frames = 30)
    {
        Run("tap Settings Button", "frames 60", "tap Tutorial Control", "frames 30", "tap Button Back", "frames 60",
            "tap Play Button", "frames 60", "tap Play Icon", "frames " + frames);
        Xunit.Assert.Equal(GalvoTix.States.Playing, GalvoTix.instance.CurrentState);
    }

    /// <summary>Runs frames, step at a time, until the condition holds (at most max frames); whether it holds.</summary>
    public bool FramesUntil(Func<bool> condition, int max, int step = 1)
    {
        for (int i = 0; i < max && !condition(); i += step)
            Frames(step);
        return condition();
    }

    /// <summary>Runs frames, one at a time, until the game is in the state (at most max frames); whether it is.</summary>
    public bool FramesUntil(GalvoTix.States state, int max)
    {
        return FramesUntil(() => GalvoTix.instance.CurrentState == state, max);
    }

    public void Frames(int count) { Run("frames " + count); }

    /// <summary>Runs frames until the game quits (the quit dialog's Yes waits for its save to be stored).</summary>
    public void WaitForQuit()
    {
        for (int i = 0; i < 2000 && !EngineLoop.QuitRequested; i++)
            Frame();
    }

    /// <summary>Runs frames until the queued SecurePlayerPrefs writes (ThreadManager jobs) are stored.</summary>
    public void WaitForSaves()
    {
        for (int i = 0; i < 2000 && GalvoTix.ThreadManager.IsAnyThreadRunning(); i++)
            Frame();
    }

    static readonly FieldInfo Jobs = typeof(ThreadManager).GetField("jobs", BindingFlags.NonPublic | BindingFlags.Instance);

    /// <summary>One frame, after which the save jobs queued on ThreadManager's worker threads are let finish, so a
    /// test sees the same frames on a busy machine as on an idle one.</summary>
    static void Frame()
    {
        EngineLoop.Frame();
        var threads = GalvoTix.ThreadManager;
        if (threads == null)
            return;
        var jobs = ((List<ThreadedJob>)Jobs.GetValue(threads)).ToArray();
        SpinWait.SpinUntil(() => jobs.All(job => job == null || job.IsDone), 5000);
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
