// Stand-in for the Unity engine (UnityEngine): the members that SoloGFX and the game stand-in call, and Engine, which
// plays Unity's player loop (Awake, Start, Update, coroutines, LateUpdate) for the example and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine;

public class Object
{
    public virtual string name { get; set; }

    /// <summary>Copies the object's whole hierarchy under parent; references inside it point at the copies.</summary>
    public static T Instantiate<T>(T original, Transform parent) where T : Object
    {
        // Unlike Unity, private fields without SerializeField are copied too, and a list, array or
        // other reference that is neither an Object nor a UnityEvent is shared with the original
        // instead of being duplicated.
        var map = new Dictionary<Object, Object>();
        var root = original as GameObject ?? ((Component)(Object)original).gameObject;
        var copy = Copy(root, parent, map);
        copy.name = root.name + "(Clone)";
        // Serialized fields are copied, as Unity does; [NonSerialized] ones keep their fresh values.
        foreach (var pair in map)
            if (pair.Key is Component c && c is not Transform)
                for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsNotSerialized) f.SetValue(pair.Value, Remap(f.GetValue(c), map));
        copy.AwakeIfActive();
        return (T)map[original];
    }

    public static void DestroyImmediate(Object obj)
    {
        // Unity would call OnDisable and OnDestroy here and make the destroyed object compare
        // equal to null; this stub does neither.
        if (obj is GameObject g) g.Destroy();
        else if (obj is Component c) c.gameObject._components.Remove(c);
    }

    /// <summary>The objects of the active game objects, as Unity's search finds them.</summary>
    public static T[] FindObjectsOfType<T>() where T : Object =>
        GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<T>()).ToArray();

    private static GameObject Copy(GameObject g, Transform parent, Dictionary<Object, Object> map)
    {
        var c = new GameObject(g.name) { _active = g._active };
        map[g] = c;
        map[g.transform] = c.transform;
        c.transform.localPosition = g.transform.localPosition;
        c.transform.localRotation = g.transform.localRotation;
        c.transform.localScale = g.transform.localScale;
        c.transform.SetParent(parent);
        foreach (var comp in g._components.Skip(1)) map[comp] = c.Add(comp.GetType());
        foreach (Transform child in g.transform) Copy(child.gameObject, c.transform, map);
        return c;
    }

    private static object Remap(object value, Dictionary<Object, Object> map) =>
        value is Object o && map.TryGetValue(o, out var copy) ? copy : value is UnityEvent e ? e.Copy(map) : value;
}

public sealed class GameObject : Object
{
    public GameObject(string name)
    {
        this.name = name;
        _components.Add(new Transform { gameObject = this });
        All.Add(this);
    }

    public Transform transform => (Transform)_components[0];
    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public void SetActive(bool value)
    {
        // Unity also calls OnEnable or OnDisable on the object's behaviours; this stub only runs
        // Awake for those not yet awoken.
        _active = value;
        AwakeIfActive();
    }

    public T AddComponent<T>() where T : Component
    {
        var c = (T)Add(typeof(T));
        AwakeIfActive();
        return c;
    }

    public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

    public T[] GetComponentsInChildren<T>(bool includeInactive)
    {
        var found = new List<T>();
        Collect(found, includeInactive);
        return found.ToArray();
    }

    private void Collect<T>(List<T> found, bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) return;
        found.AddRange(_components.OfType<T>());
        foreach (Transform child in transform) child.gameObject.Collect(found, includeInactive);
    }

    internal Component Add(Type type)
    {
        var c = (Component)Activator.CreateInstance(type, true);
        c.gameObject = this;
        _components.Add(c);
        return c;
    }

    /// <summary>Awake runs once, when a behaviour's object is first active.</summary>
    internal void AwakeIfActive()
    {
        if (!activeInHierarchy) return;
        foreach (var b in GetComponentsInChildren<Behaviour>(false))
            if (!b._awoken) { b._awoken = true; Engine.Call(b, "Awake"); }
    }

    internal void Destroy()
    {
        foreach (Transform child in transform.Cast<Transform>().ToList()) child.gameObject.Destroy();
        transform.SetParent(null);
        All.Remove(this);
    }

    internal static readonly List<GameObject> All = new();
    internal readonly List<Component> _components = new();
    internal bool _active = true;
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
}

public sealed class Transform : Component, IEnumerable
{
    public Vector3 localPosition { get; set; }
    public Quaternion localRotation { get; set; } = Quaternion.identity;
    public Vector3 localScale { get; set; } = Vector3.one;
    public Transform parent { get; private set; }
    public Vector3 position => parent == null ? localPosition : parent.position + parent.rotation * Vector3.Scale(parent.lossyScale, localPosition);
    public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;
    public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

    public Vector3 InverseTransformPoint(Vector3 point)
    {
        var v = Quaternion.Inverse(rotation) * (point - position);
        var s = lossyScale;
        return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
    }

    /// <summary>Keeps the local position, as Instantiate(original, parent) does.</summary>
    internal void SetParent(Transform value)
    {
        parent?._children.Remove(this);
        parent = value;
        value?._children.Add(this);
    }

    public IEnumerator GetEnumerator() => _children.GetEnumerator();

    private readonly List<Transform> _children = new();
}

