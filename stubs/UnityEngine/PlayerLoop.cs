// Stand-in for the Unity engine: the player loop (messages, coroutines, invokes, destruction), Time, yield instructions, and the host's Player surface.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)Player.clock.Elapsed.TotalSeconds; } }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation
    {
        public AsyncOperation() { isDone = true; }
        public bool isDone { get; protected set; }
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class Coroutine
    {
        readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        Coroutine parent;
        object wait;
        int waitFrame;
        float waitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal bool Ready()
        {
            if (done || wait is Coroutine || Time.frameCount <= waitFrame) return false;
            // Measured in real time here, so it ignores Time.timeScale, while Unity's
            // WaitForSeconds counts scaled game time.
            if (wait is WaitForSeconds) return Time.realtimeSinceStartup >= waitUntil;
            if (wait is AsyncOperation) return ((AsyncOperation)wait).isDone;
            if (wait is CustomYieldInstruction) return !((CustomYieldInstruction)wait).keepWaiting;
            return true;
        }

        // Runs the routine up to its next yield that has to wait.
        internal void Step()
        {
            while (!done)
            {
                bool more;
                try { more = routine.MoveNext(); }
                catch (Exception e) { Player.LogException(e); more = false; }
                if (!more || owner.destroyed) { Finish(); return; }
                wait = routine.Current;
                waitFrame = Time.frameCount;
                var custom = wait as CustomYieldInstruction;
                if (custom != null) { if (custom.keepWaiting) return; continue; }
                var nested = wait as IEnumerator;
                if (nested != null) wait = owner.StartCoroutine(nested);
                var child = wait as Coroutine;
                if (child != null)
                {
                    if (child.done) continue;
                    child.parent = this;
                    return;
                }
                var seconds = wait as WaitForSeconds;
                if (seconds != null) waitUntil = Time.realtimeSinceStartup + seconds.seconds;
                return;
            }
        }

        void Finish()
        {
            done = true;
            if (parent != null && !parent.done && !owner.destroyed) parent.Step();
        }

        internal bool OwnedBy(Component c) { return owner == (object)c; }
    }

    public static class Player
    {
        internal class Invocation { internal MonoBehaviour owner; internal string method; internal float next, rate; }

        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Object> pending = new List<Object>();
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        static double lastFrame = -1;

        public static int FrameRate = 30;
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static void RunFrames(int count) { for (int i = 0; i < count; i++) Frame(); }

        public static void Pause(bool paused) { SendAll("OnApplicationPause", false, paused); }

        public static void Quit()
        {
            SendAll("OnApplicationQuit", false);
            DestroyAll();
        }

        public static void Reset()
        {
            DestroyAll();
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            pending.Clear();
            Exceptions.Clear();
        }

        static void DestroyAll()
        {
            foreach (var go in objects.ToArray()) if (go.transform.parent == null) Destroy(go, true);
            foreach (var o in pending.ToArray()) Destroy(o, true);
            pending.Clear();
        }

        static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            if (lastFrame >= 0 && FrameRate > 0 && now - lastFrame < 1.0 / FrameRate)
            {
                Thread.Sleep((int)Math.Ceiling((1.0 / FrameRate - (now - lastFrame)) * 1000));
                now = clock.Elapsed.TotalSeconds;
            }
            Time.deltaTime = lastFrame < 0 ? 1f / Math.Max(FrameRate, 1) : (float)Math.Min(now - lastFrame, 1.0 / 3);
            lastFrame = now;
            Time.time += Time.deltaTime;
            Time.frameCount++;

            foreach (var c in Behaviours())
                if (c.on && !c.started) { c.started = true; Send(c, "Start"); }
            SendAll("Update", true);
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || Time.time < i.next || !i.owner.gameObject.activeInHierarchy) continue;
                if (i.rate > 0) i.next += i.rate; else invokes.Remove(i);
                Send(i.owner, i.method);
            }
            foreach (var co in coroutines.ToArray()) if (co.Ready()) co.Step();
            coroutines.RemoveAll(co => co.done);
            SendAll("LateUpdate", true);
            var cams = Behaviours().Select(b => b.GetComponent<Camera>()).Where(c => c != null && c.on).Distinct().OrderBy(c => c.depth).ToList();
            foreach (var cam in cams) SendTo(cam.gameObject, "OnPreRender");
            foreach (var cam in cams) SendTo(cam.gameObject, "OnPostRender");
            SendAll("OnGUI", true);
            // Deferred destruction runs here only after OnPreRender, OnPostRender and OnGUI have
            // been sent, whereas Unity finishes the frame's Destroy calls after the update loop
            // and before rendering.
            while (pending.Count > 0)
            {
                var batch = pending.ToArray();
                pending.Clear();
                foreach (var o in batch) Destroy(o, true);
            }
        }

        static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in objects.ToArray())
                if (go.activeInHierarchy) list.AddRange(go.comps.OfType<MonoBehaviour>());
            return list;
        }

        static void SendAll(string message, bool enabledOnly, params object[] args)
        {
            foreach (var c in Behaviours())
                if (!c.destroyed && c.go.activeInHierarchy && (!enabledOnly || c.on && c.started)) Send(c, message, args);
        }

        static void SendTo(GameObject go, string message)
        {
            foreach (var c in go.comps.OfType<MonoBehaviour>().ToArray()) if (c.on && c.started) Send(c, message);
        }

        // Finds a message by name whatever its access, in the class or any base class.
        static void Send(Component c, string message, params object[] args)
        {
            if (!(c is MonoBehaviour)) return;
            MethodInfo m;
            Dictionary<string, MethodInfo> byName;
            if (!methods.TryGetValue(c.GetType(), out byName)) methods[c.GetType()] = byName = new Dictionary<string, MethodInfo>();
            if (!byName.TryGetValue(message, out m))
            {
                for (Type t = c.GetType(); m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == message && x.GetParameters().Length == args.Length);
                byName[message] = m;
            }
            if (m == null) return;
            try
            {
                var r = m.Invoke(c, args) as IEnumerator;
                if (r != null) ((MonoBehaviour)c).StartCoroutine(r);
            }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
            catch (Exception e) { LogException(e); }
        }

        internal static void LogException(Exception e)
        {
            Exceptions.Add(e);
            Console.WriteLine(e);
        }

        // Brings a component's Awake / OnEnable / OnDisable up to date with its object's state.
        internal static void Refresh(Component c)
        {
            if (c.destroyed || c.dying || c.go.asset) return;
            if (c.go.activeInHierarchy && !c.awoken) { c.awoken = true; Send(c, "Awake"); }
            var b = c as Behaviour;
            bool on = c.go.activeInHierarchy && !c.destroyed && (b == null || b.enabled);
            if (on == c.on) return;
            c.on = on;
            Send(c, on ? "OnEnable" : "OnDisable");
        }

        internal static void ActiveChanged(GameObject go)
        {
            bool active = go.activeInHierarchy;
            foreach (var c in go.comps.ToArray())
            {
                Refresh(c);
                if (!active) StopAll(c);
            }
            foreach (var child in go.transform.children.ToArray()) if (child.go.active) ActiveChanged(child.go);
        }

        static void StopAll(Component c)
        {
            foreach (var co in coroutines) if (co.OwnedBy(c)) co.done = true;
        }

        internal static void Destroy(Object obj, bool now)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed || obj.dying) return;
            if (obj is Transform) { Console.WriteLine("Can't destroy Transform component of '" + obj.name + "'."); return; }
            if (!now) { if (!pending.Contains(obj)) pending.Add(obj); return; }
            var go = obj as GameObject;
            var comps = new List<Component>();
            var gos = new List<GameObject>();
            if (go != null) Collect(go, gos, comps);
            else if (obj is Component) comps.Add((Component)obj);
            obj.dying = true;
            foreach (var g in gos) g.dying = true;
            foreach (var c in comps) c.dying = true;
            foreach (var c in comps) if (c.on) { c.on = false; Send(c, "OnDisable"); }
            foreach (var c in comps)
            {
                if (c.awoken) Send(c, "OnDestroy");
                StopAll(c);
                invokes.RemoveAll(i => i.owner == (object)c);
                c.go.comps.Remove(c);
                c.destroyed = true;
            }
            foreach (var g in gos) { g.destroyed = true; objects.Remove(g); }
            if (go != null && go.transform.parentT != null) go.transform.parentT.children.Remove(go.transform);
            obj.destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> gos, List<Component> comps)
        {
            gos.Add(go);
            comps.AddRange(go.comps);
            foreach (var child in go.transform.children) Collect(child.go, gos, comps);
        }
    }
}
