// Stand-in for the Unity engine (not Unity itself): objects, components, the lifecycle messages,
// coroutines and the frame loop that the Unity player would run. Engine is stand-in only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        // A copy with its components (field by field) and children, at the same world position.
        public static GameObject Instantiate(GameObject original)
        {
            GameObject copy = Copy(original, null);
            copy.transform.position = original.transform.position;
            if (copy.activeInHierarchy)
                Engine.SetActiveTree(copy, true);
            return copy;
        }

        static GameObject Copy(GameObject source, Transform parent)
        {
            // Fields are copied as they stand, so references among the copied objects still point
            // into the original, where Unity points them at the matching parts of the copy; the
            // copy also keeps the original's name, where Unity adds (Clone).
            GameObject go = (GameObject)source.MemberwiseClone();
            go.components = new List<Component>();
            foreach (Component c in source.components)
            {
                Component copy = (Component)c.MemberwiseClone();
                copy.gameObject = go;
                if (copy is MonoBehaviour b)
                    b.awoken = b.started = false;
                go.components.Add(copy);
            }
            go.transform = (Transform)go.components[0];
            go.transform.children = new List<Transform>();
            go.transform.p = parent;
            parent?.children.Add(go.transform);
            Engine.objects.Add(go);
            foreach (Transform child in source.transform.children)
                Copy(child.gameObject, go.transform);
            return go;
        }

        // A game object goes at the end of the frame. A texture holds no native memory here, so
        // dropping it is all there is to do.
        public static void Destroy(Object obj)
        {
            // A component or other object passed here is ignored in this stub, unlike Unity, which
            // also removes components and frees other objects.
            if (obj is GameObject go)
                Engine.destroyed.Add(go);
        }

        public static T FindObjectOfType<T>() where T : Component
        {
            return Engine.Active<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        bool active = true;
        public int layer;
        public Transform transform { get; internal set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            Engine.objects.Add(this);
            foreach (Type type in components)
                if (type != typeof(RectTransform))
                    AddComponent(type);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.p == null || transform.p.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
                Engine.SetActiveTree(this, !was);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b && activeInHierarchy)
                Engine.Enable(b);
            return c;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        // Self first, then the descendants.
        public T GetComponentInChildren<T>() where T : Component
        {
            // Inactive objects are searched too in this stub, unlike Unity, which by default skips
            // components on inactive objects.
            T found = GetComponent<T>();
            foreach (Transform child in transform.children)
                found = found ?? child.gameObject.GetComponentInChildren<T>();
            return found;
        }

        // Self first, then the ancestors.
        public T GetComponentInParent<T>() where T : Component
        {
            return GetComponent<T>() ?? transform.p?.gameObject.GetComponentInParent<T>();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() where T : Component => gameObject.GetComponentInParent<T>();
    }

    // No rotation: world = parent's world + parent's scale × local.
    public class Transform : Component
    {
        internal Transform p;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => p; set => SetParent(value); }

        // Keeps the world position.
        public void SetParent(Transform newParent)
        {
            Vector3 world = position;
            p?.children.Remove(this);
            p = newParent;
            p?.children.Add(this);
            position = world;
        }

        public Vector3 lossyScale => p == null ? localScale : Scale(p.lossyScale, localScale);

        public Vector3 position
        {
            get => p == null ? localPosition : p.position + Scale(p.lossyScale, localPosition);
            set
            {
                Vector3 d = p == null ? value : value - p.position, s = p == null ? Vector3.one : p.lossyScale;
                localPosition = new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
            }
        }

        static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        public Vector2 anchoredPosition;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        // Runs the named IEnumerator method at once up to its first yield.
        public void StartCoroutine(string methodName)
        {
            Engine.Routine r = new Engine.Routine { owner = this, name = methodName, body = (IEnumerator)Engine.Send(this, methodName) };
            Engine.routines.Add(r);
            Engine.Step(r);
        }

        public void StopCoroutine(string methodName)
        {
            Engine.routines.RemoveAll(r => r.owner == this && r.name == methodName);
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class WaitForEndOfFrame
    {
    }

    public class HideInInspector : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    public class DisallowMultipleComponent : Attribute { }
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is dropped and nothing reads this attribute, so AddComponent adds no required
        /// component, unlike Unity, which adds it.
        /// </summary>
        public RequireComponent(Type type) { }
    }

    // Stand-in only: the host's side. Frame runs one frame; Reset empties the world.
    public static class Engine
    {
        internal class Routine
        {
            public MonoBehaviour owner;
            public string name;
            public IEnumerator body;
            public int frame;
            public float resumeAt;
            public bool endOfFrame;
        }

        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<GameObject> destroyed = new List<GameObject>();
        internal static List<Routine> routines = new List<Routine>();
        static int frameCount;

        public static List<T> Active<T>() where T : Component
        {
            return objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components.OfType<T>()).ToList();
        }

        public static void Reset()
        {
            objects.Clear();
            destroyed.Clear();
            routines.Clear();
            Time.timeScale = 1;
            Time.time = Time.unscaledTime = Time.deltaTime = 0;
        }

        public static void Frame(float dt)
        {
            frameCount++;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.unscaledTime += dt;
            // Physics steps once a frame by the frame's scaled time in this stub, unlike Unity,
            // which steps at a fixed interval, zero or more times a frame.
            Physics2D.Step(Time.deltaTime);
            // Every behaviour on an active object gets Start and Update here, as this stub has no
            // per-component enabled switch, unlike Unity.
            foreach (MonoBehaviour b in Active<MonoBehaviour>())
                if (!b.started && b.gameObject.activeInHierarchy)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            foreach (MonoBehaviour b in Active<MonoBehaviour>())
                if (b.started && b.gameObject.activeInHierarchy)
                    Send(b, "Update");
            foreach (Routine r in routines.ToList())
                if (!r.endOfFrame && r.frame < frameCount && Time.time >= r.resumeAt && routines.Contains(r))
                    Step(r);
            foreach (Routine r in routines.ToList())
                if (r.endOfFrame && routines.Contains(r))
                    Step(r);
            foreach (GameObject go in destroyed.ToList())
                DestroyNow(go);
            destroyed.Clear();
            Input.EndFrame();
        }

        internal static void Step(Routine r)
        {
            if (!r.body.MoveNext())
            {
                routines.Remove(r);
                return;
            }
            r.frame = frameCount;
            r.endOfFrame = r.body.Current is WaitForEndOfFrame;
            r.resumeAt = r.body.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
        }

        static void DestroyNow(GameObject go)
        {
            if (!objects.Remove(go))
                return;
            foreach (Transform child in go.transform.children.ToList())
                DestroyNow(child.gameObject);
            // Only OnDestroy is sent in this stub; Unity sends OnDisable first to behaviours that
            // are active.
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>())
                if (b.awoken)
                    Send(b, "OnDestroy");
            routines.RemoveAll(r => r.owner.gameObject == go);
            go.transform.p?.children.Remove(go.transform);
            go.transform.p = null;
        }

        internal static void Enable(MonoBehaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            Send(b, "OnEnable");
        }

        // go has just become active (on) or inactive in the hierarchy; so have its active children.
        internal static void SetActiveTree(GameObject go, bool on)
        {
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (on)
                    Enable(b);
                else
                {
                    routines.RemoveAll(r => r.owner == b);
                    Send(b, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf)
                    SetActiveTree(child.gameObject, on);
        }

        // Calls the message by name, private ones too; a subclass's own method hides its base's.
        internal static object Send(MonoBehaviour b, string message)
        {
            for (Type t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null)
                    return m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            return null;
        }
    }
}