public class Behaviour : Component
{
    public bool enabled = true;
    [NonSerialized] internal bool _awoken, _started;
}

public class MonoBehaviour : Behaviour
{
    public void StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(routine);
}

public sealed class CanvasRenderer : Component { }
public sealed class Light : Behaviour { }

public sealed class Camera : Behaviour
{
    public RenderTexture targetTexture;
    /// <summary>The first enabled camera stands for the one tagged MainCamera.</summary>
    public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
}

public sealed class RenderTexture : Object
{
    /// <summary>
    /// The depth argument is dropped here; Unity keeps it as the texture's depth.
    /// </summary>
    public RenderTexture(int width, int height, int depth) { _width = width; _height = height; }
    public int width { get => _width; set => _width = Resize(value); }
    public int height { get => _height; set => _height = Resize(value); }
    public bool Create() => _created = true;
    public void Release() => _created = false;

    // As in Unity, a created texture can't change size: it is released first.
    private int Resize(int value) =>
        _created ? throw new InvalidOperationException("Setting the size of a created RenderTexture is not supported.") : value;

    private int _width, _height;
    private bool _created;
}

public static class QualitySettings
{
    public static float shadowDistance, lodBias;
    public static ShadowResolution shadowResolution;
    public static int shadowCascades, pixelLightCount, antiAliasing, globalTextureMipmapLimit;
    public static AnisotropicFiltering anisotropicFiltering;

    static QualitySettings() => Reset();

    /// <summary>The game's own values at start.</summary>
    internal static void Reset()
    {
        (shadowDistance, shadowResolution, shadowCascades, pixelLightCount) = (40f, ShadowResolution.Medium, 2, 2);
        (antiAliasing, anisotropicFiltering, globalTextureMipmapLimit, lodBias) = (0, AnisotropicFiltering.Enable, 1, 1f);
    }
}

public enum ShadowResolution { Low, Medium, High, VeryHigh }
public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
public enum SystemLanguage { English, French, German, Spanish }

public static class Application { public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English; }
public static class Screen { public static int width { get; set; } = 1920; public static int height { get; set; } = 1080; }
public static class Time { public static float unscaledTime { get; internal set; } }

public static class Mathf
{
    public static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));
    public static float Abs(float f) => Math.Abs(f);
    public static int RoundToInt(float f) => (int)Math.Round(f);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 one => new(1f, 1f, 1f);
    public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
    public static float Distance(Vector3 a, Vector3 b) { var d = a - b; return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z); }
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
}

public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    public static Quaternion identity => new(0f, 0f, 0f, 1f);
    public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var r = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
        return new Vector3(r.x, r.y, r.z);
    }

    // Unity's test: the rotations are the same when their dot product is close to one.
    public static bool operator ==(Quaternion a, Quaternion b) => Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 0.999999f;
    /// <summary>
    /// The == above compares the absolute value of the dot product, so q and its negation count as
    /// equal here; Unity compares the dot product itself, so there they are unequal.
    /// </summary>
    public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
    public override bool Equals(object other) => other is Quaternion q && this == q;
    /// <summary>
    /// Every quaternion hashes to 0 here, unlike Unity, which hashes its components.
    /// </summary>
    public override int GetHashCode() => 0;
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
}

/// <summary>Not Unity's API: the host's player loop, run by the example and the tests.</summary>
public static class Engine
{
    /// <summary>A fresh start of the game: no objects, no coroutines, the game's own quality values.</summary>
    public static void Reset()
    {
        GameObject.All.Clear();
        _coroutines.Clear();
        QualitySettings.Reset();
    }

    /// <summary>Runs frames as Unity does: Start before a behaviour's first update, Update, coroutines, LateUpdate.</summary>
    public static void Step(int frames = 1)
    {
        while (frames-- > 0)
        {
            Time.unscaledTime += 1f / 60f;
            var resume = _coroutines.ToList();       // one started during this frame waits for the next
            foreach (var b in Live()) if (!b._started) { b._started = true; Call(b, "Start"); }
            foreach (var b in Live()) if (b._started) Call(b, "Update");
            foreach (var c in resume) if (!c.MoveNext()) _coroutines.Remove(c);
            foreach (var b in Live()) if (b._started) Call(b, "LateUpdate");
        }
    }

    internal static void StartCoroutine(IEnumerator routine)
    {
        // Unlike Unity, the coroutine is not tied to its behaviour: it keeps running after the
        // object is deactivated or destroyed, and what it yields is ignored, so a WaitForSeconds
        // lasts one frame.
        if (routine.MoveNext()) _coroutines.Add(routine);
    }

    /// <summary>Calls a message method by name, private ones included; an exception is logged, as Unity does.</summary>
    internal static void Call(Behaviour b, string method)
    {
        for (var t = b.GetType(); t != null; t = t.BaseType)
        {
            var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            if (m == null) continue;
            try { m.Invoke(b, null); }
            catch (TargetInvocationException e) { Console.WriteLine(e.InnerException); }
            return;
        }
    }

    private static List<Behaviour> Live() => Object.FindObjectsOfType<Behaviour>().Where(b => b.enabled).ToList();

    private static readonly List<IEnumerator> _coroutines = new();
}
