// The host's part: registers the scenes and assets that the Unity editor would hold, loads the
// first scene and runs the player loop while an input script plays the user's part.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- SCRIPT");
                return 2;
            }

            Game.Register();
            SceneManager.LoadScene(Game.FirstScene);

            var player = new ScriptPlayer(File.ReadAllLines(args[0]));
            while (!player.Done && !EngineHost.QuitRequested)
            {
                player.Step();
                EngineHost.Frame();
            }
            return 0;
        }
    }
}
