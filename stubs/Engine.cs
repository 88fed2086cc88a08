// Stand-in for Unity's player loop and scene loading: fixed frames of 1/60 s that run the scripts'
// messages, coroutines and Invokes as Unity does. Engine is the host's handle; Unity has no such class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public static class Engine
    {
        public const float deltaTime = 1f / 60;
        static long frame;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine, double at)> coroutines = new List<(MonoBehaviour, IEnumerator, double)>();
        internal static readonly List<(MonoBehaviour owner, string method, double at)> invokes = new List<(MonoBehaviour, string, double)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Seconds of engine time at the start of the current frame.</summary>
        public static double time => frame / 60.0;

        /// <summary>Calls a message such as Update by name, private too, as Unity does.</summary>
        internal static void Call(Component component, string message)
        {
            var key = (component.GetType(), message);
            if (!methods.TryGetValue(key, out var method))
                methods[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>Runs a coroutine to its next WaitForSeconds and keeps it until that has passed.</summary>
        internal static void Resume(MonoBehaviour owner, IEnumerator routine)
        {
            // Only WaitForSeconds yields work here: yield return null or any other yield
            // instruction throws on the cast or on reading seconds, while Unity accepts them.
            if (routine.MoveNext())
                coroutines.Add((owner, routine, time + ((WaitForSeconds)routine.Current).seconds));
        }

        internal static void Remove(GameObject gameObject)
        {
            if (!objects.Remove(gameObject))
                return;
            foreach (var child in gameObject.transform.children.ToList())
                Remove(child.gameObject);
            gameObject.transform.parent?.children.Remove(gameObject.transform);
            foreach (var behaviour in gameObject.components.OfType<Behaviour>())
                Call(behaviour, "OnDestroy");
        }

        public static void Run(double seconds)
        {
            for (var i = 0; i < Math.Round(seconds * 60); i++)
                Step();
        }

        public static void Step()
        {
            frame++;
            var behaviours = objects.SelectMany(g => g.components).OfType<Behaviour>().ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }
            // FixedUpdate runs exactly once per frame, before Update. Unity runs it on its own
            // fixed timestep, zero or several times in a frame.
            foreach (var behaviour in behaviours)
                Call(behaviour, "FixedUpdate");
            foreach (var behaviour in behaviours)
                Call(behaviour, "Update");
            var due = coroutines.Where(c => c.at <= time).ToList();
            coroutines.RemoveAll(c => c.at <= time);
            foreach (var coroutine in due)
                Resume(coroutine.owner, coroutine.routine);
            var dueInvokes = invokes.Where(i => i.at <= time).ToList();
            invokes.RemoveAll(i => i.at <= time);
            foreach (var invoke in dueInvokes)
                Call(invoke.owner, invoke.method);
            while (destroyed.Count > 0)
            {
                Remove(destroyed[0]);
                destroyed.RemoveAt(0);
            }
            foreach (var body in Object.FindObjectsOfType<Rigidbody>())
            {
                body.velocity = ((N.Vector3)body.transform.position - body.lastPosition) / deltaTime;
                body.lastPosition = body.transform.position;
            }
            Input.down.Clear();
            if (SceneManagement.SceneManager.next != null)
                SceneManagement.SceneManager.Load();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>What the host registers: each scene's builder, as its scene file would hold it.</summary>
        public static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        public static string activeScene { get; private set; }
        internal static string next;

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) => next = sceneName;

        internal static void Load()
        {
            while (Engine.objects.Count > 0)
                Engine.Remove(Engine.objects[0]);
            Engine.destroyed.Clear();
            Engine.coroutines.Clear();
            Engine.invokes.Clear();
            activeScene = next;
            next = null;
            // A scene name with no builder throws KeyNotFoundException here, after every object is
            // already removed; Unity logs an error instead.
            builders[activeScene]();
        }
    }
}
