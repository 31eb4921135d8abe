// Stand-in for Unity's SceneManagement: scenes built by host-registered builders, single/additive/async loads.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public enum LoadSceneMode { Single, Additive }

internal sealed class SceneState
{
    internal readonly string name;
    internal bool loaded = true, building;
    internal SceneState(string name) { this.name = name; }
}

public struct Scene
{
    internal readonly SceneState _s;
    internal Scene(SceneState s) { _s = s; }

    public string name => _s?.name;
    public bool isLoaded => _s != null && _s.loaded;

    public GameObject[] GetRootGameObjects()
    {
        SceneState s = _s;
        return EngineHost._objects.FindAll(g => !g._destroyed && g._scene == s && g._transform._parent is null).ToArray();
    }
}

public static class SceneManager
{
    static readonly Dictionary<string, Action> _builders = new Dictionary<string, Action>();
    static readonly List<SceneState> _loaded = new List<SceneState>();
    static readonly List<AsyncOperation> _loads = new List<AsyncOperation>();
    internal static SceneState _active, _building;
    internal static readonly SceneState _kept = new SceneState("DontDestroyOnLoad");

    static SceneManager() { EngineReset(); }

    // The builder makes the scene's objects; their Awake/OnEnable run after it returns.
    public static void Register(string name, Action build) => _builders[name] = build;

    public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
    {
        AsyncOperation op = LoadSceneAsync(sceneName, mode);
        if (op != null) op._progress = 0.9f;
    }

    // Progress 0.3, 0.6, 0.9 over the next frames, then the load (when allowed) and isDone.
    public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
    {
        if (!_builders.ContainsKey(sceneName))
        {
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
            return null;
        }
        var op = new AsyncOperation { _scene = sceneName, _mode = mode };
        _loads.Add(op);
        return op;
    }

    public static Scene GetActiveScene() => new Scene(_active);
    public static Scene GetSceneByName(string name) => new Scene(_loaded.FindLast(s => s.name == name));

    public static bool SetActiveScene(Scene scene)
    {
        if (!scene.isLoaded || scene._s == _kept) { Debug.LogError("SetActiveScene failed: the scene is not loaded."); return false; }
        _active = scene._s;
        return true;
    }

    // End of frame: advances the pending loads in call order.
    internal static void EngineApply()
    {
        for (int i = 0; i < _loads.Count; i++)
        {
            AsyncOperation op = _loads[i];
            if (op._progress < 0.89f) op._progress = Math.Min(0.9f, op._progress + 0.3f);
            else if (op.allowSceneActivation)
            {
                _loads.RemoveAt(i--);
                Load(op._scene, op._mode);
                op._progress = 1f;
                op._done = true;
            }
        }
    }

    static void Load(string name, LoadSceneMode mode)
    {
        if (mode == LoadSceneMode.Single)
        {
            foreach (GameObject g in EngineHost._objects.ToArray())
                if (!g._destroyed && g._scene != _kept && g._transform._parent is null) Object.DestroyNow(g);
            foreach (SceneState old in _loaded) old.loaded = false;
            _loaded.Clear();
        }
        var s = new SceneState(name) { building = true };
        _loaded.Add(s);
        if (mode == LoadSceneMode.Single) _active = s;
        SceneState outer = _building;
        _building = s;
        try { _builders[name](); }
        catch (Exception e) { Debug.LogException(e); }
        _building = outer;
        s.building = false;
        foreach (GameObject g in new Scene(s).GetRootGameObjects()) g.RefreshActive();
    }

    internal static void EngineReset()
    {
        _loaded.Clear();
        _loads.Clear();
        _building = null;
        _active = new SceneState("");
        _loaded.Add(_active);
    }
}
