// Stand-in for Unity's Component, Behaviour and MonoBehaviour: lifecycle messages found by name, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine;

public class Component : Object
{
    internal GameObject _go;
    internal bool _awoken, _enabledCalled; // _enabledCalled: OnEnable ran and OnDisable did not (= live)

    public GameObject gameObject => _go;
    public Transform transform => _go._transform;
    public string tag { get => _go.tag; set => _go.tag = value; }
    public bool CompareTag(string tag) => _go.CompareTag(tag);

    public T GetComponent<T>() => _go.GetComponent<T>();
    public T[] GetComponents<T>() => _go.GetComponents<T>();
    public Component[] GetComponents(Type type) => _go.GetComponents(type);
    public T GetComponentInChildren<T>(bool includeInactive = false) => _go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _go.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInParent<T>() => _go.GetComponentInParent<T>();

    // Per-frame work of engine components, called on live ones by the player loop.
    internal virtual void EngineUpdate() { }
    internal virtual void EngineFixedUpdate() { }
    internal virtual void EngineLateUpdate() { }
    internal virtual bool EngineEnabled => true;

    // Brings the component to the state its object asks for: Awake once in play, then OnEnable/OnDisable.
    internal void EngineSync()
    {
        if (_destroyed || _dying || this is Transform) return;
        var m = this as MonoBehaviour;
        if (!_awoken && Playing)
        {
            _awoken = true;
            EngineHost.Register(this);
            if (m is not null) EngineType.Call(m, m.Info.Awake);
        }
        if (_awoken && !Playing) m?.StopAllCoroutines();
        bool live = Playing && EngineEnabled && !_destroyed;
        if (live == _enabledCalled) return;
        _enabledCalled = live;
        if (m is null) return;
        if (live && !m._started) EngineHost._pendingStart.Add(m);
        EngineType.Call(m, live ? m.Info.OnEnable : m.Info.OnDisable);
    }

    bool Playing => _go._activeInHierarchy && _go.InPlay;

    internal void EngineDestroy(bool detach)
    {
        if (_dying) return;
        _dying = true;
        var m = this as MonoBehaviour;
        if (_enabledCalled) { _enabledCalled = false; if (m is not null) EngineType.Call(m, m.Info.OnDisable); }
        if (m is not null && _awoken)
        {
            EngineType.Call(m, m.Info.OnDestroy);
            m.StopAllCoroutines();
        }
        _destroyed = true;
        if (detach) _go._components.Remove(this);
        EngineHost._dirty = true;
    }
}

public class Behaviour : Component
{
    internal bool _enabled = true;

    public bool enabled
    {
        get => _enabled;
        set { if (_enabled != value) { _enabled = value; EngineSync(); } }
    }
    internal override bool EngineEnabled => _enabled;
}

public class MonoBehaviour : Behaviour
{
    EngineType _info;
    internal bool _started;
    internal Action _update, _fixedUpdate, _lateUpdate;
    List<Coroutine> _routines;

    internal EngineType Info => _info ??= EngineType.Of(GetType());

    internal void Bind()
    {
        _update = Act(Info.Update);
        _fixedUpdate = Act(Info.FixedUpdate);
        _lateUpdate = Act(Info.LateUpdate);
    }

    Action Act(MethodInfo m) => m == null ? null
        : m.ReturnType == typeof(void) ? (Action)m.CreateDelegate(typeof(Action), this) : () => EngineType.Call(this, m);

    internal void EngineStart()
    {
        if (EngineType.Call(this, Info.Start) is IEnumerator e) StartCoroutine(e);
    }

    public static void print(object message) => Debug.Log(message);

    #region Coroutines
    // The first step runs at once; later steps in the player loop.
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (routine == null) throw new NullReferenceException("routine is null");
        if (_destroyed || !_go._activeInHierarchy || _go._scene == null)
        {
            Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
            return null;
        }
        var c = new Coroutine(this, routine);
        _routines ??= new List<Coroutine>();
        if (_routines.Count > 16) _routines.RemoveAll(Coroutine.IsDone);
        _routines.Add(c);
        EngineHost._coroutines.Add(c);
        c.Step();
        return c;
    }

    public void StopAllCoroutines()
    {
        if (_routines == null) return;
        foreach (Coroutine c in _routines.ToArray()) c.Stop();
        _routines.Clear();
    }
    #endregion

    #region Invoke
    // Nothing calls Invoke, so there is nothing to cancel.
    public void CancelInvoke() { }
    #endregion
}

// Per-type reflection cache: message methods (private ones and base types too), engine hooks, RequireComponent.
internal sealed class EngineType
{
    static readonly Dictionary<Type, EngineType> _all = new Dictionary<Type, EngineType>();
    readonly Type _type;
    readonly Dictionary<(string, int), MethodInfo> _methods = new Dictionary<(string, int), MethodInfo>();
    internal readonly MethodInfo Awake, Start, Update, FixedUpdate, LateUpdate, OnEnable, OnDisable, OnDestroy;
    internal readonly bool Hooks;
    internal readonly Type[] Required;

    EngineType(Type t)
    {
        _type = t;
        Awake = Method("Awake", 0); Start = Method("Start", 0); OnEnable = Method("OnEnable", 0); OnDisable = Method("OnDisable", 0);
        Update = Method("Update", 0); FixedUpdate = Method("FixedUpdate", 0); LateUpdate = Method("LateUpdate", 0); OnDestroy = Method("OnDestroy", 0);
        const BindingFlags nonPublic = BindingFlags.Instance | BindingFlags.NonPublic;
        Hooks = typeof(Component).IsAssignableFrom(t) && (t.GetMethod("EngineUpdate", nonPublic).DeclaringType != typeof(Component)
            || t.GetMethod("EngineFixedUpdate", nonPublic).DeclaringType != typeof(Component)
            || t.GetMethod("EngineLateUpdate", nonPublic).DeclaringType != typeof(Component));
        var req = new List<Type>();
        foreach (RequireComponent r in t.GetCustomAttributes<RequireComponent>(true))
            req.Add(r.m_Type0);
        Required = req.ToArray();
    }

    internal static EngineType Of(Type t)
    {
        if (!_all.TryGetValue(t, out EngineType e)) _all[t] = e = new EngineType(t);
        return e;
    }

    // The most derived method of that name taking argc parameters, else one taking none.
    internal MethodInfo Method(string name, int argc)
    {
        if (_methods.TryGetValue((name, argc), out MethodInfo m)) return m;
        MethodInfo none = null;
        for (Type t = _type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
            && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (mi.Name != name || mi.ContainsGenericParameters) continue;
                int n = mi.GetParameters().Length;
                if (n == argc) { m = mi; break; }
                if (n == 0) none ??= mi;
            }
        return _methods[(name, argc)] = m ?? none;
    }

    // Invokes a message; an exception is logged and the loop goes on, as in Unity.
    internal static object Call(object target, MethodInfo m, params object[] args)
    {
        if (m == null) return null;
        try { return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null); }
        catch (Exception e) { Debug.LogException(e); return null; }
    }
}
