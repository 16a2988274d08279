// Stand-in for UnityEngine (core): objects, GameObjects with their components and transforms,
// vectors, colours, time, input, IMGUI and physics. Plain state and plain maths, no renderer.
// It only holds what the mod calls; StandIn.Engine moves its clock and input on each frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontUnloadUnusedAsset = 32, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Object : Il2CppObjectBase
    {
        internal bool Destroyed;
        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        static bool Gone(Object o) => o is null || o.Destroyed;
        public static bool operator ==(Object a, Object b) => Gone(a) || Gone(b) ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Gone(o);

        /// <summary>
        /// Destroy takes effect at once here, so the object compares equal to null on the next
        /// line. Unity defers destruction until the end of the current frame; only DestroyImmediate
        /// acts at once.
        /// </summary>
        public static void Destroy(Object o) { if (!Gone(o)) o.Kill(); }
        public static void DestroyImmediate(Object o) => Destroy(o);
        internal virtual void Kill() { Destroyed = true; }

        /// <summary>
        /// The sort mode is ignored and results come in creation order. Only components are
        /// searched, so asking for GameObjects gives an empty array. Unity returns GameObjects too
        /// and can sort by instance ID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object =>
            Component.Live.OfType<T>().Where(c => c is not Component k || k.gameObject.activeInHierarchy).ToArray();
    }

    public class GameObject : Object
    {
        readonly List<Component> _parts = new();
        Transform _transform;
        bool _active = true;
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) { this.name = name; _transform = Add(new Transform()); }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool on) => _active = on;

        T Add<T>(T c) where T : Component
        {
            c.Owner = this;
            _parts.Add(c);
            Component.Live.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            if (typeof(T) == typeof(RectTransform))
            {
                if (_transform is RectTransform have) return have as T;
                var rt = new RectTransform();
                _parts.Remove(_transform);
                Component.Live.Remove(_transform);
                Add(rt);
                _transform.MoveTo(rt);
                _transform = rt;
                return rt as T;
            }
            if (typeof(UI.Graphic).IsAssignableFrom(typeof(T))) AddComponent<RectTransform>();
            // Awake runs at once even on an inactive GameObject. Unity holds Awake back until an
            // inactive object is first activated.
            var made = Add((T)Activator.CreateInstance(typeof(T), true));
            (made as MonoBehaviour)?.Awake();
            return made;
        }

        public T GetComponent<T>() where T : class => _parts.OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>() where T : class
        {
            for (var t = _transform; t != null; t = t.parent) { var c = t.gameObject.GetComponent<T>(); if (c != null) return c; }
            return null;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                found.AddRange(t.gameObject._parts.OfType<T>());
                foreach (var ch in t.Children) Walk(ch);
            }
            Walk(_transform);
            return found.ToArray();
        }
        public T GetComponentInChildren<T>(bool includeInactive) where T : class => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        internal override void Kill()
        {
            base.Kill();
            foreach (var ch in _transform.Children.ToArray()) ch.gameObject.Kill();
            _transform.SetParent(null, false);
            foreach (var c in _parts) { c.Destroyed = true; Component.Live.Remove(c); }
        }

        /// <summary>
        /// Every shape but the capsule gets a BoxCollider here. Unity gives a sphere a
        /// SphereCollider, a cylinder a CapsuleCollider, and a plane or quad a MeshCollider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Capsule) go.AddComponent<CapsuleCollider>(); else go.AddComponent<BoxCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal static readonly List<Component> Live = new();
        internal GameObject Owner;
        public GameObject gameObject => Owner;
        public Transform transform => Owner?.transform;
        public override string name { get => Owner?.name; set { if (Owner != null) Owner.name = value; } }
        public T GetComponent<T>() where T : class => Owner.GetComponent<T>();
        public T GetComponentInParent<T>() where T : class => Owner.GetComponentInParent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class => Owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive) where T : class => Owner.GetComponentInChildren<T>(includeInactive);
    }

    public class Behaviour : Component { public bool enabled { get; set; } = true; }

    public class MonoBehaviour : Behaviour { public virtual void Awake() { } }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new();
        Transform _parent;
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => _parent; set => SetParent(value, true); }
        public int childCount => Children.Count;
        public Transform GetChild(int i) => Children[i];
        public void SetAsLastSibling() { if (_parent == null) return; _parent.Children.Remove(this); _parent.Children.Add(this); }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation;
            _parent?.Children.Remove(this);
            _parent = p;
            p?.Children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        // Hands parent and children over to a RectTransform that replaces this one.
        internal void MoveTo(Transform to)
        {
            to.localPosition = localPosition; to.localRotation = localRotation; to.localScale = localScale;
            if (_parent != null) { int i = _parent.Children.IndexOf(this); _parent.Children[i] = to; to._parent = _parent; }
            foreach (var ch in Children) { ch._parent = to; to.Children.Add(ch); }
            Children.Clear();
        }

        public Vector3 lossyScale => _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);
        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, q = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x != 0 ? q.x / s.x : 0, s.y != 0 ? q.y / s.y : 0, s.z != 0 ? q.z / s.z : 0);
        }
    }

    public struct Vector2 : IFormattable
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0, 0);
        public static Vector2 one => new(1, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public static Vector2 operator -(Vector2 a) => new(-a.x, -a.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => a * d;
        public static Vector2 operator /(Vector2 a, float d) => new(a.x / d, a.y / d);
        public static bool operator ==(Vector2 a, Vector2 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
        public override bool Equals(object o) => o is Vector2 v && v == this;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() * 7;
        public static Vector2 Min(Vector2 a, Vector2 b) => new(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
        public static Vector2 Max(Vector2 a, Vector2 b) => new(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
        public static Vector2 Scale(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
        public override string ToString() => ToString("F2", CultureInfo.InvariantCulture);
        public string ToString(string f, IFormatProvider p) => $"({x.ToString(f, p)}, {y.ToString(f, p)})";
    }

    public struct Vector3 : IFormattable
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 forward => new(0, 0, 1);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() * 7 ^ z.GetHashCode() * 13;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        public override string ToString() => ToString("F2", CultureInfo.InvariantCulture);
        public string ToString(string f, IFormatProvider p) => $"({x.ToString(f, p)}, {y.ToString(f, p)}, {z.ToString(f, p)})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0, 0, 0, 1);
        static Quaternion Axis(Vector3 a, float deg)
        {
            float h = deg * Mathf.Deg2Rad * 0.5f, s = (float)Math.Sin(h);
            return new(a.x * s, a.y * s, a.z * s, (float)Math.Cos(h));
        }
        // Unity's order: z first, then x, then y.
        public static Quaternion Euler(float x, float y, float z) => Axis(Vector3.up, y) * Axis(new Vector3(1, 0, 0), x) * Axis(Vector3.forward, z);
        public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
        /// <summary>
        /// The up vector is ignored, so the result never has roll. Unity turns the rotation so that
        /// its up follows the given vector.
        /// </summary>
        public static Quaternion LookRotation(Vector3 fwd, Vector3 up)
        {
            var f = fwd.normalized;
            float yaw = (float)Math.Atan2(f.x, f.z) * Mathf.Rad2Deg;
            float pitch = -(float)Math.Asin(Math.Clamp(f.y, -1f, 1f)) * Mathf.Rad2Deg;
            return Euler(pitch, yaw, 0);
        }
        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = 2f * Vector3.Cross(u, v);
            return v + q.w * t + Vector3.Cross(u, t);
        }
        /// <summary>
        /// Only yaw is computed, so x and z are always 0, and yaw comes out between -180 and 180.
        /// Unity gives all three angles in 0 to 360, so a yaw of -90 here reads 270 there.
        /// </summary>
        public Vector3 eulerAngles => new(0, (float)Math.Atan2(2 * (w * y + x * z), 1 - 2 * (y * y + x * x)) * Mathf.Rad2Deg, 0);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1);
        public static Color black => new(0, 0, 0);
        public static Color gray => new(0.5f, 0.5f, 0.5f);
        public float maxColorComponent => Math.Max(r, Math.Max(g, b));
        public static Color operator *(Color c, float d) => new(c.r * d, c.g * d, c.b * d, c.a * d);
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object o) => o is Color c && c == this;
        public override int GetHashCode() => r.GetHashCode() ^ g.GetHashCode() * 3 ^ b.GetHashCode() * 5 ^ a.GetHashCode() * 7;
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
        public static implicit operator Color(Color32 c) => new(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        public static implicit operator Color32(Color c) => new(B(c.r), B(c.g), B(c.b), B(c.a));
        static byte B(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        /// <summary>
        /// Components print with up to three decimals and trailing zeros dropped, so white shows as
        /// RGBA(1, 1, 1, 1). Unity prints three fixed decimals: RGBA(1.000, 1.000, 1.000, 1.000).
        /// </summary>
        public override string ToString() => $"RGBA({r:0.###}, {g:0.###}, {b:0.###}, {a:0.###})";
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c) { Color32 k = c; return $"{k.r:X2}{k.g:X2}{k.b:X2}"; }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 size => new(width, height);
        public Vector2 center => new(x + width / 2, y + height / 2);
        public bool Contains(Vector2 p) => p.x >= x && p.x < xMax && p.y >= y && p.y < yMax;
        public override string ToString() => $"(x:{x:0}, y:{y:0}, width:{width:0}, height:{height:0})";
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI, Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;
        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int f) => Math.Abs(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp(float v, float lo, float hi) => v < lo ? lo : v > hi ? hi : v;
        public static int Clamp(int v, int lo, int hi) => v < lo ? lo : v > hi ? hi : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
    }

    public static class Random
    {
        /// <summary>
        /// The fixed seed of 1 gives every run the same sequence until InitState is called. Unity
        /// seeds randomly at startup.
        /// </summary>
        static System.Random _r = new(1);
        public static void InitState(int seed) => _r = new System.Random(seed);
        public static float value => (float)_r.NextDouble();
        /// <summary>
        /// Unity's float Range can return hi itself. NextDouble never returns 1, so here hi is
        /// reached only through float rounding.
        /// </summary>
        public static float Range(float lo, float hi) => lo + (hi - lo) * value;
        public static int Range(int lo, int hi) => hi <= lo ? lo : _r.Next(lo, hi);
        public static Vector2 insideUnitCircle
        {
            get { float a = Range(0f, Mathf.PI * 2f), d = Mathf.Sqrt(value); return new Vector2(Mathf.Cos(a) * d, Mathf.Sin(a) * d); }
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static int frameCount { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        KeypadEnter = 271, LeftAlt = 308, Mouse0 = 323,
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Held = new(), Down = new();
        public static Vector3 mousePosition { get; internal set; }
        internal static bool MouseDown;
        public static string inputString { get; internal set; } = "";
        public static bool GetKeyDown(KeyCode k) => Down.Contains(k);
        public static bool GetKey(KeyCode k) => Held.Contains(k) || Down.Contains(k);
        /// <summary>
        /// Only the left button is modelled, and any other index gives false. Unity also reports
        /// the right and middle buttons.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => button == 0 && MouseDown;
    }

    public class Texture : Object { public TextureWrapMode wrapMode { get; set; } public int width, height; }

    public class Texture2D : Texture
    {
        Color32[] _px;
        public Texture2D(int w, int h, TextureFormat format, bool mipChain) { width = w; height = h; _px = new Color32[w * h]; }
        public void SetPixels32(Il2CppStructArray<Color32> px) { for (int i = 0; i < _px.Length && i < px.Length; i++) _px[i] = px[i]; }
        public Color32 GetPixel32(int x, int y) => _px[y * width + x];
        /// <summary>
        /// Apply does nothing here. In Unity it uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D tex, Rect r, Vector2 pivot, float ppu) => new() { texture = tex, rect = r };
    }

    public class Font : Object { }

    public static class Resources
    {
        static readonly Dictionary<string, Font> Builtin = new();
        /// <summary>The fonts this engine version ships; an unknown path throws, as the engine does.</summary>
        public static readonly HashSet<string> BuiltinFonts = new() { "Arial.ttf", "LegacyRuntime.ttf" };
        public static T GetBuiltinResource<T>(string path) where T : Object, new()
        {
            if (typeof(T) != typeof(Font)) return null;
            if (!BuiltinFonts.Contains(path)) throw new ArgumentException(path + " is not a built-in resource.");
            if (!Builtin.TryGetValue(path, out var f)) Builtin[path] = f = new Font { name = path };
            return f as T;
        }
        /// <summary>
        /// Only live components are returned. Unity also returns GameObjects, assets and objects
        /// outside any scene.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Component.Live.OfType<T>().ToArray();
    }

    /// <summary>
    /// Find always returns a new shader with the asked name. Unity returns null when no shader of
    /// that name exists.
    /// </summary>
    public class Shader : Object { public static Shader Find(string name) => new() { name = name }; }

    public class Material : Object
    {
        readonly Dictionary<string, Color> _colours = new();
        readonly Dictionary<string, float> _floats = new();
        readonly HashSet<string> _words = new();
        public Shader shader { get; }
        public Material(Shader s) { shader = s; }
        public Color color { get => GetColor("_BaseColor"); set => SetColor("_BaseColor", value); }
        public void SetColor(string key, Color c) => _colours[key] = c;
        public Color GetColor(string key) => _colours.TryGetValue(key, out var c) ? c : Color.white;
        public void SetFloat(string key, float f) => _floats[key] = f;
        public void EnableKeyword(string k) => _words.Add(k);
        public bool IsKeywordEnabled(string k) => _words.Contains(k);
    }

    public class Mesh : Object { }
    public class MeshFilter : Component { public Mesh sharedMesh { get; set; } }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// Here material is the same object as sharedMaterial, so a change reaches every renderer
        /// that shares it. Unity's material getter makes a per-renderer copy on first access.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public bool allowOcclusionWhenDynamic { get; set; } = true;
    }
    public class MeshRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal virtual Vector3 Half => Vector3.Scale(transform.lossyScale, Vector3.one) * 0.5f;
    }
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 Half => Vector3.Scale(transform.lossyScale, size) * 0.5f;
    }
    public class CapsuleCollider : Collider { }

    public class Rigidbody : Component { public bool isKinematic { get; set; } }

    public class Camera : Behaviour { public static Camera main { get; set; } }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 point;
    }

    // Rays against the axis-aligned boxes of the enabled colliders (slab test).
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, int layerMask, QueryTriggerInteraction q) =>
            RaycastAll(origin, dir, maxDistance, layerMask, q).Length > 0;

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 dir, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Component.Live.OfType<Collider>())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && q == QueryTriggerInteraction.Ignore) continue;
                // Each box is axis-aligned and ignores rotation, unlike Unity's colliders, which
                // turn with their transform. A capsule is treated as a box as well.
                Vector3 lo = c.transform.position - c.Half, hi = c.transform.position + c.Half;
                // Distances are measured in multiples of dir's length, because dir is not
                // normalized; Unity normalizes the direction. A ray that starts inside a box hits
                // it at distance 0, while Unity does not report colliders the ray starts inside.
                float t0 = 0f, t1 = maxDistance;
                bool miss = false;
                for (int a = 0; a < 3 && !miss; a++)
                {
                    float o = a == 0 ? origin.x : a == 1 ? origin.y : origin.z, d = a == 0 ? dir.x : a == 1 ? dir.y : dir.z;
                    float l = a == 0 ? lo.x : a == 1 ? lo.y : lo.z, h = a == 0 ? hi.x : a == 1 ? hi.y : hi.z;
                    if (Math.Abs(d) < 1e-8f) { miss = o < l || o > h; continue; }
                    float e0 = (l - o) / d, e1 = (h - o) / d;
                    if (e0 > e1) (e0, e1) = (e1, e0);
                    t0 = Math.Max(t0, e0); t1 = Math.Min(t1, e1);
                    miss = t0 > t1;
                }
                if (!miss) hits.Add(new RaycastHit { collider = c, distance = t0, point = origin + dir * t0 });
            }
            return hits.ToArray();
        }
    }

    public class AudioClip : Object
    {
        float[] _data;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, _data = new float[lengthSamples * channels] };
        public bool SetData(Il2CppStructArray<float> data, int offset)
        {
            if (offset < 0 || offset >= _data.Length) return false;
            for (int i = 0; i < data.Length && offset + i < _data.Length; i++) _data[offset + i] = data[i];
            return true;
        }
    }
}
