// Stand-in for the Unity engine and its Addressables package: objects, game objects with
// components in a transform hierarchy, assets, and asset bundles in a plain text form (one
// "<type> <path>" line per asset). It renders nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Unity's bool conversion is also false for a destroyed object. In this stub only null is
        /// false.
        /// </summary>
        public static implicit operator bool(Object obj) => !(obj is null);

        /// <summary>
        /// Calls target's method of this name, private ones too, as the engine calls Start and Awake.
        /// </summary>
        internal static void SendMessageTo(object target, string methodName)
        {
            var method = target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method != null)
            {
                ((Action)Delegate.CreateDelegate(typeof(Action), target, method))();
            }
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Components of this object and of its children, in hierarchy order. Nothing here is
        /// inactive, so includeInactive changes nothing.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();

        public void SendMessage(string methodName)
        {
            foreach (var component in components.ToArray())
            {
                SendMessageTo(component, methodName);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Unity removes the transform from its old parent's children. This stub only adds it to
        /// the new parent's children, so parenting it twice lists it under both parents.
        /// </summary>
        public void SetParent(Transform parent) => parent.children.Add(this);
    }

    public class Renderer : Component { }

    public class MonoBehaviour : Component { }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            SendMessageTo(instance, "Awake");
            return instance;
        }
    }

    public class Shader : Object { }

    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    public class Mesh : Object { }

    public class Sprite : Object { }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var bundle = new AssetBundle();
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var typeAndPath = line.Split(new[] { ' ' }, 2);
                    var asset = (Object)Activator.CreateInstance(Type.GetType("UnityEngine." + typeAndPath[0], true));
                    asset.name = Path.GetFileNameWithoutExtension(typeAndPath[1].Replace('\\', '/'));
                    bundle.assets[typeAndPath[1]] = asset;
                }
            }
            return bundle;
        }

        /// <summary>
        /// In this stub only the exact path from the bundle's text line finds an asset. Unity also
        /// finds an asset by its file name alone.
        /// </summary>
        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out var asset) ? asset as T : null;
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unity's ShadowCastingMode also has TwoSided and ShadowsOnly, which this stub leaves out.
    /// </summary>
    public enum ShadowCastingMode
    {
        Off,
        On
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<object, Object> assets = new Dictionary<object, Object>();

        /// <summary>
        /// The game's asset at this address is a placeholder named by the address, the same each time.
        /// </summary>
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) where T : Object, new()
        {
            if (!assets.TryGetValue(key, out var asset))
            {
                assets[key] = asset = new T { name = key.ToString() };
            }
            return new AsyncOperationHandle<T>(asset as T);
        }
    }

    public struct AsyncOperationHandle<T>
    {
        private readonly T result;

        public AsyncOperationHandle(T result)
        {
            this.result = result;
        }

        public T WaitForCompletion() => result;
    }
}
