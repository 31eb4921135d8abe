// Stand-in for Unity's player loop and its host: frame order, coroutines and yield instructions, deferred destroys.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public static class EngineHost
{
    public static float FrameStep = 1f / 30f;
    public static bool Realtime = Environment.GetEnvironmentVariable("UNITY_REALTIME") == "1";
    public static bool QuitRequested;
    public static event Action BeforeFrame;

    static readonly ConcurrentQueue<Action> _posted = new ConcurrentQueue<Action>();
    internal static readonly List<GameObject> _objects = new List<GameObject>();        // scene objects (not assets)
    internal static readonly List<Component> _registered = new List<Component>();      // components that came into play
    static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();        // ...with Update/FixedUpdate/LateUpdate
    static readonly List<Component> _hooked = new List<Component>();                    // ...overriding an Engine* hook
    internal static readonly List<MonoBehaviour> _pendingStart = new List<MonoBehaviour>();
    internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
    static readonly List<(Object obj, double at)> _destroys = new List<(Object, double)>();
    static readonly List<Object> _due = new List<Object>();
    internal static bool _dirty;
    internal static int _eofTick;
    static int _assetScope;
    static readonly Stopwatch _wall = Stopwatch.StartNew();
    static double _wallBase;
    static bool _paced;

    public static void Post(Action a) => _posted.Enqueue(a);

    // Objects made inside are assets/prefabs: in no scene, no messages, not found by Find*.
    public static IDisposable AssetScope() { _assetScope++; return new Scope(); }
    sealed class Scope : IDisposable { bool _done; public void Dispose() { if (!_done) { _done = true; _assetScope--; } } }
    internal static SceneState NewObjectScene => _assetScope > 0 ? null : SceneManager._building ?? SceneManager._active;

    internal static void Register(Component c)
    {
        _registered.Add(c);
        if (EngineType.Of(c.GetType()).Hooks) _hooked.Add(c);
        if (c is MonoBehaviour m)
        {
            m.Bind();
            if (m._update != null || m._fixedUpdate != null || m._lateUpdate != null) _behaviours.Add(m);
        }
    }

    internal static List<T> Live<T>() where T : Component
    {
        var l = new List<T>();
        foreach (Component c in _registered)
            if (c._enabledCalled && c is T t) l.Add(t);
        return l;
    }

    internal static void QueueDestroy(Object o, float t) => _destroys.Add((o, Time._time + t));

    // Calls that message on every MonoBehaviour of the active scene objects.
    public static void Broadcast(string method, params object[] args)
    {
        for (int i = 0, n = _registered.Count; i < n; i++)
            if (_registered[i] is MonoBehaviour m && !m._destroyed && m._go._activeInHierarchy && m.Info.Method(method, args.Length) is var mi && mi != null)
                EngineType.Call(m, mi, args);
    }

    #region Loop
    public static void Run(float seconds)
    {
        double end = Time._unscaled + seconds - 1e-6;
        while (Time._unscaled < end && !QuitRequested) Frame();
    }

    public static bool RunUntil(Func<bool> done, float maxSeconds)
    {
        double end = Time._unscaled + maxSeconds - 1e-6;
        while (!done())
        {
            if (Time._unscaled >= end || QuitRequested) return false;
            Frame();
        }
        return true;
    }

    static void Safe(Action a)
    {
        try { a(); } catch (Exception e) { Debug.LogException(e); }
    }

    public static void Frame()
    {
        if (BeforeFrame != null) Safe(BeforeFrame);
        while (_posted.TryDequeue(out Action a)) Safe(a);
        RunStarts();
        Time._fixedAcc += FrameStep * Time.timeScale;
        while (Time.timeScale > 0 && Time._fixedAcc >= Time.fixedDeltaTime - 1e-6)
        {
            Time._fixedAcc -= Time.fixedDeltaTime;
            Time._inFixed = true;
            Messages(2);
            Hooks(2);
            Safe(Physics.EngineStep);
            Time._inFixed = false;
        }
        RunStarts();
        Messages(0);
        Coroutines(false);
        Hooks(0);
        Messages(1);
        Hooks(1);
        Coroutines(true);
        Destroys();
        SceneManager.EngineApply();
        if (_dirty)
        {
            _dirty = false;
            _objects.RemoveAll(o => o._destroyed);
            _registered.RemoveAll(o => o._destroyed);
            _behaviours.RemoveAll(o => o._destroyed);
            _hooked.RemoveAll(o => o._destroyed);
        }
        _coroutines.RemoveAll(Coroutine.IsDone);
        Time._frameCount++;
        Time._unscaled += FrameStep;
        Time._time += FrameStep * Time.timeScale;
        Input.EngineEndFrame();
        if (Realtime)
        {
            // Frames keep the wall clock's pace; pacing (re)starts from here when it was off or far from it.
            double ahead = Time._unscaled - _wallBase - _wall.Elapsed.TotalSeconds;
            if (!_paced || Math.Abs(ahead) > 0.5) { _wall.Restart(); _wallBase = Time._unscaled; }
            else if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
        _paced = Realtime;
    }

    static void RunStarts()
    {
        for (int i = 0; i < _pendingStart.Count; i++)
        {
            MonoBehaviour m = _pendingStart[i];
            if (m._started || !m._enabledCalled) continue;
            m._started = true;
            m.EngineStart();
        }
        _pendingStart.Clear();
    }

    // kind 0 = Update, 1 = LateUpdate, 2 = FixedUpdate
    static void Messages(int kind)
    {
        for (int i = 0, n = _behaviours.Count; i < n; i++)
        {
            MonoBehaviour m = _behaviours[i];
            if (!m._started || !m._enabledCalled) continue;
            Action a = kind == 0 ? m._update : kind == 1 ? m._lateUpdate : m._fixedUpdate;
            if (a == null) continue;
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    static void Hooks(int kind)
    {
        for (int i = 0, n = _hooked.Count; i < n; i++)
        {
            Component c = _hooked[i];
            if (!c._enabledCalled) continue;
            try
            {
                if (kind == 0) c.EngineUpdate();
                else if (kind == 1) c.EngineLateUpdate();
                else c.EngineFixedUpdate();
            }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    static void Coroutines(bool endOfFrame)
    {
        if (endOfFrame) _eofTick++;
        for (int i = 0, n = _coroutines.Count; i < n; i++)
            if (_coroutines[i].Ready(endOfFrame)) _coroutines[i].Step();
    }

    static void Destroys()
    {
        for (int guard = 0; guard < 8 && _destroys.Count > 0; guard++)
        {
            _due.Clear();
            for (int i = 0; i < _destroys.Count; i++)
                if (_destroys[i].at <= Time._time + 1e-6) { _due.Add(_destroys[i].obj); _destroys.RemoveAt(i--); }
            if (_due.Count == 0) break;
            foreach (Object o in _due) Object.DestroyNow(o);
        }
    }
    #endregion

    // Back to a fresh start for tests: every scene object destroyed (kept ones too), loop state, Time and Input reset.
    public static void Reset()
    {
        foreach (GameObject g in _objects.ToArray())
            if (!g._destroyed && g._transform._parent is null) Object.DestroyNow(g);
        foreach (Coroutine c in _coroutines) c.Stop();
        _objects.Clear(); _registered.Clear(); _behaviours.Clear(); _hooked.Clear(); _pendingStart.Clear();
        _coroutines.Clear(); _destroys.Clear();
        while (_posted.TryDequeue(out _)) { }
        _dirty = false;
        QuitRequested = false;
        SceneManager.EngineReset();
        Time.EngineReset();
        Input.EngineReset();
        Screen.SetResolution(1280, 720, true);
        Application.targetFrameRate = -1;
        _paced = false;
    }
}

public class YieldInstruction { }
public sealed class WaitForEndOfFrame : YieldInstruction { }
public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float _seconds;
    public WaitForSeconds(float seconds) { _seconds = seconds; }
}

public class AsyncOperation : YieldInstruction
{
    internal float _progress;
    internal bool _done;
    internal string _scene;
    internal LoadSceneMode _mode;
    public bool isDone => _done;
    public float progress => _progress;
    public bool allowSceneActivation { get; set; } = true;
}

public sealed class Coroutine : YieldInstruction
{
    enum Wait { Frame, Seconds, EndOfFrame, Routine, Operation }
    internal static readonly Predicate<Coroutine> IsDone = c => c._done;
    readonly MonoBehaviour _owner;
    internal readonly IEnumerator _routine;
    internal bool _done;
    Wait _wait;
    int _frame, _tick;
    double _until;
    AsyncOperation _op;
    Coroutine _parent; // waits for this one

    internal Coroutine(MonoBehaviour owner, IEnumerator routine) { _owner = owner; _routine = routine; }

    internal bool Ready(bool endOfFrame)
    {
        if (_done) return false;
        if (_wait == Wait.EndOfFrame) return endOfFrame && _tick < EngineHost._eofTick;
        if (endOfFrame) return false;
        switch (_wait)
        {
            case Wait.Frame: return Time._frameCount > _frame;
            case Wait.Seconds: return Time._frameCount > _frame && Time._time + 1e-5 >= _until;
            case Wait.Operation: return _op.isDone;
            default: return false; // resumed by the routine it waits for
        }
    }

    internal void Step()
    {
        object y;
        try
        {
            if (!_routine.MoveNext()) { Finish(); return; }
            y = _routine.Current;
        }
        catch (Exception e) { Debug.LogException(e); Finish(); return; }
        if (_done) return; // stopped from inside
        _frame = Time._frameCount;
        _tick = EngineHost._eofTick;
        _wait = Wait.Frame;
        // Only these yielded types get their own wait. Any other value, null included, resumes on
        // the next frame's Update pass, so nothing here waits for the fixed step the way Unity's
        // WaitForFixedUpdate does.
        switch (y)
        {
            case WaitForSeconds w: _wait = Wait.Seconds; _until = Time._time + w._seconds; break;
            case WaitForEndOfFrame _: _wait = Wait.EndOfFrame; break;
            case AsyncOperation op: _wait = Wait.Operation; _op = op; break;
            case Coroutine c: WaitFor(c); break;
            case IEnumerator e: WaitFor(_owner.StartCoroutine(e)); break;
        }
    }

    void WaitFor(Coroutine c)
    {
        if (c is null || c._done) return;
        _wait = Wait.Routine;
        c._parent = this;
    }

    void Finish()
    {
        _done = true;
        Coroutine p = _parent;
        _parent = null;
        if (p is not null && !p._done) p.Step();
    }

    // A stopped routine lets the one waiting for it go on next frame.
    internal void Stop()
    {
        _done = true;
        if (_parent is not null) { _parent._wait = Wait.Frame; _parent = null; }
    }
}
