// Stand-in for the Unity engine (UnityEngine.dll), which can't be had here: only the members that
// the plug-in and the host example call. Engine.cs drives its frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    /// <summary>Unity's numbers for the keys that are used.</summary>
    public enum KeyCode
    {
        None = 0,
        Tab = 9,
        Escape = 27,
        F5 = 286,
        RightControl = 305,
        LeftControl = 306,
    }

    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        /// <summary>The live components of the active objects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
        }

        /// <summary>Destroys at once; a behaviour gets OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            // Everything is destroyed at once here, unlike Unity, which carries out Destroy only
            // after the current Update loop.
            if (obj is GameObject g)
            {
                foreach (Component c in g.components.ToArray())
                {
                    Destroy(c);
                }
                GameObject.All.Remove(g);
            }
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                (c as MonoBehaviour)?.Send("OnDestroy");
            }
            obj.destroyed = true;
        }

        /// <summary>Unity's rule: a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            All.Add(this);
        }

        public Transform transform { get; }

        /// <summary>Nothing here deactivates an object.</summary>
        public bool activeInHierarchy { get; } = true;

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>A behaviour gets Awake at once, as in Unity.</summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            // The name is copied once here, unlike Unity, where a component's name always reads
            // and writes its GameObject's name.
            c.name = name;
            components.Add(c);
            (c as MonoBehaviour)?.Send("Awake");
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Calls a message method such as Update, public or private, if the class has one.</summary>
        internal void Send(string message)
        {
            GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public sealed class Transform : Component
    {
        public Vector3 position { get; set; }

        public Quaternion rotation { get; set; } = Quaternion.Euler(0f, 0f, 0f);

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
        }
    }

    public sealed class Camera : Behaviour
    {
        public static Camera main
        {
            // Any enabled camera counts here, unlike Unity, which takes only an enabled camera
            // tagged MainCamera.
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled); }
        }

        public float fieldOfView { get; set; } = 60f;

        /// <summary>A perspective projection on a 16:9 screen; z is the depth in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            N.Vector3 local = N.Vector3.Transform((position - transform.position).N, N.Quaternion.Inverse(transform.rotation.q));
            float half = local.Z * MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            // The aspect is fixed at 16:9, unlike Unity, which uses the camera's own aspect.
            return new Vector3(0.5f + 0.5f * local.X / (half * 16f / 9f), 0.5f + 0.5f * local.Y / half, local.Z);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up
        {
            get { return new Vector3(0f, 1f, 0f); }
        }

        public float sqrMagnitude
        {
            get { return x * x + y * y + z * z; }
        }

        public float magnitude
        {
            get { return MathF.Sqrt(sqrMagnitude); }
        }

        public Vector3 normalized
        {
            // A zero vector gives NaN components here, unlike Unity, which returns the zero vector
            // for very short vectors.
            get { return this * (1f / magnitude); }
        }

        internal N.Vector3 N
        {
            get { return new N.Vector3(x, y, z); }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }
    }

    /// <summary>
    /// Unity's conventions on System.Numerics: Euler turns z, then x, then y; Euler(0, 90, 0) turns
    /// forward (0, 0, 1) into (1, 0, 0), and a positive x angle looks down.
    /// </summary>
    public struct Quaternion
    {
        internal N.Quaternion q;

        private Quaternion(N.Quaternion q)
        {
            this.q = q;
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            return new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            return Euler(-MathF.Asin(forward.y / forward.magnitude) * Mathf.Rad2Deg, Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0f);
        }

        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = 2f * MathF.Acos(Math.Min(1f, Math.Abs(N.Quaternion.Dot(from.q, to.q)))) * Mathf.Rad2Deg;
            return angle <= maxDegreesDelta ? to : new Quaternion(N.Quaternion.Slerp(from.q, to.q, maxDegreesDelta / angle));
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 v)
        {
            N.Vector3 r = N.Vector3.Transform(v.N, rotation.q);
            return new Vector3(r.X, r.Y, r.Z);
        }

        /// <summary>Degrees from 0 to 360, read off the turned axes.</summary>
        public Vector3 eulerAngles
        {
            get
            {
                Vector3 forward = this * new Vector3(0f, 0f, 1f);
                Vector3 right = this * new Vector3(1f, 0f, 0f);
                Vector3 up = this * Vector3.up;
                return new Vector3(Degrees(MathF.Asin(-Math.Clamp(forward.y, -1f, 1f))),
                    Degrees(Mathf.Atan2(forward.x, forward.z)), Degrees(Mathf.Atan2(right.y, up.y)));
            }
        }

        private static float Degrees(float radians)
        {
            return (radians * Mathf.Rad2Deg % 360f + 360f) % 360f;
        }
    }

    public static class Mathf
    {
        public const float Deg2Rad = MathF.PI / 180f;
        public const float Rad2Deg = 180f / MathF.PI;

        public static float Atan2(float y, float x)
        {
            return MathF.Atan2(y, x);
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }

        public static float Clamp(float value, float min, float max)
        {
            return Math.Min(Math.Max(value, min), max);
        }

        public static float Clamp01(float value)
        {
            return Clamp(value, 0f, 1f);
        }

        public static bool Approximately(float a, float b)
        {
            // Near zero this allows a difference of up to 1e-6, far looser than Unity, whose floor
            // is eight times float.Epsilon.
            return MathF.Abs(a - b) <= 1e-6f * Math.Max(1f, Math.Max(MathF.Abs(a), MathF.Abs(b)));
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float unscaledTime { get; internal set; }
    }

    /// <summary>The frame's input, which the host example sets from its script.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        internal static bool RightMouse;

        public static bool GetKey(KeyCode key)
        {
            return Held.Contains(key) || Down.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Down.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            // Only the right button (1) can read as pressed here; buttons 0 and 2, which Unity
            // reports, always give false.
            return button == 1 && RightMouse;
        }

        /// <summary>"Mouse X", "Mouse Y", "Mouse ScrollWheel", "Horizontal" and "Vertical".</summary>
        public static float GetAxis(string axisName)
        {
            return Axes.TryGetValue(axisName, out float value) ? value : 0f;
        }

        internal static void Clear()
        {
            Down.Clear();
            Held.Clear();
            Axes.Clear();
            RightMouse = false;
        }
    }
}
