// Stand-in for UnityEngine.Object: fake-null, deferred Destroy, Instantiate (deep clone with remapping), FindObject(s)OfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        /// <summary>
        /// Ids here count up from 1 for every object, while Unity gives objects created at runtime
        /// negative ids.
        /// </summary>
        int m_InstanceID = Interlocked.Increment(ref s_NextId);
        string m_Name = "";
        internal bool m_Destroyed;

        public string name { get { return GetName(); } set { SetName(value); } }
        internal virtual string GetName() { return m_Name; }
        internal virtual void SetName(string value) { m_Name = value; }
        public int GetInstanceID() { return m_InstanceID; }
        public override int GetHashCode() { return m_InstanceID; }
        public override bool Equals(object other) { return (other == null || other is Object) && this == (Object)other; }
        public override string ToString() { return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")"; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }

        // ---- destruction: Destroy runs at the end of the frame (or t seconds of game time later)
        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t) { if (!IsNull(obj)) EngineLoop.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) EngineLoop.DestroyNow(obj, true); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
            if (!IsNull(go)) go.transform.root.gameObject.m_DontDestroy = true;
        }

        // ---- lookup (live, active scene objects only)
        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in EngineLoop.AllGameObjects)
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_Components) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        // ---- Instantiate
        public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }

        static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original is Component ? ((Component)original).gameObject : original as GameObject;
            if (src == null)
            {   // an asset (material, texture...): copy every field
                var copy = (Object)original.MemberwiseClone();
                copy.m_InstanceID = Interlocked.Increment(ref s_NextId);
                copy.m_Name = original.m_Name + "(Clone)";
                for (Type k = copy.GetType(); k != typeof(Object); k = k.BaseType)
                    foreach (FieldInfo f in k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                        f.SetValue(copy, CopyValue(f.GetValue(copy), null, true, 0));
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject clone = CloneTree(src, null, map, pairs);
            clone.m_IsAsset = true; // inert until every field is in place
            clone.name = src.name + "(Clone)";
            Transform t = clone.transform, st = src.transform;
            t.m_LocalPosition = place ? position : st.position;
            t.m_LocalRotation = place ? rotation : st.rotation;
            t.m_LocalScale = st.localScale;
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map);
            clone.IsAsset = false; // Awake/OnEnable now, if active
            return original is Component ? map[original] : clone;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var go = new GameObject(src.name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            Transform t = go.transform, st = src.transform;
            if (parent != null) { t.m_Parent = parent; parent.m_Children.Add(t); go.m_IsAsset = false; }
            else go.m_IsAsset = true;
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            map[src] = go; map[st] = t;
            foreach (Component c in src.m_Components.ToArray())
            {
                if (c is Transform) continue;
                Component cc = go.AddComponentInternal(c.GetType());
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in st.m_Children.ToArray()) CloneTree(child.gameObject, t, map, pairs);
            return go;
        }

        static readonly Assembly s_Engine = typeof(Object).Assembly;

        // engine components: every instance field; user MonoBehaviours: public and [SerializeField] fields (the rest keep their initialisers)
        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (dst is Behaviour) ((Behaviour)dst).m_Enabled = ((Behaviour)src).m_Enabled;
            bool engine = IsEngineType(src.GetType());
            for (Type k = src.GetType(); k != typeof(MonoBehaviour) && k != typeof(Behaviour) && k != typeof(Component); k = k.BaseType)
                foreach (FieldInfo f in k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (engine || IsSerialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), map, engine, 0));
        }

        static bool IsEngineType(Type t) { return t.Assembly == s_Engine && t.Namespace != null && t.Namespace.StartsWith("UnityEngine"); }

        static bool IsSerialized(FieldInfo f)
        {
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && !f.IsNotSerialized && IsSerializable(f.FieldType);
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsValueType) return IsEngineType(t);
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && IsSerializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0]);
            return t.IsClass && t.IsSerializable && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
                && t.Assembly != typeof(object).Assembly && !IsEngineType(t);
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, bool engine, int depth)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            var o = v as Object;
            if (!ReferenceEquals(o, null)) { Object m; return map != null && map.TryGetValue(o, out m) ? m : o; }
            Type t = v.GetType();
            if (t.IsArray)
            {
                var a = (Array)v;
                if (a.Rank != 1) return a.Clone();
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map, engine, depth), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var l = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) l.Add(CopyValue(e, map, engine, depth));
                return l;
            }
            if (engine)
                return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>) ? Activator.CreateInstance(t, v) : v;
            if (depth >= 7) return null;
            // a [Serializable] user class is copied by value, field by field
            object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            for (Type k = t; k != null && k != typeof(object); k = k.BaseType)
                foreach (FieldInfo f in k.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(v), map, false, depth + 1));
            return copy;
        }
    }
}
