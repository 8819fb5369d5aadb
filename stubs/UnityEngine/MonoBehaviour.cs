// Stand-in for UnityEngine.MonoBehaviour: coroutines and Invoke by name, plus the reflection dispatch of the magic messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_IsOn, m_Started; // m_IsOn: OnEnable sent and OnDisable not yet

        public bool useGUILayout { get; set; } = true;
        public static void print(object message) { Debug.Log(message); }

        // ---- coroutines
        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine, null); }
        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, Messages.Kind.Coroutine);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            if (!m_GameObject.activeInHierarchy) return Coroutine.Start(this, null, methodName); // logs the inactive error
            object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
            return Coroutine.Start(this, (IEnumerator)Messages.Call(this, m, args), methodName);
        }
        /// <summary>Stops only the coroutines that were started with this same string.</summary>
        public void StopCoroutine(string methodName) { Coroutine.Stop(this, c => c.m_Name == methodName); }
        /// <summary>Stops the coroutine running this same enumerator.</summary>
        public void StopCoroutine(IEnumerator routine) { Coroutine.Stop(this, c => c.m_Routine == routine); }
        public void StopAllCoroutines() { Coroutine.Stop(this, c => true); }

        // ---- Invoke (game time; keeps running while the behaviour is disabled)
        sealed class Pending { public MonoBehaviour owner; public string name; public MethodInfo method; public double time; public float rate; public bool repeat; }
        static readonly List<Pending> s_Invokes = new List<Pending>();

        public void Invoke(string methodName, float time) { AddInvoke(methodName, time, 0f, false); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { AddInvoke(methodName, time, repeatRate, true); }
        void AddInvoke(string methodName, float time, float rate, bool repeat)
        {
            MethodInfo m = Messages.Find(GetType(), methodName, Messages.Kind.Invoke);
            // A name that finds no parameterless void method is dropped silently in this stub,
            // whereas Unity logs an error that the method couldn't be called.
            if (m != null && !m_Destroyed)
                s_Invokes.Add(new Pending { owner = this, name = methodName, method = m, time = Time.s_Time + time, rate = rate, repeat = repeat });
        }
        public void CancelInvoke() { s_Invokes.RemoveAll(p => ReferenceEquals(p.owner, this)); }
        public void CancelInvoke(string methodName) { s_Invokes.RemoveAll(p => ReferenceEquals(p.owner, this) && p.name == methodName); }

        internal static void RunInvokes()
        {
            foreach (Pending p in s_Invokes.ToArray())
            {
                if (p.time > Time.s_Time + 1e-5 || !s_Invokes.Contains(p)) continue;
                if (p.repeat) p.time = p.rate > 0f ? p.time + p.rate : Time.s_Time;
                else s_Invokes.Remove(p);
                if (!IsNull(p.owner)) Messages.Call(p.owner, p.method, null);
            }
        }
        internal static void ClearInvokes() { s_Invokes.Clear(); }
    }

    /// <summary>Finds and calls messages by name on the runtime type: any access, the most-derived declaration only.</summary>
    internal static class Messages
    {
        internal enum Kind { Message, Coroutine, Invoke }
        static readonly Dictionary<(Type, string, Kind), MethodInfo> s_Cache = new Dictionary<(Type, string, Kind), MethodInfo>();

        internal static MethodInfo Find(Type type, string name, Kind kind)
        {
            var key = (type, name, kind);
            MethodInfo found;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out found)) return found;
                for (Type k = type; found == null && k != null && k != typeof(MonoBehaviour); k = k.BaseType)
                    foreach (MethodInfo m in k.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        int n = m.GetParameters().Length;
                        bool ok = kind == Kind.Invoke ? n == 0 && m.ReturnType == typeof(void)
                                : kind == Kind.Coroutine ? n <= 1 && typeof(IEnumerator).IsAssignableFrom(m.ReturnType)
                                : n <= 1;
                        if (ok && found == null) found = m;
                    }
                s_Cache[key] = found;
            }
            return found;
        }

        /// <summary>Sends a message if the behaviour declares it; a 1-parameter method gets args[0] (or its default), a 0-parameter one nothing.</summary>
        internal static bool Send(MonoBehaviour mb, string name, object[] args)
        {
            MethodInfo m = Find(mb.GetType(), name, Kind.Message);
            if (m == null) return false;
            ParameterInfo[] ps = m.GetParameters();
            if (ps.Length == 0) args = null;
            else if (args == null || args.Length == 0)
                args = new[] { ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null };
            Call(mb, m, args);
            return true;
        }

        internal static object Call(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }
    }
}
