// Stand-in for the Unity engine's object model (not the engine, no rendering): objects and components, the transform
// hierarchy with RectTransform anchor layout, Instantiate and Destroy, and the MonoBehaviour life cycle that
// MonoBehaviour.RunFrame drives one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine;

public class Object
{
    private string objectName;
    internal bool destroyed;

    public virtual string name { get => objectName; set => objectName = value; }

    public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

    /// <summary>Copies the whole subtree of the original's GameObject, field by field, with every reference into
    /// the subtree pointing at its copy, and returns the copy of the original.</summary>
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
    {
        var root = original as GameObject ?? ((Component)(object)original).gameObject;
        var copies = new Dictionary<Object, Object>();
        foreach (var transform in root.GetComponentsInChildren<Transform>(true))
        {
            copies[transform.gameObject] = (Object)RuntimeHelpers.GetUninitializedObject(typeof(GameObject));
            foreach (var component in transform.gameObject.components)
                copies[component] = (Object)RuntimeHelpers.GetUninitializedObject(component.GetType());
        }
        // Every field is copied, private ones too, but only Objects and generic lists of Objects
        // are remapped, so any other reference, such as a UnityEvent or an array, is shared by the
        // original and the copy; Unity instead copies serialized fields by value and leaves other
        // fields at their defaults.
        foreach (var (source, copy) in copies)
            for (var type = source.GetType(); type != null; type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                             BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    field.SetValue(copy, Remap(field.GetValue(source), copies));
        var rootCopy = ((GameObject)copies[root]).transform;
        rootCopy.parentTransform = null;
        rootCopy.SetParent(parent, worldPositionStays);
        // The copy keeps the original's name, unlike Unity, which adds "(Clone)" to it.
        return (T)copies[original];
    }

    private static object Remap(object value, Dictionary<Object, Object> copies)
    {
        if (value is Object obj) return copies.GetValueOrDefault(obj, obj);
        if (value is not IList list || !list.GetType().IsGenericType ||
            !typeof(Object).IsAssignableFrom(list.GetType().GetGenericArguments()[0])) return value;
        var copy = (IList)Activator.CreateInstance(list.GetType());
        foreach (var item in list) copy.Add(Remap(item, copies));
        return copy;
    }

    /// <summary>A GameObject is detached and its whole subtree destroyed; a component is removed from its
    /// object; anything else is only marked.</summary>
    public static void Destroy(Object obj)
    {
        // Destruction takes effect at once here, while Unity's Destroy waits until the end of the
        // current frame.
        switch (obj)
        {
            case GameObject gameObject:
                gameObject.transform.Attach(null);
                foreach (var transform in gameObject.GetComponentsInChildren<Transform>(true))
                {
                    foreach (var component in transform.gameObject.components) component.Release();
                    transform.gameObject.destroyed = true;
                }
                break;
            case Component component:
                component.gameObject.components.Remove(component);
                component.Release();
                break;
            default:
                obj.destroyed = true;
                break;
        }
    }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = [];
    private bool active = true;

    public GameObject(string name, params Type[] types)
    {
        this.name = name;
        transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
        Attach(transform);
        foreach (var type in types.Where(type => type != typeof(RectTransform))) AddComponent(type);
    }

    public Transform transform { get; }
    public int layer { get; set; }
    public bool activeSelf => active;
    public bool activeInHierarchy => active && (transform.parent is not { } parent || parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        active = value;
        // No OnEnable or OnDisable is called here, unlike Unity; activating only runs Awake for
        // behaviours that have not yet been woken.
        Wake();
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type);
        Attach(component);
        if (component is MonoBehaviour behaviour && activeInHierarchy) behaviour.Wake();
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T GetComponentInChildren<T>(bool includeInactive) =>
        GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var found = new List<T>();
        Collect(found, includeInactive);
        return found.ToArray();
    }

    private void Collect<T>(List<T> found, bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) return;
        found.AddRange(components.OfType<T>());
        foreach (var child in transform.children) child.gameObject.Collect(found, includeInactive);
    }

    private void Attach(Component component)
    {
        component.gameObject = this;
        components.Add(component);
    }

    /// <summary>Awakes every behaviour of the subtree that is now active in the hierarchy.</summary>
    internal void Wake()
    {
        if (!activeInHierarchy) return;
        foreach (var behaviour in components.OfType<MonoBehaviour>().ToList()) behaviour.Wake();
        foreach (var child in transform.children.ToList()) child.gameObject.Wake();
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

    public T GetComponentInParent<T>()
    {
        for (var transform = this.transform; transform != null; transform = transform.parent)
            if (transform.GetComponent<T>() is { } found) return found;
        return default;
    }

    internal virtual void Release() => destroyed = true;
}

public class MonoBehaviour : Component
{
    private static readonly List<MonoBehaviour> live = [], pendingStart = [];

    internal void Wake()
    {
        if (live.Contains(this)) return;
        live.Add(this);
        pendingStart.Add(this);
        Call("Awake");
    }

    internal override void Release()
    {
        if (live.Remove(this)) Call("OnDestroy");
        pendingStart.Remove(this);
        base.Release();
    }

