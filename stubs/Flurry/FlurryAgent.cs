// Stands in for the game's FlurryAgent analytics class (global, instance API): each event is printed and
// recorded in Events with a copy of its parameters (the caller reuses and clears its dictionary).
// For tests only: Events (read it, Clear() it between cases).
using System;
using System.Collections.Generic;
using System.Linq;

public class FlurryAgent
{
    public static readonly List<KeyValuePair<string, Dictionary<string, string>>> Events = new List<KeyValuePair<string, Dictionary<string, string>>>();

    public void Init()
    {
        onStartSession();
    }

    public void onStartSession()
    {
        Console.WriteLine("Flurry: session started");
    }

    public void onEndSession()
    {
        Console.WriteLine("Flurry: session ended");
    }

    public void setVersionName(string versionName)
    {
        Console.WriteLine("Flurry: version " + versionName);
    }

    public void logEvent(string eventId)
    {
        logEvent(eventId, null, false);
    }

    public void logEvent(string eventId, bool timed)
    {
        logEvent(eventId, null, timed);
    }

    public void logEvent(string eventId, Dictionary<string, string> parameters)
    {
        logEvent(eventId, parameters, false);
    }

    public void logEvent(string eventId, Dictionary<string, string> parameters, bool timed)
    {
        var copy = parameters == null ? new Dictionary<string, string>() : new Dictionary<string, string>(parameters);
        Events.Add(new KeyValuePair<string, Dictionary<string, string>>(eventId, copy));
        Console.WriteLine("Flurry event" + (timed ? " (timed)" : "") + ": " + eventId
            + (copy.Count == 0 ? "" : " {" + string.Join(", ", copy.Select(p => p.Key + "=" + p.Value)) + "}"));
    }

    public void endTimedEvent(string eventId)
    {
        Console.WriteLine("Flurry: end timed event " + eventId);
    }
}
