// Stand-in for the Unity engine: the runtime (messages, blank scene rule, copies, destruction, player loop) and the Host API.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    // What the start program and the tests drive.
    public static class Host
    {
        public const float Step = 1f / 30f;
        public static bool RealTime;
        public static void RegisterScene(string name, Action build) => Engine.Scenes[name] = build;
        public static void LoadScene(string name) => Engine.PendingScene = name;
        public static void Frame() => Engine.Frame();
        public static int InFlight => Volatile.Read(ref WWW.inFlight);
        public static void Reset() => Engine.Reset();

        // A blank engine object of that type, as a scene's blank reference is (a child of owner where it is one).
        public static object Blank(Type t, string name, GameObject owner) => Engine.Blank(t, name, owner);

        public static bool Holds(GameObject g, Type t) => g.comps.Any(c => !c.destroyed && t.IsInstanceOfType(c));

        // The device pausing (true) or resuming (false) the application: OnApplicationPause to each live behaviour.
        public static void Pause(bool paused)
        {
            foreach (var b in Engine.All.ToArray().SelectMany(g => g.comps.ToArray()).OfType<MonoBehaviour>().Where(b => b.live))
            {
                var m = b.GetType().GetMethod("OnApplicationPause", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(bool) }, null);
                try { m?.Invoke(b, new object[] { paused }); } catch (Exception e) { Engine.Error(e); }
            }
        }

        // A prefab: an object outside the scene, copied by Instantiate.
        public static GameObject Asset(string name) => new GameObject(name, false);

        // The object at a path of names ("Root/Child/Row(Clone)#2": '#n' is the n-th of that name, from 1),
        // active ones first; null where there is none.
        public static GameObject At(string path)
        {
            GameObject hit = null;
            var p = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0) return null;
            var roots = Engine.All.Where(g => !g.destroyed && g.transform.par == null).Select(g => g.transform);
            foreach (var root in Nth(roots, p[0]))
            {
                var t = root;
                for (int i = 1; i < p.Length && t != null; i++) t = Nth(t.kids.Where(k => !k.destroyed), p[i]).FirstOrDefault();
                if (t != null && (hit == null || !hit.activeInHierarchy)) hit = t.go;
            }
            return hit;
        }

        static IEnumerable<Transform> Nth(IEnumerable<Transform> all, string part)
        {
            int hash = part.LastIndexOf('#');
            if (hash < 0 || !int.TryParse(part.Substring(hash + 1), out int n)) return all.Where(t => t.name == part);
            var named = all.Where(t => t.name == part.Substring(0, hash)).ToList();
            return n >= 1 && n <= named.Count ? new[] { named[n - 1] } : new Transform[0];
        }
    }

    internal static class Engine
    {
        internal static readonly Assembly StubAsm = typeof(Object).Assembly;
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Ticking = new List<MonoBehaviour>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        internal static string ActiveScene = "", PendingScene;
        internal static bool Building;
        internal static int FrameCount;
        internal static float Now;
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        static double lastFrame;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // ---- screen lines ----
        internal static void Line(string s)
        {
            Console.Out.WriteLine(s.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\\n"));
            Console.Out.Flush();
        }

        internal static void Error(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Line($"[error] {e.GetType().Name}: {e.Message} at {Where(e)}");
        }

        // The top frame of the game's code (a frame with source, outside the stand-ins), else the top frame.
        static string Where(Exception e)
        {
            var frames = new System.Diagnostics.StackTrace(e, true).GetFrames();
            var f = frames.FirstOrDefault(x => x.GetFileName() != null && x.GetMethod()?.DeclaringType?.Assembly != StubAsm) ?? frames.FirstOrDefault();
            var m = f?.GetMethod();
            if (m == null) return "?";
            string name = Inner(m.Name) ?? m.Name;
            var t = m.DeclaringType;
            while (t != null && t.Name.StartsWith("<") && t.DeclaringType != null) { name = Inner(t.Name) ?? name; t = t.DeclaringType; }
            var file = f.GetFileName();
            return $"{t?.FullName}.{name}" + (file != null ? $" ({System.IO.Path.GetFileName(file)}:{f.GetFileLineNumber()})" : "");
        }
        static string Inner(string n) => n.StartsWith("<") && n.IndexOf('>') > 1 ? n.Substring(1, n.IndexOf('>') - 1) : null;

        internal static string PathOf(Transform t) => t.par == null ? t.name : PathOf(t.par) + "/" + t.name;

        // ---- messages (Awake, OnEnable, Start, Update, OnDisable, OnDestroy), found by name ----
        static readonly Dictionary<(Type, string), MethodInfo> msgs = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Msg(Type type, string name)
        {
            if (msgs.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(EventSystems.UIBehaviour); t = t.BaseType)
                m = t.GetMethods(Fields).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
            return msgs[(type, name)] = m;
        }

        static object Send(Behaviour b, string name)
        {
            var m = Msg(b.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(b, null); } catch (Exception e) { Error(e); return null; }
        }

        internal static bool Ticks(MonoBehaviour m) => Msg(m.GetType(), "Start") != null || Msg(m.GetType(), "Update") != null;

        // Awake on the first activation, OnEnable when enabled and active.
        internal static void Activate(Behaviour b)
        {
            if (Building) return; // a scene wakes once it is whole, its fields set
            if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
            if (b.en && !b.live && !b.destroyed && b.go.activeInHierarchy) { b.live = true; Send(b, "OnEnable"); }
        }

        internal static void Deactivate(Behaviour b)
        {
            if (b.live) { b.live = false; Send(b, "OnDisable"); }
        }

        internal static void Propagate(GameObject g, bool on)
        {
            foreach (var c in g.comps.ToArray())
            {
                if (g.activeInHierarchy != on) return;
                if (c is Behaviour b && !b.destroyed)
                {
                    if (on) Activate(b);
                    else { Deactivate(b); if (b is MonoBehaviour m) m.epoch++; }
                }
            }
            if (g.activeInHierarchy != on) return;
            foreach (var k in g.transform.kids.ToArray()) if (k.go.self && !k.destroyed) Propagate(k.go, on);
        }

        // ---- blank scene rule ----
        internal static bool Serialized(FieldInfo f) =>
            !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        internal static void Fill(Component c)
        {
            for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    // A serialized reference left null gets a blank object here: a GameObject or
                    // component becomes a child named after the field. In Unity, an unassigned
                    // reference stays null. A string becomes "" and an array or List an empty one.
                    if (!Serialized(f) || f.GetValue(c) != null) continue;
                    var v = Blank(f.FieldType, f.Name, c.go);
                    if (v != null) f.SetValue(c, v);
                }
        }

        internal static object Blank(Type ft, string name, GameObject owner)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (!typeof(Object).IsAssignableFrom(ft) || ft.Assembly != StubAsm || ft.IsAbstract || ft == typeof(Object)) return null;
            if (ft == typeof(GameObject)) return Child(owner, name);
            if (typeof(Component).IsAssignableFrom(ft)) return Child(owner, name).Get(ft);
            var o = (Object)Activator.CreateInstance(ft, true);
            o.name = name;
            return o;
        }

        internal static GameObject Child(GameObject owner, string name)
        {
            var g = new GameObject(name) { asset = owner.asset };
            g.transform.Attach(owner.transform);
            if (g.asset) All.Remove(g);
            return g;
        }

        // ---- Instantiate: copy the tree; engine components by memberwise copy, the game's by their serialized fields ----
        internal static GameObject Clone(GameObject src, Dictionary<Object, Object> map)
        {
            var root = CloneTree(src, null, map);
            root.name = src.name + "(Clone)";
            root.transform.localPosition = src.transform.position;
            foreach (var kv in map.ToArray())
                if (kv.Key is Component o && o.GetType().Assembly != StubAsm)
                    for (var t = o.GetType(); t != null && t.Assembly != StubAsm; t = t.BaseType)
                        foreach (var f in t.GetFields(Fields))
                            if (Serialized(f)) f.SetValue(kv.Value, Remap(f.GetValue(o), map));
            if (root.activeInHierarchy) Propagate(root, true);
            return root;
        }

        static GameObject CloneTree(GameObject s, Transform parent, Dictionary<Object, Object> map)
        {
            var g = new GameObject(s.name) { self = s.self };
            map[s] = g;
            map[s.transform] = g.transform;
            g.transform.CopyFrom(s.transform);
            g.transform.Attach(parent);
            foreach (var sc in s.comps)
            {
                if (sc is Transform || sc.destroyed) continue;
                var c = sc.GetType().Assembly == StubAsm ? (Component)sc.Copy() : (Component)Activator.CreateInstance(sc.GetType(), true);
                c.go = g;
                c.destroyed = c.dying = false;
                if (c is Behaviour b) { b.en = ((Behaviour)sc).en; b.awoken = b.live = false; }
                if (c is MonoBehaviour m) { m.started = false; m.epoch = 0; if (Ticks(m)) Ticking.Add(m); }
                c.OnCloned();
                g.comps.Add(c);
                map[sc] = c;
            }
            foreach (var k in s.transform.kids) if (!k.destroyed) CloneTree(k.go, g.transform, map);
            return g;
        }

        /// <summary>
        /// Only Object references, one-dimensional arrays and generic lists are remapped or copied.
        /// Any other serialized class instance is shared between original and copy, unlike Unity,
        /// which copies serializable classes by value on Instantiate.
        /// </summary>
        static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var n) ? n : o;
                case Array a when a.Rank == 1:
                    var copy = (Array)a.Clone();
                    for (int i = 0; i < copy.Length; i++) if (copy.GetValue(i) is Object x) copy.SetValue(Remap(x, map), i);
                    return copy;
                case IList l when v.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) list.Add(Remap(x, map));
                    return list;
                default: return v;
            }
        }

        // ---- search ----
        internal static IEnumerable<Object> FindAll(Type t)
        {
            for (int i = 0; i < All.Count; i++)
            {
                var g = All[i];
                if (g.destroyed || !g.activeInHierarchy) continue;
                if (t.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.comps) if (!c.destroyed && t.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- destruction: OnDisable, then OnDestroy, children too ----
        internal static void Kill(GameObject g)
        {
            g.transform.par?.kids.Remove(g.transform);
            KillTree(g);
        }

        static void KillTree(GameObject g)
        {
            if (g.destroyed) return;
            var cs = g.comps.ToArray();
            foreach (var c in cs) if (c is Behaviour b) { Deactivate(b); if (b is MonoBehaviour m) m.epoch++; }
            foreach (var c in cs) if (c is Behaviour b && b.awoken) Send(b, "OnDestroy");
            foreach (var c in cs) c.destroyed = true;
            g.destroyed = true;
            foreach (var k in g.transform.kids.ToArray()) KillTree(k.go);
        }

        static void KillComponent(Component c)
        {
            // Destroying a Transform is ignored here, without the error Unity logs.
            if (c is Transform) { c.dying = false; return; }
            if (c is Behaviour b)
            {
                Deactivate(b);
                if (b is MonoBehaviour m) m.epoch++;
                if (b.awoken) Send(b, "OnDestroy");
            }
            c.destroyed = true;
            c.go.comps.Remove(c);
        }

        static void Flush()
        {
            while (PendingDestroy.Count > 0)
            {
                var list = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (var o in list)
                    if (o is GameObject g) Kill(g);
                    else if (o is Component c) { if (!c.destroyed) KillComponent(c); }
                    else o.destroyed = true;
            }
            All.RemoveAll(g => g.destroyed);
        }

        // ---- coroutines ----
        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator it, string name)
        {
            if (it == null) return null;
            if (owner.go == null || owner.destroyed || !owner.go.activeInHierarchy)
            {
                Line($"[error] Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, it = it, name = name, epoch = owner.epoch };
            Routines.Add(c);
            Resume(c);
            return c;
        }

        static void Resume(Coroutine c)
        {
            object y;
            try
            {
                if (!c.it.MoveNext()) { End(c); return; }
                y = c.it.Current;
            }
            catch (Exception e) { Error(e); End(c); return; }
            c.readyFrame = FrameCount + 1;
            c.wait = y;
            if (y is WaitForSeconds w) c.until = Now + w.seconds;
            else if (y is IEnumerator nested) c.wait = StartRoutine(c.owner, nested, null);
        }

        // A routine that ends lets the ones waiting on it go on at once.
        static void End(Coroutine c)
        {
            c.done = true;
            foreach (var p in Routines.ToArray())
                if (!p.done && p.wait == c && FrameCount >= p.readyFrame && Alive(p)) Resume(p);
        }

        static bool Alive(Coroutine c) => c.epoch == c.owner.epoch && !c.owner.destroyed && c.owner.go.activeInHierarchy;

        /// <summary>
        /// Any other yield, WaitForEndOfFrame included, is ready at the next frame's coroutine
        /// pass, unlike Unity, which resumes WaitForEndOfFrame at the end of the same frame.
        /// </summary>
        static bool Ready(Coroutine c) => FrameCount >= c.readyFrame && c.wait switch
        {
            WaitForSeconds _ => Now >= c.until - 1e-4f,
            WWW w => w.isDone,
            Coroutine k => k.done,
            _ => true,
        };

        // ---- the player loop ----
        static bool Runs(MonoBehaviour b) => !b.destroyed && !b.dying && b.en && b.go != null && !b.go.dying && b.go.activeInHierarchy;

        internal static void Frame()
        {
            Flush();
            if (PendingScene != null) { var n = PendingScene; PendingScene = null; LoadNow(n); }
            Ticking.RemoveAll(b => b.destroyed);
            var snap = Ticking.ToArray();
            foreach (var b in snap)
                if (!b.started && Runs(b))
                {
                    b.started = true;
                    if (Send(b, "Start") is IEnumerator e) b.StartCoroutine(e);
                }
            foreach (var b in snap) if (b.started && Runs(b)) Send(b, "Update");
            foreach (var c in Routines.ToArray())
            {
                if (c.done) continue;
                if (!Alive(c)) c.done = true;
                else if (Ready(c)) Resume(c);
            }
            Routines.RemoveAll(c => c.done);
            Flush();
            FrameCount++;
            Now = FrameCount * Host.Step;
            // Real time: frames take Step each. Fast: only while a request is in flight.
            if (Host.RealTime || Host.InFlight > 0)
            {
                var wait = lastFrame + Host.Step - clock.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            lastFrame = clock.Elapsed.TotalSeconds;
        }

        static void LoadNow(string name)
        {
            if (!Scenes.TryGetValue(name, out var build)) { Line($"[error] scene not registered: {name}"); return; }
            foreach (var g in All.ToArray()) if (!g.destroyed && g.transform.par == null && !g.keep) Kill(g);
            Flush();
            ActiveScene = name;
            Line($"[scene] {name}");
            int first = All.Count;
            Building = true;
            try { build(); } catch (Exception e) { Error(e); }
            finally { Building = false; }
            foreach (var g in All.Skip(first).ToArray())
                if (!g.destroyed && g.transform.par == null && g.activeInHierarchy) Propagate(g, true);
        }

        internal static void Reset()
        {
            foreach (var g in All.ToArray()) if (!g.destroyed && g.transform.par == null) Kill(g);
            All.Clear();
            Ticking.Clear();
            Routines.Clear();
            PendingDestroy.Clear();
            Scenes.Clear();
            PendingScene = null;
            ActiveScene = "";
            FrameCount = 0;
            Now = 0;
            PlayerPrefs.Forget();
        }
    }
}
