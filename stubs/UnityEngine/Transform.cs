// Stand-in for Unity's Transform and RectTransform: local values stored, world values through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine;

public class Transform : Component, IEnumerable
{
    internal Vector3 _localPosition, _localScale = Vector3.one;
    internal Quaternion _localRotation = Quaternion.identity;
    internal Transform _parent;
    internal readonly List<Transform> _children = new List<Transform>();

    internal virtual void EngineCopyFrom(Transform t)
    {
        _localPosition = t._localPosition;
        _localRotation = t._localRotation;
        _localScale = t._localScale;
    }

    // World position, rotation and scale in one walk up the chain.
    void World(out Vector3 p, out Quaternion r, out Vector3 s)
    {
        if (_parent is null) { p = _localPosition; r = _localRotation; s = _localScale; return; }
        _parent.World(out Vector3 pp, out Quaternion pr, out Vector3 ps);
        p = pp + pr * Vector3.Scale(ps, _localPosition);
        r = pr * _localRotation;
        s = Vector3.Scale(ps, _localScale);
    }

    #region Position, rotation, scale
    public Vector3 localPosition { get => _localPosition; set => _localPosition = value; }
    public Quaternion localRotation { get => _localRotation; set => _localRotation = value.normalized; }
    public Vector3 localScale { get => _localScale; set => _localScale = value; }
    public Vector3 localEulerAngles { get => _localRotation.eulerAngles; set => _localRotation = Quaternion.Euler(value); }

    public Vector3 position
    {
        get { World(out Vector3 p, out _, out _); return p; }
        set => _localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
    }
    public Quaternion rotation
    {
        get => _parent is null ? _localRotation : _parent.rotation * _localRotation;
        set => _localRotation = (_parent is null ? value : Quaternion.Inverse(_parent.rotation) * value).normalized;
    }
    public Vector3 lossyScale => _parent is null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 right => rotation * Vector3.right;
    public Vector3 up => rotation * Vector3.up;

    public Vector3 TransformPoint(Vector3 p)
    {
        World(out Vector3 wp, out Quaternion wr, out Vector3 ws);
        return wp + wr * Vector3.Scale(ws, p);
    }

    public Vector3 InverseTransformPoint(Vector3 p)
    {
        World(out Vector3 wp, out Quaternion wr, out Vector3 ws);
        Vector3 l = Quaternion.Inverse(wr) * (p - wp);
        return new Vector3(Div(l.x, ws.x), Div(l.y, ws.y), Div(l.z, ws.z));
    }

    static float Div(float a, float b) => b == 0 ? 0 : a / b;
    public Vector3 TransformDirection(Vector3 d) => rotation * d;

    public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
        position += relativeTo == Space.World ? translation : TransformDirection(translation);

    public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
    {
        if (relativeTo == Space.Self) localRotation = _localRotation * Quaternion.Euler(eulers);
        else rotation = Quaternion.Euler(eulers) * rotation;
    }

    public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
    public void LookAt(Vector3 worldPosition, Vector3 worldUp)
    {
        Vector3 d = worldPosition - position;
        if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, worldUp);
    }
    #endregion

    #region Hierarchy
    public Transform parent { get => _parent; set => SetParent(value, true); }
    public Transform root { get { Transform t = this; while (t._parent is not null) t = t._parent; return t; } }
    public int childCount => _children.Count;
    public Transform GetChild(int index) => _children[index];

    public void SetParent(Transform p) => SetParent(p, true);

    public void SetParent(Transform p, bool worldPositionStays)
    {
        if (ReferenceEquals(p, _parent)) return;
        for (Transform a = p; a is not null; a = a._parent)
            if (a == this) { Debug.LogError("Can't set the parent of '" + name + "' to one of its children."); return; }
        Vector3 wp = position, ws = lossyScale;
        Quaternion wr = rotation;
        _parent?._children.Remove(this);
        _parent = p;
        p?._children.Add(this);
        if (worldPositionStays)
        {
            position = wp;
            rotation = wr;
            if (p is not null)
            {
                Vector3 ps = p.lossyScale;
                ws = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            _localScale = ws;
        }
        // A child lives in its parent's scene; a new root stays in its scene.
        if (p is not null && p._go._scene != _go._scene) _go.EngineSetScene(p._go._scene);
        _go.RefreshActive();
    }

    /// <summary>
    /// Iterates a copy of the children taken at the start, so a loop that reparents or destroys
    /// children still visits every child it began with; Unity's enumerator reads GetChild by index
    /// as it goes, so the same loop can skip children there.
    /// </summary>
    public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();
    #endregion
}

// UI rect: anchoredPosition is the local xy; rect is centred on the pivot.
public sealed class RectTransform : Transform
{
    Vector2 _sizeDelta = new Vector2(100, 100), _pivot = new Vector2(0.5f, 0.5f);

    public Vector2 anchoredPosition
    {
        get => new Vector2(_localPosition.x, _localPosition.y);
        set => _localPosition = new Vector3(value.x, value.y, _localPosition.z);
    }
    public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }
    /// <summary>
    /// No anchors are stored, so sizeDelta is always the whole rect size and the rect stays centred
    /// on the pivot; in Unity the rect's size is sizeDelta plus the span between the anchors, so
    /// the two agree only when the anchors meet.
    /// </summary>
    public Rect rect => new Rect(-_pivot.x * _sizeDelta.x, -_pivot.y * _sizeDelta.y, _sizeDelta.x, _sizeDelta.y);

    internal override void EngineCopyFrom(Transform t)
    {
        base.EngineCopyFrom(t);
        if (t is RectTransform r) { _sizeDelta = r._sizeDelta; _pivot = r._pivot; }
    }
}
