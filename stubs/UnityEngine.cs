// Stand-in for Unity's engine (UnityEngine): only the members the game's scripts call and the few the
// host needs. Nothing is drawn, played or simulated beyond what the scripts read back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static void Destroy(Object obj)
        {
            // Only a GameObject is destroyed. A component or other Object passed here stays,
            // whereas Unity would remove it.
            if (obj is GameObject gameObject)
                Engine.destroyed.Add(gameObject);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject gameObject)
                Engine.Remove(gameObject);
        }

        /// <summary>Copies the original's components onto a new last child of parent.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name + "(Clone)");
            // Skip(1) leaves out the Transform the constructor already made. Components are copied
            // shallowly, and the original's children are not copied at all, while Unity clones the
            // whole hierarchy.
            foreach (var component in original.components.Skip(1))
                copy.Add((Component)component.MemberwiseClone());
            copy.transform.SetPositionAndRotation(original.transform.position, original.transform.rotation);
            copy.transform.parent = parent;
            parent.children.Add(copy.transform);
            return copy;
        }

        public static T[] FindObjectsOfType<T>() => Engine.objects.SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public enum PrimitiveType { Cube }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            Add(new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component component)
        {
            component.gameObject = this;
            component.started = false;
            components.Add(component);
            if (component is Behaviour)
                Engine.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var primitive = new GameObject(type.ToString());
            primitive.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            return primitive;
        }
    }

    public class Component : Object
    {
        internal bool started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(this, routine);

        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Engine.time + time));
    }

    public class Transform : Component, IEnumerable
    {
        /// <summary>
        /// Positions are never composed with a parent's: a child keeps the position and rotation it
        /// was given when its parent moves, unlike Unity's world-space position.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.Euler(0, 0, 0);
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                N.Matrix4x4.Invert(Matrix4x4.TRS(position, rotation, Vector3.one).m, out var inverse);
                return new Matrix4x4 { m = inverse };
            }
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);
        public float magnitude => ((N.Vector3)this).Length();
        public static Vector3 operator +(Vector3 a, Vector3 b) => (N.Vector3)a + (N.Vector3)b;
        public static Vector3 operator *(Vector3 a, float d) => (N.Vector3)a * d;
        public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
        public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    }

    public struct Quaternion
    {
        internal N.Quaternion q;

        /// <summary>Rotates z degrees around z, then x around x, then y around y.</summary>
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion { q = N.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180, x * MathF.PI / 180, z * MathF.PI / 180) };
    }

    /// <summary>Kept in System.Numerics' row-vector order, so Unity's a * b is b * a here.</summary>
    public struct Matrix4x4
    {
        internal N.Matrix4x4 m;

        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s) =>
            new Matrix4x4 { m = N.Matrix4x4.CreateScale(s) * N.Matrix4x4.CreateFromQuaternion(q.q) * N.Matrix4x4.CreateTranslation(pos) };

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4 { m = b.m * a.m };

        public Vector3 MultiplyPoint3x4(Vector3 point) => N.Vector3.Transform(point, m);
    }

    public static class Mathf
    {
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = { };
        public Vector2[] uv = { };
        public int[] triangles = { };

        public void MarkDynamic() { }
        public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; }
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => uv = uvs.ToArray();
        public void SetTriangles(List<int> triangles, int submesh) => this.triangles = triangles.ToArray();
        // Nothing is drawn here, so there are no normals or tangents to work out.
        public void RecalculateNormals() { }
        public void RecalculateTangents() { }
    }

    public class Material : Object
    {
        internal static readonly Material Default = new Material { name = "Default-Material" };
    }

    public class MeshFilter : Component { public Mesh sharedMesh; }
    public class Renderer : Component { public Material sharedMaterial; }
    public class MeshRenderer : Renderer { }
    public class AudioSource : Behaviour { public float pitch = 1; }

    /// <summary>Its velocity is its object's motion over the last frame; the engine sets it.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        internal Vector3 lastPosition;
    }

    public static class Application
    {
        /// <summary>False plays the editor, where scripts must destroy at once.</summary>
        public static bool isPlaying = true;
    }

    public enum KeyCode { A, Z, Comma, Period, Q, W, S }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        /// <summary>The key is down for the next frame.</summary>
        public static void Press(KeyCode key) => down.Add(key);
        public static bool GetKey(KeyCode key) => down.Contains(key);
        /// <summary>
        /// Same as GetKeyDown here: a key counts only in the frame after Press, so a key held over
        /// several frames cannot be shown, as Unity's GetKey would.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
    }

    public sealed class ExecuteAlways : Attribute { }
    public sealed class SerializeField : Attribute { }
    public sealed class RequireComponent : Attribute { public RequireComponent(params Type[] types) { } }
    public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
}
