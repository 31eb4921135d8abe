// Stand-in for Unity's rendering: renderers, materials, textures with real pixels, sprites, gradients, cameras and gizmos (state only, nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> _all = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            // Any name gives a shader, which is made and cached on first request; Unity's
            // Shader.Find returns null for a name it does not know.
            if (!_all.TryGetValue(name, out Shader s)) _all[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Color color = Color.white;
        [SerializeField] List<string> _texNames = new List<string>();
        [SerializeField] List<Texture> _textures = new List<Texture>();
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            name = source.name; shader = source.shader; color = source.color;
            _texNames.AddRange(source._texNames); _textures.AddRange(source._textures);
        }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Texture GetTexture(string name) { int i = _texNames.IndexOf(name); return i < 0 ? null : _textures[i]; }
        public void SetTexture(string name, Texture t)
        {
            int i = _texNames.IndexOf(name);
            if (i < 0) { _texNames.Add(name); _textures.Add(t); } else _textures[i] = t;
        }
        internal override Object EngineClone() => new Material(this);
    }

    public class Texture : Object
    {
        [SerializeField] protected int _width, _height;
    }

    public class Texture2D : Texture
    {
        [SerializeField] Color[] _pixels;
        public Texture2D(int width, int height) { _width = width; _height = height; _pixels = new Color[width * height]; }
        public Color[] GetPixels() => (Color[])_pixels.Clone();
        public Color[] GetPixels(int x, int y, int w, int h)
        {
            var r = new Color[w * h];
            for (int j = 0; j < h; j++) Array.Copy(_pixels, (y + j) * _width + x, r, j * w, w);
            return r;
        }
        public Color32[] GetPixels32() => Array.ConvertAll(_pixels, c => (Color32)c);
        public void SetPixels(Color[] colors) => Array.Copy(colors, _pixels, _pixels.Length);
        public void SetPixels32(Color32[] colors) => SetPixels(Array.ConvertAll(colors, c => (Color)c));
        /// <summary>
        /// Does nothing in this stub, because the pixels live only in the array; in Unity, Apply
        /// uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        internal override Object EngineClone() => new Texture2D(_width, _height) { _pixels = GetPixels() };
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        /// <summary>
        /// pixelsPerUnit is ignored in this stub, whereas Unity keeps it on the sprite and uses it
        /// to size the sprite in world units.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
        public void SetKeys(GradientColorKey[] c, GradientAlphaKey[] a) { colorKeys = c; alphaKeys = a; }
        // Fraction of t between keys i and j (sorted times; clamped at the ends).
        static float Seg(float[] ts, float t, out int i, out int j)
        {
            i = 0;
            while (i < ts.Length - 2 && t > ts[i + 1]) i++;
            j = Math.Min(i + 1, ts.Length - 1);
            return ts[j] > ts[i] ? Mathf.InverseLerp(ts[i], ts[j], t) : 0;
        }
        public Color Evaluate(float t)
        {
            float f = Seg(Array.ConvertAll(colorKeys, k => k.time), t, out int i, out int j);
            Color c = Color.Lerp(colorKeys[i].color, colorKeys[j].color, f);
            f = Seg(Array.ConvertAll(alphaKeys, k => k.time), t, out i, out j);
            c.a = Mathf.Lerp(alphaKeys[i].alpha, alphaKeys[j].alpha, f);
            return c;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        [SerializeField] Material _material;
        bool _own;
        public Material sharedMaterial { get => _material; set { _material = value; _own = false; } }
        // First access gives this renderer its own copy, as Unity does.
        public Material material
        {
            get { if (!_own && _material != null) { _material = new Material(_material); _own = true; } return _material; }
            set { _material = value; _own = true; }
        }
    }

    public class MeshRenderer : Renderer { }
    public class LineRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Bounds localBounds; }
    public class MeshFilter : Component { }
    public class ParticleSystem : Component { }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60, nearClipPlane = 0.3f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);
        public float aspect => (float)Screen.width / Screen.height;
        public static Camera main => EngineHost.Live<Camera>().Find(c => c.CompareTag("MainCamera"));
        float TanHalf => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        public Ray ScreenPointToRay(Vector3 p)
        {
            float th = TanHalf;
            Vector3 d = new Vector3((2 * p.x / Screen.width - 1) * th * aspect, (2 * p.y / Screen.height - 1) * th, 1);
            Transform t = transform;
            return new Ray(t.position + t.rotation * (d * nearClipPlane), t.rotation * d);
        }
        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            float th = TanHalf;
            Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3((l.x / (l.z * th * aspect) + 1) * 0.5f * Screen.width, (l.y / (l.z * th) + 1) * 0.5f * Screen.height, l.z);
        }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }
}
