// Stand-in for Unity's Animator: parameters and layer weights held as state (no state machine).
using System.Collections.Generic;

namespace UnityEngine.Experimental.Director
{
    public enum DirectorUpdateMode { DSPClock, GameTime, UnscaledGameTime, Manual }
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
        readonly Dictionary<int, float> _weights = new Dictionary<int, float>();
        DirectorUpdateMode _timeMode = DirectorUpdateMode.GameTime;

        // FNV-1a: stable across runs.
        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name) h = (h ^ c) * 16777619;
            return (int)h;
        }
        T Get<T>(int id) => _params.TryGetValue(id, out object v) && v is T t ? t : default;
        public void SetBool(int id, bool v) => _params[id] = v;
        public void SetBool(string name, bool v) => SetBool(StringToHash(name), v);
        public bool GetBool(int id) => Get<bool>(id);
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public void SetFloat(int id, float v) => _params[id] = v;
        public void SetFloat(string name, float v) => SetFloat(StringToHash(name), v);
        public float GetFloat(int id) => Get<float>(id);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public void SetInteger(int id, int v) => _params[id] = v;
        public void SetInteger(string name, int v) => SetInteger(StringToHash(name), v);
        public int GetInteger(int id) => Get<int>(id);
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        // A trigger stays set until reset (nothing consumes it); read it with GetBool.
        public void SetTrigger(int id) => _params[id] = true;
        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void ResetTrigger(int id) => _params[id] = false;
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public int GetLayerIndex(string name) => System.Array.IndexOf(layers, name);
        public void SetLayerWeight(int layer, float w) => _weights[layer] = w;
        public float GetLayerWeight(int layer) => _weights.TryGetValue(layer, out float w) ? w : layer == 0 ? 1 : 0;
        public void SetTimeUpdateMode(DirectorUpdateMode mode) => _timeMode = mode;
        public DirectorUpdateMode GetTimeUpdateMode() => _timeMode;
        public void Update(float deltaTime) { }
    }
}
