// Stand-in for the Unity engine, not Unity: only the types and members that the project's scripts
// and its host (example/) call, doing what those callers rely on. There is no renderer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>A deep copy of a GameObject, its components and children, put under parent.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject copy = (original as GameObject).Copy();
            copy.transform.SetParent(parent);
            return copy as T;
        }

        public static void DestroyImmediate(Object obj) => (obj as GameObject)?.Remove();
        public static void Destroy(Object obj) => DestroyImmediate(obj);
    }

    public class GameObject : Object
    {
        /// <summary>The scene: every object made and not yet destroyed.</summary>
        public static readonly List<GameObject> scene = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        bool active = true;

        /// <summary>Every object here is a UI object, so its transform is a RectTransform.</summary>
        public GameObject(string name = "GameObject")
        {
            this.name = name;
            AddComponent<RectTransform>();
            scene.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class => components.Find(c => c is T) as T;
        public T[] GetComponents<T>() where T : class => components.OfType<T>().ToArray();

        /// <summary>The first active object of that name.</summary>
        public static GameObject Find(string name) => scene.Find(g => g.activeInHierarchy && g.name == name);

        /// <summary>Calls the method on every MonoBehaviour of this object and its children.</summary>
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (GameObject g in Tree())
                foreach (Component c in g.components)
                {
                    MethodInfo method = c is MonoBehaviour ? c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
                    method?.Invoke(c, new[] { value });
                    received |= method != null;
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                throw new MissingMethodException(name, methodName);
        }

        /// <summary>This object and all below it.</summary>
        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject g in child.gameObject.Tree())
                    yield return g;
        }

        internal GameObject Copy()
        {
            GameObject copy = new GameObject(name) { active = active, components = new List<Component>() };
            foreach (Component c in components)
            {
                Component clone = c.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            foreach (Transform child in transform.children)
                child.gameObject.Copy().transform.SetParent(copy.transform);
            return copy;
        }

        internal void Remove()
        {
            transform.SetParent(null);
            foreach (GameObject g in Tree())
                scene.Remove(g);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Camera : Behaviour { }

    public class Transform : Component
    {
        /// <summary>World position; a parent's move does not carry its children.</summary>
        public Vector3 position;
        public Vector3 eulerAngles;
        public Transform parent { get; private set; }
        internal List<Transform> children = new List<Transform>();

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>The direct child of that name, or null.</summary>
        public Transform Find(string childName) => children.Find(c => c.gameObject.name == childName);

        internal override Component Clone()
        {
            Transform clone = (Transform)base.Clone();
            clone.parent = null;
            clone.children = new List<Transform>();
            return clone;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
        /// <summary>Centred on the pivot, as for a non-stretched rectangle.</summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator /(Vector3 v, float d) => new Vector3(v.x / d, v.y / d, v.z / d);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    /// <summary>Mouse state of the current frame, set by the host; the index is the button (1 = right).</summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        public static readonly bool[] held = new bool[3], down = new bool[3], up = new bool[3];
        public static bool GetMouseButton(int button) => held[button];
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];
    }

    /// <summary>Set by the host.</summary>
    public static class Screen
    {
        public static int width, height;
    }

    public static class Application
    {
        /// <summary>The Assets folder, set by the host.</summary>
        public static string dataPath;
        public static string streamingAssetsPath => dataPath + "/StreamingAssets";
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}
