// Test host: each test gets a fresh engine world and save folder, the example's scenes, and plays the
// user's part through the example's script player. The game's log is kept for the assertions.
using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
    private readonly TextWriter _console = Console.Out;
    protected readonly StringWriter Log = new StringWriter();

    protected GameTest(bool openMenu = true)
    {
        Directory.CreateDirectory(_dir);
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", _dir);
        Environment.SetEnvironmentVariable("PLAYFAB_STORE", Path.Combine(_dir, "store.json"));
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "localhost:1");
        Console.SetOut(Log);
        Game.Register();
        EngineHost.Reset();
        EngineHost.QuitRequested = false;
        GameDatabase.Match = new GameDatabase.MatchSetup();
        if (openMenu)
        {
            SceneManager.LoadScene(Game.FirstScene);
            EngineHost.Run(0.5f);
        }
    }

    /// <summary>
    /// Plays script lines (the example's commands) while the player loop runs.
    /// </summary>
    protected void Play(params string[] lines)
    {
        var player = new ScriptPlayer(lines);
        while (!player.Done && !EngineHost.QuitRequested)
        {
            player.Step();
            EngineHost.Frame();
        }
    }

    protected static T Find<T>(string name) where T : Component
    {
        Transform t = UnityEngine.Object.FindObjectsOfType<Transform>().FirstOrDefault(x => x.name == name);
        return t ? t.GetComponent<T>() : null;
    }

    protected static bool Shown(string name)
    {
        return Find<Transform>(name) != null;
    }

    protected static string Text(string name)
    {
        return Find<Text>(name).text;
    }

    protected static bool Until(Func<bool> done, float seconds = 60)
    {
        return EngineHost.RunUntil(done, seconds);
    }

    protected static SaveManager.SaveData Data { get { return SaveManager.Instance.Data; } }

    public virtual void Dispose()
    {
        EngineHost.Reset();
        Console.SetOut(_console);
        try { Directory.Delete(_dir, true); } catch (IOException) { }
    }
}
