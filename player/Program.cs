// Stands in for the Unity player: loads scene 0, builds the main scene on LoadLevel(1) and runs frames from typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class PlayerHost
{
    /// <summary>Resets the engine and loads scene 0, whose LoadMainScene loads the main scene (level 1).</summary>
    public static void Start(string dataDir)
    {
        // Resetting first and setting persistentDataPath before the loader object exists means
        // every component created for scene 0 starts in an empty world and reads dataDir as its
        // data path.
        EngineLoop.Reset();
        Application.persistentDataPath = dataDir;
        // Only level 1 builds anything; a request for any other level index leaves the world
        // unchanged.
        EngineLoop.LevelLoader = level =>
        {
            if (level == 1)
                SceneWorld.Build();
        };
        // Adding LoadMainScene is what starts scene 0; it comes after LevelLoader is assigned, so
        // the level 1 request finds the builder in place.
        new GameObject("LoadMainScene").AddComponent<LoadMainScene>();
    }

    /// <summary>Runs one typed command; prints only errors and what `show` asks for.</summary>
    public static void Execute(string line, TextWriter output)
    {
        // A null separator array splits on any whitespace, and RemoveEmptyEntries collapses runs,
        // so "frames   3" gives two words; a blank line gives none and returns.
        var words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return;
        try
        {
            switch (words[0])
            {
                case "frames":
                    // A missing count throws IndexOutOfRangeException, which the catch below
                    // reports; once a frame requests quit, the remaining frames are skipped.
                    int count = int.Parse(words[1], CultureInfo.InvariantCulture);
                    for (int i = 0; i < count && !EngineLoop.QuitRequested; i++)
                        EngineLoop.Frame();
                    break;
                case "tap":
                    // The name is cut from the trimmed line rather than taken from words, so inner
                    // spaces survive: "tap  Button Yes" gives "Button Yes".
                    Tap(line.Trim().Substring(3).Trim(), output);
                    break;
                case "touch":
                    // Expects "touch PHASE X Y" in screen points; the invariant culture makes
                    // "3.5" parse the same under any locale.
                    Input.SetTouch(ParsePhase(words[1]), new Vector2(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)));
                    break;
                case "key":
                    // The key name is matched case-insensitively, so "space" works; an unknown
                    // name throws ArgumentException and is reported as a bad command.
                    Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                    break;
                case "leave":
                case "return":
                    // "leave" sends true (paused) and "return" sends false to every object.
                    EngineLoop.SendToAll("OnApplicationPause", words[0] == "leave");
                    break;
                case "like":
                    if (Facebook.instance.LikeAskedPage() == null)
                        output.WriteLine("error: the game has asked about no Facebook page yet");
                    break;
                case "show":
                    Show(output);
                    break;
                case "quit":
                    Application.Quit();
                    break;
                default:
                    output.WriteLine("error: unknown command '" + words[0] + "'");
                    break;
            }
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is OverflowException)
        {
            // Only parse and argument errors are turned into messages; any other exception leaves
            // Execute and reaches Main.
            output.WriteLine("error: bad command '" + line.Trim() + "' (" + e.Message + ")");
        }
    }

    /// <summary>
    /// Any word other than the three phases throws ArgumentException, which Execute reports with
    /// this message.
    /// </summary>
    static TouchPhase ParsePhase(string word)
    {
        switch (word)
        {
            case "began": return TouchPhase.Began;
            case "moved": return TouchPhase.Moved;
            case "ended": return TouchPhase.Ended;
        }
        throw new ArgumentException("touch phase must be began, moved or ended");
    }

    /// <summary>Taps the active UI control named NAME, or whose path ends with NAME when it holds '/'.</summary>
    static void Tap(string name, TextWriter output)
    {
        if (name.Length == 0)
        {
            output.WriteLine("error: tap needs a name");
            return;
        }
        // With a '/', both sides get a leading '/' so matching happens at segment boundaries:
        // "Box/Button OK" matches ".../MessageBox/Box/Button OK" but not ".../XBox/Button OK".
        // Without a '/', the whole object name must match exactly.
        var matches = EngineLoop.AllGameObjects
            .Where(go => go.activeInHierarchy && (name.Contains("/") ? ("/" + PathOf(go)).EndsWith("/" + name, StringComparison.Ordinal) : go.name == name))
            .ToList();
        // Only objects carrying an IUIObject component count as controls; several matches are
        // reported with their paths rather than resolved by picking one.
        var controls = matches.Where(go => go.GetComponent(typeof(IUIObject)) != null).ToList();
        if (controls.Count == 0)
        {
            output.WriteLine("error: no active UI control '" + name + "'");
            return;
        }
        if (controls.Count > 1)
        {
            output.WriteLine("error: '" + name + "' names " + controls.Count + " controls: " + string.Join(", ", controls.Select(PathOf)));
            return;
        }
        // The tap is reported as undelivered both when no UIManager exists and when its Tap
        // returns false.
        if (UIManager.instance == null || !UIManager.instance.Tap(controls[0]))
            output.WriteLine("error: tap on '" + PathOf(controls[0]) + "' was not delivered");
    }

    /// <summary>Prints each active, non-hidden text of the UI: object path and text, one a line; then the GUI labels.</summary>
    static void Show(TextWriter output)
    {
        foreach (var go in EngineLoop.AllGameObjects.ToList())
        {
            if (!go.activeInHierarchy)
                continue;
            foreach (var text in go.GetComponents<SpriteText>())
            {
                if (text.IsHidden || string.IsNullOrEmpty(text.Text))
                    continue;
                // Line breaks are escaped so each text stays on one output line, and an alpha
                // below 1 marks the text as dimmed.
                output.WriteLine(PathOf(go) + ": " + text.Text.Replace("\r", "").Replace("\n", "\\n") + (text.Color.a < 1f ? " (dimmed)" : ""));
            }
            var slider = go.GetComponent<UISlider>();
            if (slider != null && !slider.IsHidden)
                ShowSlider(slider, output);
        }
        foreach (var label in GUI.Labels)
            output.WriteLine("GUI: " + label.Replace("\r", "").Replace("\n", "\\n"));
        ShowWorld(output);
    }

    /// <summary>Prints a slider's value and the screen points of its two ends (what `touch` takes to drag it).</summary>
    static void ShowSlider(UISlider slider, TextWriter output)
    {
        var camera = UIManager.instance.uiCameras[0].camera;
        // The two ends lie at plus and minus half the width along the slider's local x axis, so a
        // width of 4 gives local x of -2 and 2. They are mapped to world space and then to screen
        // points through the first UI camera, and printed rounded to whole points.
        Vector3 left = camera.WorldToScreenPoint(slider.transform.TransformPoint(new Vector3(-slider.width / 2f, 0f, 0f)));
        Vector3 right = camera.WorldToScreenPoint(slider.transform.TransformPoint(new Vector3(slider.width / 2f, 0f, 0f)));
        output.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0}: slider {1:0.00}, screen {2:0} {3:0} to {4:0} {5:0}", PathOf(slider.gameObject), slider.Value, left.x, left.y, right.x, right.y));
    }

    /// <summary>Prints the comet and each spawned object: path, tag and screen point (what `touch` takes; off screen
    /// when outside 0..Screen.width, 0..Screen.height, as the perk arrows point).</summary>
    static void ShowWorld(TextWriter output)
    {
        var camera = Camera.main;
        var spawned = GameObject.Find("[]SpawnedObjects");
        // Prints nothing unless a main camera, the spawned-object container and an active comet
        // all exist.
        if (camera == null || spawned == null || OuterComet.gameObjectInstance == null || !OuterComet.gameObjectInstance.activeInHierarchy)
            return;
        var seen = new List<GameObject> { OuterComet.gameObjectInstance };
        foreach (Transform child in spawned.transform)
            seen.Add(child.gameObject);
        // The tutorial takes its planets from the pool without the spawner, so they sit outside []SpawnedObjects.
        seen.AddRange(EngineLoop.AllGameObjects.Where(g => g.activeInHierarchy && g.GetComponent<Planet>() != null && !seen.Contains(g)).ToList());
        foreach (var go in seen)
        {
            Vector3 point = camera.WorldToScreenPoint(go.transform.position);
            // Inactive children of the container are skipped.
            if (!go.activeInHierarchy)
                continue;
            output.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} ({1}): screen {2:0} {3:0}", PathOf(go), go.tag, point.x, point.y));
        }
    }

    /// <summary>
    /// Names are gathered from the object up to its root and then reversed, for example "[]UI
    /// Camera/Popup/MessageBox".
    /// </summary>
    static string PathOf(GameObject go)
    {
        var names = new List<string>();
        for (var t = go.transform; t != null; t = t.parent)
            names.Add(t.name);
        names.Reverse();
        return string.Join("/", names);
    }
}

public static class Program
{
    public static int Main(string[] args)
    {
        // The default data folder sits under local application data; each "--data DIR" overrides
        // it, so the last one wins, and a trailing "--data" with no value is ignored.
        string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GalvoTix");
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length)
                dataDir = args[++i];
        }
        Directory.CreateDirectory(dataDir);

        PlayerHost.Start(dataDir);
        string line;
        // Commands are read until end of input or until a command or frame requests quit.
        while (!EngineLoop.QuitRequested && (line = Console.In.ReadLine()) != null)
            PlayerHost.Execute(line, Console.Out);
        // When input ends without a quit request, Application.Quit is called, so both paths end
        // through it; the exit code is 0 either way.
        if (!EngineLoop.QuitRequested)
            Application.Quit();
        Console.Out.Flush();
        return 0;
    }
}
