// Stand-in for the Unity player loop (not a Unity API): object registry, lifecycle (Awake/OnEnable/Start/OnDisable/OnDestroy),
// the frame order, deferred Destroy and level loading.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Real seconds per frame.</summary>
        public static float FrameDuration = 1f / 30f;
        /// <summary>Application.LoadLevel(i) destroys the scene objects (not DontDestroyOnLoad) and calls this to build level i.</summary>
        public static Action<int> LevelLoader;
        /// <summary>Set by Application.Quit, after OnApplicationQuit went to every behaviour.</summary>
        public static bool QuitRequested;

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, double>> s_PendingDestroy = new List<KeyValuePair<Object, double>>();
        static readonly HashSet<Object> s_Destroying = new HashSet<Object>();
        static int s_PendingLevel = -1;
        static bool s_InFrame, s_PastEndOfFrame;
        internal static long s_FixedSteps;

        /// <summary>Live scene objects, active or not (no assets, nothing destroyed).</summary>
        public static IEnumerable<GameObject> AllGameObjects
        {
            get
            {
                foreach (GameObject go in s_GameObjects.ToArray())
                    if (!go.m_Destroyed && !go.IsAsset) yield return go;
            }
        }

        internal static bool BeforeEndOfFrame { get { return s_InFrame && !s_PastEndOfFrame; } }
        internal static void Register(GameObject go) { s_GameObjects.Add(go); }
        internal static void Register(MonoBehaviour mb) { s_Behaviours.Add(mb); }

        public static void Frame()
        {
            s_InFrame = true;
            s_PastEndOfFrame = false;
            try
            {
                Input.BeginFrame();
                Time.Advance(FrameDuration);
                while (Time.s_FixedTime < Time.s_Time - 1e-6)
                {
                    Time.s_FixedTime += Time.fixedDeltaTime;
                    Time.s_InFixedStep = true;
                    SendToRunning("FixedUpdate");
                    Physics.Step(Time.fixedDeltaTime);
                    s_FixedSteps++;
                    Coroutine.Resume(Coroutine.Phase.Fixed);
                    Time.s_InFixedStep = false;
                }
                for (int i = 0; i < s_Behaviours.Count; i++) // grows while Start creates objects; those start too
                {
                    MonoBehaviour mb = s_Behaviours[i];
                    if (mb.m_IsOn && !mb.m_Started && !mb.m_Destroyed) { mb.m_Started = true; Messages.Send(mb, "Start", null); }
                }
                SendToRunning("Update");
                Coroutine.Resume(Coroutine.Phase.Frame);
                MonoBehaviour.RunInvokes();
                SendToRunning("LateUpdate");
                GUI.Labels.Clear();
                // OnGUI runs once per frame here, while Unity calls it several times a frame: for
                // layout, for repaint and for each input event.
                SendToRunning("OnGUI"); // draws nothing (GUI stand-in) but keeps the labels; the overlays' own code runs
                Coroutine.Resume(Coroutine.Phase.EndOfFrame);
                s_PastEndOfFrame = true;
                RunDestroys();
                if (s_PendingLevel >= 0) LoadPendingLevel();
                s_GameObjects.RemoveAll(go => go.m_Destroyed);
                s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
                Input.EndFrame();
            }
            finally { s_InFrame = false; Time.s_InFixedStep = false; }
        }

        static void SendToRunning(string message)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_IsOn && mb.m_Started && !mb.m_Destroyed) Messages.Send(mb, message, null);
        }

        /// <summary>Sends a message (e.g. OnApplicationPause with true/false, or its 0-parameter form) to every live awake behaviour.</summary>
        public static void SendToAll(string message, params object[] args)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Awoken && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy && !mb.m_GameObject.IsAsset)
                    Messages.Send(mb, message, args);
        }

        /// <summary>Destroys every object at once (no messages) and puts the engine back to its start state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects)
            {
                go.m_Destroyed = true;
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
            }
            s_GameObjects.Clear();
            s_Behaviours.Clear();
            s_PendingDestroy.Clear();
            s_Destroying.Clear();
            Coroutine.Clear();
            MonoBehaviour.ClearInvokes();
            s_PendingLevel = -1;
            s_FixedSteps = 0;
            QuitRequested = false;
            Time.Reset();
            Application.Reset();
            Screen.Reset();
            PlayerPrefs.ResetCache();
            Random.ResetState(0);
            Input.Reset();
            Physics.Reset();
            Resources.Reset();
        }

        // ---- lifecycle: bring every MonoBehaviour under go in line with its active/enabled state
        internal static void Sync(GameObject go)
        {
            foreach (GameObject g in GameObject.Hierarchy(go, true))
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour) SyncBehaviour((MonoBehaviour)c);
        }

        internal static void SyncBehaviour(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || s_Destroying.Contains(mb)) return;
            GameObject go = mb.m_GameObject;
            bool live = go.activeInHierarchy && !go.IsAsset;
            if (live && !mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Messages.Send(mb, "Awake", null);
                live = !mb.m_Destroyed && go.activeInHierarchy && !go.IsAsset;
            }
            bool on = live && mb.m_Enabled;
            if (on != mb.m_IsOn)
            {
                mb.m_IsOn = on;
                Messages.Send(mb, on ? "OnEnable" : "OnDisable", null);
            }
            if (!live) Coroutine.Stop(mb, c => true); // deactivating the GameObject stops its coroutines
        }

        // ---- destruction
        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_Time + delay));
        }

        static void RunDestroys()
        {
            for (int i = 0; i < s_PendingDestroy.Count; i++) // OnDestroy may schedule more
            {
                KeyValuePair<Object, double> p = s_PendingDestroy[i];
                if (p.Value > Time.s_Time + 1e-5) continue;
                s_PendingDestroy.RemoveAt(i--);
                DestroyNow(p.Key, true);
            }
        }

        internal static void DestroyNow(Object obj, bool messages)
        {
            if (obj.m_Destroyed || !s_Destroying.Add(obj)) return;
            try
            {
                var go = obj as GameObject;
                var comp = obj as Component;
                if (go != null)
                {
                    List<GameObject> all = GameObject.Hierarchy(go, true);
                    var mbs = new List<MonoBehaviour>();
                    foreach (GameObject g in all) foreach (Component c in g.m_Components) if (c is MonoBehaviour) mbs.Add((MonoBehaviour)c);
                    if (messages) foreach (MonoBehaviour mb in mbs) SendDisableAndDestroy(mb, false);
                    if (messages) foreach (MonoBehaviour mb in mbs) SendDisableAndDestroy(mb, true);
                    Transform t = go.m_Transform;
                    if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
                    foreach (GameObject g in all)
                    {
                        g.m_Destroyed = true;
                        foreach (Component c in g.m_Components) Forget(c);
                    }
                }
                else if (comp is Transform) Debug.LogError("Destroying the transform component is not allowed.");
                else if (comp != null)
                {
                    if (messages && comp is MonoBehaviour) { SendDisableAndDestroy((MonoBehaviour)comp, false); SendDisableAndDestroy((MonoBehaviour)comp, true); }
                    comp.m_GameObject.m_Components.Remove(comp);
                    Forget(comp);
                }
                else obj.m_Destroyed = true;
            }
            finally { s_Destroying.Remove(obj); }
        }

        static void SendDisableAndDestroy(MonoBehaviour mb, bool destroy)
        {
            if (mb.m_Destroyed) return;
            if (!destroy && mb.m_IsOn) { mb.m_IsOn = false; Messages.Send(mb, "OnDisable", null); }
            if (destroy && mb.m_Awoken) { mb.m_Awoken = false; Messages.Send(mb, "OnDestroy", null); }
        }

        static void Forget(Component c)
        {
            c.m_Destroyed = true;
            var mb = c as MonoBehaviour;
            if (ReferenceEquals(mb, null)) return;
            mb.m_IsOn = false;
            Coroutine.Stop(mb, x => true);
            mb.CancelInvoke();
        }

        // ---- levels
        internal static void RequestLevel(int index) { s_PendingLevel = index; }

        static void LoadPendingLevel()
        {
            int level = s_PendingLevel;
            s_PendingLevel = -1;
            foreach (GameObject go in AllGameObjects)
                if (go.m_Transform.m_Parent == null && !go.m_DontDestroy) DestroyNow(go, true);
            if (LevelLoader != null) LevelLoader(level);
        }
    }
}
