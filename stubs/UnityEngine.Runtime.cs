// Stand-in for the Unity player loop (UnityEngine, UnityEngine.SceneManagement): the host's API to register and
// load scenes and run frames, messages found by name (Awake, OnEnable, Start, Update, OnDisable, ...),
// coroutines, Destroy at the end of the frame, and SceneManager.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    /// <summary>For the host only: what the Unity player does (scenes, frames, application events).</summary>
    public static class Host
    {
        /// <summary>For the host only: the fixed frame length (Time.deltaTime).</summary>
        public static float DeltaTime => 0.02f;

        /// <summary>For the host only: build() creates the scene's objects with new GameObject/AddComponent;
        /// Awake/OnEnable wait until it returns.</summary>
        public static void RegisterScene(string name, Action build) { Engine.scenes[name] = build; }

        /// <summary>For the host only: like SceneManager.LoadScene (at the end of the frame inside one, else now).</summary>
        public static void LoadScene(string name)
        {
            if (Engine.inFrame) Engine.pendingScene = name;
            else Engine.Load(name);
        }

        /// <summary>For the host only: one frame (Start, Update, coroutines, then Destroy and scene loads).</summary>
        public static void Frame() { Engine.Frame(); }

        /// <summary>For the host only: runs frames until that much game time has passed.</summary>
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / DeltaTime - 1e-3);
            for (int i = 0; i < frames; i++) Engine.Frame();
        }

        /// <summary>For the host only: OnApplicationPause(paused) to every active behaviour.</summary>
        public static void Pause(bool paused) { Engine.Broadcast("OnApplicationPause", paused); }

        /// <summary>For the host only: OnApplicationQuit to every active behaviour.</summary>
        public static void Quit() { Engine.Broadcast("OnApplicationQuit", null); }

        /// <summary>For the host only: forgets every scene, object, time, input and the PlayerPrefs cache.</summary>
        public static void Reset() { Engine.Reset(); }

        /// <summary>For the host only: detaches root (with its children) from the scene and makes it an asset:
        /// no messages, not found by FindObjectsOfType; Instantiate(prefab) makes a clone in the scene.
        /// Build prefabs inside a scene's build() so that they never get Awake.</summary>
        public static GameObject MakePrefab(GameObject root)
        {
            root.transform.Siblings().Remove(root.transform);
            root.transform.parentT = null;
            foreach (var t in root.GetComponentsInChildren<Transform>(true)) t.gameObject.asset = true;
            return root;
        }
    }

    /// <summary>The player loop behind Host, GameObject and MonoBehaviour.</summary>
    static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<MonoBehaviour> ticking = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Object> doomed = new List<Object>();
        internal static readonly List<Animation> animations = new List<Animation>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static bool building, inFrame;
        internal static int frame;
        internal static string pendingScene;
        internal static AsyncOperation pendingAsync;

        internal static double Now => frame * (double)Host.DeltaTime;

        static bool Live(GameObject g) => !g.destroyed && !g.asset && !building && g.activeInHierarchy;
        static bool Runs(MonoBehaviour b) => b.m_Enabled && !b.destroyed && Live(b.gameObject);

        // ---- messages ----

        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && found == null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) { found = m; break; }
            return methods[(type, name)] = found;
        }

        /// <summary>Calls the method of that name if the target has one; an IEnumerator result runs as a coroutine.</summary>
        internal static void Send(object target, string name, object arg)
        {
            var m = Method(target.GetType(), name);
            if (m == null) return;
            try
            {
                var r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 1 ? new[] { arg } : null, null);
                if (r is IEnumerator e && target is MonoBehaviour b) b.StartCoroutine(e);
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void Activation(GameObject g, bool active)
        {
            if (g.asset || building || g.destroyed) return;
            if (active) WakeTree(g); else SleepTree(g);
        }

        static void WakeTree(GameObject g)
        {
            foreach (var c in g.components.ToArray()) Wake(c);
            foreach (var k in g.transform.kids.ToArray()) if (k.gameObject.self) WakeTree(k.gameObject);
        }

        /// <summary>Awake once, then OnEnable if enabled, when the object is active in the scene.</summary>
        internal static void Wake(Component c)
        {
            if (c is Animation a && a.clip != null && Live(a.gameObject)) a.Play();
            if (!(c is MonoBehaviour b) || b.destroyed || !Live(b.gameObject)) return;
            if (!b.awoken)
            {
                b.awoken = true;
                if (Method(b.GetType(), "Start") != null || Method(b.GetType(), "Update") != null) ticking.Add(b);
                Send(b, "Awake", null);
                Send(b, "OnApplicationPause", false); // Unity: every behaviour gets it while initializing, just after Awake
            }
            if (b.m_Enabled && !b.onEnableSent && Live(b.gameObject)) { b.onEnableSent = true; Send(b, "OnEnable", null); }
        }

        static void SleepTree(GameObject g)
        {
            foreach (var c in g.components.ToArray())
                if (c is MonoBehaviour b)
                {
                    StopCoroutines(b);
                    if (b.onEnableSent) { b.onEnableSent = false; Send(b, "OnDisable", null); }
                }
            foreach (var k in g.transform.kids.ToArray()) if (k.gameObject.self) SleepTree(k.gameObject);
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (!b.awoken || !Live(b.gameObject)) return;
            if (b.m_Enabled && !b.onEnableSent) { b.onEnableSent = true; Send(b, "OnEnable", null); }
            else if (!b.m_Enabled && b.onEnableSent) { b.onEnableSent = false; Send(b, "OnDisable", null); }
        }

        internal static void Broadcast(string message, object arg)
        {
            foreach (var b in Find<MonoBehaviour>(typeof(MonoBehaviour)))
                if (b.awoken && Runs(b)) Send(b, message, arg);
        }

        /// <summary>Components of that type on active objects of the scene, in hierarchy order.</summary>
        internal static List<T> Find<T>(Type type)
        {
            var list = new List<T>();
            void Walk(GameObject g)
            {
                if (!g.self || g.destroyed) return;
                foreach (var c in g.components) if (type.IsInstanceOfType(c)) list.Add((T)(object)c);
                foreach (var k in g.transform.kids) Walk(k.gameObject);
            }
            foreach (var g in roots.ToArray()) Walk(g);
            return list;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine)
        {
            if (b.destroyed || b.gameObject.asset || !b.gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + b.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = b, routine = routine };
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour b)
        {
            foreach (var c in coroutines) if (c.owner == (object)b) c.done = true;
        }

        static void Step(Coroutine c)
        {
            try
            {
                if (c.routine.MoveNext())
                {
                    c.wait = c.routine.Current;
                    c.frame = frame;
                    if (c.wait is WaitForSeconds w) c.until = Now + w.seconds;
                    return;
                }
            }
            catch (Exception e) { Debug.LogException(e); }
            c.done = true;
        }

        /// <summary>Not in the frame it yielded; null waits one frame, WaitForSeconds game time (1e-4 s slack for
        /// float frame lengths), WWW/AsyncOperation until done, a Coroutine until it ends.</summary>
        static bool Ready(Coroutine c)
        {
            if (c.frame == frame) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return Now + 1e-4 >= c.until;
                case WWW w: return w.isDone;
                case AsyncOperation a: return a.isDone;
                case Coroutine k: return k.done;
                default: return true;
            }
        }

        // ---- frames, Destroy, scenes ----

        internal static void Frame()
        {
            inFrame = true;
            frame++;
            Input.NextFrame();
            for (int i = 0; i < ticking.Count; i++)
            {
                var b = ticking[i];
                if (!b.started && Runs(b)) { b.started = true; Send(b, "Start", null); }
            }
            int n = ticking.Count;
            for (int i = 0; i < n; i++)
            {
                var b = ticking[i];
                if (b.started && Runs(b)) Send(b, "Update", null);
            }
            foreach (var c in coroutines.ToArray())
                if (!c.done && Ready(c)) Step(c);
            coroutines.RemoveAll(c => c.done);
            foreach (var a in animations.ToArray()) a.Tick();
            animations.RemoveAll(a => !a.isPlaying);
            while (doomed.Count > 0)
            {
                var o = doomed[0];
                doomed.RemoveAt(0);
                Kill(o);
            }
            ticking.RemoveAll(b => b.destroyed);
            if (pendingScene != null)
            {
                string s = pendingScene;
                pendingScene = null;
                Load(s);
            }
            else if (pendingAsync != null && pendingAsync.allowSceneActivation)
            {
                var op = pendingAsync;
                pendingAsync = null;
                Load(op.scene);
                op.isDone = true;
            }
            inFrame = false;
        }

        internal static void Destroy(Object o)
        {
            if (!(o is null) && !o.destroyed && !doomed.Contains(o)) doomed.Add(o);
        }

        /// <summary>OnDisable (if enabled and active), OnDestroy, then the object and its children are gone.</summary>
        static void Kill(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g)
            {
                if (g.activeInHierarchy && !g.asset) SleepTree(g);
                g.transform.Siblings().Remove(g.transform);
                Bury(g);
            }
            else if (o is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour b)
                {
                    StopCoroutines(b);
                    if (b.onEnableSent) { b.onEnableSent = false; Send(b, "OnDisable", null); }
                    if (b.awoken) Send(b, "OnDestroy", null);
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else o.destroyed = true;
        }

        static void Bury(GameObject g)
        {
            foreach (var k in g.transform.kids.ToArray()) Bury(k.gameObject);
            foreach (var c in g.components.ToArray())
            {
                if (c is MonoBehaviour b && b.awoken) Send(b, "OnDestroy", null);
                c.destroyed = true;
            }
            g.destroyed = true;
        }

        /// <summary>Destroys the scene's objects, runs the scene's build, then Awake/OnEnable in hierarchy order.</summary>
        internal static void Load(string name)
        {
            if (!scenes.TryGetValue(name, out var build)) throw new ArgumentException("Scene '" + name + "' is not registered.");
            foreach (var g in roots.ToArray()) Kill(g);
            doomed.Clear();
            coroutines.RemoveAll(c => c.done);
            ticking.RemoveAll(b => b.destroyed);
            building = true;
            try { build(); }
            finally { building = false; }
            foreach (var g in roots.ToArray()) if (g.self) WakeTree(g);
        }

        internal static void Reset()
        {
            roots.Clear(); scenes.Clear(); ticking.Clear(); coroutines.Clear(); doomed.Clear(); animations.Clear();
            building = inFrame = false;
            frame = 0;
            pendingScene = null;
            pendingAsync = null;
            Input.Reset();
            PlayerPrefs.Forget();
            EventSystem.current = null;
            EventSystem.HostCovers.Clear();
            AudioSource.HostOneShots = 0;
            AudioSource.HostLastOneShot = null;
            Application.LastOpenedURL = null;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Replaces the scene's objects with the registered scene at the end of the frame.</summary>
        public static void LoadScene(string sceneName) { Host.LoadScene(sceneName); }

        /// <summary>Done at the end of the first frame in which allowSceneActivation is true.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation { scene = sceneName };
            Engine.pendingAsync = op;
            return op;
        }
    }
}
