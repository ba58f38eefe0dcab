// Stand-in for the Unity engine (UnityEngine.GameObject): a node of the object tree holding components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset;              // prefab asset or object under construction: not in the scene, no lifecycle
        internal bool dontDestroyOnLoad;
        bool active = true;
        Transform tf;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset, bool rect = false)
        {
            this.name = name;
            isAsset = asset;
            tf = rect ? new RectTransform() : new Transform();
            tf.gameObject = this;
            this.components.Add(tf);
            if (!asset) EngineLoop.RegisterGameObject(this);
        }

        public Transform transform { get { return tf; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = tf; t != null; t = t.parent) if (!t.gameObject.active) return false;
                return !destroyed;
            }
        }

        internal bool InScene { get { return !isAsset && !destroyed; } }
        internal bool Live { get { return InScene && activeInHierarchy; } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            EngineLoop.RefreshTree(this);
        }

        internal void SetActiveRaw(bool value) { active = value; }

        internal void ReplaceTransform(Transform t) { components[0] = t; tf = t; t.gameObject = this; }

        public bool CompareTag(string tag) { return this.tag == tag; }

        // ---- components ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) || componentType == typeof(RectTransform))
            {
                if (componentType == typeof(RectTransform) && !(tf is RectTransform)) { RectTransform rt = new RectTransform(); rt.CopyLocal(tf); ReplaceTransformKeepTree(rt); }
                return tf;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            Cloner.FillNullFields(c);
            components.Add(c);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        void ReplaceTransformKeepTree(Transform rt)
        {
            Transform old = tf;
            rt.AdoptTree(old);
            ReplaceTransform(rt);
        }

        public T GetComponent<T>() { object c = GetComponent(typeof(T)); return c == null ? default(T) : (T)c; }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in components) if (!c.destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
            return null;
        }

        public T[] GetComponents<T>() { List<T> l = new List<T>(); GetComponents(l); return l.ToArray(); }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in components) if (!c.destroyed && c is T) results.Add((T)(object)c);
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> l = new List<Component>();
            foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) l.Add(c);
            return l.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            object c = GetComponentInChildren(typeof(T), includeInactive);
            return c == null ? default(T) : (T)c;
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return null;
            return FindInChildren(type, includeInactive);
        }

        Component FindInChildren(Type type, bool includeInactive)
        {
            if (!includeInactive && !active) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            for (int i = 0; i < tf.childCount; i++)
            {
                c = tf.GetChild(i).gameObject.FindInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> l = new List<T>();
            if (includeInactive || activeInHierarchy) CollectInChildren(typeof(T), includeInactive, l);
            return l.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            List<Component> l = new List<Component>();
            if (includeInactive || activeInHierarchy) CollectInChildren(type, includeInactive, l);
            return l.ToArray();
        }

        void CollectInChildren<T>(Type type, bool includeInactive, List<T> into)
        {
            if (!includeInactive && !active) return;
            foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) into.Add((T)(object)c);
            for (int i = 0; i < tf.childCount; i++) tf.GetChild(i).gameObject.CollectInChildren(type, includeInactive, into);
        }

        public T GetComponentInParent<T>() { object c = GetComponentInParent(typeof(T)); return c == null ? default(T) : (T)c; }

        public Component GetComponentInParent(Type type)
        {
            // Every parent is searched, active or not, unlike Unity, whose GetComponentInParent
            // without includeInactive skips inactive objects.
            for (Transform t = tf; t != null; t = t.parent)
            {
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        // ---- messages ----
        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed && EngineLoop.CallByName(mb, methodName, value)) received = true;
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- find (active scene objects) ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            bool rooted = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in EngineLoop.SceneGameObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
                Transform t = go.tf;
                bool ok = true;
                for (int i = parts.Length - 2; i >= 0 && ok; i--)
                {
                    t = t.parent;
                    ok = t != null && t.name == parts[i];
                }
                if (ok && rooted && t.parent != null) ok = false;
                if (ok) return go;
            }
            return null;
        }

        /// <summary>
        /// A tag that is not defined matches no object and gives null in this stub, unlike Unity,
        /// which throws.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in EngineLoop.SceneGameObjects()) if (go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> l = new List<GameObject>();
            foreach (GameObject go in EngineLoop.SceneGameObjects()) if (go.tag == tag && go.activeInHierarchy) l.Add(go);
            return l.ToArray();
        }
    }

}
