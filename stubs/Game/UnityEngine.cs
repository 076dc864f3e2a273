// Stand-in for the Unity engine: the members that are called, as plain C# objects; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private bool destroyed;

    public string name { get; set; }

    // As in Unity, a destroyed object tests false, like null.
    public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

    /// <summary>
    /// Destruction is immediate here and reaches only this object's own components, not its
    /// children. Unity waits for the end of the frame and destroys the whole hierarchy.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (!obj) return;
        obj.destroyed = true;
        if (obj is GameObject go) go.components.ForEach(Destroy);
        else if (obj is MonoBehaviour) Send(obj, "OnDestroy");
    }

    public static GameObject Instantiate(GameObject original, Transform parent)
    {
        // Every object in the copy, children included, gets "(Clone)", components are shallow
        // copies, and no Awake is sent. Unity renames only the root and wakes the copy's scripts.
        var copy = new GameObject(original.name + "(Clone)");
        copy.transform.localScale = original.transform.localScale;
        copy.transform.SetParent(parent);
        foreach (var component in original.components)
            copy.Attach((Component)component.MemberwiseClone());
        foreach (var child in original.transform.children)
            Instantiate(child.gameObject, copy.transform);
        return copy;
    }

    // Unity calls its messages (Awake, OnDestroy) whatever their access.
    internal static void Send(object target, string message) => target.GetType()
        .GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(target, null);
}

public sealed class GameObject : Object
{
    // Every component but the transform.
    internal readonly List<Component> components = new();

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
    }

    public Transform transform { get; }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = Attach(new T());
        Send(component, "Awake");
        return component;
    }

    /// <summary>
    /// GetComponent&lt;Transform&gt;() gives null here, because the transform is not listed. Unity
    /// returns it.
    /// </summary>
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    internal T Attach<T>(T component) where T : Component
    {
        component.gameObject = this;
        components.Add(component);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    // Nothing is inactive here, so every descendant counts.
    public T[] GetComponentsInChildren<T>(bool includeInactive) => InTree<T>(transform).ToArray();

    private static IEnumerable<T> InTree<T>(Transform root) =>
        root.gameObject.components.OfType<T>().Concat(root.children.SelectMany(InTree<T>));
}

public sealed class Transform : Component
{
    internal readonly List<Transform> children = new();

    public Vector3 localScale { get; set; } = Vector3.one;
    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];

    // Only new objects are parented, so there is no old parent to leave.
    public void SetParent(Transform parent) => parent.children.Add(this);
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour { }

public sealed class Light : Behaviour
{
    public float intensity { get; set; } = 1f;
}

public sealed class ParticleSystemRenderer : Behaviour { }

public enum ParticleSystemScalingMode { Hierarchy, Local }

public sealed class ParticleSystem : Component
{
    private ParticleSystemScalingMode scaling = ParticleSystemScalingMode.Local;
    private int max = 1000;
    private bool size3D, emitting = true;
    private float size = 1f, sizeX = 1f, sizeY = 1f, sizeZ = 1f, rateTime = 10f, rateDistance;

    // Views, as in Unity: a copy of one still reads and writes its system.
    public MainModule main => new(this);
    public EmissionModule emission => new(this);

    public struct MainModule
    {
        private readonly ParticleSystem s;
        internal MainModule(ParticleSystem system) => s = system;

        public ParticleSystemScalingMode scalingMode { get => s.scaling; set => s.scaling = value; }
        public int maxParticles { get => s.max; set => s.max = value; }
        public bool startSize3D { get => s.size3D; set => s.size3D = value; }
        public float startSizeMultiplier { get => s.size; set => s.size = value; }
        public float startSizeXMultiplier { get => s.sizeX; set => s.sizeX = value; }
        public float startSizeYMultiplier { get => s.sizeY; set => s.sizeY = value; }
        public float startSizeZMultiplier { get => s.sizeZ; set => s.sizeZ = value; }
    }

    public struct EmissionModule
    {
        private readonly ParticleSystem s;
        internal EmissionModule(ParticleSystem system) => s = system;

        public bool enabled { get => s.emitting; set => s.emitting = value; }
        public float rateOverTimeMultiplier { get => s.rateTime; set => s.rateTime = value; }
        public float rateOverDistanceMultiplier { get => s.rateDistance; set => s.rateDistance = value; }
    }
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public static Vector3 one => new(1f, 1f, 1f);

    public static Vector3 operator *(Vector3 v, float f) => new(v.x * f, v.y * f, v.z * f);

    public override string ToString() => $"({x}, {y}, {z})";
}

public static class Mathf
{
    /// <summary>
    /// The tolerance here is fixed at 1e-6. Unity's tolerance grows with the larger of the two
    /// magnitudes.
    /// </summary>
    public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-6f;

    public static int Max(int a, int b) => Math.Max(a, b);

    public static int RoundToInt(float f) => (int)Math.Round(f);
}
