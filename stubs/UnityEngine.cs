// A stand-in for the Unity engine: only what the game's scripts call and a host needs to build and drive a scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool _destroyed;

    public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj._destroyed;
    public static bool operator ==(Object a, Object b) => (!a && !b) || ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    /// <summary>
    /// Unlike Unity, which also clones components and wakes an active copy's scripts inside
    /// Instantiate, this copies GameObjects only, leaves Awake to the next RunFrame, and shares
    /// array fields between original and copy.
    /// </summary>
    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        var copies = new Dictionary<Object, Object>();
        var copy = Copy((GameObject)(Object)original, parent, copies);
        foreach (var component in copies.Values.OfType<Component>())
        {
            foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                var value = field.GetValue(component);
                if (value is Object part && copies.TryGetValue(part, out var own))
                    field.SetValue(component, own);
                else if (value is ICollection && !(value is Array))
                    field.SetValue(component, Activator.CreateInstance(value.GetType(), value));
            }
        }
        return (T)(Object)copy;
    }

    private static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> copies)
    {
        var copy = new GameObject(original.name) { tag = original.tag, _active = original._active };
        copy.transform.SetParent(parent);
        copy.transform.localPosition = original.transform.localPosition;
        copies[original] = copy;
        copies[original.transform] = copy.transform;
        foreach (var component in original.components.Where(c => !(c is Transform)))
        {
            var own = (Component)component.MemberwiseClone();
            own.gameObject = copy;
            own._woken = own._started = false;
            copy.components.Add(own);
            copies[component] = own;
        }
        for (var i = 0; i < original.transform.childCount; i++)
            Copy(original.transform.GetChild(i).gameObject, copy.transform, copies);
        return copy;
    }

    /// <summary>
    /// Takes effect at once here, while Unity destroys at the end of the frame; a destroyed
    /// GameObject here stays in its parent and the roots, and its components keep running.
    /// </summary>
    public static void Destroy(Object obj)
    {
        obj._destroyed = true;
        if (obj is Component component)
            component.gameObject.components.Remove(component);
    }
}

public class ScriptableObject : Object;

public class GameObject : Object
{
    public string tag = "Untagged";
    public readonly Transform transform;
    internal readonly List<Component> components = new();
    internal bool _active = true;

    public GameObject(string name)
    {
        this.name = name;
        Engine.Roots.Add(this);
        transform = AddComponent<Transform>();
    }

    public bool activeInHierarchy => _active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Deactivating calls no OnDisable here, unlike Unity, and activation wakes no script that
    /// hasn't had Awake.
    /// </summary>
    public void SetActive(bool value)
    {
        var wasActive = activeInHierarchy;
        _active = value;
        if (!wasActive && activeInHierarchy)
            foreach (var component in Engine.Components(this).Where(c => c._woken && Engine.Enabled(c)))
                Engine.Call(component, "OnEnable");
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { name = name, gameObject = this };
        components.Add(component);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    internal bool _woken, _started;

    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool CompareTag(string tag) => gameObject.tag == tag;
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour;

public class Transform : Component
{
    public Vector3 localPosition;
    private readonly List<Transform> _children = new();

    public Transform parent { get; private set; }
    public int childCount => _children.Count;

    /// <summary>
    /// Position adds local offsets only, ignoring rotation and scale, unlike Unity.
    /// </summary>
    public Vector3 position
    {
        get => parent ? parent.position + localPosition : localPosition;
        set => localPosition = parent ? value - parent.position : value;
    }

    public Transform GetChild(int index) => _children[index];
    public int GetSiblingIndex() => parent._children.IndexOf(this);

    public void SetSiblingIndex(int index)
    {
        parent._children.Remove(this);
        parent._children.Insert(index, this);
    }

    /// <summary>
    /// A null parent throws here, while Unity moves the object to the scene root.
    /// </summary>
    public void SetParent(Transform parent)
    {
        var world = position;
        if (this.parent)
            this.parent._children.Remove(this);
        else
            Engine.Roots.Remove(gameObject);
        this.parent = parent;
        parent._children.Add(this);
        position = world;
    }
}

// The host's side: the player loop, the scene's roots, the scene builders and the mouse button.
public static class Engine
{
    public static readonly List<GameObject> Roots = new();
    public static readonly Dictionary<int, Action> Scenes = new();
    public static bool MouseReleased;

    public static void RunFrame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        var all = Active();
        foreach (var component in all.Where(c => !c._woken))
        {
            component._woken = true;
            Call(component, "Awake");
            if (Enabled(component))
                Call(component, "OnEnable");
        }
        foreach (var component in all.Where(c => Live(c) && !c._started))
        {
            component._started = true;
            Call(component, "Start");
        }
        foreach (var component in all.Where(Live))
            Call(component, "Update");
        MouseReleased = false;
    }

    public static List<Component> Active() => Roots.ToArray().SelectMany(Components).ToList();

    internal static IEnumerable<Component> Components(GameObject gameObject)
    {
        if (!gameObject._active)
            return Enumerable.Empty<Component>();
        var children = Enumerable.Range(0, gameObject.transform.childCount).Select(gameObject.transform.GetChild);
        return gameObject.components.ToArray().Concat(children.SelectMany(child => Components(child.gameObject)));
    }

    internal static bool Enabled(Component component) => !(component is Behaviour behaviour) || behaviour.enabled;
    private static bool Live(Component component) => component && component.gameObject.activeInHierarchy && Enabled(component);

    internal static void Call(Component component, string method)
    {
        component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
    }
}

public class Animator : Behaviour
{
    // The host gives each clip its animation events' method names, in order.
    public Dictionary<int, string[]> clips = new();
    private string[] _events = new string[0];
    private int _next;