    private void Call(string message) => GetType()
        .GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
        ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);

    /// <summary>One frame: the pending Starts by DefaultExecutionOrder, then LateUpdate of every active behaviour.</summary>
    public static void RunFrame()
    {
        // A frame here has no Update, which Unity calls each frame before LateUpdate.
        var starting = pendingStart.Where(behaviour => behaviour.gameObject.activeInHierarchy)
            .OrderBy(behaviour => behaviour.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToList();
        foreach (var behaviour in starting)
        {
            pendingStart.Remove(behaviour);
            if (behaviour) behaviour.Call("Start");
        }
        foreach (var behaviour in live.ToList())
            if (behaviour && behaviour.gameObject.activeInHierarchy) behaviour.Call("LateUpdate");
    }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class DefaultExecutionOrder(int order) : Attribute
{
    public int order { get; } = order;
}

/// <summary>Position and scale only, no rotation.</summary>
public class Transform : Component, IEnumerable
{
    internal readonly List<Transform> children = [];
    internal Transform parentTransform;

    public Transform parent => parentTransform;
    public int childCount => children.Count;
    public Vector3 localScale { get; set; } = Vector3.one;
    /// <summary>
    /// A plain Transform here always sits at its parent's origin, and its localPosition cannot be
    /// set, unlike Unity.
    /// </summary>
    public virtual Vector3 localPosition => default;
    public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(localScale, parent.lossyScale);

    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform parent, bool worldPositionStays)
    {
        // worldPositionStays is ignored, so local values are always kept; Unity does that only for
        // false, and for true it changes them to keep the world position.
        Attach(parent);
        gameObject.Wake();
    }

    internal void Attach(Transform parent)
    {
        parentTransform?.children.Remove(this);
        parentTransform = parent;
        parent?.children.Add(this);
    }

    public Transform Find(string path)
    {
        var found = this;
        foreach (var part in path.Split('/'))
            if ((found = found.children.FirstOrDefault(child => child.name == part)) == null) return null;
        return found;
    }

    public bool IsChildOf(Transform ancestor)
    {
        for (var transform = this; transform != null; transform = transform.parent)
            if (transform == ancestor) return true;
        return false;
    }

    public Vector3 TransformPoint(Vector3 position)
    {
        var inParent = Vector3.Scale(position, localScale) + localPosition;
        return parent == null ? inParent : parent.TransformPoint(inParent);
    }

    public Vector3 InverseTransformPoint(Vector3 position)
    {
        var local = (parent == null ? position : parent.InverseTransformPoint(position)) - localPosition;
        return new Vector3(local.x / localScale.x, local.y / localScale.y, local.z / localScale.z);
    }

    public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
}

/// <summary>Lays itself out in its parent's rect by Unity's anchor rules; a root anchors at its parent's origin.</summary>
public sealed class RectTransform : Transform
{
    public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
    public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
    public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
    public Vector2 anchoredPosition { get; set; }
    public Vector2 sizeDelta { get; set; } = new(100, 100);

    public Vector2 offsetMin
    {
        get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
        set
        {
            var change = value - offsetMin;
            sizeDelta -= change;
            anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
        }
    }

    public Vector2 offsetMax
    {
        get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
        set
        {
            var change = value - offsetMax;
            sizeDelta += change;
            anchoredPosition += Vector2.Scale(change, pivot);
        }
    }

    public Rect rect
    {
        get
        {
            var (min, max) = AnchorCorners();
            var size = max - min + sizeDelta;
            return new Rect(-Vector2.Scale(size, pivot), size);
        }
    }

    public override Vector3 localPosition
    {
        get
        {
            var (min, max) = AnchorCorners();
            return min + Vector2.Scale(max - min, pivot) + anchoredPosition;
        }
    }

    private (Vector2 min, Vector2 max) AnchorCorners()
    {
        if (parent is not RectTransform rectParent) return (Vector2.zero, Vector2.zero);
        var area = rectParent.rect;
        return (area.min + Vector2.Scale(area.size, anchorMin), area.min + Vector2.Scale(area.size, anchorMax));
    }
}

public sealed class Material : Object
{
    private readonly Dictionary<string, object> properties = [];
    private readonly HashSet<string> keywords = [];

    /// <summary>
    /// Unity has no parameterless Material constructor, because a material there is made from a
    /// shader or copied from another material.
    /// </summary>
    public Material() { }

    public Material(Material source)
    {
        properties = new(source.properties);
        keywords = new(source.keywords);
    }

    /// <summary>
    /// Only names set with SetColor or SetFloat count here, while Unity answers from the material's
    /// shader.
    /// </summary>
    public bool HasProperty(string name) => properties.ContainsKey(name);
    public void EnableKeyword(string keyword) => keywords.Add(keyword);
    public void SetColor(string name, Color value) => properties[name] = value;
    public void SetFloat(string name, float value) => properties[name] = value;
}

public sealed class Sprite : Object;

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
}

public static class Application
{
    public static bool isFocused = true;

    /// <summary>Stand-in for the browser: prints the address.</summary>
    public static void OpenURL(string url) => Console.WriteLine("Opening " + url);
}

/// <summary>The mouse: its position is set by whoever drives the stand-in.</summary>
public static class Input
{
    public static Vector3 mousePosition;
}
