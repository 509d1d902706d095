// Stand-in for the Unity engine (not the engine): objects, components, behaviours, coroutines and
// the player loop, written from the calls that src/ makes. PlayerLoop, Input's setters and
// Transform.SetParent are what the host in example/ drives it with.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;

        static Object Alive(Object o) => o is null || o.destroyed ? null : o;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o) != null;
        public override bool Equals(object o) => o is Object x ? this == x : o == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original) => PlayerLoop.Clone(original, null);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => Instantiate(original, position, rotation, null);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            var copy = PlayerLoop.Clone(original, parent);
            copy.transform.position = position;
            return copy;
        }
        public static void Destroy(Object obj, float t = 0) => PlayerLoop.destroys.Add((obj, Time.time + t));
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            PlayerLoop.roots.Add(this);
        }

        /// <summary>
        /// Only the flag changes here: OnEnable and OnDisable are never called, unlike Unity, which
        /// calls them when an object is activated or deactivated.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public bool activeInHierarchy => activeSelf && !destroyed
            && (transform.parent != null ? transform.parent.gameObject.activeInHierarchy : PlayerLoop.roots.Contains(this));

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            Attach(c);
            // In this stub Awake runs at once, even on an inactive object; Unity waits until the
            // object becomes active.
            PlayerLoop.Call(c, "Awake");
            return c;
        }
        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b) PlayerLoop.behaviours.Add(b);
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => GetComponent<T>() is T own && own != null ? own
            : transform.children.Where(c => c.gameObject.activeSelf).Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(x => x != null);

        /// <summary>The active object of the scene with this name.</summary>
        public static GameObject Find(string name) => PlayerLoop.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        /// <summary>
        /// Each object keeps its own position here, so moving a parent leaves its children in
        /// place. In Unity, a child's world position follows its parent.
        /// </summary>
        public Vector3 position { get; set; }
        public Transform parent { get; private set; }

        public void Translate(Vector3 translation) => position += translation;
        public void SetParent(Transform p)
        {
            if (parent != null) parent.children.Remove(this); else PlayerLoop.roots.Remove(gameObject);
            parent = p;
            if (p != null) p.children.Add(this); else PlayerLoop.roots.Add(gameObject);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { routine = routine, owner = this, frame = PlayerLoop.frame };
            PlayerLoop.coroutines.Add(c);
            c.Step();
            return c;
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine((IEnumerator)GetType()
            .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null));
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in PlayerLoop.coroutines.Where(c => c.routine == routine)) c.done = true;
        }
    }

    public class ScriptableObject : Object { }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal int frame;
        internal bool done;
        Func<bool> wait;

        /// <summary>Runs the routine up to its next yield, unless what it waits for is not over.</summary>
        internal void Step()
        {
            if (owner.destroyed) done = true;
            if (done || wait != null && !wait()) return;
            wait = null;
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
            }
            catch (Exception e)
            {
                done = true;
                PlayerLoop.Report(e);
                return;
            }
            switch (routine.Current)
            {
                case WaitForSeconds w:
                    var until = Time.time + w.seconds;
                    wait = () => Time.time >= until;
                    break;
                case Coroutine c:
                    wait = () => c.done;
                    break;
                case IEnumerator e:
                    var inner = owner.StartCoroutine(e);
                    wait = () => inner.done;
                    break;
                case AsyncOperation op:
                    wait = () => op.isDone;
                    break;
            }
        }
    }

    /// <summary>The engine's frame loop and scene, driven by the host one frame at a time.</summary>
    public static class PlayerLoop
    {
        /// <summary>Scene builders by scene name, registered by the host.</summary>
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(Object obj, float time)> destroys = new List<(Object, float)>();
        internal static string pendingScene;
        internal static int frame;
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>Every object of the scene, parents before their children.</summary>
        public static IEnumerable<GameObject> Objects => roots.ToArray().SelectMany(Tree);
        static IEnumerable<GameObject> Tree(GameObject o) => new[] { o }.Concat(o.transform.children.SelectMany(c => Tree(c.gameObject)));

        /// <summary>Takes an object out of the scene: the loop does not run it until it is instantiated.</summary>
        public static GameObject Prefab(GameObject o)
        {
            roots.Remove(o);
            return o;
        }

        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = original.transform.position;
            copy.SetActive(original.activeSelf);
            if (parent != null) copy.transform.SetParent(parent);
            foreach (var c in original.components.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType());
                // Public and [SerializeField] fields are copied as they stand, so arrays are
                // shared and references to objects inside the original still point there. Unity
                // gives the copy its own serialized data and redirects references within the
                // copied hierarchy to the copies.
                foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField))) f.SetValue(n, f.GetValue(c));
                copy.Attach(n);
                Call(n, "Awake");
            }
            foreach (var child in original.transform.children) Clone(child.gameObject, copy.transform);
            return copy;
        }

        internal static void Call(object target, string method)
        {
            try
            {
                target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        internal static void Report(Exception e) => Console.WriteLine(e);

        /// <summary>One frame: Start, Update, coroutines, destroys, then a pending scene load (answers true).</summary>
        public static bool Frame()
        {
            // As in the engine, a frame also takes its 1/60 s of real time: what the scripts start on
            // other threads (SoundPlayer's sounds, Task.Delay) keeps pace with the frames.
            var rest = 1000 / 60 - (int)clock.ElapsedMilliseconds;
            if (rest > 0) Thread.Sleep(rest);
            clock.Restart();
            frame++;
            Time.time += Time.deltaTime;
            AudioSettings.dspTime += Time.deltaTime;
            var list = behaviours.ToArray();
            foreach (var b in list.Where(b => !b.started && b.gameObject.activeInHierarchy))
            {
                b.started = true;
                Call(b, "Start");
            }
            // Only Start, Update and coroutines run each frame here; Unity also calls FixedUpdate,
            // LateUpdate and its other event messages.
            foreach (var b in list.Where(b => b.started && b.gameObject.activeInHierarchy)) Call(b, "Update");
            foreach (var c in coroutines.ToArray().Where(c => c.frame < frame)) c.Step();
            coroutines.RemoveAll(c => c.done);
            foreach (var d in destroys.ToArray().Where(d => d.time <= Time.time))
            {
                destroys.Remove(d);
                Kill(d.obj);
            }
            var scene = pendingScene;
            pendingScene = null;
            var loads = scene != null && scenes.ContainsKey(scene);
            if (loads)
            {
                foreach (var o in roots.ToArray()) Kill(o);
                behaviours = new List<MonoBehaviour>();
                scenes[scene]();
            }
            else if (scene != null) Debug.Log("Scene '" + scene + "' couldn't be loaded because it has not been added to the build settings");
            Input.EndFrame();
            return loads;
        }

        static void Kill(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            obj.destroyed = true;
            if (obj is GameObject o)
            {
                foreach (var c in o.components.ToArray()) Kill(c);
                foreach (var child in o.transform.children.ToArray()) Kill(child.gameObject);
                o.transform.parent?.children.Remove(o.transform);
                roots.Remove(o);
            }
            else if (obj is Component c)
            {
                c.gameObject?.components.Remove(c);
                if (c is MonoBehaviour b)
                {
                    behaviours.Remove(b);
                    foreach (var r in coroutines.Where(r => r.owner == b)) r.done = true;
                }
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Time
    {
        /// <summary>
        /// Every frame counts as exactly 1/60 s in this stub, whatever real time passed; in Unity,
        /// deltaTime is the measured time of the last frame.
        /// </summary>
        public static float deltaTime => 1f / 60;
        public static float time { get; internal set; }
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        /// <summary>GAME_DATA_PATH, else Assets/ under the working directory.</summary>
        public static string dataPath => Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? Path.GetFullPath("Assets");
        /// <summary>Reachable only when GAME_SERVER names the server stand-in.</summary>
        public static NetworkReachability internetReachability => string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_SERVER"))
            ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ColorUsageAttribute : Attribute
    {
        public ColorUsageAttribute(bool showAlpha, bool hdr) { }
    }

    public class Camera : Component
    {
        /// <summary>
        /// In this stub this is a fixed Camera with no GameObject; Unity returns the enabled camera
        /// tagged MainCamera, or null when there is none.
        /// </summary>
        public static Camera main { get; } = new Camera();
        /// <summary>Screen units are world units here.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }

    public class Canvas : Component { }

    public enum KeyCode { Space, Escape, D, E, F, I, J, K, M, R, U, UpArrow, DownArrow, RightArrow, LeftArrow, RightShift, LeftShift, LeftControl, F1 }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static HashSet<KeyCode> before = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !before.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && before.Contains(key);
        /// <summary>
        /// Names are parsed as KeyCode member names without regard to case. So "space" works, but
        /// Unity's names with spaces, such as "left shift", throw here.
        /// </summary>
        public static bool GetKey(string name) => GetKey(Parse(name));
        public static bool GetKeyDown(string name) => GetKeyDown(Parse(name));
        static KeyCode Parse(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

        /// <summary>Holds or lets go of a key before the next frame.</summary>
        public static void SetKey(KeyCode key, bool down)
        {
            if (down) held.Add(key); else held.Remove(key);
        }
        internal static void EndFrame() => before = new HashSet<KeyCode>(held);
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads the scene at the end of this frame.</summary>
        public static void LoadScene(string sceneName) => PlayerLoop.pendingScene = sceneName;
    }
}
