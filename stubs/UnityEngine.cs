// Stand-in for the Unity engine: a plain object model with only the members that the plug-in
// and the example host call. It keeps a hierarchy of GameObjects and their components, and
// renders, animates and simulates nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object obj) => obj != null && !obj.destroyed;

        // Calls the target's own method of that name, public or not, as the engine calls Awake and Start.
        internal static void CallByName(object target, string methodName) =>
            target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);

        // Copies the object with its children and components under the given parent.
        public static GameObject Instantiate(GameObject original, Transform parent, bool instantiateInWorldSpace)
        {
            // A null parent throws here, unlike Unity, which then puts the copy at the root of the
            // scene.
            GameObject copy = Copy(original, parent ?? throw new ArgumentNullException(nameof(parent)));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            copy.transform.SetParent(parent, false);
            foreach (Component component in original.components.Skip(1))
            {
                // Components are shallow copies, and none of them gets Awake. Fields such as bones
                // or m_Root in the copy still point to the original's transforms. Unity instead
                // repoints references inside the copied hierarchy to the copy and calls Awake on
                // the new components.
                copy.Attach((Component)component.MemberwiseClone());
            }
            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, copy.transform);
            }
            return copy;
        }

        // Takes a GameObject out of its parent, or a component off its object, at once.
        public static void Destroy(Object obj)
        {
            // Destruction is immediate: the object is marked dead and unparented at once. Unity
            // destroys it only after the current frame's update.
            obj.destroyed = true;
            if (obj is GameObject gameObject)
            {
                gameObject.transform.SetParent(null, false);
                foreach (Component component in gameObject.GetComponentsInChildren<Component>(true))
                {
                    component.destroyed = component.gameObject.destroyed = true;
                }
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public Transform transform => (Transform)components[0];

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal Component AddComponent(Type type)
        {
            Component component = Attach((Component)Activator.CreateInstance(type));
            CallByName(component, "Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        // The object's own components first, then each child's, in hierarchy order.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject gameObject, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeSelf) return;
            found.AddRange(gameObject.components.OfType<T>());
            foreach (Transform child in gameObject.transform.children)
            {
                Collect(child.gameObject, found, includeInactive);
            }
        }

        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToList())
            {
                CallByName(component, methodName);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex() => parent.children.IndexOf(this);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            T instance = new T();
            CallByName(instance, "Awake");
            return instance;
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = Array.Empty<Transform>();

        public Mesh sharedMesh { get; set; }
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    public class Shader : Object
    {
        // The only shader that the game has loaded.
        private static readonly Shader standard = new Shader { name = "Hopoo Games/Deferred/Standard" };

        /// <summary>
        /// Only this one name is found, and any other gives null. Unity finds any shader that is
        /// loaded or included in the build.
        /// </summary>
        public static Shader Find(string name) => name == standard.name ? standard : null;
    }

    public class Mesh : Object { }

    public class Sprite : Object { }

    /// <summary>
    /// Reads the plain text placeholder of a bundle: an asset a line, its type and its name; the
    /// lines under a GameObject, each indented two spaces more than its parent, give its
    /// hierarchy as a component type (Transform for none) and the child's name.
    /// </summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new AssetBundle();
            List<Transform> parents = new List<Transform>();
            // Reads the indented plain text that the summary above describes, unlike Unity, which
            // reads a binary bundle.
            foreach (string line in new StreamReader(stream).ReadToEnd().Split('\n').Where(l => l.Trim().Length > 0))
            {
                int depth = (line.Length - line.TrimStart().Length) / 2;
                string[] words = line.Trim().Split(' ', 2);
                Type type = typeof(Object).Assembly.GetType("UnityEngine." + words[0]);
                if (depth == 0)
                {
                    string file = words[1].Split('/', '\\').Last();
                    file = file.Contains('.') ? file.Substring(0, file.LastIndexOf('.')) : file;
                    Object asset = type == typeof(GameObject) ? new GameObject(file) : (Object)Activator.CreateInstance(type);
                    asset.name = file;
                    bundle.assets[words[1]] = asset;
                    parents = new List<Transform> { (asset as GameObject)?.transform };
                    continue;
                }
                GameObject child = new GameObject(words[1]);
                if (type != typeof(Transform)) child.AddComponent(type);
                child.transform.SetParent(parents[depth - 1], false);
                parents.RemoveRange(depth, parents.Count - depth);
                parents.Add(child.transform);
            }
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.GetValueOrDefault(name) as T;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class AnimationCurve { }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}
