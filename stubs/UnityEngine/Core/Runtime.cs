// Stand-in for Unity's player loop (host engine, not rebuilt): the host API the start and tests drive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Hosting
{
    /// <summary>
    /// Drives a frame loop for scene objects. It keeps registries of objects, components,
    /// behaviours, colliders and rigidbodies, sends Unity messages by reflection, runs coroutines
    /// and Invoke calls, and destroys objects. The host brackets scene building with BeginLoad and
    /// EndLoad, then advances time with Step or Frames. Each Step runs as many fixed steps
    /// (FixedUpdate, physics, WaitForFixedUpdate) as fit into the elapsed time, then Update,
    /// coroutines, Invoke, LateUpdate and end-of-frame coroutines, and finally drops destroyed
    /// entries. Each frame advances time by the fixed Time.FrameTime, unlike Unity, whose frame
    /// time follows the real time that has passed.
    /// </summary>
    public static class Runtime
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<Component> components = new List<Component>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Component> colliders = new List<Component>();
        private static readonly List<Component> rigidbodies = new List<Component>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static readonly List<GameObject> loadList = new List<GameObject>();
        private static readonly HashSet<GameObject> loadSet = new HashSet<GameObject>();
        private static readonly Dictionary<(Type, string, Type, int), MethodInfo> methodCache = new Dictionary<(Type, string, Type, int), MethodInfo>();
        internal static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static Touch[] touches = new Touch[0];
        internal static GameObject constructingOwner;
        private static bool loading;
        private static int fixedCount;          // fixed steps done so far
        private static bool fixedWaitPending;   // inside a fixed step, before its WaitForFixedUpdate resumes
        private static int endOfFrameDone = -1; // frame whose WaitForEndOfFrame phase has begun

        private sealed class InvokeEntry
        {
            public MonoBehaviour owner;
            public string name;
            public double due;
        }

        public static int frameCount { get; private set; }

        // ---------------- host API ----------------

        /// <summary>While loading, new objects/components/activation send no messages (like scene deserialisation).</summary>
        public static void BeginLoad() => loading = true;

        /// <summary>Sends Awake then OnEnable to every component of every active object made during the load (parents first).</summary>
        public static void EndLoad()
        {
            loading = false;
            GameObject[] list = loadList.ToArray();
            HashSet<GameObject> inLoad = new HashSet<GameObject>(loadSet);
            loadList.Clear();
            loadSet.Clear();
            HashSet<GameObject> done = new HashSet<GameObject>();
            foreach (GameObject go in list) WakeLoaded(go, inLoad, done);
        }

        private static void WakeLoaded(GameObject go, HashSet<GameObject> inLoad, HashSet<GameObject> done)
        {
            if (!done.Add(go)) return;
            Transform parent = go.transform.m_Parent;
            if (parent != null && inLoad.Contains(parent.m_GameObject)) WakeLoaded(parent.m_GameObject, inLoad, done);
            if (!CanMessage(go)) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb) Wake(mb);
        }

        /// <summary>Makes Resources.Load(path) return the prefab; the prefab's hierarchy becomes an asset (no messages, not in the scene).</summary>
        public static void RegisterPrefab(string path, Object prefab)
        {
            GameObject root = Cloner.RootOf(prefab);
            if (root != null) root.isAssetRoot = true;
            prefabs[path] = prefab;
        }

        public static void PressKey(KeyCode key) => keysDown.Add(key);

        public static void SetTouches(params Touch[] t) => touches = t ?? new Touch[0];

        /// <summary>
        /// This only saves PlayerPrefs; unlike Unity, no OnApplicationQuit message is sent to
        /// behaviours.
        /// </summary>
        public static void Quit() => PlayerPrefs.Save();

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++) Step();
        }

        /// <summary>Every live scene GameObject (active or not; prefabs excluded), in creation order.</summary>
        public static IEnumerable<GameObject> SceneObjects() => LiveObjects().ToList();

        /// <summary>One frame of 1/60 s: fixed steps, Start, Update, coroutines, Invoke, LateUpdate, end of frame.</summary>
        public static void Step()
        {
            frameCount++;
            Time.unscaledFrameDelta = Time.FrameTime;
            Time.frameDelta = Time.FrameTime * Time.timeScale;
            Time.now += Time.frameDelta;
            Time.realNow += Time.FrameTime;

            RunStarts();
            double step = Time.fixedDeltaTime;
            while (step > 0 && Time.fixedNow + step <= Time.now + 1e-7)
            {
                Time.fixedNow += step;
                fixedCount++;
                Time.inFixedStep = true;
                fixedWaitPending = true;
                try
                {
                    foreach (MonoBehaviour mb in Ticking()) if (Ticks(mb)) Send(mb, "FixedUpdate");
                    Physics.Simulate((float)step);
                    fixedWaitPending = false;
                    ResumeWhere(c => c.wait == Coroutine.Wait.FixedUpdate && c.readyFrame <= fixedCount);
                }
                finally
                {
                    Time.inFixedStep = false;
                    fixedWaitPending = false;
                }
                RunStarts();
            }

            RunStarts();
            foreach (MonoBehaviour mb in Ticking()) if (Ticks(mb)) Send(mb, "Update");
            ResumeWhere(c => (c.wait == Coroutine.Wait.Frame && c.readyFrame <= frameCount)
                || (c.wait == Coroutine.Wait.Seconds && c.readyFrame <= frameCount && Time.now + 1e-6 >= c.readyTime)
                || (c.wait == Coroutine.Wait.Routine && c.waitRoutine.done));
            RunInvokes();
            foreach (MonoBehaviour mb in Ticking()) if (Ticks(mb)) Send(mb, "LateUpdate");
            endOfFrameDone = frameCount;
            ResumeWhere(c => c.wait == Coroutine.Wait.EndOfFrame && c.readyFrame <= frameCount);
            keysDown.Clear();
            touches = new Touch[0];
            Compact();
        }

        // ---------------- registry ----------------

        internal static void RegisterObject(GameObject go)
        {
            objects.Add(go);
            if (loading) MarkLoad(go);
        }

        private static void MarkLoad(GameObject go)
        {
            if (loadSet.Add(go)) loadList.Add(go);
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject go in objects.ToArray())
                if (!go.destroyed && !go.IsAsset) yield return go;
        }

        // Index loop (no copies): callers do not run game code while iterating.
        internal static IEnumerable<T> Live<T>() where T : Component
        {
            List<Component> list = typeof(T) == typeof(Collider) ? colliders : typeof(T) == typeof(Rigidbody) ? rigidbodies : components;
            for (int i = 0; i < list.Count; i++)
            {
                Component c = list[i];
                if (c is T t && !c.destroyed && c.m_GameObject != null && !c.m_GameObject.destroyed && !c.m_GameObject.IsAsset) yield return t;
            }
        }

        private static void Compact()
        {
            objects.RemoveAll(o => o.destroyed);
            components.RemoveAll(c => c.destroyed);
            behaviours.RemoveAll(c => c.destroyed);
            colliders.RemoveAll(c => c.destroyed);
            rigidbodies.RemoveAll(c => c.destroyed);
            coroutines.RemoveAll(c => c.done);
        }

        private static bool CanMessage(GameObject go) => !loading && !go.destroyed && !go.IsAsset;

        // ---------------- components and messages ----------------

        internal static Component AddComponent(GameObject go, Type type, bool requirements)
        {
            if (go == null || go.destroyed || type == null) return null;
            if (type == typeof(Transform)) return go.transform;
            if (type == typeof(RectTransform)) return RectTransform.Ensure(go);
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: " + type.FullName + " is not a component type");
                return null;
            }
            // Only the first type named by each RequireComponent is added here, while Unity adds
            // every type the attribute lists.
            if (requirements)
                foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                    if (rc.m_Type0 != null && go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0, true);

            GameObject previous = constructingOwner;
            constructingOwner = go;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
                return null;
            }
            finally
            {
                constructingOwner = previous;
            }
            c.m_GameObject = go;
            go.components.Add(c);
            components.Add(c);
            if (c is Collider) colliders.Add(c);
            if (c is Rigidbody) rigidbodies.Add(c);
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                if (loading) MarkLoad(go);
                else if (CanMessage(go) && go.activeInHierarchy) Wake(mb);
            }
            return c;
        }

        // Awake once, then OnEnable if enabled and still active.
        private static void Wake(MonoBehaviour mb)
        {
            GameObject go = mb.m_GameObject;
            if (mb.destroyed || !go.activeInHierarchy) return;
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.enableSent && !mb.destroyed && go.activeInHierarchy)
            {
                mb.enableSent = true;
                Send(mb, "OnEnable");
            }
        }

        private static void Sleep(MonoBehaviour mb)
        {
            if (!mb.enableSent) return;
            mb.enableSent = false;
            Send(mb, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (wasActive == now || !CanMessage(go)) return;
            if (now) Activate(go);
            else Deactivate(go);
        }

        private static void Activate(GameObject go)
        {
            if (!go.m_ActiveSelf || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb) Wake(mb);
            foreach (Transform child in go.transform.children.ToArray())
                if (go.activeInHierarchy) Activate(child.m_GameObject);
        }

        // Deactivating an object disables its behaviours and stops their coroutines (as in Unity).
        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour mb)
                {
                    Sleep(mb);
                    StopCoroutines(mb, r => true);
                }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) Deactivate(child.m_GameObject);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_GameObject == null || !mb.awoken) return;
            if (!CanMessage(mb.m_GameObject) || !mb.m_GameObject.activeInHierarchy) return;
            if (mb.enabled) Wake(mb);
            else Sleep(mb);
        }

        private static MonoBehaviour[] Ticking() => behaviours.ToArray();

        private static bool Runs(MonoBehaviour mb) =>
            mb.enabled && !mb.destroyed && CanMessage(mb.m_GameObject) && mb.m_GameObject.activeInHierarchy;

        private static bool Ticks(MonoBehaviour mb) => mb.started && Runs(mb);

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in Ticking())
            {
                if (mb.started || !mb.awoken || !Runs(mb)) continue;
                mb.started = true;
                Send(mb, "Start");
            }
        }

        /// <summary>Sends a Unity message found by name (private included) on the most-derived type first.</summary>
        internal static void Send(MonoBehaviour mb, string message, object arg = null)
        {
            MethodInfo m = FindMessage(mb.GetType(), message, arg?.GetType());
            if (m == null) return;
            try
            {
                object result = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (result is IEnumerator routine) StartCoroutine(mb, routine, null);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException ?? ex);
            }
        }

        private static MethodInfo FindMessage(Type type, string name, Type argType)
        {
            var key = (type, name, argType, -1);
            if (methodCache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo zero = null, one = null;
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0) zero = m;
                    else if (ps.Length == 1 && argType != null && ps[0].ParameterType.IsAssignableFrom(argType)) one = m;
                }
                found = one ?? zero;
                if (found != null) break;
            }
            methodCache[key] = found;
            return found;
        }

        /// <summary>A method by name with the given parameter count, private included, walking up the bases.</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            var key = (type, name, (Type)null, parameters);
            if (methodCache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == parameters)
                    {
                        found = m;
                        break;
                    }
            methodCache[key] = found;
            return found;
        }

        // ---------------- coroutines ----------------

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (mb.destroyed || mb.m_GameObject == null || (!loading && !mb.m_GameObject.activeInHierarchy))
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { owner = mb, root = routine, methodName = methodName };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour mb, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in coroutines)
                if (!c.done && ReferenceEquals(c.owner, mb) && match(c)) c.done = true;
        }

        private static void ResumeWhere(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done || c.running) continue;
                if (c.owner.destroyed) { c.done = true; continue; }
                if (ready(c)) Advance(c);
            }
        }

        // Runs the coroutine until its next yield; nested IEnumerators run inside it (the outer resumes when they end).
        private static void Advance(Coroutine c)
        {
            if (c.running) return;
            c.running = true;
            try
            {
                while (!c.done)
                {
                    IEnumerator e = c.stack.Peek();
                    bool moved;
                    try
                    {
                        moved = e.MoveNext();
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                        c.done = true;
                        break;
                    }
                    if (c.done) break;
                    if (!moved)
                    {
                        c.stack.Pop();
                        if (c.stack.Count == 0) c.done = true;
                        continue;
                    }
                    object y = e.Current;
                    if (y is WaitForSeconds w)
                    {
                        c.wait = Coroutine.Wait.Seconds;
                        c.readyTime = Time.now + w.seconds;
                        c.readyFrame = frameCount + 1;
                    }
                    else if (y is WaitForEndOfFrame)
                    {
                        c.wait = Coroutine.Wait.EndOfFrame;
                        c.readyFrame = endOfFrameDone == frameCount ? frameCount + 1 : frameCount;
                    }
                    else if (y is WaitForFixedUpdate)
                    {
                        c.wait = Coroutine.Wait.FixedUpdate;
                        c.readyFrame = fixedWaitPending ? fixedCount : fixedCount + 1;
                    }
                    else if (y is Coroutine other)
                    {
                        if (other.done) continue;
                        c.wait = Coroutine.Wait.Routine;
                        c.waitRoutine = other;
                    }
                    else if (y is IEnumerator nested)
                    {
                        c.stack.Push(nested);
                        continue;
                    }
                    else
                    {
                        // null, WWW (already done) and anything else: the next frame.
                        c.wait = Coroutine.Wait.Frame;
                        c.readyFrame = frameCount + 1;
                    }
                    break;
                }
            }
            finally
            {
                c.running = false;
            }
        }

        // ---------------- Invoke ----------------

        internal static void AddInvoke(MonoBehaviour mb, string name, float delay)
        {
            invokes.Add(new InvokeEntry { owner = mb, name = name, due = Time.now + delay });
        }

        internal static void CancelInvoke(MonoBehaviour mb, string name) =>
            invokes.RemoveAll(i => ReferenceEquals(i.owner, mb) && (name == null || i.name == name));

        private static void RunInvokes()
        {
            foreach (InvokeEntry i in invokes.ToArray())
            {
                if (!invokes.Contains(i)) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (Time.now + 1e-6 < i.due) continue;
                invokes.Remove(i);
                MethodInfo m = FindMethod(i.owner.GetType(), i.name, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
                    continue;
                }
                try
                {
                    m.Invoke(i.owner, null);
                }
                catch (TargetInvocationException ex)
                {
                    Debug.LogException(ex.InnerException ?? ex);
                }
            }
        }

        // ---------------- destruction ----------------

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (CanMessage(go) && go.activeInHierarchy) Deactivate(go);
                Transform parent = go.transform.m_Parent;
                if (parent != null) parent.children.Remove(go.transform);
                go.transform.m_Parent = null;
                DestroyTree(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb) DestroyBehaviour(mb);
                c.destroyed = true;
                c.m_GameObject?.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray()) DestroyTree(child.m_GameObject);
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb) DestroyBehaviour(mb);
                c.destroyed = true;
            }
            go.destroyed = true;
        }

        /// <summary>
        /// This sends OnDisable to a behaviour that had been enabled, but it never sends OnDestroy.
        /// Unity, unlike this, sends OnDestroy to a destroyed behaviour whose object had been
        /// active.
        /// </summary>
        private static void DestroyBehaviour(MonoBehaviour mb)
        {
            if (!mb.destroyed && mb.m_GameObject != null && CanMessage(mb.m_GameObject) && mb.m_GameObject.activeInHierarchy) Sleep(mb);
            StopCoroutines(mb, r => true);
            CancelInvoke(mb, null);
            mb.destroyed = true;
        }
    }
}
