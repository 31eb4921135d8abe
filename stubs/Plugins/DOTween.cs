// Stand-in for DOTween: rotation tweens on transforms that loop until done or killed.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum RotateMode { FastBeyond360 }

    public class Tweener
    {
        internal static readonly List<Tweener> Live = new List<Tweener>();
        static Tweener() { EngineHost.BeforeFrame += () => Live.RemoveAll(t => !t.Step()); }

        readonly Transform _target;
        readonly Vector3 _from, _to;
        readonly float _duration;
        float _elapsed;
        int _loops = 1;

        // FastBeyond360: the euler angles go from the start to the end value, a full turn for 360.
        internal Tweener(Transform target, Vector3 to, float duration)
        {
            _target = target; _from = target.eulerAngles; _to = to; _duration = duration;
            Live.Add(this);
        }

        // -1 = forever.
        public Tweener SetLoops(int loops) { _loops = loops; return this; }

        // Turns the transform one frame on; false when the tween is over.
        bool Step()
        {
            if (_target == null) return false;
            _elapsed += Time.deltaTime;
            if (_elapsed >= _duration)
            {
                _elapsed -= _duration;
                if (_loops > 0 && --_loops == 0) { _target.eulerAngles = _to; return false; }
            }
            _target.eulerAngles = Vector3.Lerp(_from, _to, _elapsed / _duration);
            return true;
        }
    }

    public static class TweenExtensions
    {
        public static Tweener DORotate(this Transform t, Vector3 endValue, float duration, RotateMode mode) =>
            new Tweener(t, endValue, duration);

        // Safe on a tween never made.
        public static void Kill(this Tweener t)
        {
            if (t != null) Tweener.Live.Remove(t);
        }
    }
}
