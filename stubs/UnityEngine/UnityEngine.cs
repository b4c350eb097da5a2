// Stand-in for the Unity engine: only the members the scripts in src/ use, and what the start needs to drive them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using StbImageSharp;

namespace UnityEngine
{
    public enum KeyCode { None, E, Q, Escape, F11, F12 }

    public class GameObject
    {
        public static List<GameObject> All = new List<GameObject>();
        public string name;
        public bool activeSelf = true;
        public Transform transform;
        List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            All.Add(this);
        }

        /// <summary>
        /// Also finds inactive objects, unlike Unity, whose Find returns only active ones.
        /// </summary>
        public static GameObject Find(string name) => All.Find(o => o.name == name);

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            Send(component, "Awake", null);
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)components.Find(c => c is T);

        /// <summary>
        /// Only sets the flag: Unity also calls OnEnable or OnDisable and stops sending Update to
        /// an inactive object, while here every message still reaches it.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component component in components)
            {
                Send(component, methodName, value);
            }
        }

        // As in Unity: private methods too; an exception is logged and the frame goes on.
        static void Send(Component component, string methodName, object value)
        {
            MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                method?.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { value });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
            }
        }
    }

    public class Component { public GameObject gameObject; public Transform transform => gameObject.transform; }

    public class Transform : Component { public Transform parent; }

    public class MonoBehaviour : Component
    {
        public static void print(object message) => Debug.Log(message);
        public static void DontDestroyOnLoad(GameObject target) { }
    }

    public class MeshRenderer : Component { public Material material = new Material(); }

    public class Material { public Texture2D mainTexture; }

    public class Texture2D(int width, int height)
    {
        public int width = width, height = height;

        /// <summary>
        /// Reads only width and height from the image header and keeps no pixels; Unity decodes the
        /// whole image and returns whether that worked.
        /// </summary>
        public void LoadImage(byte[] data)
        {
            ImageInfo? info = ImageInfo.FromStream(new MemoryStream(data));
            width = info?.Width ?? width;
            height = info?.Height ?? height;
        }
    }

    public record struct Rect(float x, float y, float width, float height);

    public static class Screen { public static int width = 1920, height = 1080; }

    public static class PlayerPrefs { public static void DeleteAll() { } }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Input
    {
        public static KeyCode down, up;
        public static bool GetKeyDown(KeyCode key) => key == down;
        public static bool GetKeyUp(KeyCode key) => key == up;
    }

    public static class Application
    {
        public static string dataPath = AppContext.BaseDirectory;
        public static bool isQuitting;
        public static void Quit() => isQuitting = true;
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }
}
