// Stand-in for Unity's UnityEngine.Object and ScriptableObject: null rules, Instantiate (serialized deep copy), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public class Object
{
    static int _nextId;
    readonly int _id = ++_nextId;
    internal string _name = "";
    internal bool _destroyed, _dying;

    public string name
    {
        get => this is Component c && c._go is not null ? c._go._name : _name;
        set { if (this is Component c && c._go is not null) c._go._name = value; else _name = value; }
    }

    public int GetInstanceID() => _id;
    public override int GetHashCode() => _id;
    public override bool Equals(object other) => (other == null || other is Object) && this == other as Object;
    public override string ToString() => _destroyed ? "null" : name + " (" + GetType().FullName + ")";

    // Unity's rule: a destroyed object equals null; two live objects are equal only when they are the same.
    public static bool operator ==(Object a, Object b)
    {
        if (ReferenceEquals(a, b)) return true;
        if (a is null) return b._destroyed;
        if (b is null) return a._destroyed;
        return false;
    }
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object o) => o is not null && !o._destroyed;

    #region Instantiate
    public static Object Instantiate(Object original) => Clone(original, null, true, false, default, default);
    public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, false, default, default);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, true, position, rotation);
    public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, true, position, rotation);
    public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

    static Object Clone(Object original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
    {
        if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
        GameObject go = original as GameObject ?? (original as Component)?._go;
        if (go is null)
        {
            Object o = original.EngineClone();
            o._name = original.name + "(Clone)";
            return o;
        }
        // All copies exist and hold their fields before the first Awake runs.
        var map = new Dictionary<Object, Object>();
        GameObject copy = go.EngineCopyTree(map);
        copy._name = go._name + "(Clone)";
        foreach (var pair in map)
            if (pair.Key is Component c && c is not Transform)
                Cloner.CopyFields(c, pair.Value, map, 0);
        Transform t = copy._transform, ot = go._transform;
        if (parent is not null) { t._parent = parent; parent._children.Add(t); }
        if (setPose || worldStays) { t.position = setPose ? pos : ot.position; t.rotation = setPose ? rot : ot.rotation; }
        copy.EngineSetScene(parent is not null ? parent._go._scene : EngineHost.NewObjectScene);
        copy.RefreshActive();
        return map[original];
    }

    // Assets that are not GameObjects: a new instance with the serialized fields copied.
    internal virtual Object EngineClone()
    {
        Object c = (Object)Cloner.New(GetType());
        Cloner.CopyFields(this, c, new Dictionary<Object, Object> { { this, c } }, 0);
        return c;
    }
    #endregion

    #region Destroy
    public static void Destroy(Object obj) => Destroy(obj, 0f);
    public static void Destroy(Object obj, float t) { if (obj) EngineHost.QueueDestroy(obj, t); }
    /// <summary>
    /// allowDestroyingAssets is ignored here, so an asset is destroyed at once. Unity instead
    /// refuses to destroy an asset unless that flag is true, and logs an error.
    /// </summary>
    public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) => DestroyNow(obj);

    internal static void DestroyNow(Object o)
    {
        if (!o || o._dying) return;
        if (o is GameObject g) g.EngineDestroy();
        else if (o is Transform) Debug.LogError("Can't destroy Transform component of '" + o.name + "'. Destroy the game object instead.");
        else if (o is Component c) c.EngineDestroy(true);
        else o._destroyed = true;
    }

    // Moves a root object (and its children) to the scene that survives LoadScene.
    public static void DontDestroyOnLoad(Object target)
    {
        GameObject g = target as GameObject ?? (target as Component)?._go;
        if (g is null || g._scene == null) return;
        if (g._transform._parent is not null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
        g.EngineSetScene(SceneManager._kept);
    }
    #endregion

    #region Find
    public static T FindObjectOfType<T>() where T : Object => FindObjectOfType(typeof(T)) as T;
    public static Object FindObjectOfType(Type type) { var l = Find(type, true); return l.Count > 0 ? l[0] : null; }
    public static T[] FindObjectsOfType<T>() where T : Object
    {
        var l = Find(typeof(T), false);
        var r = new T[l.Count];
        for (int i = 0; i < r.Length; i++) r[i] = (T)l[i];
        return r;
    }

    // Components (or GameObjects) of active scene objects; assets are never found.
    static List<Object> Find(Type type, bool first)
    {
        var r = new List<Object>();
        bool wantGo = type.IsAssignableFrom(typeof(GameObject));
        var all = EngineHost._objects;
        for (int i = 0; i < all.Count; i++)
        {
            GameObject g = all[i];
            if (g._destroyed || !g._activeInHierarchy) continue;
            if (wantGo) r.Add(g);
            foreach (Component c in g._components)
                if (!c._destroyed && type.IsInstanceOfType(c)) r.Add(c);
            if (first && r.Count > 0) break;
        }
        return r;
    }
    #endregion
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    public static ScriptableObject CreateInstance(Type type)
    {
        var s = (ScriptableObject)Cloner.New(type);
        s.Init();
        return s;
    }

    internal override Object EngineClone()
    {
        var c = (ScriptableObject)base.EngineClone();
        c.Init();
        return c;
    }

    void Init()
    {
        EngineType info = EngineType.Of(GetType());
        EngineType.Call(this, info.Awake);
        EngineType.Call(this, info.OnEnable);
    }
}

// Unity's serialization rules for Instantiate: public or [SerializeField] instance fields, deep for
// [Serializable] classes, arrays and List<T>; Object references inside the copy are re-pointed.
static class Cloner
{
    static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

    internal static object New(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
        ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

    static FieldInfo[] Fields(Type type)
    {
        if (_fields.TryGetValue(type, out var r)) return r;
        var l = new List<FieldInfo>();
        for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
            && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || EngineProperty(t, f)))
                    l.Add(f);
        return _fields[type] = l.ToArray();
    }

    // An engine type's public auto-property stands for one of Unity's serialized native properties.
    static bool EngineProperty(Type t, FieldInfo f)
    {
        if (t.Assembly != typeof(Object).Assembly || !f.Name.EndsWith(">k__BackingField")) return false;
        PropertyInfo p = t.GetProperty(f.Name.Substring(1, f.Name.IndexOf('>') - 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
        return p?.SetMethod != null && p.SetMethod.IsPublic;
    }

    internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
    {
        foreach (FieldInfo f in Fields(src.GetType()))
        {
            object v = Value(f.GetValue(src), map, depth, out bool ok);
            if (ok) f.SetValue(dst, v);
        }
    }

    static object Value(object v, Dictionary<Object, Object> map, int depth, out bool ok)
    {
        ok = true;
        if (v == null) return null;
        if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
        Type t = v.GetType();
        if (t.IsValueType || v is string) return v;
        if (depth < 10)
        {
            // Arrays and lists are copied nested to any depth under 10, including arrays of arrays
            // and lists of lists. Unity's serializer stores no such nested containers, so Unity
            // would leave them out of the copy.
            if (v is Array a)
            {
                Type e = t.GetElementType();
                if (e.IsValueType || e == typeof(string)) return a.Clone();
                Array n = Array.CreateInstance(e, a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Value(a.GetValue(i), map, depth + 1, out _), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) n.Add(Value(e, map, depth + 1, out _));
                return n;
            }
            // A [Serializable] value is rebuilt here as its runtime type, and a null field stays
            // null. Unity's serializer, without SerializeReference, stores such a value by the
            // field's declared type and fills a null field with a new instance.
            if (t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t))
            {
                object n = New(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
        }
        ok = false;
        return null;
    }
}
