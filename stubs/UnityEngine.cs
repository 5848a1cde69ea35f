// Stand-in for the Unity engine and Unity UI's Text: objects that register themselves as live,
// components on game objects, frames and scene loads. Engine.RunFrame and SceneManager.LoadScene
// are the engine's own part, called by the host; scenes unload nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        private static int nextId;
        private readonly int id = ++nextId;

        public Object() { Live.Add(this); }
        public string name { get; set; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        /// <summary>
        /// Empty here, whereas in Unity it keeps the object alive across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }
        public static T FindObjectOfType<T>() where T : Object => Live.OfType<T>().FirstOrDefault();
    }

    public class ScriptableObject : Object { }

    public class MonoBehaviour : Object { }

    public class GameObject : Object
    {
        public GameObject(string name) { this.name = name; }

        /// <summary>Creates the component and runs its Awake.</summary>
        public T AddComponent<T>() where T : MonoBehaviour
        {
            var component = Activator.CreateInstance<T>();
            component.name = name;
            Engine.Call(component, "Awake");
            return component;
        }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.Live.Where(type.IsInstanceOfType).ToArray();
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    /// <summary>The engine's main loop, driven by the host.</summary>
    public static class Engine
    {
        /// <summary>Advances the clock and calls Update on every live behaviour.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.unscaledTime += deltaTime;
            foreach (var behaviour in Object.Live.OfType<MonoBehaviour>().ToList()) Call(behaviour, "Update");
        }

        internal static void Call(object target, string method)
        {
            var m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            // Rethrows an exception from Awake or Update to the caller, unlike Unity, which logs
            // exceptions from these messages and carries on.
            try { m?.Invoke(target, null); }
            catch (TargetInvocationException e) { throw e.InnerException; }
        }
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public class Font : Object
    {
        public Font(string name) { this.name = name; }
    }

    public class Shader : Object { }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are ignored, unlike Unity, which creates a texture of that size.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) : this(source.shader) { }
        public Shader shader { get; }
        public void SetTexture(int nameID, Texture value) { textures[nameID] = value; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        /// <summary>
        /// Raises sceneLoaded at once, whereas Unity completes LoadScene in the next frame.
        /// </summary>
        public static void LoadScene(string sceneName) { sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single); }
    }
}

namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
        public float pointSize { get; set; }
    }
}

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { SMOOTH = 4117, SDFAA = 4169 }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; }
    }
}
