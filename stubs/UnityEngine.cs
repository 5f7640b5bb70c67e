// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement): plain objects in memory,
// nothing drawn. EngineLoop.PlayFrame is the stand-in's own call that plays one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Every object that is not destroyed, in the order of creation.
        /// </summary>
        internal static List<Object> Live = new List<Object>();
        internal bool Destroyed = false;
        public string name = "";
        public Object()
        {
            Live.Add(this);
        }
        /// <summary>
        /// A destroyed object counts as null, as in the engine.
        /// </summary>
        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.Destroyed;
        }
        public static bool operator ==(Object a, Object b)
        {
            if (!a || !b)
            {
                return !a && !b;
            }
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            return copy;
        }
        public static T FindObjectOfType<T>() where T : Object
        {
            return Live.OfType<T>().FirstOrDefault();
        }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Live.OfType<T>().ToArray();
        }
        /// <summary>
        /// Destroys at once; a GameObject takes its components with it.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!o)
            {
                return;
            }
            o.Destroyed = true;
            Live.Remove(o);
            if (o is GameObject go)
            {
                foreach (Component c in go.Components.ToList())
                {
                    Destroy(c);
                }
            }
            else if (o is Component comp)
            {
                comp.gameObject.Components.Remove(comp);
            }
        }
    }
    public class GameObject : Object
    {
        internal List<Component> Components = new List<Component>();
        public Transform transform;
        public GameObject gameObject
        {
            get { return this; }
        }
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }
        public static GameObject Find(string name)
        {
            return Live.OfType<GameObject>().FirstOrDefault(g => g.name == name);
        }
        public T GetComponent<T>()
        {
            return Components.OfType<T>().FirstOrDefault();
        }
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            c.gameObject = this;
            Components.Add(c);
            return c;
        }
    }
    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform
        {
            get { return gameObject.transform; }
        }
        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }
    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }
    }
    public class MonoBehaviour : Component
    {
        internal bool Started = false;
        internal List<IEnumerator> Routines = new List<IEnumerator>();
        /// <summary>
        /// Runs the routine to its first yield at once; EngineLoop.PlayFrame resumes it one step a frame.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
            {
                Routines.Add(routine);
            }
        }
    }
    public static class EngineLoop
    {
        /// <summary>
        /// Plays one frame: sets Time.deltaTime, calls Start once on each live behaviour, then Update,
        /// then resumes the coroutines that were waiting when the frame began, so that one started in
        /// this frame's Update goes on in the next.
        /// </summary>
        public static void PlayFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            List<MonoBehaviour> behaviours = Object.Live.OfType<MonoBehaviour>().ToList();
            var waiting = behaviours.SelectMany(b => b.Routines.Select(r => (b, r))).ToList();
            foreach (MonoBehaviour b in behaviours.Where(b => !b.Started))
            {
                b.Started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in behaviours.Where(b => b))
            {
                Call(b, "Update");
            }
            foreach (var (b, r) in waiting)
            {
                if (b && !r.MoveNext())
                {
                    b.Routines.Remove(r);
                }
            }
        }
        private static void Call(MonoBehaviour b, string method)
        {
            MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            m?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }
    public static class Time
    {
        public static float deltaTime = 0;
    }
    public struct Vector3 : IEquatable<Vector3>
    {
        public float x;
        public float y;
        public float z;
        public static readonly Vector3 up = new Vector3(0, 1, 0);
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }
        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }
        public bool Equals(Vector3 other)
        {
            return x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z);
        }
        public override bool Equals(object other)
        {
            return other is Vector3 v && Equals(v);
        }
        public override int GetHashCode()
        {
            return HashCode.Combine(x, y, z);
        }
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
        }
    }
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;
        public static readonly Quaternion identity = new Quaternion(0, 0, 0, 1);
        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
        /// <summary>
        /// The turn by angle degrees about axis.
        /// </summary>
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            float length = MathF.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            float s = MathF.Sin(angle * MathF.PI / 360) / length;
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(angle * MathF.PI / 360));
        }
        /// <summary>
        /// Turns v by q: v + 2w(u x v) + 2u x (u x v), with u the vector part of q.
        /// </summary>
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Cross(u, v) * 2;
            return v + t * q.w + Cross(u, t);
        }
        private static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }
    }
    /// <summary>
    /// Plain data, so that XmlSerializer can write the config entries that hold one.
    /// </summary>
    public class Sprite
    {
        public string name = "";
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }
    public static class SceneManager
    {
        private static Scene Active = new Scene { name = "" };
        public static event Action<Scene, Scene> activeSceneChanged;
        public static Scene GetActiveScene()
        {
            return Active;
        }
        /// <summary>
        /// Makes the scene active and raises activeSceneChanged(from, to); the host destroys the old
        /// scene's objects itself.
        /// </summary>
        public static void LoadScene(string name)
        {
            Scene from = Active;
            Active = new Scene { name = name };
            activeSceneChanged?.Invoke(from, Active);
        }
    }
}
