// Stand-in for the Unity engine: only the members the game's scripts, the start and the tests
// call, plus Host, a small loop that does the engine's part (Awake, Start, Update, Invoke, time).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        public static void Destroy(Object obj)
        {
            // Destruction is immediate here. A destroyed component stays in its GameObject's list,
            // only flagged so that it compares equal to null, whereas Unity destroys at the end of
            // the frame and removes the component.
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                Host.objects.Remove(go);
                foreach (var c in go.components) c.destroyed = true;
                foreach (var child in go.transform.children.ToArray()) Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Does nothing here, and no scene loads happen in this host; Unity keeps the target alive
        /// across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object =>
            Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();

        /// <summary>Clones the original's GameObject tree; fields pointing into it point into the clone.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(original.gameObject, parent, map);
            foreach (var c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
                for (var t = c.GetType(); t != null; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
            if (copy.activeInHierarchy) Host.Awaken(copy);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { active = source.active };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.Attach(parent);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            foreach (var c in source.components.Skip(1))
            {
                // Components are shallow-copied, so a list or array field is shared with the
                // original and its elements are not remapped, whereas Unity copies serialized
                // collections into the clone.
                var clone = (Component)c.MemberwiseClone();
                go.components.Add(clone);
                map[c] = clone;
                if (clone is MonoBehaviour m) { m.awoken = m.started = false; Host.behaviours.Add(m); }
                if (clone is Renderer r) r.material = new Material { mainTexture = r.material.mainTexture };
            }
            foreach (var child in source.transform.children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }
    }

    public class GameObject : Object
    {
        public Transform transform;
        internal List<Component> components = new List<Component>();
        internal bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Host.objects.Add(this);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only Awake is triggered; Unity also calls OnEnable and OnDisable when the active
            // state changes.
            active = value;
            if (activeInHierarchy) Host.Awaken(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            if (c is MonoBehaviour m) { Host.behaviours.Add(m); if (activeInHierarchy) Host.Awaken(this); }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal void Collect<T>(List<T> found)
        {
            if (!active) return;
            found.AddRange(components.OfType<T>());
            foreach (var child in transform.children) child.gameObject.Collect(found);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            gameObject.Collect(found);
            return found.ToArray();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);

        public void Invoke(string methodName, float time) { Host.MainThreadOnly(); Host.invokes.Add((this, methodName, Time.time + time)); }
        public void CancelInvoke(string methodName) { Host.MainThreadOnly(); Host.invokes.RemoveAll(i => i.behaviour == this && i.method == methodName); }
    }

    /// <summary>
    /// No scale is modelled, so points map through position and rotation only, unlike Unity's
    /// Transform, which also applies localScale.
    /// </summary>
    public class Transform : Component
    {
        internal Transform parent;
        internal List<Transform> children = new List<Transform>();
        internal N.Quaternion localRotation = N.Quaternion.Identity;
        public Vector3 localPosition;

        public void SetParent(Transform newParent)
        {
            Vector3 p = position;
            N.Quaternion r = rotation;
            Attach(newParent);
            position = p;
            rotation = r;
        }

        internal void Attach(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }

        internal N.Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : N.Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        internal Vector3 TransformPoint(Vector3 point) => position + Rotate(rotation, point);
        internal Vector3 InverseTransformPoint(Vector3 point) => Rotate(N.Quaternion.Inverse(rotation), point - position);

        internal static Vector3 Rotate(N.Quaternion q, Vector3 v) => N.Vector3.Transform(v, q);
        public Vector3 right => Rotate(rotation, Vector3.right);

        public Vector3 forward
        {
            get => Rotate(rotation, Vector3.forward);
            set
            {
                N.Vector3 f = N.Vector3.Normalize(value);
                N.Vector3 r = N.Vector3.Normalize(N.Vector3.Cross(N.Vector3.UnitY, f));
                N.Vector3 u = N.Vector3.Cross(f, r);
                rotation = N.Quaternion.CreateFromRotationMatrix(new N.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1));
            }
        }

        /// <summary>Degrees in [0, 360), applied z, then x, then y, as in Unity.</summary>
        public Vector3 localEulerAngles
        {
            get
            {
                Vector3 f = Rotate(localRotation, Vector3.forward), r = Rotate(localRotation, Vector3.right), u = Rotate(localRotation, Vector3.up);
                return new Vector3(Degrees(MathF.Asin(-f.y)), Degrees(MathF.Atan2(f.x, f.z)), Degrees(MathF.Atan2(r.y, u.y)));
            }
            set => localRotation = N.Quaternion.CreateFromYawPitchRoll(value.y * MathF.PI / 180, value.x * MathF.PI / 180, value.z * MathF.PI / 180);
        }

        static float Degrees(float radians) => (radians * 180 / MathF.PI + 360) % 360;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 right => new Vector3(1, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        /// <summary>
        /// A zero vector yields NaN components here, whereas Unity's normalized returns
        /// Vector3.zero when the magnitude is tiny.
        /// </summary>
        public Vector3 normalized => this / magnitude;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";

        public static implicit operator N.Vector3(Vector3 v) => new N.Vector3(v.x, v.y, v.z);
        public static implicit operator Vector3(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public class RectTransform : Transform
    {
        public Vector2 offsetMin;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Random
    {
        static System.Random generator = new System.Random();
        public static void InitState(int seed) => generator = new System.Random(seed);
        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
        public static int Range(int min, int max) => generator.Next(min, max);
    }

    public class Texture : Object { }
    public class Material : Object { public Texture mainTexture; }
    public class Renderer : Component { public Material material = new Material(); }
    public class MeshRenderer : Renderer { }
    public class Rigidbody : Component { public bool useGravity = true; }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Once played, isPlaying stays true, since nothing here stops the system; in Unity a
        /// non-looping system stops when its run ends.
        /// </summary>
        public void Play() => isPlaying = true;
    }

    public class AudioSource : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void UnPause() => isPlaying = true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    /// <summary>Stand-in for the engine's player loop: builds nothing, only runs what Unity would.</summary>
    public static class Host
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<(MonoBehaviour behaviour, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        static int mainThread;

        /// <summary>As in Unity, Invoke and CancelInvoke throw off the thread that runs the frames.</summary>
        internal static void MainThreadOnly()
        {
            if (Environment.CurrentManagedThreadId != mainThread) throw new InvalidOperationException("Invoke can only be called from the main thread");
        }

        internal static void Awaken(GameObject go)
        {
            foreach (var b in go.transform.GetComponentsInChildren<MonoBehaviour>())
                if (!b.awoken) { b.awoken = true; b.Call("Awake"); }
        }

        /// <summary>Advances time, then runs due Invokes, pending Starts, Updates and tweens.</summary>
        public static void Frame(float deltaTime)
        {
            mainThread = Environment.CurrentManagedThreadId;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            behaviours.RemoveAll(b => b == null);
            foreach (var i in invokes.ToArray())
                if (i.time <= Time.time && invokes.Remove(i) && i.behaviour != null) i.behaviour.Call(i.method);
            foreach (var b in behaviours.ToArray())
                if (b != null && b.gameObject.activeInHierarchy && !b.started) { b.started = true; b.Call("Start"); }
            foreach (var b in behaviours.ToArray())
                if (b != null && b.gameObject.activeInHierarchy && b.started) b.Call("Update");
            LeanTween.Step(deltaTime);
        }

        /// <summary>Destroys every object and resets time and the SDK stand-ins, as a fresh start.</summary>
        public static void Clear()
        {
            foreach (var go in objects.ToArray()) Object.Destroy(go);
            invokes.Clear();
            LeanTween.tweens.Clear();
            Time.time = 0;
            GoogleMobileAds.Api.RewardBasedVideoAd.instance = null;
            GameAnalyticsSDK.GameAnalytics.SentEvents.Clear();
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        event UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}
