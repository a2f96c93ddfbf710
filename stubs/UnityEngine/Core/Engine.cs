// Not a Unity type: the part of the engine stand-in that the host and the tests drive. It keeps the
// scene's objects, steps frames in Unity's order (scene loads, Start, FixedUpdate, Update, Invoke,
// coroutines, LateUpdate, end of frame, destruction) and calls the scene loader that
// Application.LoadLevelAdditive(Async) asks for.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<GameObject> s_gameObjects = new List<GameObject>();
        private static readonly List<Object> s_otherObjects = new List<Object>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        private static readonly List<KeyValuePair<Object, float>> s_pendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly List<KeyValuePair<string, AsyncOperation>> s_pendingLoads = new List<KeyValuePair<string, AsyncOperation>>();
        private static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        private static int s_batchDepth;
        private static readonly List<GameObject> s_batchObjects = new List<GameObject>();
        private static int s_assetDepth;

        private class InvokeEntry
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
            public float Repeat;
        }

        /// <summary>Called with a scene's name when the game loads it; creates that scene's objects.</summary>
        public static Action<string> SceneLoader { get; set; }

        /// <summary>Names of the scenes loaded so far, in order.</summary>
        public static readonly List<string> LoadedScenes = new List<string>();

        /// <summary>Set when the app ends (Quit, which Application.Quit calls).</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The last URL that Application.OpenURL was given.</summary>
        public static string LastOpenedURL { get; internal set; }

        #region Frames

        public static void Step() { Step(1f / 60f); }

        public static void Step(int frames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < frames; ++i) { Step(deltaTime); }
        }

        /// <summary>Steps frames until the condition holds; false if it didn't within maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; ++i)
            {
                if (condition()) { return true; }
                Step(deltaTime);
            }
            return condition();
        }

        public static void Step(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            Input.BeginFrame();

            RunPendingLoads();

            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (!b.m_started && b.m_awoken && !b.m_destroyed && b.isActiveAndEnabled)
                {
                    b.m_started = true;
                    object result = Call(b, "Start");
                    IEnumerator routine = result as IEnumerator;
                    if (routine != null) { StartCoroutine(b, routine, "Start"); }
                }
            }

            // FixedUpdate runs exactly once per Step, whatever deltaTime is. Unity instead runs it
            // zero or more times in a frame to keep pace with its fixed timestep.
            CallAll("FixedUpdate");
            Triggers.Step();
            CallAll("Update");
            RunInvokes();
            RunCoroutines(false);
            CallAll("LateUpdate");
            RunCoroutines(true);
            RunPendingDestroys();
        }

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (b.m_started && !b.m_destroyed && b.isActiveAndEnabled) { Call(b, message); }
            }
        }

        #endregion

        #region Scenes

        internal static AsyncOperation QueueLoad(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            s_pendingLoads.Add(new KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        private static void RunPendingLoads()
        {
            while (s_pendingLoads.Count > 0)
            {
                var load = s_pendingLoads[0];
                s_pendingLoads.RemoveAt(0);
                LoadScene(load.Key);
                // A queued load always completes whole at the start of the next Step, and
                // allowSceneActivation is not read here. In Unity, a load with
                // allowSceneActivation false halts at progress 0.9 with isDone false.
                load.Value.progress = 1f;
                load.Value.isDone = true;
            }
        }

        /// <summary>Runs the scene loader now; the scene's objects wake once all of them exist.</summary>
        public static void LoadScene(string sceneName)
        {
            LoadedScenes.Add(sceneName);
            if (SceneLoader == null)
            {
                Debug.LogWarning(string.Format("Level '{0}' couldn't be loaded: no scene loader is registered", sceneName));
                return;
            }
            Batch(() => SceneLoader(sceneName));
        }

        /// <summary>Creates objects whose Awake and OnEnable run after the whole batch exists, as for a loaded scene.</summary>
        public static void Batch(Action build)
        {
            s_batchDepth++;
            try { build(); }
            finally
            {
                if (--s_batchDepth == 0)
                {
                    GameObject[] objects = s_batchObjects.ToArray();
                    s_batchObjects.Clear();
                    foreach (GameObject go in objects)
                    {
                        if (!go.m_destroyed && go.activeInHierarchy) { Activate(go, false); }
                    }
                }
            }
        }

        /// <summary>Objects created inside this call are assets (prefabs): outside the scene, never woken.</summary>
        public static T AsAssets<T>(Func<T> build)
        {
            s_assetDepth++;
            try { return build(); }
            finally { s_assetDepth--; }
        }

        internal static bool CreatingAssets { get { return s_assetDepth > 0; } }

        #endregion

        #region Registry

        internal static void Register(GameObject go)
        {
            if (go.m_isAsset) { return; }
            s_gameObjects.Add(go);
            if (s_batchDepth > 0) { s_batchObjects.Add(go); }
        }

        internal static void Register(Object o)
        {
            if (!CreatingAssets) { s_otherObjects.Add(o); }
        }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            return s_gameObjects.Where(g => !g.m_destroyed).ToArray();
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
            {
                foreach (GameObject go in SceneObjects())
                {
                    if (!go.activeInHierarchy) { continue; }
                    if (type.IsInstanceOfType(go)) { yield return go; }
                    foreach (Component c in go.GetComponents(type)) { yield return c; }
                }
            }
            else if (type == typeof(GameObject))
            {
                foreach (GameObject go in SceneObjects())
                {
                    if (go.activeInHierarchy) { yield return go; }
                }
            }
            foreach (Object o in s_otherObjects.ToArray())
            {
                if (!o.m_destroyed && type.IsInstanceOfType(o)) { yield return o; }
            }
        }

        #endregion

        #region Lifecycle

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.gameObject;
            if (go.m_isAsset) { return; }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null) { s_behaviours.Add(mb); }
            if (s_batchDepth == 0 && go.activeInHierarchy) { Wake(c); }
        }

        private static void Wake(Component c)
        {
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                Call(c, "Awake");
            }
            Behaviour b = c as Behaviour;
            if (b != null && !b.m_destroyed && b.enabled && !b.m_enableCalled && b.gameObject.activeInHierarchy)
            {
                b.m_enableCalled = true;
                Call(b, "OnEnable");
            }
        }

        private static void Sleep(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b != null && b.m_enableCalled)
            {
                b.m_enableCalled = false;
                Call(b, "OnDisable");
            }
        }

        private static void Activate(GameObject go, bool recursive)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (!c.m_destroyed && go.activeInHierarchy) { Wake(c); }
            }
            if (!recursive) { return; }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                if (child.gameObject.activeInHierarchy) { Activate(child.gameObject, true); }
            }
        }

        private static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                Sleep(c);
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null) { StopCoroutines(mb, x => true); }
            }
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                if (child.gameObject.m_activeSelf) { Deactivate(child.gameObject); }
            }
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            if (go.m_isAsset) { return; }
            bool isActive = go.activeInHierarchy;
            if (isActive == wasActive) { return; }
            if (isActive)
            {
                if (s_batchDepth > 0) { s_batchObjects.AddRange(go.GetComponentsInChildren<Transform>().Select(t => t.gameObject)); }
                else { Activate(go, true); }
            }
            else { Deactivate(go); }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || b.gameObject.m_isAsset || !b.gameObject.activeInHierarchy || !b.m_awoken) { return; }
            if (b.enabled) { Wake(b); } else { Sleep(b); }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void RunPendingDestroys()
        {
            var due = s_pendingDestroy.Where(p => p.Value <= Time.time).ToArray();
            s_pendingDestroy.RemoveAll(p => p.Value <= Time.time);
            foreach (var p in due) { DestroyNow(p.Key); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed) { return; }
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                foreach (Transform child in go.transform.m_children.ToArray()) { DestroyNow(child.gameObject); }
                bool wasActive = go.activeInHierarchy;
                foreach (Component c in go.m_components.ToArray()) { DestroyComponent(c, wasActive); }
                if (go.transform.m_parent != null) { go.transform.m_parent.m_children.Remove(go.transform); }
                go.m_destroyed = true;
                s_gameObjects.Remove(go);
            }
            else if (comp != null)
            {
                if (comp is Transform) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
                DestroyComponent(comp, comp.gameObject.activeInHierarchy);
                comp.gameObject.m_components.Remove(comp);
            }
            else
            {
                if (!obj.m_destroyed && s_otherObjects.Contains(obj)) { Call(obj, "OnDisable"); Call(obj, "OnDestroy"); }
                obj.m_destroyed = true;
                s_otherObjects.Remove(obj);
            }
        }

        private static void DestroyComponent(Component c, bool wasActive)
        {
            if (c.m_destroyed) { return; }
            if (wasActive) { Sleep(c); }
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                StopCoroutines(mb, x => true);
                CancelInvoke(mb, null);
            }
            if (c.m_awoken && !(c is Transform)) { Call(c, "OnDestroy"); }
            c.m_destroyed = true;
            if (mb != null) { s_behaviours.Remove(mb); }
        }

        /// <summary>Destroys every object and clears the engine's state: a fresh start for a test.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_gameObjects.ToArray())
            {
                if (!go.m_destroyed && go.transform.m_parent == null) { DestroyNow(go); }
            }
            foreach (Object o in s_otherObjects.ToArray()) { DestroyNow(o); }
            s_gameObjects.Clear();
            s_otherObjects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_pendingDestroy.Clear();
            s_pendingLoads.Clear();
            s_batchObjects.Clear();
            s_batchDepth = 0;
            LoadedScenes.Clear();
            QuitRequested = false;
            LastOpenedURL = null;
            Time.Reset();
            Input.Reset();
            Triggers.Reset();
        }

        #endregion

        #region Application messages

        /// <summary>Sends OnApplicationPause(paused) to every active behaviour, as when the app is backgrounded.</summary>
        public static void SendApplicationPause(bool paused) { Broadcast("OnApplicationPause", paused); }

        public static void SendApplicationFocus(bool focus) { Broadcast("OnApplicationFocus", focus); }

        public static void SendApplicationQuit() { Broadcast("OnApplicationQuit", null); }

        /// <summary>The app sent to the background (true) or brought back, as the engine tells it: focus is lost, then the app pauses; it resumes, then focus comes back.</summary>
        public static void SendApplicationBackground(bool background)
        {
            if (background) { SendApplicationFocus(false); SendApplicationPause(true); }
            else { SendApplicationPause(false); SendApplicationFocus(true); }
        }

        /// <summary>The app ends (Application.Quit, or the player closes it): OnApplicationQuit goes out once.</summary>
        public static void Quit()
        {
            if (QuitRequested) { return; }
            QuitRequested = true;
            SendApplicationQuit();
        }

        private static void Broadcast(string message, object arg)
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (!b.m_destroyed && b.gameObject.activeInHierarchy)
                {
                    MethodInfo m = FindMethod(b.GetType(), message, arg == null ? 0 : 1);
                    if (m != null) { Invoke(b, m, arg == null ? null : new[] { arg }); }
                }
            }
        }

        #endregion

        #region Messages

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            string key = type.FullName + ":" + name + ":" + parameterCount;
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found)) { return found; }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition);
                if (found != null) { break; }
            }
            s_methods[key] = found;
            return found;
        }

        internal static object Call(Object target, string message)
        {
            MethodInfo m = FindMethod(target.GetType(), message, 0);
            return m == null ? null : Invoke(target, m, null);
        }

        private static object Invoke(Object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target);
                return null;
            }
        }

        internal static bool SendMessage(GameObject go, string methodName, object value)
        {
            bool any = false;
            foreach (Component c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_destroyed) { continue; }
                MethodInfo m = FindMethod(c.GetType(), methodName, 1);
                if (m != null && (value == null || m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
                {
                    Invoke(c, m, new[] { value });
                    any = true;
                    continue;
                }
                m = FindMethod(c.GetType(), methodName, 0);
                if (m != null)
                {
                    Invoke(c, m, null);
                    any = true;
                }
            }
            return any;
        }

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine co = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = methodName };
            s_coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_owner == (object)owner && match(co))
                {
                    co.m_done = true;
                    s_coroutines.Remove(co);
                }
            }
        }

        private static void Advance(Coroutine co)
        {
            bool more;
            try
            {
                more = co.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e, co.m_owner);
                more = false;
            }
            if (!more || co.m_done)
            {
                co.m_done = true;
                s_coroutines.Remove(co);
                return;
            }
            object current = co.m_routine.Current;
            co.m_wait = current;
            co.m_resumeFrame = Time.frameCount + 1;
            WaitForSeconds wfs = current as WaitForSeconds;
            if (wfs != null) { co.m_resumeTime = Time.time + wfs.m_Seconds; }
            IEnumerator nested = current as IEnumerator;
            if (nested != null && !(current is CustomYieldInstruction))
            {
                co.m_wait = StartCoroutine(co.m_owner, nested, null);
            }
            // As the engine does, a routine that waits on a coroutine already finished goes on at once.
            Coroutine waited = co.m_wait as Coroutine;
            if (waited != null && waited.m_done) { Advance(co); }
        }

        private static bool Ready(Coroutine co, bool endOfFrame)
        {
            object w = co.m_wait;
            if (w is WaitForEndOfFrame) { return endOfFrame; }
            if (endOfFrame) { return false; }
            if (w is WaitForSeconds) { return Time.time >= co.m_resumeTime; }
            if (w is Coroutine) { return ((Coroutine)w).m_done; }
            if (w is AsyncOperation) { return ((AsyncOperation)w).isDone; }
            if (w is CustomYieldInstruction) { return !((CustomYieldInstruction)w).keepWaiting; }
            // A WaitForFixedUpdate reaches this line and resumes like a yield of null, in the next
            // Step's pass after Update. Unity instead resumes it right after that frame's
            // FixedUpdate calls.
            return Time.frameCount >= co.m_resumeFrame;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done) { continue; }
                if (co.m_owner == null)
                {
                    co.m_done = true;
                    s_coroutines.Remove(co);
                    continue;
                }
                if (Ready(co, endOfFrame)) { Advance(co); }
            }
        }

        #endregion

        #region Invoke

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_invokes.Add(new InvokeEntry { Owner = owner, Method = method, Time = UnityEngine.Time.time + time, Repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            s_invokes.RemoveAll(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return s_invokes.Any(i => i.Owner == (object)owner && (method == null || i.Method == method));
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry i in s_invokes.ToArray())
            {
                if (!s_invokes.Contains(i) || i.Time > Time.time) { continue; }
                if (i.Owner == null) { s_invokes.Remove(i); continue; }
                if (i.Repeat > 0f) { i.Time += i.Repeat; } else { s_invokes.Remove(i); }
                if (i.Owner.gameObject.activeInHierarchy) { Call(i.Owner, i.Method); }
            }
        }

        #endregion
    }
}
