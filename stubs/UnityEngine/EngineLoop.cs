// Stand-in for the Unity engine's player loop (the stand-in's own class, used by host/ and tests):
// scene list, lifecycle messages, Invoke timers, coroutines, deferred Destroy and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Name of the scene last loaded (SceneManager.GetActiveScene reads it).</summary>
        public static string activeSceneName = "";

        static readonly List<GameObject> sceneObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
        static string pendingScene;
        static float fixedAccumulator;
        static int fixedSteps;
        static int buildDepth;
        static List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        static readonly HashSet<object> deferredSet = new HashSet<object>(RefComparer.Instance);

        class InvokeEntry { public MonoBehaviour target; public string method; public float due; public float rate; public bool cancelled; }

        // ================= frame loop =================

        /// <summary>Runs one frame of dt unscaled seconds.</summary>
        public static void Step(float dt)
        {
            Time.Advance(dt);
            RunStarts();

            fixedAccumulator += Time.delta;
            while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.fixedT += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                try
                {
                    foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.lifeOn && mb.lifeStarted && !mb.destroyed) CallMessage(mb, "FixedUpdate");
                    Physics.Simulate(Time.fixedDeltaTime);
                    fixedSteps++;
                    ResumeCoroutines(WaitKind.Fixed);
                }
                finally { Time.inFixedStep = false; }
                RunStarts();
            }

            RunStarts();
            Physics.SendMouseEvents();
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.lifeOn && mb.lifeStarted && !mb.destroyed) CallMessage(mb, "Update");
            RunInvokes();
            ResumeCoroutines(WaitKind.Frame);
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.lifeOn && mb.lifeStarted && !mb.destroyed) CallMessage(mb, "LateUpdate");
            ResumeCoroutines(WaitKind.EndOfFrame);
            Input.EndFrame();
            EndOfFrame();
        }

        /// <summary>Steps frames of dt until that many unscaled seconds have passed.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-5f; t += dt) Step(dt);
        }

        public static void RunFrames(int n, float dt = 1f / 60f)
        {
            for (int i = 0; i < n; i++) Step(dt);
        }

        /// <summary>
        /// Runs build with Awake/OnEnable held back until it returns, as the engine loads a whole scene before waking
        /// it (objects made and wired inside see each other's fields set). Scene loads run sceneBuilder inside it.
        /// </summary>
        public static void Build(Action build)
        {
            buildDepth++;
            try { build(); }
            finally
            {
                if (--buildDepth == 0)
                {
                    List<MonoBehaviour> held = deferred;
                    deferred = new List<MonoBehaviour>();
                    deferredSet.Clear();
                    foreach (MonoBehaviour mb in held) Refresh(mb);
                }
            }
        }

        /// <summary>Called by SceneManager.LoadScene: the load happens at the end of the current (or next) frame.</summary>
        public static void RequestSceneLoad(string name) { pendingScene = name; }

        /// <summary>Destroys everything (with OnDisable/OnDestroy, as at the end of a run) and clears the clock, timers, input and caches. For tests.</summary>
        public static void Reset()
        {
            // As at the end of a run: OnDisable and OnDestroy let behaviours leave the static events they joined.
            foreach (GameObject go in sceneObjects.ToArray())
                if (!go.destroyed && go.transform.parentTf == null) DestroyGameObject(go);
            foreach (GameObject go in sceneObjects)
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            sceneObjects.Clear();
            behaviours.Clear();
            startQueue.Clear();
            invokes.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            pendingScene = null;
            activeSceneName = "";
            buildDepth = 0;
            deferred.Clear();
            deferredSet.Clear();
            fixedAccumulator = 0f;
            fixedSteps = 0;
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            Resources.ClearCache();
            PlayerPrefs.ClearCache();
            Application.Reset();
            Screen.Reset();
            QualitySettings.Reset();
            GUIUtility.systemCopyBuffer = "";
        }

        static void RunStarts()
        {
            while (startQueue.Count > 0)
            {
                List<MonoBehaviour> batch = startQueue;
                startQueue = new List<MonoBehaviour>();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.destroyed || mb.lifeStarted || !mb.lifeOn) continue;
                    mb.lifeStarted = true;
                    object r = CallMessage(mb, "Start");
                    IEnumerator e = r as IEnumerator;
                    if (e != null && !mb.destroyed) StartCoroutine(mb, e, "Start");
                }
            }
        }

        static void EndOfFrame()
        {
            float now = Time.time;
            List<Object> due = new List<Object>();
            destroyQueue.RemoveAll(kv => { if (kv.Value <= now) { due.Add(kv.Key); return true; } return false; });
            foreach (Object o in due) DestroyNow(o);

            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                foreach (GameObject go in sceneObjects.ToArray())
                    if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
                activeSceneName = name;
                Time.levelLoadTime = Time.scaledTime;
                // The new scene holds only what sceneBuilder makes, and stays empty when none is
                // set; Unity loads the named scene's saved objects instead.
                Action<string> builder = SceneManagement.SceneManager.sceneBuilder;
                if (builder != null) Build(() => builder(name));
            }

            sceneObjects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            invokes.RemoveAll(i => i.cancelled || i.target.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        // ================= scene registry =================

        internal static void RegisterGameObject(GameObject go) { sceneObjects.Add(go); }

        /// <summary>Puts a tree built as an asset (Instantiate) into the scene and runs Awake/OnEnable.</summary>
        internal static void AddToScene(GameObject root)
        {
            AddToSceneRec(root);
            RefreshTree(root);
        }

        static void AddToSceneRec(GameObject go)
        {
            go.isAsset = false;
            sceneObjects.Add(go);
            foreach (Component c in go.components) if (c is MonoBehaviour) behaviours.Add((MonoBehaviour)c);
            foreach (Transform t in go.transform.children) AddToSceneRec(t.gameObject);
        }

        internal static void ComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || !c.gameObject.InScene) return;
            behaviours.Add(mb);
            Refresh(mb);
        }

        internal static IEnumerable<GameObject> SceneGameObjects()
        {
            for (int i = 0; i < sceneObjects.Count; i++) if (!sceneObjects[i].destroyed) yield return sceneObjects[i];
        }

        internal static IEnumerable<Object> FindSceneObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in SceneGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { yield return go; continue; }
                foreach (Component c in go.components.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject go in SceneGameObjects())
            {
                if (go.transform.parent != null) continue;
                if (go.transform == t) return i;
                i++;
            }
            return -1;
        }

        // ================= lifecycle =================

        internal static void RefreshTree(GameObject go)
        {
            if (go.isAsset || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) Refresh(mb);
            }
            foreach (Transform t in go.transform.children.ToArray()) RefreshTree(t.gameObject);
        }

        /// <summary>Brings a behaviour's Awake/OnEnable/OnDisable state in line with its object and enabled flag.</summary>
        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.go == null) return;
            if (buildDepth > 0) { if (deferredSet.Add(mb)) deferred.Add(mb); return; }
            bool live = mb.go.Live;
            if (live && !mb.lifeAwake)
            {
                mb.lifeAwake = true;
                CallMessage(mb, "Awake");
                if (mb.destroyed) return;
                live = mb.go.Live;
            }
            bool want = live && mb.enabled;
            if (want && !mb.lifeOn)
            {
                mb.lifeOn = true;
                CallMessage(mb, "OnEnable");
                if (!mb.lifeStarted) startQueue.Add(mb);
            }
            else if (!want && mb.lifeOn)
            {
                mb.lifeOn = false;
                CallMessage(mb, "OnDisable");
            }
            if (!live && mb.lifeAwake) StopCoroutines(mb, null, null, null);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (t <= 0f) { obj.destroyPending = true; destroyQueue.Add(new KeyValuePair<Object, float>(obj, float.NegativeInfinity)); }
            else destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null) DestroyGameObject(go);
            else if (comp != null) DestroyComponent(comp);
            else obj.destroyed = true;
        }

        static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform t in go.transform.children) CollectTree(t.gameObject, into);
        }

        static void DestroyGameObject(GameObject root)
        {
            List<GameObject> tree = new List<GameObject>();
            CollectTree(root, tree);
            foreach (GameObject g in tree)
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.lifeOn && !mb.destroyed) { mb.lifeOn = false; CallMessage(mb, "OnDisable"); }
                }
            foreach (GameObject g in tree)
                foreach (Component c in g.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && mb.lifeAwake && !mb.destroyed) CallMessage(mb, "OnDestroy");
                }
            // Detached first: a destroyed transform equals no list entry any more (Object.Equals), so Remove would miss it.
            Transform p = root.transform.parentTf;
            if (p != null) { p.children.Remove(root.transform); root.transform.parentTf = null; }
            foreach (GameObject g in tree)
            {
                g.destroyed = true;
                foreach (Component c in g.components) c.destroyed = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            // A Transform is silently kept here; Unity logs an error that a Transform can't be
            // destroyed and that the GameObject should be destroyed instead.
            if (c is Transform) return;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (mb.lifeOn) { mb.lifeOn = false; CallMessage(mb, "OnDisable"); }
                if (mb.lifeAwake) CallMessage(mb, "OnDestroy");
            }
            c.destroyed = true;
            if (c.go != null) c.go.components.Remove(c);
        }

        /// <summary>Runs OnApplicationQuit on every live behaviour (Application.Quit).</summary>
        internal static void SendApplicationQuit()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray()) if (!mb.destroyed && mb.go.Live) CallMessage(mb, "OnApplicationQuit");
        }

        // ================= messages (found by reflection, any access, class or bases) =================

        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        static bool IsEngineBase(Type t)
        {
            return t == null || t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject);
        }

        /// <summary>The most derived method of that name taking no argument, or one argument that accepts argType.</summary>
        internal static MethodInfo FindMethod(Type type, string name, Type argType)
        {
            Dictionary<string, MethodInfo> byName;
            if (!methodCache.TryGetValue(type, out byName)) methodCache[type] = byName = new Dictionary<string, MethodInfo>();
            string key = argType == null ? name : name + "|" + argType.FullName;
            MethodInfo found;
            if (byName.TryGetValue(key, out found)) return found;
            for (Type t = type; !IsEngineBase(t) && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 1 && argType != null && ps[0].ParameterType.IsAssignableFrom(argType)) { found = m; break; }
                    if (ps.Length == 0 && found == null) found = m;
                }
            }
            byName[key] = found;
            return found;
        }

        static object Call(object target, MethodInfo m, object arg)
        {
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { arg });
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        /// <summary>Calls a message method if the object's class declares it; returns its result.</summary>
        internal static object CallMessage(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, null);
            return m == null ? null : Call(target, m, null);
        }

        /// <summary>Calls a message with one argument (OnTriggerEnter(Collider), OnCollisionEnter(Collision)...).</summary>
        internal static void CallMessage(object target, string name, object arg)
        {
            MethodInfo m = FindMethod(target.GetType(), name, arg == null ? null : arg.GetType());
            if (m != null) Call(target, m, arg);
        }

        internal static bool CallByName(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, value == null ? null : value.GetType());
            if (m == null) return false;
            Call(mb, m, value);
            return true;
        }

        internal static IEnumerator CallForEnumerator(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, value == null ? null : value.GetType());
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) return null;
            return Call(mb, m, value) as IEnumerator;
        }

        // ================= Invoke =================

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float rate)
        {
            if (FindMethod(mb.GetType(), method, null) == null)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            if (rate != -1f && rate <= 0.00001f) { Debug.LogError("Invoke repeat rate has to be larger than 0.00001F)"); return; }
            invokes.Add(new InvokeEntry { target = mb, method = method, due = Time.time + Math.Max(0f, time), rate = rate });
        }

        internal static void CancelInvokes(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in invokes) if (e.target == (object)mb && (method == null || e.method == method)) e.cancelled = true;
        }

        internal static bool IsInvoking(MonoBehaviour mb, string method)
        {
            foreach (InvokeEntry e in invokes) if (!e.cancelled && e.target == (object)mb && (method == null || e.method == method)) return true;
            return false;
        }

        static void RunInvokes()
        {
            float now = Time.time;
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (e.cancelled || e.due > now) continue;
                if (e.target.destroyed) { e.cancelled = true; continue; }
                if (e.rate > 0f) e.due += e.rate; else e.cancelled = true;
                Call(e.target, FindMethod(e.target.GetType(), e.method, null), null);
            }
        }

        // ================= coroutines =================

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("StartCoroutine: routine is null"); return null; }
            if (mb.destroyed || mb.go == null || !mb.go.Live)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = mb, routine = routine, methodName = methodName };
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Coroutine handle, IEnumerator routine, string methodName)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.owner != (object)mb) continue;
                if (handle != null && co != handle) continue;
                if (routine != null && co.routine != routine) continue;
                if (methodName != null && co.methodName != methodName) continue;
                Stop(co);
            }
        }

        static void Stop(Coroutine co)
        {
            co.done = true;
            if (co.child != null) Stop(co.child);
        }

        internal enum WaitKind { Frame, Seconds, EndOfFrame, Fixed, Nested, Custom }

        static void Advance(Coroutine co)
        {
            while (true)
            {
                bool more;
                try { more = co.routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (!more || co.done) { co.done = true; return; }

                object y = co.routine.Current;
                co.yieldFrame = Time.frames;
                co.yieldFixedStep = fixedSteps;
                co.child = null;
                if (y is WaitForSeconds) { co.kind = WaitKind.Seconds; co.until = Time.time + ((WaitForSeconds)y).seconds; return; }
                if (y is WaitForEndOfFrame) { co.kind = WaitKind.EndOfFrame; return; }
                if (y is WaitForFixedUpdate) { co.kind = WaitKind.Fixed; return; }
                if (y is Coroutine) { co.kind = WaitKind.Nested; co.child = (Coroutine)y; return; }
                if (y is CustomYieldInstruction)
                {
                    co.kind = WaitKind.Custom; co.custom = (CustomYieldInstruction)y;
                    if (co.custom.keepWaiting) return;
                    continue;
                }
                if (y is IEnumerator)
                {
                    Coroutine child = StartCoroutine(co.owner, (IEnumerator)y, null);
                    if (child == null || child.done) continue;
                    co.kind = WaitKind.Nested; co.child = child;
                    return;
                }
                co.kind = WaitKind.Frame;
                return;
            }
        }

        static void ResumeCoroutines(WaitKind phase)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner.destroyed) { co.done = true; continue; }
                bool go = false;
                switch (co.kind)
                {
                    case WaitKind.Frame: go = phase == WaitKind.Frame && Time.frames > co.yieldFrame; break;
                    case WaitKind.Seconds: go = phase == WaitKind.Frame && Time.frames > co.yieldFrame && Time.time >= co.until; break;
                    case WaitKind.Nested: go = phase == WaitKind.Frame && co.child.done; break;
                    case WaitKind.Custom: go = phase == WaitKind.Frame && Time.frames > co.yieldFrame && !co.custom.keepWaiting; break;
                    case WaitKind.EndOfFrame: go = phase == WaitKind.EndOfFrame; break;
                    case WaitKind.Fixed: go = phase == WaitKind.Fixed && fixedSteps > co.yieldFixedStep; break;
                }
                if (go) Advance(co);
            }
        }
    }
}
