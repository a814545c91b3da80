// Stand-in for UnityEngine's Object/GameObject/Component/Transform tree (the engine is not available here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal static readonly List<Object> Live = new List<Object>();
    static int _nextId;
    internal bool destroyed;
    int _id = ++_nextId;
    string _name = "";
    public Object() { Live.Add(this); }
    public virtual string name { get => _name; set => _name = value; }
    public int GetInstanceID() => _id;
    public override string ToString() => name + " (" + GetType().Name + ")";
    static bool IsNull(Object o) => (object)o == null || o.destroyed;
    public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => !IsNull(o);
    public override bool Equals(object o) => o is Object u ? this == u : o == null && IsNull(this);
    public override int GetHashCode() => _id;

    /// <summary>
    /// Destroys at once here, while Unity waits until the end of the current frame.
    /// </summary>
    public static void Destroy(Object obj) { if (!IsNull(obj)) obj.DestroyNow(); }
    /// <summary>
    /// Empty here, while Unity moves the object to a scene that is kept across scene loads.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { }
    internal virtual void DestroyNow() { destroyed = true; Live.Remove(this); }

    public static T[] FindObjectsOfType<T>() where T : Object =>
        Live.OfType<T>().Where(o => !(o is Component c) || c.gameObject.activeInHierarchy).ToArray();
    public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

    public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays);

    internal virtual Object Copy()
    {
        var copy = (Object)MemberwiseClone();
        copy.destroyed = false; copy._id = ++_nextId;
        Live.Add(copy);
        return copy;
    }

    static Object Clone(Object original, Transform parent, bool stays)
    {
        if (!(original is GameObject) && !(original is Component))
        {
            var copy = original.Copy();
            copy.name = original.name + "(Clone)";
            return copy;
        }
        var go = original as GameObject ?? ((Component)original).gameObject;
        var map = new Dictionary<Object, Object>();
        var clone = CloneTree(go, map);
        clone.name = go.name + "(Clone)";
        foreach (var o in map.Values) Remap(o, map);
        clone.transform.SetParent(parent, stays);
        clone.Wake();
        return map[original];
    }

    static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
    {
        var go = new GameObject(src.name) { layer = src.layer, tag = src.tag, activeSelf0 = src.activeSelf0 };
        map[src] = go;
        go.components.Clear();
        foreach (var c in src.components)
        {
            var n = (Component)c.Copy();
            n.gameObject = go; go.components.Add(n); map[c] = n;
            if (n is Transform t) { go.transform = t; t.children = new List<Transform>(); t.parent0 = null; }
            if (n is MonoBehaviour m) m.started = m.awoken = false;
        }
        foreach (var ch in src.transform.children)
        {
            var t = CloneTree(ch.gameObject, map).transform;
            t.parent0 = go.transform; go.transform.children.Add(t);
        }
        return go;
    }

    // As Unity serializes: collections copied, runtime listeners dropped, references into the copied tree remapped.
    static void Remap(Object o, Dictionary<Object, Object> map)
    {
        if (o is GameObject || o is Transform) return;
        object Map(object v) => v is Object u && map.TryGetValue(u, out var r) ? r : v;
        for (var t = o.GetType(); t != typeof(Component); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                var v = f.GetValue(o);
                if (v is Events.UnityEventBase) v = Activator.CreateInstance(v.GetType());
                else if (v is Array a) { a = (Array)a.Clone(); for (int i = 0; i < a.Length; i++) a.SetValue(Map(a.GetValue(i)), i); v = a; }
                else if (v is System.Collections.IList l && v.GetType().IsGenericType)
                {
                    var c = (System.Collections.IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) c.Add(Map(e));
                    v = c;
                }
                else v = Map(v);
                f.SetValue(o, v);
            }
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool activeSelf0 = true, dying;
    public Transform transform;
    public int layer;
    public string tag = "Untagged";
    public GameObject() : this("New Game Object") { }
    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        this.components.Add(transform = new Transform { gameObject = this });
        foreach (var t in components) AddComponent(t);
    }
    public GameObject gameObject => this;
    public bool activeSelf => activeSelf0;
    public bool activeInHierarchy => activeSelf0 && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value)
    {
        // No OnEnable or OnDisable is called here, unlike Unity; only a pending Awake runs.
        activeSelf0 = value;
        Wake();
    }
    // Behaviours that were inactive get their Awake once they are active in the hierarchy.
    internal void Wake() { foreach (var mb in GetComponentsInChildren<MonoBehaviour>()) EngineHost.Awake(mb); }
    public bool CompareTag(string tag) => this.tag == tag;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type componentType)
    {
        var c = (Component)Activator.CreateInstance(componentType);
        c.gameObject = this;
        if (c is Transform t)
        {
            // A RectTransform takes the place of the plain Transform.
            var old = transform;
            t.children = old.children; t.parent0 = old.parent0;
            t.localPosition = old.localPosition; t.localRotation = old.localRotation; t.localScale = old.localScale;
            foreach (var ch in t.children) ch.parent0 = t;
            if (t.parent0 != null) t.parent0.children[old.GetSiblingIndex()] = t;
            components[0] = transform = t;
            old.destroyed = true; Live.Remove(old);
            return t;
        }
        components.Add(c);
        // Only Awake runs here, while Unity would also call OnEnable on an enabled behaviour.
        if (c is MonoBehaviour mb) EngineHost.Awake(mb);
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        Collect(transform, includeInactive, list);
        return list.ToArray();
    }
    static void Collect<T>(Transform t, bool inactive, List<T> list)
    {
        if (!inactive && !t.gameObject.activeInHierarchy) return;
        list.AddRange(t.gameObject.components.OfType<T>());
        foreach (var c in t.children) Collect(c, inactive, list);
    }
    public T GetComponentInParent<T>()
    {
        for (var t = transform; t != null; t = t.parent)
            if (t.gameObject.activeInHierarchy && t.GetComponent<T>() is T c) return c;
        return default;
    }

    internal override void DestroyNow()
    {
        if (dying) return;
        dying = true;
        foreach (var ch in transform.children.ToList()) ch.gameObject.DestroyNow();
        foreach (var c in components.ToList()) if (!(c is Transform)) c.DestroyNow();
        transform.parent0?.children.Remove(transform);
        transform.destroyed = true; Live.Remove(transform);
        base.DestroyNow();
    }
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public string tag { get => gameObject.tag; set => gameObject.tag = value; }
    public bool CompareTag(string tag) => gameObject.tag == tag;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    internal override void DestroyNow()
    {
        if (this is Transform) { gameObject.DestroyNow(); return; }
        // OnDisable is never called before OnDestroy here, as Unity does for an enabled behaviour.
        if (this is MonoBehaviour mb && mb.awoken) EngineHost.Call(mb, "OnDestroy");
        base.DestroyNow();
        gameObject.components.Remove(this);
    }
}

public class Behaviour : Component
{
    public bool enabled = true;
    public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool started, awoken;
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }
