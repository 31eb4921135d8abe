// Stand-in for Unity's Animator: bools and triggers held as state (no state machine).
using System.Collections.Generic;

namespace UnityEngine.Experimental.Director
{
    public enum DirectorUpdateMode { Manual }
}

namespace UnityEngine
{
    using UnityEngine.Experimental.Director;

    public class Animator : Behaviour
    {
        // Layer names of the controller, set by the host.
        public string[] layers = { "Base Layer" };
        public float speed = 1;
        readonly Dictionary<int, object> _params = new Dictionary<int, object>();

        // FNV-1a: stable across runs.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }
        public void SetBool(int id, bool v) => _params[id] = v;
        public bool GetBool(string name) => _params.TryGetValue(StringToHash(name), out object v) && v is true;
        public void SetFloat(int id, float v) { }
        public void SetInteger(int id, int v) { }
        // A trigger stays set (nothing consumes it); read it with GetBool.
        public void SetTrigger(int id) => _params[id] = true;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public int GetLayerIndex(string name) => System.Array.IndexOf(layers, name);
        public void SetLayerWeight(int layer, float w) { }
        public void SetTimeUpdateMode(DirectorUpdateMode mode) { }
        public void Update(float deltaTime) { }
    }
}
