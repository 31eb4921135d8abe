// Stand-in for Unity's GameObject: components, hierarchy activation (Awake/OnEnable/OnDisable), tags, layers, Find, SendMessage.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public sealed class GameObject : Object
{
    internal Transform _transform;
    internal readonly List<Component> _components = new List<Component>();
    internal bool _activeSelf = true, _activeInHierarchy = true; // the latter ignores whether the object is in a scene
    internal SceneState _scene;
    string _tag = "Untagged";

    // A RectTransform in the list replaces the Transform.
    public GameObject(string name, params Type[] components)
    {
        _name = name;
        _transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
        _transform._go = this;
        _components.Add(_transform);
        EngineSetScene(EngineHost.NewObjectScene);
        foreach (Type t in components)
            if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
    }

    GameObject(GameObject source)
    {
        _name = source._name;
        _activeSelf = source._activeSelf;
        _tag = source._tag;
        layer = source.layer;
    }

    public Transform transform => _transform;
    public GameObject gameObject => this;
    /// <summary>
    /// Any string is stored as the tag in this stub, unlike Unity, which throws a UnityException
    /// when the tag is not defined in the tag manager.
    /// </summary>
    public string tag { get => _tag; set => _tag = value; }
    /// <summary>
    /// Any int is kept as the layer in this stub, unlike Unity, which logs an error and rejects
    /// layers outside 0 to 31.
    /// </summary>
    public int layer { get; set; }
    public bool CompareTag(string tag) => _tag == tag;

    #region Activation
    public bool activeSelf => _activeSelf;
    public bool activeInHierarchy => _activeInHierarchy && _scene != null;
    internal bool InPlay => _scene != null && !_scene.building;

    public void SetActive(bool value)
    {
        if (_activeSelf == value) return;
        _activeSelf = value;
        RefreshActive();
    }

    // Recomputes the active flags of this subtree, then brings every component to its state.
    internal void RefreshActive()
    {
        Transform p = _transform._parent;
        SetFlags(p is null || p._go._activeInHierarchy);
        SyncTree();
    }

    void SetFlags(bool parentActive)
    {
        _activeInHierarchy = _activeSelf && parentActive;
        foreach (Transform c in _transform._children) c._go.SetFlags(_activeInHierarchy);
    }

    void SyncTree()
    {
        for (int i = 0; i < _components.Count; i++) _components[i].EngineSync();
        var ch = _transform._children;
        for (int i = 0; i < ch.Count; i++) ch[i]._go.SyncTree();
    }

    internal void EngineSetScene(SceneState s)
    {
        if (_scene == null && s != null) EngineHost._objects.Add(this);
        else if (_scene != null && s == null) EngineHost._objects.Remove(this);
        _scene = s;
        foreach (Transform c in _transform._children) c._go.EngineSetScene(s);
    }

    internal void EngineDestroy()
    {
        DestroyTree();
        _transform._parent?._children.Remove(_transform);
        EngineHost._dirty = true;
    }

    void DestroyTree()
    {
        if (_dying) return;
        _dying = true;
        for (int i = 0; i < _components.Count; i++) _components[i].EngineDestroy(false);
        foreach (Transform c in _transform._children.ToArray()) c._go.DestroyTree();
        _destroyed = true;
    }

    // Copies this subtree without scene, messages or serialized fields (Object.Instantiate does those).
    internal GameObject EngineCopyTree(Dictionary<Object, Object> map)
    {
        var g = new GameObject(this);
        map[this] = g;
        foreach (Component c in _components)
        {
            var n = (Component)Activator.CreateInstance(c.GetType(), true);
            n._go = g;
            g._components.Add(n);
            map[c] = n;
            if (n is Transform t) { g._transform = t; t.EngineCopyFrom((Transform)c); }
            else if (n is Behaviour b) b._enabled = ((Behaviour)c)._enabled;
        }
        foreach (Transform c in _transform._children)
        {
            Transform t = c._go.EngineCopyTree(map)._transform;
            t._parent = g._transform;
            g._transform._children.Add(t);
        }
        return g;
    }
    #endregion

    #region Components
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        if (typeof(Transform).IsAssignableFrom(type) || (type == typeof(Rigidbody) && GetComponent(type) is not null))
        {
            Debug.LogError("Can't add component '" + type.Name + "' to " + _name + " because such a component is already added to the game object!");
            return null;
        }
        foreach (Type r in EngineType.Of(type).Required)
            if (GetComponent(r) is null && !r.IsAbstract) AddComponent(r);
        var c = (Component)Activator.CreateInstance(type, true);
        c._go = this;
        _components.Add(c);
        c.EngineSync();
        return c;
    }

    public T GetComponent<T>()
    {
        foreach (Component c in _components)
            if (c is T t) return t;
        return default;
    }

    public Component GetComponent(Type type)
    {
        foreach (Component c in _components)
            if (type.IsInstanceOfType(c)) return c;
        return null;
    }

    public T[] GetComponents<T>()
    {
        var l = new List<T>();
        foreach (Component c in _components)
            if (c is T t) l.Add(t);
        return l.ToArray();
    }
    public Component[] GetComponents(Type type) => _components.FindAll(type.IsInstanceOfType).ToArray();

    public T GetComponentInChildren<T>(bool includeInactive = false)
    {
        if (!includeInactive && !_activeInHierarchy) return default;
        T r = GetComponent<T>();
        if (r is not null) return r;
        foreach (Transform c in _transform._children)
            if ((r = c._go.GetComponentInChildren<T>(includeInactive)) is not null) return r;
        return default;
    }

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var l = new List<T>();
        InChildren(l, includeInactive);
        return l.ToArray();
    }

    void InChildren<T>(List<T> l, bool includeInactive)
    {
        if (!includeInactive && !_activeInHierarchy) return;
        foreach (Component c in _components)
            if (c is T t) l.Add(t);
        foreach (Transform c in _transform._children) c._go.InChildren(l, includeInactive);
    }

    public T GetComponentInParent<T>()
    {
        for (Transform t = _transform; t is not null; t = t._parent)
            if (t._go._activeInHierarchy && t._go.GetComponent<T>() is T r) return r;
        return default;
    }
    #endregion

    #region Messages
    // Calls the method on every MonoBehaviour of this object (disabled ones too, as Unity).
    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
    {
        bool found = false;
        if (_activeInHierarchy)
            for (int i = 0; i < _components.Count; i++)
                if (_components[i] is MonoBehaviour m && !m._destroyed && m.Info.Method(methodName, 1) is var mi && mi != null)
                {
                    found = true;
                    EngineType.Call(m, mi, value);
                }
        if (!found && options == SendMessageOptions.RequireReceiver)
            Debug.LogError("SendMessage " + methodName + " has no receiver!");
    }
    #endregion

    #region Find
    // Active scene objects only; "a/b" matches b under a parent named a ("/a" = a root).
    public static GameObject Find(string name)
    {
        string[] path = name.Split('/');
        string last = path[path.Length - 1];
        foreach (GameObject g in EngineHost._objects)
            if (!g._destroyed && g._activeInHierarchy && g._name == last && PathMatches(g, path)) return g;
        return null;
    }

    static bool PathMatches(GameObject g, string[] path)
    {
        Transform t = g._transform;
        for (int i = path.Length - 2; i >= 0; i--)
        {
            if (path[i].Length == 0) return i == 0 && t._parent is null;
            t = t._parent;
            if (t is null || t._go._name != path[i]) return false;
        }
        return true;
    }

    public static GameObject[] FindGameObjectsWithTag(string tag) =>
        EngineHost._objects.FindAll(g => !g._destroyed && g._activeInHierarchy && g._tag == tag).ToArray();
    #endregion
}