    public static int StringToHash(string name) => name.GetHashCode();

    public void SetTrigger(int id)
    {
        _events = clips[id];
        _next = 0;
    }

    /// <summary>
    /// Fires the next event of the triggered clip each frame, where Unity fires events at their
    /// times in a playing clip.
    /// </summary>
    private void Update()
    {
        if (_next >= _events.Length)
            return;
        var method = _events[_next++];
        foreach (var script in gameObject.components.OfType<MonoBehaviour>().ToArray())
            Engine.Call(script, method);
    }
}

public class Camera : Behaviour
{
    /// <summary>
    /// Takes the first active camera, where Unity takes the camera tagged MainCamera.
    /// </summary>
    public static Camera main => Engine.Active().OfType<Camera>().FirstOrDefault();

    // One world unit a pixel, the screen's centre at the camera.
    public Vector3 ScreenToWorldPoint(Vector3 position) =>
        transform.position + new Vector3(position.x - Screen.width / 2f, position.y - Screen.height / 2f, position.z);
}

public class BoxCollider2D : Behaviour
{
    public Vector2 size;
}

public struct RaycastHit2D
{
    public Transform transform;
}

public static class Physics2D
{
    /// <summary>
    /// The direction is ignored: it only tests whether the origin lies inside an active box, where
    /// Unity casts a ray along the direction.
    /// </summary>
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
    {
        foreach (var box in Engine.Active().OfType<BoxCollider2D>())
        {
            var centre = box.transform.position;
            if (Math.Abs(origin.x - centre.x) <= box.size.x / 2 && Math.Abs(origin.y - centre.y) <= box.size.y / 2)
                return new RaycastHit2D { transform = box.transform };
        }
        return default;
    }
}

public static class Input
{
    public static Vector3 mousePosition;
    public static bool GetMouseButtonUp(int button) => button == 0 && Engine.MouseReleased;
}

public static class Screen
{
    public static int width = 640, height = 360;
}

public static class Time
{
    public static float deltaTime;
}

public static class Random
{
    private static readonly System.Random Source = new();
    public static int Range(int minInclusive, int maxExclusive) => Source.Next(minInclusive, maxExclusive);
}

public static class PlayerPrefs
{
    public static string path;

    private static Dictionary<string, string> Read() =>
        File.Exists(path) ? File.ReadAllLines(path).Select(line => line.Split('=')).ToDictionary(pair => pair[0], pair => pair[1]) : new();

    public static int GetInt(string key, int defaultValue) => Read().TryGetValue(key, out var value) ? int.Parse(value) : defaultValue;

    public static void SetInt(string key, int value)
    {
        var prefs = Read();
        prefs[key] = value.ToString();
        File.WriteAllLines(path, prefs.Select(pair => pair.Key + "=" + pair.Value));
    }
}

public class Sprite : Object;

public struct Vector2(float x, float y)
{
    public float x = x, y = y;

    public static Vector2 zero => default;
    public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;

    public static Vector3 zero => default;
    public static Vector3 right => new(1, 0, 0);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
    {
        var distance = (target - current).magnitude;
        return distance <= maxDistanceDelta ? target : current + (target - current) * (maxDistanceDelta / distance);
    }
}

public struct Color(float r, float g, float b, float a = 1f)
{
    public float r = r, g = g, b = b, a = a;

    public static Color white => new(1f, 1f, 1f);
    public static Color gray1 => new(0.1f, 0.1f, 0.1f);
}

public class SerializeField : Attribute;

public class HeaderAttribute(string header) : Attribute;

public class TextAreaAttribute(int minLines, int maxLines) : Attribute;

public class CreateAssetMenuAttribute : Attribute
{
    public string fileName, menuName;
}
