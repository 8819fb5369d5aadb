// Stand-in for UnityEngine.GameObject: components, active state, tags/layers, Find by name/path.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true, m_IsAsset, m_DontDestroy;
        string m_Tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            m_Transform = (Transform)AddComponentInternal(typeof(Transform));
            EngineLoop.Register(this);
        }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is stored as the layer here, whereas Unity accepts only layers 0 to 31 and
        /// reports an error for any other value.
        /// </summary>
        public int layer { get; set; }
        public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
        /// <summary>
        /// A tag that is not defined simply gives false here, whereas Unity also reports an error
        /// for an undefined tag.
        /// </summary>
        public bool CompareTag(string tag) { return m_Tag == tag; }

        public bool activeSelf { get { return m_ActiveSelf; } }
        public bool activeInHierarchy
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = m_Transform; t != null; t = t.m_Parent) if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            m_ActiveSelf = value;
            EngineLoop.Sync(this);
        }
        public void SetActiveRecursively(bool state)
        {
            foreach (GameObject go in Hierarchy(this, true)) go.m_ActiveSelf = state;
            EngineLoop.Sync(this);
        }

        /// <summary>Not Unity: a prefab/asset object (or a child of one); it gets no messages and is invisible to Find.</summary>
        public bool IsAsset
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.m_Parent) if (t.m_GameObject.m_IsAsset) return true;
                return false;
            }
            set
            {
                if (m_IsAsset == value) return;
                m_IsAsset = value;
                EngineLoop.Sync(this);
            }
        }

        // ---- components
        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() where T : Component { return Collect<T>(this, false, false); }
        public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }
        public Component GetComponentInChildren(Type type)
        {
            List<Component> all = Collect(this, type, true, false);
            return all.Count > 0 ? all[0] : null;
        }
        public T[] GetComponentsInChildren<T>() where T : Component { return Collect<T>(this, true, false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return Collect<T>(this, true, includeInactive); }

        static T[] Collect<T>(GameObject go, bool children, bool includeInactive) where T : Component
        {
            return Collect(go, typeof(T), children, includeInactive).ConvertAll(c => (T)c).ToArray();
        }
        static List<Component> Collect(GameObject go, Type type, bool children, bool includeInactive)
        {
            var found = new List<Component>();
            if (children && !includeInactive && !go.activeInHierarchy) return found;
            foreach (GameObject g in children ? Hierarchy(go, includeInactive) : new List<GameObject> { go })
                foreach (Component c in g.m_Components) if (type.IsInstanceOfType(c)) found.Add(c);
            return found;
        }

        /// <summary>The object and its descendants, depth first in child order; inactive subtrees skipped unless includeInactive.</summary>
        internal static List<GameObject> Hierarchy(GameObject root, bool includeInactive)
        {
            var list = new List<GameObject>();
            Walk(root.m_Transform, includeInactive, list);
            return list;
        }
        static void Walk(Transform t, bool includeInactive, List<GameObject> list)
        {
            list.Add(t.m_GameObject);
            foreach (Transform c in t.m_Children) if (includeInactive || c.m_GameObject.m_ActiveSelf) Walk(c, includeInactive, list);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1 })
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            Component c = AddComponentInternal(componentType);
            if (c is MonoBehaviour) EngineLoop.SyncBehaviour((MonoBehaviour)c);
            return c;
        }
        internal Component AddComponentInternal(Type type)
        {
            if (type == typeof(Transform) && m_Transform != null) return m_Transform;
            GameObject saved = Component.s_Owner;
            Component.s_Owner = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (System.Reflection.TargetInvocationException e) { throw e.InnerException; }
            finally { Component.s_Owner = saved; }
            m_Components.Add(c);
            if (c is MonoBehaviour) EngineLoop.Register((MonoBehaviour)c);
            return c;
        }

        /// <summary>Not Unity: calls `method` (any access, most-derived declaration) on every MonoBehaviour here.</summary>
        internal void SendMessageInternal(string method, object arg)
        {
            foreach (Component c in m_Components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (!IsNull(mb) && mb.m_Awoken) Messages.Send(mb, method, arg == null ? null : new[] { arg });
            }
        }

        // ---- 4.x shortcuts
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public GUITexture guiTexture { get { return GetComponent<GUITexture>(); } }

        // ---- static lookup: active live objects only
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool anchored = name[0] == '/';
            string[] parts = (anchored ? name.Substring(1) : name).Split('/');
            // breadth first from the roots, so shallower objects win
            var level = new List<Transform>();
            foreach (GameObject go in EngineLoop.AllGameObjects) if (go.m_Transform.m_Parent == null && go.m_ActiveSelf) level.Add(go.m_Transform);
            for (int depth = 0; level.Count > 0; depth++)
            {
                var next = new List<Transform>();
                foreach (Transform t in level)
                {
                    if (t.name == parts[parts.Length - 1] && (!anchored || depth == parts.Length - 1) && MatchesUp(t, parts))
                        return t.m_GameObject;
                    foreach (Transform c in t.m_Children) if (c.m_GameObject.m_ActiveSelf) next.Add(c);
                }
                level = next;
            }
            return null;
        }
        static bool MatchesUp(Transform t, string[] parts)
        {
            for (int i = parts.Length - 1; i >= 0; i--, t = t.m_Parent)
                if (t == null || t.name != parts[i]) return false;
            return true;
        }
    }
}
