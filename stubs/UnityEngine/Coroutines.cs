// Stand-in for Unity's coroutine scheduler and yield instructions (YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame, WaitForFixedUpdate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { Running, Frame, Seconds, EndOfFrame, Fixed, Child, IsDone }
        internal enum Phase { Fixed, Frame, EndOfFrame }

        static readonly List<Coroutine> s_Running = new List<Coroutine>();
        static readonly Dictionary<Type, MemberInfo> s_IsDone = new Dictionary<Type, MemberInfo>();

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly string m_Name; // set only when started by name
        bool m_Done, m_Stopped;
        Wait m_Wait;
        int m_ReadyFrame;
        long m_ReadyStep;
        double m_Until;
        Coroutine m_Child;
        object m_Awaited;

        Coroutine(MonoBehaviour owner, IEnumerator routine, string name) { m_Owner = owner; m_Routine = routine; m_Name = name; }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
        {
            GameObject go = owner.m_GameObject;
            if (owner.m_Destroyed || !go.activeInHierarchy || go.IsAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            if (routine == null) return null;
            var c = new Coroutine(owner, routine, name);
            s_Running.Add(c);
            c.Step(); // the first segment runs at once
            return c;
        }

        void Step()
        {
            while (true)
            {
                m_Wait = Wait.Running;
                bool more;
                try { more = m_Routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (m_Stopped) return;
                if (!more) { Finish(); return; }
                object y = m_Routine.Current;
                var child = y as Coroutine;
                if (child != null)
                {
                    if (child.m_Done) continue;
                    m_Child = child; m_Wait = Wait.Child;
                    return;
                }
                m_ReadyFrame = Time.frameCount + 1;
                if (y is WaitForSeconds) { m_Wait = Wait.Seconds; m_Until = Time.s_Time + ((WaitForSeconds)y).m_Seconds; }
                else if (y is WaitForEndOfFrame) { m_Wait = Wait.EndOfFrame; if (EngineLoop.BeforeEndOfFrame) m_ReadyFrame = Time.frameCount; }
                else if (y is WaitForFixedUpdate) { m_Wait = Wait.Fixed; m_ReadyStep = EngineLoop.s_FixedSteps + 1; }
                else if (y != null && IsDoneMember(y.GetType()) != null) { m_Wait = Wait.IsDone; m_Awaited = y; }
                else m_Wait = Wait.Frame;
                return;
            }
        }

        void Finish()
        {
            m_Done = true;
            s_Running.Remove(this);
            foreach (Coroutine p in s_Running.ToArray())
                if (p.m_Wait == Wait.Child && p.m_Child == this && !p.m_Stopped) p.Step();
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_Running.ToArray())
                if (ReferenceEquals(c.m_Owner, owner) && match(c)) { c.m_Stopped = true; s_Running.Remove(c); }
        }

        internal static void Resume(Phase phase)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (c.m_Stopped || c.m_Done) continue;
                bool frameReady = Time.frameCount >= c.m_ReadyFrame, ready;
                switch (c.m_Wait)
                {
                    case Wait.Frame: ready = phase == Phase.Frame && frameReady; break;
                    case Wait.Seconds: ready = phase == Phase.Frame && frameReady && Time.s_Time >= c.m_Until - 1e-5; break;
                    // Any yielded object with a public bool isDone is waited on until it is true.
                    // Unity does so only for its own types such as WWW and AsyncOperation, and
                    // resumes after one frame for any other object.
                    case Wait.IsDone: ready = phase == Phase.Frame && frameReady && IsDone(c.m_Awaited); break;
                    case Wait.EndOfFrame: ready = phase == Phase.EndOfFrame && frameReady; break;
                    case Wait.Fixed: ready = phase == Phase.Fixed && EngineLoop.s_FixedSteps >= c.m_ReadyStep; break;
                    default: ready = false; break;
                }
                if (ready) c.Step();
            }
        }

        internal static void Clear() { s_Running.Clear(); }

        // anything with a public bool isDone (WWW) is waited on until it is done
        static MemberInfo IsDoneMember(Type t)
        {
            lock (s_IsDone)
            {
                MemberInfo m;
                if (!s_IsDone.TryGetValue(t, out m))
                {
                    PropertyInfo p = t.GetProperty("isDone", BindingFlags.Public | BindingFlags.Instance);
                    FieldInfo f = t.GetField("isDone", BindingFlags.Public | BindingFlags.Instance);
                    m = p != null && p.PropertyType == typeof(bool) ? p : f != null && f.FieldType == typeof(bool) ? (MemberInfo)f : null;
                    s_IsDone[t] = m;
                }
                return m;
            }
        }
        static bool IsDone(object o)
        {
            MemberInfo m = IsDoneMember(o.GetType());
            return (bool)(m is PropertyInfo ? ((PropertyInfo)m).GetValue(o) : ((FieldInfo)m).GetValue(o));
        }
    }
}
