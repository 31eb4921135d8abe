// Stand-in for Unity's runtime services: Time, Input (fed by the host), Screen, Application, PlayerPrefs, JsonUtility, Debug, Resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine;

public static class Time
{
    internal static double _time, _unscaled, _fixedAcc;
    internal static int _frameCount;
    internal static bool _inFixed;

    public static float timeScale { get; set; } = 1f;
    public static float fixedDeltaTime { get; set; } = 0.02f;
    public static float deltaTime => _inFixed ? fixedDeltaTime : EngineHost.FrameStep * timeScale;
    /// <summary>
    /// Returns plain deltaTime, unlike Unity, which smooths it over recent frames.
    /// </summary>
    public static float smoothDeltaTime => deltaTime;
    public static float unscaledDeltaTime => EngineHost.FrameStep;
    public static float time => (float)_time;
    public static float unscaledTime => (float)_unscaled;
    /// <summary>
    /// Reads the same frame-stepped clock as unscaledTime in this stub, while Unity reads real
    /// elapsed time from the system clock.
    /// </summary>
    public static float realtimeSinceStartup => (float)_unscaled;

    internal static void EngineReset()
    {
        _time = _unscaled = _fixedAcc = 0;
        _frameCount = 0;
        _inFixed = false;
        timeScale = 1f;
        fixedDeltaTime = 0.02f;
    }
}

// Pressed/released edges last one frame; the host sets the state between frames.
public static class Input
{
    static readonly bool[] _mouse = new bool[3], _mouseDown = new bool[3], _mouseUp = new bool[3];
    static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
    static readonly HashSet<string> _buttons = new HashSet<string>(), _down = new HashSet<string>();

    public static Vector3 mousePosition { get; set; }
    public static bool GetMouseButtonDown(int button) => _mouseDown[button];
    public static bool GetMouseButtonUp(int button) => _mouseUp[button];
    /// <summary>
    /// An axis or button the host never set gives 0 or false in this stub, and the axis value comes
    /// back unsmoothed; Unity throws an ArgumentException for a name not set up in its Input
    /// Manager and smooths GetAxis.
    /// </summary>
    public static float GetAxis(string axisName) => _axes.TryGetValue(axisName, out float v) ? v : 0f;
    public static bool GetButton(string buttonName) => _buttons.Contains(buttonName);
    public static bool GetButtonDown(string buttonName) => _down.Contains(buttonName);

    public static void SetMouseButton(int button, bool down)
    {
        if (_mouse[button] == down) return;
        _mouse[button] = down;
        (down ? _mouseDown : _mouseUp)[button] = true;
    }

    public static void SetAxis(string name, float value) => _axes[name] = value;

    public static void SetButton(string name, bool down)
    {
        if (!down) _buttons.Remove(name);
        else if (_buttons.Add(name)) _down.Add(name);
    }

    internal static void EngineEndFrame()
    {
        Array.Clear(_mouseDown);
        Array.Clear(_mouseUp);
        _down.Clear();
    }

    internal static void EngineReset()
    {
        EngineEndFrame();
        Array.Clear(_mouse);
        _axes.Clear();
        _buttons.Clear();
        mousePosition = Vector3.zero;
    }
}

public struct Resolution
{
    public int width, height;
}

public static class Screen
{
    public static int width { get; private set; } = 1280;
    public static int height { get; private set; } = 720;
    public static Resolution currentResolution => new Resolution { width = width, height = height };
    public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
}

public static class Application
{
    public static int targetFrameRate { get; set; } = -1;

    // Env UNITY_DATA_PATH, default ./UserData; created on demand as Unity guarantees it exists.
    public static string persistentDataPath
    {
        get
        {
            string p = Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_DATA_PATH") ?? "UserData");
            Directory.CreateDirectory(p);
            return p;
        }
    }

    public static void Quit()
    {
        EngineHost.QuitRequested = true;
        EngineHost.Broadcast("OnApplicationQuit");
    }
}

// Written through to PlayerPrefs.json in persistentDataPath on every change.
public static class PlayerPrefs
{
    static Dictionary<string, string> _store;
    static string _file;

    static Dictionary<string, string> S
    {
        get
        {
            string f = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (f != _file)
            {
                _file = f;
                _store = File.Exists(f) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(f)) : new Dictionary<string, string>();
            }
            return _store;
        }
    }

    public static string GetString(string key, string defaultValue = "") => S.TryGetValue(key, out string v) ? v : defaultValue;
    public static void SetString(string key, string value) { S[key] = value; Save(); }
    public static bool HasKey(string key) => S.ContainsKey(key);
    public static void Save() => File.WriteAllText(_file, JsonSerializer.Serialize(S));
}

// Unity's JsonUtility: the public fields of a [Serializable] class, no properties; handed on to System.Text.Json.
public static class JsonUtility
{
    static readonly JsonSerializerOptions _json = new JsonSerializerOptions
    {
        IncludeFields = true,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
    };

    /// <summary>
    /// Only public fields survive, since IncludeFields does not reach private ones; Unity's
    /// JsonUtility also writes private fields marked [SerializeField].
    /// </summary>
    static void FieldsOnly(JsonTypeInfo type)
    {
        for (int i = type.Properties.Count - 1; i >= 0; i--)
            if (!(type.Properties[i].AttributeProvider is FieldInfo)) type.Properties.RemoveAt(i);
    }

    public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), _json);
    public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, _json);
}

public static class Debug
{
    static string Text(object message) => message == null ? "Null" : message.ToString();
    public static void Log(object message, Object context = null) => Console.WriteLine(Text(message));
    public static void LogWarning(object message, Object context = null) => Console.WriteLine("Warning: " + Text(message));
    public static void LogError(object message, Object context = null) => Console.WriteLine("Error: " + Text(message));
    public static void LogException(Exception exception, Object context = null) => Console.WriteLine("Error: " + exception);
    public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0f, bool depthTest = true) { }
}

// Serves what the host registered under each path (case-insensitive, no extension).
public static class Resources
{
    static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

    public static void Register(string path, Object asset) => _assets[path] = asset;
    public static Object Load(string path) => path != null && _assets.TryGetValue(path, out Object o) ? o : null;
    public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

    public static Object Load(string path, Type systemTypeInstance)
    {
        Object o = Load(path);
        if (o is GameObject g && typeof(Component).IsAssignableFrom(systemTypeInstance)) return g.GetComponent(systemTypeInstance);
        return systemTypeInstance.IsInstanceOfType(o) ? o : null;
    }

    public static void UnloadAsset(Object assetToUnload) { }
    /// <summary>
    /// The operation comes back already done, whereas Unity's UnloadUnusedAssets completes over
    /// later frames.
    /// </summary>
    public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { _done = true, _progress = 1f };
}
